using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Fleet;

using Math = System.Math;

/// <param name="EngineDesignId">Reusable engine design identity from engine development.</param>
/// <param name="PartsGroupId">Reusable engine-specific parts interface.</param>
/// <param name="Reliability">Engine reliability.</param>
/// <param name="ServiceIntervalHours">Selectable 200/500/1000/2000-hour service interval.</param>
/// <param name="ReplacementLifeHours">Replacement threshold derived from design quality and partly from design stress.</param>
/// <param name="PartsPerService">Reliability-derived parts per service; one through 256.</param>
/// <param name="PartUnitPrice">Reference service parts price per engine.</param>
/// <param name="ReplacementUnitPrice">Reference replacement engine price derived from engine cost data.</param>
public sealed record EngineMaintenanceSpecification(
    string EngineDesignId,
    string PartsGroupId,
    double Reliability,
    int ServiceIntervalHours,
    int ReplacementLifeHours,
    int PartsPerService,
    double PartUnitPrice,
    double ReplacementUnitPrice)
{
    /// <summary>
    /// Life must cover at least one service interval, and the parts count is held to 1..256.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(EngineDesignId) || string.IsNullOrWhiteSpace(PartsGroupId))
        {
            throw new ArgumentException("Engine and compatible-parts group identities are required.");
        }

        LifecycleCalculator.ValidateReliability(Reliability);
        LifecycleCalculator.ValidateServiceInterval(ServiceIntervalHours);

        if (ReplacementLifeHours < ServiceIntervalHours)
        {
            throw new ArgumentOutOfRangeException(nameof(ReplacementLifeHours));
        }

        if (PartsPerService is < 1 or > EngineMaintenancePolicy.MaximumPartsPerService)
        {
            throw new ArgumentOutOfRangeException(nameof(PartsPerService));
        }

        LifecycleCalculator.RequireFiniteNonNegative(PartUnitPrice, nameof(PartUnitPrice));
        LifecycleCalculator.RequireFiniteNonNegative(ReplacementUnitPrice, nameof(ReplacementUnitPrice));
    }
}

public static class EngineMaintenancePolicy
{
    /// <summary>Compatible-parts supply takes 10% of hourly labor in reference service cost.</summary>
    public const double ServiceLaborCostShare = 0.10;

    /// <summary>Turboprops, turbofans, piston engines and electric motors all use 500 hours by default.</summary>
    public const int DefaultServiceIntervalHours = 500;

    /// <summary>Reference life at 500-hour service and reference stress.</summary>
    public const int ReferenceReplacementLifeHours = 4000;

    public const int ReplacementLifeStepHours = 500;

    /// <summary>Low reliability loses at most half of the replacement life.</summary>
    public const double MinimumReliabilityLifetimeFactor = 0.50;
    public const double ReliabilityLifetimeFactor = 0.50;

    public const double EnginePartProductionCostFraction = 0.01;

    /// <summary>Replacement-engine price uses half the overhaul contract's labor plus material markup.</summary>
    public const double EnginePartContributionFraction = 0.5;
    public const double ReplacementPriceMultiplier = 2.0;

    /// <summary>2% heavier, 3.5% pricier, 8% longer service life per durability level.</summary>
    public const double DurabilityMassPerLevel = 0.02;
    public const double DurabilityProductionPerLevel = 0.035;
    public const double DurabilityLifetimePerLevel = 0.08;

    public const int MaximumPartsPerService = 256;
    public const int MinimumReplacementLifeHours = 2000;

    /// <summary>Replacement thresholds are rounded to whole hundreds of hours.</summary>
    public const int LifetimeRoundingStepHours = 100;

    /// <summary>
    /// Longer intervals carry more wear between inspections and lower the derived replacement threshold.
    /// </summary>
    public const double IntervalLifetimeExponent = 0.20;

    public static IReadOnlyList<int> ServiceIntervalsHours { get; } =
        Array.AsReadOnly(new[] { 200, 500, 1000, 2000 });

    public static InstalledEngineGroupOffer CreateInstalledGroup(
        Engine engine,
        string engineDesignId,
        string partsGroupId,
        string groupId,
        int count,
        double reliabilityMultiplier,
        double serviceLaborMultiplier,
        Engine? referenceEngine = null)
    {
        LifecycleCalculator.RequireFiniteNonNegative(reliabilityMultiplier, nameof(reliabilityMultiplier));
        // Zero passes the finite non-negative check and would zero out reliability, so it is
        // rejected separately.
        if (reliabilityMultiplier <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(reliabilityMultiplier));
        }

        var performance = engine.Performance;
        // The copy differs from the installed engine only in reliability, so the group multiplier
        // reaches the derived life and parts count without changing weight, cost or output.
        var degradedEngine = new Engine(
            engine.Definition,
            engine.Parameters,
            new EnginePerformanceReport(
                performance.OutputKind,
                performance.AltitudePerformance,
                performance.Reliability * reliabilityMultiplier,
                performance.Weight,
                performance.Cost,
                performance.ProductionManDays,
                performance.EngineLengthMeters,
                performance.EngineFrontalAreaSquareMeters,
                performance.CostBreakdown,
                performance.ProductionManDaysBreakdown));
        var group = new InstalledEngineGroupOffer(
            groupId,
            count,
            Create(degradedEngine, engineDesignId, partsGroupId, referenceEngine ?? engine),
            serviceLaborMultiplier);
        group.Validate();
        return group;
    }

    /// <summary>
    /// Aircraft-specific engine maintenance groups. Side-by-side count, nacelle/wing
    /// integration, external drag, thrust-to-weight stress and service access are
    /// not offers an aircraft developer enters; the selected engine design and
    /// airframe determine them. Reliability derivation without the group multiplier
    /// remains <see cref="Create"/>.
    /// </summary>
    /// <param name="referenceEngine">Reference engine for parts/replacement pricing (defaults to this one). Pass a model-independent reference so a shared design cost scale leaves the production price envelope untouched.</param>
    public static IReadOnlyList<InstalledEngineGroupOffer> CreateInstalledGroups(
        GalviVo.Core.Aircraft.Aircraft aircraft,
        string engineDesignId,
        string partsGroupId,
        Engine? referenceEngine = null)
    {
        // A stored installation is preferred, and it is only recomputed from the engine and
        // airframe when the performance report carries none.
        var installation = aircraft.Performance.PropulsionInstallation
            ?? PropulsionInstallationCalculator.Calculate(aircraft.Engine, aircraft.Airframe.Parameters);
        return Array.AsReadOnly(installation.Groups.Select(g => CreateInstalledGroup(
            aircraft.Engine,
            engineDesignId,
            partsGroupId,
            g.Id,
            g.Count,
            g.ReliabilityMultiplier,
            g.ServiceLaborMultiplier,
            referenceEngine)).ToArray());
    }

    public static void ValidateSelectableServiceInterval(int intervalHours)
    {
        foreach (var selectableInterval in ServiceIntervalsHours)
        {
            if (intervalHours == selectableInterval)
            {
                return;
            }
        }

        // Only the exact listed values pass; any value between them is rejected.
        throw new ArgumentOutOfRangeException(nameof(intervalHours));
    }

    public static EngineMaintenanceSpecification Create(
        Engine engine,
        string designId,
        string groupId,
        Engine? referenceEngine = null)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        engine.Parameters.Validate();
        var reliability = engine.Performance.Reliability;
        LifecycleCalculator.ValidateReliability(reliability);
        LifecycleCalculator.RequireFiniteNonNegative(engine.Performance.CompleteProductionCost, nameof(engine));

        var intervalHours = engine.Parameters.ServiceIntervalHours;
        // The ratio of the 500-hour default to the chosen interval is raised to the 0.2 power and
        // clamped to 0.65..1.2, so 200 hours gives about 1.20, 1000 hours about 0.87 and 2000
        // hours about 0.76.
        var intervalLifetime = Math.Max(0.65, Math.Min(1.2, Math.Pow(DefaultServiceIntervalHours / (double)intervalHours, IntervalLifetimeExponent)));
        var performanceStress = CalculatePerformanceStress(engine);
        // Reliability scales life from half at reliability 0 to full at 1; for example reliability
        // 0.8, 500-hour interval, durability 0 and stress 1 gives 4000 × 0.9 = 3600 hours.
        var endurance = ReferenceReplacementLifeHours * (MinimumReliabilityLifetimeFactor + ReliabilityLifetimeFactor * reliability) * intervalLifetime
            * (1d + engine.Parameters.DurabilityLevel * DurabilityLifetimePerLevel) / performanceStress;
        // Rounding goes to the nearest 100 hours, with midpoints away from zero, and is then
        // floored at 2000 hours, so a stressed engine never drops below the minimum life.
        var replacementLife = Math.Max(
            MinimumReplacementLifeHours,
            (int)(Math.Round(endurance / LifetimeRoundingStepHours, MidpointRounding.AwayFromZero) * LifetimeRoundingStepHours));
        var parts = FleetServiceBalance.RequiredSpareParts(reliability);
        var specification = new EngineMaintenanceSpecification(
            designId,
            groupId,
            reliability,
            intervalHours,
            replacementLife,
            parts,
            FleetServiceBalance.EnginePartUnitPrice(referenceEngine ?? engine),
            FleetServiceBalance.ReplacementEngineUnitPrice(referenceEngine ?? engine));
        specification.Validate();
        return specification;
    }

    /// <summary>
    /// One fixed stress index explains why a high-stress GE90-class turbofan is
    /// replaced differently from a stable IO-540.
    /// </summary>
    public static double CalculatePerformanceStress(Engine engine)
    {
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        var parameters = engine.Parameters;
        var jet = engine.Definition.EngineType is EngineType.Turbojet or EngineType.Turbofan;
        // Jets take their reference output from turbine area (diameter squared), and other engines
        // from displacement, so output beyond that reference counts as stress.
        var stressThrust = jet
            ? engine.Definition.BaseJetThrustPerSquareMeterNewtons * parameters.TurbineDiameterMeters * parameters.TurbineDiameterMeters
            : engine.Definition.BasePowerPerLiterKilowatts * parameters.DisplacementLiters;
        var maximumOutput = engine.Performance.GetPerformanceAtAltitude(0).Output;
        LifecycleCalculator.RequireFiniteNonNegative(maximumOutput, nameof(engine));

        // A zero reference output adds no thrust stress rather than dividing by zero.
        var thrustExcess = stressThrust > 0 ? Math.Max(0, maximumOutput / stressThrust - 1) : 0;
        // Speed beyond 50000 for jets or 2500 for other engines adds stress in proportion to the
        // overshoot.
        var settingExcess = Math.Max(0, parameters.MaximumSpeed / (jet ? 50000 : 2500) - 1);
        var pressureExcess = Math.Max(0, parameters.CompressionRatio / (jet ? 12 : 8) - 1);

        // The result stays between 1.0 and 2.0, so stress can at most halve the replacement life;
        // the first two weights reuse the 0.10 and 0.20 constants as plain numbers.
        return Math.Min(
            2.0,
            1.0 + ServiceLaborCostShare * thrustExcess +
            IntervalLifetimeExponent * settingExcess +
            0.15 * pressureExcess +
            (jet && parameters.HasAfterburner ? 0.25 : 0));
    }
}
