/*
 * Immutable record bundling an emergency loan's proceeds, fee, principal, rate, term,
 * interest-only phase and payments.
 */
namespace GalviVo.Core.Accounting;

public sealed record EmergencyLoanOffer(
    double CashProceeds,
    double CapitalizedFee,
    double Principal,
    double AnnualInterestRate,
    int TermMonths,
    int InterestOnlyMonths,
    double InterestOnlyMonthlyPayment,
    double LaterAmortizedPayment);
