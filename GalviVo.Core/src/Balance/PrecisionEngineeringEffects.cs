namespace GalviVo.Core.Balance;

/// <summary>Represents deterministic effects for a precision engineering perk level.</summary>
/// <param name="Level">The perk level represented by these effects.</param>
/// <param name="OutputMultiplier">Positive output multiplier.</param>
/// <param name="WeightMultiplier">Positive weight multiplier.</param>
/// <param name="DragMultiplier">Positive drag multiplier.</param>
/// <param name="ProductionCostMultiplier">Positive production cost multiplier.</param>
/// <param name="ProductionManDaysMultiplier">Positive production duration multiplier.</param>
/// <param name="ReliabilityMultiplier">Positive reliability multiplier.</param>
/// <param name="DevelopmentCostMultiplier">Positive development cost multiplier.</param>
/// <param name="DevelopmentTimeMultiplier">Positive development duration multiplier.</param>
public readonly record struct PrecisionEngineeringEffects(
    int Level,
    double OutputMultiplier,
    double WeightMultiplier,
    double DragMultiplier,
    double ProductionCostMultiplier,
    double ProductionManDaysMultiplier,
    double ReliabilityMultiplier,
    double DevelopmentCostMultiplier,
    double DevelopmentTimeMultiplier);
