/*
 * Plain settable containers holding the research board state that CreateSnapshot fills and
 * RestoreSnapshot reads back. The list properties start as empty lists, and the strings start as
 * empty strings.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Research;

public sealed class ResearchBoardSnapshot
{
    public List<ResearchProjectSnapshot> Projects { get; set; } = new List<ResearchProjectSnapshot>();

    /// <summary>
    /// Holds one entry per booked month. Restore skips entries with a negative month or a
    /// non-positive expense.
    /// </summary>
    public List<ResearchExpenseSnapshot> BookedExpensesByMonth { get; set; } = new List<ResearchExpenseSnapshot>();
}

public sealed class ResearchProjectSnapshot
{
    public string ResearchId { get; set; } = string.Empty;

    public ResearchSubjectType SubjectType { get; set; }

    public string SubjectId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public double ResearchCost { get; set; }

    public int ResearchTimeMonths { get; set; }

    public double ComplexityNormalized { get; set; }

    public ResearchStatus Status { get; set; }

    public int ProgressMonths { get; set; }

    /// <summary>
    /// Null when the matching month has not been recorded for the project.
    /// </summary>
    public int? StartedMonthIndex { get; set; }

    public int? CompletedMonthIndex { get; set; }
}

public sealed class ResearchExpenseSnapshot
{
    public int MonthIndex { get; set; }

    public double Expense { get; set; }
}
