/*
 * Maps each aircraft category to the construction standards and role module it accepts, using one
 * fixed read-only table built when the type initializes. GetPolicy is the only lookup into that
 * table, and the eligibility check and both description methods all go through it. A category
 * missing from the table therefore makes every public method throw KeyNotFoundException.
 * AllowsConstruction turns a single construction standard into its flag and tests it against the
 * category's mask, while the two description methods turn the same policy fields into display
 * text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Balance;

/// <summary>
/// Eligibility rules for aircraft category definitions.
/// </summary>
public static class AircraftCategoryRequirementBalance
{
    /// <summary>
    /// Flag union shared by most table entries, so one mask admits designs built to either the
    /// Civil or the ArmyGrade standard.
    /// </summary>
    private const AircraftConstructionStandardOptions CivilOrArmy =
        AircraftConstructionStandardOptions.Civil | AircraftConstructionStandardOptions.ArmyGrade;

    /// <summary>
    /// Each entry pairs an allowed-construction mask with a role requirement. The
    /// ReadOnlyDictionary wrapper keeps the table from being changed through this field after
    /// initialization.
    /// </summary>
    private static readonly IReadOnlyDictionary<AircraftCategory, AircraftCategoryRequirementPolicy> Policies =
        new ReadOnlyDictionary<AircraftCategory, AircraftCategoryRequirementPolicy>(
            new Dictionary<AircraftCategory, AircraftCategoryRequirementPolicy>
            {
                [AircraftCategory.LightSportAndRecreational] = new(
                    AircraftConstructionStandardOptions.Ultralight,
                    AircraftCategoryRoleRequirement.NoRoleModule),
                [AircraftCategory.LightMultiRolePiston] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.Unrestricted),
                [AircraftCategory.TurbopropRegional] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.PassengerCabin),
                [AircraftCategory.RegionalJet] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.PassengerCabin),
                [AircraftCategory.MediumTransportNarrowBody] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.PassengerCabin),
                [AircraftCategory.HeavyTransportWideBody] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.PassengerCabin),
                [AircraftCategory.SpecialCivil] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.SpecialEquipment),
                [AircraftCategory.BusinessVipJet] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.PassengerCabin),
                [AircraftCategory.MilitaryTactical] = new(
                    AircraftConstructionStandardOptions.ArmyGrade,
                    AircraftCategoryRoleRequirement.CombatEquipment),
                [AircraftCategory.MilitaryStrategicSupport] = new(
                    AircraftConstructionStandardOptions.ArmyGrade,
                    AircraftCategoryRoleRequirement.MilitarySupport),
                [AircraftCategory.LightCargo] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.CargoSpace),
                [AircraftCategory.MediumCargo] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.CargoSpace),
                [AircraftCategory.HeavyCargo] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.CargoSpace),
                [AircraftCategory.LongRangeCargo] = new(
                    CivilOrArmy,
                    AircraftCategoryRoleRequirement.CargoSpace),
                [AircraftCategory.Bomber] = new(
                    AircraftConstructionStandardOptions.ArmyGrade,
                    AircraftCategoryRoleRequirement.CombatEquipment),
            });

    /// <summary>
    /// Returns the stored policy for the category, with no fallback or default policy.
    /// </summary>
    public static AircraftCategoryRequirementPolicy GetPolicy(AircraftCategory category)
    {
        if (!Policies.TryGetValue(category, out var policy))
        {
            // Throwing here, instead of returning a permissive default, means a category with no
            // table entry cannot quietly pass eligibility checks or get placeholder text.
            throw new KeyNotFoundException(
                $"Aircraft category requirement policy for '{category}' was not found.");
        }

        return policy;
    }

    public static bool AllowsConstruction(
        AircraftCategory category,
        AircraftConstructionStandard constructionStandard)
    {
        // Converts the single-valued standard into its matching flag, because the policy stores a
        // flag mask rather than one standard; any value outside the three named cases becomes
        // None.
        var required = constructionStandard switch
        {
            AircraftConstructionStandard.Ultralight => AircraftConstructionStandardOptions.Ultralight,
            AircraftConstructionStandard.Civil => AircraftConstructionStandardOptions.Civil,
            AircraftConstructionStandard.ArmyGrade => AircraftConstructionStandardOptions.ArmyGrade,
            _ => AircraftConstructionStandardOptions.None,
        };
        // Allowed when the category mask and the standard's flag share a bit. For example,
        // RegionalJet with ArmyGrade has the mask Civil | ArmyGrade, the AND keeps the ArmyGrade
        // flag, and the result is true.
        return (GetPolicy(category).AllowedConstructionStandards & required) != 0;
    }

    /// <summary>
    /// Matches the whole mask exactly, so only the combinations listed here get specific text. The
    /// table itself uses just Ultralight, ArmyGrade and Civil | ArmyGrade, which all have entries.
    /// </summary>
    public static string GetConstructionDescription(AircraftCategory category)
        => GetPolicy(category).AllowedConstructionStandards switch
        {
            AircraftConstructionStandardOptions.Ultralight => "Ultralight construction",
            AircraftConstructionStandardOptions.Civil => "Civil construction",
            AircraftConstructionStandardOptions.ArmyGrade => "Army-grade construction",
            AircraftConstructionStandardOptions.Civil | AircraftConstructionStandardOptions.ArmyGrade
                => "Civil or army-grade construction",
            AircraftConstructionStandardOptions.Any => "Any construction",
            _ => "No construction allowed",
        };

    /// <summary>
    /// MilitarySupport, the requirement of MilitaryStrategicSupport, is described as combat
    /// equipment or cargo space. A requirement value not listed reads as unknown instead of
    /// throwing.
    /// </summary>
    public static string GetRoleDescription(AircraftCategory category)
        => GetPolicy(category).RoleRequirement switch
        {
            AircraftCategoryRoleRequirement.Unrestricted => "Any role module",
            AircraftCategoryRoleRequirement.NoRoleModule => "No role module",
            AircraftCategoryRoleRequirement.PassengerCabin => "Passenger cabin",
            AircraftCategoryRoleRequirement.CargoSpace => "Cargo space",
            AircraftCategoryRoleRequirement.SpecialEquipment => "Special equipment",
            AircraftCategoryRoleRequirement.CombatEquipment => "Combat equipment",
            AircraftCategoryRoleRequirement.MilitarySupport => "Combat equipment or cargo space",
            _ => "Unknown role requirement",
        };
}
