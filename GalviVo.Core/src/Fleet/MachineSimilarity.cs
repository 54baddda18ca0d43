/*
 * Scores how far apart two engines or two aircraft are in construction, as a percentage from 0 to
 * 100, and decides whether they may share spare parts. Each public method first collects hard
 * reasons such as a different family, architecture or structure. It then feeds weighted parameter
 * comparisons into a private Score accumulator and finishes with Score.Finish. Any hard reason
 * forces the result to 100 percent. Otherwise the summed weights, capped at 100, decide, and parts
 * can be shared at 10 percent or less.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Fleet;

using Math = System.Math;

public sealed record MachineSimilarityResult(double DifferencePercent, bool CanShareParts, IReadOnlyList<MachineDifferenceComponent> Breakdown, IReadOnlyList<string> Reasons);

public static class MachineSimilarityCalculator
{
    /// <summary>
    /// This is an inclusive limit, so a result of exactly 10 still allows shared parts;
    /// EngineDifference also uses it as the weight for Maximum RPM.
    /// </summary>
    public const double MaximumSharedPartsDifferencePercent = 10d;

    public static MachineSimilarityResult EngineDifference(Engine left, Engine right, bool sameFamily = true)
    {
        if (left is null) throw new ArgumentNullException(nameof(left));
        if (right is null) throw new ArgumentNullException(nameof(right));
        var a = left.Parameters;
        var b = right.Parameters;
        var reasons = new List<string>();
        if (!sameFamily) reasons.Add("Different engine family lineage");
        if (left.Definition.EngineType != right.Definition.EngineType) reasons.Add("Different engine architecture");
        if (a.CylinderCount != b.CylinderCount) reasons.Add("Different cylinder count");
        // Turbojets and turbofans are compared on turbine diameter, bypass ratio and afterburner;
        // every other engine type is compared on displacement, compression ratio and injection.
        // The choice follows the left engine only, but a type mismatch has already added a reason
        // that forces 100 percent.
        bool jet = left.Definition.EngineType is EngineType.Turbojet or EngineType.Turbofan;
        var score = new Score();
        // The engine weights add up to 108, so differences at their largest are capped at 100 by
        // Finish. Example: a displacement of 2.0 against 1.8 gives 0.2 / 2.0 * 40 = 4 points.
        score.Numeric(jet ? "Turbine diameter" : "Displacement", jet ? a.TurbineDiameterMeters : a.DisplacementLiters, jet ? b.TurbineDiameterMeters : b.DisplacementLiters, 40);
        score.Numeric(jet ? "Bypass ratio" : "Compression ratio", jet ? a.BypassRatio : a.CompressionRatio, jet ? b.BypassRatio : b.CompressionRatio, 12);
        score.Numeric("Maximum RPM", a.MaximumSpeed, b.MaximumSpeed, MaximumSharedPartsDifferencePercent);
        score.Numeric("Cooling", a.CoolingEfficiency, b.CoolingEfficiency, 8);
        score.Discrete("Boost", a.BoostType, b.BoostType, 8);
        if (jet) score.Discrete("Afterburner", a.HasAfterburner, b.HasAfterburner, 5);
        else score.Discrete("Injection", a.PistonInjectionType, b.PistonInjectionType, 5);
        score.Numeric("Precision engineering", a.PrecisionEngineeringLevel, b.PrecisionEngineeringLevel, 7);
        score.Numeric("Construction durability", a.DurabilityLevel, b.DurabilityLevel, 8);
        score.Numeric("Efficiency optimization", a.EfficiencyOptimizationsPercent, b.EfficiencyOptimizationsPercent, 6);
        score.Numeric("Optimization altitude", a.OptimizationAltitudeMeters, b.OptimizationAltitudeMeters, 4);
        return score.Finish(reasons);
    }

    public static MachineSimilarityResult AircraftDifference(Aircraft.Aircraft left, Aircraft.Aircraft right, bool sameFamily = true)
    {
        if (left is null) throw new ArgumentNullException(nameof(left));
        if (right is null) throw new ArgumentNullException(nameof(right));
        var a = left.Airframe.Parameters;
        var b = right.Airframe.Parameters;
        var reasons = new List<string>();
        // Unlike EngineDifference, a family mismatch is also found here by comparing the family
        // definition Ids ordinally, not only from the sameFamily flag.
        if (!sameFamily || !string.Equals(left.FamilyDefinition.Id, right.FamilyDefinition.Id, StringComparison.Ordinal))
            reasons.Add("Different aircraft family");
        if (a.StructureType != b.StructureType) reasons.Add("Different airframe structure");
        if (a.MaterialType != b.MaterialType) reasons.Add("Different structural material");
        if (a.EngineCount != b.EngineCount) reasons.Add("Different engine count");
        var score = new Score();
        score.Numeric("Wing area", a.WingAreaSquareMeters, b.WingAreaSquareMeters, 30);
        score.Numeric("Wing aspect ratio", a.WingAspectRatio, b.WingAspectRatio, 15);
        score.Numeric("Fuel capacity", a.FuelAmountLiters, b.FuelAmountLiters, 12);
        score.Numeric("Engine cowling", a.EngineCowling, b.EngineCowling, 8);
        score.Numeric("Aerodynamic cleanliness", a.AerodynamicCleanlinessPercent, b.AerodynamicCleanlinessPercent, 8);
        score.Numeric("Precision engineering", a.PrecisionEngineeringLevel, b.PrecisionEngineeringLevel, 5);
        // Durability, equipment, payload and cabin entries come from the type definition rather
        // than the airframe parameters.
        score.Numeric("Construction durability", left.TypeDefinition.ConstructionDurabilityLevel, right.TypeDefinition.ConstructionDurabilityLevel, 7);
        score.Discrete("Wing position", a.WingPosition, b.WingPosition, 4);
        score.Discrete("Wing shape", a.WingShape, b.WingShape, 3);
        // Continuous profile settings are compared only when both airframes use the modular
        // profile. A mix of modular and non-modular always costs at least the 2 points of the
        // model flag.
        if (a.UseModularWingProfile && b.UseModularWingProfile)
        {
            score.Numeric("Wing design speed", a.WingDesignSpeedKph, b.WingDesignSpeedKph, 1);
            // Both values are shifted by 100 before the ratio, so -40 against 40 is scored as 60
            // against 140: 80 / 140 * 0.5 ≈ 0.29.
            score.Numeric("Wing load orientation", a.WingPayloadAgility + 100, b.WingPayloadAgility + 100, 0.5);
            score.Numeric("Wing profile efficiency", a.WingProfileEfficiency, b.WingProfileEfficiency, 0.5);
        }
        else
        {
            score.Discrete("Wing profile model", a.UseModularWingProfile, b.UseModularWingProfile, 2);
            score.Discrete("Wing profile", a.WingProfile, b.WingProfile, 2);
        }
        score.Discrete("Tail", a.TailType, b.TailType, 1);
        score.Discrete("Flaps", a.FlapType, b.FlapType, 0.5);
        score.Discrete("Leading-edge flaps", a.HasLeadingEdgeFlaps, b.HasLeadingEdgeFlaps, 0.5);
        score.Discrete("Landing gear", a.LandingGearType, b.LandingGearType, 1);
        score.Discrete("Navigation", left.TypeDefinition.NavigationEquipment, right.TypeDefinition.NavigationEquipment, 0.5);
        score.Discrete("Passenger cabin", left.TypeDefinition.HasPassengerCabin, right.TypeDefinition.HasPassengerCabin, 0.4);
        score.Discrete("Cargo space", left.TypeDefinition.HasCargoSpace, right.TypeDefinition.HasCargoSpace, 0.4);
        score.Discrete("Special equipment", left.TypeDefinition.HasSpecialEquipment, right.TypeDefinition.HasSpecialEquipment, 0.4);
        score.Discrete("Combat equipment", left.TypeDefinition.HasCombatEquipment, right.TypeDefinition.HasCombatEquipment, 0.4);
        score.Numeric("Weapon payload", left.TypeDefinition.WeaponPayloadKilograms, right.TypeDefinition.WeaponPayloadKilograms, 0.4);
        score.Numeric("Crew", a.CrewCount, b.CrewCount, 0.3);
        score.Discrete("Backup systems", a.HasBackupSystems, b.HasBackupSystems, 0.2);
        return score.Finish(reasons);
    }

    /// <summary>
    /// Accumulates weighted differences for a single comparison; each public method creates its own
    /// instance, so total and components start empty.
    /// </summary>
    private sealed class Score
    {
        private readonly List<MachineDifferenceComponent> components = new();
        private double total;
        /// <summary>
        /// Relative difference scaled by weight: the full weight when exactly one value is zero,
        /// and 0 when both are zero, which also avoids dividing by zero.
        /// </summary>
        public void Numeric(string name, double a, double b, double weight)
        {
            LifecycleCalculator.RequireFiniteNonNegative(a, name);
            LifecycleCalculator.RequireFiniteNonNegative(b, name);
            double max = Math.Max(a, b);
            Add(name, max == 0 ? 0 : Math.Abs(a - b) / max * weight);
        }
        /// <summary>
        /// Equality uses the default comparer of T, so any differing enum or boolean costs the
        /// whole weight.
        /// </summary>
        public void Discrete<T>(string name, T a, T b, double weight) => Add(name, EqualityComparer<T>.Default.Equals(a, b) ? 0 : weight);
        private void Add(string name, double amount)
        {
            total += amount;
            // Zero amounts still pass through total but are left out of the breakdown, so it lists
            // only parameters that differ.
            if (amount > 0) components.Add(new(name, amount));
        }
        public MachineSimilarityResult Finish(List<string> reasons)
        {
            // Example: with no reasons, a total of 7.5 gives 7.5 percent and shared parts; a total
            // of 12 gives 12 percent and no sharing; any reason gives 100.
            double percent = reasons.Count > 0 ? 100 : Math.Min(100, total);
            // The caller's reason list is extended here, so every result that cannot share parts
            // carries at least one reason.
            if (percent > MaximumSharedPartsDifferencePercent && reasons.Count == 0) reasons.Add("Construction difference exceeds ten percent");
            return new(percent, percent <= MaximumSharedPartsDifferencePercent, components.AsReadOnly(), reasons.AsReadOnly());
        }
    }
}
