/*
 * Carries one month's date, index and shared state to each simulation system. Systems can hand
 * values to later systems through a scratchpad keyed by ordinal string, and they record event text
 * that the engine copies out once the month ends.
 */
namespace GalviVo.Core.Simulation;

public sealed class MonthlySimulationContext<TState> where TState : class
{
    private readonly List<string> _events = new();
    private readonly Dictionary<string, object?> _scratchpad = new(StringComparer.Ordinal);

    internal MonthlySimulationContext(SimulationDate date, int monthIndex, TState state)
    {
        Date = date;
        MonthIndex = monthIndex;
        State = state ?? throw new ArgumentNullException(nameof(state));
    }

    public SimulationDate Date { get; }

    public int MonthIndex { get; }

    public TState State { get; }

    public IDictionary<string, object?> Scratchpad => _scratchpad;

    public void AddEvent(string eventText)
    {
        if (string.IsNullOrWhiteSpace(eventText))
        {
            throw new ArgumentException("Event text cannot be empty.", nameof(eventText));
        }

        _events.Add(eventText);
    }

    /// <summary>
    /// Returns a copy, so later AddEvent calls do not change an event list that has already been
    /// captured.
    /// </summary>
    internal IReadOnlyList<string> CaptureEvents()
    {
        return _events.ToArray();
    }
}
