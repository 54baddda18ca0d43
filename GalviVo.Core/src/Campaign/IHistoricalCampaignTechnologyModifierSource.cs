/*
 * Declares a source that returns the campaign's current technology modifiers.
 */
namespace GalviVo.Core.Campaign;

public interface IHistoricalCampaignTechnologyModifierSource
{
    HistoricalCampaignTechnologyModifiers GetCurrentModifiers();
}
