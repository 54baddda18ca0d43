/*
 * Draws three finance report pages with Unity's immediate-mode GUILayout: an income statement and
 * a cash flow statement for a selected period, and a balance sheet for a single month. The two
 * period pages read their figures from an aggregated FinanceReportingBucket. The balance page
 * reads a BalanceSheetReport from FinanceBalanceAt and then shows either the loans view or the
 * itemized asset register. Every page switches to side-by-side columns when _financeWorkspaceWidth
 * is at least 1100, so each Begin call opened under that flag must be closed under the same flag.
 * Navigation buttons only write the shared fields _financeSubTab, _financeAssetTab and
 * _financeReportRange; the page that reads them acts on a later draw.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Lays out the statement top to bottom: revenue, cost of sales, gross profit, operating
        /// costs, operating profit, then funding, disposal, interest, fees, pretax profit, tax and
        /// net profit. The subtotals (GrossProfit, OperatingProfit, PretaxProfit, NetProfit) are
        /// read from the bucket, not summed here, so the rows show whatever the bucket holds even
        /// if the components differ.
        /// </summary>
        private void DrawFinanceIncomePage(
            FinanceReportingBucket total,
            FinanceReportingBucket[] buckets,
            int start,
            int end)
        {
            DrawModernSectionHeader(
                "How the profit was earned",
                "Revenue, consumed stock, operating expenses, depreciation and tax — for the selected period.");

            // The horizontal group opened here is closed at the end of the method under the same
            // flag; the left column expands and the right column gets a fixed width.
            bool wide = _financeWorkspaceWidth >= 1100f;
            if (wide) { GUILayout.BeginHorizontal(); }
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard();
            // Subtotal rows pass no ledger account; detail rows pass the account whose postings
            // make up the figure.
            FinanceRow(
                "income.revenue", "Sales and service revenue", total.Revenue,
                LedgerAccount.Revenue, strong: true);
            // Expenses are stored as positive amounts and negated for display, so a cost of goods
            // sold of 400 shows as -400 under revenue.
            FinanceRow(
                "income.cost-of-sales", "Cost of goods sold / consumed",
                -total.CostOfGoodsSold, LedgerAccount.CostOfSales);
            FinanceRow(
                "income.gross-profit", "Gross profit", total.GrossProfit,
                strong: true,
                note: "Sales and service revenue less historical cost of goods sold or consumed.");
            // Guards the division: with zero or negative revenue no margin line is drawn. P1
            // prints a percentage with one decimal, so gross profit 250 on revenue 1000 prints
            // "Gross margin 25.0%" (spacing follows the current culture).
            if (total.Revenue > 0d)
            {
                GUILayout.Label(string.Format(
                    "Gross margin {0:P1}", total.GrossProfit / total.Revenue));
            }
            GUILayout.Space(7f);

            // This row includes depreciation, while the waterfall below shows depreciation as its
            // own step. For example, research 100, headquarters 50, other 30 and depreciation 20
            // give 200, shown as -200.
            double operatingCosts = total.Research + total.Headquarters +
                total.OtherOperating + total.Depreciation;
            FinanceRow(
                "income.operating-costs", "Operating expenses", -operatingCosts,
                strong: true,
                note: "Research, headquarters, other operating expenses and depreciation. Production and fleet support stock costs are already included in cost of sales.");
            // The expanded flag lives in a field, so the detail stays open or closed across draws
            // until the button is pressed again.
            if (FinanceButton(
                    "income.costs.expand",
                    _financeIncomeCostsExpanded ?
                        "▾ Hide expense detail" : "▸ Show expense detail",
                    GUILayout.Height(25f)))
            {
                _financeIncomeCostsExpanded = !_financeIncomeCostsExpanded;
            }
            if (_financeIncomeCostsExpanded)
            {
                // The four leading spaces indent the detail rows under the operating expense
                // total. Three of these rows share LedgerAccount.OperatingExpenses, which is why
                // their notes point to the posting description.
                FinanceRow(
                    "income.research", "    Research and development",
                    -total.Research, LedgerAccount.OperatingExpenses,
                    note: "Research payments. The operating-expense account also contains headquarters and other operating costs; identify sources by their description/reference.");
                FinanceRow(
                    "income.headquarters", "    Headquarters",
                    -total.Headquarters, LedgerAccount.OperatingExpenses,
                    note: "Headquarters running costs; shared operating-expense account.");
                FinanceRow(
                    "income.other-operating", "    Other operating expenses",
                    -total.OtherOperating,
                    LedgerAccount.OperatingExpenses,
                    note: "Operating expenses recorded outside factory/research/headquarters spending; shared operating-expense account.");
                FinanceRow(
                    "income.depreciation", "    Depreciation",
                    -total.Depreciation, LedgerAccount.DepreciationExpense,
                    note: "Reduces profit as the asset is used. It is not a new cash payment.");
            }

            FinanceRow(
                "income.operating-profit", "Operating profit", total.OperatingProfit,
                strong: true);
            GUILayout.Space(7f);
            FinanceRow(
                "income.funding", "Earned government development funding",
                total.DevelopmentFunding, LedgerAccount.GovernmentFundingIncome);

            // The gain or loss is proceeds less the book value of the disposed assets, summed over
            // the months in the bucket. For example, proceeds 500 against book values of 350 give
            // a gain of 150. With no months the sum is 0, so the whole of the proceeds counts as
            // gain.
            double saleGainLoss = total.AssetSaleProceeds -
                total.Months.Sum(m => m.AssetDisposalBookValue);
            // Rounding noise below 0.000001 hides the row. The waterfall still includes its
            // Disposal step, even when that step is zero.
            if (Math.Abs(saleGainLoss) > 0.000001d)
            {
                FinanceRow(
                    "income.asset-disposal", "Asset disposal gain / loss",
                    saleGainLoss, LedgerAccount.AssetDisposalGain);
            }
            FinanceRow(
                "income.interest", "Loan interest", -total.Interest,
                LedgerAccount.InterestExpense);
            FinanceRow(
                "income.fees", "Financing fees", -total.Fees,
                LedgerAccount.InterestExpense,
                note: "Financing fees share the interest-expense account. The source description identifies fees and interest separately.");
            FinanceRow(
                "income.pretax", "Profit before income tax", total.PretaxProfit,
                strong: true);
            FinanceRow(
                "income.tax", "Income tax expense / reversal", -total.TaxExpense,
                LedgerAccount.IncomeTaxExpense,
                note: "The period's tax expense may include a reversal. January tax payments settle the liability and do not create a second expense.");
            FinanceRow(
                "income.net-profit", "Net profit after tax", total.NetProfit,
                strong: true);
            if (total.Revenue > 0d)
            {
                GUILayout.Label(string.Format(
                    "Net margin {0:P1}", total.NetProfit / total.Revenue));
            }

            EndModernCard();
            GUILayout.EndVertical();

            // The right column takes at least 350 points or 34% of the workspace. At 1100 that is
            // 374, and at 1200 it is 408.
            if (wide)
            {
                GUILayout.BeginVertical(GUILayout.Width(
                    Math.Max(350f, _financeWorkspaceWidth * 0.34f)));
            }
            else
            {
                GUILayout.BeginVertical();
            }

            // The label, value and flag arrays are matched by index and must keep the same length
            // (ten here). The flags are true at Sales, Gross profit and Net profit, the running
            // levels; every other entry is a signed change. Operations here excludes depreciation,
            // unlike the operating expense row above.
            DrawFinanceWaterfall(
                "income.bridge", "From revenue to net profit",
                new[]
                {
                    "Sales", "Cost of sales", "Gross profit", "Operations",
                    "Depreciation", "Funding", "Disposal", "Interest / fees",
                    "Tax", "Net profit"
                },
                new[]
                {
                    total.Revenue, -total.CostOfGoodsSold, total.GrossProfit,
                    -(total.Research + total.Headquarters + total.OtherOperating),
                    -total.Depreciation, total.DevelopmentFunding, saleGainLoss,
                    -(total.Interest + total.Fees), -total.TaxExpense,
                    total.NetProfit
                },
                new[]
                {
                    true, false, true, false, false, false, false,
                    false, false, true
                }, 260f);

            BeginModernCard();
            // This card sits under the waterfall in the right column, or below it when narrow.
            DrawModernSectionHeader("Profit is not cash", null);
            GUILayout.Label(
                "Inventory becomes an expense when sold or consumed. Asset purchases become depreciation as the assets are used.");
            if (FinanceButton(
                    "income.open-cash",
                    "Open cash flow →", GUILayout.Height(28f)))
            {
                // Only the field changes; per the button label this selects the cash flow page,
                // which is drawn on a later pass.
                _financeSubTab = 2;
            }
            EndModernCard();
            GUILayout.EndVertical();

            if (wide) { GUILayout.EndHorizontal(); }
        }

        /// <summary>
        /// Draws a bridge from opening to closing cash, then a reconciliation waterfall, then
        /// operating, investing and financing cards. Opening and closing cash are nullable, and
        /// every part that uses them checks for null first.
        /// </summary>
        private void DrawFinanceCashPage(
            FinanceReportingBucket total,
            FinanceReportingBucket[] buckets,
            int start,
            int end)
        {
            DrawModernSectionHeader(
                "Where the money went",
                "Operating receipts and payments, investment, borrowing and repayment — for the selected period.");

            // In the wide layout, five equal KPI boxes share the width less 20 points. For
            // example, a width of 1200 gives (1200 - 20) / 5 = 236 each. The caption chosen by
            // index is "Before selected period" for the first, "At" the end month for the last,
            // and the start–end range otherwise.
            if (_financeWorkspaceWidth >= 1100f)
            {
                GUILayout.BeginHorizontal();
                string[] labels =
                {
                    "Opening cash", "Operations", "Investment", "Financing",
                    "Closing cash"
                };
                // The nullable values go to DrawFinanceKpi unchanged, so a missing opening or
                // closing balance reaches it as null.
                double?[] values =
                {
                    total.OpeningCash, total.OperatingCash,
                    total.InvestingCash, total.FinancingCash, total.ClosingCash
                };
                for (int i = 0; i < labels.Length; i++)
                {
                    GUILayout.BeginVertical(
                        GUI.skin.box,
                        GUILayout.Width((_financeWorkspaceWidth - 20f) / 5f));
                    DrawFinanceKpi(
                        "cash.bridge." + i, labels[i], values[i],
                        i == 4 ? "At " + FinanceInputMonth(end) :
                            i == 0 ? "Before selected period" :
                            FinanceInputMonth(start) + " — " + FinanceInputMonth(end),
                        null, start, end);
                    GUILayout.EndVertical();
                }
                GUILayout.EndHorizontal();
            }
            else
            {
                // In the narrow layout there is no KPI strip, so a missing opening or closing
                // balance simply leaves its row out.
                BeginModernCard();
                if (total.OpeningCash.HasValue)
                {
                    FinanceRow(
                        "cash.opening", "Opening cash", total.OpeningCash.Value,
                        strong: true);
                }
                FinanceRow("cash.operating", "Operations", total.OperatingCash);
                FinanceRow("cash.investing", "Investment", total.InvestingCash);
                FinanceRow("cash.financing", "Financing", total.FinancingCash);
                if (total.ClosingCash.HasValue)
                {
                    FinanceRow(
                        "cash.closing", "Closing cash", total.ClosingCash.Value,
                        strong: true);
                }
                EndModernCard();
            }

            // The waterfall needs plain doubles, so it is drawn only when both end balances are
            // known; the .Value reads below rely on this check.
            if (total.OpeningCash.HasValue && total.ClosingCash.HasValue)
            {
                DrawFinanceWaterfall(
                    "cash.bridge", "Cash reconciliation",
                    new[]
                    {
                        "Opening cash", "Operations", "Investment", "Financing",
                        "Closing cash"
                    },
                    new[]
                    {
                        total.OpeningCash.Value, total.OperatingCash,
                        total.InvestingCash, total.FinancingCash,
                        total.ClosingCash.Value
                    },
                    new[] { true, false, false, false, true }, 270f);
            }

            // Same 1100 threshold as the KPI strip; the operating card forms the left column and
            // the investment and financing cards the right.
            bool wide = _financeWorkspaceWidth >= 1100f;
            if (wide) { GUILayout.BeginHorizontal(); }
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard();
            DrawModernSectionHeader(
                "Operating cash", "Includes interest, financing fees and tax actually paid.");
            FinanceRow(
                "cash.receipts", "Sales and service receipts", total.Revenue,
                LedgerAccount.Cash);
            FinanceRow(
                "cash.funding", "Government development funding", total.DevelopmentFunding,
                LedgerAccount.GovernmentFundingIncome);
            // Uses ProductionCash, the cash actually paid, not CostOfGoodsSold. The two differ
            // whenever stock is bought in one period and sold or consumed in another.
            FinanceRow(
                "cash.production", "Production and support payments",
                -total.ProductionCash, LedgerAccount.Cash,
                note: "Actual production/fleet-support cash spending. It is not the historical cost of this period's goods sold.");
            FinanceRow(
                "cash.research", "Research and development", -total.Research,
                LedgerAccount.OperatingExpenses);
            FinanceRow(
                "cash.headquarters", "Headquarters", -total.Headquarters,
                LedgerAccount.OperatingExpenses);
            FinanceRow(
                "cash.other", "Other operating payments", -total.OtherOperating,
                LedgerAccount.OperatingExpenses);
            // Interest and fees are combined into one payment row here, while the income page
            // lists them separately.
            FinanceRow(
                "cash.interest", "Interest and financing fees",
                -(total.Interest + total.Fees), LedgerAccount.InterestExpense);
            // TaxPaid is a cash figure and differs from the TaxExpense shown on the income page;
            // the row is posted against TaxPayable because paying settles the liability.
            FinanceRow(
                "cash.tax-paid", "Income tax paid", -total.TaxPaid,
                LedgerAccount.TaxPayable,
                note: "Included in operating cash flow above. This payment settles tax already recognized as an expense.");
            FinanceRow(
                "cash.operating-total", "Operating cash flow", total.OperatingCash,
                strong: true);
            EndModernCard();
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard();
            DrawModernSectionHeader("Investment");
            FinanceRow(
                "cash.asset-purchases", "Buildings and equipment purchased",
                -total.CapitalExpenditure, LedgerAccount.FixedAssets);
            FinanceRow(
                "cash.asset-proceeds", "Asset sale proceeds", total.AssetSaleProceeds,
                LedgerAccount.Cash);
            FinanceRow(
                "cash.investing-total", "Investing cash flow", total.InvestingCash,
                strong: true);
            GUILayout.Label(
                "Asset purchases reduce cash immediately. Depreciation affects profit over the asset's service life.");
            // Sets the sub tab to 3 and the asset tab to 0, the value DrawFinanceBalancePage
            // treats as the asset register.
            if (FinanceButton(
                    "cash.open-assets", "Open asset register →",
                    GUILayout.Height(28f)))
            {
                _financeSubTab = 3;
                _financeAssetTab = 0;
            }
            EndModernCard();

            BeginModernCard();
            DrawModernSectionHeader("Financing");
            FinanceRow(
                "cash.loans-received", "Loans received", total.LoansReceived,
                LedgerAccount.LoanPayable);
            FinanceRow(
                "cash.principal-repaid", "Loan principal repaid", -total.LoansRepaid,
                LedgerAccount.LoanPayable);
            FinanceRow(
                "cash.financing-total", "Financing cash flow", total.FinancingCash,
                strong: true);
            // Asset tab 1 is the value DrawFinanceBalancePage checks to show the loans view
            // instead of the register.
            if (FinanceButton(
                    "cash.open-loans",
                    "Open loans and repayment schedule →",
                    GUILayout.Height(28f)))
            {
                _financeSubTab = 3;
                _financeAssetTab = 1;
            }
            EndModernCard();
            GUILayout.EndVertical();

            if (wide) { GUILayout.EndHorizontal(); }
        }

        /// <summary>
        /// Takes one month, not a range, because balances are positions at a date. It draws assets
        /// and liabilities with equity from FinanceBalanceAt(end), checks that the two sides agree,
        /// and then shows either the current loans or the asset register.
        /// </summary>
        private void DrawFinanceBalancePage(int end)
        {
            BalanceSheetReport report = FinanceBalanceAt(end);
            DrawModernSectionHeader(
                "Position at " + FinanceInputMonth(end),
                "Closing balances at this date. Balances are not added up over the selected period.");

            bool wide = _financeWorkspaceWidth >= 1100f;
            if (wide) { GUILayout.BeginHorizontal(); }
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard();
            DrawModernSectionHeader("Assets");
            // Each balance row passes the range from month 0 through end, matching a closing
            // balance built up from the start rather than from the selected period.
            FinanceRow(
                "balance.cash", "Cash", report.Cash, LedgerAccount.Cash,
                from: 0, through: end);
            FinanceRow(
                "balance.inventory", "Inventory and work in progress",
                report.Inventory, LedgerAccount.Inventory,
                from: 0, through: end);
            FinanceRow(
                "balance.asset-cost", "Buildings / equipment at cost",
                report.FixedAssetsCost, LedgerAccount.FixedAssets,
                from: 0, through: end);
            // Accumulated depreciation is negated as a deduction from cost. The net row below is
            // read from the report; for example, cost 1000 less 300 gives 700.
            FinanceRow(
                "balance.accumulated-depreciation", "Accumulated depreciation",
                -report.AccumulatedDepreciation, LedgerAccount.AccumulatedDepreciation,
                from: 0, through: end);
            FinanceRow(
                "balance.net-assets", "Fixed assets after depreciation",
                report.FixedAssetsNet, strong: true, from: 0, through: end);
            FinanceRow(
                "balance.total-assets", "Total assets", report.TotalAssets,
                strong: true, from: 0, through: end);
            EndModernCard();
            GUILayout.EndVertical();

            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard();
            DrawModernSectionHeader("Liabilities and equity");
            FinanceRow(
                "balance.loans", "Loan principal outstanding", report.LoanPayable,
                LedgerAccount.LoanPayable, from: 0, through: end);
            FinanceRow(
                "balance.tax", "Income tax payable", report.TaxPayable,
                LedgerAccount.TaxPayable, from: 0, through: end);
            // Customer advances and warranty obligations appear only when not exactly zero; loans
            // and tax payable are always listed.
            if (report.CustomerAdvances != 0d)
            {
                FinanceRow(
                    "balance.advances", "Customer advances", report.CustomerAdvances,
                    LedgerAccount.CustomerAdvances, from: 0, through: end);
            }
            if (report.WarrantyReserve != 0d)
            {
                FinanceRow(
                    "balance.warranty", "Warranty obligations", report.WarrantyReserve,
                    LedgerAccount.WarrantyReserve, from: 0, through: end);
            }
            FinanceRow(
                "balance.total-liabilities", "Total liabilities", report.TotalLiabilities,
                strong: true, from: 0, through: end);
            FinanceRow(
                "balance.opening-equity", "Opening capital", report.OpeningEquity,
                LedgerAccount.OpeningEquity, from: 0, through: end);
            FinanceRow(
                "balance.retained", "Retained earnings, including current result",
                report.RetainedEarnings, from: 0, through: end);
            FinanceRow(
                "balance.total-equity", "Total equity", report.TotalEquity,
                strong: true, from: 0, through: end);
            // Computed here rather than read from the report; it is the figure that should match
            // total assets.
            FinanceRow(
                "balance.total-funding", "Liabilities + equity",
                report.TotalLiabilities + report.TotalEquity, strong: true,
                from: 0, through: end);
            EndModernCard();
            GUILayout.EndVertical();

            if (wide) { GUILayout.EndHorizontal(); }

            // The tolerance is the larger of 0.01 and 1e-10 of total assets. Assets of 50,000 use
            // 0.01, and assets of 1e9 use 0.1. Outside it the difference is shown as an error;
            // otherwise a check line prints the three totals.
            if (Math.Abs(report.BalanceDifference) >
                Math.Max(0.01d, Math.Abs(report.TotalAssets) * 1e-10d))
            {
                DrawError(
                    "Accounting reconciliation difference: " +
                    FormatCurrency(report.BalanceDifference));
            }
            else
            {
                GUILayout.Label(
                    "✓ Assets " + FinanceMoney(report.TotalAssets) +
                    " = liabilities " + FinanceMoney(report.TotalLiabilities) +
                    " + equity " + FinanceMoney(report.TotalEquity));
            }

            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            // The selected tab is marked with a "● " prefix; each button only sets
            // _financeAssetTab.
            if (FinanceButton(
                    "finance.asset.tab:0",
                    (_financeAssetTab == 0 ? "● " : "") + "Asset register",
                    GUILayout.Height(30f)))
            {
                _financeAssetTab = 0;
            }
            if (FinanceButton(
                    "finance.asset.tab:1",
                    (_financeAssetTab == 1 ? "● " : "") + "Loans and repayment",
                    GUILayout.Height(30f)))
            {
                _financeAssetTab = 1;
            }
            GUILayout.EndHorizontal();

            // The loans view always uses the current game month (_elapsedMonths), not end, and
            // returns early so the register is not drawn.
            if (_financeAssetTab == 1)
            {
                DrawModernSectionHeader(
                    "Current loans · " + FinanceInputMonth(_elapsedMonths),
                    "Loan actions and the next payment always use the current game date.");
                DrawLoansReport();
                return;
            }

            // The itemized register exists only for the current month, so a historical end stops
            // here. The button sets _financeReportRange to 0, and the change shows on a later
            // draw.
            if (end != _elapsedMonths)
            {
                GUILayout.Label(
                    "The balance sheet above is historical. The itemized asset register is available for the current game month.");
                if (FinanceButton(
                        "assets.show-current",
                        "Show current asset register →", GUILayout.Height(28f)))
                {
                    _financeReportRange = 0;
                }
                return;
            }

            DrawModernSectionHeader(
                "Asset register · " + FinanceInputMonth(end),
                "Paid cost, accumulated depreciation and current book value. Buildings: 30 years · equipment: 10 years.");
            // Disposed assets are left out and the rest sorted by name; ToArray allows the empty
            // check and a single pass.
            FixedAssetRecord[] assets = _accountingSystem.GetAssets()
                .Where(a => !a.Disposed)
                .OrderBy(a => a.Name)
                .ToArray();
            if (assets.Length == 0)
            {
                GUILayout.Label("No fixed assets recorded.");
                return;
            }

            // The column header appears only in the wide layout; its 145-point widths match the
            // per-asset cost and depreciation labels.
            if (wide)
            {
                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label("Asset / book value", GUILayout.ExpandWidth(true));
                GUILayout.Label("Paid cost", GUILayout.Width(145f));
                GUILayout.Label("Depreciation", GUILayout.Width(145f));
                GUILayout.EndHorizontal();
            }

            foreach (FixedAssetRecord asset in assets)
            {
                // Each wide row nests a vertical group inside a horizontal one; the vertical
                // closes after FinanceRow and the horizontal after the two number labels.
                if (wide) { GUILayout.BeginHorizontal(); GUILayout.BeginVertical(GUILayout.ExpandWidth(true)); }
                FinanceRow(
                    "asset:" + asset.AssetId, asset.Name,
                    asset.BookValue, LedgerAccount.FixedAssets,
                    from: 0, through: end,
                    note: asset.Name + " · asset " + asset.AssetId +
                        " · paid cost " + FormatCurrency(asset.OriginalCost) +
                        " · accumulated depreciation " + FormatCurrency(asset.AccumulatedDepreciation));
                if (wide)
                {
                    GUILayout.EndVertical();
                    // A right-aligned copy of the label style is built for every asset on every
                    // draw. Each label shows the FinanceMoney text, and its tooltip carries the
                    // FormatCurrency amount.
                    GUIStyle right = new GUIStyle(GUI.skin.label)
                    {
                        alignment = TextAnchor.MiddleRight
                    };
                    GUILayout.Label(new GUIContent(
                        FinanceMoney(asset.OriginalCost), FormatCurrency(asset.OriginalCost)),
                        right, GUILayout.Width(145f));
                    GUILayout.Label(new GUIContent(
                        FinanceMoney(asset.AccumulatedDepreciation),
                        FormatCurrency(asset.AccumulatedDepreciation)),
                        right, GUILayout.Width(145f));
                    GUILayout.EndHorizontal();
                }
                // In the narrow layout there are no columns, so cost and depreciation are added to
                // this detail line. A useful life of 120 months ends the line with "· 120 months".
                GUILayout.Label(
                    "    " + asset.Kind + (wide
                        ? string.Empty
                        : " · cost " + FinanceMoney(asset.OriginalCost) +
                          " · depreciation " + FinanceMoney(asset.AccumulatedDepreciation)) +
                    " · in service " + FinanceInputMonth(asset.InServiceMonthIndex) +
                    " · " + asset.UsefulLifeMonths + " months");
            }
        }
    }
}
