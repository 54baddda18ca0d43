/*
 * Estimates the routine parts and replacement spend for a set of identical engines flown for a
 * given number of hours. Calculate validates its inputs and counts engine replacements and routine
 * service cycles across completed lives and the current one. It then prices both counts per
 * engine.
 */
using System;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.Contracts;

public sealed record EngineOwnershipCost(
    double RoutinePartsCost,
    double ReplacementCost,
    int RoutineCycles,
    int Replacements)
{
    /// <summary>
    /// Combined spend on routine parts and replacements.
    /// </summary>
    public double TotalCost => RoutinePartsCost + ReplacementCost;
}

public static class EngineOwnershipCostCalculator
{
    public static EngineOwnershipCost Calculate(
        double hours,
        EngineMaintenanceSpecification engine,
        int engineCount)
    {
        LifecycleCalculator.RequireFiniteNonNegative(hours, nameof(hours));
        if (engine is null)
            throw new ArgumentNullException(nameof(engine));
        engine.Validate();
        if (engineCount is < 1 or > 6)
            throw new ArgumentOutOfRangeException(nameof(engineCount));

        // The engine is replaced once for each life started after the first. 2500 hours with a
        // 1000-hour life gives ceil(2.5) - 1 = 2, exactly 2000 hours gives 1, and 0 hours gives 0.
        var replacements = System.Math.Max(0,
            System.Math.Ceiling(hours / engine.ReplacementLifeHours) - 1);
        // Routine services per completed life leave out the one that would coincide with
        // replacement. A 1000-hour life and a 300-hour interval give ceil(3.33) - 1 = 3.
        var routineCyclesPerLife = System.Math.Max(0,
            System.Math.Ceiling((double)engine.ReplacementLifeHours /
                                (double)engine.ServiceIntervalHours) - 1);
        var hoursInCurrentLife =
            hours - replacements * engine.ReplacementLifeHours;
        // Continuing the example, the current life has 500 hours, which gives ceil(1.67) - 1 = 1
        // cycle and 2 × 3 + 1 = 7 cycles in total.
        var currentLifeRoutineCycles = System.Math.Max(0,
            System.Math.Ceiling(hoursInCurrentLife /
                                engine.ServiceIntervalHours) - 1);
        var cycles = replacements * routineCyclesPerLife +
                     currentLifeRoutineCycles;
        // This is checked before the counts are cast to int in the result.
        if (cycles > int.MaxValue || replacements > int.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(hours));

        var parts = cycles * engineCount * engine.PartsPerService *
                    engine.PartUnitPrice;
        var replacementCost =
            replacements * engineCount * engine.ReplacementUnitPrice;
        LifecycleCalculator.RequireFiniteNonNegative(parts + replacementCost,
            nameof(hours));
        return new EngineOwnershipCost(
            parts,
            replacementCost,
            (int)cycles,
            (int)replacements);
    }
}
