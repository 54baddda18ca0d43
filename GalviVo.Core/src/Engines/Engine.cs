/*
 * Bundles an engine's definition, parameters and performance report, and rejects null for each of
 * them. Instead of the caller's parameters instance, it keeps the object returned by
 * parameters.Clone().
 */
namespace GalviVo.Core.Engines;

public sealed class Engine
{
    public Engine(
        EngineDefinition definition,
        EngineParameters parameters,
        EnginePerformanceReport performance)
    {
        Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        Parameters = parameters?.Clone() ?? throw new ArgumentNullException(nameof(parameters));
        Performance = performance ?? throw new ArgumentNullException(nameof(performance));
    }

    public EngineDefinition Definition { get; }
    public EngineParameters Parameters { get; }
    public EnginePerformanceReport Performance { get; }
}
