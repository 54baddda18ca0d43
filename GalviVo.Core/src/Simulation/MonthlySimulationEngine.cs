/*
 * Runs a fixed set of systems against one shared state object, month by month, and returns a
 * report for each month listing which systems ran and what events they logged. Systems are sorted
 * once at construction, and their ids must be non-empty and unique. Each month gets a fresh
 * context, so scratchpad entries and events do not carry over. The same state reference is passed
 * to every month and returned as FinalState.
 */
namespace GalviVo.Core.Simulation;

public sealed class MonthlySimulationEngine<TState> where TState : class
{
    private readonly IReadOnlyList<IMonthlySimulationSystem<TState>> _orderedSystems;

    public MonthlySimulationEngine(IEnumerable<IMonthlySimulationSystem<TState>> systems)
    {
        if (systems is null)
        {
            throw new ArgumentNullException(nameof(systems));
        }

        // Sorting here fixes the call order for every month. For example, (order 1, "b"), (order
        // 0, "z") and (order 1, "a") run as z, a, b.
        _orderedSystems = systems
            .OrderBy(system => system.ExecutionOrder)
            .ThenBy(system => system.SystemId, StringComparer.Ordinal)
            .ToArray();

        if (_orderedSystems.Count == 0)
        {
            throw new ArgumentException("At least one simulation system is required.", nameof(systems));
        }

        if (_orderedSystems.Any(system => string.IsNullOrWhiteSpace(system.SystemId)))
        {
            throw new ArgumentException("Each simulation system must have a non-empty system id.", nameof(systems));
        }

        var duplicateSystemId = _orderedSystems
            .GroupBy(system => system.SystemId, StringComparer.Ordinal)
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicateSystemId is not null)
        {
            throw new ArgumentException(
                $"Duplicate system id detected: '{duplicateSystemId.Key}'.",
                nameof(systems));
        }
    }

    public MonthlySimulationResult<TState> Run(TState state, SimulationDate startDate, int monthCount)
    {
        if (state is null)
        {
            throw new ArgumentNullException(nameof(state));
        }

        if (monthCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(monthCount), "Month count must be greater than zero.");
        }

        var monthReports = new List<MonthlySimulationMonthReport>(monthCount);
        var currentDate = startDate;

        for (var monthIndex = 0; monthIndex < monthCount; monthIndex++)
        {
            var context = new MonthlySimulationContext<TState>(currentDate, monthIndex, state);
            var executedSystems = new string[_orderedSystems.Count];
            for (var i = 0; i < _orderedSystems.Count; i++)
            {
                var system = _orderedSystems[i];
                // If a system throws, the exception leaves Run and no result is returned, even for
                // months that had already finished.
                system.Execute(context);
                executedSystems[i] = system.SystemId;
            }

            monthReports.Add(new MonthlySimulationMonthReport(
                Date: currentDate,
                ExecutedSystemIds: executedSystems,
                Events: context.CaptureEvents()));

            currentDate = currentDate.NextMonth();
        }

        // EndDate is the month after the last simulated one. For example, starting at 1946-01 for
        // 3 months gives an EndDate of 1946-04.
        return new MonthlySimulationResult<TState>(
            StartDate: startDate,
            EndDate: currentDate,
            FinalState: state,
            MonthReports: monthReports);
    }
}
