/*
 * Collects the simulation's balancing numbers in one static class. It holds a list of ten
 * per-category entries, built once when the class is first used and wrapped by Array.AsReadOnly so
 * writes through the list are rejected, plus nested static classes of constants for atmosphere,
 * aircraft performance, airframe, categories and engines. Nothing here computes anything or
 * changes state, so other code only reads these values. C# copies const values into each
 * referencing assembly at compile time, so an edit here reaches dependent assemblies only after
 * they are rebuilt. Many constants come as Min/Max pairs that bound a range, and several line up
 * with values in other groups.
 */
using System;
using System.Collections.Generic;

namespace GalviVo.Core.Balance
{
    /// <summary>
    /// Central tuning constants for the formulas the simulation uses, grouped by domain
    /// so balancing changes can be made in one place.
    /// </summary>
    public static class GalviVoTuning
    {
        /// <summary>
        /// Per-category design-space targets. Ordering mirrors
        /// <see cref="GalviVo.Core.Categories.AircraftCategory"/>.
        /// </summary>
        public static IReadOnlyList<AircraftCategoryTuningEntry> CategoryEntries { get; } =
            System.Array.AsReadOnly(new[]
            {
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.LightSportAndRecreational,
                    "Light Sport and Recreational",
                    1, 2, 0, 1200, 60, 150, 200, 1000, 150, 350,
                    -150, -14, 0, 1.02),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.LightMultiRolePiston,
                    "Light Multi-role Piston",
                    1, 2, 0, 6000, 180, 300, 800, 1500, 800, 1500,
                    75, -6, 0, 0.98),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.TurbopropRegional,
                    "Turboprop Regional",
                    1, 2, 2500, 23000, 300, 550, 1000, 2500, 1200, 7000,
                    500, 0, 0, 0.9),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.RegionalJet,
                    "Regional Jet",
                    2, 2, 5000, 45000, 600, 800, 2000, 6000, 8000, 20000,
                    1500, 0, 0, 0.88),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.MediumTransportNarrowBody,
                    "Medium Transport (Narrow-body)",
                    2, 4, 15000, 90000, 700, 900, 3000, 10000, 10000, 50000,
                    3000, 6, 0.1, 0.84),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.HeavyTransportWideBody,
                    "Heavy Transport and Cargo (Wide-body)",
                    2, 6, 20000, 300000, 700, 1000, 8000, 15000, 30000, 300000,
                    5000, 8, 0.12, 0.72),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.SpecialCivil,
                    "Special Civil",
                    1, 2, 4000, 60000, 150, 600, 500, 2500, 1500, 8000,
                    3000, -8, 0, 0.92),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.BusinessVipJet,
                    "Business and VIP Jet",
                    1, 4, 5000, 45000, 600, 950, 2500, 9000, 1500, 15000,
                    2000, 3, 0.1, 0.8),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.MilitaryTactical,
                    "Military Tactical",
                    1, 2, 5000, 40000, 900, 3000, 1000, 5000, 2000, 15000,
                    5000, 35, -0.1, 1.08),
                new AircraftCategoryTuningEntry(
                    GalviVo.Core.Categories.AircraftCategory.MilitaryStrategicSupport,
                    "Military Strategic and Support",
                    3, 20, 20000, 200000, 500, 900, 3000, 10000, 9000, 200000,
                    4000, -5, 0.12, 0.78)
            });

        /// <summary>
        /// Simplified International Standard Atmosphere constants used by the engine and aircraft models.
        /// </summary>
        public static class Atmosphere
        {
            /// <summary>
            /// 1.225 kg/m³ is the International Standard Atmosphere density at sea level and 15 °C.
            /// </summary>
            public const double SeaLevelDensityKilogramsPerCubicMeter = 1.225;
            /// <summary>
            /// With the exponent below, this matches the ISA troposphere relation density = 1.225 ×
            /// (1 − 2.25577e-05 × h)^4.256 for h in meters. That relation holds only up to about 11
            /// km, and its base reaches zero near 44.3 km (1 / 2.25577e-05).
            /// </summary>
            public const double DensityGradient = 2.25577e-05;
            /// <summary>
            /// Traced through that relation, 5000 m gives 1 − 0.1128 = 0.8872, and 0.8872^4.256 ≈
            /// 0.601, or about 0.736 kg/m³. 10000 m gives 0.7744^4.256 ≈ 0.337, or about 0.413
            /// kg/m³.
            /// </summary>
            public const double DensityExponent = 4.256;

            /// <summary>
            /// The three heights ascend from sea level and all stay inside the 11 km band of the
            /// density relation. The 5000 m and 10000 m entries equal PropCruiseAltitudeMeters and
            /// JetCruiseAltitudeMeters.
            /// </summary>
            public static readonly double[] EvaluationAltitudesMeters = { 0, 5000, 10000 };
        }

        /// <summary>
        /// Performance rules for weight, takeoff, cruise, and jet-speed adjustments.
        /// </summary>
        public static class AircraftPerformance
        {
            public const double PropulsivePowerEfficiency = 0.82;
            /// <summary>
            /// At 0.72 kg per liter, the airframe fuel range of 50 to 50000 liters spans 36 kg to
            /// 36000 kg of fuel.
            /// </summary>
            public const double FuelDensityKilogramsPerLiter = 0.72;
            /// <summary>
            /// This is standard gravity, the internationally defined value in m/s².
            /// </summary>
            public const double GravityMetersPerSecondSquared = 9.80665;
            /// <summary>
            /// The drag coefficient bounds 0.012 to 0.12 span a factor of ten.
            /// </summary>
            public const double MinimumDragCoefficient = 0.012;
            public const double MaximumDragCoefficient = 0.12;
            /// <summary>
            /// The lift coefficient range runs from 0.35 to 2.2, and the takeoff maximum of 2.1
            /// sits just inside its upper end.
            /// </summary>
            public const double MinimumLiftCoefficient = 0.35;
            public const double MaximumLiftCoefficient = 2.2;
            /// <summary>
            /// The 180 kg floor lies below the 210 kg base-systems figure on its own.
            /// </summary>
            public const double MinimumEmptyWeightKilograms = 180;
            public const double EmptyWeightBaseSystemsKilograms = 210;
            public const double EmptyWeightPerEngineSystemsKilograms = 90;
            public const double EmptyWeightPerCrewSystemsKilograms = 36;
            /// <summary>
            /// 0.05 is a five percent margin expressed as a fraction.
            /// </summary>
            public const double WetWeightMarginRatio = 0.05;
            public const double MaximumLiftCoefficientTakeoff = 2.1;
            /// <summary>
            /// 10000 m for jets and 5000 m for propeller aircraft are the two upper evaluation
            /// altitudes in Atmosphere.
            /// </summary>
            public const double JetCruiseAltitudeMeters = 10000;
            public const double PropCruiseAltitudeMeters = 5000;
            /// <summary>
            /// 35 m/s is 126 km/h.
            /// </summary>
            public const double MinimumCruiseSpeedMetersPerSecond = 35;
            /// <summary>
            /// Because this is per kilogram, 1000 kg corresponds to 0.35 and 10000 kg to 3.5.
            /// </summary>
            public const double ManeuverabilityWeightPenaltyPerKilogram = 0.00035;
            /// <summary>
            /// The body frontal-area result is bounded to 0.5 to 180 m². That lower bound sits
            /// below the 0.8 m² base and differs from the fuselage bounds in Airframe (0.6 to 140
            /// m²).
            /// </summary>
            public const double BodyFrontalAreaBaseSquareMeters = 0.8;
            public const double BodyFrontalAreaWeightExponent = 0.55;
            public const double BodyFrontalAreaWeightScale = 0.3;
            public const double BodyFrontalAreaWingExponent = 0.45;
            public const double BodyFrontalAreaWingScale = 0.05;
            public const double BodyFrontalAreaMinSquareMeters = 0.5;
            public const double BodyFrontalAreaMaxSquareMeters = 180;

            public const double MultiEngineReliabilityPenaltyFactor = 0.55;

            /// <summary>
            /// These four speeds are in km/h, while most speeds in this class are in m/s; 300 km/h
            /// is about 83.3 m/s. The reduction endpoints fall from 0.4 at 100 km/h to 0.05 at 300
            /// km/h. The increase endpoints mirror them, from 0.05 at 1000 km/h to 0.4 at 5000
            /// km/h. Speeds between 300 and 1000 km/h lie outside both pairs of endpoints.
            /// </summary>
            public const double SpeedWeightReductionMinSpeedKilometersPerHour = 100.0;
            public const double SpeedWeightReductionMaxSpeedKilometersPerHour = 300.0;
            public const double SpeedWeightReductionAtMinSpeed = 0.4;
            public const double SpeedWeightReductionAtMaxSpeed = 0.05;
            public const double SpeedWeightIncreaseMinSpeedKilometersPerHour = 1000.0;
            public const double SpeedWeightIncreaseMaxSpeedKilometersPerHour = 5000.0;
            public const double SpeedWeightIncreaseAtMinSpeed = 0.05;
            public const double SpeedWeightIncreaseAtMaxSpeed = 0.4;
            /// <summary>
            /// 52 m/s is 187.2 km/h. As a check on the fraction below, 0.42 of a 100 m/s top speed
            /// is 42 m/s, which is under this 52 m/s figure.
            /// </summary>
            public const double TakeoffSpeedMinMetersPerSecond = 52;
            public const double TakeoffSpeedMaxSpeedFraction = 0.42;
            /// <summary>
            /// 1.18 and 1.12 are margins of 18 and 12 percent.
            /// </summary>
            public const double LiftMarginMultiplier = 1.18;
            public const double TakeoffRollingResistanceCoefficient = 0.03;
            public const double TakeoffAverageDragFactor = 0.35;
            public const double TakeoffDistanceSafetyFactor = 1.12;
            /// <summary>
            /// 28 m/s, about 100.8 km/h, is well under the 52 m/s takeoff minimum.
            /// </summary>
            public const double TakeoffPropellerMinimumSpeedMetersPerSecond = 28;

            /// <summary>
            /// 1.1 adds ten percent.
            /// </summary>
            public const double AircraftWeightWithFuelSafetyMultiplier = 1.1;
            public const double PayloadToEmptyWeightTransferRatio = 0.15;
            public const double CruiseLiftUsableCoefficient = 0.86;
            public const double CruiseLiftSafetySpeedMultiplier = 1.08;
            /// <summary>
            /// The aerodynamic speed factor is bounded asymmetrically around 1: 12 percent below
            /// (0.88) and 16 percent above (1.16). The reference lift-to-drag of 15 and the gain of
            /// 0.01 per unit sit alongside that clamp.
            /// </summary>
            public const double CruiseAerodynamicReferenceLiftToDrag = 15;
            public const double CruiseAerodynamicSpeedGainPerLiftToDrag = 0.01;
            public const double CruiseAerodynamicSpeedFactorMin = 0.88;
            public const double CruiseAerodynamicSpeedFactorMax = 1.16;
            public const double CruiseLiftSpeedBlendMin = 0.18;
            public const double CruiseLiftSpeedBlendMax = 0.65;
            /// <summary>
            /// The throttle exponent 1.08 is only slightly above linear. The minimum throttle of
            /// 0.05 and the fuel burn floor of 0.1 kg/h keep these quantities above zero.
            /// </summary>
            public const double CruiseFuelIdleFraction = 0.30;
            public const double CruiseFuelThrottleExponent = 1.08;
            public const double CruiseMinimumThrottleFraction = 0.05;
            public const double CruiseMinimumFuelBurnKilogramsPerHour = 0.1;
            public const double CruiseInducedDragFactor = 0.005;

            /// <summary>
            /// The four descending bypass thresholds (8, 4, 1, 0.35) split bypass ratio into five
            /// bands, matching the five speed limits. Those limits rise from 320 m/s (about 1152
            /// km/h) for high bypass to 1020 m/s (about 3672 km/h) for turbojet-like engines. Every
            /// threshold lies inside the engine bypass range of 0.1 to 50.
            /// </summary>
            public const double JetSpeedEnvelopeBypassHighThreshold = 8;
            public const double JetSpeedEnvelopeBypassMediumThreshold = 4;
            public const double JetSpeedEnvelopeBypassLowThreshold = 1;
            public const double JetSpeedEnvelopeBypassVeryLowThreshold = 0.35;
            public const double JetSpeedEnvelopeHighBypassLimitMetersPerSecond = 320;
            public const double JetSpeedEnvelopeMediumBypassLimitMetersPerSecond = 360;
            public const double JetSpeedEnvelopeLowBypassLimitMetersPerSecond = 520;
            public const double JetSpeedEnvelopeVeryLowBypassLimitMetersPerSecond = 760;
            public const double JetSpeedEnvelopeTurbojetLikeLimitMetersPerSecond = 1020;
            /// <summary>
            /// No category factor exceeds 1.0: default and military tactical stay at 1.0, and the
            /// rest fall as low as 0.86 for special civil.
            /// </summary>
            public const double JetSpeedEnvelopeCategoryDefaultFactor = 1.0;
            public const double JetSpeedEnvelopeCategoryRegionalJetFactor = 0.92;
            public const double JetSpeedEnvelopeCategoryBusinessJetFactor = 0.95;
            public const double JetSpeedEnvelopeCategoryMediumTransportFactor = 0.90;
            public const double JetSpeedEnvelopeCategoryHeavyTransportFactor = 0.88;
            public const double JetSpeedEnvelopeCategorySpecialCivilFactor = 0.86;
            public const double JetSpeedEnvelopeCategoryMilitaryStrategicFactor = 0.90;
            public const double JetSpeedEnvelopeCategoryMilitaryTacticalFactor = 1.0;

            /// <summary>
            /// The gains at 10 km fall as bypass rises, from 0.35 to 0.02, giving five values
            /// against the four bypass thresholds.
            /// </summary>
            public const double JetAltitudeGainVeryLowBypassAtTenKilometers = 0.35;
            public const double JetAltitudeGainLowBypassAtTenKilometers = 0.22;
            public const double JetAltitudeGainMediumBypassAtTenKilometers = 0.12;
            public const double JetAltitudeGainHighBypassAtTenKilometers = 0.06;
            public const double JetAltitudeGainVeryHighBypassAtTenKilometers = 0.02;
            /// <summary>
            /// Only military tactical, business and regional jets get a bonus here, of 0.08, 0.03
            /// and 0.02 respectively.
            /// </summary>
            public const double JetAltitudeGainMilitaryTacticalBonus = 0.08;
            public const double JetAltitudeGainBusinessJetBonus = 0.03;
            public const double JetAltitudeGainRegionalJetBonus = 0.02;
        }

        /// <summary>
        /// Airframe and structure design rules.
        /// </summary>
        public static class Airframe
        {
            /// <summary>
            /// Crew is bounded to the whole numbers 1 through 20.
            /// </summary>
            public const int CrewMin = 1;
            public const int CrewMax = 20;
            public const double FuelMinLiters = 50;
            public const double FuelMaxLiters = 50000;
            /// <summary>
            /// Wood-fabric designs are capped at 15000 kg total weight. The small wood-truss
            /// reduction starts from a 3000 kg threshold and is capped at 30 percent.
            /// </summary>
            public const double WoodFabricMaximumTotalWeightKilograms = 15000;
            public const double SmallWoodTrussWeightReductionThresholdKilograms = 3000;
            public const double SmallWoodTrussMaxWeightReductionRatio = 0.3;

            /// <summary>
            /// Cleanliness is held in percent, from 0 to 20. At its top it is paired with at most a
            /// five percent rise in production cost and a twenty percent rise in man-days.
            /// </summary>
            public const double AerodynamicCleanlinessMinPercent = 0;
            public const double AerodynamicCleanlinessMaxPercent = 20;

            /// <summary>
            /// The runway lengths double at each step: 500, 1000, then 2000 m.
            /// </summary>
            public const double RunwayShortLengthMeters = 500;
            public const double RunwayMediumLengthMeters = 1000;
            public const double RunwayLongLengthMeters = 2000;

            /// <summary>
            /// The structural area scale is clamped to 0.3 to 40, with exponent 1.28 and a minimum
            /// ratio of 0.2.
            /// </summary>
            public const double StructuralAreaScaleMinRatio = 0.2;
            public const double StructuralAreaScaleExponent = 1.28;
            public const double StructuralAreaScaleMin = 0.3;
            public const double StructuralAreaScaleMax = 40;

            /// <summary>
            /// An exponent of 1.44 means doubling the base quantity multiplies the result by
            /// 2^1.44, about 2.71.
            /// </summary>
            public const double WingMassExponent = 1.44;
            public const double WingMassCoefficient = 4.9;
            public const double WingReinforcementMassBaseShare = 0.24;
            public const double WingReinforcementMassExponent = 1.6;
            /// <summary>
            /// Wing systems mass per square meter is a 1.35 base plus 0.18 for each engine.
            /// </summary>
            public const double WingSystemsMassBasePerSquareMeter = 1.35;
            public const double WingSystemsMassPerEnginePerSquareMeter = 0.18;

            public const double AerodynamicCleanlinessMaxProductionCostIncreaseRatio = 0.05;
            public const double AerodynamicCleanlinessMaxProductionManDaysIncreaseRatio = 0.2;

            /// <summary>
            /// The 3.2 m base is below the 4 m minimum length, and the upper length bound is 95 m.
            /// </summary>
            public const double AircraftLengthBaseMeters = 3.2;
            public const double AircraftLengthWingAreaScale = 0.6;
            public const double AircraftLengthWingAreaExponent = 0.36;
            public const double AircraftLengthWeightScale = 1.25;
            public const double AircraftLengthWeightExponent = 0.31;
            public const double AircraftLengthMinMeters = 4;
            public const double AircraftLengthMaxMeters = 95;
            /// <summary>
            /// The stretch bonuses are measured against 30 m² of wing and 10000 kg of weight, and
            /// are capped at 1.7 and 0.6 respectively.
            /// </summary>
            public const double AircraftLengthWingStretchReferenceArea = 30;
            public const double AircraftLengthWingStretchExponent = 0.35;
            public const double AircraftLengthWingStretchScale = 0.5;
            public const double AircraftLengthWingStretchMaxBonus = 1.7;
            public const double AircraftLengthWeightStretchReferenceKilograms = 10000;
            public const double AircraftLengthWeightStretchExponent = 0.3;
            public const double AircraftLengthWeightStretchScale = 0.25;
            public const double AircraftLengthWeightStretchMaxBonus = 0.6;

            /// <summary>
            /// Fuselage frontal area is bounded more narrowly (0.6 to 140 m²) than the body frontal
            /// area in AircraftPerformance.
            /// </summary>
            public const double FuselageFrontalAreaPerLength = 0.17;
            public const double FuselageFrontalAreaWeightSqrtScale = 0.0065;
            public const double FuselageFrontalAreaMinSquareMeters = 0.6;
            public const double FuselageFrontalAreaMaxSquareMeters = 140;
        }

        /// <summary>
        /// Category-specific design assumptions.
        /// </summary>
        public static class Categories
        {
            /// <summary>
            /// At 250 kg each, 100 passengers correspond to 25000 kg.
            /// </summary>
            public const double PayloadKilogramsPerPassenger = 250;
        }

        /// <summary>
        /// Engine design, optimization, altitude, and atmospheric density rules.
        /// </summary>
        public static class Engine
        {
            /// <summary>
            /// Reliability is a fraction whose upper bound of 0.995 stops short of 1.
            /// </summary>
            public const double MinimumReliability = 0.30;
            public const double MaximumReliability = 0.995;

            /// <summary>
            /// Piston bounds are 2 to 48 cylinders, compression 3 to 16 and 500 to 7000 rpm.
            /// Optimization runs from 1000 to 10000.
            /// </summary>
            public const int PistonCylinderMin = 2;
            public const int PistonCylinderMax = 48;
            public const double PistonCompressionMin = 3;
            public const double PistonCompressionMax = 16;
            public const double PistonOptimizationMin = 1000;
            public const double PistonOptimizationMax = 10000;
            public const double PistonSpeedMinRpm = 500;
            public const double PistonSpeedMaxRpm = 7000;

            /// <summary>
            /// Jet bounds are compression 10 to 100, turbine diameter 0.05 to 4 m, bypass 0.1 to 50
            /// and 2000 to 200000 rpm.
            /// </summary>
            public const double JetCompressionMin = 10;
            public const double JetCompressionMax = 100;
            public const double JetTurbineDiameterMinMeters = 0.05;
            public const double JetTurbineDiameterMaxMeters = 4;
            public const double JetBypassRatioMin = 0.1;
            public const double JetBypassRatioMax = 50;
            public const double JetSpeedMinRpm = 2000;
            public const double JetSpeedMaxRpm = 200000;

            /// <summary>
            /// Between enabled (1.20) and disabled (0.80), the power factors differ by a ratio of
            /// 1.5. The afterburner weight, cost and man-day multipliers are 1.35, 1.55 and 1.40.
            /// </summary>
            public const double JetAfterburnerEnabledPowerFactor = 1.20;
            public const double JetAfterburnerDisabledPowerFactor = 0.80;
            public const double JetAfterburnerWeightMultiplier = 1.35;
            public const double JetAfterburnerCostMultiplier = 1.55;
            public const double JetAfterburnerProductionManDaysMultiplier = 1.40;

            /// <summary>
            /// The divisor 10000 equals PistonOptimizationMax, and the normalized delta is capped
            /// at 1.45.
            /// </summary>
            public const double OptimizationNormalizedDeltaDivisor = 10000;
            public const double OptimizationNormalizedDeltaMax = 1.45;
            public const double OptimizationProximityBonusScale = 0.12;
            public const double OptimizationMismatchPenaltyScale = 0.20;
            /// <summary>
            /// Turbo carries a smaller penalty multiplier than the supercharger (0.55 vs 0.65) and
            /// a larger bonus (0.015 vs 0.010). The resulting factor is clamped to 0.82 to 1.16.
            /// </summary>
            public const double OptimizationTurboPenaltyMultiplier = 0.55;
            public const double OptimizationSuperchargerPenaltyMultiplier = 0.65;
            public const double OptimizationTurboBonus = 0.015;
            public const double OptimizationSuperchargerBonus = 0.010;
            public const double OptimizationFactorMin = 0.82;
            public const double OptimizationFactorMax = 1.16;

            /// <summary>
            /// The exponent starts from 0.62 and is clamped to 0.32 to 0.66. The ISA density ratio
            /// is about 0.601 at 5000 m and 0.337 at 10000 m, both well above the 0.05 floor.
            /// </summary>
            public const double JetAltitudeDensityExponentBase = 0.62;
            public const double JetAltitudeBypassExponentSlope = 0.015;
            public const double JetAltitudeBypassExponentMaxBypass = 15;
            public const double JetAltitudeCompressionExponentSlope = 0.0018;
            public const double JetAltitudeCompressionExponentReference = 20;
            public const double JetAltitudeCoolingExponentSlope = 0.05;
            public const double JetAltitudeCoolingExponentReference = 0.7;
            /// <summary>
            /// Turbojets raise the exponent by 0.05, and turbofans lower it by 0.02.
            /// </summary>
            public const double JetAltitudeTurbojetExponentDelta = 0.05;
            public const double JetAltitudeTurbofanExponentDelta = -0.02;
            public const double JetAltitudeExponentMin = 0.32;
            public const double JetAltitudeExponentMax = 0.66;
            public const double JetAltitudeDensityRatioMin = 0.05;

            /// <summary>
            /// Turbo gives more power than the supercharger (1.28 vs 1.20). It also lowers the fuel
            /// factor to 0.98, where the supercharger raises it to 1.08.
            /// </summary>
            public const double TurboBoostPowerFactor = 1.28;
            public const double SuperchargerBoostPowerFactor = 1.20;
            public const double TurboBoostFuelFactor = 0.98;
            public const double SuperchargerBoostFuelFactor = 1.08;
            public const double TurboBoostJetFactor = 1.05;
            public const double SuperchargerBoostJetFactor = 1.03;
            /// <summary>
            /// The piston reliability penalties are roughly double the jet ones: 0.060 vs 0.030 for
            /// turbo, and 0.045 vs 0.020 for the supercharger.
            /// </summary>
            public const double TurboBoostJetReliabilityPenalty = 0.030;
            public const double SuperchargerBoostJetReliabilityPenalty = 0.020;
            public const double TurboBoostPistonReliabilityPenalty = 0.060;
            public const double SuperchargerBoostPistonReliabilityPenalty = 0.045;

            /// <summary>
            /// A carburetor keeps 93 percent of power. The cost and man-day discounts of 4200 and 6
            /// are absolute amounts, not ratios.
            /// </summary>
            public const double CarburetorPowerFactor = 0.93;
            public const double CarburetorCostDiscount = 4200;
            public const double CarburetorProductionManDayDiscount = 6;

            /// <summary>
            /// The 0.22 m base diameter is below the 0.25 m minimum, which is itself bounded above
            /// by 2.3 m.
            /// </summary>
            public const double PistonDerivedDiameterBaseMeters = 0.22;
            public const double PistonDerivedDiameterPerLiter = 0.042;
            public const double PistonDerivedDiameterCylinderFactor = 0.004;
            public const double PistonDerivedDiameterMinMeters = 0.25;
            public const double PistonDerivedDiameterMaxMeters = 2.3;
            /// <summary>
            /// The reference speed is clamped to 30 to 130 m/s, so its 25 m/s base sits below that
            /// range.
            /// </summary>
            public const double PistonThrustReferenceSpeedBaseMetersPerSecond = 25;
            public const double PistonThrustReferenceSpeedPowerExponent = 0.52;
            public const double PistonThrustReferenceSpeedPowerScale = 0.9;
            public const double PistonThrustReferenceSpeedRpmScale = 0.45;
            public const double PistonThrustReferenceSpeedMinMetersPerSecond = 30;
            public const double PistonThrustReferenceSpeedMaxMetersPerSecond = 130;

            /// <summary>
            /// Engine length is bounded to 0.4 to 12 m, just under the 0.42 m base.
            /// </summary>
            public const double EngineLengthBaseMeters = 0.42;
            public const double EngineLengthDiameterScale = 1.25;
            public const double EngineLengthCompressionScale = 0.028;
            public const double EngineLengthPistonDisplacementScale = 0.018;
            public const double EngineLengthMinMeters = 0.4;
            public const double EngineLengthMaxMeters = 12;
            /// <summary>
            /// Engine frontal area is bounded to 0.04 to 14 m².
            /// </summary>
            public const double EngineFrontalAreaCompressionScale = 0.006;
            public const double EngineFrontalAreaCoolingScale = 0.2;
            public const double EngineFrontalAreaMinSquareMeters = 0.04;
            public const double EngineFrontalAreaMaxSquareMeters = 14;

            /// <summary>
            /// The complexity penalties rise from 0.02 to 0.12 across the seven listed kinds, and
            /// the three jet kinds all sit above the four piston kinds.
            /// </summary>
            public const double ComplexityPenaltyPiston = 0.02;
            public const double ComplexityPenaltyInline = 0.03;
            public const double ComplexityPenaltyV = 0.04;
            public const double ComplexityPenaltyRadial = 0.05;
            public const double ComplexityPenaltyJet = 0.08;
            public const double ComplexityPenaltyTurbojet = 0.10;
            public const double ComplexityPenaltyTurbofan = 0.12;
        }
    }
}
