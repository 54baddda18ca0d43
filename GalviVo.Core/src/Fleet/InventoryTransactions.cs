/*
 * Immutable records describe inventory activity: InventoryMovement logs one item's stock change
 * with before, change and after counts, and InventoryServiceEvent logs a service request against
 * aircraft; both carry an InventoryContext of aircraft, engine and contract details.
 */
namespace GalviVo.Core.Fleet;

/// <summary>
/// String members default to empty rather than null, so an unset context has blank identifiers and
/// zero numbers.
/// </summary>
public sealed record InventoryContext
{
    public string SourceId { get; init; } = "";
    public string DesignId { get; init; } = "";
    public string DesignName { get; init; } = "";
    public string ContractId { get; init; } = "";
    public string CohortId { get; init; } = "";
    public string ServiceKind { get; init; } = "";
    public int RequestedAircraft { get; init; }
    public int FulfilledAircraft { get; init; }
    public int EngineCount { get; init; }
    public int PartsPerEngine { get; init; }
    public int ServiceIntervalHours { get; init; }
    public double FlightHours { get; init; }
    public double EngineHours { get; init; }
    public string EngineGroupId { get; init; } = "";
    public double ServiceLaborMultiplier { get; init; }
}

public sealed record InventoryMovement(
    long Sequence,
    int MonthIndex,
    string ItemId,
    int Before,
    int Change,
    int After,
    string Reason,
    double Cost,
    InventoryContext Context)
{
    /// <summary>
    /// Revenue and CostIsEstimated sit outside the positional constructor, so callers set them with
    /// object initializers; unset, they stay zero and false.
    /// </summary>
    public double Revenue { get; init; } = 0.0;
    public bool CostIsEstimated { get; init; } = false;
}

public sealed record InventoryServiceEvent(
    long Sequence,
    int MonthIndex,
    string ItemId,
    int RequestedAircraft,
    int FulfilledAircraft,
    int UnitsPerAircraft,
    InventoryContext Context,
    string Reason)
{
    public double Revenue { get; init; } = 0.0;
    public double ProductionCost { get; init; } = 0.0;
    public double ServiceLaborCost { get; init; } = 0.0;
}
