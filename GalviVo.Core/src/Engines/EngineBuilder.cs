/*
 * Turns an engine definition and parameters into an Engine. The injected calculator produces a
 * performance report from the definition, parameters, atmosphere model and optional technology
 * modifiers. Research modifier points are then converted into effects that shift reliability and
 * scale cost, man-days and their breakdowns. Every overload funnels into the four-argument Build,
 * and technology modifiers are either passed in or fetched from the optional source on each call.
 * BuildFromRepository first resolves a definition by id and then takes the same path.
 */
using System;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Campaign;
using GalviVo.Core.Data;
using GalviVo.Core.Physics;
using GalviVo.Core.Production;
using GalviVo.Core.Research;

namespace GalviVo.Core.Engines
{
    using Math = System.Math;

    /// <summary>
    /// Builds engines by running the calculator, then applying research effects to reliability,
    /// cost and labour.
    /// </summary>
    public sealed class EngineBuilder
    {
        private readonly IEngineCalculator _calculator;
        private readonly IAtmosphereModel _atmosphereModel;
        private readonly IHistoricalCampaignTechnologyModifierSource? _technologyModifierSource;

        public EngineBuilder(
            IEngineCalculator calculator,
            IAtmosphereModel atmosphereModel,
            IHistoricalCampaignTechnologyModifierSource? technologyModifierSource = null)
        {
            // Null calculator or atmosphere model fails here, so the Build methods can use both
            // fields without checks.
            _calculator = calculator ?? throw new ArgumentNullException(nameof(calculator));
            _atmosphereModel = atmosphereModel ?? throw new ArgumentNullException(nameof(atmosphereModel));
            // Optional; when absent, the overloads that read current modifiers pass null
            // technology modifiers.
            _technologyModifierSource = technologyModifierSource;
        }

        /// <summary>
        /// Current modifiers are fetched on every call, not cached, and no research modifiers are
        /// applied.
        /// </summary>
        public Engine Build(EngineDefinition definition, EngineParameters parameters)
        {
            var technologyModifiers = _technologyModifierSource?.GetCurrentModifiers();
            return Build(definition, parameters, technologyModifiers);
        }

        public Engine Build(
            EngineDefinition definition,
            EngineParameters parameters,
            HistoricalCampaignTechnologyModifiers? technologyModifiers)
        {
            // An explicitly passed null for technology modifiers is forwarded as is and is not
            // replaced by the source's current modifiers.
            return Build(definition, parameters, technologyModifiers, null);
        }

        public Engine Build(
            EngineDefinition definition,
            EngineParameters parameters,
            TypeResearchModifierPoints researchModifiers)
        {
            // Technology modifiers come from the source at call time, so results follow the
            // current campaign state.
            return Build(definition, parameters, _technologyModifierSource?.GetCurrentModifiers(), researchModifiers);
        }

        public Engine Build(
            EngineDefinition definition,
            EngineParameters parameters,
            HistoricalCampaignTechnologyModifiers? technologyModifiers,
            TypeResearchModifierPoints? researchModifiers)
        {
            // Technology modifiers act inside the calculator, so the research effects below adjust
            // a report that already includes them.
            var performance = _calculator.Calculate(definition, parameters, _atmosphereModel, technologyModifiers);
            var researchEffects = TypeResearchModifierCalculator.Calculate(researchModifiers);
            // The report is rebuilt with only reliability, cost, man-days and the two breakdowns
            // changed. Reliability is floored at zero, so 0.05 with a delta of -0.1 becomes 0, not
            // -0.05. Cost 1000 with a multiplier of 0.9 becomes 900. Each breakdown is scaled by
            // the same multiplier as its total, so items that summed to the old total sum to the
            // new one.
            performance = new EnginePerformanceReport(
                performance.OutputKind,
                performance.AltitudePerformance,
                Math.Max(0, performance.Reliability + researchEffects.ReliabilityDelta),
                performance.Weight,
                performance.Cost * researchEffects.ProductionCostMultiplier,
                performance.ProductionManDays * researchEffects.ProductionManDaysMultiplier,
                performance.EngineLengthMeters,
                performance.EngineFrontalAreaSquareMeters,
                ScaleBreakdown(performance.CostBreakdown, researchEffects.ProductionCostMultiplier),
                ScaleBreakdown(performance.ProductionManDaysBreakdown, researchEffects.ProductionManDaysMultiplier));

            return new Engine(definition, parameters, performance);
        }

        /// <summary>
        /// Returns a new breakdown with each item's amount times the multiplier, keeping labels and
        /// order.
        /// </summary>
        private static ProductionBreakdown ScaleBreakdown(ProductionBreakdown breakdown, double multiplier)
        {
            return new ProductionBreakdown(
                breakdown.Items.Select(item => new ProductionBreakdownItem(item.Label, item.Amount * multiplier)));
        }

        /// <summary>
        /// The definition comes from the repository, so a caller only needs the id and the
        /// parameters.
        /// </summary>
        public Engine BuildFromRepository(
            string definitionId,
            EngineParameters parameters,
            IEngineDefinitionRepository repository)
        {
            if (repository is null)
                throw new ArgumentNullException(nameof(repository));

            // Resolves the id through the repository, then builds with the current campaign
            // modifiers and no research modifiers.
            var definition = repository.GetById(definitionId);
            return Build(definition, parameters);
        }
    }
}
