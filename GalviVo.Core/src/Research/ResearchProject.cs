/*
 * Tracks one research project through its life. While status holds its default value it is a
 * proposal, and its name, quote and duration bonus may change. Approval books the cost once and
 * moves it to Ongoing. Monthly advancement then runs until progress reaches the duration and the
 * status becomes Completed. Snapshots capture the full state, and restore rebuilds the project
 * through the constructor before overwriting its progress fields.
 */
using System;

namespace GalviVo.Core.Research;

public sealed class ResearchProject
{
    public ResearchProject(string researchId, ResearchSubjectType subjectType, string subjectId, string displayName, ResearchQuote quote)
    {
        if (string.IsNullOrWhiteSpace(researchId))
        {
            throw new ArgumentException("Research id cannot be empty.", nameof(researchId));
        }

        if (string.IsNullOrWhiteSpace(subjectId))
        {
            throw new ArgumentException("Subject id cannot be empty.", nameof(subjectId));
        }

        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Display name cannot be empty.", nameof(displayName));
        }

        // The quote is validated before any field is set. The blank checks above run on untrimmed
        // input, so each trimmed value is still non-empty.
        quote.Validate();
        ResearchId = researchId.Trim();
        SubjectType = subjectType;
        SubjectId = subjectId.Trim();
        DisplayName = displayName.Trim();
        ResearchCost = quote.ResearchCost;
        ResearchTimeMonths = quote.ResearchTimeMonths;
        ComplexityNormalized = quote.ComplexityNormalized;
    }

    public string ResearchId { get; }

    public ResearchSubjectType SubjectType { get; }

    public string SubjectId { get; }

    public string DisplayName { get; private set; }

    public double ResearchCost { get; private set; }

    public int ResearchTimeMonths { get; private set; }

    public double ComplexityNormalized { get; private set; }

    public ResearchStatus Status { get; private set; }

    public int ProgressMonths { get; private set; }

    /// <summary>
    /// Completed always reports 0, even when a restored snapshot's progress is below the duration;
    /// otherwise the result is clamped at 0.
    /// </summary>
    public int RemainingMonths => Status == ResearchStatus.Completed
        ? 0
        : System.Math.Max(ResearchTimeMonths - ProgressMonths, 0);

    public int? StartedMonthIndex { get; private set; }

    public int? CompletedMonthIndex { get; private set; }

    public bool IsCompleted => Status == ResearchStatus.Completed;

    public void UpdateProposal(string displayName, ResearchQuote quote)
    {
        // Once approved or completed, further changes are silently ignored rather than rejected.
        if (Status != default(ResearchStatus))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Display name cannot be empty.", nameof(displayName));
        }

        quote.Validate();
        DisplayName = displayName.Trim();
        ResearchCost = quote.ResearchCost;
        ResearchTimeMonths = quote.ResearchTimeMonths;
        ComplexityNormalized = quote.ComplexityNormalized;
    }

    /// <summary>
    /// Status is checked before the month index, so a repeat approval returns false even with a
    /// negative index. Approval resets progress and clears the completion month. The full
    /// ResearchCost is handed back for the caller to book, and only on this first successful call.
    /// </summary>
    public bool TryApprove(int expenseMonthIndex, out double bookedResearchExpense)
    {
        if (Status != default(ResearchStatus))
        {
            bookedResearchExpense = 0d;
            return false;
        }

        if (expenseMonthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(expenseMonthIndex), "Expense month index must be >= 0.");
        }

        Status = ResearchStatus.Ongoing;
        ProgressMonths = 0;
        StartedMonthIndex = expenseMonthIndex;
        CompletedMonthIndex = null;
        bookedResearchExpense = ResearchCost;
        return true;
    }

    public bool TryApplyApprovalSpeedBonus(int bonusMonths)
    {
        if (Status != default(ResearchStatus) || bonusMonths <= 0)
        {
            return false;
        }

        // Duration never drops below one month. With 6 months, a bonus of 2 gives 4 and a bonus of
        // 10 gives 1. At 1 month any bonus leaves it unchanged, so the call returns false.
        int reducedMonths = System.Math.Max(1, ResearchTimeMonths - bonusMonths);
        if (reducedMonths == ResearchTimeMonths)
        {
            return false;
        }

        ResearchTimeMonths = reducedMonths;
        return true;
    }

    public bool AdvanceMonth(int monthIndex)
    {
        if (Status != ResearchStatus.Ongoing)
        {
            return false;
        }

        if (monthIndex < 0)
        {
            // The index is validated only for ongoing projects and is stored only on completion.
            throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
        }

        // The Min clamp keeps progress at or below the duration. With 3 months, the third call
        // reaches 3, completes and returns true; later calls return false.
        ProgressMonths = System.Math.Min(ResearchTimeMonths, ProgressMonths + 1);
        if (ProgressMonths < ResearchTimeMonths)
        {
            return false;
        }

        Status = ResearchStatus.Completed;
        CompletedMonthIndex = monthIndex;
        return true;
    }

    public ResearchProjectSnapshot CreateSnapshot()
    {
        return new ResearchProjectSnapshot
        {
            ResearchId = ResearchId,
            SubjectType = SubjectType,
            SubjectId = SubjectId,
            DisplayName = DisplayName,
            ResearchCost = ResearchCost,
            ResearchTimeMonths = ResearchTimeMonths,
            ComplexityNormalized = ComplexityNormalized,
            Status = Status,
            ProgressMonths = ProgressMonths,
            StartedMonthIndex = StartedMonthIndex,
            CompletedMonthIndex = CompletedMonthIndex
        };
    }

    public static ResearchProject RestoreSnapshot(ResearchProjectSnapshot snapshot)
    {
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // Rebuilding the quote reruns validation, so a snapshot with bad cost, time or complexity
        // throws. Status and month indexes are restored as stored with no consistency check.
        // Negative progress becomes 0.
        var quote = new ResearchQuote(snapshot.ResearchCost, snapshot.ResearchTimeMonths, snapshot.ComplexityNormalized);
        return new ResearchProject(snapshot.ResearchId, snapshot.SubjectType, snapshot.SubjectId, snapshot.DisplayName, quote)
        {
            Status = snapshot.Status,
            ProgressMonths = System.Math.Max(snapshot.ProgressMonths, 0),
            StartedMonthIndex = snapshot.StartedMonthIndex,
            CompletedMonthIndex = snapshot.CompletedMonthIndex
        };
    }
}
