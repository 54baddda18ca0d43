/*
 * Describes the JSON-loaded shape of a historical campaign. Each event has an id, a year and
 * month, a title, article text and a list of effect records whose string fields the campaign
 * service interprets later. Events convert to a SimulationDate, count their article words through
 * the validator and print as "id (YYYY-MM)".
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignEventDefinition
    {
        public string Id { get; init; } = string.Empty;

        public int Year { get; init; }

        public int Month { get; init; }

        public string Title { get; init; } = string.Empty;

        public string ArticleText { get; init; } = string.Empty;

        public List<HistoricalCampaignEffectDefinition> Effects { get; init; }
            = new List<HistoricalCampaignEffectDefinition>();

        public SimulationDate GetDate()
        {
            return new SimulationDate(Year, Month);
        }

        public int GetArticleWordCount()
        {
            return HistoricalCampaignValidator.CountWords(ArticleText);
        }

        public override string ToString()
        {
            return $"{Id} ({Year:D4}-{Month:D2})";
        }
    }

    /// <summary>
    /// Type selects the effect kind; Target, BalanceKey and ValueId are optional, and which of them
    /// is read depends on that kind.
    /// </summary>
    public sealed class HistoricalCampaignEffectDefinition
    {
        public string Type { get; init; } = string.Empty;

        public string? Target { get; init; }

        public string? BalanceKey { get; init; }

        public string? ValueId { get; init; }
    }
}
