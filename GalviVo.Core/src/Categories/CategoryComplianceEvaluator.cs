/*
 * Checks an aircraft against its category profile and collects a readable message for each unmet
 * requirement. The aircraft is compliant only when no message was added. Checks never stop at the
 * first failure: performance limits run first, then role and construction rules from the balance
 * policy, so the message order follows the check order. Numbers in messages use a shared culture
 * with a space as group separator and a comma as decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Categories;

using Math = System.Math;

public sealed class CategoryComplianceEvaluator
{
    /// <summary>
    /// Built once and shared by every call, since the evaluator only reads it.
    /// </summary>
    private static readonly CultureInfo UiNumberCulture = CreateUiNumberCulture();

    public CategoryComplianceResult Evaluate(Aircraft.Aircraft aircraft)
    {
        if (aircraft is null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        // The profile comes from the aircraft family's category; the other overload lets a caller
        // supply any profile.
        AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfile(aircraft.FamilyDefinition.Category);
        return Evaluate(aircraft, profile);
    }

    public CategoryComplianceResult Evaluate(Aircraft.Aircraft aircraft, AircraftCategoryProfile profile)
    {
        if (aircraft is null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        if (profile is null)
        {
            throw new ArgumentNullException(nameof(profile));
        }

        List<string> unmetRequirements = new();
        AddPerformanceRequirements(aircraft, profile, unmetRequirements);
        AddRoleRequirements(aircraft, profile, unmetRequirements);

        return new CategoryComplianceResult(unmetRequirements.Count == 0, unmetRequirements);
    }

    private static void AddPerformanceRequirements(Aircraft.Aircraft aircraft, AircraftCategoryProfile profile, List<string> unmet)
    {
        int crew = aircraft.Airframe.Parameters.CrewCount;
        if (crew < profile.MinCrew)
        {
            unmet.Add("Crew " + FormatUiInteger(crew) + " < " + FormatUiInteger(profile.MinCrew));
        }

        double weight = aircraft.Performance.TotalWeight.Kilograms;
        if (weight > profile.MaxMaximumWeightKilograms)
        {
            unmet.Add("Weight " + FormatUiNumber(weight, "0.0") + " kg > " + FormatUiNumber(profile.MaxMaximumWeightKilograms, "0.0") + " kg");
        }

        // This cap applies regardless of the profile's weight limit, so a heavy wood/fabric
        // aircraft can collect both weight messages. The 1e-9 margin lets exactly 15000 kg pass.
        const double WoodFabricMaxWeightKilograms = 15000.0;
        if (aircraft.Airframe.Parameters.MaterialType == Airframes.MaterialType.WoodFabric
            && weight - 1e-9 > WoodFabricMaxWeightKilograms)
        {
            unmet.Add("Wood/Fabric limit exceeded: " + FormatUiNumber(weight, "0.0") + " kg > " + FormatUiNumber(WoodFabricMaxWeightKilograms, "0.0") + " kg");
        }

        // The fastest entry across all altitudes is converted from m/s to km/h, so 100 m/s becomes
        // 360 km/h.
        double maxSpeedKmh = GetMaximumSpeedMetersPerSecond(aircraft.Performance) * 3.6;
        if (maxSpeedKmh < profile.MinRequiredSpeedKilometersPerHour)
        {
            unmet.Add("Speed " + FormatUiNumber(maxSpeedKmh, "0.0") + " km/h < " + FormatUiNumber(profile.MinRequiredSpeedKilometersPerHour, "0.0") + " km/h");
        }

        double trueRange = aircraft.Performance.RangeKilometers;
        // The navigation policy may lower the usable range below the true range. The message says
        // "Certified range" only when that cap applied, so the reader knows the shortfall comes
        // from equipment.
        double certifiedRange = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(aircraft.TypeDefinition.NavigationEquipment, trueRange);
        if (certifiedRange < profile.MinRequiredRangeKilometers)
        {
            string label = AircraftNavigationRangePolicy.IsRangeCapped(aircraft.TypeDefinition.NavigationEquipment, trueRange)
                ? "Certified range"
                : "Range";
            unmet.Add(label + " " + FormatUiNumber(certifiedRange, "0.0") + " km < " + FormatUiNumber(profile.MinRequiredRangeKilometers, "0.0") + " km");
        }

        double payload = aircraft.Performance.PayloadCapacity.Kilograms;
        if (payload < profile.MinRequiredPayloadKilograms)
        {
            unmet.Add("Payload " + FormatUiNumber(payload, "0.0") + " kg < " + FormatUiNumber(profile.MinRequiredPayloadKilograms, "0.0") + " kg");
        }

        double maneuverability = aircraft.Airframe.Performance.Maneuverability;
        if (maneuverability < profile.MinRequiredManeuverability)
        {
            unmet.Add("Maneuverability " + FormatUiNumber(maneuverability, "0.0") + " < " + FormatUiNumber(profile.MinRequiredManeuverability, "0.0"));
        }

        if (profile.HasPassengerCapacityRequirement)
        {
            // The same 250.0 argument goes to both the aircraft and the profile, so capacity and
            // minimum are computed on one basis.
            int passengerCapacity = aircraft.Performance.GetPassengerCapacity(250.0);
            int minimumPassengers = profile.GetMinimumPassengerCapacity(250.0);
            if (passengerCapacity < minimumPassengers)
            {
                unmet.Add("Passengers " + FormatUiInteger(passengerCapacity) + " < " + FormatUiInteger(minimumPassengers));
            }
        }
    }

    private static void AddRoleRequirements(Aircraft.Aircraft aircraft, AircraftCategoryProfile profile, List<string> unmet)
    {
        AircraftFamilyDefinition family = aircraft.FamilyDefinition;
        AircraftTypeDefinition type = aircraft.TypeDefinition;
        Balance.AircraftCategoryRequirementPolicy policy = Balance.AircraftCategoryRequirementBalance.GetPolicy(profile.Category);

        // Runs for every category, including Unrestricted, before the role switch.
        Require(
            Balance.AircraftCategoryRequirementBalance.AllowsConstruction(profile.Category, family.ConstructionStandard),
            Balance.AircraftCategoryRequirementBalance.GetConstructionDescription(profile.Category) + " required",
            unmet);

        switch (policy.RoleRequirement)
        {
            case Balance.AircraftCategoryRoleRequirement.Unrestricted:
                break;
            case Balance.AircraftCategoryRoleRequirement.NoRoleModule:
                RequireNoRoleModule(type, profile.DisplayName, unmet);
                break;
            case Balance.AircraftCategoryRoleRequirement.PassengerCabin:
                RequireOnlySelectedRole(type, Balance.AircraftCategoryRoleRequirement.PassengerCabin, "passenger category", unmet);
                break;
            case Balance.AircraftCategoryRoleRequirement.CargoSpace:
                RequireOnlySelectedRole(type, Balance.AircraftCategoryRoleRequirement.CargoSpace, "cargo category", unmet);
                break;
            case Balance.AircraftCategoryRoleRequirement.SpecialEquipment:
                RequireOnlySelectedRole(type, Balance.AircraftCategoryRoleRequirement.SpecialEquipment, "special civil category", unmet);
                break;
            case Balance.AircraftCategoryRoleRequirement.CombatEquipment:
                RequireOnlySelectedRole(type, Balance.AircraftCategoryRoleRequirement.CombatEquipment, "combat category", unmet);
                // Besides carrying only combat equipment, the type needs a positive weapon payload
                // that fits the aircraft's payload capacity. Bombers must also carry a weapon
                // payload of at least the profile minimum, the same value the general payload
                // check uses.
                Require(type.WeaponPayloadKilograms > 1e-9, "Weapon payload required", unmet);
                RequireWeaponPayloadFitsAircraft(type, aircraft, unmet);
                if (profile.Category == AircraftCategory.Bomber
                    && type.WeaponPayloadKilograms < profile.MinRequiredPayloadKilograms)
                {
                    unmet.Add("Weapon payload " + FormatUiNumber(type.WeaponPayloadKilograms, "0.0") +
                        " kg < " + FormatUiNumber(profile.MinRequiredPayloadKilograms, "0.0") + " kg");
                }
                break;
            case Balance.AircraftCategoryRoleRequirement.MilitarySupport:
                // Military support forbids a cabin and special equipment and needs exactly one of
                // cargo space or combat equipment. Weapon payload is not checked in this case.
                Require(!type.HasPassengerCabin, "Passenger cabin conflicts with military support category", unmet);
                Require(!type.HasSpecialEquipment, "Special equipment conflicts with military support category", unmet);
                Require(type.HasCargoSpace || type.HasCombatEquipment, "Combat equipment or cargo space required", unmet);
                Require(!type.HasCargoSpace || !type.HasCombatEquipment, "Cargo space conflicts with combat equipment", unmet);
                break;
            default:
                // Any policy value not handled above fails loudly instead of passing silently.
                throw new ArgumentOutOfRangeException(nameof(policy.RoleRequirement));
        }
    }

    /// <summary>
    /// Every role module must be absent and the weapon payload must be effectively zero, within
    /// 1e-9.
    /// </summary>
    private static void RequireNoRoleModule(AircraftTypeDefinition type, string categoryName, List<string> unmet)
    {
        Require(!type.HasPassengerCabin, "Passenger cabin conflicts with " + categoryName, unmet);
        Require(!type.HasCargoSpace, "Cargo space conflicts with " + categoryName, unmet);
        Require(!type.HasSpecialEquipment, "Special equipment conflicts with " + categoryName, unmet);
        Require(!type.HasCombatEquipment, "Combat equipment conflicts with " + categoryName, unmet);
        Require(type.WeaponPayloadKilograms <= 1e-9, "Weapon payload conflicts with " + categoryName, unmet);
    }

    /// <summary>
    /// Each module flag must equal whether it is the selected role, so the selected module is
    /// required and every other is forbidden. For a cargo category, a type with a cabin and cargo
    /// space gets "Passenger cabin conflicts with cargo category".
    /// </summary>
    private static void RequireOnlySelectedRole(AircraftTypeDefinition type, Balance.AircraftCategoryRoleRequirement selectedRole, string categoryName, List<string> unmet)
    {
        Require(
            type.HasPassengerCabin == (selectedRole == Balance.AircraftCategoryRoleRequirement.PassengerCabin),
            selectedRole == Balance.AircraftCategoryRoleRequirement.PassengerCabin ? "Passenger cabin required" : "Passenger cabin conflicts with " + categoryName,
            unmet);
        Require(
            type.HasCargoSpace == (selectedRole == Balance.AircraftCategoryRoleRequirement.CargoSpace),
            selectedRole == Balance.AircraftCategoryRoleRequirement.CargoSpace ? "Cargo space required" : "Cargo space conflicts with " + categoryName,
            unmet);
        Require(
            type.HasSpecialEquipment == (selectedRole == Balance.AircraftCategoryRoleRequirement.SpecialEquipment),
            selectedRole == Balance.AircraftCategoryRoleRequirement.SpecialEquipment ? "Special equipment required" : "Special equipment conflicts with " + categoryName,
            unmet);
        Require(
            type.HasCombatEquipment == (selectedRole == Balance.AircraftCategoryRoleRequirement.CombatEquipment),
            selectedRole == Balance.AircraftCategoryRoleRequirement.CombatEquipment ? "Combat equipment required" : "Combat equipment conflicts with " + categoryName,
            unmet);

        // For the combat role, weapon payload is checked by the combat case in
        // AddRoleRequirements.
        if (selectedRole != Balance.AircraftCategoryRoleRequirement.CombatEquipment)
        {
            Require(type.WeaponPayloadKilograms <= 1e-9, "Weapon payload conflicts with " + categoryName, unmet);
        }
    }

    private static void RequireWeaponPayloadFitsAircraft(AircraftTypeDefinition type, Aircraft.Aircraft aircraft, List<string> unmet)
    {
        // The 1e-9 margin lets a weapon payload equal to capacity pass.
        if (type.WeaponPayloadKilograms > aircraft.Performance.PayloadCapacity.Kilograms + 1e-9)
        {
            unmet.Add("Weapon payload " + FormatUiNumber(type.WeaponPayloadKilograms, "0.0") +
                " kg exceeds aircraft payload capacity " + FormatUiNumber(aircraft.Performance.PayloadCapacity.Kilograms, "0.0") + " kg");
        }
    }

    private static void Require(bool condition, string unmetRequirement, List<string> unmet)
    {
        if (!condition)
        {
            unmet.Add(unmetRequirement);
        }
    }

    private static CultureInfo CreateUiNumberCulture()
    {
        // InvariantCulture is read-only, so a clone is needed before its NumberFormat can be
        // changed.
        CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberGroupSeparator = " ";
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSizes = new[] { 3 };
        return culture;
    }

    private static string FormatUiNumber(double value, string format)
    {
        // With "0.0" the pattern becomes "#,##0.0", so 12345.6 renders as "12 345,6". The 0
        // placeholder keeps a leading zero, so 0.5 renders as "0,5".
        return value.ToString("#,##" + format, UiNumberCulture);
    }

    private static string FormatUiInteger(int value)
    {
        // With this pattern, 1500 renders as "1 500".
        return value.ToString("#,##0", UiNumberCulture);
    }

    private static double GetMaximumSpeedMetersPerSecond(AircraftPerformanceReport performance)
    {
        if (performance.MaxSpeedByAltitude.Count == 0)
        {
            return 0.0;
        }

        // Starting at 0.0 means negative entries never lower the result, so the result is never
        // below zero.
        double maximum = 0.0;
        for (int i = 0; i < performance.MaxSpeedByAltitude.Count; i++)
        {
            maximum = Math.Max(maximum, performance.MaxSpeedByAltitude[i].MaxSpeedMetersPerSecond);
        }

        return maximum;
    }
}

/// <summary>
/// UnmetRequirements holds the messages in the order the checks ran; IsCompliant is true exactly
/// when it is empty.
/// </summary>
public sealed record CategoryComplianceResult(
    bool IsCompliant,
    IReadOnlyList<string> UnmetRequirements);
