/*
 * Turns research modifier points into multipliers and deltas for reliability, production and
 * research. Calculate handles one set of points, and null points give neutral effects.
 * CalculateCombined merges the family and type sets for production use only.
 */
using System;
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Research;

public readonly record struct TypeResearchModifierEffects(
    double ReliabilityDelta,
    double ProductionCostMultiplier,
    double ProductionManDaysMultiplier,
    double ResearchCostMultiplier,
    double ResearchTimeMultiplier);

public static class TypeResearchModifierCalculator
{
    /// <summary>
    /// Production multipliers combine additively around 1, so 0.99 and 0.97 give 0.96 rather than
    /// their product. Research multipliers are fixed at 1 here.
    /// </summary>
    public static TypeResearchModifierEffects CalculateCombined(
        TypeResearchModifierPoints? familyPoints,
        TypeResearchModifierPoints? typePoints)
    {
        var familyEffects = Calculate(familyPoints);
        var typeEffects = Calculate(typePoints);

        var reliabilityDelta = familyEffects.ReliabilityDelta + typeEffects.ReliabilityDelta;
        var productionCostMultiplier = familyEffects.ProductionCostMultiplier + typeEffects.ProductionCostMultiplier - 1d;
        var productionManDaysMultiplier = familyEffects.ProductionManDaysMultiplier + typeEffects.ProductionManDaysMultiplier - 1d;

        return new TypeResearchModifierEffects(
            reliabilityDelta,
            productionCostMultiplier,
            productionManDaysMultiplier,
            1d,
            1d);
    }

    public static TypeResearchModifierEffects Calculate(TypeResearchModifierPoints? points)
    {
        if (points == null)
        {
            return new TypeResearchModifierEffects(0d, 1d, 1d, 1d, 1d);
        }

        var reliabilityPoints = TypeResearchModifierPoints.ClampPoints(points.ReliabilityPoints);
        var productionOptimizationPoints = TypeResearchModifierPoints.ClampPoints(points.ProductionOptimizationPoints);
        var fastDevelopmentPoints = TypeResearchModifierPoints.ClampPoints(points.FastDevelopmentPoints);

        // For reliability 2, production 1 and fast 0: delta 0.04, production cost 0.99, man-days
        // 0.98, research cost 1.15 and time 1.09.
        var reliabilityDelta = reliabilityPoints * 0.02d;
        var productionCostMultiplier = System.Math.Max(0.05d, 1d - (productionOptimizationPoints * 0.01d));
        var productionManDaysMultiplier = System.Math.Max(0.05d, 1d - (productionOptimizationPoints * 0.02d));
        var researchCostMultiplier = 1d + ((reliabilityPoints + productionOptimizationPoints) * 0.05d) + (fastDevelopmentPoints * 0.10d);
        // Fast development points shorten time but raise cost; 4 points alone give time 0.8 and
        // cost 1.4. Time never drops below 0.1.
        var researchTimeMultiplier = 1d + ((reliabilityPoints + productionOptimizationPoints) * 0.03d) - (fastDevelopmentPoints * 0.05d);
        researchTimeMultiplier = System.Math.Max(0.1d, researchTimeMultiplier);

        return new TypeResearchModifierEffects(
            reliabilityDelta,
            productionCostMultiplier,
            productionManDaysMultiplier,
            researchCostMultiplier,
            researchTimeMultiplier);
    }
}
