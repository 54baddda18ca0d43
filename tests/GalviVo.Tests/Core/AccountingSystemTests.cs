/*
 * Checks AccountingSystem by posting known amounts and comparing what it reports with sums worked
 * out by hand. Each test builds a ledger with an opening cash balance and posts entries for a
 * month index paired with a SimulationDate. Months are closed with CloseMonth, and then Cash,
 * GetBalanceSheet or TryGetSnapshot is read. The first two tests switch accrual accounting on at
 * month 0 before any posting; the third leaves it off.
 */
using System.Collections.Generic;
using GalviVo.Core.Accounting;
using GalviVo.Core.Simulation;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class AccountingSystemTests
    {
        [Fact]
        public void PostingsKeepTheBalanceSheetBalancedAndMoveCashByTheirAmounts()
        {
            var january = new SimulationDate(1950, 1);
            var february = new SimulationDate(1950, 2);
            var noInventory = new Dictionary<string, InventoryValueEntry>();
            var accounting = new AccountingSystem(750000000.0);
            accounting.EnableAccrualAccounting(0, january);

            accounting.RegisterLoanDisbursement(0, january, 12000000.0, "loan-1");
            accounting.RegisterLoanFee(0, january, 60000.0, "loan-1");
            accounting.RegisterContractIncome(0, january, 40000000.0, noInventory, "Contract income.", "ctr-1");
            // The eight cost parts add to 14,000,000 of cash out. The d1 entry carries 6,000,000,
            // which the test expects as inventory and adds back to profit.
            accounting.RegisterMonthlyFactoryCosts(
                0,
                january,
                new AccountingCostBreakdown(1000000.0, 500000.0, 2000000.0, 3000000.0, 2500000.0, 4000000.0, 700000.0, 300000.0),
                new Dictionary<string, InventoryValueEntry> { ["d1"] = new InventoryValueEntry("d1", 3, 2000000.0, 6000000.0) });
            accounting.RegisterAssetPurchase(0, january, "factory-1", "Factory", 36000000.0, FixedAssetKind.Plant, 0);
            accounting.CloseMonth(0, january);
            // Of the 600,000 paid, 120,000 is counted against profit as interest and 480,000
            // lowers the loan payable.
            accounting.RegisterLoanDebtService(1, february, 120000.0, 480000.0, "loan-1");
            accounting.RegisterOperatingExpense(1, february, 250000.0, "Marketing.", "opex-1");
            accounting.CloseMonth(1, february);

            // Traced: 750M + 12M - 0.06M + 40M - 14M - 36M - 0.6M - 0.25M = 751,090,000.
            var expectedCash = 750000000.0 + 12000000.0 - 60000.0 + 40000000.0 - 14000000.0 - 36000000.0 - 600000.0 - 250000.0;
            var sheet = accounting.GetBalanceSheet();
            Assert.Equal(expectedCash, accounting.Cash, 2);
            Assert.Equal(accounting.Cash, sheet.Cash, 2);
            Assert.Equal(0.0, sheet.BalanceDifference, 2);
            Assert.Equal(12000000.0 - 480000.0, sheet.LoanPayable, 2);
            Assert.Equal(6000000.0, sheet.Inventory, 2);
            // Plant depreciates over 360 months: two closed months at 100,000 each.
            Assert.Equal(36000000.0 - 200000.0, sheet.FixedAssetsNet, 2);
            // Income 40M, costs 14M less 6M moved to stock, fee, interest, opex, depreciation; 20% tax.
            var profitBeforeTax = 40000000.0 - 14000000.0 + 6000000.0 - 60000.0 - 120000.0 - 250000.0 - 200000.0;
            // Profit before tax works out to 31,370,000, so tax payable is 6,274,000 and retained
            // earnings are 25,096,000.
            Assert.Equal(profitBeforeTax * 0.2, sheet.TaxPayable, 2);
            Assert.Equal(profitBeforeTax * 0.8, sheet.RetainedEarnings, 2);
            Assert.Equal(750000000.0, sheet.OpeningEquity, 2);
        }

        [Fact]
        public void AnExpenseWithABlankReferenceIsBookedInCashAndJournalAlike()
        {
            var january = new SimulationDate(1950, 1);
            var accounting = new AccountingSystem(1000000.0);
            accounting.EnableAccrualAccounting(0, january);

            // A reference of a single space must still post, so cash falls from 1,000,000 to
            // 750,000 and the balance sheet must agree with it.
            accounting.RegisterOperatingExpense(0, january, 250000.0, "Marketing.", " ");

            Assert.Equal(750000.0, accounting.Cash, 2);
            Assert.Equal(accounting.Cash, accounting.GetBalanceSheet().Cash, 2);
        }

        [Fact]
        public void WithoutAccrualLoanChargesLeaveTheMonthsCashFlowsOnce()
        {
            var january = new SimulationDate(1950, 1);
            var accounting = new AccountingSystem(1000000.0);

            accounting.RegisterLoanDisbursement(0, january, 500000.0, "loan-1");
            accounting.RegisterLoanFee(0, january, 5000.0, "loan-1");
            accounting.RegisterLoanDebtService(0, january, 12000.0, 40000.0, "loan-1");
            accounting.CloseMonth(0, january);

            // Cash ends at 1,000,000 + 500,000 - 5,000 - 52,000 = 1,443,000, so month 0's three
            // flows must sum to 443,000, with the fee and the debt service each counted once.
            var month = accounting.TryGetSnapshot(0);
            Assert.Equal(accounting.Cash - 1000000.0, month.OperatingCashFlow + month.InvestingCashFlow + month.NetFinancingCashFlow, 2);
        }
    }
}
