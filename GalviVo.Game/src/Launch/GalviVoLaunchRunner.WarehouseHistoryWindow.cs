/*
 * Draws the warehouse history popup for one item and a few unrelated airframe and save helpers.
 * The range and grain toolbars, or typed MM/YYYY bounds, choose an inclusive month window.
 * BuildWarehouseHistory turns that window into a report that feeds a bar chart, a hover or
 * selected period card, an overall totals card and a paged monthly list. Month indices count from
 * an origin date, the current date minus the elapsed months, and the text input is converted to
 * and from those indices. Chart periods are cached in fields shared by chart drawing and hover
 * detection, and hover reads the chart rect that the chart drawing stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Airframes;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Window callback for the history popup, running once per IMGUI event. The chart must be
        /// laid out before the hover lookup further down, because that lookup reads the rect the
        /// chart stored on this pass.
        /// </summary>
        private void DrawWarehouseHistoryContents(int windowId)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(_warehouseHistoryTitle, new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, wordWrap = true });
            if (GUILayout.Button("Close", GUILayout.Width(80f)))
            {
                _showWarehouseHistory = false;
                // Resizing is cleared along with visibility so a drag in progress does not carry
                // over when the window is reopened.
                _warehouseHistoryResizing = false;
            }
            GUILayout.EndHorizontal();
            // The scroll area follows the window height minus 72 px for the header row and resize
            // handle, with a 240 px floor for small windows.
            _warehouseHistoryScroll = GUILayout.BeginScrollView(_warehouseHistoryScroll, GUILayout.Height(Mathf.Max(240f, _warehouseHistoryRect.height - 72f)));
            // The old range is kept so a toolbar change can be detected after the custom-range
            // fields have been handled.
            var previousRange = _warehouseHistoryRange;
            _warehouseHistoryRange = GUILayout.Toolbar(_warehouseHistoryRange, new[] { "Lifetime", "Last 12 months", "Last 60 months", "Custom" });
            GUILayout.BeginHorizontal();
            GUILayout.Label("One chart point =", GUILayout.Width(130f));
            _warehouseHistoryGrain = GUILayout.Toolbar(_warehouseHistoryGrain, new[] { "Month", "Quarter", "Year" });
            GUILayout.EndHorizontal();
            const int First = 0;
            // The item's first month is clamped into 0..elapsed, so a first month of 40 with 30
            // elapsed months becomes 30, and a negative one becomes 0.
            int earliestComparableMonth = Math.Max(0, Math.Min(_elapsedMonths, GetWarehouseItemFirstMonth(_warehouseHistoryItem)));
            // Both endpoints are inclusive, so 11 or 59 back gives 12 or 60 months. With 5 elapsed
            // months, "Last 12 months" starts at max(0, -6) = 0. For Custom this value is only a
            // placeholder that parsing overwrites.
            int start = _warehouseHistoryRange == 0 ? earliestComparableMonth : Math.Max(0, _elapsedMonths - (_warehouseHistoryRange == 2 ? 59 : 11));
            int end = _elapsedMonths;
            bool valid = true;
            if (_warehouseHistoryRange == 3)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label("From MM/YYYY", GUILayout.Width(110f));
                string from = GUILayout.TextField(_warehouseHistoryFrom, GUILayout.Width(100f));
                GUILayout.Label("to MM/YYYY", GUILayout.Width(95f));
                string to = GUILayout.TextField(_warehouseHistoryTo, GUILayout.Width(100f));
                GUILayout.EndHorizontal();
                // Editing either bound returns the monthly table to its first page so it does not
                // open mid-list on a new window.
                if (from != _warehouseHistoryFrom || to != _warehouseHistoryTo)
                    _warehouseHistoryPage = 0;
                _warehouseHistoryFrom = from;
                _warehouseHistoryTo = to;
                // Short-circuit checks: both fields must parse, with 0 <= start <= end <= elapsed.
                // With an origin of 01/2000 and 30 elapsed months, "03/2000" gives 2 but "12/2002"
                // gives 35, which fails the last test. A failed parse leaves start at -1.
                valid = TryParseWarehouseInputMonth(from, out start)
                    && TryParseWarehouseInputMonth(to, out end)
                    && start >= First
                    && end >= start
                    && end <= _elapsedMonths;
            }
            // Switching range clears the page, and -1 for the selection forces the check further
            // down to select the new end month.
            if (previousRange != _warehouseHistoryRange)
            {
                _warehouseHistoryPage = 0;
                _warehouseHistorySelectedMonth = -1;
            }
            // The invalid path still ends the scroll view and draws the resize handle and drag
            // strip, so layout begin/end calls stay balanced and the window stays movable. It
            // returns before any report is built.
            if (!valid)
            {
                GUILayout.Label(
                    "Enter an inclusive chronological range within " +
                    FormatWarehouseInputMonth(First) + " – " + FormatWarehouseInputMonth(_elapsedMonths) + " (MM/YYYY).");
                GUILayout.EndScrollView();
                // A 14 px handle sits 18 px in from the bottom-right corner. The same handle and
                // minimum size of 680×460 are used on the valid path below.
                var invalidRangeResizeHandle = new Rect(_warehouseHistoryRect.width - 18f, _warehouseHistoryRect.height - 18f, 14f, 14f);
                GUI.Box(invalidRangeResizeHandle, "=");
                HandlePopupWindowResize(ref _warehouseHistoryRect, invalidRangeResizeHandle, new Vector2(680f, 460f), ref _warehouseHistoryResizing, ref _warehouseHistoryResizeMouse, ref _warehouseHistoryResizeSize);
                // Only the top 22 px act as a drag strip, and dragging is suppressed during a
                // resize so the two gestures cannot move the window at once.
                if (!_warehouseHistoryResizing)
                    GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
                return;
            }
            var report = BuildWarehouseHistory(_warehouseHistoryItem, start, end);
            GUILayout.Label(InventoryMonthLabel(start) + " – " + InventoryMonthLabel(end) + " · both endpoints included · " + _warehouseHistoryItem);
            // A negative first-evidence month means the report found no recorded history at all.
            GUILayout.Label(report.FirstEvidenceMonth < 0 ?
                "No recorded history for this item. Unknown months are gaps, not zero activity." :
                "Recorded evidence begins " + InventoryMonthLabel(report.FirstEvidenceMonth) + ". Unknown months are gaps, not zero activity; totals cover recorded evidence only.",
                new GUIStyle(GUI.skin.label) { wordWrap = true });
            // Months without evidence are counted apart so the note can show how much of the
            // window the totals actually cover.
            int knownMonths = report.Months.Count(m => m.HasEvidence);
            if (knownMonths < report.Months.Count)
                GUILayout.Label(string.Format("Partial coverage: {0:N0} of {1:N0} selected months have evidence. Unrecorded activity is excluded from totals.", knownMonths, report.Months.Count));
            GUILayout.BeginHorizontal();
            _warehouseHistoryProduced = GUILayout.Toggle(_warehouseHistoryProduced, "Produced");
            // The second series means sales for aircraft and installations otherwise. Spare parts
            // get no such toggle, and aircraft get no service toggle.
            string inventoryAction = report.Kind == WarehouseItemKind.Aircraft ? "Sold" : "Installed in new aircraft";
            if (report.Kind != WarehouseItemKind.SpareParts)
                _warehouseHistoryIssued = GUILayout.Toggle(_warehouseHistoryIssued, inventoryAction);
            if (report.Kind != WarehouseItemKind.Aircraft)
                _warehouseHistoryService = GUILayout.Toggle(_warehouseHistoryService, "Issued for service");
            GUILayout.EndHorizontal();
            DrawWarehouseHistoryChart(report);
            GUILayout.Label(
                "Hover a point to inspect its period; click to keep it selected. Quarter/year values sum activity in the selected months; stock is the period-end balance. Partial periods are marked. Monthly detail remains below.",
                new GUIStyle(GUI.skin.label) { wordWrap = true });
            // A selection outside the current window, including the -1 reset, snaps to the
            // window's last month.
            if (_warehouseHistorySelectedMonth < start || _warehouseHistorySelectedMonth > end)
                _warehouseHistorySelectedMonth = end;
            var chartPeriods = GetWarehouseChartPeriods(report);
            // The selected period is the chart period whose month span contains the selected
            // month.
            var selectedPeriod = chartPeriods.FirstOrDefault(p => p.Period.StartMonth <= _warehouseHistorySelectedMonth && p.Period.EndMonth >= _warehouseHistorySelectedMonth);
            int hoverMonth = WarehouseChartHoveredMonth(report);
            // Hover wins over selection. It is matched by StartMonth because the hover lookup
            // returns a period's start month.
            var displayedPeriod = hoverMonth >= 0 ? chartPeriods.FirstOrDefault(p => p.Period.StartMonth == hoverMonth) : selectedPeriod;
            if (displayedPeriod != null)
            {
                BeginModernCard(false);
                GUILayout.Label(displayedPeriod.Period.Label + " · " + InventoryMonthLabel(displayedPeriod.Period.StartMonth) + " – " + InventoryMonthLabel(displayedPeriod.Period.EndMonth) + " · " + (hoverMonth >= 0 ? "hover" : "selected period"));
                // Fewer known months than total months marks a period that is only partly covered
                // by evidence.
                if (displayedPeriod.KnownMonths != displayedPeriod.TotalMonths)
                    GUILayout.Label(string.Format("Partial evidence: {0}/{1} months. Unrecorded activity is excluded.", displayedPeriod.KnownMonths, displayedPeriod.TotalMonths));
                DrawWarehouseHistoryEconomics(displayedPeriod.Totals, report.Kind);
                EndModernCard();
            }
            BeginModernCard(false);
            GUILayout.Label("Selected period · recorded totals");
            DrawWarehouseHistoryEconomics(report.Totals, report.Kind);
            EndModernCard();
            DrawWarehouseHistoryMonthlyTable(report);
            GUILayout.EndScrollView();
            var warehouseHistoryResizeHandle = new Rect(_warehouseHistoryRect.width - 18f, _warehouseHistoryRect.height - 18f, 14f, 14f);
            GUI.Box(warehouseHistoryResizeHandle, "=");
            HandlePopupWindowResize(ref _warehouseHistoryRect, warehouseHistoryResizeHandle, new Vector2(680f, 460f), ref _warehouseHistoryResizing, ref _warehouseHistoryResizeMouse, ref _warehouseHistoryResizeSize);
            if (!_warehouseHistoryResizing)
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        /// <summary>
        /// Returns the chart periods, rebuilding them only when the report object, the grain or the
        /// origin date has changed since the last build.
        /// </summary>
        private IReadOnlyList<WarehouseHistoryPeriod> GetWarehouseChartPeriods(WarehouseHistoryReport report)
        {
            // The origin is the date of month index 0.
            var origin = _currentDate.AddMonths(-_elapsedMonths);
            if (_warehouseChartPeriods == null || !ReferenceEquals(report, _warehouseChartPeriodsReport)
                || _warehouseChartPeriodsGrain != _warehouseHistoryGrain || _warehouseChartPeriodsOrigin != origin)
            {
                // The grain toolbar index is cast directly to ReportingGrain, so the toolbar label
                // order pairs with the enum values.
                _warehouseChartPeriods = WarehouseHistoryPeriods.Build(report, origin, (ReportingGrain)_warehouseHistoryGrain);
                _warehouseChartPeriodsReport = report;
                _warehouseChartPeriodsGrain = _warehouseHistoryGrain;
                _warehouseChartPeriodsOrigin = origin;
            }
            return _warehouseChartPeriods;
        }

        /// <summary>
        /// Maps the mouse x position to a period by spacing periods evenly across the plot width.
        /// With 4 periods and the mouse 40% across, 0.4 × 3 = 1.2 rounds to index 1. The result is
        /// that period's start month, or -1 if nothing is hovered.
        /// </summary>
        private int WarehouseChartHoveredMonth(WarehouseHistoryReport report)
        {
            var periods = GetWarehouseChartPeriods(report);
            // Returns -1 when the pointer is outside the plot or there are no periods.
            if (!_warehouseChartRect.Contains(Event.current.mousePosition) || periods.Count == 0)
                return -1;
            float fraction = Mathf.Clamp01((Event.current.mousePosition.x - _warehouseChartRect.x) / _warehouseChartRect.width);
            int index = Mathf.Clamp(Mathf.RoundToInt(fraction * (periods.Count - 1)), 0, periods.Count - 1);
            return periods[index].Period.StartMonth;
        }

        private void DrawWarehouseHistoryChart(WarehouseHistoryReport report)
        {
            // Reserves a 220 px tall block. The plot is inset 48 px on the left for the axis
            // label, 16 px on the right, 12 px at the top and 28 px at the bottom. Its width is
            // kept at 1 or more so the hover fraction never divides by zero.
            Rect outer = GUILayoutUtility.GetRect(100f, 220f, GUILayout.ExpandWidth(true));
            _warehouseChartRect = new Rect(outer.x + 48f, outer.y + 12f, Mathf.Max(1f, outer.width - 64f), outer.height - 40f);
            DrawRect(outer, new Color(0.035f, 0.07f, 0.105f));
            var periods = GetWarehouseChartPeriods(report);
            var points = periods.Select(period => period.Totals).ToArray();
            // The scale starts at 1 so all-zero data draws flat rather than dividing by zero. Only
            // enabled series and periods with evidence raise it.
            double max = 1.0;
            foreach (var point in points.Where(p => p.HasEvidence))
            {
                if (_warehouseHistoryProduced) max = Math.Max(max, point.Produced);
                if (_warehouseHistoryIssued && report.Kind != WarehouseItemKind.SpareParts)
                    max = Math.Max(max, report.Kind == WarehouseItemKind.Aircraft ? point.Sold : point.AssemblyConsumed);
                if (_warehouseHistoryService && report.Kind != WarehouseItemKind.Aircraft)
                    max = Math.Max(max, point.ServiceConsumed);
            }
            GUI.Label(new Rect(outer.x + 3f, outer.y + 4f, 46f, 22f), max.ToString("N0"));
            GUI.Label(new Rect(outer.x + 18f, _warehouseChartRect.yMax - 15f, 30f, 22f), "0");
            int hoveredMonth = WarehouseChartHoveredMonth(report);
            // A left click on a hovered period selects it, and Use() consumes the event so other
            // controls do not also react to it.
            if (hoveredMonth >= 0 && Event.current.type == EventType.MouseDown && Event.current.button == 0)
            {
                _warehouseHistorySelectedMonth = hoveredMonth;
                Event.current.Use();
            }
            int displayedMonth = hoveredMonth >= 0 ? hoveredMonth : _warehouseHistorySelectedMonth;
            for (int index = 0; index < points.Length; index++)
            {
                var point = points[index];
                // Bars are placed by start-month offset across the report span, with a lone period
                // centred. For a report covering months 0..11 and a 440 px plot, a period starting
                // at month 3 lands 3/11 × 440 = 120 px in.
                float PeriodX(int periodIndex) => periods.Count == 1 ? _warehouseChartRect.center.x :
                    _warehouseChartRect.x + (float)(periods[periodIndex].Period.StartMonth - report.StartMonth) / (report.EndMonth - report.StartMonth) * _warehouseChartRect.width;
                // Converts a value to a y position measured up from the plot bottom, so the value
                // max reaches the top edge.
                float Py(double value) => _warehouseChartRect.yMax - (float)(value / max * _warehouseChartRect.height);
                // The highlight line is drawn before the evidence check, so an unknown period can
                // still show as selected or hovered.
                if (periods[index].Period.StartMonth <= displayedMonth && periods[index].Period.EndMonth >= displayedMonth)
                    DrawRect(new Rect(PeriodX(index)-1f, _warehouseChartRect.y, 2f, _warehouseChartRect.height), new Color(0.75f, 0.8f, 0.85f, 0.4f));
                if (!point.HasEvidence) continue;
                void DrawSeries(Func<WarehouseHistoryPoint, long> selector, Color color)
                {
                    float x = PeriodX(index), y = Py(selector(point));
                    // Every series uses the same x position and a 3 px width, so later series
                    // paint over earlier ones: produced, then issued, then service.
                    DrawRect(new Rect(x, y, 3f, _warehouseChartRect.yMax - y), color);
                }
                if (_warehouseHistoryProduced) DrawSeries(p => p.Produced, new Color(.4f,.75f,1f));
                // Aircraft issue means sale; engine issue means installation in a new aircraft.
                if (_warehouseHistoryIssued && report.Kind != WarehouseItemKind.SpareParts) DrawSeries(p => report.Kind == WarehouseItemKind.Aircraft ? p.Sold : p.AssemblyConsumed, new Color(1f,.7f,.3f));
                if (_warehouseHistoryService && report.Kind != WarehouseItemKind.Aircraft) DrawSeries(p => p.ServiceConsumed, new Color(.55f,.9f,.5f));
            }
            GUI.Label(new Rect(_warehouseChartRect.x, outer.yMax - 25f, 200f, 22f), InventoryMonthLabel(report.StartMonth));
            // The end label is placed about 145 px from the right edge but never left of the plot
            // start.
            GUI.Label(new Rect(Mathf.Max(_warehouseChartRect.x, _warehouseChartRect.xMax - 145f), outer.yMax - 25f, 145f, 22f), InventoryMonthLabel(report.EndMonth));
            string grainName = _warehouseHistoryGrain == 0 ? "month" : _warehouseHistoryGrain == 1 ? "quarter" : "year";
            GUILayout.Label(report.Kind == WarehouseItemKind.Aircraft
                ? "Blue: produced · Orange: sold · aircraft per " + grainName
                : report.Kind == WarehouseItemKind.Engine
                    ? "Blue: produced · Orange: installed in new aircraft · Green: service replacements · engines per " + grainName
                    : "Blue: produced · Green: issued for service · spare parts per " + grainName);
        }

        /// <summary>
        /// Prints quantity, revenue, cost, stock and other-movement lines for one point. A point
        /// without evidence stops after a single notice, because all of its figures are unknown.
        /// </summary>
        private void DrawWarehouseHistoryEconomics(WarehouseHistoryPoint point, WarehouseItemKind kind)
        {
            if (!point.HasEvidence)
            {
                GUILayout.Label("No evidence for this interval. Quantities, costs and stock are unknown.");
                return;
            }
            // The figure after "Produced" is sales for aircraft and service issues for every other
            // kind.
            GUILayout.Label(string.Format("Produced {0:N0}{1}", point.Produced,
                kind == WarehouseItemKind.Aircraft ? string.Format(" · sold {0:N0}", point.Sold) :
                string.Format(" · service issued {0:N0}", point.ServiceConsumed)));
            if (kind == WarehouseItemKind.Engine)
                GUILayout.Label(string.Format("Installed in new aircraft {0:N0} · internal transfer cost {1}", point.AssemblyConsumed, FormatCurrency(point.AssemblyCost)));
            GUILayout.Label((kind == WarehouseItemKind.Aircraft ? "Sales" : "Service") + " revenue " + FormatCurrency(point.Revenue) +
                " · cost of " + (kind == WarehouseItemKind.Aircraft ? "sold" : "serviced") + " goods " + FormatCurrency(point.RealizedCost) +
                " · gross profit " + FormatCurrency(point.GrossProfit));
            GUILayout.Label("Production added to stock at cost " + FormatCurrency(point.ProductionCost) + " (not deducted again from gross profit)");
            if (point.ServiceLaborCost > 0.0)
                GUILayout.Label("Service labour included in realized cost: " + FormatCurrency(point.ServiceLaborCost));
            // Averages are only shown for non-zero divisors. For example, a production cost of 900
            // over 3 units gives 300 per unit.
            if (point.Produced > 0)
                GUILayout.Label("Average production cost per unit " + FormatCurrency(point.ProductionCost / point.Produced));
            // Assembly consumption is not counted in these units, so the per-unit averages cover
            // only sales and service issues.
            long units = point.Sold + point.ServiceConsumed;
            if (units > 0)
                GUILayout.Label("Per issued/sold unit: average revenue " + FormatCurrency(point.Revenue / units) + " · cost " + FormatCurrency(point.RealizedCost / units) + " · profit " + FormatCurrency(point.GrossProfit / units));
            if (point.Revenue > 0.0)
                GUILayout.Label(string.Format("Gross margin {0:N1}%", point.GrossProfit / point.Revenue * 100.0));
            GUILayout.Label("Stock " + (point.OpeningStock.HasValue ? point.OpeningStock.Value.ToString("N0") : "unknown") + " → " +
                (point.ClosingStock.HasValue ? point.ClosingStock.Value.ToString("N0") : "unknown") + " · closing stock value " +
                (point.ClosingStockValue.HasValue ? FormatCurrency(point.ClosingStockValue.Value) : "unknown"));
            GUILayout.Label(string.Format("Other receipts {0:N0} · other issues {1:N0} · other issue cost {2} · other income {3} (scrap / transfers / adjustments; excluded from the plotted series and gross profit)", point.OtherReceipts, point.OtherIssues, FormatCurrency(point.OtherIssueCost), FormatCurrency(point.OtherRevenue)));
            if (point.HasEstimatedCosts)
                GUILayout.Label("This range includes estimated opening costs. Current production retains historical paid costs and weighted-average issue values; known stock is never repriced from today's catalogue.");
        }

        private void DrawWarehouseHistoryMonthlyTable(WarehouseHistoryReport report)
        {
            // Ceiling division with a floor of one page. If InventoryPageSize were 12, then 25
            // months would give (25 + 11) / 12 = 3 pages.
            int pageCount = Math.Max(1, ((report.Months.Count) + InventoryPageSize - 1) / InventoryPageSize);
            // The page is clamped because a narrower window can shrink the page count below the
            // stored page.
            _warehouseHistoryPage = Math.Max(0, Math.Min(pageCount - 1, _warehouseHistoryPage));
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Previous months", GUILayout.Width(130f))) _warehouseHistoryPage = Math.Max(0, _warehouseHistoryPage - 1);
            GUILayout.Label(string.Format("Monthly detail · page {0}/{1}", _warehouseHistoryPage + 1, pageCount));
            if (GUILayout.Button("Next months", GUILayout.Width(120f))) _warehouseHistoryPage = Math.Min(pageCount - 1, _warehouseHistoryPage + 1);
            GUILayout.EndHorizontal();
            foreach (var month in report.Months.Skip(_warehouseHistoryPage * InventoryPageSize).Take(InventoryPageSize))
            {
                string activity = report.Kind == WarehouseItemKind.Aircraft ? string.Format("{0:N0} sold", month.Sold)
                    : report.Kind == WarehouseItemKind.Engine ? string.Format("{0:N0} installed · {1:N0} service replacements", month.AssemblyConsumed, month.ServiceConsumed)
                    : string.Format("{0:N0} issued for service", month.ServiceConsumed);
                // Each month is a button whose click sets the selected month, which moves the
                // chart highlight and the selected-period card.
                if (GUILayout.Button(month.HasEvidence ? string.Format("{0} · +{1:N0} produced · {2} · other +{3:N0}/−{4:N0}", InventoryMonthLabel(month.MonthIndex), month.Produced, activity, month.OtherReceipts, month.OtherIssues) : InventoryMonthLabel(month.MonthIndex) + " · unknown", new GUIStyle(GUI.skin.button) { wordWrap = true })) _warehouseHistorySelectedMonth = month.MonthIndex;
            }
        }

        /// <summary>
        /// Turns a month index back into MM/YYYY by offsetting from the current date, so month ==
        /// elapsed prints the current month.
        /// </summary>
        private string FormatWarehouseInputMonth(int month)
        {
            SimulationDate date = _currentDate.AddMonths(month - _elapsedMonths);
            return string.Format("{0:00}/{1:0000}", date.Month, date.Year);
        }

        private bool TryParseWarehouseInputMonth(string input, out int month)
        {
            month = -1;
            DateTime value;
            if (!DateTime.TryParseExact(input.Trim(), "MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                return false;
            SimulationDate start = _currentDate.AddMonths(-_elapsedMonths);
            month = (value.Year - start.Year) * 12 + value.Month - start.Month;
            return true;
        }

        /// <summary>
        /// Accepts only the exact current payload version and throws for any other value.
        /// </summary>
        private static void ValidateSavePayloadVersion(int version)
        {
            if (version != SavePayloadVersion)
                throw new InvalidOperationException("This save uses an incompatible gameplay workflow. Start a new game; automatic migration is not supported.");
        }
        /// <summary>
        /// NaN or infinite input falls back to min. Otherwise the value is clamped, snapped to the
        /// nearest step counted from min with halves rounded away from zero, and clamped again
        /// because rounding can pass max. With min 100, max 2000 and step 50, an input of 1237
        /// gives 1137 / 50 = 22.74, which rounds to 23, so the result is 1250.
        /// </summary>
        private static double SnapWingProfileValue(double value, double min, double max, double step)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) return min;
            var clamped = Math.Clamp(value, min, max);
            return Math.Clamp(min + Math.Round((clamped - min) / step, MidpointRounding.AwayFromZero) * step, min, max);
        }
        /// <summary>
        /// Non-modular wings show the humanized enum token, while modular wings show the calculated
        /// profile name.
        /// </summary>
        private static string GetWingProfileDisplayName(AirframeParameters parameters)
        {
            if (!parameters.UseModularWingProfile)
                return HumanizeUiToken(parameters.WingProfile.ToString());
            return WingProfileCalculator.Calculate(parameters).Name;
        }
        /// <summary>
        /// Calling this sets UseModularWingProfile on every draw, so showing these controls
        /// switches the base airframe to modular mode.
        /// </summary>
        private void DrawModularWingProfileControls()
        {
            _baseAirframeParameters.UseModularWingProfile = true;
            _baseAirframeParameters.WingDesignSpeedKph = DrawSlider("Wing Design Speed at 0 m (km/h)", _baseAirframeParameters.WingDesignSpeedKph, 100.0, 2000.0, "0", null, true, false, 50.0);
            _baseAirframeParameters.WingPayloadAgility = DrawSlider("Payload (-100) / Agility (+100)", _baseAirframeParameters.WingPayloadAgility, -100.0, 100.0, "0", null, true, false, 5.0);
            _baseAirframeParameters.WingProfileEfficiency = DrawSlider("Profile Efficiency (higher cost / better performance)", _baseAirframeParameters.WingProfileEfficiency, 0.0, 100.0, "0", null, true, false, 5.0);
            // The profile is recalculated after the sliders write their values, so the labels
            // below reflect this frame's input.
            var profile = WingProfileCalculator.Calculate(_baseAirframeParameters);
            GUILayout.Label("Wing Profile: " + profile.Name, GUI.skin.box);
            GUILayout.Label("Modified game profile; designation identifies its real-world reference, not exact geometry.");
            GUILayout.Label("CLmax " + FormatUiNumber(profile.MaximumLiftCoefficient, "0.00") + " | Profile Cd " + FormatUiNumber(profile.ProfileDragCoefficient, "0.0000") + " | Design load " + FormatUiNumber(profile.DesignLoadFactor, "0.0") + " g");
            GUILayout.Label("Wing only — mass x" + FormatUiNumber(profile.WingMassMultiplier, "0.00") + "; materials x" + FormatUiNumber(profile.WingCostMultiplier, "0.00") + "; work x" + FormatUiNumber(profile.WingWorkMultiplier, "0.00"));
            GUILayout.Label("Design speed is a sea-level reference, not a speed limit. Flying faster increases wing-profile drag.");
        }
    }
}
