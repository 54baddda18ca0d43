namespace GalviVo.Core.Airframes;

/// <summary>
/// Runway length an aircraft needs or a customer offers.
/// </summary>
public enum RunwayType
{
    Short,
    Medium,
    Long
}
