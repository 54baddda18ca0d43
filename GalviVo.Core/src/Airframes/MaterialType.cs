namespace GalviVo.Core.Airframes;

/// <summary>
/// Main construction material of an airframe.
/// </summary>
public enum MaterialType
{
    WoodFabric,
    Aluminum,
    Composite
}
