/*
 * Holds a campaign event's title and calendar month as a standalone entry, copied from an event
 * definition by FromEvent and turned back into a SimulationDate by GetDate.
 */
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignArchiveEntry
    {
        public string Title { get; set; } = string.Empty;

        public int Year { get; set; }

        public int Month { get; set; }

        public SimulationDate GetDate()
        {
            return new SimulationDate(Year, Month);
        }

        /// <summary>
        /// Copies only the title, year and month; the event's id, article text and effects are not
        /// carried over.
        /// </summary>
        public static HistoricalCampaignArchiveEntry FromEvent(HistoricalCampaignEventDefinition definition)
        {
            return new HistoricalCampaignArchiveEntry
            {
                Title = definition.Title,
                Year = definition.Year,
                Month = definition.Month
            };
        }
    }
}
