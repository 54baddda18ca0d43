namespace GalviVo.Core.Airframes;

/// <summary>
/// Planform of the wing.
/// </summary>
public enum WingShape
{
    Straight,
    Swept,
    Delta
}
