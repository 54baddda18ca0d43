/*
 * Connects one shared inventory journal to the engine manufacturing and aircraft production
 * components, seeds it with the current stock as opening balances, and checks those balances
 * against the stock the components hold. Every tracked item is identified by a prefixed string key
 * (motor-engine:, motor-part:, airframe-spare-part:, aircraft:) that seeding, validation and the
 * journal screen all share. The journal then feeds a cached warehouse history report, a
 * first-month lookup that combines design development years with recorded movements, and an
 * immediate-mode GUI screen. The screen keeps its selection, range, month, tab, filter, page and
 * scroll state in fields that persist across GUI calls, and it resets paging whenever any of them
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;
using UnityEngine;

namespace GalviVo.Game.Launch;

public sealed partial class GalviVoLaunchRunner
{
    /// <summary>
    /// Must run before later stock changes are recorded. The journal gets the current month and is
    /// handed to both producers, then every present stock is seeded at its current count so later
    /// movements start from a known balance. Validation at the end compares the seeded balances
    /// with a fresh read of the same stocks.
    /// </summary>
    private void AttachInventoryJournal()
    {
        _inventoryJournal.MonthIndex = _elapsedMonths;
        _engineManufacturing.InventoryJournal = _inventoryJournal;
        // The production factory is optional. When it is null, airframe spare parts and aircraft
        // are not attached, seeded or validated, and only engine stocks are tracked.
        if (_productionFactory != null) _productionFactory.InventoryJournal = _inventoryJournal;
        // Each stock is seeded as an opening balance with its one opening movement row. A missing
        // cost basis seeds a value of 0.
        foreach (var stock in _engineManufacturing.EngineStock)
            _inventoryJournal.SeedOpening(
                "motor-engine:" + stock.Key,
                stock.Value,
                _engineManufacturing.EngineStockCostBasis.TryGetValue(stock.Key, out var engineValue)
                    ? engineValue
                    : 0.0);
        foreach (var stock in _engineManufacturing.PartStock)
            _inventoryJournal.SeedOpening(
                "motor-part:" + stock.Key,
                stock.Value,
                _engineManufacturing.PartStockCostBasis.TryGetValue(stock.Key, out var partValue)
                    ? partValue
                    : 0.0);
        if (_productionFactory != null)
        {
            foreach (var stock in _productionFactory.GetSupportInventorySnapshot())
                _inventoryJournal.SeedOpening(
                    "airframe-spare-part:" + stock.DesignId,
                    stock.AirframeSpareParts,
                    stock.TotalCostBasis.GetValueOrDefault());
            // The catalog includes drafts and designs that are not actively developed, so aircraft
            // of any saved design can be valued. Entries whose key starts with aircraft-wip: are
            // excluded, so only the remaining aircraft entries get an opening balance.
            var catalog = BuildProductionCatalog(activeDevelopedOnly: false, includeDrafts: true);
            foreach (var value in _productionFactory.GetAircraftInventoryValueEntries(catalog)
                .Where(entry => !entry.Key.StartsWith("aircraft-wip:", StringComparison.Ordinal)))
                _inventoryJournal.SeedOpening(
                    "aircraft:" + value.Key,
                    value.Value.Units,
                    value.Value.TotalValue);
        }
        ValidateInventoryJournal();
    }

    private void ValidateInventoryJournal()
    {
        // Observed unit counts use the same key prefixes as seeding, so the journal can match each
        // key to its own balance. Dictionary.Add throws if two stocks produce the same key.
        var observed = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var stock in _engineManufacturing.EngineStock)
            observed.Add("motor-engine:" + stock.Key, stock.Value);
        foreach (var stock in _engineManufacturing.PartStock)
            observed.Add("motor-part:" + stock.Key, stock.Value);
        if (_productionFactory != null)
        {
            foreach (var stock in _productionFactory.GetSupportInventorySnapshot())
                observed.Add("airframe-spare-part:" + stock.DesignId, stock.AirframeSpareParts);
            foreach (var stock in _productionFactory.WarehouseUnitsByDesign)
                observed.Add("aircraft:" + stock.Key, stock.Value);
        }
        // The whole map is handed to the journal in one call, and the journal decides what a
        // mismatch does.
        _inventoryJournal.ValidateBalances(observed);
    }

    /// <summary>
    /// Rebuilds the report only when something it depends on has changed, and otherwise returns the
    /// last one. The cache holds a single report, so switching back and forth between items or
    /// ranges rebuilds it every time.
    /// </summary>
    private WarehouseHistoryReport BuildWarehouseHistory(string itemId, int startMonth, int endMonth)
    {
        // The cache is stale when there is no report yet, when the journal object was replaced
        // (checked by reference), when the journal's Revision differs from the one stored at build
        // time, or when the item or month range differs. Example: asking again for the same item
        // and range after Revision has changed triggers a rebuild.
        if (_warehouseHistoryCache == null
            || !ReferenceEquals(_warehouseHistoryCacheJournal, _inventoryJournal)
            || _warehouseHistoryCacheRevision != _inventoryJournal.Revision
            || _warehouseHistoryCache.ItemId != itemId
            || _warehouseHistoryCache.StartMonth != startMonth
            || _warehouseHistoryCache.EndMonth != endMonth)
        {
            _warehouseHistoryCache = WarehouseHistory.Build(
                _inventoryJournal,
                itemId,
                startMonth,
                endMonth);
            // The journal reference and revision are stored after the build, so the next call can
            // tell whether this report still matches the journal.
            _warehouseHistoryCacheJournal = _inventoryJournal;
            _warehouseHistoryCacheRevision = _inventoryJournal.Revision;
        }
        return _warehouseHistoryCache;
    }

    /// <summary>
    /// Finds the earliest month index from which the item's warehouse history should start. That
    /// month is the earlier of two candidates: the month the item's design (or the earliest design
    /// in its parts group) began development, and the item's first journal movement. It is never
    /// later than the current month.
    /// </summary>
    private int GetWarehouseItemFirstMonth(string itemId)
    {
        // The text after the first colon is the public design or research id. With no colon,
        // IndexOf gives -1, so the whole string is used.
        var separator = itemId.IndexOf(':');
        var publicId = itemId.Substring(separator + 1);
        // Aircraft and engines match one saved design by id. Spare parts match every saved design
        // whose parts group id (or its own id, when it has no group) equals the public id, and
        // take the earliest year. The int? cast makes Min return null on no match instead of
        // throwing, and unknown kinds also yield null.
        int? publicDevelopmentYear = WarehouseHistory.GetKind(itemId) switch
        {
            WarehouseItemKind.Aircraft => _savedAircraftDesigns
                .FirstOrDefault(design => design.CatalogItem.DesignId == publicId)
                ?.VariantDevelopmentStartedYear,
            WarehouseItemKind.Engine => _savedEngines
                .FirstOrDefault(engine => engine.ResearchId == publicId)
                ?.VariantDevelopmentStartedYear,
            WarehouseItemKind.SpareParts => itemId.StartsWith("motor-part:", StringComparison.Ordinal)
                ? _savedEngines
                    .Where(engine =>
                        (_enginePartsGroups.GetGroupId(engine.ResearchId) ?? engine.ResearchId) == publicId)
                    .Min(engine => (int?)engine.VariantDevelopmentStartedYear)
                : _savedAircraftDesigns
                    .Where(design =>
                        (_airframePartsGroups.GetGroupId(design.CatalogItem.DesignId)
                            ?? design.CatalogItem.DesignId) == publicId)
                    .Min(design => (int?)design.VariantDevelopmentStartedYear),
            _ => null
        };
        // The date of month index 0, found by stepping back the elapsed months from the current
        // date.
        var monthZeroDate = _currentDate.AddMonths(-_elapsedMonths);
        // Converts the development year to the month index of January of that year, relative to
        // month zero. Example: with month zero at March 1950 and year 1952, the result is (1952 −
        // 1950) × 12 − 3 + 1 = 22, which is January 1952. Years before month zero clamp to 0, and
        // with no year the current month is used.
        var designFirstMonth = publicDevelopmentYear.HasValue
            ? Math.Max(0, (publicDevelopmentYear.Value - monthZeroDate.Year) * 12 - monthZeroDate.Month + 1)
            : _elapsedMonths;
        // The earliest month with a recorded movement for this item. When there is none,
        // DefaultIfEmpty supplies the current month so Min does not throw.
        var firstActivity = _inventoryJournal.Movements
            .Where(movement => movement.ItemId == itemId)
            .Select(movement => movement.MonthIndex)
            .DefaultIfEmpty(_elapsedMonths)
            .Min();
        // Taking the minimum of all three keeps the result between 0 and the current month.
        // Example: design month 22, first movement 30 and elapsed 40 give 22.
        return Math.Min(_elapsedMonths, Math.Min(designFirstMonth, firstActivity));
    }

    /// <summary>
    /// Runs action with context set as the journal's current context. It then restores the previous
    /// context even if action throws, so nested calls unwind back to the outer context.
    /// </summary>
    private static T WithInventoryContext<T>(
        InventoryJournal journal, InventoryContext context, Func<T> action)
    {
        var previous = journal.CurrentContext;
        journal.CurrentContext = context;
        try { return action(); }
        finally { journal.CurrentContext = previous; }
    }

    /// <summary>
    /// Opens the journal screen on one item with a clean view: no selected row, first page, top
    /// scroll, all months and empty detail filters.
    /// </summary>
    private void ShowInventoryForItem(string itemId)
    {
        _inventorySelectedItem = itemId;
        _inventorySelectedMovement = -1;
        _inventoryPage = 0;
        _inventoryScroll = Vector2.zero;
        _inventoryMonth = -1;
        _inventoryDesignFilter = _inventoryContractFilter =
            _inventorySourceFilter = _inventoryReasonFilter = string.Empty;
        _myMachinesSubTab = 2;
        _showInventoryJournal = true;
    }

    /// <summary>
    /// Draws the journal screen with Unity's immediate-mode GUI, so it runs on every GUI event and
    /// all view state lives in fields. The item, range and month are resolved first, the balance
    /// card is computed from them, and only then are the detail tabs and filters drawn.
    /// </summary>
    private void DrawInventoryJournal()
    {
        DrawModernSectionHeader(
            "Inventory Journal",
            "Exact stock movements, service demand and production decisions");

        // A negative first tracked month means nothing has been recorded yet, and the screen stops
        // with a message.
        var firstMonth = _inventoryJournal.FirstTrackedMonth;
        if (firstMonth < 0)
        {
            GUILayout.Label("Inventory tracking has not started yet.");
            return;
        }
        GUILayout.Label(
            "Detailed tracking begins " + InventoryMonthLabel(firstMonth)
            + " at the recorded opening balance. Earlier activity is not reconstructed. "
            + "Older monthly totals may remain in financial reports.");

        // Items are sorted by display label. The selection is stored as an id and its index is
        // looked up again on each call, so it follows the item if the order changes.
        var itemIds = _inventoryJournal.ItemIds
            .OrderBy(InventoryItemLabel)
            .ToArray();
        if (itemIds.Length == 0)
        {
            GUILayout.Label("No tracked inventory items yet.");
            return;
        }
        // If the stored item is no longer present, or none was set yet, the first item is
        // selected.
        var itemIndex = Array.IndexOf(itemIds, _inventorySelectedItem);
        if (itemIndex < 0)
        {
            itemIndex = 0;
            _inventorySelectedItem = itemIds[0];
        }
        // A snapshot of all view settings, taken before any control runs. It is compared after the
        // filters are drawn to detect a change during this call.
        var filterSignature = string.Format(
            "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
            _inventorySelectedItem, _inventoryRange, _inventoryMonth, _inventoryTab,
            _inventoryDesignFilter, _inventoryContractFilter,
            _inventorySourceFilter, _inventoryReasonFilter);

        GUILayout.BeginHorizontal();
        // Wraps around, and adding the length before the modulo avoids a negative index. Example
        // with 3 items: from index 0, (0 + 3 − 1) % 3 = 2, the last item.
        if (GUILayout.Button("Previous item", GUILayout.Width(110f)))
            itemIndex = (itemIndex + itemIds.Length - 1) % itemIds.Length;
        GUILayout.Label(
            InventoryItemLabel(itemIds[itemIndex]),
            new GUIStyle(GUI.skin.label) { wordWrap = true });
        if (GUILayout.Button("Next item", GUILayout.Width(90f)))
            itemIndex = (itemIndex + 1) % itemIds.Length;
        GUILayout.EndHorizontal();
        _inventorySelectedItem = itemIds[itemIndex];
        GUILayout.Label($"Item {itemIndex + 1}/{itemIds.Length} · {_inventorySelectedItem}");

        _inventoryRange = GUILayout.Toolbar(
            _inventoryRange, new[] { "Last 12 months", "All tracked months" });
        // The last 12 months cover the current month and the 11 before it, but never start before
        // tracking did. Example: elapsed 30 and first tracked month 5 give months 19 to 30.
        var startMonth = _inventoryRange == 0
            ? Math.Max(firstMonth, _elapsedMonths - 11)
            : firstMonth;
        // A value of -1 means all months. A specific month is clamped into the current range, for
        // example after switching from all tracked months to the last 12.
        if (_inventoryMonth >= 0)
            _inventoryMonth = Math.Max(startMonth, Math.Min(_elapsedMonths, _inventoryMonth));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("All months", GUILayout.Width(100f)))
            _inventoryMonth = -1;
        // From all months this steps to the latest month; otherwise it moves back one month but
        // not past the range start.
        if (GUILayout.Button("< Month", GUILayout.Width(85f)))
            _inventoryMonth = _inventoryMonth < 0
                ? _elapsedMonths
                : Math.Max(startMonth, _inventoryMonth - 1);
        GUILayout.Label(
            _inventoryMonth < 0
                ? InventoryMonthLabel(startMonth) + " – "
                    + InventoryMonthLabel(_elapsedMonths)
                : InventoryMonthLabel(_inventoryMonth));
        // From all months this jumps to the start of the range; otherwise it moves forward one
        // month but not past the current month.
        if (GUILayout.Button("Month >", GUILayout.Width(85f)))
            _inventoryMonth = _inventoryMonth < 0
                ? startMonth
                : Math.Min(_elapsedMonths, _inventoryMonth + 1);
        GUILayout.EndHorizontal();
        // When a single month is selected, the range is that one month.
        var fromMonth = _inventoryMonth < 0 ? startMonth : _inventoryMonth;
        var toMonth = _inventoryMonth < 0 ? _elapsedMonths : _inventoryMonth;

        // Opening comes from the first month's balance and closing from the last month's, so the
        // card spans the whole selected range.
        var opening = _inventoryJournal.GetBalance(_inventorySelectedItem, fromMonth);
        var closing = _inventoryJournal.GetBalance(_inventorySelectedItem, toMonth);
        var rangeMovements = _inventoryJournal.Movements
            .Where(movement =>
                movement.ItemId == _inventorySelectedItem
                && movement.MonthIndex >= fromMonth
                && movement.MonthIndex <= toMonth)
            .ToArray();
        // Receipts and issues are summed as long so large totals do not overflow int, and issues
        // are shown as positive numbers.
        var receiptUnits = rangeMovements.Where(m => m.Change > 0).Sum(m => (long)m.Change);
        var issueUnits = rangeMovements.Where(m => m.Change < 0).Sum(m => (long)-m.Change);
        BeginModernCard();
        GUILayout.Label(
            $"Opening {opening.Opening:N0} + receipts {receiptUnits:N0} − issues {issueUnits:N0} "
            + $"= closing {closing.Closing:N0}");
        GUILayout.Label(
            "Balance covers the selected item and months. Detail filters below "
            + "do not change this stock balance.");
        EndModernCard();

        _inventoryTab = GUILayout.Toolbar(
            _inventoryTab,
            new[] { "Stock movements", "Service demand / actual", "Production decisions" });
        _inventoryDesignFilter = InventoryFilter("Aircraft design / name", _inventoryDesignFilter);
        _inventoryContractFilter = InventoryFilter("Contract", _inventoryContractFilter);
        _inventorySourceFilter = InventoryFilter("Factory / source ID", _inventorySourceFilter);
        _inventoryReasonFilter = InventoryFilter("Reason", _inventoryReasonFilter);
        if (GUILayout.Button("Clear detail filters"))
            _inventoryDesignFilter = _inventoryContractFilter =
                _inventorySourceFilter = _inventoryReasonFilter = string.Empty;
        var updatedFilterSignature = string.Format(
            "{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
            _inventorySelectedItem, _inventoryRange, _inventoryMonth, _inventoryTab,
            _inventoryDesignFilter, _inventoryContractFilter,
            _inventorySourceFilter, _inventoryReasonFilter);
        // Any change in item, range, month, tab or filter resets the view to the first page, top
        // scroll and no selected row.
        if (filterSignature != updatedFilterSignature)
        {
            _inventoryPage = 0;
            _inventoryScroll = Vector2.zero;
            _inventorySelectedMovement = -1;
        }

        if (_inventoryTab == 0)
        {
            // The source filter matches the context's SourceId. The context may be null, which is
            // passed through as null.
            var filtered = _inventoryJournal.Movements
                .Where(movement =>
                    movement.ItemId == _inventorySelectedItem
                    && movement.MonthIndex >= fromMonth
                    && movement.MonthIndex <= toMonth
                    && InventoryFilterMatches(_inventoryDesignFilter, movement.Context?.DesignId)
                    && InventoryFilterMatches(_inventoryContractFilter, movement.Context?.ContractId)
                    && InventoryFilterMatches(_inventorySourceFilter, movement.Context?.SourceId)
                    && InventoryFilterMatches(_inventoryReasonFilter, movement.Reason))
                .OrderBy(movement => movement.Sequence)
                .ToArray();
            // Pagination is drawn from the full filtered count, and the rows for the current page
            // are taken by skipping page × InventoryPageSize.
            DrawInventoryPagination(filtered.Length);
            _inventoryScroll = GUILayout.BeginScrollView(
                _inventoryScroll, GUILayout.Height(420f));
            GUILayout.Label(
                "Chronological ledger · every row retains its actual stock before and after, "
                + "including when filters hide intervening rows.");
            foreach (var movement in filtered.Skip(_inventoryPage * InventoryPageSize).Take(InventoryPageSize))
            {
                BeginModernCard(_inventorySelectedMovement == movement.Sequence);
                // Clicking a row selects it by its Sequence, and clicking it again clears the
                // selection. The change format prints a sign, as in +5, -3 or 0.
                if (GUILayout.Button(
                    $"#{movement.Sequence} · {InventoryMonthLabel(movement.MonthIndex)} · "
                    + $"{InventoryReasonLabel(movement.Reason, movement.Context)} · {movement.Change:+#,0;-#,0;0}"))
                    _inventorySelectedMovement = _inventorySelectedMovement == movement.Sequence
                        ? -1
                        : movement.Sequence;
                GUILayout.Label(
                    $"Stock {movement.Before:N0} → {movement.After:N0} · "
                    + $"value {FormatCurrency(movement.Cost)}");
                // Only the selected row shows its full context.
                if (_inventorySelectedMovement == movement.Sequence)
                    DrawInventoryContext(movement.Context);
                EndModernCard();
            }
            if (filtered.Length == 0)
                GUILayout.Label("No stock movements match these filters.");
            GUILayout.EndScrollView();
        }
        else if (_inventoryTab == 1)
        {
            // For service events, the source filter matches the source id in the context.
            var filtered = _inventoryJournal.Services
                .Where(service =>
                    service.ItemId == _inventorySelectedItem
                    && service.MonthIndex >= fromMonth
                    && service.MonthIndex <= toMonth
                    && InventoryFilterMatches(
                        _inventoryDesignFilter, service.Context?.DesignId)
                    && InventoryFilterMatches(
                        _inventoryContractFilter, service.Context?.ContractId)
                    && InventoryFilterMatches(_inventorySourceFilter, service.Context?.SourceId)
                    && InventoryFilterMatches(_inventoryReasonFilter, service.Reason))
                .OrderBy(service => service.Sequence)
                .ToArray();
            DrawInventoryPagination(filtered.Length);
            // These totals cover every filtered service row, not just the current page.
            // Unfulfilled is requested minus fulfilled aircraft on each row, computed in long.
            GUILayout.Label(
                $"Filtered demand {filtered.Sum(service => (long)service.RequestedAircraft):N0} units · "
                + $"issued {filtered.Sum(service => (long)service.FulfilledAircraft):N0} units · "
                + $"unfulfilled {filtered.Sum(service => ((long)service.RequestedAircraft - service.FulfilledAircraft)):N0} units");
            GUILayout.Label(
                "Demand totals count service attempts, including repeated attempts in later months; "
                + "they are not unique aircraft or outstanding needs.");
            _inventoryScroll = GUILayout.BeginScrollView(
                _inventoryScroll, GUILayout.Height(420f));
            foreach (var service in filtered.Skip(_inventoryPage * InventoryPageSize).Take(InventoryPageSize))
            {
                BeginModernCard();
                GUILayout.Label(
                    $"#{service.Sequence} · {InventoryMonthLabel(service.MonthIndex)} · "
                    + InventoryReasonLabel(service.Reason, service.Context));
                // Units are requested aircraft times units per aircraft, multiplied as long.
                // Example: 4 aircraft × 12 units = 48 units.
                GUILayout.Label(
                    $"Requested {service.RequestedAircraft:N0} aircraft × "
                    + $"{service.UnitsPerAircraft:N0} units = "
                    + $"{(long)service.RequestedAircraft * service.UnitsPerAircraft:N0} units");
                GUILayout.Label(
                    $"Serviced {service.FulfilledAircraft:N0} aircraft · "
                    + $"actually issued {(long)service.FulfilledAircraft * service.UnitsPerAircraft:N0} · "
                    + $"waiting {service.RequestedAircraft - service.FulfilledAircraft:N0} aircraft");
                // Margin is revenue less consumed stock cost and service labour.
                GUILayout.Label(
                    "Actual service revenue " + FormatCurrency(service.Revenue)
                    + " · consumed stock cost " + FormatCurrency(service.ProductionCost)
                    + " · service labour " + FormatCurrency(service.ServiceLaborCost)
                    + " · margin "
                    + FormatCurrency(service.Revenue - service.ProductionCost - service.ServiceLaborCost));
                DrawInventoryContext(service.Context);
                EndModernCard();
            }
            if (filtered.Length == 0)
                GUILayout.Label("No service events match these filters.");
            GUILayout.EndScrollView();
        }
        else
        {
            GUILayout.Label(
                "Production decisions use factory/source and reason filters. "
                + "Aircraft design and contract filters apply to movements and service events.");
            // Decisions carry no design or contract, so only the source (site) and reason filters
            // apply here.
            var decisions = _inventoryJournal.Decisions
                .Where(decision =>
                    decision.ItemId == _inventorySelectedItem
                    && decision.MonthIndex >= fromMonth
                    && decision.MonthIndex <= toMonth
                    && InventoryFilterMatches(_inventorySourceFilter, decision.SiteId)
                    && InventoryFilterMatches(_inventoryReasonFilter, decision.Reason))
                .OrderBy(decision => decision.MonthIndex)
                .ToArray();
            // Decisions are ordered by month alone rather than by sequence. The page is then
            // sliced in the same way as on the other tabs.
            DrawInventoryPagination(decisions.Length);
            _inventoryScroll = GUILayout.BeginScrollView(
                _inventoryScroll, GUILayout.Height(420f));
            foreach (var decision in decisions.Skip(_inventoryPage * InventoryPageSize).Take(InventoryPageSize))
            {
                BeginModernCard();
                GUILayout.Label(
                    InventoryMonthLabel(decision.MonthIndex)
                    + " · factory/source "
                    + decision.SiteId);
                GUILayout.Label(
                    $"Stock at decision {decision.OpeningStock:N0} · target {decision.Target:N0} · "
                    + $"replenishment needed {decision.Requested:N0} · produced {decision.Produced:N0}");
                GUILayout.Label(
                    $"Allocation {decision.AllocationPercent}% · available capacity "
                    + $"{decision.AvailableManDays:N1} man-days");
                // The reason label is built with a null context, since decisions carry no context.
                GUILayout.Label(
                    InventoryReasonLabel(decision.Reason, null),
                    new GUIStyle(GUI.skin.label) { wordWrap = true });
                EndModernCard();
            }
            if (decisions.Length == 0)
                GUILayout.Label("No production decisions match these filters.");
            GUILayout.EndScrollView();
        }
    }
}
