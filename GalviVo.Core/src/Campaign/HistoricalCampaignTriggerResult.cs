/*
 * Holds the outcome of a trigger check: the event that fired, or null when none did, which
 * HasTriggeredEvent reports as false.
 */
namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignTriggerResult
    {
        public HistoricalCampaignTriggerResult(
            HistoricalCampaignEventDefinition triggeredEvent)
        {
            TriggeredEvent = triggeredEvent;
        }

        public HistoricalCampaignEventDefinition TriggeredEvent { get; }

        public bool HasTriggeredEvent => TriggeredEvent != null;
    }
}
