/*
 * Builds an airframe by running the calculator on a definition and parameters and wrapping the
 * resulting performance report with them. Airframe keeps the definition, the result of cloning the
 * parameters, and the report. AirframeBuilder has two calculation paths. The first asks the
 * optional campaign source for its current technology modifiers and passes no effects. The second
 * passes explicit technology effects and no campaign modifiers. BuildFromRepository looks up the
 * definition by id and then takes the first path.
 */
using System;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Campaign;
using GalviVo.Core.Data;

namespace GalviVo.Core.Airframes;

public sealed class Airframe
{
    public Airframe(
        AirframeDefinition definition,
        AirframeParameters parameters,
        AirframePerformanceReport performance)
    {
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));

        // The ?. lets a null argument reach the ArgumentNullException instead of failing inside
        // Clone. The property then holds the clone rather than the caller's instance.
        AirframeParameters? parametersCopy = parameters?.Clone();
        Parameters = parametersCopy ?? throw new ArgumentNullException(nameof(parameters));

        Performance = performance ?? throw new ArgumentNullException(nameof(performance));
    }

    public AirframeDefinition Definition { get; }

    public AirframeParameters Parameters { get; }

    public AirframePerformanceReport Performance { get; }
}

public sealed class AirframeBuilder
{
    private readonly IAirframeCalculator _calculator;
    private readonly IHistoricalCampaignTechnologyModifierSource? _technologyModifierSource;

    public AirframeBuilder(
        IAirframeCalculator calculator,
        IHistoricalCampaignTechnologyModifierSource? technologyModifierSource = null)
    {
        _calculator = calculator
            ?? throw new ArgumentNullException(nameof(calculator));

        _technologyModifierSource = technologyModifierSource;
    }

    public Airframe Build(
        AirframeDefinition definition,
        AirframeParameters parameters)
    {
        // Without a modifier source this stays null, so the calculator gets no campaign modifiers.
        HistoricalCampaignTechnologyModifiers? technologyModifiers =
            _technologyModifierSource?.GetCurrentModifiers();

        // Definition and parameters are null-checked only by the Airframe constructor, which runs
        // after Calculate has received them.
        AirframePerformanceReport performance =
            _calculator.Calculate(definition, parameters, technologyModifiers, null);

        return new Airframe(
            definition,
            parameters,
            performance);
    }

    public Airframe BuildFromRepository(
        string definitionId,
        AirframeParameters parameters,
        IAirframeDefinitionRepository repository)
    {
        if (repository is null)
        {
            throw new ArgumentNullException(nameof(repository));
        }

        AirframeDefinition definition = repository.GetById(definitionId);

        return Build(
            definition,
            parameters);
    }

    /// <summary>
    /// Explicit effects replace campaign modifiers here; the configured modifier source is not
    /// consulted on this path.
    /// </summary>
    public Airframe Build(
        AirframeDefinition definition,
        AirframeParameters parameters,
        AirframeTechnologyEffects effects)
    {
        if (effects is null)
        {
            throw new ArgumentNullException(nameof(effects));
        }

        return new Airframe(
            definition,
            parameters,
            _calculator.Calculate(definition, parameters, null, effects));
    }
}
