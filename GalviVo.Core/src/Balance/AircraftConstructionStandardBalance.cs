/*
 * Supplies one fixed set of construction multipliers and a reliability delta for each construction
 * standard. Civil is the neutral baseline, and Ultralight and ArmyGrade move away from it in
 * opposite directions.
 */
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Balance;

/// <summary>
/// Fixed construction format multipliers.
/// </summary>
public static class AircraftConstructionStandardBalance
{
    public static AircraftConstructionStandardEffects GetEffects(
        AircraftConstructionStandard constructionStandard)
    {
        // Ultralight lowers weight and cost at a loss of reliability, while ArmyGrade raises
        // weight, cost and reliability; a weight multiplier of 1.16, for example, turns 1,000 kg
        // into 1,160 kg. Unlisted values fall back to the Civil row through a recursive call,
        // which ends at once because Civil is matched directly.
        return constructionStandard switch
        {
            AircraftConstructionStandard.Ultralight => new AircraftConstructionStandardEffects(
                WeightMultiplier: 0.88,
                ProductionCostMultiplier: 0.75,
                ProductionManDaysMultiplier: 0.80,
                DevelopmentCostMultiplier: 0.80,
                DevelopmentManDaysMultiplier: 0.85,
                ReliabilityDelta: -0.035,
                ManeuverabilityMultiplier: 1.06,
                DragMultiplier: 1.015),
            AircraftConstructionStandard.Civil => new AircraftConstructionStandardEffects(
                WeightMultiplier: 1.00,
                ProductionCostMultiplier: 1.00,
                ProductionManDaysMultiplier: 1.00,
                DevelopmentCostMultiplier: 1.00,
                DevelopmentManDaysMultiplier: 1.00,
                ReliabilityDelta: 0.000,
                ManeuverabilityMultiplier: 1.00,
                DragMultiplier: 1.000),
            AircraftConstructionStandard.ArmyGrade => new AircraftConstructionStandardEffects(
                WeightMultiplier: 1.16,
                ProductionCostMultiplier: 1.35,
                ProductionManDaysMultiplier: 1.30,
                DevelopmentCostMultiplier: 1.35,
                DevelopmentManDaysMultiplier: 1.25,
                ReliabilityDelta: 0.055,
                ManeuverabilityMultiplier: 0.96,
                DragMultiplier: 1.010),
            _ => GetEffects(AircraftConstructionStandard.Civil),
        };
    }
}

/// <summary>
/// Holds one standard's effects as values. Civil's all-ones multipliers and zero delta are the
/// values that leave a quantity unchanged when it is multiplied or added to.
/// </summary>
public readonly record struct AircraftConstructionStandardEffects(
    double WeightMultiplier,
    double ProductionCostMultiplier,
    double ProductionManDaysMultiplier,
    double DevelopmentCostMultiplier,
    double DevelopmentManDaysMultiplier,
    double ReliabilityDelta,
    double ManeuverabilityMultiplier,
    double DragMultiplier);
