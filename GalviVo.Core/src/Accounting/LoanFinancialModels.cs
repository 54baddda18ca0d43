/*
 * Four immutable records carry loan data: a credit assessment with its component scores and
 * limits, an offer's terms, one payment's split between interest and principal, and a prepayment
 * quote. Only the payment instruction computes anything.
 */
namespace GalviVo.Core.Accounting;

public sealed record LoanCreditAssessment(
    double HealthScore,
    CompanyCreditRating Rating,
    double LiquidityScore,
    double DebtServiceCoverageScore,
    double LeverageScore,
    double ProfitConsistencyScore,
    double PaymentHistoryScore,
    double CreditLimit,
    double OutstandingPrincipal,
    double AvailableCredit,
    double AnnualInterestRate,
    bool StandardFinancingAvailable,
    string AvailabilityMessage);

public sealed record LoanOffer(
    double Principal,
    int TermMonths,
    LoanRepaymentMode RepaymentMode,
    double AnnualInterestRate,
    double OriginationFee,
    double ScheduledMonthlyPayment,
    double BalloonPayment,
    double EstimatedTotalInterest);

public sealed record LoanPaymentInstruction(
    string LoanId,
    double Interest,
    double Principal,
    bool ClosedAfterPayment,
    bool IsEmergency)
{
    /// <summary>
    /// This is recomputed from the two parts on each read, so it always matches them; for example,
    /// 12.5 interest plus 100 principal gives 112.5.
    /// </summary>
    public double TotalPayment => Interest + Principal;
}

public sealed record LoanPrepaymentQuote(
    string LoanId,
    double PrincipalPayment,
    double Fee,
    double TotalCashRequired,
    bool PaysOffLoan);
