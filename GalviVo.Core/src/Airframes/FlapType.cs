namespace GalviVo.Core.Airframes;

/// <summary>
/// High-lift devices on the wing.
/// </summary>
public enum FlapType
{
    None,
    Plain,
    Fowler,
    LeadingEdge
}
