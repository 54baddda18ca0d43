/*
 * Turns a campaign date or year into technology modifiers by sampling six yearly curves from
 * EngineDesignerBalance and PlaneDesignerBalance. The year is first clamped to the campaign
 * window. Each curve is then validated and linearly interpolated between the points around that
 * year, and the six results go to the modifiers constructor, which clamps them again to the
 * multiplier bounds. Curves are revalidated on every call and nothing is cached. Bad curve data
 * surfaces as InvalidOperationException naming the curve.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Simulation;
using static GalviVo.Core.Balance.CoreBalance;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignTechnologyProgression
    {
        /// <summary>
        /// Only the year is used, so every month of a year resolves to the same modifiers.
        /// </summary>
        public HistoricalCampaignTechnologyModifiers ResolveForDate(SimulationDate currentDate)
        {
            return ResolveForYear(currentDate.Year);
        }

        public HistoricalCampaignTechnologyModifiers ResolveForYear(int year)
        {
            // Years below 1 are rejected outright. Any other year outside the window is clamped
            // rather than rejected, so 1900 resolves as 1946 and 2050 as 2020.
            if (year < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(year), "Year must be greater than or equal to 1.");
            }

            int clampedYear = ClampYear(year);
            double enginePerformanceMultiplier = ResolveCurveMultiplier(
                EngineDesignerBalance.HistoricalCampaignTechnology.EnginePerformanceCurve,
                clampedYear,
                nameof(EngineDesignerBalance.HistoricalCampaignTechnology.EnginePerformanceCurve));
            double pistonEnginePerformanceMultiplier = ResolveCurveMultiplier(
                EngineDesignerBalance.HistoricalCampaignTechnology.PistonEnginePerformanceCurve,
                clampedYear,
                nameof(EngineDesignerBalance.HistoricalCampaignTechnology.PistonEnginePerformanceCurve));
            double airframeEfficiencyMultiplier = ResolveCurveMultiplier(
                PlaneDesignerBalance.HistoricalCampaignTechnology.AirframeEfficiencyCurve,
                clampedYear,
                nameof(PlaneDesignerBalance.HistoricalCampaignTechnology.AirframeEfficiencyCurve));
            double aerodynamicsEfficiencyMultiplier = ResolveCurveMultiplier(
                PlaneDesignerBalance.HistoricalCampaignTechnology.AerodynamicsEfficiencyCurve,
                clampedYear,
                nameof(PlaneDesignerBalance.HistoricalCampaignTechnology.AerodynamicsEfficiencyCurve));
            double fuelEfficiencyMultiplier = ResolveCurveMultiplier(
                EngineDesignerBalance.HistoricalCampaignTechnology.FuelEfficiencyCurve,
                clampedYear,
                nameof(EngineDesignerBalance.HistoricalCampaignTechnology.FuelEfficiencyCurve));
            double pistonFuelEfficiencyMultiplier = ResolveCurveMultiplier(
                EngineDesignerBalance.HistoricalCampaignTechnology.PistonFuelEfficiencyCurve,
                clampedYear,
                nameof(EngineDesignerBalance.HistoricalCampaignTechnology.PistonFuelEfficiencyCurve));

            // The arguments follow the constructor's order, not the order of the locals above: the
            // two piston values go last.
            return new HistoricalCampaignTechnologyModifiers(
                enginePerformanceMultiplier,
                airframeEfficiencyMultiplier,
                aerodynamicsEfficiencyMultiplier,
                fuelEfficiencyMultiplier,
                pistonEnginePerformanceMultiplier,
                pistonFuelEfficiencyMultiplier);
        }

        /// <summary>
        /// Expects points sorted by strictly ascending year inside the campaign window, with finite
        /// multipliers above zero; ValidateCurve enforces this before any sampling. A year at or
        /// before the first point, or at or after the last, returns that endpoint's multiplier
        /// unchanged.
        /// </summary>
        internal static double ResolveCurveMultiplier(
            IReadOnlyList<YearlyBalancePoint> curve,
            int clampedYear,
            string curveName)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            if (curve.Count == 0)
            {
                throw new InvalidOperationException(
                    $"Historical campaign technology curve '{curveName}' is empty.");
            }

            // Validation runs after the null and empty checks, because it indexes every point.
            ValidateCurve(curve, curveName);

            if (clampedYear <= curve[0].Year)
            {
                return curve[0].Multiplier;
            }

            int lastIndex = curve.Count - 1;
            if (clampedYear >= curve[lastIndex].Year)
            {
                return curve[lastIndex].Multiplier;
            }

            // Finds the first point whose year is at or after the target. Because both endpoints
            // are handled above, the loop stops at some i of at least 1, so i - 1 is a valid
            // earlier point. Example: points (1950, 1.0) and (1960, 1.5) at year 1954 give t = 4 /
            // 10 = 0.4, and the result is 1.0 + 0.5 * 0.4 = 1.2.
            for (int i = 1; i < curve.Count; i++)
            {
                YearlyBalancePoint currentPoint = curve[i];
                if (clampedYear <= currentPoint.Year)
                {
                    YearlyBalancePoint previousPoint = curve[i - 1];
                    int segmentLength = currentPoint.Year - previousPoint.Year;
                    // Guards the division below against a year span of zero or less.
                    if (segmentLength <= 0)
                    {
                        throw new InvalidOperationException(
                            $"Historical campaign technology curve '{curveName}' has invalid year range at index {i}.");
                    }

                    double t = (double)(clampedYear - previousPoint.Year) / segmentLength;
                    return previousPoint.Multiplier + (currentPoint.Multiplier - previousPoint.Multiplier) * t;
                }
            }

            return curve[lastIndex].Multiplier;
        }

        /// <summary>
        /// Clamps into [StartYear, EndYear], so every curve is sampled inside the same window its
        /// points must lie in.
        /// </summary>
        private static int ClampYear(int year)
        {
            if (year < HistoricalCampaignTechnology.StartYear)
            {
                return HistoricalCampaignTechnology.StartYear;
            }

            if (year > HistoricalCampaignTechnology.EndYear)
            {
                return HistoricalCampaignTechnology.EndYear;
            }

            return year;
        }

        /// <summary>
        /// Checks each point in order, and the first failing point throws. Its year must lie inside
        /// the campaign window and be strictly greater than the previous year; a repeated year
        /// fails as unsorted. Its multiplier must be finite and above zero.
        /// </summary>
        private static void ValidateCurve(IReadOnlyList<YearlyBalancePoint> curve, string curveName)
        {
            // Starting at int.MinValue lets the first point always pass the ordering check.
            int previousYear = int.MinValue;
            for (int i = 0; i < curve.Count; i++)
            {
                YearlyBalancePoint point = curve[i];
                if (point.Year < HistoricalCampaignTechnology.StartYear
                    || point.Year > HistoricalCampaignTechnology.EndYear)
                {
                    throw new InvalidOperationException(
                        $"Historical campaign technology curve '{curveName}' has year {point.Year} outside supported range [{HistoricalCampaignTechnology.StartYear}, {HistoricalCampaignTechnology.EndYear}].");
                }

                if (point.Year <= previousYear)
                {
                    throw new InvalidOperationException(
                        $"Historical campaign technology curve '{curveName}' is not sorted by ascending year.");
                }

                if (double.IsNaN(point.Multiplier) || double.IsInfinity(point.Multiplier) || point.Multiplier <= 0d)
                {
                    throw new InvalidOperationException(
                        $"Historical campaign technology curve '{curveName}' contains an invalid multiplier at year {point.Year}.");
                }

                previousYear = point.Year;
            }
        }
    }
}
