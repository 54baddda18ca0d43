/*
 * Says whether an engine's output is given as power in kilowatts or as thrust in newtons.
 */
namespace GalviVo.Core.Engines;

public enum EngineOutputKind
{
    PowerKilowatts = 0,
    ThrustNewtons
}
