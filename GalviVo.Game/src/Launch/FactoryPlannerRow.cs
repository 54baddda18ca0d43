/*
 * Holds one immutable planner row for a factory or engine, with its MD figures and display text.
 * Readiness comes from the construction flags, the automation tier and the status text. Allocation
 * fractions come from normalizing the physical, production and support MD through
 * FactoryPlannerProjection.
 */
using GalviVo.Core.Balance;
using GalviVo.Core.Factories;

namespace GalviVo.Game.Launch;

public sealed record FactoryPlannerRow(
    string Id,
    bool IsEngine,
    string Name,
    string Product,
    FactoryBuildingSize Size,
    FactoryAutomationTier? Automation,
    double PhysicalMD,
    double AvailableMD,
    double? ProductionMD,
    double? SupportMD,
    string Target,
    string Actual,
    string Status,
    bool Attention)
{
    public bool IsBuilding { get; init; }
    public bool IsExpanding { get; init; }
    // "Install production line" is a separate active construction lifecycle
    // from a fresh building and from a later factory extension.
    public bool IsInstalling { get; init; }
    public int? MeasuredMonth { get; init; }

    /// <summary>
    /// Ready requires that no building, expansion or line installation is under way, that an
    /// automation tier is set, and that Status is not exactly "No workforce".
    /// </summary>
    public bool IsReady =>
        !IsBuilding && !IsExpanding && !IsInstalling &&
        Automation is not null && Status != "No workforce";

    /// <summary>
    /// This is recomputed on every read, so each fraction property below runs its own normalization
    /// from the same three values.
    /// </summary>
    public FactoryPlannerAllocation Allocation =>
        FactoryPlannerProjection.NormalizeAllocation(PhysicalMD, ProductionMD, SupportMD);
    public bool HasMeasuredAllocation => Allocation.Measured;
    public double NormalizedProductionFraction => Allocation.NormalizedProductionFraction;
    public double SupportFraction => Allocation.SupportFraction;
    public double FreeFraction => Allocation.FreeFraction;
}
