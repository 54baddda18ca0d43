/*
 * Turns how far an aircraft beats each contract parameter into a bounded bonus. The bonuses are
 * summed onto a base probability, the result is clamped to [0, 1], and success is resolved against
 * a roll.
 */
using System;

namespace GalviVo.Core.GovernmentContracts;

public static class GovernmentContractProbabilityCalculator
{
    public static GovernmentContractParameterBonus CreateHigherIsBetterBonus(
        GovernmentContractParameter parameter,
        double requiredValue,
        double actualValue)
    {
        // A non-positive requirement cannot form a ratio, so it yields a zero excess ratio and a
        // zero bonus.
        if (requiredValue <= 0)
            return new GovernmentContractParameterBonus(parameter, requiredValue, actualValue, 0, 0);

        // For example, a requirement of 200 and an actual value of 250 give a ratio of 0.25 and a
        // bonus of 0.04.
        var excessRatio = (actualValue - requiredValue) / requiredValue;
        var bonusValue = CalculateBonusByExcessRatio(excessRatio);
        return new GovernmentContractParameterBonus(parameter, requiredValue, actualValue, excessRatio, bonusValue);
    }

    public static GovernmentContractParameterBonus CreateLowerIsBetterBonus(
        GovernmentContractParameter parameter,
        double requiredMaximumValue,
        double actualValue)
    {
        if (requiredMaximumValue <= 0)
            return new GovernmentContractParameterBonus(parameter, requiredMaximumValue, actualValue, 0, 0);

        // The ratio is measured below the maximum. For example, a maximum of 1000 and an actual
        // value of 800 give 0.2 and a bonus of 0.032.
        var excessRatio = (requiredMaximumValue - actualValue) / requiredMaximumValue;
        var bonusValue = CalculateBonusByExcessRatio(excessRatio);
        return new GovernmentContractParameterBonus(parameter, requiredMaximumValue, actualValue, excessRatio, bonusValue);
    }

    public static double CalculateBonusByExcessRatio(double excessRatio)
    {
        if (excessRatio <= 0)
            return 0;

        // The bonus grows linearly until it reaches 0.08 at 50% excess and stays there. Zero or
        // negative excess gives no bonus.
        var normalized = excessRatio / 0.5;
        var cappedRatio = System.Math.Min(1.0, normalized);
        return 0.08 * cappedRatio;
    }

    public static double CalculateFinalProbability(
        System.Collections.Generic.IEnumerable<GovernmentContractParameterBonus> parameterBonuses,
        double baseProbability = 0.5)
    {
        if (parameterBonuses is null)
            throw new ArgumentNullException(nameof(parameterBonuses));

        var probability = baseProbability;
        foreach (var bonus in parameterBonuses)
            probability += bonus.BonusValue;

        // Bonuses are added without clamping at each step, and only the sum is clamped. For
        // example, 0.5 + 7 × 0.08 = 1.06 becomes 1.
        return Clamp01(probability);
    }

    /// <summary>
    /// A roll equal to the probability counts as success.
    /// </summary>
    public static bool ResolveSuccess(double finalProbability, double randomRoll) =>
        randomRoll <= finalProbability;

    private static double Clamp01(double value)
    {
        if (value < 0)
            return 0;
        return value > 1 ? 1 : value;
    }
}
