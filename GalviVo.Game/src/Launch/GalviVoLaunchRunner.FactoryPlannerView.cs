/*
 * Runs the factory planner screen in Unity's immediate-mode GUI. It has tabs for aircraft
 * factories, engine factories, warehouses, the equipment depot and reports, plus a construction
 * panel that starts plants paid from cash or from a factory loan. Each draw pass refreshes a
 * cached list of plant rows (rebuilt at most every quarter second), filters and sorts it, and
 * keeps the selection valid. The rows then appear as a card list beside a detail pane on wide
 * screens, or as a table above the detail pane otherwise. Selection is a string key shared by card
 * buttons, table rows and newly built plants, and ResetFactoryPlannerView returns every field to
 * its default.
 */
using System;
using UnityEngine;
using GalviVo.Core.Factories;
using GalviVo.Core.Simulation;
using GalviVo.Core.Research;
using GalviVo.Core.Fleet;
using GalviVo.Core.Accounting;
using GalviVo.Core.Campaign;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Contracts;
using System.Linq;
using UnityEngine.SceneManagement;
namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Asks for a loan quote first. If there is no offer, it stores the message and returns
        /// false. Construction then gets a budget of cash plus net loan proceeds. The loan is
        /// accepted and booked only after construction succeeds, so a refused build creates no
        /// loan.
        /// </summary>
        private bool StartFinancedFactoryConstruction(bool engine, FactoryBuildingSize size)
        {
            if (!TryQuoteFactoryFinancing(engine, size, out LoanOffer? offer, out string message) || offer == null)
            { _factoryActionMessage = message; return false; }
            // Net proceeds count toward the budget before they are booked: cash 2,000,000 plus
            // principal 5,000,000 minus fee 100,000 gives 6,900,000 to spend.
            double available = _accountingSystem.Cash + offer.Principal - offer.OriginationFee;
            double totalCost;
            bool started = engine
                ? _engineManufacturing.TryConstruct(size, available, out totalCost, out message)
                : _productionFactory.TryStartFactoryConstruction(size, available, out totalCost, out message);
            // Returning here, before AcceptFactoryConstructionOffer, keeps a failed build from
            // leaving a loan behind.
            if (!started) { _factoryActionMessage = message; return false; }
            // The loan is linked to the construction months for this size, and its id ties
            // together the disbursement and fee entries booked next.
            LoanState loan = _loanPortfolio.AcceptFactoryConstructionOffer(offer, _elapsedMonths, FactoryBalance.GetConstructionMonths(size));
            _accountingSystem.RegisterLoanDisbursement(_elapsedMonths, _currentDate, offer.Principal, loan.LoanId, "Loan proceeds.");
            _accountingSystem.RegisterLoanFee(_elapsedMonths, _currentDate, offer.OriginationFee, loan.LoanId, "Factory financing origination fee.");
            // Books the total cost that the construction call reported, not the quoted amount.
            BookFactoryConstruction(engine, totalCost);
            _factoryPlannerTab = engine ? 1 : 0;
            // Selects the last entry in Sites or Factories, using the same "engine:"/"aircraft:"
            // key format as PlannerKey.
            _factoryPlannerSelection = engine ? "engine:" + _engineManufacturing.Sites.Last().SiteId : "aircraft:" + _productionFactory.Factories.Last().FactoryId;
            _factoryPlannerStatus = 0;
            // A zero refresh time makes the next RefreshFactoryPlannerRows rebuild at once, so the
            // new plant appears.
            _factoryPlannerRefreshAt = 0f;
            _showFactoryPlannerConstruction = false;
            _factoryActionMessage = $"{message} Loan {loan.LoanId}: {FormatCurrency(offer.Principal)}.";
            return true;
        }

        /// <summary>
        /// Clears the cached rows, selection, tabs, filters, scroll positions and all draft and
        /// baseline dictionaries. With no cached rows, the next draw rebuilds them.
        /// </summary>
        private void ResetFactoryPlannerView()
        {
            _factoryPlannerRows = Array.Empty<FactoryPlannerRow>();
            _factoryPlannerSelection = string.Empty;
            _factoryPlannerRefreshAt = 0f;
            _factoryPlannerTab = _factoryPlannerDetailTab = _factoryPlannerType = _factoryPlannerStatus = 0;
            _factoryPlannerTableScroll = _factoryPlannerDetailScroll = Vector2.zero;
            _showFactoryPlannerConstruction = false;
            _factoryWarehouseFilter = 0;
            _factoryChoiceOpen = string.Empty;
            _enginePlantDrafts.Clear();
            _stockTargetEditBaselines.Clear();
            _airframePartsTargetDrafts.Clear();
            _aircraftStockLimitDrafts.Clear();
            _expandedFactoryProductionDetails.Clear();
        }

        private void DrawFactoryPlanner(float width, float height)
        {
            if (_productionFactory == null) { DrawError("Production system is not initialized."); return; }
            // The control rectangle and enabled lists are cleared only on Repaint, so they are
            // gathered during that pass and are not wiped by layout or input events.
            if (Event.current.type == EventType.Repaint)
            {
                _factoryPlannerControlRects.Clear();
                _factoryPlannerControlEnabled.Clear();
            }
            GUILayout.BeginVertical(GUI.skin.box, GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            var tab = DrawPlannerTabs("nav", _factoryPlannerTab, new[] { "Aircraft Factories","Engine Factories","Warehouses","Equipment Depot","Reports" }, 0f);
            // Switching tabs closes the construction panel and resets the status filter,
            // selection, both scroll positions, the view tab and any open choice, so no state from
            // the old tab carries over.
            if (tab != _factoryPlannerTab) { _factoryPlannerTab = tab; _showFactoryPlannerConstruction = false; _factoryPlannerStatus = 0; _factoryPlannerSelection = string.Empty; _factoryPlannerDetailScroll = _factoryPlannerTableScroll = Vector2.zero; _factoryViewTab = 0; _factoryChoiceOpen = string.Empty; }
            GUILayout.Space(12f);
            if (PlannerPrimaryButton("build.toggle", _showFactoryPlannerConstruction ? "Close Construction" : "+ Build Factory", GUILayout.Width(190f), GUILayout.Height(32f)))
            { if (!_showFactoryPlannerConstruction) _factoryConstructionKind = _factoryPlannerTab == 1 ? 1 : 0; _showFactoryPlannerConstruction = !_showFactoryPlannerConstruction; }
            GUILayout.EndHorizontal();
            // Each early return ends the scroll view and the outer vertical group first, keeping
            // GUILayout begin/end calls balanced.
            if (_showFactoryPlannerConstruction)
            {
                _factoryPlannerDetailScroll = GUILayout.BeginScrollView(_factoryPlannerDetailScroll);
                DrawModernSectionHeader("Build a New Factory","Choose production and building size. Each option has one construction button; production equipment is purchased separately.");
                if (PlannerButton("build.back","← Back to Factories",GUILayout.Width(220f),GUILayout.Height(30f))) _showFactoryPlannerConstruction = false; DrawPlannerConstruction(width);
                GUILayout.EndScrollView(); GUILayout.EndVertical(); return;
            }
            // Tabs 2 to 4 show no factory rows; tab 4 draws both the factory report and the engine
            // report.
            if (_factoryPlannerTab >= 2)
            {
                _factoryPlannerDetailScroll = GUILayout.BeginScrollView(_factoryPlannerDetailScroll);
                if (_factoryPlannerTab == 2) DrawFactoryWarehouseOverview(width);
                else if (_factoryPlannerTab == 3) DrawEquipmentDepotView();
                else { DrawFactoryReport(); DrawPlannerMotorReport(); }
                GUILayout.EndScrollView(); GUILayout.EndVertical(); return;
            }
            // Tab 0 maps to type filter 1 (aircraft) and tab 1 to 2 (engine), cast to
            // FactoryPlannerTypeFilter below.
            _factoryPlannerType = _factoryPlannerTab == 0 ? 1 : 2;
            DrawModernSectionHeader(_factoryPlannerTab == 0 ? "Aircraft Factories" : "Engine Factories","1 Select a factory below   ·   2 Assign its product and targets   ·   3 Review stock in Warehouses");
            GUILayout.BeginHorizontal(); _factoryPlannerStatus = DrawPlannerTabs("filter", _factoryPlannerStatus, new[] { "All","Needs attention","Building" }, 145f); GUILayout.FlexibleSpace(); GUILayout.Label("Current targets / last completed work",ModernStyle("WT Muted Label"),GUILayout.ExpandWidth(false)); GUILayout.EndHorizontal();
            RefreshFactoryPlannerRows();
            var status = _factoryPlannerStatus == 1 ? FactoryPlannerStatusFilter.Attention : _factoryPlannerStatus == 2 ? FactoryPlannerStatusFilter.Building : FactoryPlannerStatusFilter.All;
            var rows = FactoryPlannerProjection.FilterAndSort(_factoryPlannerRows,(FactoryPlannerTypeFilter)_factoryPlannerType,status,_factoryPlannerSort,_factoryPlannerDescending);
            // If the selected plant is filtered out, selection falls back to the first remaining
            // row, or to empty when none match.
            if (!rows.Any(r => PlannerKey(r) == _factoryPlannerSelection)) _factoryPlannerSelection = rows.Count > 0 ? PlannerKey(rows[0]) : string.Empty;
            if (width >= 1150f)
            {
                GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));
                GUILayout.BeginVertical(GUILayout.Width(260f),GUILayout.ExpandHeight(true));
                // Four sort buttons, two per row: an even index opens a horizontal group and an
                // odd index closes it, which balances only because the count is even.
                var counterSorts=new[]{FactoryPlannerSort.Name,FactoryPlannerSort.Type,FactoryPlannerSort.Capacity,FactoryPlannerSort.Utilization};
                for(int i=0;i<counterSorts.Length;i++){
                    if(i%2==0)GUILayout.BeginHorizontal();
                    var sort=counterSorts[i];
                    if(PlannerButton("sort:"+sort,sort+(_factoryPlannerSort==sort?(_factoryPlannerDescending?" ▼":" ▲"):""),GUILayout.Height(26f))){
                        // Clicking the active sort flips the direction; any other sort starts
                        // ascending. For example, Name ascending, then Name gives descending, and
                        // Capacity then gives ascending.
                        _factoryPlannerDescending=_factoryPlannerSort==sort&&!_factoryPlannerDescending;_factoryPlannerSort=sort;
                    }
                    if(i%2==1)GUILayout.EndHorizontal();
                }
                _factoryPlannerTableScroll = GUILayout.BeginScrollView(_factoryPlannerTableScroll,GUILayout.ExpandHeight(true));
                foreach (var r in rows)
                {
                    GUILayout.BeginHorizontal(ModernStyle(PlannerKey(r)==_factoryPlannerSelection?"WT Selected Card":"WT Card"));
                    DrawFactoryBuildingIcon(r.Size,34f);
                    if (PlannerButton("plant:" + PlannerKey(r), r.Name + "\n" + r.Product + " · " + r.Status, GUILayout.Width(184f), GUILayout.Height(60f))) { _factoryPlannerSelection = PlannerKey(r); _factoryPlannerDetailTab = 0; _factoryPlannerDetailScroll = Vector2.zero; }
                    GUILayout.EndHorizontal();
                }
                if (rows.Count==0) GUILayout.Label("No factories match this section. Use + Build Factory or change the status filter.");
                GUILayout.EndScrollView();
                GUILayout.EndVertical(); GUILayout.Space(10f);
                GUILayout.BeginVertical(GUILayout.ExpandWidth(true),GUILayout.ExpandHeight(true));
                _factoryPlannerDetailScroll = GUILayout.BeginScrollView(_factoryPlannerDetailScroll,GUILayout.ExpandHeight(true));
                // The detail pane loses 306 units: the 260-wide list column, 10 units of spacing
                // and the remaining padding.
                var wideSel=rows.FirstOrDefault(row=>PlannerKey(row)==_factoryPlannerSelection); if(wideSel!=null) DrawPlannerSelectedFactory(wideSel,width-306f); else GUILayout.Label("Select a factory to configure production and stock targets.");
                GUILayout.EndScrollView();
                RecordFactoryControl("viewport.detail");
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
                return;
            }
            // In the narrow layout the table is at least 1120 wide and scrolls sideways. Its
            // height is 17% of the panel, clamped to 110–170; a height of 800 gives 136.
            float tableWidth=Mathf.Max(1120f,width-44f),tableHeight=Mathf.Clamp(height*.17f,110f,170f); _factoryPlannerTableScroll=GUILayout.BeginScrollView(_factoryPlannerTableScroll,GUILayout.Height(tableHeight),GUILayout.ExpandWidth(true)); GUILayout.BeginVertical(GUILayout.Width(tableWidth)); DrawPlannerTableHeader(tableWidth); foreach(var r in rows)DrawPlannerTableRow(r,tableWidth); if(rows.Count==0)GUILayout.Label(_factoryPlannerStatus == 0 ? "No factories in this section yet. Click + Build Factory above to start one.":"No factories match this status. Choose All to see your plants."); GUILayout.EndVertical(); GUILayout.EndScrollView(); GUILayout.Label("Blue: production MD · Amber: parts/support MD · Gray: unused physical capacity. Actual work from the last processed month; not a forecast.",ModernStyle("WT Muted Label")); var sel=rows.FirstOrDefault(r=>PlannerKey(r)==_factoryPlannerSelection); _factoryPlannerDetailScroll=GUILayout.BeginScrollView(_factoryPlannerDetailScroll,GUILayout.ExpandHeight(true)); if(sel!=null)DrawPlannerSelectedFactory(sel,width); GUILayout.EndScrollView(); GUILayout.EndVertical();
        }

        private void RefreshFactoryPlannerRows()
        {
            // Skips the rebuild while rows are cached and the refresh time has not passed. An
            // empty list rebuilds on every call.
            if (_factoryPlannerRows.Length > 0 && Time.realtimeSinceStartup < _factoryPlannerRefreshAt)
                return;
            // Engine names and parts groups fall back to the raw id when no saved engine or group
            // matches.
            _factoryPlannerRows = FactoryPlannerProjection.Build(_productionFactory,_engineManufacturing,_lastFactoryReport,_lastEngineManufacturingReport,ResolveAircraftDesignName,id=>_savedEngines.FirstOrDefault(e=>e.ResearchId==id)?.Name??id,_airframeSparePartStockTargets,id=>_enginePartsGroups.GetGroupId(id)??id).ToArray();
            if (_separateEngineProduction)
            {
                // Sums the engines needed for aircraft production per engine design; demand
                // entries of 3 and 2 for one design give a need of 5.
                var needs=BuildEngineManufacturingDemand().Where(d=>d.ForAircraftProduction).GroupBy(d=>d.EngineDesignId).ToDictionary(g=>g.Key,g=>g.Sum(d=>d.Engines));
                _factoryPlannerRows=_factoryPlannerRows.Select(row=>{
                    // Engine plants, plants not ready and idle plants keep their computed status.
                    if(row.IsEngine || !row.IsReady || row.Status=="Idle") return row;
                    var equipment=_productionFactory?.GetEquipmentForFactory(row.Id);
                    var design=_savedAircraftDesigns.FirstOrDefault(d=>d.CatalogItem.DesignId==equipment?.DesignId);
                    // An aircraft plant whose design's engine stock is below the need (for example
                    // 4 units against 5) gets a copy of its row with "Engine stock low" and
                    // Attention set; the other rows pass through unchanged.
                    return design!=null && needs.TryGetValue(design.EngineResearchId,out int need) && _engineManufacturing.GetEngineUnits(design.EngineResearchId)<need?row with{Status="Engine stock low",Attention=true}:row;
                }).ToArray();
            }
            // Throttles rebuilds to one per 0.25 seconds of real time.
            _factoryPlannerRefreshAt=Time.realtimeSinceStartup+0.25f;
        }
        private static string PlannerKey(FactoryPlannerRow row)=>(row.IsEngine?"engine:":"aircraft:")+row.Id;
        private void DrawPlannerConstruction(float width)
        {
            GUILayout.BeginHorizontal();
            _factoryConstructionKind = DrawPlannerTabs("build.type", _factoryConstructionKind, new[] { "Aircraft Factory", "Engine Factory" }, 0f);
            GUILayout.EndHorizontal();
            bool engine = _factoryConstructionKind == 1;
            // At 1060 or more the three size cards sit side by side; otherwise they stack.
            bool wide = width>=1060f; if(wide)GUILayout.BeginHorizontal();
            foreach (var size in new[] { FactoryBuildingSize.Small,FactoryBuildingSize.Medium,FactoryBuildingSize.Large})
            { BeginModernCard(false); DrawFactoryBuildingIcon(size,110f); GUILayout.Label(size+(engine?" Engine Factory":" Aircraft Factory"),ModernStyle("WT Card Header"));
                // An engine factory costs half the aircraft construction cost for the same size,
                // and its upkeep comes from EngineManufacturingNetwork instead of FactoryBalance.
                double total=FactoryBalance.GetConstructionCost(size)*(engine?.5:1);int months=FactoryBalance.GetConstructionMonths(size); DrawWrappedFactoryStatus($"Construction: {FormatCurrency(total)}"); DrawWrappedFactoryStatus($"Ready in: {months} months"); DrawWrappedFactoryStatus($"Capacity: {FormatUiNumber(FactoryBalance.GetBuildingCapacityManDays(size),"0")} MD/month"); DrawWrappedFactoryStatus($"Upkeep: {FormatCurrency(engine?EngineManufacturingNetwork.Maintenance(size):FactoryBalance.GetBuildingMonthlyMaintenance(size))}/month");
                // The cash button is disabled when cash is below the total, and GUI.enabled is
                // restored afterwards. Small uses the bare id (for example "build.engine"), while
                // larger sizes append the size. Current cash is the budget, and the message is
                // shown whether construction succeeds or fails.
                bool wasEnabled=GUI.enabled;GUI.enabled=wasEnabled && _accountingSystem!=null && _accountingSystem.Cash>=total;string id="build."+(engine?"engine":"aircraft")+(size==FactoryBuildingSize.Small?"":"."+size);if(PlannerPrimaryButton(id,"Build "+size+" — "+FormatCurrency(total),GUILayout.Height(36f))&&_accountingSystem!=null){double cost;string message;if(engine?_engineManufacturing.TryConstruct(size,_accountingSystem.Cash,out cost,out message):_productionFactory.TryStartFactoryConstruction(size,_accountingSystem.Cash,out cost,out message)){BookFactoryConstruction(engine,cost);_factoryPlannerTab=engine?1:0;_factoryPlannerSelection=engine?"engine:"+_engineManufacturing.Sites.Last().SiteId:"aircraft:"+_productionFactory.Factories.Last().FactoryId;_factoryPlannerStatus=0;_factoryPlannerRefreshAt=0f;_showFactoryPlannerConstruction=false;}_factoryActionMessage=message;}GUI.enabled=wasEnabled;
                // The financing option reuses this card's id, so its controls sit beside the cash
                // button.
                DrawFactoryFinancing(engine,size,id);
                // The shortfall is total minus cash; 8,000,000 against 5,000,000 in cash shows
                // 3,000,000.
                if(_accountingSystem!=null && _accountingSystem.Cash<total)GUILayout.Label($"Additional cash needed: {FormatCurrency(total-_accountingSystem.Cash)}",ModernStyle("WT Muted Label")); EndModernCard(); }
            if(wide)GUILayout.EndHorizontal();GUILayout.Label("Medium and Large use the same total price and construction time as building Small and completing the corresponding expansions. Automation is configured after construction.",ModernStyle("WT Muted Label")); if(!string.IsNullOrWhiteSpace(_factoryActionMessage))DrawWrappedFactoryStatus(_factoryActionMessage);
        }

        /// <summary>
        /// Seven column fractions that add up to exactly 1.0 of the table width.
        /// </summary>
        private float[] PlannerColumns(float width)=>new[]{width*.18f,width*.14f,width*.14f,width*.10f,width*.18f,width*.16f,width*.10f};
        private void DrawPlannerTableHeader(float width)
        { var w=PlannerColumns(width); GUILayout.BeginHorizontal(ModernStyle("WT Table Header")); var headers=new[]{"Plant","Product","Size / Automation","MD / month","Last-month allocation","Target / Actual or Stock","Status"}; for(int i=0;i<headers.Length;i++){if(i==1||i>=5){GUILayout.Label(headers[i],GUILayout.Width(w[i]-5f),GUILayout.Height(30f));continue;}FactoryPlannerSort sort=i==0?FactoryPlannerSort.Name:i==2?FactoryPlannerSort.Type:i==3?FactoryPlannerSort.Capacity:FactoryPlannerSort.Utilization;string arrow=_factoryPlannerSort==sort?(_factoryPlannerDescending?" ▼":" ▲"):""; if(PlannerButton("sort:"+sort,headers[i]+arrow,GUILayout.Width(w[i]-5f),GUILayout.Height(30f))){_factoryPlannerDescending=_factoryPlannerSort==sort&&!_factoryPlannerDescending;_factoryPlannerSort=sort;}} GUILayout.EndHorizontal(); }
        private void DrawPlannerTableRow(FactoryPlannerRow row,float width)
        { var w=PlannerColumns(width); GUILayout.BeginHorizontal(ModernStyle(PlannerKey(row)==_factoryPlannerSelection?"WT Selected Card":"WT Card"));
            GUILayout.BeginHorizontal(GUILayout.Width(w[0]-5),GUILayout.Height(62));DrawFactoryBuildingIcon(row.Size,58);if(PlannerButton("plant:"+PlannerKey(row),row.Name+"\n"+(row.IsEngine?"Engine plant":"Aircraft plant"),GUILayout.Height(58),GUILayout.ExpandWidth(true))){_factoryPlannerSelection=PlannerKey(row);_factoryPlannerDetailTab=0;_factoryPlannerDetailScroll=Vector2.zero;}GUILayout.EndHorizontal();
            PlannerCell(row.Product,w[1]); PlannerCell(row.Size+"\n"+(row.Automation.HasValue?PlannerAutomationName(row.Automation.Value):"No equipment"),w[2]);
            PlannerCell(FormatUiNumber(row.PhysicalMD,"0")+" physical\n"+FormatUiNumber(row.AvailableMD,"0")+" staffed",w[3]); GUILayout.BeginVertical(GUILayout.Width(w[4]-5));
            // The label shows production plus support man-days and the measured month, falling
            // back to "Last report" when no month is recorded, or a dash when no work has been
            // measured.
            Rect bar=GUILayoutUtility.GetRect(w[4]-20,15,GUILayout.ExpandWidth(true)); DrawPlannerAllocationBar(bar,row); GUILayout.Label(row.HasMeasuredAllocation?FormatUiNumber(row.ProductionMD.Value,"0")+" + "+FormatUiNumber(row.SupportMD.Value,"0")+" MD\n"+(row.MeasuredMonth.HasValue?"Month #"+row.MeasuredMonth:"Last report"):"— no measured work",ModernStyle("WT Muted Label")); GUILayout.EndVertical();
            // Expanding, installing or attention rows get the warning badge, ready rows the
            // success badge, and all others the neutral badge.
            PlannerCell(row.Target+"\n"+(row.IsEngine?row.Actual:"Last: "+row.Actual),w[5]); GUILayout.BeginVertical(GUILayout.Width(w[6]-5)); GUILayout.Label(row.Status,ModernStyle(row.Attention||row.IsExpanding||row.IsInstalling?"WT Warning Badge":row.IsReady?"WT Success Badge":"WT Neutral Badge")); GUILayout.EndVertical(); GUILayout.EndHorizontal();
            // After EndHorizontal, the last rect covers the whole row, so a mouse-down anywhere on
            // it selects the plant and consumes the event.
            var last=GUILayoutUtility.GetLastRect(); if(Event.current.type==EventType.MouseDown&&last.Contains(Event.current.mousePosition)){_factoryPlannerSelection=PlannerKey(row);_factoryPlannerDetailTab=0;_factoryPlannerDetailScroll=Vector2.zero;Event.current.Use();}
        }
        /// <summary>
        /// Five units come off each column width as a margin, and the minimum height matches the
        /// 58-unit icon.
        /// </summary>
        private static void PlannerCell(string text,float width){GUILayout.Label(text,GUILayout.Width(width-5),GUILayout.MinHeight(58));}
        /// <summary>
        /// Any tier not listed, including values added later, falls through to "Sophisticated".
        /// </summary>
        private static string PlannerAutomationName(FactoryAutomationTier tier)=>tier switch{FactoryAutomationTier.HandBuilt=>"Hand-built",FactoryAutomationTier.JigsAndFixtures=>"Jigs",FactoryAutomationTier.MechanizedCells=>"Mechanized",FactoryAutomationTier.AutomatedLine=>"Automated",_=>"Sophisticated"};
    }
}
