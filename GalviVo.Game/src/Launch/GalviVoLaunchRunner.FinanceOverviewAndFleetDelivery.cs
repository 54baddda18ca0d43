/*
 * Builds the finance overview dashboard with immediate-mode GUI calls and registers delivered
 * aircraft into the fleet, then runs the monthly fleet-service step. The overview draws a KPI
 * grid, cash-change and revenue cards and upcoming payments. It reads figures from the accounting
 * system and caches the balance sheet and fleet-service revenue against the accounting revision.
 * Civil and government deliveries each freeze a lifecycle specification and a maintenance offer
 * before passing them to a shared registration path. The monthly step posts fleet revenue under a
 * "fleet-month:" reference, which is the prefix the service-revenue total filters on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Contracts;
using GalviVo.Core.Company;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Simulation;
using GalviVo.Core.Fleet;
using Object = UnityEngine.Object;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Draws, top to bottom, the KPI grid, the timeline with the cash explanation, the revenue
        /// and payments cards, and an optional period table; total carries the aggregated figures
        /// for the start..end range.
        /// </summary>
        private void DrawFinanceOverviewPage(FinanceReportingBucket[] buckets, FinanceReportingBucket total, int start, int end)
        {
            var period = FinanceInputMonth(start) + " — " + FinanceInputMonth(end);
            // Prefers the bucket's closing cash; if that is missing, reads balance-sheet cash only
            // when accrual is enabled, otherwise leaves null so the KPI shows "No booked balance".
            var endCash = total.ClosingCash ?? (_accountingSystem.AccrualEnabled ? FinanceBalanceAt(end).Cash : (double?)null);
            // Picks the earliest tax year still owing more than 0.001, so rounding residue does
            // not count as an outstanding settlement.
            var pendingTax = _accountingSystem.GetTaxYears().Where(t => t.OutstandingTax > 0.001).OrderBy(t => t.Year).FirstOrDefault();
            // Net cash movement is the sum of the three flow categories, e.g. 200 operating, -150
            // investing and 30 financing give 80.
            var cashDelta = total.OperatingCash + total.InvestingCash + total.FinancingCash;

            // Column width derives from the measured workbench width, so the summaries
            // remain two-up on a narrow window.
            var kpiColumns = _financeWorkspaceWidth >= 1100f ? 4 : 2;
            // Four KPIs in total, so 4 columns give one row and 2 columns give two rows; index =
            // row * columns + column, e.g. row 1, column 0 with two columns is index 2, the
            // operating-cash card.
            for (int kpiRow = 0; kpiRow < 4 / kpiColumns; kpiRow++)
            {
                GUILayout.BeginHorizontal();
                for (int kpiColumn = 0; kpiColumn < kpiColumns; kpiColumn++)
                {
                    int kpiIndex = kpiRow * kpiColumns + kpiColumn;
                    // The 20-pixel deduction is split evenly across the columns, e.g. a 1000-wide
                    // workspace with two columns gives 490 per card.
                    GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width((_financeWorkspaceWidth - 20f) / kpiColumns));
                    // The cash drill-down starts at month 0 because a closing balance accumulates
                    // every posting from the beginning.
                    if (kpiIndex == 0) DrawFinanceKpi("overview.cash", "Cash at " + FinanceInputMonth(end), endCash, "Period change " + FinanceMoney(cashDelta), LedgerAccount.Cash, 0, end);
                    else if (kpiIndex == 1) DrawFinanceKpi("overview.net", "Net profit for period", total.NetProfit, "After depreciation and tax", null, start, end);
                    else if (kpiIndex == 2) DrawFinanceKpi("overview.operating", "Operating cash flow", total.OperatingCash, period, LedgerAccount.Cash, start, end);
                    else DrawFinanceKpi("overview.tax", "Next tax settlement · current campaign", pendingTax?.OutstandingTax ?? 0.0, pendingTax == null ? "No outstanding tax recorded" : "01/" + (pendingTax.Year + 1) + " · automatic January payment" + (pendingTax.Finalized ? "" : " · provisional"), LedgerAccount.TaxPayable, 0, _elapsedMonths);
                    GUILayout.EndVertical();
                }
                GUILayout.EndHorizontal();
            }

            // Keep the timeline at its normal width. Place activity summaries beside it when the
            // workbench is wide enough, otherwise continue vertically with the same layout rules.
            bool dashboardSideBySide = _financeWorkspaceWidth >= 1100f;
            // Begin and End calls here and below are guarded by the same flag, so the layout
            // groups stay paired in both arrangements.
            if (dashboardSideBySide) GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard(false); DrawFinanceTimeline(buckets); EndModernCard();
            GUILayout.EndVertical();
            // Side-by-side, the explanation card takes 32% of the workspace width; stacked, it
            // gets the full width.
            if (dashboardSideBySide) GUILayout.BeginVertical(GUILayout.Width(_financeWorkspaceWidth * 0.32f));
            else GUILayout.BeginVertical();
            BeginModernCard(false); DrawModernSectionHeader("Why did cash change?");
            FinanceRow("overview.cash.operating", "Operations", total.OperatingCash, null);
            FinanceRow("overview.cash.investing", "Investment", total.InvestingCash, null);
            FinanceRow("overview.cash.financing", "Financing", total.FinancingCash, null);
            FinanceRow("overview.cash.change", "Net change in cash", cashDelta, null, true);
            // The profitable-but-cash-negative message appears only when net profit is positive
            // and net cash change is negative; every other combination uses the generic timing
            // note.
            GUILayout.Label(total.NetProfit > 0 && cashDelta < 0 ? "The company is profitable, but spending on assets or financing consumes cash." : "Operating performance and cash movements follow different timing.", new GUIStyle(GUI.skin.label) { wordWrap = true });
            // Sub-tab 2 is the cash-flow view; the selected detail is cleared so the previous
            // drill-down does not carry over.
            if (FinanceButton("finance.overview.cashflow", "Open cash flow →", GUILayout.Height(30f))) { _financeSubTab = 2; ClearFinanceDetail(); }
            EndModernCard(); GUILayout.EndVertical();
            if (dashboardSideBySide) GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            BeginModernCard(false); DrawModernSectionHeader("What earns revenue");
            var serviceRevenue = FinanceServiceRevenue(start, end);
            FinanceRow("overview.service", "Fleet service and replacement motors", serviceRevenue, LedgerAccount.Revenue, false, null, null, "Revenue postings share one account. Fleet service sources use fleet-month references.");
            // Derived by subtraction, e.g. 500 total revenue with 120 fleet-service revenue shows
            // 380 for deliveries and other sales.
            FinanceRow("overview.deliveries", "Deliveries and other sales", total.Revenue - serviceRevenue, LedgerAccount.Revenue, false, null, null, "Total sales revenue less separately identified fleet-service revenue; source references distinguish individual deliveries.");
            FinanceRow("overview.revenue", "Total sales and service", total.Revenue, LedgerAccount.Revenue, true);
            if (FinanceButton("finance.overview.income", "Open income statement →", GUILayout.Height(30f))) { _financeSubTab = 1; ClearFinanceDetail(); }
            EndModernCard(); GUILayout.EndVertical();
            // The payments column is at least 300 wide, e.g. a 700-wide workspace gives max(300,
            // 245) = 300.
            GUILayout.BeginVertical(GUILayout.Width(Math.Max(300f, _financeWorkspaceWidth * 0.35f)));
            BeginModernCard(false); DrawModernSectionHeader("Upcoming payments · current campaign");
            // Asks the loan portfolio for the month after the current one; the drill-down range
            // covers the existing loan postings up to now.
            FinanceRow("overview.debt", "Next scheduled loan payment", _loanPortfolio.GetNextScheduledDebtService(_elapsedMonths + 1), LedgerAccount.LoanPayable, false, 0, _elapsedMonths, "Scheduled loan service for the next campaign month; includes interest and principal. Entries show the existing loan liability, not an already booked future payment.");
            if (pendingTax != null) GUILayout.Label("Income tax for " + pendingTax.Year + ": " + FinanceMoney(pendingTax.OutstandingTax) + " · due 01/" + (pendingTax.Year + 1));
            // Opens sub-tab 3 with asset tab 1 selected.
            if (FinanceButton("finance.overview.loans", "Loan schedule / borrowing →", GUILayout.Height(30f))) { _financeSubTab = 3; _financeAssetTab = 1; ClearFinanceDetail(); }
            EndModernCard(); GUILayout.EndVertical();
            GUILayout.EndHorizontal();

            // Toggles the period table on each click; the table is drawn only while the flag is
            // set.
            if (FinanceButton("finance.overview.periods", _financeShowPeriods ? "Hide period table" : "Show period table", GUILayout.Height(26f))) _financeShowPeriods = !_financeShowPeriods;
            if (_financeShowPeriods) DrawAccrualFinancePeriodTable(buckets);
        }

        /// <summary>
        /// Returns a cached balance sheet, rebuilding it whenever the accounting revision or the
        /// requested month differs from the cached one.
        /// </summary>
        private BalanceSheetReport FinanceBalanceAt(int month)
        {
            if (_financeReportBalance == null || _financeReportBalanceRevision != _accountingSystem.Revision || _financeReportBalanceMonth != month) { _financeReportBalance = _accountingSystem.GetBalanceSheet(month); _financeReportBalanceRevision = _accountingSystem.Revision; _financeReportBalanceMonth = month; }
            return _financeReportBalance;
        }

        /// <summary>
        /// Totals revenue from fleet-service journal entries within an inclusive month range,
        /// caching the result between frames.
        /// </summary>
        private double FinanceServiceRevenue(int start, int end)
        {
            // The cache is reused only when the accounting system instance, its revision and both
            // bounds all match the last computation.
            if (!ReferenceEquals(_financeServiceRevenueSystem, _accountingSystem) || _financeServiceRevenueRevision != _accountingSystem.Revision || _financeServiceRevenueStart != start || _financeServiceRevenueEnd != end)
            {
                // Credits to revenue add and debits to revenue subtract, so a 100 credit and a 20
                // reversal debit give 80; entries touching revenue on neither side contribute
                // zero.
                _financeServiceRevenue = _accountingSystem.GetJournal().Where(e => e.MonthIndex >= start && e.MonthIndex <= end && e.ReferenceId.StartsWith("fleet-month:", StringComparison.Ordinal)).Sum(e => e.CreditAccount == LedgerAccount.Revenue ? e.Amount : e.DebitAccount == LedgerAccount.Revenue ? -e.Amount : 0.0);
                _financeServiceRevenueSystem = _accountingSystem; _financeServiceRevenueRevision = _accountingSystem.Revision; _financeServiceRevenueStart = start; _financeServiceRevenueEnd = end;
            }
            return _financeServiceRevenue;
        }

        /// <summary>
        /// Draws one KPI card: a wrapped header, the value as a clickable button and a caption;
        /// clicking opens the detail view for the given account and month range.
        /// </summary>
        private void DrawFinanceKpi(string key, string label, double? value, string caption, LedgerAccount? account, int start, int end)
        {
            // Headers occupy the full column width and wrap before truncation.
            GUILayout.Label(label, new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 12 }, GUILayout.MinHeight(32f));
            var style = new GUIStyle(GUI.skin.label) { fontSize = 25, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft };
            // The tax card is always amber; otherwise negatives are red, the cash card is blue and
            // all other cards green.
            style.normal.textColor = key == "overview.tax" ? new Color(1f, .75f, .35f) : (value.HasValue && value.Value < 0 ? new Color(1f, .5f, .47f) : (key == "overview.cash" ? new Color(.4f, .8f, 1f) : new Color(.45f, .9f, .6f)));
            style.hover.textColor = new Color(.3f, .8f, 1f);
            // The tooltip carries the full currency format, while the button face uses the shorter
            // money format.
            bool clicked = GUILayout.Button(new GUIContent(value.HasValue ? FinanceMoney(value.Value) : "No booked balance", value.HasValue ? FormatCurrency(value.Value) : ""), style, GUILayout.Height(43f));
            // Records the button rectangle under a "finance.row:" key so the control can be
            // located later by that key.
            RecordFinanceControl("finance.row:" + key, GUILayoutUtility.GetLastRect());
            if (clicked) SelectFinanceDetail(label, account, start, end);
            GUILayout.Label(caption, new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 11 }, GUILayout.MinHeight(34f));
        }

        /// <summary>
        /// Freezes the delivered aircraft's lifecycle at the current company quality level and
        /// builds its maintenance offer; throws if no saved design matches the catalog item's
        /// design id.
        /// </summary>
        private void RegisterCivilFleetDelivery(Contract contract, FactoryAircraftTypeCatalogItem item, int count)
        {
            var requirements = contract.Requirements;
            var frozen = AircraftLifecycleSpecification.FromAircraft(item.Aircraft, _headquarters.CompanyQualityLevel);
            var design = _savedAircraftDesigns.FirstOrDefault(d => string.Equals(d.CatalogItem.DesignId, item.DesignId, StringComparison.Ordinal)) ?? throw new System.InvalidOperationException("Delivered aircraft identity is unavailable for engine maintenance.");
            // Contracts with a lifecycle model version above zero dictate the guaranteed support
            // months; older contracts keep the value from the frozen specification.
            var offer = BuildCombinedMaintenanceOffer(design, frozen.Reliability) with { GuaranteedSupportMonths = requirements.LifecycleModelVersion > 0 ? requirements.MinimumSupportMonths : frozen.GuaranteedSupportMonths };
            // The delivery id combines contract and design, e.g. contract "C7" and design "D2"
            // give "civil:C7:D2"; life hours follow the same version rule as support months.
            RegisterFleetDelivery("civil:" + contract.Id + ":" + item.DesignId, item, contract.Id, count, requirements.LifecycleModelVersion > 0 ? requirements.MinimumExpectedLifeHours : item.Aircraft.Performance.ExpectedLifeHours, new OperatingProfile(requirements.OperatingProfileId, requirements.UtilizationHoursPerMonth, requirements.AverageFlightHours), frozen, offer);
        }

        /// <summary>
        /// Registers a government delivery batch, using the contract's own service offer rather
        /// than building one.
        /// </summary>
        private void RegisterGovernmentFleetDelivery(GovernmentDeliveryContract contract, int count, int cumulativeDelivered)
        {
            var design = _savedAircraftDesigns.FirstOrDefault(d => d.CatalogItem.DesignId == contract.AircraftDesignId);
            if (design == null) throw new InvalidOperationException("Delivered aircraft design is unavailable for fleet registration.");
            var lifecycle = contract.LifecycleRequirements;
            var frozen = AircraftLifecycleSpecification.FromAircraft(design.CatalogItem.Aircraft, _headquarters.CompanyQualityLevel);
            // Versioned contracts that carry aircraft metrics override reliability, life, service
            // interval and support months in the frozen specification.
            if (contract.LifecycleAircraftMetrics is GovernmentContractAircraftMetrics metrics && lifecycle != null && lifecycle.LifecycleModelVersion > 0)
                frozen = frozen with { Reliability = metrics.Reliability, ExpectedLifeHours = metrics.ExpectedLifeHours, ServiceIntervalHours = metrics.ServiceIntervalHours, GuaranteedSupportMonths = metrics.GuaranteedSupportMonths };
            // The id includes the cumulative delivered count, giving each batch of the same
            // delivery its own registration id.
            RegisterFleetDelivery(string.Format("state:{0}:{1}", contract.DeliveryId, cumulativeDelivered), design.CatalogItem, contract.GovernmentContractId, count,
                lifecycle != null && lifecycle.LifecycleModelVersion > 0 ? lifecycle.MinimumExpectedLifeHours : frozen.ExpectedLifeHours,
                new OperatingProfile(lifecycle?.OperatingProfileId ?? "military", lifecycle?.UtilizationHoursPerMonth ?? 100.0, lifecycle?.AverageFlightHours ?? 2.0), frozen, contract.ServiceOffer);
        }

        /// <summary>
        /// Shared registration step: completes the specification and offer, reprices the offer,
        /// then hands everything to the fleet.
        /// </summary>
        private void RegisterFleetDelivery(string deliveryId, FactoryAircraftTypeCatalogItem item, string contractId, int count, double lifeHours, OperatingProfile profile, AircraftLifecycleSpecification frozen = null, ServiceOfferSnapshot offer = null)
        {
            var specification = frozen ?? AircraftLifecycleSpecification.FromAircraft(item.Aircraft, _headquarters.CompanyQualityLevel);
            // Non-jet engines get a separate profile id, e.g. "military" becomes
            // "military:piston".
            if (!IsJetFamily(item.Aircraft.Engine.Definition.EngineType)) profile = profile with { Id = profile.Id + ":piston" };
            var baseline = offer;
            // With no supplied offer, one is built from the saved design and aligned to the
            // specification's service interval and support months; a missing design throws.
            if (baseline == null)
            {
                baseline = BuildCombinedMaintenanceOffer(_savedAircraftDesigns.FirstOrDefault(d => d.CatalogItem.DesignId == item.DesignId) ?? throw new System.InvalidOperationException("Delivered aircraft identity is unavailable for engine maintenance."), specification.Reliability) with { };
                baseline = baseline with { ServiceIntervalHours = specification.ServiceIntervalHours };
                baseline = baseline with { GuaranteedSupportMonths = specification.GuaranteedSupportMonths };
            }
            var initialOffer = baseline;
            initialOffer = RepriceMaintenanceOffer(initialOffer);
            // Repricing may change the support months, so the specification is synced to the
            // repriced offer before registration.
            specification = specification with { GuaranteedSupportMonths = initialOffer.GuaranteedSupportMonths };
            _fleet.RegisterDelivery(deliveryId, item.DesignId, item.DisplayName, contractId, count, _currentDate, specification, profile, initialOffer, lifeHours, item.Aircraft.Airframe.Parameters.EngineCount);
            // Clearing the forecast key forces the next forecast to be recomputed with the new
            // fleet.
            _forecastCacheKey = string.Empty;
        }

        /// <summary>
        /// Runs one month of fleet service and posts its results; does nothing when there is no
        /// production factory.
        /// </summary>
        private void ProcessFleetMonth(FactorySupportProductionReport support)
        {
            if (_productionFactory == null) return;
            // Inventory cost bases are initialised before the fleet draws parts, so consumption
            // can be valued.
            _productionFactory.InitializeInventoryCostBasis(BuildProductionCatalog(false, true));
            _engineManufacturing.InitializeInventoryCostBasis(BuildEngineManufacturingCatalog());
            // The provider supplies parts from the aircraft factory and engine manufacturing, and
            // reports engine sales back to the machine statistics.
            var provider = new FactoryFleetServiceProvider(_productionFactory, _engineManufacturing, (modelId, count) => _machineStatistics.RegisterEngineSale(modelId, count));
            _lastFleetReport = _fleet.ProcessMonth(_currentDate, provider);
            // Expenses combine factory support costs with service labor; the "fleet-month:"
            // reference is what the service-revenue total filters on.
            _accountingSystem?.RegisterFleetService(_elapsedMonths, _currentDate, _lastFleetReport.Revenue, support.TotalExpenses + _lastFleetReport.ServiceLaborCost, "fleet-month:" + _currentDate);
            _accountingSystem?.UpdateInventorySnapshot(_elapsedMonths, _currentDate, CalculateInventoryWithSupport(_productionFactory.WarehouseUnitsByDesign, BuildProductionCatalog(false, true)));
            _maintenanceFinance.RegisterMonth(_elapsedMonths, _lastFleetReport);
            _reputation.ProcessMonth(_elapsedMonths, _lastFleetReport);
            // Validation runs after every posting and the inventory snapshot for the month are in
            // place.
            ValidateInventoryJournal();
            _forecastCacheKey = string.Empty;
        }

        /// <summary>
        /// Values aircraft inventory plus support stock and adds engine-manufacturing inventory
        /// into one map keyed with ordinal comparison.
        /// </summary>
        private IReadOnlyDictionary<string, InventoryValueEntry> CalculateInventoryWithSupport(IReadOnlyDictionary<string, int> aircraftStock, IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
        {
            // Without a production factory, aircraft stock is valued by the accounting calculator
            // and support stock is not added.
            var aircraft = _productionFactory == null ? _factoryAccountingCalculator.CalculateInventoryValueByDesign(aircraftStock, catalog) : _productionFactory.GetAircraftInventoryValueEntries(catalog);
            var result = (_productionFactory == null ? aircraft : FleetInventoryValuation.AddSupport(aircraft, _productionFactory.CreateInventoryValuationSnapshot(), catalog)).ToDictionary(entry => entry.Key, entry => entry.Value, StringComparer.Ordinal);
            // Dictionary.Add throws on a duplicate key, so engine inventory keys must not coincide
            // with aircraft keys.
            foreach (var entry in _engineManufacturing.GetInventoryValueEntries(BuildEngineManufacturingCatalog())) result.Add(entry.Key, entry.Value);
            return result;
        }
    }
}
