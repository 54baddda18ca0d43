/*
 * Estimates the chance that an aircraft is lost over a span of airborne hours. Get picks a
 * year-interpolated accident rate: a jet table counted per million flights, or a general table
 * counted per 100,000 flight hours and scaled by category and profile. LossIntensity turns that
 * rate into an expected-loss intensity split into technical and non-technical shares, where only
 * the technical share reacts to reliability, wear and contract-life overrun.
 * ReferenceLossProbability checks inputs, sums both shares and converts the total to a
 * probability.
 */
using System;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Fleet;

using Math = System.Math;

public sealed record AccidentRate(
    double Rate,
    AccidentExposureUnit Unit,
    double HullLossFraction,
    double TechnicalFraction,
    double ReferenceReliability,
    string Evidence,
    bool IsEstimate);

public static class FleetAccidentCatalog
{
    // Game balance: hull-loss trends are held to half of their estimated
    // level so a fleet does not accrue airworthiness damage too fast.
    private const double AccidentFrequencyMultiplier = 0.5;

    private static readonly int[] GaYears = [1946, 1950, 1960, 1965, 1970, 1975, 1980, 1985, 1990, 2000, 2010, 2023];
    private static readonly double[] GaRates = [55, 45, 36.52922795518634, 31.052411402617583, 18.1021897810219, 13.872009444772388, 9.862095489258833, 9.632088129369395, 7.849877236057524, 6.573748114088656, 5.5, 3.86];
    private static readonly int[] JetYears = [1960, 1970, 1980, 1990, 2000, 2010, 2020];
    private static readonly double[] JetRates = [8, 3, 1.8, 1.2, 0.75, 0.35, 0.30];

    public static AccidentRate Get(SimulationDate date, GalviVo.Core.Categories.AircraftCategory category, string? profileId)
    {
        // A null profile counts as not piston. MediumCargo is absent from this jet list, so it
        // always uses the general table.
        var isJet = !(profileId != null && profileId.IndexOf("piston", StringComparison.OrdinalIgnoreCase) >= 0) && category is
            GalviVo.Core.Categories.AircraftCategory.RegionalJet or
            GalviVo.Core.Categories.AircraftCategory.MediumTransportNarrowBody or
            GalviVo.Core.Categories.AircraftCategory.HeavyTransportWideBody or
            GalviVo.Core.Categories.AircraftCategory.HeavyCargo or
            GalviVo.Core.Categories.AircraftCategory.LongRangeCargo;
        // The year becomes fractional so rates move month by month, e.g. March 2000 gives 2000 +
        // 2/12 ≈ 2000.17.
        var year = date.Year + (date.Month - 1) / 12.0;
        // Jet categories dated before 1960 fall through to the general table and take its category
        // factor.
        if (isJet && date.Year >= 1960)
        {
            // Every counted jet event is a hull loss (fraction 1.0), and a quarter of them are
            // technical.
            return new AccidentRate(
                Interpolate(JetYears, JetRates, year),
                AccidentExposureUnit.Flights1000000,
                1.0,
                0.25,
                LifecycleBalance.ReferenceReliability(category),
                "Game hull-loss trend estimate; Boeing 1959–2024 scope informs trend only, not calendar-decade counts.",
                true);
        }

        var categoryFactor = category switch
        {
            GalviVo.Core.Categories.AircraftCategory.MediumTransportNarrowBody or
            GalviVo.Core.Categories.AircraftCategory.HeavyTransportWideBody or
            GalviVo.Core.Categories.AircraftCategory.MediumCargo or
            GalviVo.Core.Categories.AircraftCategory.HeavyCargo or
            GalviVo.Core.Categories.AircraftCategory.LongRangeCargo => 0.25,
            GalviVo.Core.Categories.AircraftCategory.TurbopropRegional => 0.35,
            GalviVo.Core.Categories.AircraftCategory.BusinessVipJet => 0.45,
            GalviVo.Core.Categories.AircraftCategory.SpecialCivil => 1.30,
            GalviVo.Core.Categories.AircraftCategory.MilitaryTactical => 1.50,
            GalviVo.Core.Categories.AircraftCategory.MilitaryStrategicSupport or
            GalviVo.Core.Categories.AircraftCategory.Bomber => 0.60,
            _ => 1.0
        };
        // The training factor stacks on the category factor, e.g. MilitaryTactical becomes 1.5 ×
        // 1.2 = 1.8.
        if (profileId != null && profileId.IndexOf("training", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            categoryFactor *= 1.20;
        }

        return new AccidentRate(
            Interpolate(GaYears, GaRates, year) * categoryFactor,
            AccidentExposureUnit.FlightHours100000,
            0.25,
            0.25,
            LifecycleBalance.ReferenceReliability(category),
            "BTS 2005 table 2-14 reference-year counts/hours; interpolated. Pre-1960/2010 and profile/severity factors are game estimates; no combat losses.",
            true);
    }

    public static double LossIntensity(AccidentRate rate, double hours, double averageFlightHours, double reliability, double wear, double hoursToContractLife, bool technical)
    {
        // Per-flight rates convert hours to flights first, e.g. 2,000 hours at 2 hours per flight
        // gives 1,000 flights, so exposure is 0.001.
        var exposure = rate.Unit == AccidentExposureUnit.FlightHours100000 ? hours / 100000 : hours / averageFlightHours / 1_000_000;
        var baseIntensity = exposure * rate.Rate * rate.HullLossFraction * AccidentFrequencyMultiplier;
        if (!technical)
        {
            // The non-technical share ignores reliability, wear and contract life.
            return baseIntensity * (1 - rate.TechnicalFraction);
        }

        // The reliability penalty is the squared ratio to the reference, held between 0.25 and 4.
        // The 0.05 floor keeps the division finite, e.g. reference 0.9 against reliability 0.45
        // gives ratio 2 and factor 4.
        var reliabilityFactor = Math.Max(0.25, Math.Min(4, Math.Pow(rate.ReferenceReliability / Math.Max(0.05, reliability), 2)));
        // Wear and contract-life use add risk only above 1, e.g. wear 1.5 adds 8 × 0.25 = 2 and
        // triples the technical intensity.
        var lateWear = Math.Max(0, wear - 1);
        var expired = Math.Max(0, hoursToContractLife - 1);
        return baseIntensity * rate.TechnicalFraction * reliabilityFactor * (1 + 8 * lateWear * lateWear + 8 * expired * expired);
    }

    /// <summary>
    /// Uses reference reliability with zero wear and zero overrun, so both multipliers equal 1.
    /// </summary>
    public static double BaselineLossProbability(AccidentRate rate, double hours, double averageFlightHours)
    {
        var intensity = LossIntensity(rate, hours, averageFlightHours, rate.ReferenceReliability, 0, 0, true) +
                        LossIntensity(rate, hours, averageFlightHours, rate.ReferenceReliability, 0, 0, false);
        // Treating losses as a Poisson process keeps the probability below 1 however long the
        // exposure.
        return 1.0 - Math.Exp(-intensity);
    }

    /// <summary>
    /// Hull-loss probability the airframe-airworthiness model predicts over
    /// airborne hours at the given condition (technical + non-technical
    /// components).
    /// </summary>
    public static double ReferenceLossProbability(SimulationDate date, GalviVo.Core.Categories.AircraftCategory category, string? profileId, double hours, double averageFlightHours, double reliability, double wear = 0, double hoursToContractLife = 0)
    {
        LifecycleCalculator.RequireFiniteNonNegative(hours, nameof(hours));
        LifecycleCalculator.RequireFiniteNonNegative(averageFlightHours, nameof(averageFlightHours));
        // A zero average flight length would divide by zero in the per-flight exposure.
        if (averageFlightHours <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(averageFlightHours));
        }

        LifecycleCalculator.ValidateReliability(reliability);
        LifecycleCalculator.RequireFiniteNonNegative(wear, nameof(wear));
        LifecycleCalculator.RequireFiniteNonNegative(hoursToContractLife, nameof(hoursToContractLife));

        var rate = Get(date, category, profileId);
        var intensity = LossIntensity(rate, hours, averageFlightHours, reliability, wear, hoursToContractLife, true) +
                        LossIntensity(rate, hours, averageFlightHours, reliability, wear, hoursToContractLife, false);
        return 1.0 - Math.Exp(-intensity);
    }

    /// <summary>
    /// Interpolates log-linearly between neighbouring points and clamps to the end values outside
    /// the table. This needs every rate to be positive, e.g. 1965 lies halfway between 8 and 3 and
    /// gives √24 ≈ 4.90.
    /// </summary>
    private static double Interpolate(int[] years, double[] rates, double year)
    {
        if (year <= years[0])
        {
            return rates[0];
        }

        for (var index = 1; index < years.Length; index++)
        {
            if (year < years[index])
            {
                return Math.Exp(Math.Log(rates[index - 1]) + (Math.Log(rates[index]) - Math.Log(rates[index - 1])) * (year - years[index - 1]) / (years[index] - years[index - 1]));
            }
        }

        return rates[rates.Length - 1];
    }
}

public readonly record struct SimulationMonthId(int Value)
{
    /// <summary>
    /// Months are numbered from zero at January of year 1, e.g. March 2000 gives 1999 × 12 + 2 =
    /// 23,990. The checked arithmetic throws OverflowException instead of wrapping.
    /// </summary>
    public static SimulationMonthId FromDate(SimulationDate date) => new(checked((date.Year - 1) * 12 + date.Month - 1));
}
