/*
 * Immutable record with value equality that carries one line's engine counts, auto-assigned staff,
 * and required versus available man-days.
 */
namespace GalviVo.Core.Factories;

public sealed record EngineProductionReport(
    string LineId,
    string EngineDisplayName,
    int RequiredEngines,
    int ProducedEngines,
    int DiscardedEngines,
    int AutoAssignedEmployees,
    double RequiredManDays,
    double CapacityManDays);
