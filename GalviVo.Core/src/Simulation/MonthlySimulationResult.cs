/*
 * Bundles a run's date range, its final shared state and one report per simulated month.
 */
namespace GalviVo.Core.Simulation;

public sealed record MonthlySimulationResult<TState>(
    SimulationDate StartDate,
    SimulationDate EndDate,
    TState FinalState,
    IReadOnlyList<MonthlySimulationMonthReport> MonthReports) where TState : class;
