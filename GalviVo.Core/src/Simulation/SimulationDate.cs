/*
 * Represents a year and month with no day, valid from year 1 onward, and does month arithmetic by
 * converting the date to a zero-based count of months.
 */
namespace GalviVo.Core.Simulation;

public readonly record struct SimulationDate
{
    public static SimulationDate GalviVoStart => new(year: 1946, month: 1);

    public SimulationDate(int year, int month)
    {
        if (year < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(year), "Year must be greater than or equal to 1.");
        }

        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month), "Month must be in range 1..12.");
        }

        Year = year;
        Month = month;
    }

    public int Year { get; }

    public int Month { get; }

    public SimulationDate NextMonth()
    {
        return AddMonths(1);
    }

    public SimulationDate AddMonths(int months)
    {
        // For example, 1946-11 plus 3 gives 1945*12 + 10 + 3 = 23353, which becomes year 1947,
        // month 2. The checked block makes int overflow throw instead of wrapping.
        var absoluteMonthIndex = checked((Year - 1) * 12 + (Month - 1) + months);
        if (absoluteMonthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(months), "Resulting date is before year 1.");
        }

        var resultYear = (absoluteMonthIndex / 12) + 1;
        var resultMonth = (absoluteMonthIndex % 12) + 1;
        return new SimulationDate(resultYear, resultMonth);
    }

    public override string ToString()
    {
        // The invariant culture keeps a fixed padded form, such as 0946-03.
        return FormattableString.Invariant($"{Year:D4}-{Month:D2}");
    }
}
