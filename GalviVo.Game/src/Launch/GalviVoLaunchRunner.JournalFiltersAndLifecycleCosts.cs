/*
 * Draws part of the launch runner's IMGUI screens: the inventory journal's paging, filters and
 * entry labels, the lifecycle and engine-maintenance designer controls, per-hour ownership cost
 * previews, and lifecycle comparisons for civil and government contracts. The journal helpers
 * share the runner's page, scroll and filter fields, which persist between frames, so each draw
 * clamps or resets them before use. Cost previews combine lifecycle specifications, the fuel
 * market price for the current simulation month and service offers into per-flight-hour figures.
 * Parts-group lookups are preceded by RefreshPartsGroups so that group ids resolve against current
 * groupings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch;

public sealed partial class GalviVoLaunchRunner : MonoBehaviour
{
    /// <summary>
    /// Draws the previous/next controls and the record counter for a list of count entries, keeping
    /// _inventoryPage inside the valid range.
    /// </summary>
    private void DrawInventoryPagination(int count)
    {
        // Ceiling division with at least one page, so an empty list still shows page 1/1; with a
        // page size of 50, 51 records give (51 + 49) / 50 = 2 pages.
        int pageCount = Math.Max(1, (count + InventoryPageSize - 1) / InventoryPageSize);
        // Re-clamps the stored page every frame because the record count can shrink (for example
        // when a filter narrows the list), which would otherwise leave the page pointing past the
        // end.
        _inventoryPage = Math.Max(0, Math.Min(pageCount - 1, _inventoryPage));
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Previous page", GUILayout.Width(110)))
        {
            _inventoryPage = Math.Max(0, _inventoryPage - 1);
            // Resets the scroll so a newly selected page starts at its top.
            _inventoryScroll = Vector2.zero;
        }

        GUILayout.Label($"{count:N0} records · page {_inventoryPage + 1}/{pageCount}");
        if (GUILayout.Button("Next page", GUILayout.Width(100)))
        {
            _inventoryPage = Math.Min(pageCount - 1, _inventoryPage + 1);
            _inventoryScroll = Vector2.zero;
        }

        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Returns the edited text rather than storing it; the caller must assign the result back to
    /// its filter field or the typing is lost on the next frame.
    /// </summary>
    private static string InventoryFilter(string label, string value)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, GUILayout.Width(160));
        value = GUILayout.TextField(value);
        GUILayout.EndHorizontal();
        return value;
    }

    /// <summary>
    /// All three filters must pass. The design filter searches id and name together, so either can
    /// be typed. A null context has only empty text to search, so it matches only while every
    /// filter is blank.
    /// </summary>
    private bool InventoryContextMatches(InventoryContext? context) =>
        InventoryContains(
            context == null
                ? string.Empty
                : context.DesignId + " " + context.DesignName,
            _inventoryDesignFilter) &&
            InventoryContains(context?.ContractId, _inventoryContractFilter) &&
            InventoryContains(context?.SourceId, _inventorySourceFilter);

    /// <summary>
    /// A blank or whitespace-only filter matches everything; otherwise the trimmed filter must
    /// occur case-insensitively in the value, with null values searched as empty text.
    /// </summary>
    private static bool InventoryContains(string? value, string filter) =>
        string.IsNullOrWhiteSpace(filter)
        || (value ?? string.Empty).IndexOf(
            filter.Trim(),
            StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// The journal tabs' filter test, filter first: the same match as InventoryContains.
    /// </summary>
    private static bool InventoryFilterMatches(string filter, string? value) => InventoryContains(value, filter);

    /// <summary>
    /// Searches the raw reason code, its readable label and the service kind together, so the user
    /// can filter by code or by displayed wording.
    /// </summary>
    private bool InventoryReasonMatches(string reason, InventoryContext? context) =>
        InventoryContains(
            reason + " " + InventoryReasonLabel(reason, context) + " " +
                context?.ServiceKind,
            _inventoryReasonFilter);

    /// <summary>
    /// Turns journal reason codes into readable text; unknown codes are shown unchanged, and
    /// consumption entries use the context's service kind when one is set.
    /// </summary>
    private static string InventoryReasonLabel(
        string reason,
        InventoryContext? context) =>
        reason switch
        {
            "production" => "Production received into stock",
            "consumption" =>
                string.IsNullOrEmpty(context?.ServiceKind)
                    ? "Stock issued"
                    : context!.ServiceKind,
            "group-transfer" => "Transfer between compatible parts groups",
            "group-transfer-out" => "Transfer to compatible parts group",
            "group-transfer-in" => "Transfer from compatible parts group",
            "target-already-covered" =>
                "Stock already covers the target; replenishment was not requested.",
            "site-unavailable" =>
                "Factory or equipment was not ready for production.",
            "no-capacity" => "No production capacity was available.",
            "capacity-limited" =>
                "Available capacity limited production; work remains pending.",
            "demand-and-target-satisfied" =>
                "Production plan completed; no pending work remains.",
            _ => reason
        };

    /// <summary>
    /// Draws only the context fields that are present, so entries with partial context show just
    /// the lines that apply.
    /// </summary>
    private static void DrawInventoryContext(InventoryContext? context)
    {
        if (context == null)
        {
            GUILayout.Label("No aircraft or production context for this balance entry.");
            return;
        }

        if (!string.IsNullOrEmpty(context.DesignId) ||
            !string.IsNullOrEmpty(context.DesignName))
        {
            GUILayout.Label(
                $"Aircraft: {context.DesignName} ({context.DesignId})");
        }

        if (!string.IsNullOrEmpty(context.ContractId))
            GUILayout.Label($"Contract: {context.ContractId}");
        if (!string.IsNullOrEmpty(context.CohortId))
            GUILayout.Label($"Delivery cohort: {context.CohortId}");
        if (!string.IsNullOrEmpty(context.EngineGroupId))
            GUILayout.Label(
                $"Installed engine group: {context.EngineGroupId} · service labour ×{context.ServiceLaborMultiplier:0.000}");
        // Without a delivery cohort the source is a factory or other origin; with a cohort it is
        // labelled as the delivery source.
        if (!string.IsNullOrEmpty(context.SourceId))
            GUILayout.Label(
                $"{(string.IsNullOrEmpty(context.CohortId) ? "Factory / source" : "Delivery source")}: {context.SourceId}");
        if (!string.IsNullOrEmpty(context.ServiceKind))
        {
            // These kinds are purposes rather than services, so they skip the requested/fulfilled
            // and hours breakdown.
            if (context.ServiceKind is "Aircraft assembly" or "Aircraft sale" or
                    "Aircraft scrap")
            {
                GUILayout.Label($"Purpose: {context.ServiceKind}");
            }
            else
            {
                GUILayout.Label(
                    $"Service: {context.ServiceKind} · requested {context.RequestedAircraft:N0} aircraft · fulfilled {context.FulfilledAircraft:N0} aircraft");
                // Engine-based issue: aircraft × engines per aircraft × parts per engine, computed
                // in long to avoid int overflow; 12 aircraft × 2 engines × 3 parts give 72 units.
                // For engine replacement the per-engine count is complete engines.
                if (context.EngineCount > 0 && context.PartsPerEngine > 0)
                {
                    GUILayout.Label(
                        $"Actual issue: {context.FulfilledAircraft:N0} aircraft × {context.EngineCount} engines / aircraft × {context.PartsPerEngine} {(context.ServiceKind == "Engine replacement" ? "complete engine" : "parts")} / engine = {(long)context.FulfilledAircraft * context.EngineCount * context.PartsPerEngine:N0} units");
                }
                else if (context.PartsPerEngine > 0)
                {
                    // With no engine count the per-engine field is read as airframe parts per
                    // aircraft, so 12 aircraft × 4 parts give 48 parts.
                    GUILayout.Label(
                        $"Actual issue: {context.FulfilledAircraft:N0} aircraft × {context.PartsPerEngine} airframe parts / aircraft = {(long)context.FulfilledAircraft * context.PartsPerEngine:N0} parts");
                }
                GUILayout.Label(
                    $"Aircraft hours {context.FlightHours:N1} · engine hours {context.EngineHours:N1} · interval {context.ServiceIntervalHours:N0} h");
            }
        }
    }

    /// <summary>
    /// Converts an absolute simulation month index into a date by offsetting from the current date;
    /// with 10 elapsed months, month 7 is shown as the current date minus three months.
    /// </summary>
    private string InventoryMonthLabel(int month) =>
        FormatSimulationDate(_currentDate.AddMonths(month - _elapsedMonths));

    /// <summary>
    /// Item ids have the form kind:id, split at the first colon; ids without a colon are shown as
    /// they are.
    /// </summary>
    private string InventoryItemLabel(string itemId)
    {
        var divider = itemId.IndexOf(':');
        if (divider < 0) return itemId;
        var kind = itemId[..divider];
        var id = itemId[(divider + 1)..];
        if (kind == "aircraft") return "Aircraft · " + ResolveAircraftDesignName(id);

        if (kind == "airframe-spare-part")
        {
            // Airframe parts are stocked per parts group, so the label uses the first saved design
            // whose group id (or its own design id when ungrouped) equals the item id.
            var representative = _savedAircraftDesigns.FirstOrDefault(d =>
                (_airframePartsGroups.GetGroupId(d.CatalogItem.DesignId) ??
                 d.CatalogItem.DesignId) == id);
            return "Airframe parts · " +
                (representative == null ? ResolveAircraftDesignName(id) : representative.Name) +
                " (shared group)";
        }

        // Engine part ids are matched through the engine parts group, with ungrouped engines
        // matching on their research id. Every other kind is matched directly on research id and
        // labelled as complete engines.
        var engine = _savedEngines.FirstOrDefault(e => kind == "motor-part"
            ? (_enginePartsGroups.GetGroupId(e.ResearchId) ?? e.ResearchId) == id
            : e.ResearchId == id);
        return (kind == "motor-part" ? "Engine parts" : "Complete engines") +
            " · " + (engine?.Name ?? id) +
            (kind == "motor-part" ? " (shared group)" : string.Empty);
    }

    /// <summary>
    /// Draws only the landing gear mass; nothing is drawn when no gear report is available.
    /// </summary>
    private void DrawLandingGearDetails(
        LandingGearReport? gear,
        GalviVo.Core.Airframes.LandingGearType type)
    {
        if (gear == null)
        {
            return;
        }

        DrawMetric("Landing Gear Weight (kg)", gear.MassKilograms, "0.0");
    }

    /// <summary>
    /// Keeps listed service intervals, maps 8,000 h to 4,000 h and replaces any other value with
    /// 1,000 h.
    /// </summary>
    private static int NormalizeServiceInterval(int value) =>
        value == 8_000
            ? 4_000
            : LifecycleBalance.ServiceIntervalsHours.Contains(value)
                ? value
                : 1_000;

    private void DrawLifecycleDesignerControls()
    {
        // The header text states the life baseline, while the calculation itself is performed by
        // AircraftLifecycleSpecification.
        DrawModernSectionHeader(
            "Lifecycle + Support",
            "Base life: 30,000 h at 80% reliability and 1,000 h service. Same baseline for every aircraft.");
        _typeConstructionDurabilityLevel = DrawIntSlider(
            "Construction Durability",
            _typeConstructionDurabilityLevel,
            0,
            10);
        GUILayout.Label(
            "Each level: +8% lifetime factor; +2% structural mass, +3.5% structural parts/work, +0.8% drag.");
        // The selector works by index into this array. A current value that is not listed gives
        // -1, which is clamped to 0, so the first interval is shown and then written back below.
        var intervals = LifecycleBalance.ServiceIntervalsHours.ToArray();
        var interval = Array.IndexOf(
            intervals,
            _typeServiceIntervalHours);
        interval = DrawListSelector(
            "Main Service Interval",
            Mathf.Max(0, interval),
            intervals.Select(value => $"{value:N0} h").ToArray());
        // Writes the chosen interval straight back, so the design always holds a listed interval
        // after this control has been drawn.
        _typeServiceIntervalHours = intervals[interval];
        GUILayout.Label(
            "Guaranteed support is set by each contract, not by the aircraft design.");
    }

    private static string FormatOperationCurrency(double value) =>
        "$" + FormatUiNumber(value, "0.00");

    private void DrawLifecyclePreview()
    {
        if (_aircraftPreview == null)
        {
            return;
        }

        DrawAircraftOwnershipMetrics(_aircraftPreview);
    }

    /// <summary>
    /// Builds the per-flight-hour ownership cost for a design: depreciation, airframe parts and
    /// fuel come from one calculator, while engine parts and replacement engines are spread evenly
    /// over the aircraft's expected life.
    /// </summary>
    private void DrawAircraftOwnershipMetrics(Aircraft aircraft)
    {
        var lifecycle = AircraftLifecycleSpecification.FromAircraft(aircraft, _headquarters.CompanyQualityLevel);
        var fuel = _aviationFuelMarket.Get(
            _currentDate,
            !IsJetFamily(aircraft.Engine.Definition.EngineType));
        // A saved design matches either by the same aircraft instance or by the same type
        // definition id, so an unsaved copy of a saved type still uses that type's combined offer.
        var savedAircraft = _savedAircraftDesigns.FirstOrDefault(d =>
            ReferenceEquals(d.CatalogItem.Aircraft, aircraft) ||
            d.CatalogItem.Aircraft.TypeDefinition.Id == aircraft.TypeDefinition.Id);
        // Designs that are not saved fall back to an engine-only service offer; saved ones get a
        // combined airframe-and-engine offer.
        var serviceOffer = savedAircraft == null
            ? LifecycleCostCalculator.CreateEngineLifecycleServiceOffer(
                aircraft,
                lifecycle.Reliability)
            : BuildCombinedMaintenanceOffer(
                savedAircraft,
                lifecycle.Reliability,
                aircraft);
        // The reference price applies a fixed 1.34375 markup and the reputation multiplier to
        // production cost; a 1,000,000 production cost with multiplier 1.0 gives 1,343,750.
        var purchasePrice = aircraft.Performance.CompleteProductionCost * 1.34375d *
            _reputation.PriceMultiplier;
        var cost = AircraftOperationCostCalculator.Calculate(
            purchasePrice,
            lifecycle.ExpectedLifeHours,
            aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
            fuel.DollarsPerKilogram,
            aircraft.TypeDefinition.ServiceIntervalHours,
            serviceOffer.SparePartsPerService,
            serviceOffer.SparePartUnitPrice);
        var engineFleet = EngineOwnershipCostCalculator.Calculate(
            lifecycle.ExpectedLifeHours,
            serviceOffer.EngineMaintenance,
            aircraft.Airframe.Parameters.EngineCount);
        // Engine totals are lifetime amounts, so dividing by expected life puts them on the same
        // per-hour basis as the other cost parts.
        var engineParts = engineFleet.RoutinePartsCost /
            lifecycle.ExpectedLifeHours;
        var engineReplacement = engineFleet.ReplacementCost /
            lifecycle.ExpectedLifeHours;
        var totalOperationCost = cost.TotalPerHour + engineParts +
            engineReplacement;
        DrawParameterValueRow(
            "Expected Life",
            FormatUiNumber(lifecycle.ExpectedLifeHours, "0") + " flight hours",
            new ModifierTooltipDefinition(
                "aircraft.expected-life",
                "Expected Life",
                null,
                null,
                new[]
                {
                    "Base: 30,000 flight hours at 80% reliability, 1,000 h service and durability 0, independent of market classification.",
                    "Life = base × reliability factor × service factor × (1 + 0.08 × durability).",
                    "Reliability <= 100%: max(0.5, (effective reliability / 0.80)^1.5).",
                    "Above 100%: (1 / 0.80)^1.5 × (1 + 1.5 × (reliability - 1)); continuous linear growth, no ceiling.",
                    "Service factor: (1,000 / interval hours)^0.2, limited to 0.65–1.2.",
                    "Includes effective reliability bonuses. Delivered aircraft retain their agreed life; contract requirements are unchanged.",
                }));
        // Each line break becomes a separate tooltip line when the text is split below.
        var operationBreakdown =
            $"Per flight hour: depreciation {FormatOperationCurrency(cost.DepreciationPerHour)} + airframe parts {FormatOperationCurrency(cost.SparePartsPerHour)} + engine parts {FormatOperationCurrency(engineParts)} + replacement engines {FormatOperationCurrency(engineReplacement)} + fuel {FormatOperationCurrency(cost.FuelPerHour)}.\n" +
            $"Depreciation = reference purchase price {FormatCurrency(purchasePrice)} / expected life. Reference price uses standard small-order sales markup and company reputation; actual contract prices can differ.\n" +
            $"Airframe parts = {cost.MaintenanceCycles} cycles before retirement × {serviceOffer.SparePartsPerService} parts × {FormatOperationCurrency(serviceOffer.SparePartUnitPrice)} / expected life.\n" +
            $"Engine upkeep over aircraft life: {engineFleet.RoutineCycles} routine cycles and {engineFleet.Replacements} replacements per engine, for {aircraft.Airframe.Parameters.EngineCount} installed engines. Original engines are included once in the aircraft purchase price; only subsequent replacements are added.\n" +
            $"Fuel price for {_currentDate.Year}-{_currentDate.Month:00}: {FormatUiNumber(fuel.DollarsPerKilogram, "0.0000")} $/kg; {fuel.Source}. " +
            (fuel.IsEstimated ? "MODEL ESTIMATE, not a direct aviation-fuel observation. " : string.Empty) +
            "Prices change only with the simulation month. Fuel cost assumes the current monthly price throughout the reference life; downtime and risk are excluded.";
        DrawParameterValueRow(
            "Operation Costs",
            FormatOperationCurrency(totalOperationCost) + "/h",
            new ModifierTooltipDefinition(
                "aircraft.operation-costs",
                "Operation Costs",
                null,
                null,
                operationBreakdown.Split('\n')));
    }

    /// <summary>
    /// Shows the customer's cost for a civil delivery plan. It is skipped for contracts without a
    /// lifecycle model or with an empty plan.
    /// </summary>
    private void DrawCivilLifecycleComparison(
        Contract contract,
        IReadOnlyList<ContractDeliveryAllocation> allocations)
    {
        if (contract.Requirements.LifecycleModelVersion <= 0 ||
            allocations.Count == 0) return;
        var operatingCost = 0d;
        // Per-hour costs are weighted by units delivered; 3 units at $100/h and 1 unit at $200/h
        // give (300 + 200) / 4 = $125/h.
        var units = allocations.Sum(a => a.UnitsToDeliver);
        var shortestLife = double.MaxValue;
        foreach (var allocation in allocations)
        {
            var aircraft = allocation.Candidate.CatalogItem.Aircraft;
            var aircraftLifecycle = AircraftLifecycleSpecification.FromAircraft(
                aircraft,
                _headquarters.CompanyQualityLevel);
            // Tracks the weakest design in a mixed plan, since that design sets the plan's lowest
            // expected life.
            shortestLife = Math.Min(
                shortestLife,
                aircraftLifecycle.ExpectedLifeHours);
            var fuel = _aviationFuelMarket.Get(
                _currentDate,
                !IsJetFamily(aircraft.Engine.Definition.EngineType));
            // The operating life used for amortization is derived from the contract's minimum and
            // this design's expected life, priced at the contract's unit price and the fuel price
            // of the current month.
            var quote = LifecycleCostCalculator.Calculate(
                LifecycleCostCalculator.ExpectedOperatingLifeHours(
                    contract.Requirements.MinimumExpectedLifeHours,
                    aircraftLifecycle.ExpectedLifeHours),
                GetContractUnitPrice(contract),
                aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
                fuel.DollarsPerKilogram,
                CreateCivilContractServiceOffer(
                    aircraft,
                    contract.Requirements,
                    aircraftLifecycle.Reliability),
                contract.Requirements.UtilizationHoursPerMonth);
            operatingCost += quote.OperationCostsPerHour * allocation.UnitsToDeliver;
        }

        DrawModernInfoRow(
            "Lowest Expected Life in Delivery Plan",
            FormatUiNumber(shortestLife, "0") + " h",
            210f);
        DrawModernInfoRow(
            "Plan Operational Costs (Customer)",
            FormatOperationCurrency(operatingCost /
                Math.Max(1, units)) +
            " / flight hour",
            210f);
        GUILayout.Label(
            "Includes purchase amortization over the mean of required and actual design life, fuel, airframe/engine parts and replacement engines; excludes downtime and risk. This is customer expenditure, not manufacturer profit.");
    }

    /// <summary>
    /// Shows lifecycle lines for a government contract submission, preferring the quote locked at
    /// acceptance over a freshly computed one.
    /// </summary>
    private void DrawGovernmentLifecycleComparison(
        GovernmentContract contract,
        GovernmentContractSubmissionCandidate candidate)
    {
        if (contract.Requirements.LifecycleModelVersion <= 0) return;
        // A locked lifecycle quote belongs to the accepted design only, so other candidates get a
        // freshly computed quote.
        var customerLifecycleQuote = contract.AcceptedSubmission?.DesignId ==
            candidate.DesignId
            ? contract.LockedLifecycleCostQuote
            : null;
        // Without a locked price, the unit price is quoted for a quantity of 1 at the current
        // reputation multiplier.
        var unitPrice = contract.LockedUnitPrice ??
            new GovernmentContractPricingService(
                    () => _reputation.PriceMultiplier)
                .CalculateQuote(contract.Requirements, 1).UnitPrice;
        var quote = customerLifecycleQuote ??
            candidate.Metrics.QuoteForContract(
                contract.Requirements,
                unitPrice);
        foreach (var line in ContractLifecycleText.Comparison(
                     candidate.Metrics.ExpectedLifeHours,
                     contract.Requirements.MinimumExpectedLifeHours,
                     quote,
                     contract.Requirements.LifecycleModelVersion))
        {
            GUILayout.Label(line);
        }
    }

    private void DrawAirframeDesignerPane()
    {
        DrawAirframeStageNavigation();
        _leftScroll = GUILayout.BeginScrollView(_leftScroll);
        DrawAirframeTab();
        GUILayout.EndScrollView();
    }

    /// <summary>
    /// The stage buttons are drawn side by side, and the current stage is shown as the primary
    /// button.
    /// </summary>
    private void DrawAirframeStageNavigation()
    {
        GUILayout.BeginHorizontal();
        if (DrawStageButton(
            "family",
            "1  Family Architecture",
            0)) SelectAirframeStage(0);
        if (DrawStageButton("type", "2  Aircraft Type", 1))
            SelectAirframeStage(1);
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Both scroll positions are reset so the new stage does not open partway down the previous
    /// stage's scroll offset.
    /// </summary>
    private void SelectAirframeStage(int stage)
    {
        _modernAirframeDesignerStage = stage;
        _leftScroll = _rightScroll = Vector2.zero;
    }

    private bool DrawStageButton(
        string id,
        string title,
        int stage)
    {
        // The active stage is drawn as the primary button and the others as secondary, both at the
        // same height so the row stays even.
        var clicked = IsAirframeDesignerStageActive(
            _modernAirframeDesignerStage,
            stage) == true
            ? DrawModernPrimaryButton(title, GUILayout.Height(38f))
            : DrawModernSecondaryButton(title, GUILayout.Height(38f));
        // GetLastRect only holds the laid-out rectangle outside the Layout event, so it is
        // recorded during Repaint. It is converted to screen coordinates and stored by id.
        if (Event.current.type == EventType.Repaint)
            _airframeStageControlRects[id] = new Rect(
                GUIUtility.GUIToScreenPoint(
                    GUILayoutUtility.GetLastRect().position),
                GUILayoutUtility.GetLastRect().size);
        return clicked;
    }

    /// <summary>
    /// Returns a scope the caller must dispose, typically through using, to end the unified report.
    /// </summary>
    private static IDisposable BeginUnifiedMachineReport() => new UnifiedMachineReportScope();

    private static string FormatMachineEngineConfiguration(
        EngineType type,
        EngineParameters parameters)
    {
        // Piston-type engines show type, cylinder count and injection type; jet-family engines
        // show only the type.
        if (!IsJetFamily(type))
        {
            return
                $"{HumanizeUiToken(type.ToString())} - {FormatUiInteger(parameters.CylinderCount)} - {HumanizeUiToken(parameters.PistonInjectionType.ToString())}";
        }

        return HumanizeUiToken(type.ToString());
    }

    /// <summary>
    /// Lists engine output at 0, 5,000 and 10,000 altitude, joined with slashes.
    /// </summary>
    private static string FormatMachineEngineOutput(Engine engine) =>
        string.Join("/", new[] { 0d, 5000, 10000 }.Select(altitude =>
            FormatUiCompactNumber(
                engine.Performance.GetPerformanceAtAltitude(altitude).Output,
                "0")));

    /// <summary>
    /// This is a lazy iterator: RefreshPartsGroups runs only when enumeration starts, and running
    /// it again repeats all the lookups. Fleet service demand comes first, then stock targets.
    /// Entries with zero quantity are skipped, so the same group can appear twice.
    /// </summary>
    private IEnumerable<FactorySupportRequest>
        BuildSparePartsProductionRequests()
    {
        RefreshPartsGroups();
        foreach (var demand in _fleet.GetServiceDemand(_currentDate))
        {
            if (demand.AirframeSpareParts > 0)
                yield return new FactorySupportRequest(
                    demand.AirframePartsGroupId,
                    demand.AirframeSpareParts,
                    demand.Guaranteed);
        }

        // Stock-target requests are always marked as not guaranteed, unlike demand requests, which
        // carry the fleet's own guarantee flag.
        foreach (var target in _airframeSparePartStockTargets.Where(
                     target => target.Value > 0))
            yield return new FactorySupportRequest(
                target.Key,
                target.Value,
                false);
    }

    private void DrawEngineMaintenanceDesignControls()
    {
        DrawModernSectionHeader(
            "6 — Maintenance & Durability",
            "Shorter service intervals protect engine life. Durability adds weight, material cost and production work.");
        // Uses the same clamp pattern as the airframe interval: a missing value selects the first
        // tab, and that value is then written to the engine parameters.
        var intervals = EngineMaintenancePolicy.ServiceIntervalsHours.ToArray();
        var selectedInterval = Array.IndexOf(
            intervals,
            _engineParameters.ServiceIntervalHours);
        GUILayout.BeginHorizontal();
        _engineParameters.ServiceIntervalHours = intervals[DrawPlannerTabs(
            "engine.service",
            Mathf.Max(0, selectedInterval),
            intervals.Select(hours => FormatUiInteger(hours) + " h").ToArray())];
        GUILayout.EndHorizontal();
        _engineParameters.DurabilityLevel = DrawIntSlider(
            "Durability",
            _engineParameters.DurabilityLevel,
            0,
            10);
    }

    /// <summary>
    /// The design id is the reference id when one is given, otherwise the engine's own id. Parts
    /// are priced per group, and the group id falls back to the design id when the engine is
    /// ungrouped.
    /// </summary>
    private void DrawEngineMaintenanceParameters(
        Engine engine,
        string? referenceId = null)
    {
        RefreshPartsGroups();
        var designId = string.IsNullOrWhiteSpace(referenceId)
            ? engine.Definition.Id
            : referenceId;
        var groupId = _enginePartsGroups.GetGroupId(designId) ?? designId;
        var referenceEngine = _savedEngines.FirstOrDefault(e =>
            e.ResearchId == designId);
        var maintenance = EngineMaintenancePolicy.Create(
            engine,
            designId,
            groupId,
            referenceEngine == null
                ? null
                : BuildReferenceEngine(referenceEngine));
        // When the group id names a saved engine, that engine sets the part price, so every member
        // of a shared group shows the same part price.
        var groupedEngine = _savedEngines.FirstOrDefault(e =>
            e.ResearchId == groupId);
        if (groupedEngine != null)
        {
            maintenance = maintenance with
            {
                PartUnitPrice = FleetServiceBalance.EnginePartUnitPrice(
                    BuildReferenceEngine(groupedEngine))
            };
        }

        DrawParameterValueRow(
            "Expected Engine Life",
            $"{FormatUiInteger(maintenance.ReplacementLifeHours)} h");
        // The button appears only for saved engines. It opens the group's engine-parts journal and
        // switches to tab 2.
        if (referenceEngine != null && GUILayout.Button(
            "View spare parts inventory journal"))
        {
            ShowInventoryForItem("motor-part:" + groupId);
            _tab = 2;
        }
        // Routine services are ceil(life / interval) - 1, floored at 0, because the last interval
        // ends in a replacement. With a 3,000 h life, a 1,000 h interval, 5 parts at $100 and a
        // $50,000 replacement, the cost is (2 × 500 + 50,000) / 3,000 = $17.00/h.
        var engineCostPerHour =
            (Math.Max(0, Math.Ceiling(
                     maintenance.ReplacementLifeHours /
                     (double)maintenance.ServiceIntervalHours) -
                 1) *
                maintenance.PartsPerService *
                maintenance.PartUnitPrice +
                maintenance.ReplacementUnitPrice) /
            maintenance.ReplacementLifeHours;
        this.DrawParameterValueRow(
            "Maintenance + Replacement",
            FormatOperationCurrency(engineCostPerHour) + "/h",
            new ModifierTooltipDefinition(
                "engine.maintenance-cost",
                "Maintenance + Replacement",
                null,
                null,
                new[]
                {
                    "Per engine hour: routine parts and recurring whole-engine replacement; excludes fuel and the original engine purchase.",
                    $"Part price: {FormatCurrency(maintenance.PartUnitPrice)}; replacement: {FormatCurrency(maintenance.ReplacementUnitPrice)}.",
                    "Life depends on reliability, service interval, durability and power/RPM stress. A whole-engine replacement resets its hours, not the airframe's.",
                }));
    }

    /// <summary>
    /// Collects the aircraft types whose engine research id exactly matches this engine (ordinal
    /// comparison) and passes them, under an engine-keyed id, to the shared fleet maintenance
    /// summary.
    /// </summary>
    private void DrawEngineFleetMaintenanceSummary(SavedEngineDesign engine)
    {
        var typeIds = _savedAircraftDesigns
            .Where(d => string.Equals(
                d.EngineResearchId,
                engine.ResearchId,
                StringComparison.Ordinal))
            .Select(d => d.CatalogItem.DesignId)
            .ToArray();
        DrawMachineFleetMaintenanceSummary(
            "engine:" + engine.ResearchId,
            typeIds,
            true,
            engine.ResearchId);
    }
}
