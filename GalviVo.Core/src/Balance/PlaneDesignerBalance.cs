/*
 * Holds the plane designer's fixed tuning numbers as compile-time constants and read-only tables,
 * with no logic of its own. The outer static class keeps one table of per-category entries and
 * nests groups for airframe, performance, historical technology curves and categories. Nothing
 * here can be changed at run time, so no call order is needed. Each read returns the same values.
 * The const fields are copied into calling code when it is compiled. The tables are built once,
 * when the class is first initialized.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Balance
{
    public static class PlaneDesignerBalance
    {
        /// <summary>
        /// Fifteen entries, one for each of the fifteen distinct AircraftCategory values listed,
        /// each with a display name, two integers and fourteen doubles. Array.AsReadOnly wraps an
        /// array that nothing else references, so callers cannot add, remove or replace entries. In
        /// every row the integer pair and the first ten doubles form six pairs whose first value
        /// never exceeds the second, e.g. 0.0 and 1_200.0, then 80.0 and 150.0. The last four
        /// doubles are not paired and may be negative.
        /// </summary>
        public static IReadOnlyList<AircraftCategoryBalanceEntry> CategoryEntries { get; } = Array.AsReadOnly(new[]
        {
            new AircraftCategoryBalanceEntry(AircraftCategory.LightSportAndRecreational, "Light Sport and Recreational", 1, 2, 0.0, 1_200.0, 80.0, 150.0, 100.0, 1_000.0, 50.0, 350.0, 55.0, 95.0, -350.0, 0.0, 0.0, 1.02),
            new AircraftCategoryBalanceEntry(AircraftCategory.LightMultiRolePiston, "Light Multi-role Piston", 1, 2, 0.0, 6_000.0, 120.0, 300.0, 400.0, 1_500.0, 400.0, 1_500.0, 45.0, 85.0, 75.0, -6.0, 0.0, 0.98),
            new AircraftCategoryBalanceEntry(AircraftCategory.TurbopropRegional, "Turboprop Regional", 1, 2, 2_500.0, 23_000.0, 300.0, 550.0, 1_000.0, 2_500.0, 1_200.0, 7_000.0, 28.0, 62.0, 500.0, 0.0, 0.0, 0.90),
            new AircraftCategoryBalanceEntry(AircraftCategory.RegionalJet, "Regional Jet", 2, 2, 5_000.0, 45_000.0, 600.0, 800.0, 2_000.0, 6_000.0, 8_000.0, 20_000.0, 22.0, 52.0, 1_500.0, 0.0, 0.0, 0.88),
            new AircraftCategoryBalanceEntry(AircraftCategory.MediumTransportNarrowBody, "Medium Transport (Narrow-body)", 2, 4, 15_000.0, 90_000.0, 700.0, 900.0, 3_000.0, 10_000.0, 10_000.0, 45_000.0, 12.0, 34.0, 3_000.0, 6.0, 0.10, 0.84),
            new AircraftCategoryBalanceEntry(AircraftCategory.HeavyTransportWideBody, "Heavy Transport and Cargo (Wide-body)", 2, 6, 20_000.0, 300_000.0, 700.0, 1_000.0, 8_000.0, 15_000.0, 30_000.0, 200_000.0, 4.0, 18.0, 5_000.0, 8.0, 0.12, 0.72),
            new AircraftCategoryBalanceEntry(AircraftCategory.SpecialCivil, "Special Civil", 1, 2, 4_000.0, 60_000.0, 150.0, 550.0, 500.0, 2_500.0, 1_500.0, 5_000.0, 20.0, 55.0, 2_000.0, -8.0, 0.0, 0.92),
            new AircraftCategoryBalanceEntry(AircraftCategory.BusinessVipJet, "Business and VIP Jet", 1, 4, 5_000.0, 45_000.0, 600.0, 950.0, 2_500.0, 9_000.0, 1_500.0, 10_000.0, 24.0, 58.0, 1_500.0, 3.0, 0.10, 0.80),
            new AircraftCategoryBalanceEntry(AircraftCategory.MilitaryTactical, "Military Tactical", 1, 2, 5_000.0, 40_000.0, 600.0, 2_000.0, 1_000.0, 5_000.0, 2_000.0, 15_000.0, 42.0, 92.0, 3_000.0, 45.0, -0.10, 1.08),
            new AircraftCategoryBalanceEntry(AircraftCategory.MilitaryStrategicSupport, "Military Strategic and Support", 3, 20, 20_000.0, 200_000.0, 500.0, 700.0, 3_000.0, 8_000.0, 9_000.0, 200_000.0, 8.0, 30.0, 4_000.0, -5.0, 0.12, 0.78),
            new AircraftCategoryBalanceEntry(AircraftCategory.LightCargo, "Light Cargo", 1, 2, 1_000.0, 8_000.0, 120.0, 350.0, 400.0, 2_000.0, 800.0, 3_000.0, 35.0, 80.0, 750.0, -3.0, 0.0, 0.95),
            new AircraftCategoryBalanceEntry(AircraftCategory.MediumCargo, "Medium Cargo", 2, 4, 8_000.0, 80_000.0, 250.0, 750.0, 1_000.0, 5_000.0, 5_000.0, 40_000.0, 12.0, 45.0, 2_500.0, -4.0, 0.05, 0.88),
            new AircraftCategoryBalanceEntry(AircraftCategory.HeavyCargo, "Heavy Cargo", 3, 8, 40_000.0, 300_000.0, 400.0, 850.0, 2_500.0, 9_000.0, 40_000.0, 180_000.0, 4.0, 25.0, 5_000.0, -5.0, 0.10, 0.76),
            new AircraftCategoryBalanceEntry(AircraftCategory.LongRangeCargo, "Long Range Cargo", 3, 10, 50_000.0, 320_000.0, 450.0, 900.0, 8_000.0, 16_000.0, 25_000.0, 140_000.0, 4.0, 22.0, 5_500.0, -3.0, 0.12, 0.70),
            new AircraftCategoryBalanceEntry(AircraftCategory.Bomber, "Bomber", 2, 8, 15_000.0, 180_000.0, 500.0, 1_600.0, 2_000.0, 12_000.0, 5_000.0, 60_000.0, 12.0, 65.0, 3_500.0, 30.0, -0.08, 1.05)
        });

        /// <summary>
        /// Airframe constants mix three scales. Names ending in Percent run from 0 to 20, Ratio
        /// values are fractions where 0.05 means five percent, and Multiplier or Factor values
        /// scale a quantity directly, so 1.0 leaves it unchanged.
        /// </summary>
        public static class Airframe
        {
            public const int CrewMin = 1;
            public const int CrewMax = 20;
            /// <summary>
            /// Against Performance.FuelDensityKilogramsPerLiter of 0.72, these bounds come to 40 ×
            /// 0.72 = 28.8 kg and 500_000 × 0.72 = 360_000 kg of fuel.
            /// </summary>
            public const double FuelMinLiters = 40.0;
            public const double FuelMaxLiters = 500_000.0;
            /// <summary>
            /// The three wood-and-fabric weights rise in order: 800 kg, then the 12_000 kg
            /// reference, then the 15_000 kg ceiling.
            /// </summary>
            public const double WoodFabricMaximumTotalWeightKilograms = 15_000.0;
            public const double WoodFabricEqualWeightThresholdKilograms = 800.0;
            public const double WoodFabricHeavyWeightReferenceKilograms = 12_000.0;
            public const double WoodFabricHeavyWeightFactor = 1.22;
            public const double SmallWoodTrussWeightReductionThresholdKilograms = 3_000.0;
            public const double SmallWoodTrussMaxWeightReductionRatio = 0.30;
            /// <summary>
            /// The three backup-system numbers come as a set. Weight rises 8 percent and drag 3
            /// percent, while reliability moves by the additive delta of 0.2, not by a factor.
            /// </summary>
            public const double BackupSystemsWeightMultiplier = 1.08;
            public const double BackupSystemsDragMultiplier = 1.03;
            public const double BackupSystemsReliabilityDelta = 0.2;
            public const double DeltaWingLiftMultiplier = 0.8;
            /// <summary>
            /// The laminar-profile area bounds form a range, full effect at or below 50 m² and none
            /// at or above 500 m², with both bonuses capped at five percent.
            /// </summary>
            public const double LaminarProfileFullEffectMaxWingAreaSquareMeters = 50.0;
            public const double LaminarProfileZeroEffectMinWingAreaSquareMeters = 500.0;
            public const double LaminarProfileLiftBonusMaxRatio = 0.05;
            public const double LaminarProfileDragReductionMaxRatio = 0.05;
            public const double Naca4DigitLightProfileWeightReductionRatio = 0.10;
            public const double Naca4DigitLightProfileAirframeCostReductionRatio = 0.10;
            public const double SymmetricalAcrobaticProfileLiftPenaltyRatio = 0.10;
            public const double SymmetricalAcrobaticProfileManeuverabilityBonusRatio = 0.10;
            public const double SymmetricalAcrobaticProfileCostIncreaseRatio = 0.20;
            /// <summary>
            /// Mass factors fall from low wing (1.0) to high wing (0.9) to biplane (0.75). The drag
            /// deltas below rise in the same order, from 0 through 0.006 to 0.015.
            /// </summary>
            public const double WingPositionMassFactorLow = 1.0;
            public const double WingPositionMassFactorHigh = 0.9;
            public const double WingPositionMassFactorBiplane = 0.75;
            public const double WingPositionDragDeltaLow = 0.0;
            public const double WingPositionDragDeltaHigh = 0.006;
            public const double WingPositionDragDeltaBiplane = 0.015;
            public const double AerodynamicCleanlinessMinPercent = 0.0;
            public const double AerodynamicCleanlinessMaxPercent = 20.0;
            /// <summary>
            /// Each runway length doubles the one before: 500, 1_000 and 2_000 metres.
            /// </summary>
            public const double RunwayShortLengthMeters = 500.0;
            public const double RunwayMediumLengthMeters = 1_000.0;
            public const double RunwayLongLengthMeters = 2_000.0;
            /// <summary>
            /// The fallback year and the event identifier below are plain values here. Neither is
            /// checked against the other in this class.
            /// </summary>
            public const int CompositeMaterialFallbackUnlockYear = 1982;
            public const string CompositeMaterialUnlockEventId = "evt.advanced_aero_research";
            /// <summary>
            /// These aspect-ratio limits equal the first and last keys of
            /// WingAspectRatioEffectCurve, and the default of 8.0 is the curve point where all
            /// three factors are exactly 1.00.
            /// </summary>
            public const double WingAspectRatioMin = 1.0;
            public const double WingAspectRatioMax = 50.0;
            public const double WingAspectRatioDefault = 8.0;
            /// <summary>
            /// Area-scale bounds are 0.3 to 40.0, and StructuralAreaScaleMinRatio of 0.2 is a
            /// separate value, lower than either bound.
            /// </summary>
            public const double StructuralAreaScaleMinRatio = 0.2;
            public const double StructuralAreaScaleExponent = 1.28;
            public const double StructuralAreaScaleMin = 0.3;
            public const double StructuralAreaScaleMax = 40.0;
            public const double WingMassExponent = 1.44;
            public const double WingMassCoefficient = 5.0;
            public const double WingReinforcementMassBaseShare = 0.07;
            public const double WingReinforcementMassExponent = 1.7;
            public const double WingSystemsMassBasePerSquareMeter = 1.18;
            public const double WingSystemsMassPerEnginePerSquareMeter = 0.18;
            public const double AerodynamicCleanlinessMaxProductionCostIncreaseRatio = 0.05;
            public const double AerodynamicCleanlinessMaxProductionManDaysIncreaseRatio = 0.20;
            /// <summary>
            /// Length inputs come in base, scale and exponent triples for wing area and weight, and
            /// the stretch terms carry caps of 1.7 and 0.6. The resulting length bounds are 4 to
            /// 150 metres.
            /// </summary>
            public const double AircraftLengthBaseMeters = 3.5;
            public const double AircraftLengthWingAreaScale = 0.8;
            public const double AircraftLengthWingAreaExponent = 0.46;
            public const double AircraftLengthWeightScale = 1.35;
            public const double AircraftLengthWeightExponent = 0.31;
            public const double AircraftLengthMinMeters = 4.0;
            public const double AircraftLengthMaxMeters = 150.0;
            public const double AircraftLengthWingStretchReferenceArea = 30.0;
            public const double AircraftLengthWingStretchExponent = 0.35;
            public const double AircraftLengthWingStretchScale = 0.5;
            public const double AircraftLengthWingStretchMaxBonus = 1.7;
            public const double AircraftLengthWeightStretchReferenceKilograms = 10_000.0;
            public const double AircraftLengthWeightStretchExponent = 0.30;
            public const double AircraftLengthWeightStretchScale = 0.25;
            public const double AircraftLengthWeightStretchMaxBonus = 0.6;
            /// <summary>
            /// Fuselage frontal area is bounded to 0.6–140 m² here. Performance keeps a separate
            /// body frontal area with bounds of 0.5–180 m², and changing one set leaves the other
            /// untouched.
            /// </summary>
            public const double FuselageFrontalAreaPerLength = 0.19;
            public const double FuselageFrontalAreaWeightSqrtScale = 0.0065;
            public const double FuselageFrontalAreaMinSquareMeters = 0.6;
            public const double FuselageFrontalAreaMaxSquareMeters = 140.0;

            /// <summary>
            /// Keys rise strictly but unevenly, in steps of 1 up to 6 and then from 8 to 50 with
            /// gaps of 2 to 5. Past the 1.00 point at key 8, the second and fourth values fall
            /// (1.32 to 0.73, 1.18 to 0.52) and the third rises (0.94 to 1.52).
            /// </summary>
            public static readonly IReadOnlyList<AspectRatioEffectPoint> WingAspectRatioEffectCurve = Array.AsReadOnly(new[]
            {
                new AspectRatioEffectPoint(1.0, 1.32, 0.94, 1.18),
                new AspectRatioEffectPoint(2.0, 1.24, 0.95, 1.14),
                new AspectRatioEffectPoint(3.0, 1.17, 0.96, 1.10),
                new AspectRatioEffectPoint(4.0, 1.11, 0.97, 1.07),
                new AspectRatioEffectPoint(5.0, 1.07, 0.98, 1.04),
                new AspectRatioEffectPoint(6.0, 1.04, 0.99, 1.02),
                new AspectRatioEffectPoint(8.0, 1.00, 1.00, 1.00),
                new AspectRatioEffectPoint(10.0, 0.96, 1.02, 0.97),
                new AspectRatioEffectPoint(12.0, 0.93, 1.04, 0.94),
                new AspectRatioEffectPoint(15.0, 0.89, 1.07, 0.90),
                new AspectRatioEffectPoint(18.0, 0.86, 1.10, 0.86),
                new AspectRatioEffectPoint(22.0, 0.83, 1.14, 0.81),
                new AspectRatioEffectPoint(26.0, 0.81, 1.18, 0.76),
                new AspectRatioEffectPoint(30.0, 0.79, 1.22, 0.71),
                new AspectRatioEffectPoint(35.0, 0.77, 1.28, 0.66),
                new AspectRatioEffectPoint(40.0, 0.75, 1.35, 0.61),
                new AspectRatioEffectPoint(45.0, 0.74, 1.43, 0.56),
                new AspectRatioEffectPoint(50.0, 0.73, 1.52, 0.52)
            });
        }

        /// <summary>
        /// Performance constants use SI units unless a name says kilometres per hour, kilograms per
        /// liter or kilowatts.
        /// </summary>
        public static class Performance
        {
            public const double PropulsivePowerEfficiency = 0.82;
            public const double FuelDensityKilogramsPerLiter = 0.72;
            /// <summary>
            /// Standard gravity, the value fixed by the SI definition of g₀.
            /// </summary>
            public const double GravityMetersPerSecondSquared = 9.80665;
            /// <summary>
            /// Drag coefficient bounds are 0.01 to 0.19. The speed-calculation ceiling of 0.24 sits
            /// above that general maximum.
            /// </summary>
            public const double MinimumDragCoefficient = 0.01;
            public const double MaximumDragCoefficient = 0.19;
            public const double SpeedCalculationMaximumDragCoefficient = 0.24;
            public const double WingPositionSpeedDragFactorLow = 1.0;
            public const double WingPositionSpeedDragFactorHigh = 1.10;
            public const double WingPositionSpeedDragFactorBiplane = 1.12;
            /// <summary>
            /// Delta-wing drag reduction is given between 500 and 2_000 km/h with a 30 percent cap.
            /// The NACA light-profile drag increase below uses 250 to 1_000 km/h with an 80 percent
            /// cap.
            /// </summary>
            public const double DeltaWingHighSpeedDragReductionStartKilometersPerHour = 500.0;
            public const double DeltaWingHighSpeedDragReductionEndKilometersPerHour = 2000.0;
            public const double DeltaWingHighSpeedDragReductionMaxRatio = 0.30;
            public const double Naca4DigitLightProfileDragIncreaseStartKilometersPerHour = 250.0;
            public const double Naca4DigitLightProfileDragIncreaseEndKilometersPerHour = 1000.0;
            public const double Naca4DigitLightProfileDragIncreaseMaxRatio = 0.80;
            /// <summary>
            /// The take-off maximum of 2.1 sits just under the general lift ceiling of 2.2, and the
            /// take-off reference of 1.1 lies inside the 0.8–1.35 scaling bounds that follow.
            /// </summary>
            public const double MinimumLiftCoefficient = 0.35;
            public const double MaximumLiftCoefficient = 2.2;
            public const double MinimumEmptyWeightKilograms = 50.0;
            public const double EmptyWeightBaseSystemsKilograms = 200.0;
            public const double EmptyWeightPerEngineSystemsKilograms = 150.0;
            public const double EmptyWeightPerCrewSystemsKilograms = 200.0;
            public const double WetWeightMarginRatio = 0.05;
            public const double MaximumLiftCoefficientTakeoff = 2.1;
            public const double TakeoffLiftReferenceCoefficient = 1.1;
            public const double TakeoffLiftScalingMin = 0.8;
            public const double TakeoffLiftScalingMax = 1.35;
            public const double JetCruiseAltitudeMeters = 10_000.0;
            public const double PropCruiseAltitudeMeters = 5_000.0;
            public const double MinimumCruiseSpeedMetersPerSecond = 35.0;
            public const double ManeuverabilityWeightPenaltyPerKilogram = 0.00035;
            public const double BodyFrontalAreaBaseSquareMeters = 0.8;
            public const double BodyFrontalAreaWeightExponent = 0.55;
            public const double BodyFrontalAreaWeightScale = 0.3;
            public const double BodyFrontalAreaWingExponent = 0.45;
            public const double BodyFrontalAreaWingScale = 0.08;
            public const double BodyFrontalAreaMinSquareMeters = 0.5;
            public const double BodyFrontalAreaMaxSquareMeters = 180.0;
            public const double MultiEngineReliabilityPenaltyFactor = 0.2;
            /// <summary>
            /// Reference and full-scale points come in matched triples: 60 kW, 10 m² and 1 crew
            /// against 240 kW, 60 m² and 4 crew. The 0.15 factor is a floor, not one of the
            /// triples.
            /// </summary>
            public const double SmallAircraftSystemsMassMinimumFactor = 0.15;
            public const double SmallAircraftSystemsMassReferencePowerKilowatts = 60.0;
            public const double SmallAircraftSystemsMassReferenceWingAreaSquareMeters = 10.0;
            public const int SmallAircraftSystemsMassReferenceCrew = 1;
            public const double SmallAircraftSystemsMassFullScalePowerKilowatts = 240.0;
            public const double SmallAircraftSystemsMassFullScaleWingAreaSquareMeters = 60.0;
            public const int SmallAircraftSystemsMassFullScaleCrew = 4;
            public const double CruiseMinimumFuelBurnKilogramsPerHour = 0.12;
            /// <summary>
            /// The four bypass thresholds fall (8, 4, 1, 0.35) while the five speed limits rise
            /// from 320 to 1_020 m/s, so there is one more limit than threshold.
            /// </summary>
            public const double JetSpeedEnvelopeBypassHighThreshold = 8.0;
            public const double JetSpeedEnvelopeBypassMediumThreshold = 4.0;
            public const double JetSpeedEnvelopeBypassLowThreshold = 1.0;
            public const double JetSpeedEnvelopeBypassVeryLowThreshold = 0.35;
            public const double JetSpeedEnvelopeHighBypassLimitMetersPerSecond = 320.0;
            public const double JetSpeedEnvelopeMediumBypassLimitMetersPerSecond = 360.0;
            public const double JetSpeedEnvelopeLowBypassLimitMetersPerSecond = 520.0;
            public const double JetSpeedEnvelopeVeryLowBypassLimitMetersPerSecond = 760.0;
            public const double JetSpeedEnvelopeTurbojetLikeLimitMetersPerSecond = 1_020.0;
            /// <summary>
            /// Category factors run from 0.86 to 1.0, and both the default and the military
            /// tactical factor are exactly 1.0.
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
            /// Keys rise strictly from 0 to 5_000, but the values are not monotonic. They dip from
            /// 1.0 to 0.8 at key 100 and then climb through 0.95 and 1.05 to 1.4.
            /// </summary>
            public static readonly IReadOnlyList<SpeedWeightFactorPoint> SpeedWeightFactorCurve = Array.AsReadOnly(new[]
            {
                new SpeedWeightFactorPoint(0.0, 1.0),
                new SpeedWeightFactorPoint(100.0, 0.8),
                new SpeedWeightFactorPoint(300.0, 0.95),
                new SpeedWeightFactorPoint(1000.0, 1.05),
                new SpeedWeightFactorPoint(5000.0, 1.4)
            });
        }

        /// <summary>
        /// Both yearly curves share the same nine keys and run from 0.78 at the first key to
        /// exactly 1.00 at the last.
        /// </summary>
        public static class HistoricalCampaignTechnology
        {
            public static readonly IReadOnlyList<YearlyBalancePoint> AirframeEfficiencyCurve = Array.AsReadOnly(new[]
            {
                new YearlyBalancePoint(1946, 0.78),
                new YearlyBalancePoint(1955, 0.81),
                new YearlyBalancePoint(1965, 0.84),
                new YearlyBalancePoint(1975, 0.87),
                new YearlyBalancePoint(1985, 0.90),
                new YearlyBalancePoint(1995, 0.95),
                new YearlyBalancePoint(2005, 0.97),
                new YearlyBalancePoint(2015, 0.995),
                new YearlyBalancePoint(2020, 1.00)
            });

            /// <summary>
            /// This curve matches AirframeEfficiencyCurve at every point except the fourth and
            /// fifth keys, where it is higher by 0.01 (0.88 against 0.87 and 0.91 against 0.90).
            /// </summary>
            public static readonly IReadOnlyList<YearlyBalancePoint> AerodynamicsEfficiencyCurve = Array.AsReadOnly(new[]
            {
                new YearlyBalancePoint(1946, 0.78),
                new YearlyBalancePoint(1955, 0.81),
                new YearlyBalancePoint(1965, 0.84),
                new YearlyBalancePoint(1975, 0.88),
                new YearlyBalancePoint(1985, 0.91),
                new YearlyBalancePoint(1995, 0.95),
                new YearlyBalancePoint(2005, 0.97),
                new YearlyBalancePoint(2015, 0.995),
                new YearlyBalancePoint(2020, 1.00)
            });
        }

        public static class Categories
        {
            /// <summary>
            /// A single per-passenger payload mass in kilograms, held apart from the per-category
            /// entries.
            /// </summary>
            public const double PayloadKilogramsPerPassenger = 250.0;
        }
    }
}
