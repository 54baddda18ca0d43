/*
 * Holds production-economy tuning for airframes and engines, along with helpers that turn these
 * values into numbers. Cost is parts cost plus man-days priced at a flat labor rate, with negative
 * inputs floored to zero. Airframe size is reduced to a structural index made of wing area plus
 * scaled payload and fuel. That index then drives base parts and man-days through power laws
 * anchored at a reference index. Engine architecture, compression ratio and aircraft role map to
 * multipliers or rates through switch expressions with fallback values. The methods share no state
 * beyond these constants.
 */
using GalviVo.Core.Engines;

namespace GalviVo.Core.Balance
{
    public static class ProductionEconomyBalance
    {
        /// <summary>
        /// Airframe values: a reference point with its exponents, material and structure
        /// multipliers where aluminum and monocoque are the 1.0 baseline, and signed rates for
        /// wing, profile, tail, flap, gear, systems, role and navigation choices.
        /// </summary>
        public static class Airframe
        {
            /// <summary>
            /// When the structural index equals this value, CalculateAirframeBaseParts and
            /// CalculateAirframeBaseManDays return exactly ReferenceParts and ReferenceManDays.
            /// </summary>
            public const double ReferenceStructuralIndex = 15.6;
            public const double ReferenceParts = 51500;
            public const double PartsExponent = 1.31;
            public const double ReferenceManDays = 245;
            public const double ManDaysExponent = 1.18;

            /// <summary>
            /// CalculateStructuralIndex divides by these, so 100 units of payload or 500 liters of
            /// fuel each add 1 to the index, the same as 1 unit of wing area.
            /// </summary>
            public const double PayloadIndexDivisor = 100;
            public const double FuelIndexDivisor = 500;
            public const double DefaultPayloadKilograms = 300;
            public const double BaseWeightPayloadFactor = 0.35;

            /// <summary>
            /// Wood is below the aluminum baseline on both counts (0.70 parts, 0.85 man-days), and
            /// composite is above it (1.45, 1.30).
            /// </summary>
            public const double WoodPartsMultiplier = 0.70;
            public const double WoodManDaysMultiplier = 0.85;
            public const double AluminumPartsMultiplier = 1.00;
            public const double AluminumManDaysMultiplier = 1.00;
            public const double CompositePartsMultiplier = 1.45;
            public const double CompositeManDaysMultiplier = 1.30;

            public const double TrussPartsMultiplier = 0.85;
            public const double TrussManDaysMultiplier = 0.90;
            public const double MonocoquePartsMultiplier = 1.00;
            public const double MonocoqueManDaysMultiplier = 1.00;

            public const double SweptWingPartsRate = 0.12;
            public const double SweptWingManDaysRate = 0.15;
            public const double DeltaWingPartsRate = 0.18;
            public const double DeltaWingManDaysRate = 0.20;
            public const double HighWingPartsRate = 0.04;
            public const double HighWingManDaysRate = 0.03;
            /// <summary>
            /// Rates are signed. The biplane, light-profile and no-flaps entries are the negative
            /// ones.
            /// </summary>
            public const double BiplanePartsRate = -0.35;
            public const double BiplaneManDaysRate = -0.25;

            public const double LightProfilePartsRate = -0.05;
            public const double LightProfileManDaysRate = -0.03;
            public const double LaminarProfilePartsRate = 0.12;
            public const double LaminarProfileManDaysRate = 0.18;
            public const double AcrobaticProfilePartsRate = 0.08;
            public const double AcrobaticProfileManDaysRate = 0.10;

            public const double TTailPartsRate = 0.04;
            public const double TTailManDaysRate = 0.06;
            public const double VTailPartsRate = 0.05;
            public const double VTailManDaysRate = 0.08;
            public const double TwinTailPartsRate = 0.07;
            public const double TwinTailManDaysRate = 0.08;

            public const double NoFlapsPartsRate = -0.04;
            public const double NoFlapsManDaysRate = -0.06;
            public const double FowlerFlapsPartsRate = 0.08;
            public const double FowlerFlapsManDaysRate = 0.12;
            public const double LeadingEdgeFlapsPartsRate = 0.10;
            public const double LeadingEdgeFlapsManDaysRate = 0.14;

            public const double SemiRetractableGearPartsRate = 0.05;
            public const double SemiRetractableGearManDaysRate = 0.08;
            public const double RetractableGearPartsRate = 0.12;
            public const double RetractableGearManDaysRate = 0.18;

            public const double BackupSystemsPartsRate = 0.08;
            public const double BackupSystemsManDaysRate = 0.12;
            public const double MaximumCleanlinessPartsRate = 0.08;
            /// <summary>
            /// Maximum cleanliness has the same parts rate as backup systems (0.08) but about twice
            /// the man-days rate (0.25 vs 0.12).
            /// </summary>
            public const double MaximumCleanlinessManDaysRate = 0.25;
            public const double AdditionalEngineInstallationPartsRate = 0.015;
            public const double AdditionalEngineInstallationManDaysRate = 0.020;

            /// <summary>
            /// GetRolePartsRate and GetRoleManDaysRate read these. Combat is highest (0.35, 0.45),
            /// and the lowest are cargo's (0.08 parts, 0.07 man-days).
            /// </summary>
            public const double PassengerRolePartsRate = 0.12;
            public const double PassengerRoleManDaysRate = 0.12;
            public const double CargoRolePartsRate = 0.08;
            public const double CargoRoleManDaysRate = 0.07;
            public const double SpecialRolePartsRate = 0.25;
            public const double SpecialRoleManDaysRate = 0.30;
            public const double CombatRolePartsRate = 0.35;
            public const double CombatRoleManDaysRate = 0.45;

            /// <summary>
            /// Each navigation level pairs a minimum with a rate, for both parts and man-days. The
            /// advanced values are higher than the basic ones in every pair.
            /// </summary>
            public const double BasicNavigationMinimumParts = 4000;
            public const double BasicNavigationPartsRate = 0.02;
            public const double BasicNavigationMinimumManDays = 20;
            public const double BasicNavigationManDaysRate = 0.02;
            public const double AdvancedNavigationMinimumParts = 15000;
            public const double AdvancedNavigationPartsRate = 0.05;
            public const double AdvancedNavigationMinimumManDays = 60;
            public const double AdvancedNavigationManDaysRate = 0.05;
        }

        /// <summary>
        /// Engine production values: piston counts built from base, per-cylinder and per-liter
        /// terms, jet reference counts at a 1.2 m diameter, and multipliers for fuel system, boost,
        /// afterburner, bypass, rpm, cooling, altitude and efficiency optimization.
        /// </summary>
        public static class Engine
        {
            public const double PistonBaseParts = 200;
            public const double PistonCylinderParts = 115;
            public const double PistonReferenceCylinderVolumeLiters = 0.6;
            public const double PistonCylinderPartsExponent = 0.55;
            public const double PistonDisplacementPartsPerLiter = 140;
            public const double PistonBaseManDays = 14;
            public const double PistonCylinderManDays = 5.5;
            public const double PistonCylinderManDaysExponent = 0.45;
            public const double PistonDisplacementManDaysPerLiter = 5.83;

            public const double JetReferenceDiameterMeters = 1.2;
            public const double JetSizeExponent = 2.1;
            /// <summary>
            /// At the reference size a turbofan has about 1.83 times a turbojet's parts (55000 vs
            /// 30000) and 1.7 times its man-days (340 vs 200).
            /// </summary>
            public const double TurbojetReferenceParts = 30000;
            public const double TurbojetReferenceManDays = 200;
            public const double TurbofanReferenceParts = 55000;
            public const double TurbofanReferenceManDays = 340;

            public const double DirectInjectionPartsMultiplier = 1.08;
            public const double DirectInjectionManDaysMultiplier = 1.06;
            public const double TurboPartsMultiplier = 1.22;
            public const double TurboManDaysMultiplier = 1.20;
            public const double SuperchargerPartsMultiplier = 1.16;
            public const double SuperchargerManDaysMultiplier = 1.14;
            /// <summary>
            /// The afterburner has the largest single multipliers in this group, 1.35 on parts and
            /// 1.45 on man-days.
            /// </summary>
            public const double AfterburnerPartsMultiplier = 1.35;
            public const double AfterburnerManDaysMultiplier = 1.45;
            public const double BypassPartsIncreasePerPoint = 0.025;
            public const double BypassManDaysIncreasePerPoint = 0.035;
            /// <summary>
            /// Bypass increases are counted per point of ratio. This cap of 12 lies below
            /// EngineDesignerBalance's maximum bypass ratio of 20.
            /// </summary>
            public const double BypassPricingCap = 12;

            public const double PistonReferenceRpm = 2500;
            public const double JetReferenceRpm = 50000;
            public const double RpmStepRatio = 0.25;
            public const double RpmPartsIncreasePerStep = 0.08;
            public const double RpmManDaysIncreasePerStep = 0.10;

            public const double CoolingReference = 0.75;
            public const double CoolingStep = 0.10;
            public const double CoolingPartsIncreasePerStep = 0.04;
            public const double CoolingManDaysIncreasePerStep = 0.03;

            public const double AltitudeReferenceMeters = 1500;
            public const double AltitudeStepMeters = 1000;
            public const double AltitudePartsIncreasePerStep = 0.005;
            public const double AltitudeManDaysIncreasePerStep = 0.008;

            /// <summary>
            /// This matches EngineDesignerBalance.Engine.EfficiencyOptimizationMaxPercent, which is
            /// also 30.
            /// </summary>
            public const double EfficiencyOptimizationMaximumPercent = 30;
            public const double EfficiencyOptimizationMaximumPartsIncrease = 0.12;
            public const double EfficiencyOptimizationMaximumManDaysIncrease = 0.20;
        }

        /// <summary>
        /// The flat price per man-day that CalculateLaborCost applies.
        /// </summary>
        public const double LaborCostPerManDay = 80;

        public static double CalculateLaborCost(double manDays)
        {
            // Negative man-days are floored to 0, so the cost cannot go below zero. For example,
            // 10 man-days cost 10 × 80 = 800.
            return System.Math.Max(0, manDays) * LaborCostPerManDay;
        }

        public static double CalculateCompleteCost(double partsCost, double manDays)
        {
            // Parts cost is floored at 0 on its own, separately from labor. Parts 5000 with 10
            // man-days give 5000 + 800 = 5800, and parts -100 with 10 man-days give 0 + 800 = 800.
            return System.Math.Max(0, partsCost) + CalculateLaborCost(manDays);
        }

        public static double GetEngineArchitecturePartsMultiplier(EngineType type)
        {
            // V costs the most (1.08) and radial the least (0.90). Both jet types and any other
            // value give 1.00.
            return type switch
            {
                EngineType.V => 1.08,
                EngineType.Radial => 0.90,
                EngineType.Turbojet => 1.00,
                EngineType.Turbofan => 1.00,
                _ => 1.00
            };
        }

        public static double GetEngineArchitectureManDaysMultiplier(EngineType type)
        {
            // Same pattern as the parts multiplier, with V at 1.10 and radial at 0.95. Both jet
            // types and any other value give 1.00.
            return type switch
            {
                EngineType.V => 1.10,
                EngineType.Radial => 0.95,
                EngineType.Turbojet => 1.00,
                EngineType.Turbofan => 1.00,
                _ => 1.00
            };
        }

        public static double GetPistonCompressionPartsMultiplier(double ratio)
        {
            // Arms are tested from top to bottom, and each upper bound is inclusive. Ratio 6 gives
            // 0.90, 6.5 gives 1.00, 8 still gives 1.00, and anything above 16 gives 1.45. NaN
            // fails every relational pattern, so it also lands on 1.45.
            return ratio switch
            {
                <= 6 => 0.90,
                <= 8 => 1.00,
                <= 10 => 1.06,
                <= 12 => 1.14,
                <= 16 => 1.28,
                _ => 1.45
            };
        }

        public static double GetPistonCompressionManDaysMultiplier(double ratio)
        {
            // Same tiers as the parts multiplier but with smaller steps, from 0.92 at 6 or below
            // to 1.32 above 16.
            return ratio switch
            {
                <= 6 => 0.92,
                <= 8 => 1.00,
                <= 10 => 1.04,
                <= 12 => 1.10,
                <= 16 => 1.20,
                _ => 1.32
            };
        }

        public static double GetJetCompressionPartsMultiplier(double ratio)
        {
            // Jet tiers are wider than the piston ones: the 1.00 band ends at 12, and anything
            // above 40 gives 1.80. For example, ratio 25 fails the <= 20 arm, matches <= 30 and
            // gives 1.28.
            return ratio switch
            {
                <= 6 => 0.85,
                <= 12 => 1.00,
                <= 20 => 1.12,
                <= 30 => 1.28,
                <= 40 => 1.50,
                _ => 1.80
            };
        }

        public static double GetJetCompressionManDaysMultiplier(double ratio)
        {
            // The man-days tiers follow the parts tiers. Ratio 25 gives 1.22, and anything above
            // 40 gives 1.65.
            return ratio switch
            {
                <= 6 => 0.90,
                <= 12 => 1.00,
                <= 20 => 1.10,
                <= 30 => 1.22,
                <= 40 => 1.40,
                _ => 1.65
            };
        }

        public static double CalculateStructuralIndex(double wingArea, double payload, double fuelLiters)
        {
            // Wing area is floored at 1 while payload and fuel are floored at 0, so the index is
            // at least 1. For example, wing 12, payload 300 and fuel 300 give 12 + 3 + 0.6 = 15.6,
            // the reference index.
            return System.Math.Max(1, wingArea)
                + System.Math.Max(0, payload) / Airframe.PayloadIndexDivisor
                + System.Math.Max(0, fuelLiters) / Airframe.FuelIndexDivisor;
        }

        public static double CalculateAirframeBaseParts(double structuralIndex)
        {
            // A power law anchored at the reference: index 15.6 gives 51500 parts. Doubling the
            // index to 31.2 scales the count by 2^1.31 ≈ 2.48, to about 127700. The Max with 1
            // keeps the base of Pow positive.
            return Airframe.ReferenceParts * System.Math.Pow(System.Math.Max(structuralIndex, 1) / Airframe.ReferenceStructuralIndex, Airframe.PartsExponent);
        }

        public static double CalculateAirframeBaseManDays(double structuralIndex)
        {
            // The same shape with exponent 1.18. Index 31.2 gives 245 × 2^1.18 ≈ 245 × 2.27 ≈ 555
            // man-days, so man-days grow more slowly than parts.
            return Airframe.ReferenceManDays * System.Math.Pow(System.Math.Max(structuralIndex, 1) / Airframe.ReferenceStructuralIndex, Airframe.ManDaysExponent);
        }

        /// <summary>
        /// These are the role rates in Airframe. A role with no cabin or equipment adds
        /// nothing.
        /// </summary>
        public static double GetRolePartsRate(AircraftCategoryRoleRequirement role)
        {
            // Each listed role maps to its Airframe parts rate. The discard arm also catches
            // numeric enum values that have no name, so this switch never throws.
            return role switch
            {
                AircraftCategoryRoleRequirement.PassengerCabin => Airframe.PassengerRolePartsRate,
                AircraftCategoryRoleRequirement.CargoSpace => Airframe.CargoRolePartsRate,
                AircraftCategoryRoleRequirement.SpecialEquipment => Airframe.SpecialRolePartsRate,
                AircraftCategoryRoleRequirement.CombatEquipment => Airframe.CombatRolePartsRate,
                _ => 0
            };
        }

        public static double GetRoleManDaysRate(AircraftCategoryRoleRequirement role)
        {
            // Follows GetRolePartsRate but with the man-days rates. Passenger cabin stays at 0.12,
            // while cargo drops to 0.07.
            return role switch
            {
                AircraftCategoryRoleRequirement.PassengerCabin => Airframe.PassengerRoleManDaysRate,
                AircraftCategoryRoleRequirement.CargoSpace => Airframe.CargoRoleManDaysRate,
                AircraftCategoryRoleRequirement.SpecialEquipment => Airframe.SpecialRoleManDaysRate,
                AircraftCategoryRoleRequirement.CombatEquipment => Airframe.CombatRoleManDaysRate,
                _ => 0
            };
        }
    }
}
