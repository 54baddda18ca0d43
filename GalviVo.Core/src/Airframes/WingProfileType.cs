namespace GalviVo.Core.Airframes;

/// <summary>
/// Wing section family.
/// </summary>
public enum WingProfileType
{
    Naca4DigitLight,
    SymmetricalAcrobatic,
    Laminar6SeriesAerodynamic
}
