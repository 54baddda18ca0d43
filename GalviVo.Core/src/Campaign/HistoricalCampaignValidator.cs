/*
 * Checks loaded campaign event definitions and throws InvalidOperationException at the first
 * problem, with a path such as events[3].effects[1].type in the message. Each event needs an id, a
 * title and article text, a date that SimulationDate accepts with a year from 1946 to 2020, an id
 * unique after trimming, an article of at most 100 words and a non-null effects list. Each
 * effect's type is trimmed and matched without regard to case, and it decides which further fields
 * are required and which ContractBalance lookup must succeed. CountWords and CreateMonthKey are
 * public helpers.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Campaign
{
    public static class HistoricalCampaignValidator
    {
        /// <summary>
        /// An article with more words than this fails; exactly 100 words passes.
        /// </summary>
        public const int ArticleWordLimit = 100;
        /// <summary>
        /// These bounds equal CoreBalance.HistoricalCampaignTechnology StartYear and EndYear but
        /// are declared separately here.
        /// </summary>
        public const int MinimumSupportedYear = 1946;
        public const int MaximumSupportedYear = 2020;
        /// <summary>
        /// Effect type names are compared ignoring case, after trimming, in ValidateDefinitions.
        /// </summary>
        private const string ContractMixModifierEffectType = "contract_mix_modifier";
        private const string ContractPriceModifierEffectType = "contract_price_modifier";
        private const string BonusContractBatchEffectType = "bonus_contract_batch";
        private const string UnlockCategoryEffectType = "unlock_category";
        private const string UnlockContractParameterEffectType = "unlock_contract_parameter";
        private const string TechnologyShiftEffectType = "technology_shift";
        /// <summary>
        /// Allowed targets for the contract mix, contract price and bonus batch effects, compared
        /// ignoring case after trimming.
        /// </summary>
        private const string CivilTarget = "civil";
        private const string MilitaryTarget = "military";

        /// <summary>
        /// Checks run in order and stop at the first failure: the list itself, then each event's
        /// fields, date, year range, id uniqueness, word count and effects.
        /// </summary>
        public static void ValidateDefinitions(IReadOnlyList<HistoricalCampaignEventDefinition> definitions)
        {
            if (definitions == null)
            {
                throw new ArgumentNullException(nameof(definitions));
            }

            if (definitions.Count == 0)
            {
                throw new InvalidOperationException("Historical campaign data did not contain any events.");
            }

            // The comparison is ordinal on trimmed ids, so "jet" and " jet " collide but "Jet" and
            // "jet" do not.
            HashSet<string> seenIds = new HashSet<string>(StringComparer.Ordinal);
            for (int eventIndex = 0; eventIndex < definitions.Count; eventIndex++)
            {
                HistoricalCampaignEventDefinition definition = definitions[eventIndex]
                    ?? throw new InvalidOperationException(
                        $"Historical campaign event at index {eventIndex} is null.");
                ValidateRequiredText(definition.Id, $"events[{eventIndex}].id");
                ValidateRequiredText(definition.Title, $"events[{eventIndex}].title");
                ValidateRequiredText(definition.ArticleText, $"events[{eventIndex}].articleText");
                // The SimulationDate is built only to check year and month and is then discarded;
                // any exception its constructor throws propagates unchanged, before the year range
                // check.
                _ = new SimulationDate(definition.Year, definition.Month);
                ValidateSupportedYearRange(definition.Year, $"events[{eventIndex}].year");

                // ValidateRequiredText has already rejected null and blank ids, so Trim cannot
                // meet null here.
                string eventId = definition.Id.Trim();
                if (!seenIds.Add(eventId))
                {
                    throw new InvalidOperationException(
                        $"Historical campaign event id '{eventId}' is duplicated.");
                }

                // Counts the untrimmed text; leading and trailing whitespace adds no words.
                int wordCount = CountWords(definition.ArticleText);
                if (wordCount > ArticleWordLimit)
                {
                    throw new InvalidOperationException(
                        $"Historical campaign article for event '{eventId}' contains {wordCount} words. The limit is {ArticleWordLimit}.");
                }

                // An empty effects list passes; only null is rejected.
                if (definition.Effects == null)
                {
                    throw new InvalidOperationException(
                        $"Historical campaign event '{eventId}' has a null effects array.");
                }

                for (int effectIndex = 0; effectIndex < definition.Effects.Count; effectIndex++)
                {
                    HistoricalCampaignEffectDefinition effect = definition.Effects[effectIndex] ?? throw new InvalidOperationException(
                        $"Historical campaign effect at events[{eventIndex}].effects[{effectIndex}] is null.");
                    ValidateRequiredText(
                        effect.Type,
                        $"events[{eventIndex}].effects[{effectIndex}].type");
                    // Also non-null here because of the check above. Every branch below compares
                    // this trimmed value.
                    string effectType = effect.Type.Trim();
                    // A contract mix effect needs a civil or military target and a balanceKey that
                    // ContractBalance can resolve to a mix weight multiplier; the resolved value
                    // itself is discarded.
                    if (string.Equals(effectType, ContractMixModifierEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateCivilOrMilitaryTarget(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                        ValidateRequiredText(
                            effect.BalanceKey,
                            $"events[{eventIndex}].effects[{effectIndex}].balanceKey");
                        if (!ContractBalance.TryResolveHistoricalCampaignMixWeightMultiplier(
                                effect.BalanceKey,
                                out _))
                        {
                            throw new InvalidOperationException(
                                $"Historical campaign effect '{ContractMixModifierEffectType}' at events[{eventIndex}].effects[{effectIndex}] has unknown balanceKey '{effect.BalanceKey}'.");
                        }
                    }
                    else if (string.Equals(effectType, ContractPriceModifierEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateCivilOrMilitaryTarget(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                        ValidateRequiredText(
                            effect.BalanceKey,
                            $"events[{eventIndex}].effects[{effectIndex}].balanceKey");
                        if (!ContractBalance.TryResolveHistoricalCampaignPriceMultiplier(
                                effect.BalanceKey,
                                out _))
                        {
                            throw new InvalidOperationException(
                                $"Historical campaign effect '{ContractPriceModifierEffectType}' at events[{eventIndex}].effects[{effectIndex}] has unknown balanceKey '{effect.BalanceKey}'.");
                        }
                    }
                    else if (string.Equals(effectType, BonusContractBatchEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateCivilOrMilitaryTarget(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                        ValidateRequiredText(
                            effect.BalanceKey,
                            $"events[{eventIndex}].effects[{effectIndex}].balanceKey");
                        if (!ContractBalance.TryResolveHistoricalCampaignBonusBatchRange(
                                effect.BalanceKey,
                                out _,
                                out _))
                        {
                            throw new InvalidOperationException(
                                $"Historical campaign effect '{BonusContractBatchEffectType}' at events[{eventIndex}].effects[{effectIndex}] has unknown balanceKey '{effect.BalanceKey}'.");
                        }
                    }
                    else if (string.Equals(effectType, UnlockCategoryEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateRequiredText(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                        if (!Enum.TryParse(effect.Target.Trim(), ignoreCase: true, out AircraftCategory _))
                        {
                            throw new InvalidOperationException(
                                $"Historical campaign effect '{UnlockCategoryEffectType}' at events[{eventIndex}].effects[{effectIndex}] has unknown category '{effect.Target}'.");
                        }
                    }
                    else if (string.Equals(
                                 effect.Type.Trim(),
                                 UnlockContractParameterEffectType,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateRequiredText(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                        // The target is passed untrimmed, so any whitespace handling is up to
                        // ContractBalance.
                        if (!ContractBalance.TryNormalizeHistoricalCampaignContractParameter(
                                effect.Target,
                                out _))
                        {
                            throw new InvalidOperationException(
                                $"Historical campaign effect '{UnlockContractParameterEffectType}' at events[{eventIndex}].effects[{effectIndex}] has unknown parameter '{effect.Target}'.");
                        }
                    }
                    else if (string.Equals(effectType, TechnologyShiftEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        ValidateRequiredText(
                            effect.Target,
                            $"events[{eventIndex}].effects[{effectIndex}].target");
                    }
                    else
                    {
                        // Any type not matched above fails, so every new effect type needs its own
                        // branch.
                        throw new InvalidOperationException(
                            $"Historical campaign effect at events[{eventIndex}].effects[{effectIndex}] has unsupported type '{effect.Type}'.");
                    }
                }
            }
        }

        /// <summary>
        /// Counts runs of non-whitespace characters. A word ends at each whitespace character after
        /// it, and once more at the end of the text. Example: "  Jet  age begins " gives 3. Null,
        /// empty or all-whitespace text gives 0.
        /// </summary>
        public static int CountWords(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            int wordCount = 0;
            bool inWord = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    if (inWord)
                    {
                        wordCount++;
                        inWord = false;
                    }
                }
                else
                {
                    inWord = true;
                }
            }

            // Counts a final word that runs to the end of the text with no whitespace after it.
            if (inWord)
            {
                wordCount++;
            }

            return wordCount;
        }

        /// <summary>
        /// Maps a year and a 1-based month to a month count from year 1, month 1, so for months 1
        /// to 12 consecutive months differ by one and keys sort by date. Example: 1946, 3 gives
        /// 1945 * 12 + 2 = 23342. The checked context makes overflow throw OverflowException
        /// instead of wrapping.
        /// </summary>
        public static int CreateMonthKey(int year, int month)
        {
            return checked((year - 1) * 12 + (month - 1));
        }

        /// <summary>
        /// Null, empty and whitespace-only values all fail.
        /// </summary>
        private static void ValidateRequiredText(string value, string fieldName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException($"Historical campaign field '{fieldName}' is required.");
            }
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static void ValidateSupportedYearRange(int year, string fieldName)
        {
            if (year < MinimumSupportedYear || year > MaximumSupportedYear)
            {
                throw new InvalidOperationException(
                    $"Historical campaign field '{fieldName}' must be in range [{MinimumSupportedYear}, {MaximumSupportedYear}].");
            }
        }

        /// <summary>
        /// Trims before comparing, so " Civil " passes; the error message shows the raw value.
        /// </summary>
        private static void ValidateCivilOrMilitaryTarget(string target, string fieldName)
        {
            ValidateRequiredText(target, fieldName);
            string normalizedTarget = target.Trim();

            if (string.Equals(normalizedTarget, CivilTarget, StringComparison.OrdinalIgnoreCase)
                || string.Equals(normalizedTarget, MilitaryTarget, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            throw new InvalidOperationException(
                $"Historical campaign field '{fieldName}' must be 'civil' or 'military', got '{target}'.");
        }
    }
}
