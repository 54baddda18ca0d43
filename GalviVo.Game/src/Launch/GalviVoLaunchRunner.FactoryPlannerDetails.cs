/*
 * Draws the factory planner's detail area with immediate-mode GUI: a header card for the selected
 * factory, engine-plant or aircraft-factory controls, a capacity and supply inspector, the motor
 * network report and a warehouse table. The inspector sits in a right-hand column on wide windows
 * and behind a toggle on narrow ones. Aircraft stock limits and shared airframe parts reserves are
 * edited through text drafts, keyed by design id or parts group, which are rebuilt whenever the
 * saved value no longer matches the draft's SourceTarget. Valid text is written at once, and
 * invalid text restores a baseline. Changes zero _factoryPlannerRefreshAt, and every Begin layout
 * or card call is paired with its End on every path.
 */
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Balance;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// The border colour fills the whole rect as background, then production and support
        /// segments are drawn over it from the left; whatever remains visible is free capacity. For
        /// example, a 200 px bar with fractions 0.5 and 0.25 gets 100 px of accent, then 50 px of
        /// warning starting at x + 100, leaving 50 px of background.
        /// </summary>
        private static void DrawPlannerAllocationBar(Rect rect, FactoryPlannerRow row)
        {
            DrawRect(rect, GalviVoUiTheme.BorderStrong);
            // Without a measurement only the empty background is drawn, so missing data never
            // looks like zero production.
            if (!row.HasMeasuredAllocation)
            {
                return;
            }

            // Capacity is physical building area, not whether the year-one
            // workforce can staff it. Equal square metres must use equal bar
            // width even when an early factory is controlled by payroll.
            var allocation = row.Allocation;
            var productionWidth = rect.width * (float)allocation.NormalizedProductionFraction;
            var supportWidth = rect.width * (float)allocation.SupportFraction;
            DrawRect(new Rect(rect.x, rect.y, productionWidth, rect.height), GalviVoUiTheme.Accent);
            DrawRect(new Rect(rect.x + productionWidth, rect.y, supportWidth, rect.height), GalviVoUiTheme.Warning);
        }

        private void DrawFactoryBuildingIcon(FactoryBuildingSize size, float pixels)
        {
            // Textures are loaded once per size and cached even when the load returns null, so a
            // missing resource is not looked up again every frame.
            if (!_factoryBuildingTextures.TryGetValue(size, out var icon))
            {
                icon = Resources.Load<Texture2D>(FactoryBuildingIcons.ResourceKey(size));
                _factoryBuildingTextures[size] = icon;
            }

            // Reserves a square layout slot of the requested side length, whether or not a texture
            // exists.
            var rect = GUILayoutUtility.GetRect(pixels, pixels, GUILayout.Width(pixels), GUILayout.Height(pixels));
            // ScaleToFit preserves intrinsic proportions for all sizes.
            if (icon != null)
            {
                GUI.DrawTexture(rect, icon, ScaleMode.ScaleToFit, true);
            }
            else
            {
                // With no texture the slot shows the size's enum name instead.
                GUI.Label(rect, size.ToString());
            }
        }

        /// <summary>
        /// The header card shows the icon, name, product and physical capacity, and the detail tab
        /// selector: index 0 is production and equipment, index 1 is building and workforce. The
        /// body then shows engine or aircraft controls, with the capacity inspector placed
        /// according to the available width.
        /// </summary>
        private void DrawPlannerSelectedFactory(FactoryPlannerRow row, float width)
        {
            BeginModernCard(true);
            GUILayout.BeginHorizontal();
            DrawFactoryBuildingIcon(row.Size, 52f);
            GUILayout.BeginVertical();
            GUILayout.Label(string.Concat(row.Name, " — ", row.Product), ModernStyle("WT Card Header"));
            GUILayout.Label(string.Format("{0} · {1} · {2} physical MD/month", row.Size, row.Status, FormatUiNumber(row.PhysicalMD, "0")), ModernStyle("WT Muted Label"));
            GUILayout.BeginHorizontal();
            _factoryPlannerDetailTab = DrawPlannerTabs("detail", _factoryPlannerDetailTab,
                new[] { "Production & Equipment", "Building & Workforce" }, 0f);
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            EndModernCard();

            // The width is tested once so that the horizontal group opened here is certainly
            // closed by the matching branch below.
            var wideLayout = width >= 1100f;
            if (wideLayout) GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            if (row.IsEngine)
            {
                var plant = _engineManufacturing.Sites.FirstOrDefault(s => s.SiteId == row.Id);
                if (plant != null)
                {
                    // Keeps _enginePlantSelection pointing at the same site as this row, by its
                    // position in Sites.
                    _enginePlantSelection = _engineManufacturing.Sites.ToList().FindIndex(s => s.SiteId == row.Id);
                    BeginModernCard(false);
                    DrawEnginePlantProductionSummary(plant, row);
                    // Non-operational plants always show the building view, whatever tab is
                    // chosen; configuration is only shown for an operational plant on tab 0.
                    if (_factoryPlannerDetailTab == 1 || !plant.IsOperational)
                        DrawEnginePlantBuilding(plant);
                    else
                        DrawEnginePlantConfiguration(plant);
                    DrawEngineSupplyModeSwitch();
                    EndModernCard();
                }
            }
            else
            {
                DrawPlannerAircraftDetails(row);
            }
            GUILayout.EndVertical();

            if (wideLayout)
            {
                GUILayout.Space(10f);
                // On wide windows the inspector gets 28% of the width, for example about 336 px at
                // 1200 px.
                GUILayout.BeginVertical(GUILayout.Width(width * 0.28f));
                DrawPlannerCapacityDetails(row);
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
            }
            else
            {
                // Narrow windows remain usable; put the supply inspector behind a toggle.
                if (PlannerButton("inspector.toggle",
                    _showFactoryCapacityInspector ? "Hide Capacity & Supply" : "Show Capacity & Supply",
                    GUILayout.Height(28f)))
                    _showFactoryCapacityInspector = !_showFactoryCapacityInspector;
                if (_showFactoryCapacityInspector) DrawPlannerCapacityDetails(row);
            }
        }

        /// <summary>
        /// Draws nothing when there is no production factory or the row id is unknown; the card is
        /// not begun yet, so layout stays balanced. Otherwise it syncs _selectedFactoryIndex to
        /// this factory and picks one body: construction status, building controls, equipment
        /// purchase or installed equipment.
        /// </summary>
        private void DrawPlannerAircraftDetails(FactoryPlannerRow row)
        {
            var selected = _productionFactory?.GetFactory(row.Id);
            if (selected == null || _productionFactory == null) return;
            _selectedFactoryIndex = _productionFactory.Factories.ToList().FindIndex(f => f.FactoryId == row.Id);
            var equipment = _productionFactory.GetEquipmentForFactory(row.Id);

            BeginModernCard(false);
            // A spare-part share changes operating MD, not physical capacity;
            // keep it prominent without misrepresenting the selected product.
            if (!selected.IsUnderConstruction && _factoryPlannerDetailTab == 0)
            {
                var requested = DrawFactoryPartsAllocation("aircraft.parts-share",
                    selected.PartsAllocationPercent, selected.AvailableManDays);
                // Only a changed percentage is written, so an untouched control does not call the
                // setter every frame.
                if (requested != selected.PartsAllocationPercent)
                {
                    _productionFactory.SetPartsAllocationPercent(selected.FactoryId, requested);
                    _factoryPlannerRefreshAt = 0f;
                }
            }

            if (selected.IsUnderConstruction)
            {
                DrawWrappedFactoryStatus(string.Format(
                    "Under construction · {0} months remaining. Production starts after building completion and equipment installation.",
                    selected.ConstructionMonthsRemaining));
            }
            else if (_factoryPlannerDetailTab == 1)
            {
                DrawFactoryBuildingControls(selected);
                // Selling is only offered on the building tab and only when the factory has no
                // equipment installed.
                if (equipment == null && PlannerDangerButton("aircraft.sell", "Sell Empty Factory", GUILayout.Height(28f)))
                {
                    // A failed sale leaves _factoryActionMessage and the refresh time unchanged;
                    // only a successful one books the disposal at the returned price.
                    if (_productionFactory.TrySellFactory(selected.FactoryId, out var salePrice, out var message))
                    {
                        BookBuildingDisposal(false, selected.FactoryId, salePrice);
                        _factoryActionMessage = message;
                        _factoryPlannerRefreshAt = 0f;
                    }
                }
            }
            else if (equipment == null)
            {
                DrawFactoryEquipmentPurchase(selected);
            }
            else
            {
                DrawModernInfoRow("Aircraft Type", ResolveAircraftDesignName(equipment.DesignId), 210f);
                DrawFactoryAutomationChoice("aircraft.automation", (int)equipment.AutomationTier, true);
                // A design with no parts group uses its own design id as its group, so it keeps a
                // parts stock of its own.
                var partsGroup = _airframePartsGroups.GetGroupId(equipment.DesignId) ?? equipment.DesignId;
                DrawAircraftStockTargets(equipment.DesignId, partsGroup);
                DrawInstalledFactoryEquipment(selected, equipment, true);

                // A second independent tab tree for the selected aircraft has
                // no remaining useful role.
                if (_factoryViewTab == 1)
                {
                    _factoryPlannerTab = 3;
                    _factoryViewTab = 0;
                }
            }

            // The action message stays on screen on later frames as long as the field holds text.
            if (!string.IsNullOrWhiteSpace(_factoryActionMessage)) DrawWrappedFactoryStatus(_factoryActionMessage);
            EndModernCard();
        }

        /// <summary>
        /// Both inputs are drawn first, and each already writes a valid edit on its own. Apply is
        /// enabled only when both texts parse. It re-parses them and writes the parts reserve in
        /// every case, but rewrites the aircraft limit only when one already exists.
        /// </summary>
        private void DrawAircraftStockTargets(string designId, string group)
        {
            var designLimitEdited = DrawAircraftStockLimit(designId);
            var partsEdited = DrawAirframePartsTarget(group);
            // GUI.enabled is restored from the caller's value so that these buttons never switch
            // on controls the caller had disabled.
            var previousEnabled = GUI.enabled;
            GUILayout.BeginHorizontal();
            GUI.enabled = previousEnabled && designLimitEdited && partsEdited;
            if (PlannerPrimaryButton("aircraft.stock.apply", "Apply Stock Targets"))
            {
                // Both drafts exist here: the button is enabled only when both draw methods
                // returned true, and each creates its draft before returning true.
                TryParseStockTarget(_aircraftStockLimitDrafts[designId].Text, out var designLimit);
                TryParseStockTarget(_airframePartsTargetDrafts["airframe:" + group].Text, out var shared);
                if (_productionFactory.GetAircraftStockTarget(designId).HasValue)
                {
                    _productionFactory.SetAircraftStockTarget(designId, designLimit);
                    _aircraftStockLimitDrafts[designId].SourceTarget = designLimit;
                }
                _airframeSparePartStockTargets[group] = shared;
                _airframePartsTargetDrafts["airframe:" + group].SourceTarget = shared;
                _factoryPlannerRefreshAt = 0f;
            }
            // Remove is enabled only while a saved aircraft limit exists.
            var designHasLimit = _productionFactory.GetAircraftStockTarget(designId).HasValue;
            GUI.enabled = previousEnabled && designHasLimit;
            if (PlannerButton("aircraft.stock.clear", "Remove Aircraft Limit"))
            {
                _productionFactory.ClearAircraftStockTarget(designId);
                _aircraftStockLimitDrafts[designId].SourceTarget = null;
                _factoryPlannerRefreshAt = 0f;
            }
            GUI.enabled = previousEnabled;
            GUILayout.EndHorizontal();
            // A group with no stored reserve is shown as 0.
            var sharedTarget = _airframeSparePartStockTargets.TryGetValue(group, out var sharedValue) ? sharedValue : 0;
            var limit = _productionFactory.GetAircraftStockTarget(designId);
            // Reads, for example, as 4 aircraft against a limit of 10, or against "unlimited" when
            // no limit is saved, followed by group part units against the shared reserve.
            DrawWrappedFactoryStatus("Stock: " +
                FormatUiInteger(_productionFactory.GetWarehouseUnits(designId)) + " aircraft / " +
                (limit.HasValue ? FormatUiInteger(limit.Value) : "unlimited") + " · " +
                FormatUiInteger(_productionFactory.GetAirframeSparePartUnits(group)) + " parts / " +
                FormatUiInteger(sharedTarget) + ".");
            DrawWrappedFactoryStatus("Targets apply across all plants producing this aircraft type or compatible parts. Valid edits apply immediately everywhere. Parts reserves are shared by compatible types, not a monthly output target.");
            DrawWrappedFactoryStatus("Zero pauses new aircraft work; withdrawals automatically restart replenishment.");
        }

        /// <summary>
        /// Returns false at once without a production factory. The draft is rebuilt whenever the
        /// saved limit differs from its SourceTarget, so a change made elsewhere replaces typed
        /// text; no saved limit shows as "0". The return value reports whether the current text
        /// parses, and the Apply button depends on it.
        /// </summary>
        private bool DrawAircraftStockLimit(string designId)
        {
            if (_productionFactory == null) return false;
            var saved = _productionFactory.GetAircraftStockTarget(designId);
            if (!_aircraftStockLimitDrafts.TryGetValue(designId, out var draft) ||
                draft.SourceTarget != saved)
            {
                draft = new AircraftStockLimitDraft
                {
                    SourceTarget = saved,
                    Text = (saved ?? 0).ToString(CultureInfo.InvariantCulture)
                };
                _aircraftStockLimitDrafts[designId] = draft;
            }

            // Edits are detected by comparing the text before and after drawing, so a write
            // happens only on the frame the text changes, and only while GUI is enabled.
            var beforeDraft = draft.Text;
            draft.Text = DrawStockTargetInput("aircraft.stock-target",
                "Shared Aircraft Stock Limit", designId, draft.Text);
            var editBaseline = StockTargetEditBaseline("aircraft.stock-target", designId, saved);
            var valid = TryParseStockTarget(draft.Text, out var parsed);
            if (GUI.enabled && valid && beforeDraft != draft.Text)
            {
                // Example: with a saved limit of 5, typing "12" writes 12 at once and sets
                // SourceTarget to 12. The saved value then matches on the next frame, and the
                // typed text is not replaced.
                _productionFactory.SetAircraftStockTarget(designId, parsed);
                draft.SourceTarget = parsed;
                _factoryPlannerRefreshAt = 0f;
            }
            else if (GUI.enabled && !valid && beforeDraft != draft.Text)
            {
                // Text that fails to parse is never saved. The limit goes back to the value
                // StockTargetEditBaseline returns for this input, or is removed when that value is
                // null, while the invalid text stays in the box with the error below it.
                if (editBaseline.HasValue) _productionFactory.SetAircraftStockTarget(designId, editBaseline.Value);
                else _productionFactory.ClearAircraftStockTarget(designId);
                draft.SourceTarget = editBaseline;
                _factoryPlannerRefreshAt = 0f;
            }
            if (!valid)
                DrawError("Stock limits must be whole numbers from 0 to 2 147 483 647.");
            return valid;
        }

        /// <summary>
        /// Uses the same draft cycle as the aircraft limit, but the value lives in
        /// _airframeSparePartStockTargets under the group, and the draft key is prefixed
        /// "airframe:". A missing target counts as 0.
        /// </summary>
        private bool DrawAirframePartsTarget(string group)
        {
            var target = _airframeSparePartStockTargets.TryGetValue(group, out var t) ? t : 0;
            var key = "airframe:" + group;
            var inputKey = "aircraft.parts";
            if (!_airframePartsTargetDrafts.TryGetValue(key, out var draft) || draft.SourceTarget != target)
            {
                draft = new AirframePartsTargetDraft
                {
                    SourceTarget = target,
                    Text = target.ToString(CultureInfo.InvariantCulture)
                };
                _airframePartsTargetDrafts[key] = draft;
            }
            var before = draft.Text;
            draft.Text = DrawStockTargetInput(inputKey + "-target",
                "Shared Airframe Parts Target", group, draft.Text);
            // A null baseline becomes 0, so invalid text at worst sets the reserve to 0 and never
            // removes the group's entry.
            var editBaseline = StockTargetEditBaseline(inputKey + "-target", group, target) ?? 0;
            var valid = TryParseStockTarget(draft.Text, out var parsed);
            if (GUI.enabled && valid && before != draft.Text)
            {
                _airframeSparePartStockTargets[group] = parsed;
                draft.SourceTarget = parsed;
                _factoryPlannerRefreshAt = 0f;
            }
            else if (GUI.enabled && !valid && before != draft.Text)
            {
                _airframeSparePartStockTargets[group] = editBaseline;
                draft.SourceTarget = editBaseline;
                _factoryPlannerRefreshAt = 0f;
            }
            if (!valid)
                DrawError("Stock targets must be whole numbers from 0 to 2 147 483 647.");
            return valid;
        }


        /// <summary>
        /// Compares physical building capacity with staffed capacity and last month's measured
        /// split. A supply card follows: exact engine stock, shared parts and replacement demand
        /// for an engine plant, or stock and a short parts forecast for an aircraft factory.
        /// </summary>
        private void DrawPlannerCapacityDetails(FactoryPlannerRow row)
        {
            BeginModernCard(false);
            DrawModernSectionHeader("Capacity Allocation", "Actual last-month work; current settings are not a production guarantee.");
            DrawModernInfoRow("Physical building", FormatUiNumber(row.PhysicalMD, "0") + " MD/month", 210f);
            DrawModernInfoRow("Current staffed capacity", FormatUiNumber(row.AvailableMD, "0") + " MD/month", 210f);
            if (row.HasMeasuredAllocation)
            {
                DrawModernInfoRow("New production", FormatUiNumber(row.ProductionMD.Value, "0.0") + " MD", 210f);
                DrawModernInfoRow("Parts / support", FormatUiNumber(row.SupportMD.Value, "0.0") + " MD", 210f);
                // Unused capacity is derived, not stored: for example, 1200 MD physical with a
                // free fraction of 0.25 shows 300.0 MD.
                DrawModernInfoRow("Unused physical capacity", FormatUiNumber(row.PhysicalMD * row.FreeFraction, "0.0") + " MD", 210f);
                DrawPlannerAllocationBar(GUILayoutUtility.GetRect(100, 18, GUILayout.ExpandWidth(true)), row);
            }
            else
            {
                GUILayout.Label("No per-plant measured work yet. Allocation appears when this factory reports work; missing data is not treated as zero production.");
            }
            GUILayout.Label("Automation reduces work per product; it does not increase the building's physical MD capacity.", ModernStyle("WT Muted Label"));
            EndModernCard();

            if (row.IsEngine)
            {
                var plant = _engineManufacturing.Sites.FirstOrDefault(p => p.SiteId == row.Id);
                var catalog = BuildEngineManufacturingCatalog();
                // The engine card is skipped when the site is gone or its engine design is not in
                // the catalog built here.
                if (plant != null && catalog.TryGetValue(plant.EngineDesignId, out var engine))
                {
                    BeginModernCard(false);
                    DrawModernSectionHeader("Engine Supply", "Exact engines and shared parts are separate stocks.");
                    DrawModernInfoRow("Whole engines in stock", FormatUiInteger(_engineManufacturing.GetEngineUnits(engine.EngineDesignId)), 210f);
                    DrawModernInfoRow("Shared engine parts", FormatUiInteger(_engineManufacturing.GetPartUnits(engine.PartsGroupId)), 210f);
                    // Sums ReplacementEngines over all fleet service-demand entries for this
                    // engine design at the current date.
                    DrawModernInfoRow("Required replacements", FormatUiInteger(_fleet.GetEngineServiceDemand(_currentDate, null)
                        .Where(d => d.EngineDesignId == engine.EngineDesignId).Sum(d => d.ReplacementEngines)), 210f);
                    EndModernCard();
                }
            }
            else
            {
                var equipment = _productionFactory?.GetEquipmentForFactory(row.Id);
                // These early returns come after the capacity card is closed, so they leave the
                // layout balanced.
                if (equipment == null) return;
                var type = _savedAircraftDesigns.FirstOrDefault(d => d.CatalogItem.DesignId == equipment.DesignId);
                if (type == null) return;
                BeginModernCard(false);
                DrawModernSectionHeader("Supply & Support", "Selected-type forecast; inventories are shared. Not demand allocated to this plant.");
                // The aircraft design's EngineResearchId is used as the engine design id for the
                // stock lookup.
                DrawModernInfoRow("Engine stock", FormatUiInteger(_engineManufacturing.GetEngineUnits(type.EngineResearchId)), 210f);
                var selectedGroup = _airframePartsGroups.GetGroupId(equipment.DesignId) ?? equipment.DesignId;
                DrawModernInfoRow("Shared airframe parts", FormatUiInteger(_productionFactory.GetAirframeSparePartUnits(selectedGroup)), 210f);
                // One row per forecast point, labelled with its month.
                foreach (var point in _fleet.GetSupportForecast(equipment.DesignId, _currentDate, 3))
                    DrawModernInfoRow(FormatFleetMonth(point.MonthIndex), point.AirframeSpareParts + " airframe parts due", 210f);
                EndModernCard();
            }
        }

        /// <summary>
        /// Draws nothing when _lastEngineManufacturingReport is null; otherwise it shows
        /// network-wide totals from that report.
        /// </summary>
        private void DrawPlannerMotorReport()
        {
            var report = _lastEngineManufacturingReport;
            if (report == null) return;
            DrawModernSectionHeader("Motor Network — Last Month", "Aggregate accounting, not the selected plant's profit.");
            DrawModernInfoRow("Completed motors / parts", string.Format("{0} / {1}", report.CompletedEngines, report.CompletedParts), 210f);
            DrawModernInfoRow("Worked", FormatUiNumber(report.UsedManDays, "0.0") + " MD", 210f);
            DrawModernInfoRow("Total manufacturing expenses", FormatCurrency(report.TotalExpenses), 210f);
        }

        /// <summary>
        /// Summary cards total complete units per kind. A filter tab follows, then a table with one
        /// row per warehouse item, sorted by kind and then by name. The column shares add up to
        /// exactly 1.0 of the width.
        /// </summary>
        private void DrawFactoryWarehouseOverview(float width)
        {
            DrawModernSectionHeader("Warehouses", "Each type or engine shows its complete units and spare parts together. Versions with the same parts group share one inventory.");
            var rows = BuildFactoryWarehouseRows();
            GUILayout.BeginHorizontal();
            foreach (var category in new[] { "Aircraft", "Engines" })
            {
                BeginModernCard(false);
                GUILayout.Label(category, ModernStyle("WT Muted Label"));
                GUILayout.Label(FormatUiInteger(rows.Where(r => r.Kind == category).Sum(r => r.Units)) + " complete units", ModernStyle("WT Card Header"));
                EndModernCard();
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            // The stored filter is clamped to 0–2 before use, so an out-of-range value cannot
            // index past the three tabs.
            _factoryWarehouseFilter = DrawPlannerTabs("warehouses", Mathf.Clamp(_factoryWarehouseFilter, 0, 2),
                new[] { "All", "Aircraft", "Engines" }, 0f);
            GUILayout.EndHorizontal();
            // Index 0 maps to an empty string, which the row query below treats as showing every
            // kind.
            var filter = new[] { "", "Aircraft", "Engines" }[_factoryWarehouseFilter];
            GUILayout.BeginHorizontal(ModernStyle("WT Table Header"));
            ColumnCell("Type / engine", 0.24f);
            ColumnCell("Kind", 0.08f);
            ColumnCell("Complete units", 0.10f);
            ColumnCell("Stock limit", 0.12f);
            ColumnCell("Spare parts", 0.10f);
            ColumnCell("Parts reserve", 0.12f);
            ColumnCell("Shared parts group", 0.24f);
            GUILayout.EndHorizontal();
            var visibleRows = rows
                .Where(r => string.IsNullOrEmpty(filter) || r.Kind == filter)
                .OrderBy(r => r.Kind).ThenBy(r => r.Name)
                .ToArray();
            foreach (var warehouseRow in visibleRows)
            {
                GUILayout.BeginHorizontal(ModernStyle("WT Card"));
                // Name and unit cells open the item's warehouse history, while the spare-parts
                // cell opens the parts item's history under a " · spare parts" title.
                NameCell(warehouseRow.Name, 0.24f, warehouseRow.ItemId, warehouseRow.Name);
                ColumnCell(warehouseRow.Kind, 0.08f);
                NameCell(FormatUiInteger(warehouseRow.Units), 0.10f, warehouseRow.ItemId, warehouseRow.Name);
                ColumnCell(warehouseRow.StockTarget.HasValue ? FormatUiInteger(warehouseRow.StockTarget.Value) : "—", 0.12f);
                NameCell(FormatUiInteger(warehouseRow.Parts), 0.10f, warehouseRow.PartsItemId, warehouseRow.Name + " · spare parts");
                ColumnCell(FormatUiInteger(warehouseRow.PartsReserve), 0.12f);
                ColumnCell(warehouseRow.PartsGroup, 0.24f);
                GUILayout.EndHorizontal();
            }
            // The empty-state label appears when the filter leaves no rows, or when no rows exist
            // at all.
            if (visibleRows.Length == 0)
                GUILayout.Label("No stock or approved products in this section yet.");
            GUILayout.Label("Production and reserve targets are configured at the factory. Compatible versions display the same shared parts quantity; do not add their rows together.", ModernStyle("WT Muted Label"));

            // Columns take a share of the panel width, less the 5 px gap the planner table uses.
            void ColumnCell(string text, float share) => GUILayout.Label(text, GUILayout.Width(width * share - 5f));

            // A name or quantity cell opens the warehouse history of its stock item.
            void NameCell(string text, float share, string itemId, string title)
            {
                // Each cell is its share of the width minus 5 px; at 1000 px, the name column is
                // 235 px wide.
                if (GUILayout.Button(text, GUILayout.Width(width * share - 5f)))
                {
                    OpenWarehouseHistory(itemId, title);
                }
            }
        }

    }
}
