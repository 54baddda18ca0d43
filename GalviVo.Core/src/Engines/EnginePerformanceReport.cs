/*
 * Holds the immutable result of an engine evaluation: a fixed list of per-altitude performance
 * points plus reliability, weight, cost and production effort. The constructor copies the point
 * sequence and builds any missing breakdowns from the totals. Lookups then find a point by exact
 * altitude, and the thrust helper builds on that lookup.
 */
using GalviVo.Core.Balance;
using GalviVo.Core.Math;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Engines;

public sealed class EnginePerformanceReport
{
    private readonly IReadOnlyList<EngineAltitudePerformance> _altitudePerformance;

    public EnginePerformanceReport(
        EngineOutputKind outputKind,
        IEnumerable<EngineAltitudePerformance> altitudePerformance,
        double reliability,
        Mass weight,
        double cost,
        double productionManDays,
        double engineLengthMeters = 0.0,
        double engineFrontalAreaSquareMeters = 0.0,
        ProductionBreakdown? costBreakdown = null,
        ProductionBreakdown? productionManDaysBreakdown = null)
    {
        OutputKind = outputKind;

        // ToArray takes a snapshot, so later changes to the caller's collection do not reach the
        // report. A null sequence throws instead.
        _altitudePerformance = altitudePerformance?.ToArray()
            ?? throw new ArgumentNullException(nameof(altitudePerformance));

        Reliability = reliability;
        Weight = weight;
        Cost = cost;
        ProductionManDays = productionManDays;
        EngineLengthMeters = engineLengthMeters;
        EngineFrontalAreaSquareMeters = engineFrontalAreaSquareMeters;
        // When no breakdown is passed, one is built from the matching total under the label
        // "Engine".
        CostBreakdown = costBreakdown ?? ProductionBreakdown.FromTotal("Engine", cost);
        ProductionManDaysBreakdown = productionManDaysBreakdown ?? ProductionBreakdown.FromTotal("Engine", productionManDays);
    }

    public EngineOutputKind OutputKind { get; }

    public IReadOnlyList<EngineAltitudePerformance> AltitudePerformance =>
        _altitudePerformance;

    public double Reliability { get; }

    public Mass Weight { get; }

    public double Cost { get; }

    /// <summary>
    /// Both derived costs are computed on every read through ProductionEconomyBalance rather than
    /// stored.
    /// </summary>
    public double LaborCost =>
        ProductionEconomyBalance.CalculateLaborCost(ProductionManDays);

    public double CompleteProductionCost =>
        ProductionEconomyBalance.CalculateCompleteCost(Cost, ProductionManDays);
    public double ProductionManDays { get; }

    public double EngineLengthMeters { get; }

    public double EngineFrontalAreaSquareMeters { get; }

    public ProductionBreakdown CostBreakdown { get; }

    public ProductionBreakdown ProductionManDaysBreakdown { get; }

    public EngineAltitudePerformance GetPerformanceAtAltitude(
        double altitudeMeters)
    {
        // A linear search returns the first point within 1e-6 m of the requested altitude, with no
        // interpolation. Callers such as EngineFuelFlowCalculator must therefore pass an altitude
        // that was actually evaluated. System.Math is spelled out because Math alone resolves to
        // the GalviVo.Core.Math namespace.
        for (var index = 0; index < _altitudePerformance.Count; index++)
        {
            var point = _altitudePerformance[index];
            if (System.Math.Abs(point.AltitudeMeters - altitudeMeters) < 1e-6)
                return point;
        }

        throw new ArgumentOutOfRangeException(
            nameof(altitudeMeters),
            $"No performance point available for altitude {altitudeMeters}m.");
    }

    public double GetThrustNewtonsAtAltitude(double altitudeMeters)
    {
        var performance = GetPerformanceAtAltitude(altitudeMeters);

        // An explicit thrust value wins. Otherwise Output counts as thrust only when OutputKind
        // says so, and any other engine reports 0.
        if (performance.ThrustNewtons > 0.0)
            return performance.ThrustNewtons;

        return OutputKind == EngineOutputKind.ThrustNewtons
            ? performance.Output
            : 0.0;
    }
}
