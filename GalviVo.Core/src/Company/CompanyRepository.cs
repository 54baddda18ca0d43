/*
 * Holds a company's reputation state: a score that starts at 50, the last processed month (-1
 * until set), and lists of score changes and accident-loss observations.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Company;

public sealed record ReputationChange(int MonthIndex, double Score, double Change, string Reason);
public sealed record AccidentReputationObservation(int MonthIndex, double ExpectedLosses, int ActualLosses);

public sealed class CompanyReputationSnapshot
{
    public double Score { get; set; } = 50.0;
    public int LastProcessedMonth { get; set; } = -1;
    public List<ReputationChange> History { get; set; } = new();
    public List<AccidentReputationObservation> AccidentHistory { get; set; } = new();
}
