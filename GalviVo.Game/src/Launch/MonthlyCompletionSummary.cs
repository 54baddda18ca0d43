/*
 * Collects the distinct, non-blank event names completed in the newest month published, and tracks
 * whether that list has been dismissed. Publishing a later month replaces the list and marks it
 * pending, Dismiss acknowledges it, and snapshots save and restore all three fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core;

namespace GalviVo.Game.Launch
{
public sealed class MonthlyCompletionSummary
{
    private readonly List<string> entries = new List<string>();

    public int MonthIndex { get; private set; } = -1;
    public IReadOnlyList<string> Entries => entries.AsReadOnly();
    public bool Acknowledged { get; private set; } = true;
    public bool HasPending => entries.Count > 0 && !Acknowledged;

    public void Publish(int monthIndex, IEnumerable<string> completedEvents)
    {
        // Earlier months are ignored. A repeat call for the same month only appends and leaves
        // Acknowledged as it is: Publish(3, {"A"}), Dismiss, Publish(3, {"A","B"}) gives entries
        // A,B with HasPending false.
        if (monthIndex < MonthIndex)
            return;

        if (monthIndex != MonthIndex)
        {
            MonthIndex = monthIndex;
            entries.Clear();
            Acknowledged = false;
        }

        foreach (var entry in completedEvents)
        {
            if (!string.IsNullOrWhiteSpace(entry) && !entries.Contains(entry))
                entries.Add(entry);
        }
    }

    public void Dismiss()
    {
        Acknowledged = true;
    }

    public MonthlyCompletionSummarySnapshot CreateSnapshot()
    {
        return new MonthlyCompletionSummarySnapshot
        {
            MonthIndex = MonthIndex,
            Entries = entries.ToArray(),
            Acknowledged = Acknowledged
        };
    }

    public void RestoreSnapshot(MonthlyCompletionSummarySnapshot snapshot)
    {
        MonthIndex = snapshot?.MonthIndex ?? -1;
        entries.Clear();
        // Blanks and duplicates are filtered as in Publish; a null snapshot resets to month -1, no
        // entries, acknowledged.
        entries.AddRange((snapshot?.Entries ?? Array.Empty<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).Distinct());
        Acknowledged = snapshot?.Acknowledged ?? true;
    }
}
}
