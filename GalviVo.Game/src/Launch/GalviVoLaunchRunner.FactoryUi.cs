/*
 * Draws the factory screens with Unity's immediate-mode GUI. These are a per-line cost comparison
 * of an equipment set against hand-built production, a central depot of production equipment with
 * reinstall and sell actions, and a monthly factory report with warehouse scrapping and engine
 * results. Because the drawing code runs on every GUI pass, button clicks are caught while
 * controls are drawn. Warehouse scrapping is deferred until the loop over stock has finished.
 * State kept between passes lives in runner fields: per-design scrap quantity text, the depot
 * install-target index and the action message shown to the player. Stale scrap inputs are pruned
 * before the warehouse is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Projects the monthly labor economics of one equipment set on a factory line and draws
        /// them, compared with a HandBuilt line. The projection uses the line's requested output
        /// capped by the factory's maximum, the tier's man-day multiplier and the tier's upkeep
        /// share of purchase cost. It then estimates how many aircraft repay the price paid above a
        /// HandBuilt set. Recorded lifetime totals from the equipment state are shown separately.
        /// </summary>
        private void DrawFactoryLineEconomics(
    FactorySiteState factory,
    FactoryEquipmentState equipment)
        {
            // Draws nothing when there is no production factory or the site has no line.
            if (_productionFactory is null || factory.Line is null)
            {
                return;
            }

            // A design missing from the production catalog also draws nothing. The same catalog is
            // built again below to cap the scheduled output.
            if (!BuildProductionCatalog(false, true).TryGetValue(
                equipment.DesignId,
                out FactoryAircraftTypeCatalogItem catalogItem))
            {
                return;
            }

            // The line's own hand-built work: engine work counts only when the line builds its
            // engines, as in production.
            double handBuiltLabor = _productionFactory.GetUnitManDays(
                catalogItem, FactoryAutomationTier.HandBuilt);
            // Labor man-days are costed at 80 each. For example, 120 MD cost 9,600. A tier
            // multiplier of 0.5 gives an actual cost of 4,800 and a gross saving of 4,800 per
            // aircraft.
            double handBuiltUnitCost = handBuiltLabor * 80.0;
            // The tier multiplier scales the hand-built labor cost. The labor-per-aircraft label
            // below applies the same multiplier to man-days, so both labels show the same ratio.
            double actualUnitCost =
                handBuiltUnitCost *
                FactoryBalance.GetProductionManDayMultiplier(
                    equipment.AutomationTier);
            // Clamped at zero, so a tier whose multiplier is above 1 shows no saving instead of a
            // negative one.
            double grossUnitSaving = Math.Max(
                0,
                handBuiltUnitCost - actualUnitCost);
            // Monthly upkeep is a tier-specific share of the purchase price. For example, a set
            // bought for 1,000,000 with a 0.01 share costs 10,000 per month.
            double monthlyEquipmentUpkeep =
                equipment.PurchaseCost *
                FactoryBalance.GetMonthlyActiveEquipmentCostShare(
                    equipment.AutomationTier);
            // The schedule is the smaller of the requested units and the factory's maximum monthly
            // output. For example, 12 requested against a cap of 8 schedules 8.
            int scheduledUnits = Math.Min(
                _productionFactory.GetRequestedAircraftUnits(factory.FactoryId),
                _productionFactory.GetMaximumMonthlyOutput(factory.FactoryId, BuildProductionCatalog(false, true)));
            double monthlyGrossSaving = grossUnitSaving * scheduledUnits;
            // Upkeep is only charged against a month with scheduled output. With 8 units at 4,800
            // each, 38,400 gross minus 10,000 upkeep nets 28,400. With 0 units both terms are 0.
            double monthlyNetSaving =
                monthlyGrossSaving -
                (scheduledUnits > 0 ? monthlyEquipmentUpkeep : 0);
            // This is the purchase price of a HandBuilt set of the same building size. It is the
            // baseline that the automation premium is measured from.
            double hybridPremium = FactoryBalance.GetEquipmentPurchaseCost(
                FactoryAutomationTier.HandBuilt,
                equipment.BuildingSize);
            // Only spending above the HandBuilt set price of the same building size counts as premium
            // to recover. A set costing no more than HandBuilt has nothing to pay back.
            double automationPremium = Math.Max(
                0,
                equipment.PurchaseCost - hybridPremium);
            // This is the per-aircraft amount that pays the premium back: the gross unit saving
            // minus upkeep spread over the scheduled units. For example, 4,800 - 10,000 / 8 =
            // 3,550. It is 0 when nothing is scheduled, which leads to the no-payback message.
            double monthlyPaybackValue = scheduledUnits > 0
                ? grossUnitSaving -
                  monthlyEquipmentUpkeep / scheduledUnits
                : 0;

            // The heading says projected until the equipment reports ready.
            DrawSection(equipment.IsReady
                ? "Line Economics — versus Hand-built"
                : "Projected Line Economics — after installation");
            GUILayout.Label(
                "Labor per aircraft: " + FormatUiNumber(handBuiltLabor, "0.0") +
                " MD → " + FormatUiNumber(
                    handBuiltLabor *
                    FactoryBalance.GetProductionManDayMultiplier(
                        equipment.AutomationTier),
                    "0.0") + " MD");
            GUILayout.Label(
                "Labor cost per aircraft: " + FormatCurrency(handBuiltUnitCost) +
                " → " + FormatCurrency(actualUnitCost) + " | gross saving " +
                FormatCurrency(grossUnitSaving));
            // The upkeep shown follows the same zero-output rule as the net figure, so an idle
            // line shows 0 upkeep.
            GUILayout.Label(
                "At " + FormatUiInteger(scheduledUnits) + "/month: gross saving " +
                FormatCurrency(monthlyGrossSaving) + " | equipment upkeep " +
                FormatCurrency(scheduledUnits > 0
                    ? monthlyEquipmentUpkeep
                    : 0) + " | net " + FormatCurrency(monthlyNetSaving) +
                "/month");

            // The premium check comes first. A set costing no more than HandBuilt therefore shows
            // the baseline message even when its per-aircraft payback value is negative.
            if (automationPremium <= 0)
            {
                GUILayout.Label(
                    "Hand-built baseline: no automation premium to recover.");
            }
            else if (monthlyPaybackValue <= 0)
            {
                GUILayout.Label(
                    "Estimated payback: no payback at the current production target.");
            }
            else
            {
                // The aircraft count is rounded up. For example, a 500,000 premium at 3,550 per
                // aircraft gives 140.8, which becomes 141.
                int paybackAircraft = (int)Math.Ceiling(
                    automationPremium / monthlyPaybackValue);
                // Progress is the lifetime units built on this set divided by the payback count,
                // clamped to 0..1. Max(…, 1) keeps the divisor positive. For example, 70 of 141
                // shows 49.6%, and 200 of 141 shows 100%.
                double progress = Math.Clamp(
                    (double)equipment.LifetimeProducedUnits /
                    Math.Max(paybackAircraft, 1),
                    0,
                    1);
                GUILayout.Label(
                    "Estimated payback: " + FormatUiInteger(paybackAircraft) +
                    " aircraft | produced on equipment " +
                    FormatUiInteger(equipment.LifetimeProducedUnits) + " | " +
                    FormatUiNumber(progress * 100.0, "0.0") + "%");
            }

            // These lifetime figures come from totals stored on the equipment, not from the
            // projection above. They can therefore differ from the monthly estimate.
            GUILayout.Label(
                "Recorded lifetime: gross labor saving " +
                FormatCurrency(equipment.CumulativeGrossLaborSavings) +
                " | active upkeep " +
                FormatCurrency(equipment.CumulativeActiveEquipmentExpenses) +
                " | net " + FormatCurrency(
                    equipment.CumulativeNetSavings));
        }

        /// <summary>
        /// Lists all aircraft production equipment after the motor equipment depot and a summary of
        /// stored sets and their storage cost. Each set gets a card with its location and labor
        /// requirement. Stored sets also get an install picker and a sell button. Installed sets
        /// are only listed.
        /// </summary>
        private void DrawEquipmentDepotView()
        {
            if (_productionFactory is null)
            {
                return;
            }

            DrawSection("Central Equipment Depot");
            DrawMotorEquipmentDepot();
            // A set counts as stored when it is not installed. Only these are counted in the
            // summary and get actions below.
            FactoryEquipmentState[] storedEquipment =
                _productionFactory.Equipment
                    .Where(item => !item.IsInstalled)
                    .ToArray();
            GUILayout.Label(
                "Stored aircraft sets: " +
                FormatUiInteger(storedEquipment.Length) + " | storage: " +
                FormatCurrency(
                    _productionFactory.GetMonthlyEquipmentStorageCost()) +
                "/month (0.01%)");
            GUILayout.Label(
                "Installed sets remain listed below with their exact factory location.");

            // The summary is drawn even when nothing is owned; only the per-set cards are skipped.
            if (_productionFactory.Equipment.Count == 0)
            {
                GUILayout.Label("No aircraft production equipment is owned.");
                return;
            }

            // Iterates over a copy, because selling a stored set inside the loop changes
            // Equipment.
            foreach (FactoryEquipmentState equipment in
                _productionFactory.Equipment.ToArray())
            {
                GUILayout.BeginVertical(GUI.skin.box);
                string location = equipment.IsInstalled
                    ? (_productionFactory.GetFactory(equipment.FactoryId)
                        ?.DisplayName ?? equipment.FactoryId) + " / Line 1"
                    : "Stored in Central Depot";
                GUILayout.Label(
                    equipment.EquipmentId + " | " +
                    ResolveAircraftDesignName(equipment.DesignId) + " | " +
                    equipment.AutomationTier + " | " +
                    equipment.BuildingSize);
                // The labor requirement is the tier multiplier as a percentage; a multiplier of
                // 0.5 shows 50%.
                GUILayout.Label(
                    "Location: " + location + " | labor requirement " +
                    FormatUiNumber(
                        FactoryBalance.GetProductionManDayMultiplier(
                            equipment.AutomationTier) * 100,
                        "0") + "% | lifetime " +
                    FormatUiInteger(equipment.LifetimeProducedUnits) +
                    " aircraft");

                if (!equipment.IsInstalled)
                {
                    // A set whose design is decommissioned gets no install picker, but the sell
                    // button below is still offered.
                    if (IsAircraftDesignDecommissioned(
                        equipment.DesignId))
                    {
                        DrawModernBadge(
                            "DECOMMISSIONED",
                            ModernUiTone.Warning);
                        GUILayout.Label(
                            "This equipment cannot be reinstalled because its aircraft type is decommissioned.");
                    }
                    else
                    {
                        // A factory qualifies as an install target only if it is operational, has
                        // no expansion months remaining, has the same building size as the set,
                        // and has no equipment assigned.
                        FactorySiteState[] installOptions =
                        _productionFactory.Factories
                            .Where(factory =>
                                factory.IsOperational &&
                                factory.ExpansionMonthsRemaining == 0 &&
                                factory.BuildingSize ==
                                    equipment.BuildingSize &&
                                _productionFactory
                                    .GetEquipmentForFactory(
                                        factory.FactoryId) is null)
                            .ToArray();

                        if (installOptions.Length > 0)
                        {
                            // One index field is shared by every stored set's picker. It is
                            // clamped against each set's own option count before use. For example,
                            // a stored index of 3 with two options becomes 1, which keeps the
                            // array access below in range.
                            _factoryDepotInstallTargetIndex = Mathf.Clamp(
                                _factoryDepotInstallTargetIndex,
                                0,
                                installOptions.Length - 1);
                            _factoryDepotInstallTargetIndex =
                                DrawFactoryChoice(
                                    "depot.target:" +
                                        equipment.EquipmentId,
                                    "Install " + equipment.EquipmentId +
                                    " in",
                                    _factoryDepotInstallTargetIndex,
                                    installOptions
                                        .Select(factory => factory.DisplayName)
                                        .ToArray());
                            FactorySiteState installTarget =
                                installOptions[
                                    _factoryDepotInstallTargetIndex];
                            // The button shows 3% of the purchase price as the relocation cost,
                            // for example 30,000 for a 1,000,000 set. The amount booked is the
                            // installCost returned by TryReinstallEquipment.
                            double cost = equipment.PurchaseCost * 0.03;
                            // The conditions short-circuit in order: the click, then an accounting
                            // system, then the reinstall attempt against current cash. Relocation
                            // is booked and the message set only when all three succeed.
                            if (PlannerPrimaryButton(
                                "depot.install:" +
                                    equipment.EquipmentId,
                                "Install in " +
                                    installTarget.DisplayName + " — " +
                                    FormatCurrency(cost) + " / " +
                                    FormatUiInteger(
                                        FactoryBalance
                                            .GetReinstallationMonths(
                                                equipment
                                                    .AutomationTier)) +
                                    " months",
                                GUILayout.Height(
                                    26f)) &&
                                _accountingSystem is not null &&
                                _productionFactory
                                    .TryReinstallEquipment(
                                        equipment.EquipmentId,
                                        installTarget.FactoryId,
                                        _accountingSystem.Cash,
                                        out double installCost,
                                        out string installMessage))
                            {
                                BookEquipmentRelocation(
                                    equipment.EquipmentId,
                                    installCost);
                                _factoryActionMessage = installMessage;
                            }
                        }
                        else
                        {
                            GUILayout.Label(
                                "No empty operational " +
                                equipment.BuildingSize +
                                " factory is available for installation.");
                        }
                    }

                    // Selling is offered for every stored set, including decommissioned ones.
                    if (PlannerButton(
                        "depot.sell:" + equipment.EquipmentId,
                        "Sell Stored Equipment (15%)",
                        GUILayout.Height(24)))
                    {
                        // On a successful sale, inventory valuation is recalculated from the
                        // warehouse and the full catalog before the disposal is booked with the
                        // returned proceeds. On failure, only the returned message is shown.
                        if (_productionFactory.TryScrapStoredEquipment(
                            equipment.EquipmentId,
                            out double proceeds,
                            out string message))
                        {
                            CalculateInventoryWithSupport(
                                _productionFactory.WarehouseUnitsByDesign,
                                BuildProductionCatalog(false, true));
                            BookEquipmentDisposal(
                                equipment.EquipmentId,
                                proceeds);
                            _factoryActionMessage = message +
                                " Proceeds: " + FormatCurrency(proceeds) + ".";
                        }
                        else
                        {
                            _factoryActionMessage = message;
                        }
                    }
                }

                GUILayout.EndVertical();
            }
        }
        /// <summary>
        /// Drops saved scrap-quantity text for designs that no longer appear in the warehouse
        /// snapshot, so an old entry does not come back if the design is stocked again. The stale
        /// keys are copied to an array first, because removing entries while enumerating a
        /// dictionary's Keys would throw. Design ids are compared ordinally.
        /// </summary>
        private void PruneFactoryScrapQuantityInputs(
            IReadOnlyDictionary<string, int> liveWarehouseSnapshot)
        {
            HashSet<string> liveDesignIds = new HashSet<string>(
                liveWarehouseSnapshot.Keys,
                StringComparer.Ordinal);

            string[] staleDesignIds = _factoryScrapQuantityInputByDesignId.Keys
                .Where(designId => !liveDesignIds.Contains(designId))
                .ToArray();

            for (int index = 0; index < staleDesignIds.Length; index++)
            {
                _factoryScrapQuantityInputByDesignId.Remove(
                    staleDesignIds[index]);
            }
        }
        /// <summary>
        /// Carries out one scrap request. It validates the inputs, withdraws the units from the
        /// warehouse, confirms the withdrawal in the inventory journal, books income for positive
        /// proceeds, and resets the design's quantity text. Input and withdrawal failures only set
        /// the action message. A journal that does not confirm the scrap raises an exception
        /// instead.
        /// </summary>
        private void ProcessFactoryScrap(
            string designId,
            string designName,
            int unitsToScrap,
            double unitProductionCost,
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem>
                fullProductionCatalog)
        {
            if (_productionFactory is null)
            {
                _factoryActionMessage = "Scrap failed: production factory is not initialized.";
                return;
            }

            // A blank design id, or a quantity of zero or below, is rejected before the warehouse
            // is touched.
            if (string.IsNullOrWhiteSpace(designId) || unitsToScrap <= 0)
            {
                _factoryActionMessage = "Scrap failed: invalid design or quantity.";
                return;
            }

            // The journal and income texts use the trimmed design name, or the id when no name is
            // given.
            string normalizedDesignName = string.IsNullOrWhiteSpace(designName)
                ? designId
                : designName.Trim();
            // Negative production costs are treated as 0, so proceeds are never negative.
            double normalizedProductionCost = Math.Max(unitProductionCost, 0);

            // If the warehouse refuses the withdrawal, nothing else happens; its message is shown
            // after the failure prefix.
            if (!_productionFactory.TryWithdrawFromWarehouse(
                designId,
                unitsToScrap,
                out string scrapMessage))
            {
                _factoryActionMessage = "Scrap failed: " + scrapMessage;
                return;
            }

            // Proceeds are half the production cost per unit. For example, 3 units costing 200,000
            // each return 300,000.
            double scrapProceeds = normalizedProductionCost *
                0.5 *
                unitsToScrap;
            // The journal entry is keyed "aircraft:" plus the design id and carries the design
            // context. A false result throws rather than showing a message.
            if (!_inventoryJournal.ConfirmAircraftScrap(
                "aircraft:" + designId,
                unitsToScrap,
                scrapProceeds,
                new InventoryContext
                {
                    DesignId = designId,
                    DesignName = normalizedDesignName,
                    ServiceKind = "Aircraft scrap"
                }))
            {
                throw new InvalidOperationException(
                    "Aircraft scrap must refer to its recorded warehouse withdrawal.");
            }

            // Income is registered only with an accounting system and positive proceeds, so
            // designs with zero cost scrap without any booking. The inventory passed along is
            // recalculated after the withdrawal.
            if (_accountingSystem is not null && scrapProceeds > 0)
            {
                IReadOnlyDictionary<string, InventoryValueEntry> inventory =
                    CalculateInventoryWithSupport(
                        _productionFactory.WarehouseUnitsByDesign,
                        fullProductionCatalog);
                _accountingSystem.RegisterContractIncome(
                    _elapsedMonths,
                    _currentDate,
                    scrapProceeds,
                    inventory,
                    "Scrap income: " + normalizedDesignName + " x" +
                        FormatUiInteger(unitsToScrap),
                    null);
            }
            // After a successful scrap, that design's quantity field goes back to 1.
            _factoryScrapQuantityInputByDesignId[designId] = "1";
            _factoryActionMessage = "Scrapped " +
                FormatUiInteger(unitsToScrap) + " units of '" +
                normalizedDesignName + "'. Recovered " +
                FormatCurrency(scrapProceeds) +
                " (50% of production cost, no MD refund).";
        }

        /// <summary>
        /// Draws the factory report in three parts: the latest monthly report with per-line
        /// results, a warehouse snapshot with scrap controls, and the integrated engine production
        /// report. The warehouse snapshot is drawn even before any month has been processed. The
        /// engine section needs a report.
        /// </summary>
        private void DrawFactoryReport()
        {
            DrawSection("Factory Report");

            if (_productionFactory is null)
            {
                DrawError("Production factory is not initialized.");
                return;
            }

            // The flag is read once here and checked again after the warehouse section to decide
            // whether the engine section is drawn.
            bool reportExists = _lastFactoryReport is not null;
            if (!reportExists)
            {
                GUILayout.Label("No factory month processed yet. Press Next Month.");
            }
            else
            {
                FactoryMonthlyProductionReport report = _lastFactoryReport;

                GUILayout.Label("Report Date: " + FormatSimulationDate(report.Date));
                DrawMetric("Operational Factories", _productionFactory.OperationalFactoryCount, "0");
                DrawMetric("Factories Under Construction", _productionFactory.FactoriesUnderConstructionCount, "0");
                DrawMetric("Produced Aircraft", report.TotalAircraftProduced, "0");
                DrawMetric("Warehouse Aircraft Units", report.TotalWarehouseUnits, "0");
                DrawMetric("Available MD", report.TotalAvailableManDays, "0.0");
                DrawMetric("Building Limit (MD)", report.TotalPhysicalCapacityManDays, "0");
                DrawMetric("Support Production (MD)", report.SupportProductionManDays, "0.0");
                DrawMetric("Building Utilization (%)", report.PhysicalCapacityUtilization * 100.0, "0.0");
                DrawMetric("Used MD", report.TotalUsedManDays, "0.0");
                DrawMetric("Capacity Utilization", report.CapacityUtilization * 100.0, "0.0");

                DrawSection("Line Results");
                for (int i = 0; i < report.LineReports.Count; i++)
                {
                    LineProductionReport lineReport = report.LineReports[i];

                    GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label(lineReport.FactoryDisplayName + " | Line 1 | " + lineReport.AssignedDesignName);
                    GUILayout.Label("Status: " + lineReport.StatusMessage);
                    if (!string.IsNullOrWhiteSpace(lineReport.AssignedDesignId))
                    {
                        GUILayout.Label("Qualified Categories: " + ResolveAircraftCategoryName(lineReport.AssignedDesignId));
                        TryDrawAircraftPictureByDesignId(lineReport.AssignedDesignId, 220f, 130f);
                    }
                    GUILayout.Label("Produced: " + FormatUiInteger(lineReport.ProducedUnits));
                    // With automatic replenishment, the line shows its design's stock target, or
                    // "unlimited" when no target is set, instead of a production target.
                    if (_productionFactory?.AutomaticStockReplenishment == true)
                    {
                        int? stockTarget =
                            _productionFactory.GetAircraftStockTarget(
                                lineReport.AssignedDesignId);
                        GUILayout.Label(
                            "Automatic replenishment · stock limit: " +
                            (stockTarget.HasValue
                                ? FormatUiInteger(stockTarget.Value)
                                : "unlimited"));
                        GUILayout.Label(
                            "Total built: " +
                            FormatUiInteger(lineReport.LifetimeProducedUnits));
                    }
                    else if (lineReport.TotalProductionTargetUnits > 0)
                    {
                        // The remaining count is clamped at zero. For example, a target of 10 with
                        // 12 built shows remaining 0.
                        int remaining = Math.Max(
                            lineReport.TotalProductionTargetUnits -
                                lineReport.LifetimeProducedUnits,
                            0);
                        GUILayout.Label(
                            "Total Target: " + FormatUiInteger(
                                lineReport.LifetimeProducedUnits) + "/" +
                            FormatUiInteger(
                                lineReport.TotalProductionTargetUnits) +
                            " (remaining " + FormatUiInteger(remaining) + ")");
                    }
                    else
                    {
                        GUILayout.Label(
                            "Total Target: no limit | Built: " +
                            FormatUiInteger(
                                lineReport.LifetimeProducedUnits));
                    }
                    GUILayout.Label("Auto Staff: " + FormatUiInteger(lineReport.Employees));
                    GUILayout.Label(
                        "MD: " + FormatUiNumber(lineReport.UsedManDays, "0.0") + "/" +
                        FormatUiNumber(lineReport.AvailableManDays, "0.0") +
                        " | Carry: " + FormatUiNumber(lineReport.CarryOverManDays, "0.0"));
                    GUILayout.Label("Capacity: " + FormatUiInteger(lineReport.CapacityUnitsAtCurrentStaff) + " units");
                    GUILayout.Label(
                        "Labor: " + FormatCurrency(
                            lineReport.BaselineLaborExpenses) +
                        " Hand-built → " + FormatCurrency(
                            lineReport.ActualLaborExpenses) +
                        " actual | gross saving " + FormatCurrency(
                            lineReport.GrossLaborSavings));
                    // The net line saving is computed here as gross labor saving minus equipment
                    // upkeep from the same line report.
                    GUILayout.Label(
                        "Equipment upkeep: " + FormatCurrency(
                            lineReport.ActiveEquipmentExpenses) +
                        " | net line saving " + FormatCurrency(
                            lineReport.GrossLaborSavings -
                            lineReport.ActiveEquipmentExpenses));
                    GUILayout.Label(
                        "Warehouse Units For Type: " + FormatUiInteger(lineReport.WarehouseUnitsAfterProduction));
                    GUILayout.EndVertical();
                }
            }

            DrawSection("Warehouse Snapshot");
            // The warehouse snapshot and the full catalog are read once per draw. The stale scrap
            // inputs are pruned before any card reads them.
            IReadOnlyDictionary<string, int> warehouseByDesign = _productionFactory.WarehouseUnitsByDesign;
            IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> fullProductionCatalogForScrap = BuildProductionCatalog(false, true);
            PruneFactoryScrapQuantityInputs(warehouseByDesign);
            if (warehouseByDesign.Count == 0)
            {
                GUILayout.Label("No aircraft in warehouse.");
            }
            else
            {
                // Scrap clicks are only recorded during the loop and carried out after it. The
                // warehouse dictionary being enumerated is therefore not changed mid-loop, and at
                // most one scrap runs per pass.
                string pendingScrapDesignId = null;
                string pendingScrapDesignName = string.Empty;
                int pendingScrapUnits = 0;
                double pendingScrapUnitProductionCost = 0;

                // Designs with the most units come first; ties are ordered by ordinal design id.
                foreach (KeyValuePair<string, int> inventoryEntry in warehouseByDesign
                    .OrderByDescending(item => item.Value)
                    .ThenBy(item => item.Key, StringComparer.Ordinal))
                {
                    string designDisplayName = ResolveAircraftDesignName(inventoryEntry.Key);
                    string categoryName = ResolveAircraftCategoryName(inventoryEntry.Key);
                    int availableForScrap = inventoryEntry.Value;

                    // A stocked design with no catalog entry gets a card without scrap controls,
                    // since its cost, and so its scrap value, is unknown.
                    if (!fullProductionCatalogForScrap.TryGetValue(
                        inventoryEntry.Key,
                        out FactoryAircraftTypeCatalogItem catalogItem))
                    {
                        GUILayout.BeginVertical(GUI.skin.box);
                        GUILayout.Label(designDisplayName + " (" + categoryName + ")");
                        TryDrawAircraftPictureByDesignId(inventoryEntry.Key, 200f, 120f);
                        GUILayout.Label(FormatUiInteger(availableForScrap) + " units");
                        DrawError("Scrap unavailable: saved aircraft definition was not found.");
                        GUILayout.EndVertical();
                        continue;
                    }

                    // Production cost is clamped at zero, and the value shown per unit is half of
                    // it, matching the proceeds formula used when scrapping.
                    double unitProductionCost = Math.Max(
                        catalogItem.Aircraft.Performance.TotalProductionCost,
                        0);
                    double unitScrapValue = unitProductionCost *
                        0.5;
                    // A missing or blank saved input starts at 1.
                    if (!_factoryScrapQuantityInputByDesignId.TryGetValue(
                        inventoryEntry.Key,
                        out string scrapQuantityInput) ||
                        string.IsNullOrWhiteSpace(scrapQuantityInput))
                    {
                        scrapQuantityInput = "1";
                    }

                    GUILayout.BeginVertical(GUI.skin.box);
                    GUILayout.Label(designDisplayName + " (" + categoryName + ")");
                    TryDrawAircraftPictureByDesignId(inventoryEntry.Key, 200f, 120f);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(FormatUiInteger(availableForScrap) + " units", GUILayout.Width(120));
                    GUILayout.Label("Scrap value / unit: " + FormatCurrency(unitScrapValue), GUILayout.Width(230));
                    GUILayout.Label("Units", GUILayout.Width(40));
                    // The edited text is written back per design so it survives to the next GUI
                    // pass, even while it is invalid.
                    scrapQuantityInput = DrawDragSelectTextField(
                        BuildControlName("text", "scrap:" + inventoryEntry.Key),
                        scrapQuantityInput,
                        GUILayout.Width(90));
                    _factoryScrapQuantityInputByDesignId[inventoryEntry.Key] = scrapQuantityInput;

                    // Scrap is enabled only for a positive integer no larger than the stock. Scrap
                    // All needs at least one unit. GUI.enabled is reset afterwards so later
                    // controls are not left disabled.
                    bool requestedQuantityIsValid = TryParsePositiveInt(scrapQuantityInput, out int requestedQuantity);
                    GUI.enabled = requestedQuantityIsValid && requestedQuantity <= availableForScrap;
                    if (GUILayout.Button("Scrap", GUILayout.Width(90), GUILayout.Height(24)))
                    {
                        pendingScrapDesignId = inventoryEntry.Key;
                        pendingScrapDesignName = designDisplayName;
                        pendingScrapUnits = requestedQuantity;
                        pendingScrapUnitProductionCost = unitProductionCost;
                    }

                    GUI.enabled = availableForScrap > 0;
                    if (GUILayout.Button("Scrap All", GUILayout.Width(110), GUILayout.Height(24)))
                    {
                        pendingScrapDesignId = inventoryEntry.Key;
                        pendingScrapDesignName = designDisplayName;
                        pendingScrapUnits = availableForScrap;
                        pendingScrapUnitProductionCost = unitProductionCost;
                    }
                    GUI.enabled = true;

                    GUILayout.EndHorizontal();
                    // Only a parsed quantity above the stock shows an error; unparseable text just
                    // leaves Scrap disabled.
                    if (requestedQuantityIsValid && requestedQuantity > availableForScrap)
                    {
                        DrawError("Requested scrap quantity (" + FormatUiInteger(requestedQuantity) +
                            ") exceeds available units (" + FormatUiInteger(availableForScrap) + ").");
                    }
                    GUILayout.EndVertical();
                }

                // The deferred scrap runs only if a button set a design id and a positive unit
                // count during the loop.
                if (!string.IsNullOrWhiteSpace(pendingScrapDesignId) && pendingScrapUnits > 0)
                {
                    ProcessFactoryScrap(
                        pendingScrapDesignId,
                        pendingScrapDesignName,
                        pendingScrapUnits,
                        pendingScrapUnitProductionCost,
                        fullProductionCatalogForScrap);
                }
            }

            // Without a report there is no engine report, so the method ends after the warehouse
            // snapshot.
            if (!reportExists)
            {
                return;
            }

            DrawSection("Integrated Engine Production");
            EngineFactoryProductionReport engineReport = _lastFactoryReport.EngineFactoryReport;
            DrawMetric("Required Engines", engineReport.TotalRequiredEngines, "0");
            DrawMetric("Produced Engines", engineReport.TotalProducedEngines, "0");
            DrawMetric("Discarded Engines", engineReport.TotalDiscardedEngines, "0");
            DrawMetric("Auto Employees", engineReport.TotalAutoAssignedEmployees, "0");

            // Each engine entry is drawn as one row with its line id, engine name, required units
            // and discarded units.
            for (int i = 0; i < engineReport.Entries.Count; i++)
            {
                EngineProductionReport entry = engineReport.Entries[i];
                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(entry.LineId, GUILayout.Width(100));
                GUILayout.Label(entry.EngineDisplayName, GUILayout.Width(180));
                GUILayout.Label("Req " + FormatUiInteger(entry.RequiredEngines) + ", Discard " + FormatUiInteger(entry.DiscardedEngines));
                GUILayout.EndHorizontal();
            }
        }
    }
}
