namespace GalviVo.Core.Campaign;

/// <summary>
/// Supplies the campaign's contract modifiers that are in force, so generators and pricing follow history.
/// </summary>
public interface IHistoricalCampaignContractModifierSource
{
    HistoricalCampaignContractModifiers GetCurrentModifiers();
}
