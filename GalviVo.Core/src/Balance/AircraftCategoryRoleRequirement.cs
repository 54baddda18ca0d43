namespace GalviVo.Core.Balance;

/// <summary>
/// Role module that an aircraft category requires.
/// </summary>
public enum AircraftCategoryRoleRequirement
{
    Unrestricted,
    NoRoleModule,
    PassengerCabin,
    CargoSpace,
    SpecialEquipment,
    CombatEquipment,
    MilitarySupport
}
