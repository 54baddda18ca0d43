/*
 * Compares base and variant engine and airframe parameters, counting each field that differs and
 * adding its weight to a magnitude score. Numeric fields are divided by a fixed range per field
 * and bounded, while enum and boolean fields add a fixed weight on any change. The result comes
 * back as a DevelopmentCostReport.
 */
using System;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft
{
    public sealed record DevelopmentCostReport(
        int ChangedParameterCount,
        double ChangeMagnitudeScore,
        double DevelopmentCost,
        double DevelopmentManDays);

    public sealed class DevelopmentCostCalculator
    {
        /// <summary>
        /// All five arguments must be non-null. Each comparison adds to the count and the score
        /// independently, so their order does not change the result.
        /// </summary>
        public DevelopmentCostReport Calculate(
            AircraftFamilyDefinition familyDefinition,
            EngineParameters baseEngine,
            EngineParameters variantEngine,
            AirframeParameters baseAirframe,
            AirframeParameters variantAirframe)
        {
            if (familyDefinition is null) throw new ArgumentNullException(nameof(familyDefinition));
            if (baseEngine is null) throw new ArgumentNullException(nameof(baseEngine));
            if (variantEngine is null) throw new ArgumentNullException(nameof(variantEngine));
            if (baseAirframe is null) throw new ArgumentNullException(nameof(baseAirframe));
            if (variantAirframe is null) throw new ArgumentNullException(nameof(variantAirframe));

            int changedParameterCount = 0;
            double magnitudeScore = 0d;

            // The third argument is the normalization range. For example, a displacement change of
            // 4 litres over a range of 20 contributes 0.2.
            AddNumericChange(baseEngine.DisplacementLiters, variantEngine.DisplacementLiters, 20.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseEngine.CompressionRatio, variantEngine.CompressionRatio, 8.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseEngine.OptimizationAltitudeMeters, variantEngine.OptimizationAltitudeMeters, 10000.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseEngine.TurbineDiameterMeters, variantEngine.TurbineDiameterMeters, 2.5, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseEngine.BypassRatio, variantEngine.BypassRatio, 12.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseEngine.CoolingEfficiency, variantEngine.CoolingEfficiency, 1.0, ref changedParameterCount, ref magnitudeScore);
            // Engine and airframe precision levels are compared separately, so raising both counts
            // as two changes.
            AddNumericChange(baseEngine.PrecisionEngineeringLevel, variantEngine.PrecisionEngineeringLevel, 10.0, ref changedParameterCount, ref magnitudeScore);
            AddEnumChange(baseEngine.BoostType, variantEngine.BoostType, 1.1, ref changedParameterCount, ref magnitudeScore);

            AddNumericChange(baseAirframe.WingAreaSquareMeters, variantAirframe.WingAreaSquareMeters, 70.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseAirframe.FuelAmountLiters, variantAirframe.FuelAmountLiters, 2500.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseAirframe.PrecisionEngineeringLevel, variantAirframe.PrecisionEngineeringLevel, 10.0, ref changedParameterCount, ref magnitudeScore);
            // A null payload limit is treated as 0, so null against 0 is not a change, and null
            // against 5000 contributes 0.5.
            AddNumericChange(baseAirframe.PayloadLimitKilograms ?? 0d, variantAirframe.PayloadLimitKilograms ?? 0d, 10000.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseAirframe.CrewCount, variantAirframe.CrewCount, 6.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseAirframe.EngineCowling, variantAirframe.EngineCowling, 1.0, ref changedParameterCount, ref magnitudeScore);
            AddNumericChange(baseAirframe.EngineCount, variantAirframe.EngineCount, 6.0, ref changedParameterCount, ref magnitudeScore);

            AddEnumChange(baseAirframe.WingPosition, variantAirframe.WingPosition, 0.7, ref changedParameterCount, ref magnitudeScore);
            AddEnumChange(baseAirframe.WingShape, variantAirframe.WingShape, 0.9, ref changedParameterCount, ref magnitudeScore);
            AddBooleanChange(baseAirframe.UseModularWingProfile, variantAirframe.UseModularWingProfile, 0.8, ref changedParameterCount, ref magnitudeScore);
            // When either side uses the modular profile, the three continuous wing values are
            // compared in place of the WingProfile enum. Switching the modular profile on
            // therefore adds 0.8 from the toggle plus the weight of any continuous value that
            // differs.
            if (baseAirframe.UseModularWingProfile || variantAirframe.UseModularWingProfile)
            {
                AddNumericChange(baseAirframe.WingDesignSpeedKph, variantAirframe.WingDesignSpeedKph, 1900.0, ref changedParameterCount, ref magnitudeScore);
                AddNumericChange(baseAirframe.WingPayloadAgility, variantAirframe.WingPayloadAgility, 200.0, ref changedParameterCount, ref magnitudeScore);
                AddNumericChange(baseAirframe.WingProfileEfficiency, variantAirframe.WingProfileEfficiency, 100.0, ref changedParameterCount, ref magnitudeScore);
            }
            else
            {
                AddEnumChange(baseAirframe.WingProfile, variantAirframe.WingProfile, 0.8, ref changedParameterCount, ref magnitudeScore);
            }
            AddEnumChange(baseAirframe.TailType, variantAirframe.TailType, 0.75, ref changedParameterCount, ref magnitudeScore);
            AddEnumChange(baseAirframe.FlapType, variantAirframe.FlapType, 0.65, ref changedParameterCount, ref magnitudeScore);
            AddBooleanChange(baseAirframe.HasLeadingEdgeFlaps, variantAirframe.HasLeadingEdgeFlaps, 0.45, ref changedParameterCount, ref magnitudeScore);
            AddBooleanChange(baseAirframe.HasBackupSystems, variantAirframe.HasBackupSystems, 0.8, ref changedParameterCount, ref magnitudeScore);
            AddEnumChange(baseAirframe.LandingGearType, variantAirframe.LandingGearType, 0.95, ref changedParameterCount, ref magnitudeScore);

            double cost = 0d;
            double manDays = 0d;

            return new DevelopmentCostReport(changedParameterCount, magnitudeScore, cost, manDays);
        }

        /// <summary>
        /// Differences within 1e-9 are ignored. Otherwise the count rises by one, and the absolute
        /// difference divided by the range is passed to Numeric.Clamp with bounds 0.05 and 2.4. For
        /// example, compression 8 to 8.2 gives 0.025, which is raised to 0.05, and fuel 0 to 10000
        /// litres gives 4, which is capped at 2.4. Max with 1e-9 keeps the division away from a
        /// zero range.
        /// </summary>
        private static void AddNumericChange(
            double baseline,
            double variant,
            double normalizationRange,
            ref int changedCount,
            ref double magnitudeScore)
        {
            if (System.Math.Abs(variant - baseline) <= 1e-9)
            {
                return;
            }

            changedCount++;
            double normalized = System.Math.Abs(variant - baseline) / System.Math.Max(normalizationRange, 1e-9);
            double contribution = Numeric.Clamp(normalized, 0.05, 2.4);
            magnitudeScore += contribution;
        }

        /// <summary>
        /// Any two different values add the same fixed weight, however far apart they are in the
        /// enum.
        /// </summary>
        private static void AddEnumChange<T>(
            T baseline,
            T variant,
            double magnitudeContribution,
            ref int changedCount,
            ref double magnitudeScore) where T : struct, Enum
        {
            if (baseline.Equals(variant))
            {
                return;
            }

            changedCount++;
            magnitudeScore += magnitudeContribution;
        }

        /// <summary>
        /// A flip in either direction adds the same weight.
        /// </summary>
        private static void AddBooleanChange(
            bool baseline,
            bool variant,
            double magnitudeContribution,
            ref int changedCount,
            ref double magnitudeScore)
        {
            if (baseline == variant)
            {
                return;
            }

            changedCount++;
            magnitudeScore += magnitudeContribution;
        }

    }
}
