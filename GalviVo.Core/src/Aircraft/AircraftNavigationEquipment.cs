namespace GalviVo.Core.Aircraft;

/// <summary>
/// Navigation equipment fitted to an aircraft type; it limits the certified range.
/// </summary>
public enum AircraftNavigationEquipment
{
    None,
    BasicNavigationSuite,
    AdvancedNavigationSuite
}
