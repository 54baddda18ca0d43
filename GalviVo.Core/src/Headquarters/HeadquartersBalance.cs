/*
 * Holds the fixed headquarters balance tables as stateless functions: research funding cost and
 * points per month, the company quality curve, the reliability bonus, upgrade prices and
 * durations, commercial department output, and development facility effects. HeadquartersState
 * reads these tables on every monthly tick and on every upgrade. The two snapshot classes at the
 * end are plain mutable carriers used to save and restore that state.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Math;

namespace GalviVo.Core.Headquarters
{
    public static class HeadquartersBalance
    {
        public const int MaximumCompanyQualityLevel = 20;
        /// <summary>
        /// Added once per quality level, so the top level of 20 gives a 0.20 reliability bonus.
        /// </summary>
        public const double ReliabilityBonusPerQualityLevel = 0.01;

        /// <summary>
        /// Monthly cash cost per funding level; an undefined enum value throws instead of mapping
        /// to any tier.
        /// </summary>
        public static double GetResearchFundingMonthlyCost(CompanyResearchFundingLevel level) => level switch
        {
            CompanyResearchFundingLevel.Paused => 0.0,
            CompanyResearchFundingLevel.Conservative => 500_000.0,
            CompanyResearchFundingLevel.Standard => 1_250_000.0,
            CompanyResearchFundingLevel.Intensive => 3_000_000.0,
            _ => throw new ArgumentOutOfRangeException(nameof(level))
        };

        public static int GetResearchPointsPerMonth(CompanyResearchFundingLevel level) => level switch
        {
            CompanyResearchFundingLevel.Paused => 0,
            CompanyResearchFundingLevel.Conservative => 1,
            CompanyResearchFundingLevel.Standard => 2,
            CompanyResearchFundingLevel.Intensive => 3,
            _ => throw new ArgumentOutOfRangeException(nameof(level))
        };

        /// <summary>
        /// Scans levels from 20 downward and returns the first one whose threshold the points
        /// reach; negative points count as zero and anything under 24 gives level 0. Example: 100
        /// points is below level 3's 108 but reaches level 2's 60, so it returns 2.
        /// </summary>
        public static int GetCompanyQualityLevel(int researchPoints)
        {
            var points = System.Math.Max(researchPoints, 0);
            for (var level = MaximumCompanyQualityLevel; level >= 1; level--)
            {
                if (points >= GetCompanyQualityPointThreshold(level))
                {
                    return level;
                }
            }

            return 0;
        }

        public static int GetCompanyQualityPointThreshold(int level)
        {
            if (level < 0 || level > MaximumCompanyQualityLevel)
            {
                throw new ArgumentOutOfRangeException(nameof(level));
            }

            // Quadratic curve 6·L·(L+3): level 1 needs 24 points, level 2 needs 60, level 20 needs
            // 2760, and level 0 needs 0. The range check above keeps the product far from
            // overflow.
            return checked(6 * level * (level + 3));
        }

        /// <summary>
        /// Doubles old totals in long arithmetic so the multiply cannot overflow, treats negatives
        /// as zero and caps the result at the level-20 threshold. Example: 1500 legacy points
        /// becomes 3000, which is capped to 2760.
        /// </summary>
        public static int MigrateLegacyCompanyResearchPoints(int legacyResearchPoints) =>
            (int)System.Math.Clamp(
                System.Math.Max(legacyResearchPoints, 0) * 2L,
                0L,
                GetCompanyQualityPointThreshold(MaximumCompanyQualityLevel));

        /// <summary>
        /// Quality levels outside 0..20 are clamped before scaling, so the bonus stays between 0
        /// and 0.20.
        /// </summary>
        public static double GetCompanyReliabilityBonus(int qualityLevel) =>
            System.Math.Clamp(qualityLevel, 0, MaximumCompanyQualityLevel) * ReliabilityBonusPerQualityLevel;

        /// <summary>
        /// A negative base reliability is raised to zero before the bonus is added.
        /// </summary>
        public static double ApplyCompanyReliabilityBonus(double baseReliability, int qualityLevel) =>
            System.Math.Max(0.0, baseReliability) + GetCompanyReliabilityBonus(qualityLevel);

        /// <summary>
        /// Looks up the price and build time for the level after currentLevel. Asking past a
        /// facility's top level throws, so callers compare against GetMaximumFacilityLevel first,
        /// as TryStartNextUpgrade does.
        /// </summary>
        public static HeadquartersUpgradeDefinition GetNextUpgrade(HeadquartersFacility facility, int currentLevel)
        {
            var targetLevel = currentLevel + 1;
            return facility switch
            {
                HeadquartersFacility.CommercialDepartment => targetLevel switch
                {
                    1 => new HeadquartersUpgradeDefinition(facility, 1, 15_000_000.0, 6),
                    2 => new HeadquartersUpgradeDefinition(facility, 2, 30_000_000.0, 9),
                    3 => new HeadquartersUpgradeDefinition(facility, 3, 60_000_000.0, 12),
                    _ => throw new InvalidOperationException("Commercial Department is already at maximum level.")
                },
                HeadquartersFacility.WindTunnel => targetLevel switch
                {
                    1 => new HeadquartersUpgradeDefinition(facility, 1, 20_000_000.0, 12),
                    2 => new HeadquartersUpgradeDefinition(facility, 2, 60_000_000.0, 18),
                    _ => throw new InvalidOperationException("Wind Tunnel is already at maximum level.")
                },
                HeadquartersFacility.EngineTestCell => targetLevel switch
                {
                    1 => new HeadquartersUpgradeDefinition(facility, 1, 10_000_000.0, 12),
                    2 => new HeadquartersUpgradeDefinition(facility, 2, 30_000_000.0, 18),
                    _ => throw new InvalidOperationException("Engine Test Cell is already at maximum level.")
                },
                _ => throw new ArgumentOutOfRangeException(nameof(facility))
            };
        }

        /// <summary>
        /// Has to agree with the upgrade table above: the Commercial Department has three levels
        /// and every other facility has two.
        /// </summary>
        public static int GetMaximumFacilityLevel(HeadquartersFacility facility) =>
            facility == HeadquartersFacility.CommercialDepartment ? 3 : 2;

        /// <summary>
        /// Levels at or below zero cost nothing, and any level above 2 is charged the level-3 rate.
        /// </summary>
        public static double GetCommercialMonthlyOperatingCost(int level) => level switch
        {
            <= 0 => 0.0,
            1 => 500_000.0,
            2 => 1_250_000.0,
            _ => 3_000_000.0
        };

        /// <summary>
        /// Fraction of a contract earned per month. HeadquartersState accumulates it and emits one
        /// contract per whole unit, so level 1 yields a contract every four months and level 3
        /// yields one every month.
        /// </summary>
        public static double GetCommercialSalesProgressPerMonth(int level) => level switch
        {
            <= 0 => 0.0,
            1 => 0.25,
            2 => 0.50,
            _ => 1.0
        };

        /// <summary>
        /// Out-of-range levels are clamped to 0..2. Level 0 returns neutral 1.0 multipliers, no
        /// project slots and no running cost, which is what makes Apply treat the facility as
        /// unbuilt.
        /// </summary>
        public static DevelopmentFacilityEffects GetDevelopmentFacilityEffects(
            DevelopmentFacility facility,
            int level)
        {
            var clampedLevel = System.Math.Clamp(level, 0, 2);
            if (clampedLevel == 0)
            {
                return new DevelopmentFacilityEffects(0, 0, 1.0, 1.0, 0.0);
            }

            // The Engine Test Cell runs at half the Wind Tunnel's monthly cost: 75,000 at level 1
            // and 225,000 at level 2.
            var facilityCostFactor = facility == DevelopmentFacility.EngineTestCell ? 0.5 : 1.0;

            if (clampedLevel == 1)
            {
                return new DevelopmentFacilityEffects(
                    1,
                    1,
                    0.92,
                    0.88,
                    150_000.0 * facilityCostFactor);
            }

            return new DevelopmentFacilityEffects(
                2,
                2,
                0.85,
                0.75,
                450_000.0 * facilityCostFactor);
        }
    }

    /// <summary>
    /// Serializable copy of HeadquartersState's fields. RestoreSnapshot clamps or validates each
    /// value it reads, so a snapshot may carry out-of-range data without corrupting the live state.
    /// </summary>
    public sealed class HeadquartersSnapshot
    {
        public CompanyResearchFundingLevel ResearchFundingLevel { get; set; }
        public int CompanyResearchPoints { get; set; }
        public int CommercialDepartmentLevel { get; set; }
        public double CommercialSalesProgress { get; set; }
        public int CommercialGeneratedSequence { get; set; }
        public int WindTunnelLevel { get; set; }
        public int EngineTestCellLevel { get; set; }
        public List<string> WindTunnelResearchIds { get; set; } = new();
        public List<string> EngineTestCellResearchIds { get; set; } = new();
        public HeadquartersConstructionSnapshot? ActiveConstruction { get; set; }
    }

    /// <summary>
    /// An in-progress upgrade. RemainingMonths drops by one on each AdvanceMonth, and the target
    /// level is applied on the tick that brings it to zero.
    /// </summary>
    public sealed class HeadquartersConstructionSnapshot
    {
        public HeadquartersFacility Facility { get; set; }
        public int TargetLevel { get; set; }
        public int RemainingMonths { get; set; }
    }
}
