/*
 * Accumulates the contract-side effects of historical campaign events. It keeps weight and price
 * factors separately for civil and military contracts, a set of locked aircraft categories and a
 * set of unlocked contract parameter ids. Callers write through the Apply, Lock and Unlock methods
 * and read back through the Resolve and Is methods, which use ContractBalance to split categories
 * into civil and military. Every multiplier starts at 1.0 and invalid factors are dropped, so
 * repeated applications compound: two civil mix effects of 1.2 and 0.5 give 0.6.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignContractModifiers
    {
        /// <summary>
        /// Only locked categories are stored, so a category that was never locked counts as
        /// unlocked.
        /// </summary>
        private readonly HashSet<AircraftCategory> _lockedCategories = new HashSet<AircraftCategory>();
        /// <summary>
        /// Holds ids already normalised by ContractBalance, compared ordinally.
        /// </summary>
        private readonly HashSet<string> _unlockedContractParameters =
            new HashSet<string>(StringComparer.Ordinal);

        public double CivilCategoryWeightMultiplier { get; private set; } = 1.0;

        public double MilitaryCategoryWeightMultiplier { get; private set; } = 1.0;

        public double CivilPriceMultiplier { get; private set; } = 1.0;

        public double MilitaryPriceMultiplier { get; private set; } = 1.0;

        [Obsolete("Use TypeRequirementBalance to scale requirement minima by year.")]
        public double ContractRequirementDifficultyMultiplier { get; private set; } = 1.0;

        /// <summary>
        /// True when either weight multiplier is more than 1e-9 away from 1.0, so factors that
        /// cancel out, such as 1.1 followed by 1/1.1, still read as no adjustment despite rounding.
        /// </summary>
        public bool HasCategoryMixAdjustment =>
            !IsApproximatelyOne(CivilCategoryWeightMultiplier) ||
            !IsApproximatelyOne(MilitaryCategoryWeightMultiplier);

        /// <summary>
        /// A target matches "civil" or "military" after trimming, case-insensitively. Any other
        /// target, including null, is ignored, and zero, negative, NaN or infinite multipliers are
        /// dropped without error.
        /// </summary>
        public void ApplyCategoryMixMultiplier(string? target, double multiplier)
        {
            if (!IsValidMultiplier(multiplier))
            {
                return;
            }

            if (IsCivilTarget(target))
            {
                CivilCategoryWeightMultiplier *= multiplier;
                return;
            }

            if (IsMilitaryTarget(target))
            {
                MilitaryCategoryWeightMultiplier *= multiplier;
            }
        }

        /// <summary>
        /// Uses the same target matching and validation as ApplyCategoryMixMultiplier, but
        /// compounds into the price multipliers.
        /// </summary>
        public void ApplyPriceMultiplier(string? target, double multiplier)
        {
            if (!IsValidMultiplier(multiplier))
            {
                return;
            }

            if (IsCivilTarget(target))
            {
                CivilPriceMultiplier *= multiplier;
                return;
            }

            if (IsMilitaryTarget(target))
            {
                MilitaryPriceMultiplier *= multiplier;
            }
        }

        public double ResolveCategoryWeightMultiplier(AircraftCategory category)
        {
            return ContractBalance.IsMilitaryContractCategory(category)
                ? MilitaryCategoryWeightMultiplier
                : CivilCategoryWeightMultiplier;
        }

        /// <summary>
        /// A null category resolves to the civil price multiplier, as does any category
        /// ContractBalance does not class as military.
        /// </summary>
        public double ResolvePriceMultiplier(AircraftCategory? category)
        {
            return category.HasValue && ContractBalance.IsMilitaryContractCategory(category.Value)
                ? MilitaryPriceMultiplier
                : CivilPriceMultiplier;
        }

        public bool IsCategoryUnlocked(AircraftCategory category)
        {
            return !_lockedCategories.Contains(category);
        }

        public void LockCategory(AircraftCategory category)
        {
            _lockedCategories.Add(category);
        }

        public void UnlockCategory(AircraftCategory category)
        {
            _lockedCategories.Remove(category);
        }

        /// <summary>
        /// Ids that ContractBalance cannot normalise are dropped, so unlocking an unknown parameter
        /// has no effect; unlocking the same id twice changes nothing.
        /// </summary>
        public void UnlockContractParameter(string? parameterId)
        {
            if (!ContractBalance.TryNormalizeHistoricalCampaignContractParameter(
                parameterId,
                out string normalized))
            {
                return;
            }
            _unlockedContractParameters.Add(normalized);
        }

        /// <summary>
        /// Normalises the id the same way UnlockContractParameter does, so differently written
        /// forms of one id match. An id that fails normalisation is reported as locked.
        /// </summary>
        public bool IsContractParameterUnlocked(string? parameterId)
        {
            return ContractBalance.TryNormalizeHistoricalCampaignContractParameter(
                       parameterId,
                       out string normalized) &&
                   _unlockedContractParameters.Contains(normalized);
        }

        [Obsolete("Use TypeRequirementBalance to scale requirement minima by year.")]
        public void SetContractRequirementDifficultyMultiplier(double multiplier)
        {
            if (!IsValidMultiplier(multiplier))
            {
                return;
            }

            ContractRequirementDifficultyMultiplier = multiplier;
        }

        private static bool IsCivilTarget(string? target)
        {
            return string.Equals(target?.Trim(), "civil", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsMilitaryTarget(string? target)
        {
            return string.Equals(target?.Trim(), "military", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Accepts only finite, strictly positive values, so a factor can never zero out a
        /// multiplier or flip its sign.
        /// </summary>
        private static bool IsValidMultiplier(double multiplier)
        {
            return !double.IsNaN(multiplier) &&
                   !double.IsInfinity(multiplier) &&
                   multiplier > 0.0;
        }

        private static bool IsApproximatelyOne(double value)
        {
            return System.Math.Abs(value - 1.0) <= 0.000000001;
        }
    }
}
