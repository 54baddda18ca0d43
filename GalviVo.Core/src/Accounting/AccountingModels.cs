/*
 * Defines the data shapes for accounting: transaction kinds, serializable snapshots of cash,
 * months and transactions, journal and transaction records, fixed assets, tax years, a balance
 * sheet report and the accrual state. Most types are mutable property bags, and the records are
 * immutable. A few members compute values from stored fields: asset book value, outstanding tax
 * and the balance sheet totals. The transaction snapshot stores its kind as a plain integer, while
 * the in-memory entry uses the enum.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Accounting;

using Math = System.Math;

/// <summary>
/// Members take implicit values by position, so Unknown is 0. Since
/// AccountingTransactionSnapshot.Kind holds that integer, inserting or reordering members changes
/// the meaning of saved kinds.
/// </summary>
public enum AccountingTransactionKind
{
    Unknown,
    CustomerPayment,
    ProductionPayment,
    FactoryPayment,
    DemolitionRefund,
    LoanInterest,
    LoanFee,
    LoanPrincipalReceived,
    LoanPrincipalRepaid,
    AssetPurchase,
    AssetSale,
    AssetWriteOff,
    AccruedProfitTaxPayment,
    GovernmentDevelopmentFunding,
    GovernmentCredit,
    SupplierPayment
}

/// <summary>Durable serializable state of the accounting subsystem.</summary>
public sealed class AccountingSystemSnapshot
{
    public double Cash { get; set; }
    public List<AccountingMonthSnapshot> Months { get; set; } = new();
    public List<AccountingTransactionSnapshot> Transactions { get; set; } = new();
    public AccrualAccountingState? Accrual { get; set; }
}

public sealed class AccountingMonthSnapshot
{
    public int MonthIndex { get; set; }
    public int Year { get; set; }
    public int Month { get; set; }
    public double CashAfterTransactions { get; set; }
    public double Income { get; set; }
    public bool HasFactoryCostsBooked { get; set; }
    public double InventoryValue { get; set; }
    public double LoanInterestExpenses { get; set; }
    public double LoanFeeExpenses { get; set; }
    public double LoanPrincipalReceived { get; set; }
    public double LoanPrincipalRepaid { get; set; }
    public AccountingCostBreakdown Costs { get; set; } = AccountingCostBreakdown.Zero;
    public bool AccrualEnabled { get; set; }
    public double InventoryChange { get; set; }
    public double DepreciationExpense { get; set; }
    public double TaxExpense { get; set; }
    public double TaxPaid { get; set; }
    public double CapitalExpenditure { get; set; }
    public double AssetSaleProceeds { get; set; }
    public double AssetDisposalBookValue { get; set; }
    public double OtherOperatingExpenses { get; set; }
    public double GovernmentDevelopmentFunding { get; set; }
    public List<InventoryValueEntry> InventoryEntries { get; set; } = new();
}

public sealed class AccountingTransactionSnapshot
{
    public int Sequence { get; set; }
    public int MonthIndex { get; set; }
    public int Year { get; set; }
    public int Month { get; set; }
    public string Description { get; set; } = string.Empty;
    public double Amount { get; set; }
    public double CashAfterTransaction { get; set; }
    /// <summary>
    /// Holds the numeric value of an AccountingTransactionKind member; a default 0 reads back as
    /// Unknown.
    /// </summary>
    public int Kind { get; set; }
    public string? ReferenceId { get; set; }
}

public sealed record AccountingTransactionEntry(
    int Sequence,
    int MonthIndex,
    SimulationDate Date,
    string Description,
    double Amount,
    double CashAfterTransaction,
    AccountingTransactionKind Kind = AccountingTransactionKind.Unknown,
    string? ReferenceId = null)
{
    /// <summary>
    /// A zero amount counts as income. For example, 0.0 gives true and -5.0 gives false.
    /// </summary>
    public bool IsIncome => Amount >= 0.0;
}

public sealed record AccountingJournalEntry(
    int Sequence,
    int MonthIndex,
    SimulationDate Date,
    LedgerAccount DebitAccount,
    LedgerAccount CreditAccount,
    double Amount,
    string Description,
    string? ReferenceId);

public enum FixedAssetKind
{
    Plant,
    Machinery,
    Equipment,
    Computer,
    Software
}

/// <summary>Depreciating fixed asset.</summary>
public sealed class FixedAssetRecord
{
    public string AssetId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public FixedAssetKind Kind { get; set; }
    public double OriginalCost { get; set; }
    public double AccumulatedDepreciation { get; set; }
    public int InServiceMonthIndex { get; set; }
    public int UsefulLifeMonths { get; set; }
    public bool Disposed { get; set; }
    /// <summary>
    /// Starts at -1, a value distinct from any month index of zero or above.
    /// </summary>
    public int LastDepreciationMonth { get; set; } = -1;
    /// <summary>
    /// Clamped at zero, so over-depreciation never shows a negative value. For example, cost 1000
    /// with 1200 accumulated gives 0, not -200.
    /// </summary>
    public double BookValue => Math.Max(0.0, OriginalCost - AccumulatedDepreciation);
}

public sealed class TaxYearRecord
{
    public int Year { get; set; }
    public double ProfitBeforeTax { get; set; }
    public double OpeningLossCarryforward { get; set; }
    public double LossUsed { get; set; }
    public double TaxableProfit { get; set; }
    public double TaxAssessed { get; set; }
    public double TaxPaid { get; set; }
    public double ClosingLossCarryforward { get; set; }
    public bool Finalized { get; set; }
    public int? PaymentMonthIndex { get; set; }
    /// <summary>
    /// Clamped at zero, so an overpayment is not reported as negative outstanding tax. For example,
    /// assessed 500 and paid 700 gives 0.
    /// </summary>
    public double OutstandingTax => Math.Max(0.0, TaxAssessed - TaxPaid);
}

public sealed record BalanceSheetReport(
    double Cash,
    double Inventory,
    double FixedAssetsCost,
    double AccumulatedDepreciation,
    double LoanPayable,
    double TaxPayable,
    double CustomerAdvances,
    double WarrantyReserve,
    double OpeningEquity,
    double RetainedEarnings)
{
    /// <summary>
    /// Unlike FixedAssetRecord.BookValue, this is not clamped and can go negative if accumulated
    /// depreciation exceeds cost.
    /// </summary>
    public double FixedAssetsNet => FixedAssetsCost - AccumulatedDepreciation;
    public double TotalAssets => Cash + Inventory + FixedAssetsNet;
    /// <summary>
    /// Total liabilities are the plain sum of the four liability fields. No clamping is applied, so
    /// a negative input lowers the total.
    /// </summary>
    public double TotalLiabilities => LoanPayable + TaxPayable + CustomerAdvances + WarrantyReserve;
    public double TotalEquity => OpeningEquity + RetainedEarnings;
    /// <summary>
    /// Zero when the sheet balances; any other value is the mismatch. For example, assets 1000,
    /// liabilities 600 and equity 350 give 50.
    /// </summary>
    public double BalanceDifference => TotalAssets - TotalLiabilities - TotalEquity;
}

/// <summary>Persistent accrual accounting state: posted journal entries, fixed assets, inventory value, tax ledger and loss carryforward.</summary>
public sealed class AccrualAccountingState
{
    /// <summary>
    /// New instances start at 1.
    /// </summary>
    public int Version { get; set; } = 1;
    public List<AccountingJournalEntry> Journal { get; set; } = new();
    public List<FixedAssetRecord> Assets { get; set; } = new();
    public List<TaxYearRecord> TaxYears { get; set; } = new();
    public double InventoryValue { get; set; }
    /// <summary>
    /// Kept as a single running amount beside TaxYears, which records opening and closing
    /// carryforward per year.
    /// </summary>
    public double LossCarryforward { get; set; }
}
