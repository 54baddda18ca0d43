/*
 * Holds one month's cash and accounting figures and derives income-statement and cash-flow lines
 * from them on read. The derived properties chain from sales revenue through gross, operating and
 * pre-tax profit to the monthly result. AccrualEnabled decides whether loan interest and fees fall
 * in operating or financing cash flow.
 */
using System.Collections.Generic;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Accounting
{
    public sealed record MonthlyAccountingSnapshot(
        int MonthIndex,
        SimulationDate Date,
        double CashAfterTransactions,
        double Income,
        AccountingCostBreakdown Costs,
        IReadOnlyDictionary<string, InventoryValueEntry> InventoryByDesign,
        double InventoryValue,
        double LoanInterestExpenses = 0,
        double LoanFeeExpenses = 0,
        double LoanPrincipalReceived = 0,
        double LoanPrincipalRepaid = 0)
    {
        public bool AccrualEnabled { get; init; }
        public double InventoryChange { get; init; }
        public double DepreciationExpense { get; init; }
        public double TaxExpense { get; init; }
        public double TaxPaid { get; init; }
        public double CapitalExpenditure { get; init; }
        public double AssetSaleProceeds { get; init; }
        public double AssetDisposalBookValue { get; init; }
        public double OtherOperatingExpenses { get; init; }
        public double GovernmentDevelopmentFunding { get; init; }
        /// <summary>
        /// Government funding is part of Income but not of sales; e.g. Income 1000 with funding 200
        /// gives 800.
        /// </summary>
        public double RevenueFromSales => Income - GovernmentDevelopmentFunding;
        public double AssetDisposalGain => AssetSaleProceeds - AssetDisposalBookValue;
        /// <summary>
        /// Research and headquarters spending are kept out of production cost; TotalCosts 600 with
        /// 50 of each gives 500.
        /// </summary>
        public double ProductionCashCosts => Costs.TotalCosts - Costs.VariableResearchExpenses - Costs.HeadquartersExpenses;
        public double CostOfGoodsSold => ProductionCashCosts - InventoryChange;
        public double GrossProfit => RevenueFromSales - CostOfGoodsSold;
        /// <summary>
        /// Equals GrossProfit minus variable research, headquarters, depreciation and other
        /// operating expenses, since the inventory change enters both.
        /// </summary>
        public double OperatingProfitLoss => RevenueFromSales - Costs.TotalCosts + InventoryChange - DepreciationExpense - OtherOperatingExpenses;
        public double ProfitBeforeTax => OperatingProfitLoss + GovernmentDevelopmentFunding + AssetDisposalGain - LoanInterestExpenses - LoanFeeExpenses;
        public double MonthlyProfitLoss => ProfitBeforeTax - TaxExpense;
        /// <summary>
        /// Interest and fees come off here only with accrual on, the inverse of
        /// NetFinancingCashFlow, so each lands in exactly one cash flow.
        /// </summary>
        public double OperatingCashFlow => Income - Costs.TotalCosts - OtherOperatingExpenses - (AccrualEnabled ? LoanInterestExpenses + LoanFeeExpenses : 0) - TaxPaid;
        public double InvestingCashFlow => AssetSaleProceeds - CapitalExpenditure;
        /// <summary>
        /// With accrual off, loan interest and fees are treated as financing outflows rather than
        /// operating ones.
        /// </summary>
        public double NetFinancingCashFlow => LoanPrincipalReceived - LoanPrincipalRepaid - (AccrualEnabled ? 0 : LoanInterestExpenses + LoanFeeExpenses);
    }
}
