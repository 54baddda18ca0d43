namespace GalviVo.Core.Aircraft;

/// <summary>
/// Engine family policy of an aircraft family; NotSelected is the unvalidated default.
/// </summary>
public enum AircraftAllowedEngineFamily
{
    NotSelected,
    Propeller,
    Jet,
    Any
}
