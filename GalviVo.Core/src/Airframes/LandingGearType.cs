namespace GalviVo.Core.Airframes;

/// <summary>
/// Landing gear: fixed, semi-retractable or fully retractable.
/// </summary>
public enum LandingGearType
{
    Fixed,
    SemiRetractable,
    Retractable
}
