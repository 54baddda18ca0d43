/*
 * Holds the engine designer's tuning values: allowed ranges for piston and jet parameters, factors
 * for boost, afterburner, fuel system, size, weight and complexity, and multiplier curves indexed
 * by year. All of it is constant or static read-only data. The only logic is the afterburner year
 * check. YearlyBalancePoint pairs a year with a multiplier. The four historical curves list such
 * points in ascending year order, and each ends at 1.0 in 2020.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Balance
{
    /// <summary>
    /// A value-type pair of a year and a multiplier. As a record struct it compares by Year and
    /// Multiplier, so two points with the same values are equal.
    /// </summary>
    public readonly record struct YearlyBalancePoint(int Year, double Multiplier);

    public static class EngineDesignerBalance
    {
        /// <summary>
        /// Most constants here come as Min/Max pairs or as factors for one feature. Some ranges
        /// nest: inline engines stop at 8 cylinders, while piston engines in general go up to 48.
        /// </summary>
        public static class Engine
        {
            /// <summary>
            /// The inclusive start year that IsAfterburnerAvailable below compares against.
            /// </summary>
            public const int AfterburnerAvailableFromYear = 1950;
            /// <summary>
            /// Reliability is bounded from 0.30 to 0.90, so this range stops short of 1.0.
            /// </summary>
            public const double MinimumReliability = 0.30;
            public const double MaximumReliability = 0.90;

            public const int PistonCylinderMin = 2;
            public const int PistonCylinderMax = 48;
            public const int InlineCylinderMax = 8;

            public const double PistonCompressionMin = 3.0;
            public const double PistonCompressionMax = 12.0;
            public const double PistonCompressionPowerFactorAtMax = 2.0;
            public const double PistonCompressionFuelSpecificConsumptionFactorAtMax = 0.8;
            /// <summary>
            /// The volumetric efficiency range goes above 1.0, up to 2.2, and its floor is 0.52.
            /// </summary>
            public const double PistonVolumetricEfficiencyMin = 0.52;
            public const double PistonVolumetricEfficiencyMax = 2.2;

            public const double PistonOptimizationMin = 0;
            public const double PistonOptimizationMax = 10000;

            public const double PistonSpeedMinRpm = 500;
            public const double PistonSpeedMaxRpm = 7000;

            /// <summary>
            /// Efficiency optimization runs from 0 to 30 percent. The three AtMax values that
            /// follow are paired with the 30 percent top of this range.
            /// </summary>
            public const double EfficiencyOptimizationMinPercent = 0.0;
            public const double EfficiencyOptimizationMaxPercent = 30.0;
            public const double EfficiencyOptimizationPowerPenaltyAtMax = 0.20;
            public const double EfficiencyOptimizationCoolingBonusAtMax = 0.10;
            public const double EfficiencyOptimizationFuelBurnReductionAtMax = 0.30;

            public const double JetCompressionMin = 5.0;
            public const double JetCompressionMax = 50.0;
            public const double JetTurbineDiameterMinMeters = 0.05;
            public const double JetTurbineDiameterMaxMeters = 4.0;
            public const double JetBypassRatioMin = 0.10;
            public const double JetBypassRatioMax = 20.0;
            /// <summary>
            /// Thrust here is in newtons, so the 0.12 step is counted per 100000 N above the 150000
            /// N start. The group is bounded by a 0.50 cap and a bypass threshold of 5.0.
            /// </summary>
            public const double TurbofanLowBypassPenaltyBypassThreshold = 5.0;
            public const double TurbofanLowBypassPenaltyStartThrustNewtons = 150000;
            public const double TurbofanLowBypassPenaltyPer100kNewtons = 0.12;
            public const double TurbofanLowBypassPenaltyMax = 0.50;
            /// <summary>
            /// Bypass-ratio nodes in ascending order from 0.5 to 20. The two correction tables
            /// below have the same 11 entries and line up with these nodes by index. For example,
            /// bypass 1.0 maps to 0 percent in both tables, and bypass 5.0 maps to +14 percent
            /// thrust and -11 percent SFC.
            /// </summary>
            public static readonly double[] TurbofanBypassRatioCorrectionNodes =
            {
                0.50, 1.0, 1.5, 2.0, 3.0, 4.0, 5.0, 8.0, 10.0, 15.0, 20.0
            };
            /// <summary>
            /// Thrust correction in percent for each node. It rises with bypass, from -4 at 0.5 to
            /// +25 at 20.
            /// </summary>
            public static readonly double[] TurbofanBypassThrustCorrectionPercent =
            {
                -4.0, 0.0, 3.0, 5.0, 9.0, 12.0, 14.0, 19.0, 21.0, 24.0, 25.0
            };
            /// <summary>
            /// Specific fuel consumption correction in percent for each node. It falls as bypass
            /// rises, from +5 at 0.5 to -20 at 20, the opposite trend to the thrust table.
            /// </summary>
            public static readonly double[] TurbofanBypassSfcCorrectionPercent =
            {
                5.0, 0.0, -2.0, -4.0, -7.0, -9.0, -11.0, -15.0, -17.0, -19.0, -20.0
            };

            public const double JetSpeedMinRpm = 2000;
            public const double JetSpeedMaxRpm = 100000;

            /// <summary>
            /// The afterburner-on power factor of 1.20 and the off factor of 0.80 differ by a ratio
            /// of 1.5. The weight, cost and production multipliers beside them are all above 1.
            /// </summary>
            public const double JetAfterburnerEnabledPowerFactor = 1.20;
            public const double JetAfterburnerDisabledPowerFactor = 0.80;
            public const double JetAfterburnerWeightMultiplier = 1.35;
            public const double JetAfterburnerCostMultiplier = 1.55;
            public const double JetAfterburnerProductionManDaysMultiplier = 1.40;

            /// <summary>
            /// This divisor equals PistonOptimizationMax. A delta across the full 0 to 10000
            /// optimization range divided by it therefore gives 1.0, and the 1.45 cap lies above
            /// that.
            /// </summary>
            public const double OptimizationNormalizedDeltaDivisor = 10000.0;
            public const double OptimizationNormalizedDeltaMax = 1.45;
            public const double OptimizationProximityBonusScale = 0.15;
            public const double OptimizationMismatchPenaltyScale = 0.20;
            /// <summary>
            /// Both penalty multipliers are below 1, turbo 0.55 and supercharger 0.65. The turbo
            /// bonus of 0.015 is larger than the supercharger's 0.010.
            /// </summary>
            public const double OptimizationTurboPenaltyMultiplier = 0.55;
            public const double OptimizationSuperchargerPenaltyMultiplier = 0.65;
            public const double OptimizationTurboBonus = 0.015;
            public const double OptimizationSuperchargerBonus = 0.010;
            /// <summary>
            /// Bounds of 0.82 to 1.16 keep the optimization factor within 18 percent below and 16
            /// percent above 1.0.
            /// </summary>
            public const double OptimizationFactorMin = 0.82;
            public const double OptimizationFactorMax = 1.16;

            public const double TurboAltitudeBonusStartMeters = 1200.0;
            public const double TurboAltitudeBonusRangeMeters = 8000.0;
            public const double TurboAltitudeBonusMax = 0.51;
            /// <summary>
            /// This ceiling is the same 1200 m as TurboAltitudeBonusStartMeters, so the penalty
            /// band and the bonus band meet at one altitude.
            /// </summary>
            public const double TurboLowAltitudePenaltyCeilingMeters = 1200.0;
            public const double TurboLowAltitudePenaltyMax = 0.08;
            public const double TurboOptimizationSynergyAltitudeRangeMeters = 7000.0;
            public const double TurboOptimizationSynergyBonusMax = 0.11;
            /// <summary>
            /// Boost altitude factor bounds differ by system. Turbo spans 0.99 to 1.81, while the
            /// supercharger range below spans 0.82 to 1.0 and never goes above 1.0.
            /// </summary>
            public const double TurboBoostAltitudeFactorMin = 0.99;
            public const double TurboBoostAltitudeFactorMax = 1.81;

            public const double SuperchargerOptimizedAltitudeRangeMeters = 5000.0;
            public const double SuperchargerOptimizedAltitudeBonusMax = 0.29;
            public const double SuperchargerOffDesignPenaltyMax = 0.09;
            /// <summary>
            /// Support at the optimized altitude is 0.39, just under the 0.44 maximum on the next
            /// line.
            /// </summary>
            public const double SuperchargerAltitudeSupportAtOptimizedAltitude = 0.39;
            public const double SuperchargerAltitudeSupportMax = 0.44;
            public const double SuperchargerBoostAltitudeFactorMin = 0.82;
            public const double SuperchargerBoostAltitudeFactorMax = 1.0;

            /// <summary>
            /// Jet altitude exponent terms: a base of 0.62, a slope and a reference each for
            /// bypass, compression and cooling, a delta per type (+0.05 turbojet, -0.02 turbofan)
            /// and bounds of 0.32 to 0.66. The density ratio has its own floor of 0.05.
            /// </summary>
            public const double JetAltitudeDensityExponentBase = 0.62;
            public const double JetAltitudeBypassExponentSlope = 0.0;
            public const double JetAltitudeBypassExponentMaxBypass = 15.0;
            public const double JetAltitudeCompressionExponentSlope = 0.0018;
            public const double JetAltitudeCompressionExponentReference = 20.0;
            public const double JetAltitudeCoolingExponentSlope = 0.05;
            public const double JetAltitudeCoolingExponentReference = 0.70;
            public const double JetAltitudeTurbojetExponentDelta = 0.05;
            public const double JetAltitudeTurbofanExponentDelta = -0.02;
            public const double JetAltitudeExponentMin = 0.32;
            public const double JetAltitudeExponentMax = 0.66;
            public const double JetAltitudeDensityRatioMin = 0.05;

            /// <summary>
            /// The turbo gives more power than the supercharger (1.28 vs 1.20) and has a fuel
            /// factor below 1 (0.98), while the supercharger's fuel factor is above 1 (1.08). With
            /// either system, the reliability penalty is larger for piston engines than for jets.
            /// </summary>
            public const double TurboBoostPowerFactor = 1.28;
            public const double SuperchargerBoostPowerFactor = 1.20;
            public const double TurboBoostFuelFactor = 0.98;
            public const double SuperchargerBoostFuelFactor = 1.08;
            public const double TurbojetFuelConsumptionMultiplier = 1.20;
            public const double TurboBoostJetFactor = 1.05;
            public const double SuperchargerBoostJetFactor = 1.03;
            public const double TurboBoostJetReliabilityPenalty = 0.03;
            public const double SuperchargerBoostJetReliabilityPenalty = 0.02;
            public const double TurboBoostPistonReliabilityPenalty = 0.06;
            public const double SuperchargerBoostPistonReliabilityPenalty = 0.045;

            /// <summary>
            /// CarburetorCostDiscount (6200) and the 6 man-day discount are absolute amounts,
            /// unlike the 0.88 power factor and the 0.90 direct-injection fuel factor.
            /// </summary>
            public const double CarburetorPowerFactor = 0.88;
            public const double DirectInjectionFuelConsumptionFactor = 0.90;
            public const double CarburetorCostDiscount = 6200.0;
            public const double CarburetorProductionManDayDiscount = 6.0;

            /// <summary>
            /// Inputs for a derived piston diameter: a base term, a per-liter term and a
            /// per-cylinder term, bounded from 0.25 to 2.3 m.
            /// </summary>
            public const double PistonDerivedDiameterBaseMeters = 0.22;
            public const double PistonDerivedDiameterPerLiter = 0.042;
            public const double PistonDerivedDiameterCylinderFactor = 0.004;
            public const double PistonDerivedDiameterMinMeters = 0.25;
            public const double PistonDerivedDiameterMaxMeters = 2.3;

            /// <summary>
            /// Core diameter factors by arrangement: radial is widest at 1.45, inline narrowest at
            /// 0.9, V is 1.0, and generic is 0.95.
            /// </summary>
            public const double PistonCoreDiameterInlineFactor = 0.9;
            public const double PistonCoreDiameterVFactor = 1.0;
            public const double PistonCoreDiameterRadialFactor = 1.45;
            public const double PistonCoreDiameterGenericFactor = 0.95;

            /// <summary>
            /// Terms for the piston thrust reference speed, bounded from 30 to 130 m/s.
            /// </summary>
            public const double PistonThrustReferenceSpeedBaseMetersPerSecond = 25.0;
            public const double PistonThrustReferenceSpeedPowerExponent = 0.52;
            public const double PistonThrustReferenceSpeedPowerScale = 0.90;
            public const double PistonThrustReferenceSpeedRpmScale = 0.45;
            public const double PistonThrustReferenceSpeedMinMetersPerSecond = 30.0;
            public const double PistonThrustReferenceSpeedMaxMetersPerSecond = 130.0;

            /// <summary>
            /// Engine length terms scale with diameter, compression and piston displacement,
            /// bounded from 0.40 to 12 m.
            /// </summary>
            public const double EngineLengthBaseMeters = 0.42;
            public const double EngineLengthDiameterScale = 1.25;
            public const double EngineLengthCompressionScale = 0.028;
            public const double EngineLengthPistonDisplacementScale = 0.018;
            public const double EngineLengthMinMeters = 0.40;
            public const double EngineLengthMaxMeters = 12.0;

            /// <summary>
            /// Frontal area is bounded from 0.04 to 14 m². The turbo's area factor of 0.12 is
            /// larger than the supercharger's 0.08.
            /// </summary>
            public const double EngineFrontalAreaCompressionScale = 0.009;
            public const double EngineFrontalAreaCoolingScale = 0.22;
            public const double EngineFrontalAreaTurboBoostFactor = 0.12;
            public const double EngineFrontalAreaSuperchargerBoostFactor = 0.08;
            public const double EngineFrontalAreaMinSquareMeters = 0.04;
            public const double EngineFrontalAreaMaxSquareMeters = 14.0;

            /// <summary>
            /// In all three weight tables V is the heaviest (1.12, 5.1, 4.8) and radial the
            /// lightest (0.72, 3.2, 2.2). Generic lies between them in each table, and inline lies
            /// between them as well.
            /// </summary>
            public const double PistonWeightArrangementFactorInline = 1.02;
            public const double PistonWeightArrangementFactorV = 1.12;
            public const double PistonWeightArrangementFactorRadial = 0.72;
            public const double PistonWeightArrangementFactorGeneric = 0.90;
            public const double PistonCylinderMassInline = 4.8;
            public const double PistonCylinderMassV = 5.1;
            public const double PistonCylinderMassRadial = 3.2;
            public const double PistonCylinderMassGeneric = 4.6;
            public const double PistonPackagingMassPerLiterInline = 3.2;
            public const double PistonPackagingMassPerLiterV = 4.8;
            public const double PistonPackagingMassPerLiterRadial = 2.2;
            public const double PistonPackagingMassPerLiterGeneric = 2.8;

            /// <summary>
            /// Complexity penalties rise from 0.02 for piston through inline, V and radial to 0.12
            /// for turbofan.
            /// </summary>
            public const double ComplexityPenaltyPiston = 0.02;
            public const double ComplexityPenaltyInline = 0.03;
            public const double ComplexityPenaltyV = 0.04;
            public const double ComplexityPenaltyRadial = 0.05;
            public const double ComplexityPenaltyTurbojet = 0.10;
            public const double ComplexityPenaltyTurbofan = 0.12;

            public static bool IsAfterburnerAvailable(int year)
            {
                // The threshold is inclusive: 1949 gives false, and 1950 or any later year gives
                // true.
                return year >= AfterburnerAvailableFromYear;
            }
        }

        /// <summary>
        /// Each curve is wrapped by Array.AsReadOnly, so callers cannot replace or add points
        /// through the list. All four curves share the same nine years from 1946 to 2020, and their
        /// multipliers never decrease, ending at 1.0.
        /// </summary>
        public static class HistoricalCampaignTechnology
        {
            /// <summary>
            /// The piston curves start higher in 1946 (0.85 and 0.80) than the general curves
            /// (0.60), so they span a smaller change by 2020.
            /// </summary>
            public static readonly IReadOnlyList<YearlyBalancePoint> PistonEnginePerformanceCurve = System.Array.AsReadOnly(new YearlyBalancePoint[]
            {
                new(1946, 0.85), new(1955, 0.88), new(1965, 0.91), new(1975, 0.93),
                new(1985, 0.94), new(1995, 0.96), new(2005, 0.975), new(2015, 0.995), new(2020, 1.0)
            });

            public static readonly IReadOnlyList<YearlyBalancePoint> PistonFuelEfficiencyCurve = System.Array.AsReadOnly(new YearlyBalancePoint[]
            {
                new(1946, 0.80), new(1955, 0.83), new(1965, 0.86), new(1975, 0.91),
                new(1985, 0.93), new(1995, 0.94), new(2005, 0.975), new(2015, 0.995), new(2020, 1.0)
            });

            public static readonly IReadOnlyList<YearlyBalancePoint> EnginePerformanceCurve = System.Array.AsReadOnly(new YearlyBalancePoint[]
            {
                new(1946, 0.60), new(1955, 0.68), new(1965, 0.76), new(1975, 0.83),
                new(1985, 0.89), new(1995, 0.94), new(2005, 0.975), new(2015, 0.995), new(2020, 1.0)
            });

            /// <summary>
            /// The steps between points are 0.064, 0.08, 0.072, 0.064, 0.048, 0.04, 0.024 and
            /// 0.008. Apart from the first step, they get smaller toward 2020.
            /// </summary>
            public static readonly IReadOnlyList<YearlyBalancePoint> FuelEfficiencyCurve = System.Array.AsReadOnly(new YearlyBalancePoint[]
            {
                new(1946, 0.60), new(1955, 0.664), new(1965, 0.744), new(1975, 0.816),
                new(1985, 0.88), new(1995, 0.928), new(2005, 0.968), new(2015, 0.992), new(2020, 1.0)
            });
        }
    }
}
