/*
 * What a research item covers: an engine, an aircraft family or an aircraft type.
 */
namespace GalviVo.Core.Research;

public enum ResearchSubjectType
{
    Engine = 0,
    AircraftFamily,
    AircraftType
}
