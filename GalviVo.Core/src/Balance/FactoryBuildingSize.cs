namespace GalviVo.Core.Balance;

/// <summary>
/// Building size of an aircraft factory; capacity, costs and build months grow with it.
/// </summary>
public enum FactoryBuildingSize
{
    Small,
    Medium,
    Large
}
