/*
 * Constants for the research cost, duration and complexity of engines, families and types, plus a
 * year-based discount that makes early research cheaper. The discount is full in 1946 and falls
 * linearly to zero by 2020. It is scaled by a difficulty factor and capped at 0.95.
 * ResolveEarlyResearchCostMultiplier converts it into a factor applied to cost.
 */
using System;

namespace GalviVo.Core.Balance;

public static class ResearchBalance
{
    public const double EarlyResearchDiscount = 0.40;

    public const int FirstYearApprovalSpeedBonusMonths = 20;

    public const int FirstYearApprovalSpeedBonusWindowMonths = 12;

    /// <summary>
    /// Engine research constants. The four complexity weights sum to 1.0, and there is one base
    /// value per engine kind, from 0 for piston to 0.70 for turbofan. The Min/Max pairs bound
    /// output, weight, cost and man-days.
    /// </summary>
    public static class Engine
    {
        public const double CostMultiplierMin = 8.0d;
        public const double CostMultiplierMax = 12.0d;
        public const int TimeMonthsMin = 30;
        public const int TimeMonthsMax = 80;

        public const double ComplexityWeightOutput = 0.38;
        public const double ComplexityWeightWeight = 0.2;
        public const double ComplexityWeightCost = 0.22;
        public const double ComplexityWeightManDays = 0.2;
        public const double ComplexityTypeBasePiston = 0d;
        public const double ComplexityTypeBaseInline = 0.03;
        public const double ComplexityTypeBaseV = 0.08;
        public const double ComplexityTypeBaseRadial = 0.05;
        public const double ComplexityTypeBaseTurbojet = 0.55;
        public const double ComplexityTypeBaseTurbofan = 0.70;

        public const double OutputPowerMinKilowatts = 35d;
        public const double OutputPowerMaxKilowatts = 60000d;
        public const double OutputThrustMinKiloNewtons = 1d;
        public const double OutputThrustMaxKiloNewtons = 550d;
        public const double WeightMinKilograms = 80d;
        public const double WeightMaxKilograms = 9000d;
        public const double CostMin = 25000d;
        public const double CostMax = 35000000d;
        public const double ManDaysMin = 20d;
        public const double ManDaysMax = 2400d;
    }

    public static class Family
    {
        public const double CostMultiplier = 4.5d;
        public const double ComplexityCostMultiplierMin = 0.8d;
        public const double ComplexityCostMultiplierMax = 1.2d;
        public const int TimeMonthsMin = 40;
        public const int TimeMonthsMax = 80;
        public const double ComplexityReference = 0.5d;
    }

    /// <summary>
    /// Aircraft type research constants. These four complexity weights also sum to 1.0, and each
    /// PerPoint value is a fraction applied per point.
    /// </summary>
    public static class Type
    {
        public const double CostMultiplierMin = 2.8d;

        public const double CostMultiplierMax = 4.2d;

        public const int TimeMonthsMin = 30;

        public const int TimeMonthsMax = 70;

        public const double ComplexityWeightMagnitude = 0.5d;

        public const double ComplexityWeightChangedCount = 0.25d;

        public const double ComplexityWeightWeight = 0.15d;

        public const double ComplexityWeightSpeed = 0.1d;

        public const double ChangeMagnitudeMin = 0d;

        public const double ChangeMagnitudeMax = 8d;

        public const double ChangedCountMin = 0d;

        public const double ChangedCountMax = 12d;

        public const double WeightMinKilograms = 700d;

        public const double WeightMaxKilograms = 260000d;

        public const double SpeedMinKilometersPerHour = 110d;

        public const double SpeedMaxKilometersPerHour = 2600d;

        public const double ReliabilityPerPoint = 0.02d;

        public const double ProductionCostReductionPerPoint = 0.01d;

        public const double ProductionManDaysReductionPerPoint = 0.02d;

        public const double ResearchTimeIncreasePerPoint = 0.03d;

        public const double ResearchCostIncreasePerPoint = 0.05d;

        public const double FastDevelopmentTimeReductionPerPoint = 0.05d;

        public const double FastDevelopmentCostIncreasePerPoint = 0.10d;
    }

    /// <summary>
    /// Возвращает коэффициент ранней скидки исследований, зависящий от года 1946-2020.
    /// В 1946 применяется полная скидка, затем она спадает к нулю к 2020 (без отрицательных значений).
    /// </summary>
    public static double ResolveEarlyResearchDiscount(int year, double difficultyMultiplier = 1d, int playerYearOffset = 0)
    {
        // Only the base year is checked. The offset can move the effective year anywhere, and
        // effective years before 1946 simply get the full discount.
        if (year < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(year), "Year must be greater than or equal to 1.");
        }

        // The sum is computed in long and clamped to int range, so an extreme offset cannot
        // overflow the cast below.
        var sumYear = (long)year + playerYearOffset;
        if (sumYear < int.MinValue)
        {
            sumYear = int.MinValue;
        }
        else if (sumYear > int.MaxValue)
        {
            sumYear = int.MaxValue;
        }

        var firstResearchYear = 1946;
        var yearAfterFinalEra = 2020;
        var adjustedYear = (int)sumYear;
        // A negative difficulty acts as zero and gives no discount. A difficulty above 1 can hit
        // the cap: for example, 0.4 × 3 = 1.2 becomes 0.95.
        var difficultyScale = System.Math.Max(0d, difficultyMultiplier);
        // Скидка линейная: от EarlyResearchDiscount в 1946 к нулю к 2020.
        // Clamp удерживает результат в пределах [0, 0.95].
        var baseline = Clamp(EarlyResearchDiscount, 0d, 0.95);

        if (adjustedYear <= firstResearchYear)
        {
            return Clamp(baseline * difficultyScale, 0d, 0.95);
        }

        // From 2020 on, the discount is zero regardless of difficulty.
        if (adjustedYear >= yearAfterFinalEra)
        {
            return 0d;
        }

        var spanYears = yearAfterFinalEra - firstResearchYear;
        if (spanYears <= 0)
        {
            return 0d;
        }

        // Example: 1983 is 37 of the 74 years, so progress is 0.5 and the discount at difficulty 1
        // is 0.4 × 0.5 = 0.2.
        var timelineProgress = (double)(adjustedYear - firstResearchYear) / spanYears;
        var discount = baseline * (1d - timelineProgress) * difficultyScale;
        return Clamp(discount, 0d, 0.95);
    }

    /// <summary>
    /// The factor is one minus the discount, so it lies in [0.05, 1]; the 1983 example gives 0.8.
    /// </summary>
    public static double ResolveEarlyResearchCostMultiplier(int year, double difficultyMultiplier = 1d, int playerYearOffset = 0)
    {
        var discount = ResolveEarlyResearchDiscount(year, difficultyMultiplier, playerYearOffset);
        return 1d - discount;
    }

    /// <summary>
    /// Returns min below min, max above max, and any other value unchanged.
    /// </summary>
    private static double Clamp(double value, double min, double max)
    {
        if (value < min)
        {
            return min;
        }

        return value > max
            ? max
            : value;
    }

}
