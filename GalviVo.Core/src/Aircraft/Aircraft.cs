using GalviVo.Core.Airframes;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Final assembled aircraft domain object.
/// </summary>
public sealed class Aircraft
{
    /// <summary>
    /// Creates an immutable assembled aircraft result.
    /// </summary>
    public Aircraft(
        AircraftFamilyDefinition familyDefinition,
        AircraftTypeDefinition typeDefinition,
        GalviVo.Core.Engines.Engine engine,
        Airframe airframe,
        AircraftPerformanceReport performance,
        DevelopmentCostReport development)
    {
        // Every component is required; the object holds references and exposes no setters.
        FamilyDefinition = familyDefinition ?? throw new System.ArgumentNullException(nameof(familyDefinition));
        TypeDefinition = typeDefinition ?? throw new System.ArgumentNullException(nameof(typeDefinition));
        Engine = engine ?? throw new System.ArgumentNullException(nameof(engine));
        Airframe = airframe ?? throw new System.ArgumentNullException(nameof(airframe));
        Performance = performance ?? throw new System.ArgumentNullException(nameof(performance));
        Development = development ?? throw new System.ArgumentNullException(nameof(development));
    }

    /// <summary>
    /// Family definition.
    /// </summary>
    public AircraftFamilyDefinition FamilyDefinition { get; }

    /// <summary>
    /// Type definition.
    /// </summary>
    public AircraftTypeDefinition TypeDefinition { get; }

    /// <summary>
    /// Assembled engine.
    /// </summary>
    public GalviVo.Core.Engines.Engine Engine { get; }

    /// <summary>
    /// Assembled airframe.
    /// </summary>
    public Airframe Airframe { get; }

    /// <summary>
    /// Aggregated performance report.
    /// </summary>
    public AircraftPerformanceReport Performance { get; }

    /// <summary>
    /// Explicit development cost and time report.
    /// </summary>
    public DevelopmentCostReport Development { get; }
}
