/*
 * Static balance tables for factory economics. Buildings come in three sizes whose capacity,
 * upkeep, build cost and build time all rise with size. Equipment comes in five automation tiers,
 * each with its own price, install time, labour factor and output cap. Every method is a pure
 * lookup or a small formula over the constants, so there is no shared state and no required call
 * order. Larger sizes get their cost and time by adding each expansion step to the Small build,
 * and resale value reuses those sums.
 */
using System;
using System.Linq;

namespace GalviVo.Core.Balance;

using GalviVo.Core.Math;

/// <summary>
/// Константы экономики фабрик: постройка, укрупнение, оборудование и окупаемость.
/// </summary>
public static class FactoryBalance
{
    public const double CapacityReductionMultiplier = 0.75d;
    /// <summary>
    /// Man-days one employee gives per month. Building capacities are headcount times this, so a
    /// Small building holds 600 × 21 = 12,600 man-days.
    /// </summary>
    public const double EmployeeManDaysPerMonth = 21d;
    public const int MaximumAircraftPerLinePerMonth = 1_000_000;

    public const double FactoryConstructionCost = 8.0e7d;
    public const int FactoryConstructionMonths = 18;
    public const double FactoryMonthlyMaintenance = 600_000d;
    /// <summary>
    /// Resale starts at 90% of what was built and loses 1 percentage point per whole year of
    /// operation. It stops at the 30% floor, which is reached after 60 years.
    /// </summary>
    public const double FactoryResaleBaseShare = 0.9d;
    public const double FactoryResaleAnnualDepreciationShare = 0.01d;
    public const double FactoryResaleMinimumShare = 0.3d;

    public const double EquipmentReinstallationCostShare = 0.03d;
    public const double EquipmentMonthlyStorageCostShare = 0.0001d;
    public const double EquipmentScrapRecoveryShare = 0.15d;

    public const double PlaneStaffMonthlyCostPerEmployee = 1_680d;
    public const double EngineStaffMonthlyCostPerEmployee = 1_680d;

    /// <summary>
    /// Capacity is a fixed headcount times EmployeeManDaysPerMonth: Small 12,600, Medium 50,400 and
    /// Large 201,600 man-days. Any other enum value throws.
    /// </summary>
    public static double GetBuildingCapacityManDays(FactoryBuildingSize size) =>
        size switch
        {
            FactoryBuildingSize.Small => 600 * EmployeeManDaysPerMonth,
            FactoryBuildingSize.Medium => 2_400 * EmployeeManDaysPerMonth,
            FactoryBuildingSize.Large => 9_600 * EmployeeManDaysPerMonth,
            _ => throw new ArgumentOutOfRangeException(nameof(size))
        };

    /// <summary>
    /// Upkeep is the 600,000 base times 1, 3 or 9, the same size factors that equipment prices use.
    /// </summary>
    public static double GetBuildingMonthlyMaintenance(FactoryBuildingSize size) =>
        FactoryMonthlyMaintenance * size switch
        {
            FactoryBuildingSize.Small => 1d,
            FactoryBuildingSize.Medium => 3d,
            FactoryBuildingSize.Large => 9d,
            _ => throw new ArgumentOutOfRangeException(nameof(size))
        };

    /// <summary>
    /// Cost of growing from the given size to the next one. Small gives 1.6e8, and every other
    /// value gives 4.8e8 without throwing, including Large and undefined enum values.
    /// </summary>
    public static double GetExpansionCost(FactoryBuildingSize size) =>
        size switch
        {
            FactoryBuildingSize.Small => 1.6e8d,
            _ => 4.8e8d
        };

    /// <summary>
    /// Months to grow from the given size: 12 from Small, otherwise FactoryConstructionMonths. Like
    /// GetExpansionCost, it has no throwing default.
    /// </summary>
    public static int GetExpansionMonths(FactoryBuildingSize size) =>
        size switch
        {
            FactoryBuildingSize.Small => 12,
            _ => FactoryConstructionMonths
        };

    /// <summary>
    /// Cost from scratch is the Small build plus each expansion on the way. Medium is 8e7 + 1.6e8 =
    /// 2.4e8, and Large adds 4.8e8 for a total of 7.2e8.
    /// </summary>
    public static double GetConstructionCost(FactoryBuildingSize size) =>
        size switch
        {
            FactoryBuildingSize.Small => FactoryConstructionCost,
            FactoryBuildingSize.Medium => FactoryConstructionCost + GetExpansionCost(FactoryBuildingSize.Small),
            FactoryBuildingSize.Large => FactoryConstructionCost + GetExpansionCost(FactoryBuildingSize.Small) + GetExpansionCost(FactoryBuildingSize.Medium),
            _ => throw new ArgumentOutOfRangeException(nameof(size))
        };

    /// <summary>
    /// Months from scratch are summed the same way as cost: Small 18, Medium 18 + 12 = 30, Large 30
    /// + 18 = 48.
    /// </summary>
    public static int GetConstructionMonths(FactoryBuildingSize size) =>
        size switch
        {
            FactoryBuildingSize.Small => FactoryConstructionMonths,
            FactoryBuildingSize.Medium => FactoryConstructionMonths + GetExpansionMonths(FactoryBuildingSize.Small),
            FactoryBuildingSize.Large => FactoryConstructionMonths + GetExpansionMonths(FactoryBuildingSize.Small) + GetExpansionMonths(FactoryBuildingSize.Medium),
            _ => throw new ArgumentOutOfRangeException(nameof(size))
        };

    /// <summary>
    /// While the building is under construction, only the finished share counts, at 90% and with no
    /// age loss. Otherwise any running expansion is added, and the total is depreciated by whole
    /// years of operation.
    /// </summary>
    public static double GetBuildingResaleValue(FactoryBuildingSize size, int constructionRemaining, int expansionRemaining, int operatingMonths)
    {
        double built = GetConstructionCost(size);

        if (constructionRemaining > 0)
        {
            // Example: a Medium site with 15 of 30 months left is half done, so 2.4e8 × 0.9 × 0.5
            // = 1.08e8.
            return built * FactoryResaleBaseShare * Progress(constructionRemaining, GetConstructionMonths(size));
        }

        // A running expansion from the current size adds its cost in proportion to progress. Large
        // is excluded because it has no next size.
        if (expansionRemaining > 0 && size != FactoryBuildingSize.Large)
        {
            built += GetExpansionCost(size) * Progress(expansionRemaining, GetExpansionMonths(size));
        }

        // operatingMonths / 12 is integer division, so only whole years count and negative months
        // count as zero. For example, 30 months is 2 years, giving 0.9 − 0.02 = 0.88.
        var depreciation = System.Math.Max(FactoryResaleMinimumShare,
            FactoryResaleBaseShare - System.Math.Max(0, operatingMonths) / 12 * FactoryResaleAnnualDepreciationShare);
        return built * depreciation;
    }

    /// <summary>
    /// Completed fraction, clamped to [0, 1]. Remaining time above the duration counts as no
    /// progress, and negative remaining time counts as finished.
    /// </summary>
    private static double Progress(int remaining, int duration) =>
        System.Math.Clamp(1d - (double)remaining / duration, 0d, 1d);

    /// <summary>
    /// Price is the tier base times the size factor 1, 3 or 9. An AutomatedLine in a Medium
    /// building costs 55e6 × 3 = 1.65e8.
    /// </summary>
    public static double GetEquipmentPurchaseCost(FactoryAutomationTier tier, FactoryBuildingSize size)
    {
        var baseCost = tier switch
        {
            FactoryAutomationTier.HandBuilt => 1_000_000d,
            FactoryAutomationTier.JigsAndFixtures => 8_000_000d,
            FactoryAutomationTier.MechanizedCells => 25_000_000d,
            FactoryAutomationTier.AutomatedLine => 55_000_000d,
            FactoryAutomationTier.SophisticatedLine => 90_000_000d,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };
        var multiplier = size switch
        {
            FactoryBuildingSize.Small => 1d,
            FactoryBuildingSize.Medium => 3d,
            FactoryBuildingSize.Large => 9d,
            _ => throw new ArgumentOutOfRangeException(nameof(size))
        };
        return baseCost * multiplier;
    }

    /// <summary>
    /// Per-tier factor rising from 5 to 455; unlike GetEquipmentPurchaseCost, it does not depend on
    /// size.
    /// </summary>
    public static double GetPurchaseCostMultiplier(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 5d,
            FactoryAutomationTier.JigsAndFixtures => 45d,
            FactoryAutomationTier.MechanizedCells => 140d,
            FactoryAutomationTier.AutomatedLine => 300d,
            FactoryAutomationTier.SophisticatedLine => 455d,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    public static int GetInitialInstallationMonths(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 0,
            FactoryAutomationTier.JigsAndFixtures => 2,
            FactoryAutomationTier.MechanizedCells => 4,
            FactoryAutomationTier.AutomatedLine => 7,
            FactoryAutomationTier.SophisticatedLine => 10,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    /// <summary>
    /// Reinstalling is shorter than first installation for every tier except HandBuilt, which goes
    /// from 0 months to 1.
    /// </summary>
    public static int GetReinstallationMonths(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt or FactoryAutomationTier.JigsAndFixtures => 1,
            FactoryAutomationTier.MechanizedCells or FactoryAutomationTier.AutomatedLine => 2,
            FactoryAutomationTier.SophisticatedLine => 3,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    /// <summary>
    /// Labour factor falling from 1 to 0.5 with tier. The engine variant below falls lower at every
    /// tier above HandBuilt.
    /// </summary>
    public static double GetProductionManDayMultiplier(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 1d,
            FactoryAutomationTier.JigsAndFixtures => 0.9d,
            FactoryAutomationTier.MechanizedCells => 0.78d,
            FactoryAutomationTier.AutomatedLine => 0.65d,
            FactoryAutomationTier.SophisticatedLine => 0.5d,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    public static double GetEngineProductionManDayMultiplier(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 1d,
            FactoryAutomationTier.JigsAndFixtures => 0.88d,
            FactoryAutomationTier.MechanizedCells => 0.74d,
            FactoryAutomationTier.AutomatedLine => 0.59d,
            FactoryAutomationTier.SophisticatedLine => 0.45d,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    public static int GetMaximumMonthlyOutput(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 10,
            FactoryAutomationTier.JigsAndFixtures => 25,
            FactoryAutomationTier.MechanizedCells => 50,
            FactoryAutomationTier.AutomatedLine => 75,
            FactoryAutomationTier.SophisticatedLine => 100,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };

    /// <summary>
    /// Monthly running cost as a fraction, rising from 0.001 to 0.0035 with tier.
    /// </summary>
    public static double GetMonthlyActiveEquipmentCostShare(FactoryAutomationTier tier) =>
        tier switch
        {
            FactoryAutomationTier.HandBuilt => 0.001d,
            FactoryAutomationTier.JigsAndFixtures => 0.0015d,
            FactoryAutomationTier.MechanizedCells => 0.002d,
            FactoryAutomationTier.AutomatedLine => 0.0025d,
            FactoryAutomationTier.SophisticatedLine => 0.0035d,
            _ => throw new ArgumentOutOfRangeException(nameof(tier))
        };
}
