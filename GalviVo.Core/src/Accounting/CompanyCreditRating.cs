namespace GalviVo.Core.Accounting;

/// <summary>
/// Credit rating of the company, from best (A) to worst (E); sets loan rates and limits.
/// </summary>
public enum CompanyCreditRating
{
    A,
    B,
    C,
    D,
    E
}
