namespace GalviVo.Core.Accounting;

/// <summary>
/// Ledger accounts that the double-entry journal debits and credits.
/// </summary>
public enum LedgerAccount
{
    Cash,
    Inventory,
    FixedAssets,
    AccumulatedDepreciation,
    CustomerAdvances,
    TaxPayable,
    WarrantyReserve,
    LoanPayable,
    OpeningEquity,
    Revenue,
    GovernmentFundingIncome,
    AssetDisposalGain,
    CostOfSales,
    OperatingExpenses,
    DepreciationExpense,
    InterestExpense,
    IncomeTaxExpense
}
