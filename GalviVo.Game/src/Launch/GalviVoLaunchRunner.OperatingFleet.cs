/*
 * Draws the operating-fleet screen with Unity's immediate-mode GUI. A left list groups delivered
 * fleet cohorts by aircraft type or by engine version, and a support report shows the selected
 * entry's stock, planned maintenance demand and a forecast chart. DrawOperatingFleet keeps a valid
 * selection through SelectFleetMachine, and DrawFleetSupportReport filters the same cohorts by
 * that selection. Both read _fleetEquipmentTab to choose engine or aircraft mode. Changing the
 * selection or the support state clears _forecastCacheKey, so the forecast is rebuilt on the next
 * draw instead of reusing stale points.
 */
#nullable enable
using System;
using System.Globalization;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Accounting;
using GalviVo.Core.Company;
using GalviVo.Core.Factories;
using GalviVo.Core.Simulation;
using GalviVo.Core.Fleet;
using Newtonsoft.Json;
using UnityEngine;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        private void DrawOperatingFleet() {
            // While the inventory journal is open it replaces the whole fleet view, and the method
            // returns before any fleet content is drawn.
            if (GUILayout.Button(_showInventoryJournal ? "Close Inventory Journal" : "Inventory Journal · stock movements and service details")) _showInventoryJournal = !_showInventoryJournal;
            if (_showInventoryJournal) { DrawInventoryJournal(); return; }
            DrawModernSectionHeader("Operating Fleet", "Customer fleet recorded since " + FormatSimulationDate(_fleetRecordStartDate) + ". Earlier sales are not reconstructed.");
            GUILayout.Label("Active: " + FormatFleetQuantity(_fleet.ActiveUnits) + " | Reputation: " + FormatUiNumber(_reputation.Score, "0.0") + "/100");
            if (GUILayout.Button((_showFleetOverview ? "Hide" : "Show") + " fleet overview")) _showFleetOverview = !_showFleetOverview;
            if (_showFleetOverview) {
                if (_lastFleetReport != null) {
                    GUILayout.Label(string.Format("Last month: {0} completed maintenance cycles; {1} grounded; {2} retired.", _lastFleetReport.CompletedServices, _lastFleetReport.GroundedUnits, _lastFleetReport.Retirements));
                    // Expected losses are fractional, so they get two decimals while actual losses
                    // stay whole counts.
                    GUILayout.Label(string.Format("Accident losses: {0} actual / {1} period baseline expected.", _lastFleetReport.AccidentLosses, FormatUiNumber(_lastFleetReport.ExpectedAccidentLosses, "0.00")));
                    GUILayout.Label(string.Format("Warranty maintenance: {0} serviced / {1} missed / {2} aircraft in reputation window.", _lastFleetReport.WarrantyServicedAircraft, _lastFleetReport.WarrantyMissedAircraft, _lastFleetReport.WarrantyAircraft));
                }
                DrawFleetInfoRow("Maintenance revenue (all time)", FormatCurrency(_maintenanceFinance.Revenue));
                DrawFleetInfoRow("Maintenance gross profit (all time)", FormatCurrency(_maintenanceFinance.Profit));
                if (_lastFleetReport != null) {
                    // Last-month gross profit is derived here as revenue minus production cost
                    // minus service labour. It matches the all-time profit definition described in
                    // the explanatory label.
                    DrawFleetInfoRow("Maintenance revenue (last month)", FormatCurrency(_lastFleetReport.Revenue));
                    DrawFleetInfoRow(
                        "Maintenance gross profit (last month)",
                        FormatCurrency(_lastFleetReport.Revenue - _lastFleetReport.ProductionCost - _lastFleetReport.ServiceLaborCost));
                }
                GUILayout.Label("Gross profit deducts historical cost of consumed parts and motors plus installation-specific service labour. Company depreciation, unused capacity, research, headquarters, interest and income tax are shown in Finance; stock production is not charged again on service consumption.");
                // FirstTrackedMonth is an elapsed-month index, and a negative value means nothing
                // is tracked yet. The date is found by offsetting today: with 30 elapsed months
                // and a first tracked month of 24, the start is _currentDate.AddMonths(-6).
                if (_maintenanceFinance.FirstTrackedMonth >= 0) GUILayout.Label("Maintenance financial history recorded since " + FormatSimulationDate(_currentDate.AddMonths(_maintenanceFinance.FirstTrackedMonth - _elapsedMonths)) + ".");
            }
            // The toolbar returns the chosen index, and index 1 is the Engines tab.
            _fleetEquipmentTab = GUILayout.Toolbar(_fleetEquipmentTab, new[] { "Aircraft", "Engines" });
            bool engines = _fleetEquipmentTab == 1;
            // The cohorts are copied into an array once, so the emptiness check and the grouping
            // below see the same set.
            FleetCohortSnapshot[] cohorts = _fleet.Cohorts.ToArray();
            // This early return guarantees that groups[0] and types[0] below exist.
            if (cohorts.Length == 0) { GUILayout.Label("Aircraft in service will appear here after the first delivery."); return; }
            if (engines) {
                DrawModernSectionHeader("Engine versions", "Each version includes its engines across all delivered aircraft types.");
                // Engine versions are grouped across all aircraft types that carry them and sorted
                // by display name.
                var groups = cohorts.GroupBy(c => c.Offer.EngineMaintenance.EngineDesignId)
                    .OrderBy(g => FleetEngineName(g.Key)).ToArray();
                // If the stored engine selection matches no group, for example on first draw, the
                // first group in name order is selected, which also invalidates the forecast
                // cache.
                if (!groups.Any(g => g.Key == _selectedFleetEngineId)) SelectFleetMachine(true, groups[0].Key);
                foreach (var group in groups)
                {
                    BeginModernCard(_selectedFleetEngineId == group.Key);
                    // Installed engines are active aircraft times engines per aircraft, summed in
                    // long. For example, 300 aircraft with 2 engines each count as 600.
                    if (GUILayout.Button(FleetEngineName(group.Key) + " · " + FormatFleetQuantity(group.Sum(c => (long)c.ActiveCount * c.EngineCount)) + " installed engines")) SelectFleetMachine(true, group.Key);
                    GUILayout.Label("Used by: " + string.Join(", ", group.Select(c => c.DesignName).Distinct()));
                    EndModernCard();
                }
            } else {
                // Types are keyed by design id but ordered by the design name of each group's
                // first cohort.
                var types = cohorts.GroupBy(c => c.DesignId).OrderBy(g => g.First().DesignName).ToArray();
                if (!types.Any(g => g.Key == _selectedFleetDesignId)) SelectFleetMachine(false, types[0].Key);
                // Grounded counts only the active units of cohorts flagged Grounded, while
                // delivered sums each cohort's original count.
                foreach (var group in types) { BeginModernCard(_selectedFleetDesignId==group.Key); if (GUILayout.Button(group.First().DesignName + " · " + FormatFleetQuantity(group.Sum(c => c.ActiveCount)) + " active / " + FormatFleetQuantity(group.Sum(c => c.OriginalCount)) + " delivered")) SelectFleetMachine(false, group.Key); GUILayout.Label("Grounded: " + FormatFleetQuantity(group.Where(c => c.Grounded).Sum(c => c.ActiveCount)) + " · accident losses: " + FormatFleetQuantity(group.Sum(c => c.AccidentLosses)) + " · retired: " + FormatFleetQuantity(group.Sum(c => c.RetiredCount))); EndModernCard(); }
            }
            // The action message stays visible until another fleet action replaces it.
            if (!string.IsNullOrWhiteSpace(_fleetActionMessage)) GUILayout.Label(_fleetActionMessage);
        }
        /// <summary>
        /// "N0" uses the current culture's group separator and no decimals, for example 12,345.
        /// </summary>
        private static string FormatFleetQuantity(long value) => value.ToString("N0", CultureInfo.CurrentCulture);
        /// <summary>
        /// When no saved engine has this research id, the raw id is shown instead.
        /// </summary>
        private string FleetEngineName(string id) => _savedEngines.FirstOrDefault(e => e.ResearchId == id)?.Name ?? id;
        /// <summary>
        /// An empty cache key can never equal a computed key, so the support report recomputes its
        /// forecast.
        /// </summary>
        private void SelectFleetMachine(bool engine, string id) { if (engine) _selectedFleetEngineId = id; else _selectedFleetDesignId = id; _forecastCacheKey = string.Empty; }
        /// <summary>
        /// A zero-based month count is split into one-based parts: month 0 gives (1, 1) and month
        /// 13 gives (2, 2).
        /// </summary>
        private static string FormatFleetMonth(int month) => FormatSimulationDate(new SimulationDate(month / 12 + 1, month % 12 + 1));
        private void DrawFleetSupportReport() {
            bool engineMode = _fleetEquipmentTab == 1;
            // This uses the same key as the left panel, either the engine design id or the
            // aircraft design id depending on the tab.
            var selected = _fleet.Cohorts.Where(c => engineMode ? c.Offer.EngineMaintenance.EngineDesignId == _selectedFleetEngineId : c.DesignId == _selectedFleetDesignId).ToArray();
            // This covers a selection that matches no cohort, so selected[0] below is safe.
            if (selected.Length == 0) { GUILayout.Label("Select an aircraft type or engine in the left panel."); return; }
            // Live cohorts drive counts and stock rows. The full selection, including emptied
            // cohorts, still drives the title, forecast range and list of using types.
            var live = selected.Where(c => c.ActiveCount > 0).ToArray();
            string title = engineMode ? FleetEngineName(_selectedFleetEngineId!) : selected[0].DesignName;
            DrawModernSectionHeader(engineMode ? "Engine: " + title : "Aircraft: " + title, "Maintenance plan for the current operating fleet");
            DrawFleetInfoRow(engineMode ? "Installed engines / aircraft in service" : "Aircraft in service",
                engineMode
                    ? FormatFleetQuantity(live.Sum(c => (long)c.ActiveCount * c.EngineCount)) + " / " + FormatFleetQuantity(live.Sum(c => c.ActiveCount))
                    : FormatFleetQuantity(live.Sum(c => c.ActiveCount)));
            DrawFleetMaintenancePlanningTable(engineMode);
            if (engineMode) {
                // This stock is the exact engine version, not any interchangeable engine.
                DrawFleetInfoRow("Replacement engines in stock (exact version)", FormatFleetQuantity(_engineManufacturing.GetEngineUnits(_selectedFleetEngineId!)));
                // Distinct parts groups give one stock row each, even when several cohorts share a
                // group.
                foreach (var part in live.Select(c => c.Offer.EngineMaintenance.PartsGroupId).Distinct())
                    DrawFleetInfoRow("Engine spare parts in stock · " + part, FormatFleetQuantity(_engineManufacturing.GetPartUnits(part)));
                GUILayout.Label("Aircraft using this engine: " + string.Join(", ", selected.Select(c => c.DesignName).Distinct()));
            } else {
                foreach (var designId in live.Select(c => c.DesignId).Distinct())
                    DrawFleetInfoRow("Aircraft spare parts in stock · " + ResolveAircraftDesignName(designId), FormatFleetQuantity(_productionFactory?.GetAirframeSparePartUnits(designId) ?? 0));
                GUILayout.Label("Engine parts and replacements are listed separately under Engines.");
                var maintenanceTotals = _maintenanceFinance.GetTotals(_selectedFleetDesignId!);
                DrawFleetInfoRow(
                    "Type maintenance revenue / gross profit (all time)",
                    FormatCurrency(maintenanceTotals.Revenue) + " / " + FormatCurrency(maintenanceTotals.Profit));
                GUILayout.Label("The type's financial summary includes maintenance of the entire aircraft, including its engines. Company depreciation and taxes are shown in Finance.");
            }
            DrawModernSectionHeader("Fleet outlook", "Blue: under warranty. Green: in service before future accidents.");
            _forecastHorizonIndex = GUILayout.Toolbar(_forecastHorizonIndex, new[] { "12 months", "60 months", "Full warranty period" });
            var month = SimulationMonthId.FromDate(_currentDate).Value;
            // The full-warranty horizon runs to the latest SupportEndMonth inclusive, clamped to
            // 2..2400. For example, month 100 with a latest end of 159 gives 60 months. The
            // minimum of 2 keeps at least one chart segment.
            int count = _forecastHorizonIndex switch { 0 => 12, 1 => 60, _ => Math.Min(2400, Math.Max(2, selected.Max(c => c.SupportEndMonth) - month + 1)) };
            // Fleet.Revision in the key makes any fleet change invalidate the cached forecast,
            // even when the selection, month and horizon are unchanged.
            string cacheKey = $"{engineMode}:{title}:{month}:{count}:{_fleet.Revision}";
            // In engine mode, the forecasts of every aircraft design in the selection are merged
            // by MonthIndex, summing guaranteed units, active units and airframe spares. Aircraft
            // mode uses only the selected design.
            if (_forecastCacheKey != cacheKey) { _supportForecast = (engineMode ? selected.Select(c => c.DesignId).Distinct() : new[] { _selectedFleetDesignId! }).SelectMany(designId => _fleet.GetSupportForecast(designId, _currentDate, count)).GroupBy(p => p.MonthIndex).Select(g => new SupportForecastPoint(g.Key, g.Sum(p => p.GuaranteedUnits), g.Sum(p => p.ActiveUnits), g.Sum(p => p.AirframeSpareParts))).ToArray(); _forecastCacheKey = cacheKey; }
            // This reserves a full-width area 160 units high for the chart.
            var rect = GUILayoutUtility.GetRect(100f, 160f, GUILayout.ExpandWidth(true));
            DrawRect(rect, new Color(0.035f, 0.070f, 0.105f));
            // Scale every requested month together. A rolling 12-month window hides long service tails.
            int maximum = Math.Max(1, _supportForecast.Select(p => Math.Max(p.GuaranteedUnits, p.ActiveUnits)).DefaultIfEmpty(1).Max());
            // Each iteration draws one segment between consecutive months for both series, blue
            // for guaranteed units and green for active units. A single point therefore draws
            // nothing.
            for (int i = 1; i < _supportForecast.Length; i++) { DrawLine(ForecastChartPoint(rect, i - 1, _supportForecast[i - 1].GuaranteedUnits), ForecastChartPoint(rect, i, _supportForecast[i].GuaranteedUnits), new Color(0.40f, 0.70f, 1.00f), 2f); DrawLine(ForecastChartPoint(rect, i - 1, _supportForecast[i - 1].ActiveUnits), ForecastChartPoint(rect, i, _supportForecast[i].ActiveUnits), new Color(0.50f, 0.85f, 0.60f), 2f); }
            // The range label ends at month + count - 1 because the horizon counts the current
            // month.
            GUILayout.Label(FormatFleetMonth(month) + " → " + FormatFleetMonth(month + count - 1) + " · 0–" + FormatFleetQuantity(maximum) + " aircraft · chart follows the selected aircraft type or engine");
            // X spreads the points evenly over the width, with Max(1, …) avoiding division by zero
            // for one point. Y is measured up from the bottom, so q equal to maximum reaches the
            // top edge.
            Vector2 ForecastChartPoint(Rect r, int i, int q) => new(r.xMin + r.width * i / Math.Max(1, _supportForecast.Length - 1), r.yMax - r.height * q / maximum);

            if (!engineMode) {
                // Ending maintenance supply is offered only for aircraft types, since support is
                // tracked per design id.
                GUILayout.Label("Warranty affects reputation; its expiry does not end maintenance support.");
                // The end button appears only while the type is supported. Resuming requires at
                // least one live aircraft and reports how many active aircraft will be serviced
                // again.
                if (_fleet.IsSupported(_selectedFleetDesignId!)) { if (GUILayout.Button("End maintenance supply")) EndFleetSupport(); }
                else if (live.Length > 0 && GUILayout.Button("Resume maintenance supply")) { _fleet.ResumeSupport(_selectedFleetDesignId!); _fleetActionMessage = string.Format("Maintenance supply resumed. {0} aircraft are serviced again each month.", live.Sum(c => c.ActiveCount)); _forecastCacheKey = string.Empty; }
            }
        }
        private void DrawFleetMaintenancePlanningTable(bool engineMode) {
            // The box holds one header row and then one row per planning horizon.
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Period", GUILayout.MinWidth(150f));
            GUILayout.Label(engineMode ? "Engine spare parts (units)" : "Aircraft spare parts (units)", GUILayout.MinWidth(160f));
            if (engineMode) GUILayout.Label("Replacement engines (units)", GUILayout.MinWidth(140f));
            GUILayout.EndHorizontal();
            var horizons = new[] { MaintenancePlanningHorizon.Next12Months,
                MaintenancePlanningHorizon.RemainingGuarantee, MaintenancePlanningHorizon.RemainingLifetime };
            var labels = new[] { "Next 12 months", "Remaining warranty", "Remaining service life" };
            for (int i = 0; i < horizons.Length; i++) {
                // Exactly one filter is passed: the design id in aircraft mode or the engine id in
                // engine mode, with the other left null.
                var demand = _fleet.GetMaintenancePlanningDemand(_currentDate, horizons[i],
                    engineMode ? null : _selectedFleetDesignId, engineMode ? _selectedFleetEngineId : null);
                GUILayout.BeginHorizontal();
                GUILayout.Label(labels[i], GUILayout.MinWidth(150f));
                // Engine mode shows engine-part demand and aircraft mode shows airframe-part
                // demand, so each mode has a single parts column.
                GUILayout.Label(FormatFleetQuantity(engineMode ? demand.EngineParts : demand.AirframeParts), GUILayout.MinWidth(160f));
                if (engineMode) GUILayout.Label(FormatFleetQuantity(demand.ReplacementEngines), GUILayout.MinWidth(140f));
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
        }
        private static void DrawFleetInfoRow(string label, string value) {
            GUILayout.BeginVertical(ModernStyle("WT Card"));
            // A new GUIStyle is built per call so that turning on word wrap does not alter the
            // shared style.
            GUILayout.Label(label, new GUIStyle(ModernStyle("WT Muted Label")) { wordWrap = true });
            GUILayout.Label(value, new GUIStyle(GUI.skin.label) { wordWrap = true });
            GUILayout.EndVertical();
        }
        /// <summary>
        /// The message and cache reset happen only when TryEndSupport succeeds, and the reported
        /// count is the number of aircraft it returns as still in their warranty period.
        /// </summary>
        private void EndFleetSupport() {
            // Ending support does not pause ownership. Each aircraft remains in its current
            // manufacturer warranty-reputation period; missed maintenance is recorded against it.
            if (_fleet.TryEndSupport(_selectedFleetDesignId!, _currentDate, allowBreach: true, out int expiring)) { _fleetActionMessage = string.Format("Maintenance supply stopped. {0} aircraft remain in their warranty reputation period; missed maintenance will affect reputation.", expiring); _forecastCacheKey = string.Empty; }
        }

        /// <summary>
        /// Shows installed-engine fuel figures. With showInstallationDetails false, only the
        /// useful-load fuel row is drawn.
        /// </summary>
        private void DrawInstalledFuelBreakdown(Aircraft aircraft, bool showInstallationDetails = true) {
            var performance = aircraft.Performance;
            if (showInstallationDetails)
                DrawParameterValueRow($"Fuel baseline · all {aircraft.Airframe.Parameters.EngineCount} running engines (kg/h)", FormatUiNumber(performance.CruiseBaselineFuelBurnKilogramsPerHour, "0.00"));
            DrawParameterValueRow("Fuel for useful load (kg/h)", FormatUiNumber(performance.CruiseWorkingFuelBurnKilogramsPerHour, "0.00"));
            if (!showInstallationDetails)
                return;
            // The load fraction is shown as a percentage, so 0.734 displays as 73.4%.
            DrawParameterValueRow("Cruise engine load", FormatUiNumber(performance.CruiseLoadFraction * 100d, "0.0") + "%");
            DrawParameterValueRow("Cruise drag / available thrust (N)", FormatUiNumber(performance.CruiseRequiredThrustNewtons, "0") + " / " + FormatUiNumber(performance.CruiseAvailableThrustNewtons, "0"));
            var installation = performance.EngineInstallationDrag;
            // The drag breakdown is drawn only when the performance result provides installation
            // drag.
            if (installation is not null) {
                DrawParameterValueRow("Engine installation drag area (m²)", FormatUiNumber(installation.TotalDragArea, "0.0000"));
                // The four gondola components are listed beside the total area, to four decimals
                // in square metres.
                GUILayout.Label("Gondolas: form " + FormatUiNumber(installation.FormDragArea, "0.0000") + " · skin " + FormatUiNumber(installation.SurfaceDragArea, "0.0000") + " · cooling " + FormatUiNumber(installation.CoolingDragArea, "0.0000") + " · interference " + FormatUiNumber(installation.InterferenceDragArea, "0.0000") + " m². Included before speed, load and fuel calculations.");
            }
        }
    }
}
