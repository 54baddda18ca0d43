namespace GalviVo.Core.Accounting;

/// <summary>
/// What a prepayment shortens; the finance screen casts its option index to this.
/// </summary>
public enum LoanPrepaymentStrategy
{
    ShortenTerm,
    ReducePayment
}
