namespace GalviVo.Core.Accounting;

/// <summary>
/// How a loan is repaid; the finance screen casts its option index to this, so the order matters.
/// </summary>
public enum LoanRepaymentMode
{
    Amortized,
    InterestOnly
}
