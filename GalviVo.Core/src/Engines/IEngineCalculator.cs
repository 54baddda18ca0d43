/*
 * Declares a calculator that turns an engine definition, its parameters and an atmosphere model
 * into a performance report, with optional technology modifiers.
 */
using GalviVo.Core.Campaign;
using GalviVo.Core.Physics;

namespace GalviVo.Core.Engines;

public interface IEngineCalculator
{
    EnginePerformanceReport Calculate(
        EngineDefinition definition,
        EngineParameters parameters,
        IAtmosphereModel atmosphereModel,
        HistoricalCampaignTechnologyModifiers? technologyModifiers = null);
}
