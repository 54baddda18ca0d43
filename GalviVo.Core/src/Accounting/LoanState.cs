/*
 * Holds the running state of one loan: its balance, term counters, month indices, payment totals
 * and closed flag. The constructor and every setter are internal, so only code in the same
 * assembly can create the state or advance it month by month. The loan id, original principal,
 * rate, original term, repayment mode and emergency flag stay fixed after construction.
 * MonthlyInterest is recomputed from the current outstanding principal on each read, so it follows
 * every principal change without any extra update.
 */
using System;

namespace GalviVo.Core.Accounting;

using Math = System.Math;

public sealed class LoanState
{
    internal LoanState(
        string loanId,
        double originalPrincipal,
        double outstandingPrincipal,
        double annualInterestRate,
        int originalTermMonths,
        int remainingMonths,
        int monthsSinceOrigination,
        int nextDueMonthIndex,
        int lastProcessedMonthIndex,
        double scheduledPayment,
        LoanRepaymentMode repaymentMode,
        bool isEmergency = false,
        int emergencyInterestOnlyMonthsRemaining = 0,
        double totalInterestPaid = 0d,
        double totalPrincipalPaid = 0d,
        bool isClosed = false)
    {
        LoanId = loanId;
        OriginalPrincipal = originalPrincipal;
        OutstandingPrincipal = outstandingPrincipal;
        AnnualInterestRate = annualInterestRate;
        OriginalTermMonths = originalTermMonths;
        RemainingMonths = remainingMonths;
        MonthsSinceOrigination = monthsSinceOrigination;
        NextDueMonthIndex = nextDueMonthIndex;
        // The origination month is derived by stepping back from the next due month by the months
        // already elapsed plus one. For example, next due 13 with 12 months elapsed gives 13 - 12
        // - 1 = 0. Any negative result is clamped to 0.
        OriginationMonthIndex = Math.Max(0, nextDueMonthIndex - monthsSinceOrigination - 1);
        LastProcessedMonthIndex = lastProcessedMonthIndex;
        ScheduledPayment = scheduledPayment;
        RepaymentMode = repaymentMode;
        IsEmergency = isEmergency;
        EmergencyInterestOnlyMonthsRemaining = emergencyInterestOnlyMonthsRemaining;
        TotalInterestPaid = totalInterestPaid;
        TotalPrincipalPaid = totalPrincipalPaid;
        IsClosed = isClosed;
    }

    public string LoanId { get; }
    public double OriginalPrincipal { get; }
    public double OutstandingPrincipal { get; internal set; }
    public double AnnualInterestRate { get; }
    public int OriginalTermMonths { get; }
    public int RemainingMonths { get; internal set; }
    public int MonthsSinceOrigination { get; internal set; }
    public int NextDueMonthIndex { get; internal set; }
    public int OriginationMonthIndex { get; internal set; }
    public int LastProcessedMonthIndex { get; internal set; }
    public double ScheduledPayment { get; internal set; }
    public LoanRepaymentMode RepaymentMode { get; }
    public bool IsEmergency { get; }
    public int EmergencyInterestOnlyMonthsRemaining { get; internal set; }
    public double TotalInterestPaid { get; internal set; }
    public double TotalPrincipalPaid { get; internal set; }
    public bool IsClosed { get; internal set; }
    /// <summary>
    /// This is one month's interest at a twelfth of the annual rate, passed through
    /// LoanBalance.RoundMoney. For example, 12000 outstanding at 0.06 gives 12000 * 0.06 / 12 = 60
    /// before rounding.
    /// </summary>
    public double MonthlyInterest => LoanBalance.RoundMoney(OutstandingPrincipal * AnnualInterestRate / 12d);
}
