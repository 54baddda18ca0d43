/*
 * Keeps the research projects, one per subject, and the research expenses booked in each month.
 * Projects are keyed by a research id made from the subject type and the trimmed, lower-cased
 * subject id, so lookups do not depend on case or surrounding spaces. A project enters through
 * UpsertProposal and can then be approved, which books its final cost into the approval month, or
 * canceled while it is still proposed. AdvanceMonth moves every project forward. CreateSnapshot
 * and RestoreSnapshot save and replace the whole state, including the monthly expense totals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalviVo.Core.Presentation;

namespace GalviVo.Core.Research;

public sealed class ResearchBoard
{
    /// <summary>
    /// Number format for UI integers, using a space as the group separator; for example, 1234567
    /// becomes "1 234 567".
    /// </summary>
    private static readonly CultureInfo UiNumberCulture = CreateUiNumberCulture();

    /// <summary>
    /// Maps a research id such as "engine:v12" to its project; ordinal keys work because ids are
    /// already lower-cased.
    /// </summary>
    private readonly Dictionary<string, ResearchProject> _projects = new(StringComparer.Ordinal);
    /// <summary>
    /// Running research expense total per month index; only positive amounts are ever stored.
    /// </summary>
    private readonly Dictionary<int, double> _bookedResearchCostByMonth = new();

    /// <summary>
    /// Results are ordered by subject type and then by display name ignoring case, so callers get a
    /// stable order for listing.
    /// </summary>
    public IReadOnlyList<ResearchProject> GetProjectsByStatus(ResearchStatus status)
    {
        return _projects.Values
            .Where(project => project.Status == status)
            .OrderBy(project => project.SubjectType)
            .ThenBy(project => project.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public IReadOnlyList<ResearchProject> GetAllProjects()
    {
        return _projects.Values
            .OrderBy(project => project.SubjectType)
            .ThenBy(project => project.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// The id is validated, normalized and turned into a research id before lookup, so " A320 " and
    /// "a320" update the same project. An existing project keeps its identity and is updated in
    /// place; otherwise a new project is stored with the normalized subject id.
    /// </summary>
    public ResearchProject UpsertProposal(
        ResearchSubjectType subjectType,
        string subjectId,
        string displayName,
        ResearchQuote quote)
    {
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            throw new ArgumentException("Subject id cannot be empty.", nameof(subjectId));
        }

        if (string.IsNullOrWhiteSpace(displayName))
        {
            throw new ArgumentException("Display name cannot be empty.", nameof(displayName));
        }

        // Rejects an invalid quote before anything is created or changed.
        quote.Validate();

        var normalizedSubjectId = NormalizeSubjectId(subjectId);
        var researchId = BuildResearchId(subjectType, normalizedSubjectId);

        if (_projects.TryGetValue(researchId, out var existing))
        {
            existing.UpdateProposal(displayName, quote);
            return existing;
        }

        var created = new ResearchProject(
            researchId,
            subjectType,
            normalizedSubjectId,
            displayName,
            quote);
        _projects.Add(researchId, created);
        return created;
    }

    /// <summary>
    /// Throws for a negative month and returns false when the proposal is missing or TryApprove
    /// refuses it. On success, the approved cost is booked into expenseMonthIndex and a message
    /// with cost and duration is produced.
    /// </summary>
    public bool TryApproveProposal(
        ResearchSubjectType subjectType,
        string subjectId,
        int expenseMonthIndex,
        out ResearchProject? approvedProject,
        out string message)
    {
        if (expenseMonthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(expenseMonthIndex), "Expense month index must be >= 0.");
        }

        // A blank subject id is not rejected here; it normalizes to "unknown", so the lookup
        // targets an id such as "type:unknown".
        var normalizedSubjectId = NormalizeSubjectId(subjectId);
        var researchId = BuildResearchId(subjectType, normalizedSubjectId);
        if (!_projects.TryGetValue(researchId, out var project))
        {
            approvedProject = null;
            message = $"Research proposal '{researchId}' was not found.";
            return false;
        }

        var appliedSpeedBonus = false;
        // Months 0 through 12 qualify. The bonus is attempted before TryApprove, and the cost that
        // TryApprove reports is the one that gets booked.
        if (expenseMonthIndex <= 12)
        {
            appliedSpeedBonus = project.TryApplyApprovalSpeedBonus(20);
        }

        // When this fails, the project is still returned so the caller can inspect its current
        // status.
        if (!project.TryApprove(expenseMonthIndex, out var finalResearchCost))
        {
            approvedProject = project;
            message = $"Research '{project.DisplayName}' is already {project.Status}.";
            return false;
        }

        // Several approvals in the same month add up; for example, costs of 100 and 50 in month 3
        // book 150.
        BookResearchExpense(expenseMonthIndex, finalResearchCost);
        approvedProject = project;
        var speedBonusText = appliedSpeedBonus ? " First-year speed bonus applied." : string.Empty;
        message =
            $"Approved '{project.DisplayName}'. Cost: {FinancialValueFormatter.FormatNumber(finalResearchCost, "0.00")}, duration: {FormatUiInteger(project.ResearchTimeMonths)} months." +
            speedBonusText;
        return true;
    }

    /// <summary>
    /// Only a project still in Proposed can be canceled. It is removed from the board entirely, so
    /// later lookups for it report not found instead of a canceled status.
    /// </summary>
    public bool TryCancelProposal(
        ResearchSubjectType subjectType,
        string subjectId,
        out ResearchProject? canceledProject,
        out string message)
    {
        var normalizedSubjectId = NormalizeSubjectId(subjectId);
        var researchId = BuildResearchId(subjectType, normalizedSubjectId);

        if (!_projects.TryGetValue(researchId, out var project))
        {
            canceledProject = null;
            message = $"Research proposal '{researchId}' was not found.";
            return false;
        }

        if (project.Status != ResearchStatus.Proposed)
        {
            canceledProject = project;
            message = $"Research '{project.DisplayName}' is already {project.Status} and cannot be canceled.";
            return false;
        }

        _projects.Remove(researchId);
        canceledProject = project;
        message = $"Canceled proposal '{project.DisplayName}'.";
        return true;
    }

    /// <summary>
    /// Calls AdvanceMonth on every stored project, whatever its status, and counts how many calls
    /// return true.
    /// </summary>
    public int AdvanceMonth(int monthIndex)
    {
        if (monthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
        }

        var completedCount = 0;
        foreach (var project in _projects.Values)
        {
            if (project.AdvanceMonth(monthIndex))
            {
                completedCount++;
            }
        }

        return completedCount;
    }

    /// <summary>
    /// Blank ids are treated as unknown subjects and answer false here, unlike the approve and
    /// cancel paths.
    /// </summary>
    public bool IsCompleted(ResearchSubjectType subjectType, string subjectId)
    {
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            return false;
        }

        var researchId = BuildResearchId(subjectType, NormalizeSubjectId(subjectId));
        return _projects.TryGetValue(researchId, out var project) && project.IsCompleted;
    }

    /// <summary>
    /// Ongoing and Completed both count as approved; Proposed does not.
    /// </summary>
    public bool IsApprovedForDevelopment(ResearchSubjectType subjectType, string subjectId)
    {
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            return false;
        }

        var researchId = BuildResearchId(subjectType, NormalizeSubjectId(subjectId));
        return _projects.TryGetValue(researchId, out var project) &&
               project.Status is ResearchStatus.Ongoing or ResearchStatus.Completed;
    }

    /// <summary>
    /// Returns the project's stored cost in any status; researchCost stays 0 when the id is blank
    /// or no project exists.
    /// </summary>
    public bool TryGetResearchCost(ResearchSubjectType subjectType, string subjectId, out double researchCost)
    {
        researchCost = 0d;
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            return false;
        }

        var researchId = BuildResearchId(subjectType, NormalizeSubjectId(subjectId));
        if (!_projects.TryGetValue(researchId, out var project))
        {
            return false;
        }

        researchCost = project.ResearchCost;
        return true;
    }

    /// <summary>
    /// Negative or unbooked months read as 0 rather than failing.
    /// </summary>
    public double GetBookedResearchExpenseForMonth(int monthIndex)
    {
        if (monthIndex < 0)
        {
            return 0d;
        }

        return _bookedResearchCostByMonth.TryGetValue(monthIndex, out var expense)
            ? expense
            : 0d;
    }

    /// <summary>
    /// Normalizes again, so callers may pass a raw id. Unrecognized subject types share the
    /// "unknown" prefix, so their ids can collide across types.
    /// </summary>
    public static string BuildResearchId(ResearchSubjectType subjectType, string subjectId)
    {
        var normalizedSubjectId = NormalizeSubjectId(subjectId);
        var subjectPrefix = subjectType switch
        {
            ResearchSubjectType.Engine => "engine",
            ResearchSubjectType.AircraftFamily => "family",
            ResearchSubjectType.AircraftType => "type",
            _ => "unknown",
        };

        return $"{subjectPrefix}:{normalizedSubjectId}";
    }

    private static CultureInfo CreateUiNumberCulture()
    {
        // CultureInfo.InvariantCulture is read-only, so it is cloned to get a NumberFormat that
        // can be changed.
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberGroupSeparator = " ";
        culture.NumberFormat.NumberDecimalSeparator = ",";
        culture.NumberFormat.NumberGroupSizes = new[] { 3 };
        return culture;
    }

    private static string FormatUiInteger(int value)
    {
        return value.ToString("#,##0", UiNumberCulture);
    }

    private static string NormalizeSubjectId(string subjectId)
    {
        if (string.IsNullOrWhiteSpace(subjectId))
        {
            return "unknown";
        }

        return subjectId.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// A zero or negative expense is ignored, which keeps the rule that every stored month total is
    /// positive.
    /// </summary>
    private void BookResearchExpense(int monthIndex, double expense)
    {
        if (expense <= 0d)
        {
            return;
        }

        if (_bookedResearchCostByMonth.TryGetValue(monthIndex, out var current))
        {
            _bookedResearchCostByMonth[monthIndex] = current + expense;
            return;
        }

        _bookedResearchCostByMonth[monthIndex] = expense;
    }

    /// <summary>
    /// Projects are sorted by subject type and then by research id, and expenses by month, so the
    /// same state always gives the same snapshot order.
    /// </summary>
    public ResearchBoardSnapshot CreateSnapshot()
    {
        var snapshot = new ResearchBoardSnapshot();
        foreach (var project in _projects.Values
                     .OrderBy(project => project.SubjectType)
                     .ThenBy(project => project.ResearchId, StringComparer.Ordinal))
        {
            snapshot.Projects.Add(project.CreateSnapshot());
        }

        foreach (var entry in _bookedResearchCostByMonth.OrderBy(entry => entry.Key))
        {
            snapshot.BookedExpensesByMonth.Add(new ResearchExpenseSnapshot
            {
                MonthIndex = entry.Key,
                Expense = entry.Value,
            });
        }

        return snapshot;
    }

    /// <summary>
    /// The current state is cleared before restoring, so nothing from before survives. Null lists
    /// are treated as empty.
    /// </summary>
    public void RestoreSnapshot(ResearchBoardSnapshot snapshot)
    {
        if (snapshot == null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        _projects.Clear();
        _bookedResearchCostByMonth.Clear();

        if (snapshot.Projects != null)
        {
            for (var i = 0; i < snapshot.Projects.Count; i++)
            {
                var restored = ResearchProject.RestoreSnapshot(snapshot.Projects[i]);
                // Uses the indexer, so if two snapshot projects share an id, the later one
                // replaces the earlier one.
                _projects[restored.ResearchId] = restored;
            }
        }

        if (snapshot.BookedExpensesByMonth != null)
        {
            for (var i = 0; i < snapshot.BookedExpensesByMonth.Count; i++)
            {
                var entry = snapshot.BookedExpensesByMonth[i];
                // Entries that could not come from BookResearchExpense are dropped. Entries with
                // the same month overwrite each other rather than adding up.
                if (entry.MonthIndex < 0 || entry.Expense <= 0d)
                {
                    continue;
                }

                _bookedResearchCostByMonth[entry.MonthIndex] = entry.Expense;
            }
        }
    }
}
