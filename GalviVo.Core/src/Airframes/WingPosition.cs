namespace GalviVo.Core.Airframes;

/// <summary>
/// Vertical position of the wing on the fuselage.
/// </summary>
public enum WingPosition
{
    Low,
    High,
    Biplane
}
