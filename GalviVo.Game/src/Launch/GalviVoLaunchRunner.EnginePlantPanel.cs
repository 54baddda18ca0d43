/*
 * Runs the motor-plant side of the launch runner: it turns fleet service needs and, in
 * separate-engine mode, aircraft assembly capacity into engine manufacturing demand, and it draws
 * the IMGUI panels for plant construction, product configuration, production status and the
 * stored-equipment depot. Configuration edits live in a per-site draft in `_enginePlantDrafts`,
 * keyed by site id. A draft is rebuilt whenever the plant's own design, tier and targets no longer
 * match the signature stored in it. Actions that change the network store their result text in
 * `_enginePlantMessage` or `_factoryActionMessage`. Several of them set `_factoryPlannerRefreshAt`
 * to 0 afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Balance;
using GalviVo.Core.Factories;
using GalviVo.Core.Accounting;
using GalviVo.Core.Research;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps a runway class to its configured length in meters; any value other than Short,
        /// Medium or Long falls back to the medium length.
        /// </summary>
        static double ResolveRunwayLengthMeters(RunwayType runwayType)
        {
            switch(runwayType)
            {
                case RunwayType.Short: return PlaneDesignerBalance.Airframe.RunwayShortLengthMeters;
                case RunwayType.Medium: return PlaneDesignerBalance.Airframe.RunwayMediumLengthMeters;
                case RunwayType.Long: return PlaneDesignerBalance.Airframe.RunwayLongLengthMeters;
                default: return PlaneDesignerBalance.Airframe.RunwayMediumLengthMeters;
            }
        }

        /// <summary>
        /// Joins design id, numeric tier, monthly target and part reserve with '|', for example
        /// "E7|2|40|120". A draft stays valid only while this string matches, so any outside change
        /// to one of these four values replaces the draft.
        /// </summary>
        static string EnginePlantDraftSignature(EngineManufacturingSite site)
        {
            return string.Format("{0}|{1}|{2}|{3}",site.EngineDesignId,(int)site.AutomationTier,site.MonthlyEngineTarget,site.PartReserve);
        }

        /// <summary>
        /// Turns on automatic stock replenishment and, only in separate-engine mode, connects
        /// assembly to manufactured engine stock. In legacy mode the external supply is cleared to
        /// null. Nothing happens when no production factory exists.
        /// </summary>
        void ConfigureAircraftEngineSupply()
        {
            if(_productionFactory!=null)
            {
                _productionFactory.AutomaticStockReplenishment=true;
                _productionFactory.ExternalEngineSupply=_separateEngineProduction
                    ? new ManufacturedAircraftEngineSupply(this)
                    : null;
            }
        }

        /// <summary>
        /// Lazily yields demand. Fleet maintenance demand always comes first, with its guaranteed
        /// flag passed through and the last flag false. Installation demand for new aircraft
        /// follows only when separate engine production is on and a production factory exists.
        /// </summary>
        IEnumerable<EngineManufacturingDemand> BuildEngineManufacturingDemand()
        {
            foreach(EngineFleetDemand demand in _fleet.GetEngineServiceDemand(_currentDate,null))
                yield return new EngineManufacturingDemand(
                    demand.EngineDesignId,
                    demand.PartsGroupId,
                    demand.ReplacementEngines,
                    demand.EngineParts,
                    demand.Guaranteed,
                    false);
            if(!_separateEngineProduction)
                yield break;
            if(_productionFactory==null)
                yield break;

            // Sums, per aircraft design id with ordinal comparison, how many airframes all
            // eligible factories could finish with this month's man-days.
            Dictionary<string,long> replacementCapacity=new Dictionary<string,long>(StringComparer.Ordinal);
            foreach(FactorySiteState factory in _productionFactory.Factories)
            {
                FactoryEquipmentState equipment=_productionFactory.GetEquipmentForFactory(factory.FactoryId);
                string designId=equipment?.DesignId;
                SavedAircraftDesign design=_savedAircraftDesigns.FirstOrDefault(item=>item.CatalogItem.DesignId==designId);
                // Skips any factory that cannot build this month: unknown or decommissioned
                // design, no line, not operational, still expanding, equipment missing or not
                // ready, or a design not cleared for production.
                if(design==null||design.IsDecommissioned||factory.Line==null||
                    !factory.IsOperational||factory.ExpansionMonthsRemaining>0||
                    equipment==null||!equipment.IsReady||!IsAircraftDesignReadyForProduction(design))
                    continue;
                Aircraft aircraft=design.CatalogItem.Aircraft;
                // Uses the aircraft-level man-day figure when it is above 1e-6; otherwise it uses
                // the airframe's own production man-days.
                double standardManDays=aircraft.Performance.AirframeProductionManDays>1e-6
                    ? aircraft.Performance.AirframeProductionManDays
                    : aircraft.Airframe.Performance.ProductionManDays;
                // The automation multiplier scales the work per unit. The 1e-6 floor keeps the
                // division below from dividing by zero.
                double manDays=Math.Max(
                    1e-6,
                    standardManDays*FactoryBalance.GetProductionManDayMultiplier(equipment.AutomationTier));
                // Units = floor((carry-over + available man-days) / man-days per unit), capped at
                // int.MaxValue. For example, 30 carried plus 170 available at 40 per unit gives 5.
                int units=(int)Math.Min(
                    int.MaxValue,
                    Math.Floor((factory.Line.CarryOverManDays+factory.AvailableManDays)/manDays));
                string model=design.CatalogItem.DesignId;
                replacementCapacity.TryGetValue(model,out long currentUnits);
                // Factories that build the same design add their units together. The long sum is
                // capped at int.MaxValue before it is stored.
                replacementCapacity[model]=Math.Min(int.MaxValue,currentUnits+units);
            }
            foreach(KeyValuePair<string,long> pair in replacementCapacity)
            {
                // Each key was added from a design found in this same list above.
                SavedAircraftDesign design=_savedAircraftDesigns.First(item=>item.CatalogItem.DesignId==pair.Key);
                // Parts demand is grouped by the engine's parts group; an engine with no group
                // uses its own research id as the group.
                string groupId=_enginePartsGroups.GetGroupId(design.EngineResearchId)?? design.EngineResearchId;
                // Engines needed = min(buildable airframes, requested airframes) × engines per
                // airframe. For example, 5 buildable, 3 requested and 2 engines each gives 6. The
                // checked block throws an OverflowException if the product overflows int.
                int expectedUnits=checked((int)Math.Min(pair.Value,_productionFactory.GetRequestedAircraftUnitsForDesign(pair.Key))*
                    design.CatalogItem.Aircraft.Airframe.Parameters.EngineCount);
                // A design with no requested or buildable units adds no demand.
                if(expectedUnits>0)
                {
                    yield return new EngineManufacturingDemand(
                        design.EngineResearchId,
                        groupId,
                        expectedUnits,
                        0,
                        false,
                        true);
                }
            }
        }

        /// <summary>
        /// Shown only for saves that still build engines inside aircraft factories. The switch goes
        /// through only if some motor site is ready and no aircraft line carries more than 1e-6
        /// man-days of work in progress.
        /// </summary>
        void DrawEngineSupplyModeSwitch()
        {
            if(!_separateEngineProduction)
            {
                DrawWrappedFactoryStatus("Legacy save: airplane factories still fabricate installed engines internally. Motor factories can already supply engine maintenance. Switch installed-engine production only after airplane WIP is zero and a motor plant is ready.");
                if(PlannerButton("engine.mode","Switch Aircraft Assembly to Manufactured Engine Stock"))
                {
                    bool conversionReady=_engineManufacturing.Sites.Any(site=>site.IsReady);
                    // The `!= true` comparison makes a missing production factory count as having
                    // no work in progress.
                    bool cleanAircraftWorkInProgress=_productionFactory?.Factories.Any(site=>
                        (site.Line?.CarryOverManDays??0)>1e-6)!=true;
                    if(!conversionReady||!cleanAircraftWorkInProgress)
                        _enginePlantMessage="Wait for a ready motor plant and finish airplane work in progress first. No paid work is discarded.";
                    else
                    {
                        _separateEngineProduction=true;
                        // Rewires the factory's engine supply at once, so assembly draws from
                        // engine stock from now on.
                        ConfigureAircraftEngineSupply();
                        _enginePlantMessage="Assembly now consumes engine stock; integrated engine"+
                            " fabrication and charges are disabled.";
                    }
                }
            }
            // The last motor-plant message is shown in both modes, not only under the legacy
            // switch.
            if(!string.IsNullOrWhiteSpace(_enginePlantMessage))
                DrawWrappedFactoryStatus(_enginePlantMessage);
        }

        /// <summary>
        /// Draws the construction timers, the man-day budget, the employee cap slider and the
        /// expansion purchase for one motor plant.
        /// </summary>
        void DrawEnginePlantBuilding(EngineManufacturingSite plant)
        {
            DrawWrappedFactoryStatus(string.Format(
                "Building {0} mo · expansion {1} mo · equipment {2} mo",
                plant.ConstructionMonthsRemaining,
                plant.ExpansionMonthsRemaining,
                plant.InstallationMonthsRemaining));
            DrawWrappedFactoryStatus("Physical "+FormatUiNumber(plant.BuildingCapacityManDays,"0")+
                " MD; available "+FormatUiNumber(plant.AvailableManDays,"0")+
                " MD. Engines and parts share this budget; automation reduces work, not building size.");
            // Physical employees = building capacity / man-days per employee, truncated. For
            // example, 2000 MD at 20 MD each allows 100 people. The current limit is clamped to
            // this before it is shown.
            int physicalEmployees=(int)(plant.BuildingCapacityManDays/FactoryBalance.EmployeeManDaysPerMonth);
            int maximumEmployees=Math.Min(plant.WorkforceEmployeeLimit,physicalEmployees);
            int employeeLimit=DrawIntSlider("Maximum Employees",maximumEmployees,0,physicalEmployees);
            // The network limit is written only when the slider value actually moved.
            if(employeeLimit!=maximumEmployees)
                _engineManufacturing.SetWorkforceEmployeeLimit(plant.SiteId,employeeLimit);
            bool guiEnabled=GUI.enabled;
            // A Large building cannot expand, so its cost is 0 and the button and shortfall line
            // are hidden.
            double expansionCost=plant.BuildingSize==FactoryBuildingSize.Large
                ? 0
                : EngineManufacturingNetwork.ExpansionCost(plant.BuildingSize);
            bool operating=!string.IsNullOrWhiteSpace(plant.EngineDesignId);
            if(operating)
                GUILayout.Label("Move equipment to the depot before expansion. Equipment only fits its original building size.");
            // The expand button is disabled while equipment is installed, while an expansion is
            // running, without an accounting system, or when cash is below the cost.
            GUI.enabled=guiEnabled && !operating && plant.ExpansionMonthsRemaining==0 &&
                _accountingSystem!=null && _accountingSystem.Cash>=expansionCost;
            if(plant.IsOperational&&plant.BuildingSize!=FactoryBuildingSize.Large&&
                PlannerPrimaryButton("engine.expand","Expand Motor Factory — "+FormatCurrency(expansionCost))&&
                _accountingSystem!=null)
            {
                double cost;
                string message;
                bool accepted=_engineManufacturing.TryExpand(
                    plant.SiteId,
                    _accountingSystem.Cash,
                    out cost,
                    out message);
                // The cost is booked only when the network accepts the expansion. The message is
                // kept either way, and the planner refresh is forced.
                if(accepted)
                    BookBuildingExpansion(true,plant.SiteId,cost,plant.ExpansionMonthsRemaining);
                _enginePlantMessage=message;
                _factoryPlannerRefreshAt=0;
            }
            // Restores the GUI enabled state so later controls are not left disabled.
            GUI.enabled=guiEnabled;
            // Shows the cash shortfall, for example cost 500k with 320k cash shows 180k.
            if(plant.IsOperational && plant.BuildingSize!=FactoryBuildingSize.Large &&
                _accountingSystem!=null && _accountingSystem.Cash<expansionCost)
                GUILayout.Label("Additional cash needed: "+FormatCurrency(expansionCost-_accountingSystem.Cash));
        }

        /// <summary>
        /// Draws the parts share, product and tier choices, the shared stock targets, the equipment
        /// approval, the move-to-depot action and last month's network report for one plant.
        /// </summary>
        void DrawEnginePlantConfiguration(EngineManufacturingSite plant)
        {
            int share=DrawFactoryPartsAllocation(
                "engine.parts-share",
                plant.PartsAllocationPercent,
                plant.AvailableManDays);
            // A changed parts share is written at once and forces a planner refresh.
            if(share!=plant.PartsAllocationPercent)
            {
                _engineManufacturing.SetPartsAllocationPercent(plant.SiteId,share);
                _factoryPlannerRefreshAt=0;
            }
            // Sorting by id (ordinal) keeps the choice indices stable from frame to frame.
            EngineManufacturingCatalogItem[] products=BuildEngineManufacturingCatalog().Values
                .OrderBy(engine=>engine.EngineDesignId,StringComparer.Ordinal)
                .ToArray();
            if(products.Length==0)
            {
                GUILayout.Label("Approve an engine to install its production equipment.");
            }
            else if(plant.IsOperational)
            {
                string draftSignature=EnginePlantDraftSignature(plant);
                // A draft is created when none exists or when the plant changed under it.
                // Otherwise edits not yet applied survive across frames.
                if(!_enginePlantDrafts.TryGetValue(plant.SiteId,out EnginePlantDraft draft) ||
                    draft.SourceSignature!=draftSignature)
                {
                    draft=new EnginePlantDraft
                    {
                        DesignId=plant.EngineDesignId,
                        Tier=(int)plant.AutomationTier,
                        StockTarget=plant.MonthlyEngineTarget,
                        PartReserve=plant.PartReserve,
                        SourceSignature=draftSignature,
                        StockTargetText=plant.MonthlyEngineTarget.ToString(CultureInfo.InvariantCulture),
                        PartReserveText=plant.PartReserve.ToString(CultureInfo.InvariantCulture)
                    };
                    _enginePlantDrafts[plant.SiteId]=draft;
                }

                // A draft design that is not in the catalog gives -1, which the clamp turns into
                // the first product.
                int productIndex=Array.FindIndex(
                    products,
                    choice=>choice.EngineDesignId==draft.DesignId);
                _enginePlantDesignSelection=DrawFactoryChoice(
                    "engine.product",
                    "Engine",
                    Mathf.Clamp(productIndex,0,products.Length-1),
                    products.Select(engine=>_savedEngines.FirstOrDefault(saved=>
                        saved.ResearchId==engine.EngineDesignId)?.Name??engine.EngineDesignId)
                        .ToArray());
                // When the product changes, both text fields reload the network's shared targets
                // for the newly chosen engine and its parts group.
                bool productChanged=draft.DesignId!=products[_enginePlantDesignSelection].EngineDesignId;
                draft.DesignId=products[_enginePlantDesignSelection].EngineDesignId;
                if(productChanged)
                {
                    draft.StockTargetText=_engineManufacturing.GetEngineStockTarget(draft.DesignId)
                        .ToString(CultureInfo.InvariantCulture);
                    draft.PartReserveText=_engineManufacturing.GetPartsStockTarget(
                        products[_enginePlantDesignSelection].PartsGroupId)
                        .ToString(CultureInfo.InvariantCulture);
                }

                bool operating=!string.IsNullOrWhiteSpace(plant.EngineDesignId);
                // While equipment is installed, the tier shown is the installed tier rather than
                // the draft's tier.
                _enginePlantTierSelection=DrawFactoryAutomationChoice(
                    "engine.automation",
                    operating ? (int)plant.AutomationTier : draft.Tier,
                    operating);
                draft.Tier=_enginePlantTierSelection;

                // Keeps the text from before this frame so the code can tell whether the user
                // typed anything.
                string engineText=draft.StockTargetText;
                string reserveText=draft.PartReserveText;
                draft.StockTargetText=DrawStockTargetInput(
                    "engine.stock-target",
                    "Shared Engine Stock Target",
                    plant.SiteId,
                    draft.StockTargetText);
                // The baseline is the target as it was when the current edit began. A null target
                // becomes 0.
                int oldEngineTarget=StockTargetEditBaseline("engine.stock-target",plant.SiteId,
                    _engineManufacturing.GetEngineStockTarget(draft.DesignId)).GetValueOrDefault();
                draft.PartReserveText=DrawStockTargetInput(
                    "engine.parts-target",
                    "Shared Parts Stock Target",
                    plant.SiteId,
                    draft.PartReserveText);
                int oldPartsTarget=StockTargetEditBaseline("engine.parts-target",plant.SiteId,
                    _engineManufacturing.GetPartsStockTarget(
                        products[_enginePlantDesignSelection].PartsGroupId)).GetValueOrDefault();
                // Both fields are parsed on every frame. Only a valid value updates the draft's
                // numeric target.
                bool validEngineTarget=TryParseStockTarget(
                    draft.StockTargetText,
                    out int engineTarget);
                bool validReserveTarget=TryParseStockTarget(
                    draft.PartReserveText,
                    out int reserveTarget);
                if(validEngineTarget)
                    draft.StockTarget=engineTarget;
                if(validReserveTarget)
                    draft.PartReserve=reserveTarget;
                // Any text change applies at once. An invalid field sends its edit-start baseline,
                // so a valid edit in the other field still goes through without overwriting this
                // one.
                if(GUI.enabled &&
                   (engineText!=draft.StockTargetText || reserveText!=draft.PartReserveText))
                {
                    _engineManufacturing.SetStockTargets(
                        draft.DesignId,
                        products[_enginePlantDesignSelection].PartsGroupId,
                        validEngineTarget ? draft.StockTarget : oldEngineTarget,
                        validReserveTarget ? draft.PartReserve : oldPartsTarget);
                    // Re-read from the plant after the call, so the next frame's signature check
                    // does not throw away this draft if the call changed the plant's values.
                    draft.SourceSignature=EnginePlantDraftSignature(plant);
                    _factoryPlannerRefreshAt=0;
                }
                if(!validEngineTarget || !validReserveTarget)
                    DrawError("Stock targets must be whole numbers from 0 to 2 147 483 647.");
                DrawWrappedFactoryStatus("Targets apply once across all plants producing this engine or compatible parts. Valid edits apply immediately everywhere."
                    +" Better equipment runs first; equal equipment shares percentage load. Motors and parts consume the SAME MD budget.");
                EngineManufacturingCatalogItem changeTo=products[_enginePlantDesignSelection];
                EngineManufacturingCatalogItem product=changeTo;
                FactoryAutomationTier tier=(FactoryAutomationTier)_enginePlantTierSelection;
                // Equipment costs nothing when the selected engine and tier equal what is
                // installed; otherwise it is the purchase price for this tier and building size.
                double cost=plant.EngineDesignId==changeTo.EngineDesignId && plant.AutomationTier==tier
                    ? 0
                    : FactoryBalance.GetEquipmentPurchaseCost(tier,plant.BuildingSize);
                DrawWrappedFactoryStatus(string.Format(
                    "Equipment {0} · setup {1} mo · +{2}% speed",
                    FormatCurrency(cost),
                    FactoryBalance.GetInitialInstallationMonths(tier),
                    FormatUiNumber((1/FactoryBalance.GetEngineProductionManDayMultiplier(tier)-1)*100,"0")));
                // The output preview appears only for an empty plant or when a different engine is
                // selected.
                if(!operating || plant.EngineDesignId!=product.EngineDesignId)
                {
                    DrawModernInfoRow("Estimated monthly output","Up to "+
                        FormatUiNumber(GetEnginePlantMonthlyCapacity(plant,product,tier),"0")+" engines/month",210);
                    RecordFactoryControl("engine.output-preview");
                    DrawWrappedFactoryStatus("Capacity after construction and equipment installation, before parts allocation and stock targets. Updates with the selected engine and automation level.");
                }
                bool guiEnabled=GUI.enabled;
                // Apply is disabled while either target text fails to parse.
                GUI.enabled=guiEnabled && validEngineTarget && validReserveTarget;
                if(PlannerPrimaryButton("engine.apply",operating
                    ? "Apply Product and Stock Targets"
                    : "Approve Equipment and Stock Targets") && _accountingSystem!=null)
                {
                    double equipmentCost;
                    string message;
                    // Configure decides cost and acceptance from current cash. Equipment is booked
                    // and the draft signature refreshed only on acceptance. The message is stored
                    // either way.
                    bool accepted=_engineManufacturing.Configure(
                        plant.SiteId,
                        product,
                        tier,
                        draft.StockTarget,
                        draft.PartReserve,
                        _accountingSystem.Cash,
                        out equipmentCost,
                        out message);
                    if(accepted)
                    {
                        BookEquipmentPurchase(true, plant.SiteId, equipmentCost);
                        draft.SourceSignature=EnginePlantDraftSignature(plant);
                    }
                    _enginePlantMessage=message;
                }
                GUI.enabled=guiEnabled;
                GUILayout.Label(string.Format(
                    "Selected version: {0} engines in stock · {1} shared parts",
                    _engineManufacturing.GetEngineUnits(product.EngineDesignId),
                    _engineManufacturing.GetPartUnits(product.PartsGroupId)));
            }
            // Both the warning and the depot button appear only while an engine design is
            // installed.
            if(!string.IsNullOrWhiteSpace(plant.EngineDesignId))
                DrawWrappedFactoryStatus("Moving equipment discards paid unfinished work without refund. Finished stock is kept.");
            if(!string.IsNullOrWhiteSpace(plant.EngineDesignId) &&
                PlannerButton("engine.store","Move Equipment to Central Depot (free)"))
            {
                // The result text goes straight into the shared message. Inventory is refreshed
                // whether or not the move succeeded.
                _engineManufacturing.TryStoreEquipment(plant.SiteId,out _enginePlantMessage);
                RefreshAccountingInventory();
            }
            // The report covers the whole motor network, not this plant. The line is hidden until
            // a report exists.
            EngineManufacturingMonthReport report=_lastEngineManufacturingReport;
            if(report!=null)
                DrawWrappedFactoryStatus(string.Format(
                    "Motor network last month (all plants): {0} engines, {1} parts · {2} MD · expenses {3}",
                    report.CompletedEngines,
                    report.CompletedParts,
                    FormatUiNumber(report.UsedManDays,"0.0"),
                    FormatCurrency(report.TotalExpenses)));
        }

        /// <summary>
        /// Draws the status badge, capacity and lifetime output for one plant from its planner row.
        /// </summary>
        void DrawEnginePlantProductionSummary(EngineManufacturingSite plant,FactoryPlannerRow row)
        {
            DrawSection("Production Line");
            // The phase is chosen in this order: building, expanding, installing, then the row
            // status text. Any other status counts as replenishing.
            string phase=row.IsBuilding
                ? string.Format("BUILDING — {0} MONTH(S)",plant.ConstructionMonthsRemaining)
                : row.IsExpanding ? string.Format("EXPANDING — {0} MONTH(S)",plant.ExpansionMonthsRemaining)
                : row.IsInstalling ? string.Format("INSTALLING — {0} MONTH(S)",plant.InstallationMonthsRemaining)
                : row.Status=="Idle" ? "WAITING — STOCK TARGETS MET"
                : row.Status=="No workforce" ? "WAITING — NO WORKFORCE"
                : row.Status=="No equipment" ? "WAITING — NO EQUIPMENT"
                : "READY — REPLENISHING";
            // Green only for a ready plant that is still working; met targets (Idle) stay neutral.
            ModernUiTone tone=row.IsReady && row.Status!="Idle" ? ModernUiTone.Success : ModernUiTone.Neutral;
            DrawModernBadge(phase,tone);
            // The capacity line appears only when the installed design is still in the
            // manufacturing catalog.
            if(BuildEngineManufacturingCatalog().TryGetValue(plant.EngineDesignId,out EngineManufacturingCatalogItem engine))
            {
                double capacity=GetEnginePlantMonthlyCapacity(plant,engine,plant.AutomationTier);
                DrawWrappedFactoryStatus("Automatic replenishment · capacity up to "+FormatUiNumber(capacity,"0")+
                    " engines/month before parts allocation and stock targets.");
            }
            DrawWrappedFactoryStatus("Engines and parts share capacity. Full stock targets pause production; withdrawals restart it.");
            DrawModernInfoRow("Recorded total built",string.Format("{0:N0} engines · {1:N0} parts",
                plant.LifetimeProducedEngines,plant.LifetimeProducedParts),210);
            // A negative last production month means no month has been recorded for this plant.
            if(plant.LastProductionMonth>=0)
                DrawModernInfoRow("Last processed month",string.Format("{0} engines · {1} parts",
                    plant.LastProducedEngines,plant.LastProducedParts),210);
            else
                DrawWrappedFactoryStatus("No recorded production month yet. Earlier per-plant output is not reconstructed from warehouse stock.");
        }

        /// <summary>
        /// Capacity = floor(min(building MD, employee cap × MD per employee) / (engine MD × tier
        /// multiplier)). For example, min(3000, 100 × 20) = 2000, and 100 MD × 0.8 = 80 gives 25
        /// engines. Parts share and stock targets are ignored here.
        /// </summary>
        static double GetEnginePlantMonthlyCapacity(
            EngineManufacturingSite plant,
            EngineManufacturingCatalogItem engine,
            FactoryAutomationTier tier)
        {
            double monthlyManDays=Math.Min(
                plant.BuildingCapacityManDays,
                plant.WorkforceEmployeeLimit*FactoryBalance.EmployeeManDaysPerMonth);
            double manDays=engine.ManDays*FactoryBalance.GetEngineProductionManDayMultiplier(tier);
            // An engine whose scaled work is at most 1e-6 reports 0 rather than dividing by it.
            if(manDays<=1e-6)
                return 0;
            return Math.Floor(Math.Max(0,monthlyManDays)/manDays);
        }

        /// <summary>
        /// Draws one labelled target field. Its control name joins id and site, the same name
        /// StockTargetEditBaseline looks up, so each plant's field keeps its own focus and
        /// baseline.
        /// </summary>
        string DrawStockTargetInput(
            string id,
            string label,
            string siteId,
            string value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label,GUILayout.Width(235));
            string controlName=BuildControlName("engine-stock",id+":"+siteId);
            string edited=DrawDragSelectTextField(controlName,value,GUILayout.Width(180));
            RecordFactoryControl(id);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            return edited;
        }

        /// <summary>
        /// Takes a new baseline while the field is unfocused, on a mouse-down or Ctrl/Cmd+A inside
        /// it, or on first use. While the user types, the stored value stays fixed, so a field that
        /// turns invalid falls back to the target from before the edit.
        /// </summary>
        int? StockTargetEditBaseline(string id,string siteId,int? currentTarget)
        {
            string controlName=BuildControlName("engine-stock",id+":"+siteId);
            bool focused=GUI.GetNameOfFocusedControl()==controlName;
            Event current=Event.current;
            bool newEdit=focused && (current.rawType==EventType.MouseDown ||
                (current.rawType==EventType.KeyDown && current.keyCode==KeyCode.A &&
                    (current.control || current.command)));
            if(!focused || newEdit || !_stockTargetEditBaselines.ContainsKey(controlName))
                _stockTargetEditBaselines[controlName]=currentTarget;
            return _stockTargetEditBaselines[controlName];
        }

        /// <summary>
        /// Lists stored motor equipment with its monthly storage cost and offers installation into
        /// matching empty plants, or a sale.
        /// </summary>
        void DrawMotorEquipmentDepot()
        {
            GUILayout.Label(string.Format(
                "Stored motor sets: {0} | storage: {1}/month (0.01%)",
                _engineManufacturing.StoredEquipment.Count,
                FormatCurrency(_engineManufacturing.MonthlyEquipmentStorageCost)));
            // Loops over an array copy, so installing or selling during the loop does not change
            // the collection being iterated.
            StoredEngineEquipment[] sets=_engineManufacturing.StoredEquipment.ToArray();
            for(int index=0;index<sets.Length;index++)
            {
                StoredEngineEquipment item=sets[index];
                GUILayout.BeginVertical(GUI.skin.box);
                string name=_savedEngines.FirstOrDefault(engine=>engine.ResearchId==item.EngineDesignId)?.Name??item.EngineDesignId;
                GUILayout.Label(string.Format(
                    "{0} | {1} | {2} | {3}",
                    item.EquipmentId,
                    name,
                    item.AutomationTier,
                    item.BuildingSize));
                // Valid targets are operational, not expanding, hold no equipment, and have the
                // same building size as the stored set.
                EngineManufacturingSite[] targets=_engineManufacturing.Sites.Where(
                    site=>site.IsOperational && site.ExpansionMonthsRemaining==0 &&
                        string.IsNullOrWhiteSpace(site.EngineDesignId) &&
                        site.BuildingSize==item.BuildingSize).ToArray();
                foreach(EngineManufacturingSite target in targets)
                {
                    // Reinstallation cost = purchase cost × reinstallation share. For example,
                    // 400k at a 0.25 share costs 100k.
                    double relocationCost=item.PurchaseCost*FactoryBalance.EquipmentReinstallationCostShare;
                    if(PlannerPrimaryButton(
                        "depot.motor.install:" + item.EquipmentId + ":" + target.SiteId,
                        string.Format("Install in {0} — {1} / {2} months",target.SiteId,
                            FormatCurrency(relocationCost),
                            FactoryBalance.GetReinstallationMonths(item.AutomationTier))) &&
                        _accountingSystem!=null)
                    {
                        double installedCost;
                        string installMessage;
                        bool installed=_engineManufacturing.TryReinstallEquipment(
                            item.EquipmentId,
                            target.SiteId,
                            _accountingSystem.Cash,
                            out installedCost,
                            out installMessage);
                        if(installed)
                            BookEquipmentRelocation(item.EquipmentId,installedCost);
                        _factoryActionMessage=installMessage;
                        // Stops after the first clicked target, so one set is installed at most
                        // once per frame.
                        break;
                    }
                }
                if(targets.Length==0)
                    GUILayout.Label(string.Format(
                        "No empty operational {0} motor plant is available.",
                        item.BuildingSize));
                if(PlannerButton(
                    "depot.motor.sell:" + item.EquipmentId,
                    "Sell Stored Equipment (15%)"))
                {
                    double price;
                    if(_engineManufacturing.TryScrapStoredEquipment(item.EquipmentId,out price))
                    {
                        // Inventory is recalculated before the disposal is booked, and only when
                        // the scrap succeeded.
                        CalculateInventoryWithSupport(
                            _productionFactory.WarehouseUnitsByDesign,
                            BuildProductionCatalog());
                        BookEquipmentDisposal(item.EquipmentId,price);
                        _factoryActionMessage="Stored motor equipment sold.";
                    }
                    else
                        _factoryActionMessage="Stored motor equipment could not be sold.";
                }
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Keeps only ASCII digits, so "1 000" parses as 1000 and "-5" as 5. Text with no digits,
        /// or a value above int.MaxValue, returns false.
        /// </summary>
        static bool TryParseStockTarget(string text,out int value)
        {
            string digits=new string((text??string.Empty).Where(character=>character>='0'&&character<='9').ToArray());
            return int.TryParse(digits,NumberStyles.None,CultureInfo.InvariantCulture,out value);
        }

        /// <summary>
        /// Lays out engine-layout cards in a grid and selects the clicked layout.
        /// </summary>
        void DrawInstallationCardGrid(
            IReadOnlyList<EngineLayout> allowed,
            bool jet,
            int count)
        {
            // Uses two columns when the width measured in the last repaint is at least 700.
            int columns=_installationCardsWidth>=700 ? 2 : 1;
            // Rows = ceiling(count / columns). For example, 5 layouts in 2 columns gives 3 rows,
            // and the height is rows × (card + 10) − 10.
            int rows=(allowed.Count+columns-1)/columns;
            Rect area=GUILayoutUtility.GetRect(
                0,
                rows*(InstallationCardHeight+10)-10,
                GUILayout.ExpandWidth(true));
            float cardWidth=(area.width-(columns-1)*10)/columns;
            for(int index=0;index<allowed.Count;index++)
            {
                Rect cardRect=new Rect(
                    area.x+(index%columns)*(cardWidth+10),
                    area.y+(index/columns)*(InstallationCardHeight+10),
                    cardWidth,
                    InstallationCardHeight);
                EngineLayout layout=allowed[index];
                bool selected=_baseAirframeParameters.EngineLayout==layout;
                if(DrawInstallationCard(cardRect,jet,count,layout,selected))
                    _baseAirframeParameters.EngineLayout=layout;
                // Card rects and the grid width are recorded only on Repaint, when layout sizes
                // are final, so the next frame's column count uses that width.
                if(Event.current.type==EventType.Repaint)
                    _propulsionControlRects["propulsion.layout:"+layout]=cardRect;
            }
            if(Event.current.type==EventType.Repaint)
                _installationCardsWidth=area.width;
        }
    }
}
