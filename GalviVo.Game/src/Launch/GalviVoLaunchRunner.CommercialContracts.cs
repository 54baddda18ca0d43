using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Draws one label line that lists the categories the aircraft qualifies for in the current
        /// year.
        /// </summary>
        private void DrawQualifiedCategorySummary(Aircraft aircraft)
        {
            GUILayout.Label("Qualified Categories: " + FormatQualifiedCategorySummary(aircraft));
        }

        private string FormatQualifiedCategorySummary(Aircraft aircraft)
        {
            // A new evaluator is built on every call around the shared compliance evaluator, and
            // all categories are evaluated against the current year. The board calls this once per
            // warehouse row and once per deliverable contract, so the cost adds up with stock
            // size.
            AircraftCategoryQualificationEvaluator evaluator = new AircraftCategoryQualificationEvaluator(_categoryComplianceEvaluator);
            IReadOnlyList<AircraftCategoryQualificationResult> results = evaluator.EvaluateAll(
                aircraft,
                _currentDate.Year);

            // Only qualified results are kept, in the order the evaluator returns them.
            string[] qualifiedNames = results
                .Where(result => result.IsQualified)
                .Select(result => result.DisplayName)
                .ToArray();
            // An aircraft with no qualified category gets the word "none" rather than an empty
            // string, so the label never ends in a bare colon.
            return qualifiedNames.Length == 0 ? "none" : string.Join(", ", qualifiedNames);
        }

        /// <summary>
        /// A design id that no saved design carries any more (e.g. deleted while stock or history
        /// still names it) is shown as the raw id.
        /// </summary>
        private string ResolveAircraftDesignName(string designId)
        {
            // The first saved design with a matching id wins, and the null-conditional falls back
            // to the id itself when nothing matches.
            return _savedAircraftDesigns.FirstOrDefault(design => design.CatalogItem.DesignId == designId)?.Name ?? designId;
        }

        /// <summary>
        /// The categories the saved design qualifies for in the current year.
        /// </summary>
        private string ResolveAircraftCategoryName(string designId)
        {
            // Same lookup as the name resolver: the first design with the id wins.
            SavedAircraftDesign design = _savedAircraftDesigns.FirstOrDefault(item => item.CatalogItem.DesignId == designId);
            // A missing design gets a fixed placeholder instead of an empty summary, so warehouse
            // rows for deleted designs still read sensibly.
            return design == null ? "unknown design" : FormatQualifiedCategorySummary(design.CatalogItem.Aircraft);
        }

        /// <summary>
        /// Renders a flag as "yes" or "no" for labels.
        /// </summary>
        private static string FormatBool(bool value)
        {
            return value ? "yes" : "no";
        }

        /// <summary>
        /// Draws the Contracts tab: header, board counters, the four filter controls, the last
        /// generated batch and a button that opens the past-orders window. The filter fields it
        /// writes are the ones the board reads through MatchesContractFilters.
        /// </summary>
        private void DrawContractsTab()
        {
            DrawModernPageHeader("Commercial Contracts", "Filter market orders, match approved aircraft and deliver completed units from warehouse stock.", null, ModernUiTone.Accent);

            // Both systems are needed below (counters and warehouse sum), so the tab shows an
            // error and draws nothing else until both exist.
            if (_contractBoard == null || _productionFactory == null)
            {
                DrawError("Contract or factory system is not initialized.");
                return;
            }

            GUILayout.Label("Contracts are generated automatically whenever Next Month is pressed.");
            GUILayout.Label("Delivery now pulls completed aircraft from warehouse stock.");
            GUILayout.Label("Current Month Index: " + FormatUiInteger(_contractBoard.CurrentMonthIndex));
            GUILayout.Label(
                "Open: " + FormatUiInteger(_contractBoard.OpenContracts.Count)
                + " | Delivered: " + FormatUiInteger(_contractBoard.DeliveredContracts.Count)
                + " | Canceled: " + FormatUiInteger(_contractBoard.CanceledContracts.Count));
            // Sums stored units over every design. An empty warehouse sums to zero.
            GUILayout.Label(
                    "Warehouse Units: "
                        + FormatUiInteger(
                        _productionFactory.WarehouseUnitsByDesign.Values.Sum()));
            // Shows the outcome of the last delivery attempt, which the board writes;
            // whitespace-only messages are hidden.
            if (!string.IsNullOrWhiteSpace(_contractActionMessage))
            {
                GUILayout.Label(_contractActionMessage);
            }

            DrawSection("Filters");
            // Each filter control returns the possibly changed value, which is stored straight
            // back into the field the board filter reads on its next draw.
            _contractDeliverabilityFilter = DrawContractDeliverabilityFilter(
                "1) Delivery Filter",
                _contractDeliverabilityFilter);
            _contractDeliveryStatusFilter = DrawContractDeliveryStatusFilter(
                "2) Delivery Status",
                _contractDeliveryStatusFilter);
            DrawContractRequestedCategoryFilter(
                "3) Desired Aircraft Type",
                ref _contractRequestedCategoryFilterEnabled,
                ref _contractRequestedCategoryFilter);
            // Both quantity sliders share the 5 to 500 range that the reset button also restores.
            _contractQuantityFilterMin = DrawIntSlider(
                "4) Required Aircraft Min",
                _contractQuantityFilterMin,
                5,
                500);
            _contractQuantityFilterMax = DrawIntSlider(
                "4) Required Aircraft Max",
                _contractQuantityFilterMax,
                5,
                500);
            // The max slider is pulled up to the min, never the reverse. For example, min 120 and
            // max 80 become 120 and 120, so the range stays non-empty and at least one quantity
            // can still match.
            if (_contractQuantityFilterMin > _contractQuantityFilterMax)
            {
                _contractQuantityFilterMax = _contractQuantityFilterMin;
            }

            // Reset restores every filter to its widest state. The category value is reset too,
            // but it has no effect while the category filter is disabled.
            if (GUILayout.Button("Reset Contract Filters", GUILayout.Height(26f)))
            {
                _contractDeliverabilityFilter = ContractDeliverabilityFilter.All;
                _contractDeliveryStatusFilter = ContractDeliveryStatusFilter.All;
                _contractRequestedCategoryFilterEnabled = false;
                _contractRequestedCategoryFilter = AircraftCategory.BusinessVipJet;
                _contractQuantityFilterMin = 5;
                _contractQuantityFilterMax = 500;
            }

            if (GUILayout.Button("Go To Airframe + Type Tab", GUILayout.Height(30f)))
            {
                // Switches the runner to tab index 1, which the button label names as the airframe
                // and type tab.
                _tab = 1;
            }

            // Lists the contracts from the last generation in this session. The list is only read
            // here, never changed.
            if (_lastGeneratedContracts.Count > 0)
            {
                DrawSection("Last Generated Batch");
                for (int i = 0; i < _lastGeneratedContracts.Count; i++)
                {
                    Contract contract = _lastGeneratedContracts[i];
                    GUILayout.BeginHorizontal(GUI.skin.box);
                    GUILayout.Label(contract.Id, GUILayout.Width(150f));
                    GUILayout.Label(contract.CompanyName, GUILayout.Width(180f));
                    // A contract without a required category is labelled "Any Category"; otherwise
                    // the catalog profile supplies the display name.
                    string categoryLabel = contract.Requirements.RequiredCategory.HasValue
                        ? AircraftCategoryCatalog.GetProfile(contract.Requirements.RequiredCategory.Value).DisplayName
                        : "Any Category";
                    double totalPrice = GetContractTotalPrice(contract);
                    GUILayout.Label(
                        categoryLabel
                            + " | "
                            + FormatUiInteger(contract.QuantityUnits)
                            + " units / "
                            + FormatUiInteger(contract.DeadlineMonths)
                            + " months | Price "
                            + FormatCurrency(totalPrice));
                    GUILayout.EndHorizontal();
                    // Each requirement of the contract gets its own label line, in the order the
                    // lifecycle text helper yields them.
                    foreach (string requirementLine in ContractLifecycleText.Requirements(contract.Requirements))
                    {
                        GUILayout.Label(requirementLine);
                    }
                }
            }
            else
            {
                GUILayout.Label("No generated contract batch in this session yet.");
            }

            // Flexible space pushes the Past Orders button to the bottom of the layout area.
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Past Orders", GUILayout.Height(30f)))
            {
                _showPastOrdersWindow = true;
            }
        }

        /// <summary>
        /// Draws the contract board: warehouse stock, status counts, the filtered open contracts
        /// with source selection and delivery plan, then performs at most one chosen delivery with
        /// rollback on failure, and finally the archive count.
        /// </summary>
        private void DrawContractsReport()
        {
            DrawSection("Contract Board");

            if (_contractBoard == null || _productionFactory == null)
            {
                DrawError("Contract or factory system is not initialized.");
                return;
            }

            // Snapshots and candidates built inside this scope are cached per contract, so each
            // contract is evaluated once even though the snapshot pass and the row pass both ask
            // for its candidates.
            using (BeginContractUiCache())
            {
                // Two catalogs are built on purpose: the one without drafts decides what stock can
                // actually be delivered, while the one with drafts is used for specification
                // matching, candidate lists and pruning.
                IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> deliveryCatalogByDesignId =
                    BuildProductionCatalog(activeDevelopedOnly: false, includeDrafts: false);
                IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalogByDesignId =
                    BuildProductionCatalog(activeDevelopedOnly: false, includeDrafts: true);
                // Stale source choices and exclusions are dropped before any row reads them.
                PruneContractDeliverySelections(_contractBoard.OpenContracts, catalogByDesignId);
                IReadOnlyDictionary<string, int> warehouseByDesign = _productionFactory.WarehouseUnitsByDesign;
                int totalWarehouseUnits = warehouseByDesign.Values.Sum();
                DrawSection("Warehouse Stock");
                DrawMetric("Total Stored Aircraft", totalWarehouseUnits, "0");
                if (warehouseByDesign.Count == 0)
                {
                    GUILayout.Label("Warehouse is empty. Produce aircraft in Factory tab first.");
                }
                else
                {
                    // Warehouse rows are ordered by unit count, largest first, with ties broken by
                    // ordinal design id so rows don't swap between frames.
                    List<KeyValuePair<string, int>> sortedWarehouseEntries = warehouseByDesign
                        .OrderByDescending(entry => entry.Value)
                        .ThenBy(entry => entry.Key, StringComparer.Ordinal)
                        .ToList();
                    for (int i = 0; i < sortedWarehouseEntries.Count; i++)
                    {
                        string designId = sortedWarehouseEntries[i].Key;
                        string designName = ResolveAircraftDesignName(designId);
                        string categoryName = ResolveAircraftCategoryName(designId);
                        GUILayout.BeginHorizontal(GUI.skin.box);
                        // Each row shows a picture when one can be drawn for the design, followed
                        // by its name and qualified categories.
                        TryDrawAircraftPictureByDesignId(designId, 96f, 60f);
                        GUILayout.Label(
                            designName + " (" + categoryName + ")",
                            GUILayout.Width(360f));
                        GUILayout.Label(FormatUiInteger(sortedWarehouseEntries[i].Value) + " units");
                        GUILayout.EndHorizontal();
                    }
                }

                IReadOnlyList<Contract> openContracts = _contractBoard.OpenContracts;
                // Expanded diagnostic panels are kept only for contracts that are still open, so
                // ids of delivered or canceled contracts don't build up.
                _expandedContractDiagnosticIds.IntersectWith(openContracts.Select(contract => contract.Id));
                // One snapshot is built per open contract before filtering, because the status
                // counts below cover all open contracts, not only the filtered ones.
                var contractSnapshots = new List<ContractAvailabilitySnapshot>(openContracts.Count);
                for (int i = 0; i < openContracts.Count; i++)
                {
                    contractSnapshots.Add(BuildContractAvailabilitySnapshot(
                        openContracts[i],
                        _contractBoard,
                        deliveryCatalogByDesignId,
                        catalogByDesignId,
                        warehouseByDesign));
                }

                // The four counts cover every status a snapshot can take, so they add up to the
                // number of open contracts.
                GUILayout.Label(
                    "Delivery Status: Ready " + FormatUiInteger(contractSnapshots.Count(item => item.DeliveryStatus == ContractDeliveryStatus.Ready))
                    + " | Production Required " + FormatUiInteger(contractSnapshots.Count(item => item.DeliveryStatus == ContractDeliveryStatus.ProductionRequired))
                    + " | No Eligible Type " + FormatUiInteger(contractSnapshots.Count(item => item.DeliveryStatus == ContractDeliveryStatus.NoEligibleType))
                    + " | Specs Insufficient " + FormatUiInteger(contractSnapshots.Count(item => item.DeliveryStatus == ContractDeliveryStatus.SpecificationsInsufficient)));
                var filteredContractSnapshots = contractSnapshots
                    .Where(MatchesContractFilters)
                    .ToList();
                DrawMetric("Contracts Matching Filters", filteredContractSnapshots.Count, "0");
                // The filtered-out count appears only when some open contracts are hidden. For
                // example, 12 open and 9 matching shows "Filtered out: 3".
                if (openContracts.Count > 0 && filteredContractSnapshots.Count != openContracts.Count)
                {
                    GUILayout.Label("Filtered out: " + FormatUiInteger(openContracts.Count - filteredContractSnapshots.Count));
                }

                if (openContracts.Count == 0)
                {
                    GUILayout.Label("No open contracts. Generate new contracts from the Contracts tab.");
                }
                else if (filteredContractSnapshots.Count == 0)
                {
                    GUILayout.Label("No open contracts match current filters.");
                }
                else
                {
                    // These hold the single delivery chosen during the row pass. The delivery
                    // itself is applied after the loop, so the board and warehouse don't change
                    // while rows are still being drawn from them.
                    Contract contractToDeliver = null;
                    IReadOnlyList<ContractDeliveryAllocation> selectedPlan = null;
                    double grossRevenue = 0d;
                    double expectedGrossProfit = 0d;
                    string deliveredLabel = string.Empty;

                    for (int i = 0; i < filteredContractSnapshots.Count; i++)
                    {
                        ContractAvailabilitySnapshot snapshot = filteredContractSnapshots[i];
                        Contract contract = snapshot.Contract;
                        GUILayout.BeginVertical(GUI.skin.box);
                        GUILayout.Label(contract.Id + " | " + contract.CompanyName);
                        GUILayout.Label("Quantity: " + FormatUiInteger(contract.QuantityUnits) + " units");
                        GUILayout.Label("Deadline: " + FormatUiInteger(contract.RemainingMonths) + " months remaining (initial " + FormatUiInteger(contract.DeadlineMonths) + ")");
                        foreach (string requirementLine in ContractLifecycleText.Requirements(contract.Requirements))
                        {
                            GUILayout.Label(requirementLine);
                        }

                        // For the same contract inside the cache scope, this returns the candidate
                        // list that was already built for the snapshot.
                        IReadOnlyList<ContractDeliveryCandidate> eligibleCandidates =
                            BuildContractDeliveryCandidates(
                                contract,
                                _contractBoard,
                                catalogByDesignId,
                                warehouseByDesign);

                        // The diagnostic toggle returns whether the panel is expanded, and only
                        // then are the details and full requirements drawn.
                        if (DrawContractDeliveryDiagnostic(snapshot))
                        {
                            DrawContractDeliveryDiagnosticDetails(snapshot);
                            GUILayout.Label("Contract Requirements");
                            DrawContractRequirements(contract.Requirements);
                        }

                        // Only Ready contracts get source selection and a Deliver button. Every
                        // other status closes its box here.
                        if (snapshot.DeliveryStatus != ContractDeliveryStatus.Ready)
                        {
                            GUILayout.EndVertical();
                            continue;
                        }

                        // This guards against a Ready snapshot whose candidate list comes back
                        // empty, so the plan code below never runs on no sources.
                        if (eligibleCandidates.Count == 0)
                        {
                            DrawError("Delivery sources changed. Refresh the contract board.");
                            GUILayout.EndVertical();
                            continue;
                        }

                        // Remembered exclusions are cut down to the designs that are still
                        // candidates. A set that becomes empty is removed, so a null set always
                        // means nothing is excluded.
                        if (_excludedWarehouseDesignByContractId.TryGetValue(contract.Id, out HashSet<string> contractExcludedDesigns))
                        {
                            var validIds = new HashSet<string>(
                                eligibleCandidates.Select(candidate => candidate.DesignId),
                                StringComparer.Ordinal);
                            contractExcludedDesigns.IntersectWith(validIds);
                            if (contractExcludedDesigns.Count == 0)
                            {
                                _excludedWarehouseDesignByContractId.Remove(contract.Id);
                                contractExcludedDesigns = null;
                            }
                        }

                        GUILayout.Label("Included delivery sources (uncheck to exclude for this contract):");
                        List<ContractDeliveryCandidate> includedCandidates = new List<ContractDeliveryCandidate>(
                            eligibleCandidates.Count);
                        for (int candidateIndex = 0; candidateIndex < eligibleCandidates.Count; candidateIndex++)
                        {
                            ContractDeliveryCandidate candidate = eligibleCandidates[candidateIndex];
                            // Sources are included by default, and only designs in the exclusion
                            // set start unchecked.
                            bool wasIncluded = contractExcludedDesigns == null
                                || !contractExcludedDesigns.Contains(candidate.DesignId);
                            GUILayout.BeginHorizontal(GUI.skin.box);
                            bool isIncluded = GUILayout.Toggle(
                                wasIncluded,
                                string.Empty,
                                GUILayout.Width(22f));
                            TryDrawAircraftPictureByDesignId(candidate.DesignId, 96f, 60f);
                            GUILayout.Label(
                                candidate.CatalogItem.DisplayName,
                                GUILayout.Width(260f));
                            GUILayout.Label("stock " + FormatUiInteger(candidate.StockUnits), GUILayout.Width(110f));
                            GUILayout.Label(
                                "unit cost " + FormatCurrency(candidate.UnitFulfillmentCost));
                            GUILayout.EndHorizontal();
                            // The exclusion set is updated only when the toggle changed this
                            // frame. The dictionary and the local variable point at the same set
                            // instance, so later rows of this contract see the change at once.
                            if (isIncluded != wasIncluded)
                            {
                                if (!isIncluded)
                                {
                                    if (contractExcludedDesigns == null)
                                    {
                                        contractExcludedDesigns = new HashSet<string>(StringComparer.Ordinal);
                                    }

                                    contractExcludedDesigns.Add(candidate.DesignId);
                                    _excludedWarehouseDesignByContractId[contract.Id] = contractExcludedDesigns;
                                }
                                else if (contractExcludedDesigns != null)
                                {
                                    contractExcludedDesigns.Remove(candidate.DesignId);
                                    if (contractExcludedDesigns.Count == 0)
                                    {
                                        _excludedWarehouseDesignByContractId.Remove(contract.Id);
                                        contractExcludedDesigns = null;
                                    }
                                }
                            }

                            // The current toggle state, not the stored one, decides inclusion, so
                            // unchecking a source affects the plan in the same frame.
                            if (isIncluded)
                            {
                                includedCandidates.Add(candidate);
                            }
                        }

                        // This is the total stock of the included sources, which is compared with
                        // the required quantity when the plan comes back empty.
                        int candidateStock = includedCandidates.Sum(candidate => candidate.StockUnits);
                        DrawMetric("Stock In Selected Sources", candidateStock, "0");
                        // Plans only over the included sources. For example, 10 units needed with
                        // included stocks of 6 and 3 gives an empty plan, and the label below
                        // shows 9 available against 10 needed.
                        IReadOnlyList<ContractDeliveryAllocation> plan = BuildCheapestContractDeliveryPlan(
                            contract.QuantityUnits,
                            includedCandidates);
                        // An empty plan means delivery is blocked. The message tells apart every
                        // source being excluded from the included stock being too small.
                        if (plan.Count == 0)
                        {
                            DrawError("Status: blocked");
                            if (includedCandidates.Count == 0)
                            {
                                GUILayout.Label("- All matching aircraft were excluded. Re-enable at least one source.");
                            }
                            else
                            {
                                GUILayout.Label("- Selected sources provide " + FormatUiInteger(candidateStock) + " units, needs " + FormatUiInteger(contract.QuantityUnits) + ".");
                            }
                        }
                        else
                        {
                            // The performance metrics shown are those of the first allocation,
                            // which is the cheapest source in the plan.
                            Aircraft deliveryAircraft = plan[0].Candidate.CatalogItem.Aircraft;
                            DrawMetric("Source Reliability", ResolveEffectiveAircraftReliability(deliveryAircraft.Performance.OverallReliability), "0.000");
                            DrawMetric("Source Weight (kg)", deliveryAircraft.Performance.TotalWeight.Kilograms, "0.0");
                            DrawMetric("Source Range (km)", deliveryAircraft.Performance.RangeKilometers, "0.0");
                            DrawMetric("Source Payload (kg)", deliveryAircraft.Performance.PayloadCapacity.Kilograms, "0.0");
                            DrawMetric(
                                "Source Cruise Fuel Burn (kg/h)",
                                deliveryAircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
                                "0.0");
                            GUILayout.Label("Main Source Qualified Categories: " + FormatQualifiedCategorySummary(deliveryAircraft));
                            GUILayout.Label("Delivery plan (cheapest first):");
                            for (int planIndex = 0; planIndex < plan.Count; planIndex++)
                            {
                                ContractDeliveryAllocation allocation = plan[planIndex];
                                GUILayout.Label(
                                    "- "
                                    + FormatUiInteger(allocation.UnitsToDeliver) + "x "
                                    + allocation.Candidate.CatalogItem.DisplayName
                                    + " @ " + FormatCurrency(allocation.Candidate.UnitFulfillmentCost)
                                    + " / unit");
                            }

                            double unitPrice = GetContractUnitPrice(contract);
                            double totalPrice = GetContractTotalPrice(contract);
                            // The cost of each allocation is its unit fulfillment cost times its
                            // units, summed over the plan.
                            double totalCost = plan.Sum(allocation =>
                                allocation.Candidate.UnitFulfillmentCost * allocation.UnitsToDeliver);
                            // Profit can be negative, which is why a signed currency metric is
                            // used to show it.
                            double grossProfit = totalPrice - totalCost;
                            DrawMetric("Contract Unit Price", unitPrice, "0.00");
                            DrawMetric("Contract Total Price", totalPrice, "0.00");
                            DrawCivilLifecycleComparison(contract, plan);
                            DrawSignedCurrencyMetric("Expected Gross Profit/Loss", grossProfit);
                            GUILayout.Label("Status: deliverable");
                            // The button only records the choice and its figures. If pressed, this
                            // contract's plan is the one carried out after the loop.
                            if (GUILayout.Button("Deliver " + FormatUiInteger(contract.QuantityUnits) + " Units", GUILayout.Height(26f)))
                            {
                                contractToDeliver = contract;
                                selectedPlan = plan;
                                grossRevenue = totalPrice;
                                // The expected gross profit is recorded per contract only if delivery succeeds.
                                expectedGrossProfit = grossProfit;
                                deliveredLabel = BuildContractDeliveryPlanSummary(plan);
                            }
                        }

                        GUILayout.EndVertical();
                    }

                    // A delivery runs only when a button was pressed this frame and its plan is
                    // non-empty.
                    if (contractToDeliver != null && selectedPlan != null && selectedPlan.Count > 0)
                    {
                        // The cache is cleared before stock changes, so nothing later in this pass
                        // reads cached candidates that refer to the old stock.
                        ClearContractUiCache();
                        // The journal is snapshotted before the first withdrawal, so any failure
                        // below can put back the journal records as well as the stock.
                        InventoryJournalSnapshot journalSnapshot =
                            _inventoryJournal.CreateSnapshot();
                        var consumedAllocations = new List<ContractDeliveryAllocation>(selectedPlan.Count);
                        string rollbackReason = null;
                        // Withdraws allocations in plan order and stops at the first failure. Only
                        // the allocations that succeeded are tracked, so the rollback re-adds
                        // exactly what was taken.
                        for (int allocationIndex = 0; allocationIndex < selectedPlan.Count; allocationIndex++)
                        {
                            ContractDeliveryAllocation allocation = selectedPlan[allocationIndex];
                            if (!_productionFactory.TryWithdrawFromWarehouse(
                                    allocation.Candidate.DesignId,
                                    allocation.UnitsToDeliver,
                                    out string withdrawFailureReason))
                            {
                                rollbackReason = withdrawFailureReason;
                                break;
                            }

                            consumedAllocations.Add(allocation);
                        }

                        // Partial withdrawal: the units already taken are re-added with a rollback
                        // source tag, and then the journal snapshot undoes whatever records the
                        // withdrawals and re-adds made.
                        if (!string.IsNullOrWhiteSpace(rollbackReason))
                        {
                            for (int allocationIndex = 0; allocationIndex < consumedAllocations.Count; allocationIndex++)
                            {
                                ContractDeliveryAllocation allocation = consumedAllocations[allocationIndex];
                                _productionFactory.AddWarehouseUnits(
                                    allocation.Candidate.DesignId,
                                    allocation.UnitsToDeliver,
                                    fulfillmentCompleted: true,
                                    source: "delivery-rollback");
                            }

                            _inventoryJournal.RestoreSnapshot(journalSnapshot);

                            _contractActionMessage = "Delivery failed. " + rollbackReason + " Warehouse stock rollback applied.";
                        }
                        else
                        {
                            // The board is asked to deliver with the cheapest source's aircraft,
                            // even if the plan mixes several designs.
                            Aircraft deliveryAircraft = selectedPlan[0].Candidate.CatalogItem.Aircraft;
                            ContractDeliveryResult deliveryResult = _contractBoard.TryDeliver(contractToDeliver.Id, deliveryAircraft);
                            if (!deliveryResult.IsSuccess)
                            {
                                // Here every allocation was withdrawn, so all of them are returned
                                // before the journal is restored.
                                for (int allocationIndex = 0; allocationIndex < selectedPlan.Count; allocationIndex++)
                                {
                                    ContractDeliveryAllocation allocation = selectedPlan[allocationIndex];
                                    _productionFactory.AddWarehouseUnits(
                                        allocation.Candidate.DesignId,
                                        allocation.UnitsToDeliver,
                                        fulfillmentCompleted: true,
                                        source: "delivery-rollback");
                                }

                                _inventoryJournal.RestoreSnapshot(journalSnapshot);

                                _contractActionMessage = deliveryResult.Message + " Warehouse stock rollback applied.";
                            }
                            else
                            {
                                // After a successful delivery, the contract's remembered source
                                // choice and exclusions are dropped, because the contract is no
                                // longer open.
                                _selectedWarehouseDesignByContractId.Remove(contractToDeliver.Id);
                                _excludedWarehouseDesignByContractId.Remove(contractToDeliver.Id);
                                _contractActionMessage = deliveryResult.Message + " Delivered from: " + deliveredLabel + ". Revenue booked: " + FormatCurrency(grossRevenue) + ".";
                                // The profit shown on the button's row is stored against the
                                // contract id.
                                _deliveredContractProfitById[contractToDeliver.Id] = expectedGrossProfit;
                                double allocatedGross = 0d;
                                for (int allocationIndex = 0; allocationIndex < selectedPlan.Count; allocationIndex++)
                                {
                                    ContractDeliveryAllocation allocation = selectedPlan[allocationIndex];
                                    // Revenue is split across allocations by share of units, and
                                    // the last allocation gets the remainder so the parts add up
                                    // to the full revenue. For example, 1000 over 3 + 2 of 5 units
                                    // gives 600, then 1000 − 600 = 400. The Math.Max call keeps
                                    // the last share from going below zero.
                                    double allocationGross = allocationIndex == selectedPlan.Count - 1
                                        ? Math.Max(0d, grossRevenue - allocatedGross)
                                        : grossRevenue * allocation.UnitsToDeliver / contractToDeliver.QuantityUnits;
                                    RegisterSoldAircraftUnits(
                                        allocation.Candidate.DesignId,
                                        allocation.UnitsToDeliver,
                                        allocationGross,
                                        contractToDeliver.Id);
                                    // Each allocation is also registered as a civil fleet delivery
                                    // under the contract, with its own catalog item and unit
                                    // count.
                                    RegisterCivilFleetDelivery(
                                        contractToDeliver,
                                        allocation.Candidate.CatalogItem,
                                        allocation.UnitsToDeliver);
                                    allocatedGross += allocationGross;
                                }

                                // Inventory for the accounting report is valued from warehouse
                                // stock after the withdrawal, using the catalog that includes
                                // drafts.
                                if (_accountingSystem != null && _productionFactory != null)
                                {
                                    IReadOnlyDictionary<string, InventoryValueEntry> inventoryForReport =
                                        CalculateInventoryWithSupport(_productionFactory.WarehouseUnitsByDesign, catalogByDesignId);
                                    // Income is booked once for the whole contract's gross
                                    // revenue, not per allocation, tagged with a "civil:" key
                                    // built from the contract id.
                                    _accountingSystem.RegisterContractIncome(
                                        _elapsedMonths,
                                        _currentDate,
                                        grossRevenue,
                                        inventoryForReport,
                                        "Contract delivery income: " + contractToDeliver.Id,
                                        "civil:" + contractToDeliver.Id);
                                }
                            }
                        }
                    }
                }

                // The archive count covers both delivered and canceled contracts.
                int pastOrderCount = _contractBoard.DeliveredContracts.Count
                    + _contractBoard.CanceledContracts.Count;
                DrawSection("Past Orders");
                DrawMetric("Archived Orders", pastOrderCount, "0");
                GUILayout.Label("Use the 'Past Orders' button in Contracts tab (left bottom) to review fulfilled and canceled orders.");
            }
        }

        /// <summary>
        /// Sorts the contract into one delivery status. Specification matching runs over the full
        /// catalog (drafts too); stock that can be delivered counts only approved designs of the
        /// delivery catalog. Expected profit uses the cheapest plan when stock covers the order,
        /// else the cheapest matching type's production cost for the whole quantity. Cached per
        /// contract while the contract UI cache is active.
        /// </summary>
        private ContractAvailabilitySnapshot BuildContractAvailabilitySnapshot(
            Contract contract,
            ContractBoard board,
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> deliveryCatalogByDesignId,
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalogByDesignId,
            IReadOnlyDictionary<string, int> warehouseByDesign)
        {
            // The cache key is the contract object itself, and it is only read and written while
            // the cache scope is active.
            if (_contractUiCacheActive && _contractUiAvailability.TryGetValue(contract, out ContractAvailabilitySnapshot cached))
            {
                return cached;
            }

            // Every catalog item, drafts included, is evaluated once, and that one evaluation
            // feeds both the matching list and the eligible list.
            var reports = catalogByDesignId.Values
                .Select(item => (Item: item, Report: EvaluateContractForUi(contract, board, item.Aircraft)))
                .ToList();
            List<FactoryAircraftTypeCatalogItem> matching = reports.Where(entry => entry.Report.CanDeliver).Select(entry => entry.Item).ToList();
            // Stock candidates come from the full catalog but are then limited to designs in the
            // delivery catalog, so drafts in the warehouse never make a contract Ready.
            List<ContractDeliveryCandidate> stock = BuildContractDeliveryCandidates(contract, board, catalogByDesignId, warehouseByDesign)
                .Where(candidate => deliveryCatalogByDesignId.ContainsKey(candidate.DesignId))
                .ToList();
            IReadOnlyList<ContractDeliveryAllocation> plan = BuildCheapestContractDeliveryPlan(contract.QuantityUnits, stock);
            // Without a required category every saved type counts as eligible, so only the
            // specifications can fail.
            AircraftCategory? category = contract.Requirements.RequiredCategory;
            // Eligible types are sorted by fewest unmet requirements, so the first entry is the
            // closest miss reported in the snapshot.
            var eligible = reports
                .Where(entry => !category.HasValue || entry.Item.GetQualifiedCategoriesForYear(_currentDate.Year).Contains(category.Value))
                .OrderBy(entry => entry.Report.UnmetRequirements.Count)
                .ToList();
            // Statuses are checked in a fixed order: Ready when approved stock covers the
            // quantity, else ProductionRequired when any type meets the specs, else
            // SpecificationsInsufficient when some type has the required category (or none is
            // required and the catalog is not empty), else NoEligibleType.
            ContractDeliveryStatus status = plan.Count > 0 ? ContractDeliveryStatus.Ready
                : matching.Count > 0 ? ContractDeliveryStatus.ProductionRequired
                : eligible.Count > 0 ? ContractDeliveryStatus.SpecificationsInsufficient
                : ContractDeliveryStatus.NoEligibleType;
            // Without a full plan, cost is the quantity times the cheapest matching type's unit
            // cost. For example, 20 units at a cheapest 1.5M gives 30M. When nothing matches,
            // DefaultIfEmpty makes the minimum zero, but profit is then forced to zero anyway.
            double cost = plan.Count > 0
                ? plan.Sum(allocation => allocation.Candidate.UnitFulfillmentCost * allocation.UnitsToDeliver)
                : contract.QuantityUnits * matching.Select(item => CalculateAircraftUnitCostWithManDayLabor(item.Aircraft)).DefaultIfEmpty().Min();
            // The closest-miss name is empty when nothing is eligible. Unmet requirements are
            // filled only for SpecificationsInsufficient, which guarantees eligible[0] exists when
            // it is read.
            var snapshot = new ContractAvailabilitySnapshot(
                contract,
                plan.Count > 0,
                matching.Count > 0,
                matching.Count > 0 ? GetContractTotalPrice(contract) - cost : 0d,
                status,
                stock.Sum(candidate => candidate.StockUnits),
                matching.Select(item => item.DisplayName).ToArray(),
                eligible.Count > 0 ? eligible[0].Item.DisplayName : string.Empty,
                status == ContractDeliveryStatus.SpecificationsInsufficient ? eligible[0].Report.UnmetRequirements : Array.Empty<string>(),
                catalogByDesignId.Count);
            if (_contractUiCacheActive)
            {
                _contractUiAvailability[contract] = snapshot;
            }

            return snapshot;
        }

        /// <summary>
        /// Every stocked catalog design that meets the contract, cheapest unit cost first (ties by
        /// design id, so rows keep their order between frames). Cached per contract while the
        /// contract UI cache is active.
        /// </summary>
        private IReadOnlyList<ContractDeliveryCandidate> BuildContractDeliveryCandidates(
            Contract contract,
            ContractBoard board,
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalogByDesignId,
            IReadOnlyDictionary<string, int> warehouseByDesign)
        {
            if (_contractUiCacheActive && _contractUiCandidates.TryGetValue(contract, out IReadOnlyList<ContractDeliveryCandidate> cached))
            {
                return cached;
            }

            // Designs with zero stock, or missing from the given catalog, are skipped before the
            // contract is evaluated. Each remaining design becomes a candidate that holds its full
            // stock and its unit cost including labor.
            ContractDeliveryCandidate[] candidates = warehouseByDesign
                .Where(entry => entry.Value > 0
                    && catalogByDesignId.TryGetValue(entry.Key, out FactoryAircraftTypeCatalogItem item)
                    && EvaluateContractForUi(contract, board, item.Aircraft).CanDeliver)
                .Select(entry => new ContractDeliveryCandidate(
                    entry.Key,
                    catalogByDesignId[entry.Key],
                    entry.Value,
                    CalculateAircraftUnitCostWithManDayLabor(catalogByDesignId[entry.Key].Aircraft)))
                .OrderBy(candidate => candidate.UnitFulfillmentCost)
                .ThenBy(candidate => candidate.DesignId, StringComparer.Ordinal)
                .ToArray();
            // The cache is keyed only by contract, so within one scope the first catalog passed
            // for a contract decides the cached list.
            if (_contractUiCacheActive)
            {
                _contractUiCandidates[contract] = candidates;
            }

            return candidates;
        }

        /// <summary>
        /// Takes units from the cheapest sources first until the quantity is covered. The plan is
        /// empty when the sources together hold fewer units than the quantity.
        /// </summary>
        private static IReadOnlyList<ContractDeliveryAllocation> BuildCheapestContractDeliveryPlan(
            int quantityUnits,
            IReadOnlyList<ContractDeliveryCandidate> candidates)
        {
            // Worked case: quantity 5 with A (stock 3, cost 10) and B (stock 4, cost 12) takes 3
            // from A and 2 from B, and leaves C unused.
            var plan = new List<ContractDeliveryAllocation>();
            int remaining = quantityUnits;
            // The input is sorted again here, so the cheapest-first order holds even when callers
            // pass a list in some other order.
            foreach (ContractDeliveryCandidate candidate in candidates
                .OrderBy(item => item.UnitFulfillmentCost)
                .ThenBy(item => item.DesignId, StringComparer.Ordinal))
            {
                // Once the quantity is covered, remaining is zero and later candidates add nothing
                // to the plan.
                int units = Math.Min(remaining, candidate.StockUnits);
                if (units > 0)
                {
                    plan.Add(new ContractDeliveryAllocation(candidate, units));
                    remaining -= units;
                }
            }

            // A shortfall returns an empty plan rather than a partial one. A quantity of zero or
            // less also yields an empty plan, which callers treat as blocked.
            return remaining > 0 ? Array.Empty<ContractDeliveryAllocation>() : plan;
        }

        /// <summary>
        /// Reads like "3x Alpha, 2x Beta" in the delivery message.
        /// </summary>
        private static string BuildContractDeliveryPlanSummary(IReadOnlyList<ContractDeliveryAllocation> plan)
        {
            // Joins each allocation as count, "x " and display name, in plan order.
            return string.Join(", ", plan.Select(allocation =>
                FormatUiInteger(allocation.UnitsToDeliver) + "x " + allocation.Candidate.CatalogItem.DisplayName));
        }

        /// <summary>
        /// Applies the four contract filters of the Contracts tab. The status filter names the
        /// delivery statuses one to one after its All entry.
        /// </summary>
        private bool MatchesContractFilters(ContractAvailabilitySnapshot snapshot)
        {
            Contract contract = snapshot.Contract;
            // The deliverability filter tests one flag at a time: CanBeDeliveredOnly needs a full
            // stock plan, and CanProfitOnly needs positive expected profit to be possible.
            return (_contractDeliverabilityFilter != ContractDeliverabilityFilter.CanBeDeliveredOnly || snapshot.CanBeDeliveredNow)
                && (_contractDeliverabilityFilter != ContractDeliverabilityFilter.CanProfitOnly || snapshot.CanProfit)
                && (_contractDeliveryStatusFilter == ContractDeliveryStatusFilter.All
                    || _contractDeliveryStatusFilter.ToString() == snapshot.DeliveryStatus.ToString())
                && (!_contractRequestedCategoryFilterEnabled || contract.Requirements.RequiredCategory == _contractRequestedCategoryFilter)
                && contract.QuantityUnits >= _contractQuantityFilterMin
                && contract.QuantityUnits <= _contractQuantityFilterMax;
        }

        /// <summary>
        /// Drops remembered source choices and exclusions of contracts that are no longer open and
        /// of designs missing from the catalog; an exclusion set left empty is removed.
        /// </summary>
        private void PruneContractDeliverySelections(
            IReadOnlyList<Contract> openContracts,
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalogByDesignId)
        {
            // Contract ids are compared ordinally, the same way the per-contract dictionaries key
            // them.
            var openIds = new HashSet<string>(openContracts.Select(contract => contract.Id), StringComparer.Ordinal);
            // Both loops run over array copies, so entries can be removed from the dictionaries
            // while looping.
            foreach (KeyValuePair<string, string> selection in _selectedWarehouseDesignByContractId.ToArray())
            {
                // A remembered source choice is dropped when its contract has closed or its design
                // has left the catalog.
                if (!openIds.Contains(selection.Key) || !catalogByDesignId.ContainsKey(selection.Value))
                {
                    _selectedWarehouseDesignByContractId.Remove(selection.Key);
                }
            }

            foreach (KeyValuePair<string, HashSet<string>> exclusion in _excludedWarehouseDesignByContractId.ToArray())
            {
                // Exclusion sets are edited in place first. A set is then removed when its
                // contract has closed or when nothing is left in it, which keeps a null set
                // meaning "nothing excluded".
                exclusion.Value.RemoveWhere(designId => !catalogByDesignId.ContainsKey(designId));
                if (!openIds.Contains(exclusion.Key) || exclusion.Value.Count == 0)
                {
                    _excludedWarehouseDesignByContractId.Remove(exclusion.Key);
                }
            }
        }
    }
}
