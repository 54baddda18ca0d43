/*
 * Groups monthly accounting snapshots into reporting periods and sums each period's figures. It
 * also draws a searchable, paged general journal and a paged table of periods.
 * GetAccrualFinanceBuckets keeps its result in fields keyed on the history reference, the month
 * range and the grain, so repeated draw calls reuse the same buckets. DrawAccrualJournal keeps its
 * filtered rows in fields keyed on the accounting revision, range, search text and account. Both
 * draw methods store their page index in fields and clamp it on every call. Clicking a period row
 * passes that period's month range to SelectFinanceDetail.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Returns the cached buckets when the history is the same object (compared by reference,
        /// not by content), and start, end and grain all match. Otherwise it records the new key
        /// and rebuilds one bucket per reporting period.
        /// </summary>
        private FinanceReportingBucket[] GetAccrualFinanceBuckets(
            int start,
            int end)
        {
            if (ReferenceEquals(_financeReportGroupedHistory, _financeReportHistory)
                && _financeReportGroupedStart == start
                && _financeReportGroupedEnd == end
                && _financeReportGroupedGrain == _financeReportGrain)
            {
                return _financeReportBuckets;
            }

            // The key fields are set before the rebuild, so the next call with the same inputs
            // takes the early return.
            _financeReportGroupedHistory = _financeReportHistory;
            _financeReportGroupedStart = start;
            _financeReportGroupedEnd = end;
            _financeReportGroupedGrain = _financeReportGrain;
            // The base date is the current date moved back by the elapsed months, which is the
            // date that month index 0 is counted from. Groups cover start to end at the selected
            // grain.
            var groups = ReportingPeriods.BuildGroups(
                _currentDate.AddMonths(-_elapsedMonths), start, end,
                (ReportingGrain)_financeReportGrain);
            // ToDictionary throws if two snapshots share a MonthIndex, so the history must hold
            // each month index at most once.
            var byMonth = _financeReportHistory.ToDictionary(m => m.MonthIndex);
            // Each period takes months StartMonth through EndMonth inclusive. For example, 3 to 5
            // gives Range(3, 3) = 3, 4, 5. Months with no snapshot are skipped, so a period with
            // no data gets an empty array.
            _financeReportBuckets = groups.Select(period => AggregateFinanceBucket(period,
                Enumerable.Range(period.StartMonth, period.EndMonth - period.StartMonth + 1).Where(byMonth.ContainsKey).Select(k => byMonth[k])
                    .ToArray())).ToArray();
            return _financeReportBuckets;
        }

        /// <summary>
        /// Sums every flow figure across the given months. With an empty array all sums are zero,
        /// and the closing and opening values are null.
        /// </summary>
        private static FinanceReportingBucket AggregateFinanceBucket(
            ReportingPeriodGroup period,
            MonthlyAccountingSnapshot[] months)
        {
            // The latest month by MonthIndex supplies the closing balances. It does not depend on
            // the order of the input array.
            var last = months.OrderBy(m => m.MonthIndex).LastOrDefault();
            // Opening cash is derived backwards: closing cash minus the period's operating,
            // investing and financing flows. For example, closing 1000 with flows 300, -100 and 50
            // gives an opening of 750.
            return new FinanceReportingBucket
            {
                Period = period,
                Months = months,
                Revenue = months.Sum(m => m.RevenueFromSales),
                DevelopmentFunding = months.Sum(m => m.GovernmentDevelopmentFunding),
                CostOfGoodsSold = months.Sum(m => m.CostOfGoodsSold),
                GrossProfit = months.Sum(m => m.GrossProfit),
                OperatingProfit = months.Sum(m => m.OperatingProfitLoss),
                Depreciation = months.Sum(m => m.DepreciationExpense),
                PretaxProfit = months.Sum(m => m.ProfitBeforeTax),
                NetProfit = months.Sum(m => m.MonthlyProfitLoss),
                Research = months.Sum(m => m.Costs.VariableResearchExpenses),
                Headquarters = months.Sum(m => m.Costs.HeadquartersExpenses),
                OtherOperating =
                    months.Sum(m => m.OtherOperatingExpenses),
                Interest = months.Sum(m => m.LoanInterestExpenses),
                Fees = months.Sum(m => m.LoanFeeExpenses),
                TaxExpense = months.Sum(m => m.TaxExpense),
                TaxPaid = months.Sum(m => m.TaxPaid),
                OperatingCash = months.Sum(m => m.OperatingCashFlow),
                InvestingCash = months.Sum(m => m.InvestingCashFlow),
                FinancingCash = months.Sum(m => m.NetFinancingCashFlow),
                CapitalExpenditure =
                    months.Sum(m => m.CapitalExpenditure),
                AssetSaleProceeds =
                    months.Sum(m => m.AssetSaleProceeds),
                LoansReceived =
                    months.Sum(m => m.LoanPrincipalReceived),
                LoansRepaid =
                    months.Sum(m => m.LoanPrincipalRepaid),
                ClosingCash = last?.CashAfterTransactions,
                ClosingInventory = last?.InventoryValue,
                OpeningCash = last == null ? (double?)null
                    : last.CashAfterTransactions - months.Sum(m =>
                        m.OperatingCashFlow + m.InvestingCashFlow
                        + m.NetFinancingCashFlow),
                ProductionCash = months.Sum(m => m.ProductionCashCosts)
            };
        }

        /// <summary>
        /// Draws the journal for months start to end. Rows are filtered by the optional account and
        /// the search text, then shown 20 per page with a click-to-expand detail.
        /// </summary>
        private void DrawAccrualJournal(
            int start,
            int end)
        {
            DrawModernSectionHeader("General journal",
                "Each row is a balanced debit / credit posting. References link the posting to its source event.");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Search description / reference", GUILayout.Width(220f));
            var search = GUILayout.TextField(_financeReportJournalSearch,
                GUILayout.MinWidth(150f));
            // A new search string jumps back to the first page, since the old page index may not
            // exist in the new result.
            if (search != _financeReportJournalSearch)
            {
                _financeReportJournalSearch = search;
                _financeReportJournalPage = 0;
            }
            // Clearing the account filter also resets paging.
            if (GUILayout.Button("All accounts", GUILayout.Width(110f)))
            {
                _financeReportAccount = null;
                _financeReportJournalPage = 0;
            }
            GUILayout.EndHorizontal();
            if (_financeReportAccount != null)
                GUILayout.Label("Account: " + _financeReportAccount.Value);
            // Rebuilds the filtered rows only when the accounting revision, range, search or
            // account has changed since the last build. Otherwise the cached array is reused
            // across frames.
            if (_financeReportJournalRevision != _accountingSystem.Revision
                || _financeReportJournalStart != start
                || _financeReportJournalEnd != end
                || _financeReportJournalCachedSearch != search
                || _financeReportJournalCachedAccount
                    != _financeReportAccount)
            {
                // A posting matches when its month is inside the range, either side hits the
                // selected account (if any), and the search appears case-insensitively in the
                // description or reference. A blank or whitespace-only search matches all
                // postings. The result is in the reverse of the journal's order.
                _financeReportJournalRows = _accountingSystem.GetJournal()
                    .Where(e => e.MonthIndex >= start && e.MonthIndex <= end
                        && (_financeReportAccount == null
                            || e.DebitAccount == _financeReportAccount
                            || e.CreditAccount == _financeReportAccount)
                        && (string.IsNullOrWhiteSpace(search)
                            || e.Description.IndexOf(search,
                                StringComparison.OrdinalIgnoreCase) >= 0
                            || e.ReferenceId.IndexOf(search,
                                StringComparison.OrdinalIgnoreCase) >= 0))
                    .Reverse().ToArray();
                _financeReportJournalRevision = _accountingSystem.Revision;
                _financeReportJournalStart = start;
                _financeReportJournalEnd = end;
                _financeReportJournalCachedSearch = search;
                _financeReportJournalCachedAccount = _financeReportAccount;
            }
            var rows = _financeReportJournalRows;
            const int pageSize = 20;
            // Ceiling division with a floor of one page. For example, 45 rows gives (45 + 19) / 20
            // = 3 pages, and 0 rows still gives 1.
            var pageCount = Math.Max(1, (rows.Length + pageSize - 1) / pageSize);
            // Clamping keeps the page valid after the filter shrinks the row count.
            _financeReportJournalPage = Mathf.Clamp(_financeReportJournalPage,
                0, pageCount - 1);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Previous", GUILayout.Width(90f)))
                _financeReportJournalPage = Math.Max(0,
                    _financeReportJournalPage - 1);
            GUILayout.Label("" + rows.Length + " postings · page "
                + (_financeReportJournalPage + 1) + "/" + pageCount);
            if (GUILayout.Button("Next", GUILayout.Width(90f)))
                _financeReportJournalPage = Math.Min(pageCount - 1,
                    _financeReportJournalPage + 1);
            GUILayout.EndHorizontal();
            // Only the current page's slice of rows is drawn.
            foreach (var item in rows.Skip(
                _financeReportJournalPage * pageSize).Take(pageSize))
            {
                BeginModernCard(false);
                // Clicking a row toggles its expansion. -1 means no row is expanded, and opening
                // one row collapses any other.
                if (GUILayout.Button(FinanceInputMonth(item.MonthIndex)
                    + " · " + item.Description + " · "
                    + FormatCurrency(item.Amount), new GUIStyle(GUI.skin.button)
                    { wordWrap = true }))
                    _financeReportExpandedEntry =
                        _financeReportExpandedEntry == item.Sequence
                            ? -1 : item.Sequence;
                GUILayout.Label("Debit " + item.DebitAccount + "  /  Credit "
                    + item.CreditAccount);
                if (_financeReportExpandedEntry == item.Sequence)
                {
                    GUILayout.Label("Posting #" + item.Sequence
                        + " · Source: " + item.ReferenceId);
                    GUILayout.Label(
                        "A non-cash posting can affect profit or assets without changing the cash balance.");
                }
                EndModernCard();
            }
            // Shown in place of rows when the filter leaves nothing.
            if (rows.Length == 0) GUILayout.Label(
                "No journal postings match this period and filter.");
        }

        /// <summary>
        /// Draws a paged list of period buckets, with InventoryPageSize as the page length. Each
        /// row summarises revenue, pre-tax profit, tax and net profit.
        /// </summary>
        private void DrawAccrualFinancePeriodTable(
            FinanceReportingBucket[] buckets)
        {
            DrawModernSectionHeader("Period detail",
                "Select a row to inspect all journal postings for that interval.");
            // The page count uses the same ceiling division as the journal, with a minimum of one
            // page, so Clamp always gets a valid upper bound.
            var pageCount = Math.Max(1, (buckets.Length
                + InventoryPageSize - 1) / InventoryPageSize);
            _financeReportPeriodPage = Mathf.Clamp(_financeReportPeriodPage,
                0, pageCount - 1);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Previous periods", GUILayout.Width(130f)))
                _financeReportPeriodPage = Math.Max(0,
                    _financeReportPeriodPage - 1);
            GUILayout.Label("Page " + (_financeReportPeriodPage + 1) + "/"
                + pageCount);
            if (GUILayout.Button("Next periods", GUILayout.Width(130f)))
                _financeReportPeriodPage = Math.Min(pageCount - 1,
                    _financeReportPeriodPage + 1);
            GUILayout.EndHorizontal();
            // Clicking a period selects a finance detail by its label and inclusive month range;
            // the other two arguments are passed as null.
            foreach (var bucket in buckets.Skip(
                _financeReportPeriodPage * InventoryPageSize)
                .Take(InventoryPageSize))
                if (GUILayout.Button(bucket.Period.Label + " · revenue "
                    + FormatCurrency(bucket.Revenue) + " · pre-tax "
                    + FormatCurrency(bucket.PretaxProfit) + " · tax "
                    + FormatCurrency(bucket.TaxExpense) + " · net "
                    + FormatCurrency(bucket.NetProfit), new GUIStyle(
                    GUI.skin.button) { wordWrap = true }))
                    SelectFinanceDetail(bucket.Period.Label, null,
                        bucket.Period.StartMonth,
                        bucket.Period.EndMonth, null);
        }
    }
}
