namespace GalviVo.Core.Airframes;

/// <summary>
/// Load-bearing structure of an airframe.
/// </summary>
public enum StructureType
{
    Truss,
    Monocoque
}
