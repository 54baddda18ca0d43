/*
 * Splits an inclusive range of zero-based month offsets from an origin date into groups aligned to
 * calendar months, quarters or years. Each group starts at the current offset, extends to its
 * natural calendar end and is clipped to endMonth. Groups that the range ends cut short get a
 * "(partial)" label suffix.
 */
using System.Globalization;

namespace GalviVo.Core.Simulation;

public sealed record ReportingPeriodGroup(int StartMonth, int EndMonth, string Label, bool IsPartial);

public static class ReportingPeriods
{
    public static IReadOnlyList<ReportingPeriodGroup> BuildGroups(SimulationDate origin, int startMonth, int endMonth, ReportingGrain grain)
    {
        // Ranges spanning more than 24,000 months are refused.
        if (startMonth < 0 || endMonth < startMonth || (long)endMonth - startMonth > 24_000L)
        {
            throw new ArgumentOutOfRangeException(nameof(startMonth));
        }

        if (!Enum.IsDefined(typeof(ReportingGrain), grain))
        {
            throw new ArgumentOutOfRangeException(nameof(grain));
        }

        var groups = new List<ReportingPeriodGroup>();
        var start = startMonth;
        while (start <= endMonth)
        {
            var date = origin.AddMonths(start);
            var span = grain == ReportingGrain.Year ? 12 : grain == ReportingGrain.Quarter ? 3 : 1;
            // periodIndex is how far the current month sits into its year or quarter. For example,
            // with origin 1946-01 and start 4 the month is May, which gives index 4 for years and
            // 1 for quarters.
            var periodIndex = grain == ReportingGrain.Year
                ? date.Month - 1
                : grain == ReportingGrain.Quarter
                    ? (date.Month - 1) % 3
                    : 0;
            var naturalStart = start - periodIndex;
            var naturalEnd = checked(naturalStart + span - 1);
            var end = System.Math.Min(endMonth, naturalEnd);
            // Only the first and last groups can be partial, because after the first group each
            // start lands on a period boundary. Month groups are never partial.
            var partial = start != naturalStart || end != naturalEnd;
            var label = grain == ReportingGrain.Year
                ? date.Year.ToString(CultureInfo.InvariantCulture)
                : grain == ReportingGrain.Quarter
                    ? $"Q{((date.Month - 1) / 3) + 1} {date.Year}"
                    : $"{date.Month:00}/{date.Year:0000}";
            if (partial)
            {
                label += " (partial)";
            }

            groups.Add(new ReportingPeriodGroup(start, end, label, partial));
            if (end == endMonth)
            {
                break;
            }

            start = checked(end + 1);
        }

        return groups.AsReadOnly();
    }
}
