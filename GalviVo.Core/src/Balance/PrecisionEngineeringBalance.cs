using System;
using GalviVo.Core.Math;

namespace GalviVo.Core.Balance;

/// <summary>Provides deterministic effects for the precision engineering trade-off perk.</summary>
public static class PrecisionEngineeringBalance
{
    /// <summary>The inclusive minimum perk level.</summary>
    public const int MinimumLevel = 0;

    /// <summary>The inclusive maximum perk level.</summary>
    public const int MaximumLevel = 10;

    /// <summary>The first performance gain per perk level.</summary>
    public const double FirstBenefitPerLevel = 0.02d;

    /// <summary>The last performance gain per perk level.</summary>
    public const double LastBenefitPerLevel = 0.01d;

    /// <summary>The first production cost penalty per perk level.</summary>
    public const double FirstProductionCostPenaltyPerLevel = 0.02d;

    /// <summary>The last production cost penalty per perk level.</summary>
    public const double LastProductionCostPenaltyPerLevel = 0.04d;

    /// <summary>The first production man-day penalty per perk level.</summary>
    public const double FirstProductionManDaysPenaltyPerLevel = 0.03d;

    /// <summary>The last production man-day penalty per perk level.</summary>
    public const double LastProductionManDaysPenaltyPerLevel = 0.06d;

    /// <summary>The first reliability penalty per perk level.</summary>
    public const double FirstReliabilityPenaltyPerLevel = 0.01d;

    /// <summary>The last reliability penalty per perk level.</summary>
    public const double LastReliabilityPenaltyPerLevel = 0.02d;

    /// <summary>The scale applied to the production cost penalty for development cost and time.</summary>
    public const double DevelopmentPenaltyScale = 2d;

    /// <summary>Gets deterministic effects for the supplied perk level.</summary>
    /// <param name="level">The perk level; values outside zero through ten are clamped.</param>
    /// <returns>The clamped level and matching immutable perk effects.</returns>
    public static PrecisionEngineeringEffects GetEffects(int level)
    {
        // Clamping first means a level of -3 gives level 0, with all multipliers at 1, and a level
        // of 15 gives level 10. The returned Level is the clamped value.
        var clampedLevel = System.Math.Clamp(level, MinimumLevel, MaximumLevel);
        var benefitRate = SumProgressiveRates(
            clampedLevel,
            FirstBenefitPerLevel,
            LastBenefitPerLevel);
        var productionCostPenaltyRate = SumProgressiveRates(
            clampedLevel,
            FirstProductionCostPenaltyPerLevel,
            LastProductionCostPenaltyPerLevel);
        var productionManDaysPenaltyRate = SumProgressiveRates(
            clampedLevel,
            FirstProductionManDaysPenaltyPerLevel,
            LastProductionManDaysPenaltyPerLevel);
        var reliabilityPenaltyRate = SumProgressiveRates(
            clampedLevel,
            FirstReliabilityPenaltyPerLevel,
            LastReliabilityPenaltyPerLevel);

        // At level 10 the rates are 0.15 benefit, 0.30 cost, 0.45 man-days and 0.15 reliability.
        // That gives output 1.15, weight and drag 0.85, reliability 0.85, production cost 1.3,
        // man-days 1.45, and development cost and time 1.6. The 0.1 floors keep the shrinking
        // multipliers positive.
        return new PrecisionEngineeringEffects(
            clampedLevel,
            OutputMultiplier: 1d + benefitRate,
            WeightMultiplier: System.Math.Max(0.1d, 1d - benefitRate),
            DragMultiplier: System.Math.Max(0.1d, 1d - benefitRate),
            ProductionCostMultiplier: 1d + productionCostPenaltyRate,
            ProductionManDaysMultiplier: 1d + productionManDaysPenaltyRate,
            ReliabilityMultiplier: System.Math.Max(0.1d, 1d - reliabilityPenaltyRate),
            DevelopmentCostMultiplier: 1d + productionCostPenaltyRate * DevelopmentPenaltyScale,
            DevelopmentTimeMultiplier: 1d + productionCostPenaltyRate * DevelopmentPenaltyScale);
    }

    private static double SumProgressiveRates(
        int level,
        double firstRate,
        double lastRate)
    {
        if (level <= 0)
        {
            return 0d;
        }

        var total = 0d;
        // Levels 1 and 10 apply firstRate and lastRate exactly, and levels in between move
        // linearly. For the benefit, level 1 gives 0.02 and level 2 gives 0.02 + 0.01 × (1/9) ≈
        // 0.0311 per level, a running total of about 0.0311 + 0.0200 ≈ 0.0411. The 9 divisor
        // assumes MaximumLevel is 10.
        for (var currentLevel = 1; currentLevel <= level; currentLevel++)
        {
            var progress = (currentLevel - 1) / 9d;
            total += firstRate + (lastRate - firstRate) * progress;
        }

        // The 0.9 cap keeps 1 - total at 0.1 or more. With the current constants the largest total
        // is 0.45, so the cap is not reached.
        return Numeric.Clamp(total, 0d, 0.9d);
    }
}
