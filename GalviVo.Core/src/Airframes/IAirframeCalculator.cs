using GalviVo.Core.Campaign;

namespace GalviVo.Core.Airframes;

public interface IAirframeCalculator
{
    /// <summary>
    /// Technology modifiers and effects are optional and default to null.
    /// </summary>
    AirframePerformanceReport Calculate(
        AirframeDefinition definition,
        AirframeParameters parameters,
        HistoricalCampaignTechnologyModifiers? technologyModifiers = null,
        AirframeTechnologyEffects technologyEffects = null);
}
