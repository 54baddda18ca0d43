/*
 * Adapts the campaign to the modifier-source interfaces. The contract source builds a fresh
 * HistoricalCampaignContractModifiers from the service and the shared campaign state on each call,
 * so the result reflects whichever events that state marks as fired at that moment. The technology
 * source asks the progression for the modifiers of the date its provider returns. That date is
 * read at call time, not at construction.
 */
using System;
using GalviVo.Core.Balance;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignRuntimeContractModifierSource : IHistoricalCampaignContractModifierSource
    {
        private readonly HistoricalCampaignService _service;
        private readonly HistoricalCampaignState _state;

        public HistoricalCampaignRuntimeContractModifierSource(
            HistoricalCampaignService service,
            HistoricalCampaignState state,
            Func<SimulationDate> currentDateProvider)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _state = state ?? throw new ArgumentNullException(nameof(state));

            if (currentDateProvider == null)
            {
                throw new ArgumentNullException(nameof(currentDateProvider));
            }
        }

        /// <summary>
        /// Nothing is cached: each call replays the effects of every fired event, so the cost grows
        /// with the number of fired events and their effects.
        /// </summary>
        public HistoricalCampaignContractModifiers GetCurrentModifiers()
        {
            return _service.BuildActiveContractModifiers(_state);
        }
    }

    public sealed class HistoricalCampaignRuntimeTechnologyModifierSource : IHistoricalCampaignTechnologyModifierSource
    {
        private readonly HistoricalCampaignTechnologyProgression _progression;
        private readonly Func<SimulationDate> _currentDateProvider;

        public HistoricalCampaignRuntimeTechnologyModifierSource(
            HistoricalCampaignTechnologyProgression progression,
            Func<SimulationDate> currentDateProvider)
        {
            _progression = progression ?? throw new ArgumentNullException(nameof(progression));
            _currentDateProvider = currentDateProvider ?? throw new ArgumentNullException(nameof(currentDateProvider));
        }

        public HistoricalCampaignTechnologyModifiers GetCurrentModifiers()
        {
            return _progression.ResolveForDate(_currentDateProvider());
        }
    }
}
