/*
 * Holds a validated list of campaign events and answers schedule questions against a caller-owned
 * HistoricalCampaignState of fired event ids. The constructor keeps every definition but schedules
 * at most one event per calendar month; the first in list order wins, and each skipped duplicate
 * gets a warning. TryTrigger handles the event of the current month, the Next methods scan the
 * schedule in list order, and BuildActiveContractModifiers replays the effects of every fired
 * event onto a fresh modifier set. Effect types and category names match case-insensitively, and
 * unknown types or values that cannot be resolved are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Categories;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignService
    {
        /// <summary>
        /// Effect type names recognised by BuildActiveContractModifiers, compared
        /// case-insensitively.
        /// </summary>
        private const string ContractMixModifierEffectType = "contract_mix_modifier";
        private const string ContractPriceModifierEffectType = "contract_price_modifier";
        private const string UnlockCategoryEffectType = "unlock_category";
        private const string UnlockContractParameterEffectType = "unlock_contract_parameter";

        /// <summary>
        /// _allEvents keeps every definition, including skipped duplicates, while _scheduledEvents
        /// and the month-key lookup hold only the first event of each month.
        /// </summary>
        private readonly IReadOnlyList<HistoricalCampaignEventDefinition> _allEvents;
        private readonly IReadOnlyList<HistoricalCampaignEventDefinition> _scheduledEvents;
        private readonly IReadOnlyDictionary<int, HistoricalCampaignEventDefinition> _scheduledEventsByMonthKey;
        private readonly IReadOnlyList<string> _loadWarnings;

        public HistoricalCampaignService(IReadOnlyList<HistoricalCampaignEventDefinition> definitions)
        {
            if (definitions == null)
            {
                throw new ArgumentNullException(nameof(definitions));
            }

            HistoricalCampaignValidator.ValidateDefinitions(definitions);
            // The array copy decouples the service from later changes to the caller's list.
            _allEvents = definitions.ToArray();

            var scheduledEvents = new List<HistoricalCampaignEventDefinition>(_allEvents.Count);
            var scheduledEventsByMonthKey = new Dictionary<int, HistoricalCampaignEventDefinition>();
            var loadWarnings = new List<string>();

            for (int i = 0; i < _allEvents.Count; i++)
            {
                HistoricalCampaignEventDefinition definition = _allEvents[i];
                int monthKey = HistoricalCampaignValidator.CreateMonthKey(definition.Year, definition.Month);

                // When two events share a month, the earlier one stays scheduled: events A and B
                // both for 1950-03 keep A and record a warning that B is skipped.
                if (scheduledEventsByMonthKey.TryGetValue(
                        monthKey,
                        out HistoricalCampaignEventDefinition? existing))
                {
                    loadWarnings.Add(
                        $"Duplicate historical campaign month " +
                        $"{definition.Year:D4}-{definition.Month:D2}: " +
                        $"keeping '{existing.Id}', skipping '{definition.Id}'.");
                    continue;
                }

                scheduledEventsByMonthKey.Add(monthKey, definition);
                scheduledEvents.Add(definition);
            }

            _scheduledEvents = scheduledEvents.AsReadOnly();
            _scheduledEventsByMonthKey = scheduledEventsByMonthKey;
            _loadWarnings = loadWarnings.AsReadOnly();
        }

        public IReadOnlyList<HistoricalCampaignEventDefinition> AllEvents => _allEvents;

        public IReadOnlyList<HistoricalCampaignEventDefinition> ScheduledEvents => _scheduledEvents;

        public IReadOnlyList<string> LoadWarnings => _loadWarnings;

        /// <summary>
        /// Checks only the exact current month, so an event whose month is stepped over is not
        /// fired by a later call. The event is returned only when state.TryMarkFired succeeds for
        /// its id; a month without an event, or a failed mark, yields an empty result.
        /// </summary>
        public HistoricalCampaignTriggerResult TryTrigger(SimulationDate currentDate, HistoricalCampaignState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            int currentMonthKey = HistoricalCampaignValidator.CreateMonthKey(currentDate.Year, currentDate.Month);
            if (!_scheduledEventsByMonthKey.TryGetValue(currentMonthKey, out HistoricalCampaignEventDefinition? eventDefinition))
            {
                return new HistoricalCampaignTriggerResult(null);
            }

            if (!state.TryMarkFired(eventDefinition.Id))
            {
                return new HistoricalCampaignTriggerResult(null);
            }

            return new HistoricalCampaignTriggerResult(eventDefinition);
        }

        /// <summary>
        /// Returns the first scheduled event in list order whose id has not fired, regardless of
        /// the current date, or null when every scheduled event has fired.
        /// </summary>
        public HistoricalCampaignEventDefinition? GetNextUnfiredEvent(HistoricalCampaignState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            for (int i = 0; i < _scheduledEvents.Count; i++)
            {
                HistoricalCampaignEventDefinition eventDefinition = _scheduledEvents[i];
                if (!state.HasFired(eventDefinition.Id))
                {
                    return eventDefinition;
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetNextUnfiredEvent, but also passes over unfired events whose month key is before
        /// the current month. An event in the current month still qualifies, and the first match in
        /// list order is returned.
        /// </summary>
        public HistoricalCampaignEventDefinition? GetNextUpcomingUnfiredEvent(
            SimulationDate currentDate,
            HistoricalCampaignState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            int currentMonthKey = HistoricalCampaignValidator.CreateMonthKey(currentDate.Year, currentDate.Month);
            for (int i = 0; i < _scheduledEvents.Count; i++)
            {
                HistoricalCampaignEventDefinition eventDefinition = _scheduledEvents[i];
                if (state.HasFired(eventDefinition.Id))
                {
                    continue;
                }

                int eventMonthKey = HistoricalCampaignValidator.CreateMonthKey(eventDefinition.Year, eventDefinition.Month);
                if (eventMonthKey >= currentMonthKey)
                {
                    return eventDefinition;
                }
            }

            return null;
        }

        public HistoricalCampaignContractModifiers BuildActiveContractModifiers(HistoricalCampaignState state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            // Every build starts from a new set with the initially locked categories from
            // ContractBalance, so only unlock effects open them and nothing carries over between
            // calls.
            var modifiers = new HistoricalCampaignContractModifiers();
            foreach (AircraftCategory category
                     in Balance.ContractBalance.HistoricalCampaignInitiallyLockedCategories)
            {
                modifiers.LockCategory(category);
            }

            // Only scheduled events are replayed, so a skipped duplicate never contributes effects
            // even if its id is marked in the state.
            for (int eventIndex = 0; eventIndex < _scheduledEvents.Count; eventIndex++)
            {
                HistoricalCampaignEventDefinition eventDefinition = _scheduledEvents[eventIndex];
                if (!state.HasFired(eventDefinition.Id))
                {
                    continue;
                }

                for (int effectIndex = 0; effectIndex < eventDefinition.Effects.Count; effectIndex++)
                {
                    HistoricalCampaignEffectDefinition effect = eventDefinition.Effects[effectIndex];
                    // Null entries in a JSON effects array are skipped.
                    if (effect == null)
                    {
                        continue;
                    }

                    if (string.Equals(effect.Type, ContractMixModifierEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        // ContractBalance turns the balance key into a number; an unknown key
                        // drops the effect.
                        if (Balance.ContractBalance.TryResolveHistoricalCampaignMixWeightMultiplier(
                                effect.BalanceKey,
                                out double mixMultiplier))
                        {
                            modifiers.ApplyCategoryMixMultiplier(effect.Target, mixMultiplier);
                        }
                    }
                    else if (string.Equals(effect.Type, ContractPriceModifierEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Balance.ContractBalance.TryResolveHistoricalCampaignPriceMultiplier(
                            effect.BalanceKey,
                            out double priceMultiplier))
                        {
                            modifiers.ApplyPriceMultiplier(effect.Target, priceMultiplier);
                        }
                    }
                    else if (string.Equals(effect.Type, UnlockCategoryEffectType, StringComparison.OrdinalIgnoreCase))
                    {
                        if (TryResolveAircraftCategory(effect.Target, out AircraftCategory category))
                        {
                            modifiers.UnlockCategory(category);
                        }
                    }
                    else if (string.Equals(
                                 effect.Type,
                                 UnlockContractParameterEffectType,
                                 StringComparison.OrdinalIgnoreCase))
                    {
                        // Passes the raw target on; normalisation and rejection of unknown ids
                        // happen inside UnlockContractParameter.
                        modifiers.UnlockContractParameter(effect.Target);
                    }
                }
            }

            return modifiers;
        }

        /// <summary>
        /// Parses the trimmed text as an enum name, case-insensitively, with Enum.TryParse's usual
        /// acceptance of numeric text and comma-separated names.
        /// </summary>
        private static bool TryResolveAircraftCategory(string? rawCategory, out AircraftCategory category)
        {
            // Sets the out value because the signature requires it; the value is meaningful only
            // when the method returns true.
            category = AircraftCategory.LightSportAndRecreational;
            if (string.IsNullOrWhiteSpace(rawCategory))
            {
                return false;
            }

            return Enum.TryParse(rawCategory.Trim(), true, out category);
        }
    }
}
