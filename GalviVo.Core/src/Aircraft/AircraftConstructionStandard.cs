namespace GalviVo.Core.Aircraft;

/// <summary>
/// General construction standard of an aircraft family.
/// </summary>
public enum AircraftConstructionStandard
{
    Civil,
    Ultralight,
    ArmyGrade
}
