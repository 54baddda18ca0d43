/*
 * Records one simulated month: its date, the systems run in order, and the logged events.
 */
namespace GalviVo.Core.Simulation;

public sealed record MonthlySimulationMonthReport(
    SimulationDate Date,
    IReadOnlyList<string> ExecutedSystemIds,
    IReadOnlyList<string> Events);
