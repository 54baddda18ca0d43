/*
 * Builds the factory warehouse rows and draws the accrual finance report with Unity's
 * immediate-mode GUI, including a month-range picker, a revenue and net-profit timeline and
 * waterfall charts. DrawAccrualFinanceReport first refreshes the cached accounting history, but
 * only when the accounting system instance or its revision has changed. It then groups the chosen
 * month range into buckets, aggregates the selected period and hands both to the active sub-tab
 * page. Month indices count from the first simulated month, and _elapsedMonths is the index of
 * _currentDate. Chart clicks store a selected bucket and open journal-entry details through
 * SelectFinanceDetail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Factories;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
    /// <summary>
    /// Produces one row per aircraft design and per engine, plus rows for spare-part groups that no
    /// design or engine row covers. Each row carries unit counts, parts counts, stock targets and
    /// two keys: one for the product and one for its parts group.
    /// </summary>
    List<FactoryWarehouseRow> BuildFactoryWarehouseRows()
    {
        var rows = new List<FactoryWarehouseRow>();
        // With no production factory there is nothing to list, so an empty list is returned rather
        // than null.
        if (_productionFactory == null) return rows;
        // Parts-group mappings are refreshed first so the GetGroupId lookups below see current
        // groupings.
        RefreshPartsGroups();
        var designStock = _productionFactory.WarehouseUnitsByDesign;
        var supportInventory = _productionFactory.GetSupportInventorySnapshot();
        var representedAirframeGroups = new HashSet<string>();
        // The designs are the union of stocked designs and saved designs, so a saved design with
        // no stock still gets a row showing 0 units.
        foreach (var designId in designStock.Keys.Union(_savedAircraftDesigns.Select(d => d.CatalogItem.DesignId)).Distinct())
        {
            // A design without a parts-group mapping acts as its own group.
            var group = _airframePartsGroups.GetGroupId(designId) ?? designId;
            // These recorded groups keep the second loop from emitting a duplicate row for a group
            // already shown beside a design.
            representedAirframeGroups.Add(group);
            rows.Add(new FactoryWarehouseRow(
                ResolveAircraftDesignName(designId), "Aircraft",
                designStock.TryGetValue(designId, out var units) ? units : 0,
                _productionFactory.GetAirframeSparePartUnits(group),
                group, _airframeSparePartStockTargets.TryGetValue(group, out var partsTarget) ? partsTarget : 0,
                _productionFactory.GetAircraftStockTarget(designId),
                "aircraft:" + designId, "airframe-spare-part:" + group));
        }
        // Orphan airframe groups come from designs that have spare parts in support inventory or
        // that have a stock target. Both sources are mapped to their groups before being compared
        // with the groups already shown.
        foreach (var group in supportInventory.Where(s => s.AirframeSpareParts > 0).Select(s => s.DesignId)
            .Union(_airframeSparePartStockTargets.Keys).Select(g => _airframePartsGroups.GetGroupId(g) ?? g)
            .Distinct().Where(g => !representedAirframeGroups.Contains(g)))
        {
            // Orphan rows have 0 units, a null aircraft stock target and an empty product key,
            // because no design backs them.
            rows.Add(new FactoryWarehouseRow(
                "Unassigned aircraft group: " + group, "Aircraft", 0,
                _productionFactory.GetAirframeSparePartUnits(group),
                group, _airframeSparePartStockTargets.TryGetValue(group, out var target) ? target : 0, null,
                string.Empty, "airframe-spare-part:" + group));
        }

        var engineCatalog = BuildEngineManufacturingCatalog();
        var representedEngineGroups = new HashSet<string>();
        foreach (var id in _engineManufacturing.EngineStock.Keys.Union(engineCatalog.Keys).Distinct())
        {
            // The catalog's PartsGroupId takes precedence, and the parts-group lookup is only a
            // fallback. An engine that is unknown to both uses its own id as its group.
            var group = engineCatalog.TryGetValue(id, out var item)
                ? item.PartsGroupId : _enginePartsGroups.GetGroupId(id) ?? id;
            representedEngineGroups.Add(group);
            rows.Add(new FactoryWarehouseRow(
                _savedEngines.FirstOrDefault(e => e.ResearchId == id)?.Name ?? id,
                "Engines", _engineManufacturing.GetEngineUnits(id), _engineManufacturing.GetPartUnits(group), group,
                _engineManufacturing.GetPartsStockTarget(group), _engineManufacturing.GetEngineStockTarget(id),
                "motor-engine:" + id, "motor-part:" + group));
        }
        // Unlike the airframe loop, part-stock keys are used as group ids directly, without
        // passing through GetGroupId.
        foreach (var group in _engineManufacturing.PartStock.Keys.Where(g => !representedEngineGroups.Contains(g)))
            rows.Add(new FactoryWarehouseRow(
                "Unassigned engine group: " + group, "Engines", 0,
                _engineManufacturing.GetPartUnits(group), group,
                _engineManufacturing.GetPartsStockTarget(group), null,
                string.Empty, "motor-part:" + group));
        return rows;
    }

    /// <summary>
    /// Turns values into floating bars. Non-total bars run from the running balance to balance plus
    /// value, while total bars run from zero to their own value and reset the running balance to
    /// it. For example, values {100, -30, 70} with totals {false, false, true} give 0→100, 100→70
    /// and 0→70.
    /// </summary>
    private static FinanceWaterfallSegment[] BuildFinanceWaterfallSegments(double[] values, bool[] totals)
    {
        if (values == null || totals == null || values.Length != totals.Length)
            throw new ArgumentException("Waterfall values and total flags must have equal lengths.");
        var segments = new FinanceWaterfallSegment[values.Length];
        double running = 0d;
        for (int i = 0; i < values.Length; i++)
        {
            // Every value must be finite; the sum of finite values can still overflow, and that is
            // checked separately below.
            if (double.IsNaN(values[i]) || double.IsInfinity(values[i]))
                throw new ArgumentOutOfRangeException(nameof(values), "Chart values must be finite.");
            double start = totals[i] ? 0d : running;
            double end = totals[i] ? values[i] : running + values[i];
            if (double.IsNaN(end) || double.IsInfinity(end))
                throw new ArgumentOutOfRangeException(nameof(values), "Chart balance exceeds the numeric range.");
            segments[i] = new FinanceWaterfallSegment(start, end, values[i], totals[i]);
            running = end;
        }
        return segments;
    }

    /// <summary>
    /// Picks the scale for axis labels from the largest absolute value. For example, 2,500,000
    /// gives the divisor 1,000,000, so the label reads 2.5 in USD million.
    /// </summary>
    private static (double Divisor, string Unit) FinanceChartUnit(double magnitude)
    {
        if (magnitude >= 1_000_000d) return (1_000_000d, "USD million");
        if (magnitude >= 1_000d) return (1_000d, "USD thousand");
        return (1d, "USD");
    }

    /// <summary>
    /// Draws revenue and net profit as two toggleable line series over the buckets. It also handles
    /// hover and click, where a click selects a bucket and opens its journal entries.
    /// </summary>
    private void DrawFinanceTimeline(FinanceReportingBucket[] buckets)
    {
        DrawModernSectionHeader("Revenue and net profit");
        GUILayout.BeginHorizontal();
        if (FinanceButton("chart.revenue", (_financeReportRevenueLine ? "✓ " : "") + "Revenue", GUILayout.Width(150)))
            _financeReportRevenueLine = !_financeReportRevenueLine;
        if (FinanceButton("chart.net", (_financeReportNetLine ? "✓ " : "") + "Net profit", GUILayout.Width(150)))
            _financeReportNetLine = !_financeReportNetLine;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        Rect rect = GUILayoutUtility.GetRect(100f, 285f, GUILayout.ExpandWidth(true));
        // The plot leaves a 72 px left margin for tick labels and 45 px at the bottom for period
        // labels. Its width never drops below 1 px.
        var plot = new Rect(rect.x + 72f, rect.y + 27f, Math.Max(1f, rect.width - 93f), rect.height - 72f);
        RecordFinanceControl("chart.timeline", plot);
        DrawRect(rect, new Color(0.025f, 0.065f, 0.095f));
        // The background is drawn before this early return, so an empty period still shows the
        // chart panel.
        if (buckets.Length == 0) { GUI.Label(new Rect(rect.x + 15f, rect.y + 20f, rect.width - 30f, 45f), "No booked months in this period."); return; }
        double[] displayValues = buckets.SelectMany(b => new[] { b.Revenue, b.NetProfit }).ToArray();
        // Zero is always inside the value range, so the zero baseline is always visible.
        double min = Math.Min(0d, displayValues.Min()), max = Math.Max(0d, displayValues.Max());
        double range = Math.Max(1d, max - min);
        // Only the padding on min depends on the if; max is always padded by 10% of the range.
        // Because range is at least 1, max - min stays positive and PointY never divides by zero.
        if (min < 0d) min -= range * .08d; max += range * .1d;
        // A single bucket is centred, because spreading by buckets.Length - 1 would divide by
        // zero.
        float PointX(int index) => buckets.Length <= 1
            ? plot.center.x
            : plot.x + plot.width * index / (buckets.Length - 1);
        float PointY(double point) => plot.yMax - (float)((point - min) / (max - min)) * plot.height;
        void DrawSeries(bool visible, Func<FinanceReportingBucket, double> select, Color color)
        {
            if (!visible) return;
            for (int n = 1; n < buckets.Length; n++)
                DrawLine(new Vector2(PointX(n - 1), PointY(select(buckets[n - 1]))),
                    new Vector2(PointX(n), PointY(select(buckets[n]))), color, 2f);
            for (int n = 0; n < buckets.Length; n++)
                DrawRect(new Rect(PointX(n) - 2f, PointY(select(buckets[n])) - 2f, 4f, 4f), color);
        }
        var unit = FinanceChartUnit(Math.Max(Math.Abs(min), Math.Abs(max)));
        var tick = new GUIStyle(GUI.skin.label){fontSize=10,alignment=TextAnchor.MiddleRight};
        var date = new GUIStyle(GUI.skin.label){fontSize=10,alignment=TextAnchor.UpperCenter,wordWrap=true};
        GUI.Label(new Rect(rect.x+8f,rect.y+3f,150f,22f), unit.Unit);
        for (int i=0;i<=4;i++) 
        {
            double value=min+(max-min)*i/4d;
            float y=PointY(value);
            DrawRect(new Rect(plot.x,y,plot.width,1f),new Color(.35f,.47f,.55f,.22f));
            GUI.Label(new Rect(rect.x+2f,y-10f,62f,21f),FormatUiNumber(value/unit.Divisor,"0.##"),tick);
        }
        DrawRect(new Rect(plot.x,PointY(0d),plot.width,1f),new Color(.6f,.72f,.8f,.65f));
        DrawSeries(_financeReportRevenueLine,b=>b.Revenue,new Color(.25f,.75f,1f));
        DrawSeries(_financeReportNetLine,b=>b.NetProfit,new Color(.37f,.87f,.55f));
        // labelStride labels every Nth bucket so about maxLabelCount labels fit at roughly 80 px each.
        // The last bucket is always labelled as well.
        int maxLabelCount=Math.Max(2,(int)(plot.width/80f)), labelStride=Math.Max(1,(buckets.Length+maxLabelCount-1)/maxLabelCount);
        for(int i=0;i<buckets.Length;i++) if(i%labelStride==0||i==buckets.Length-1)
        GUI.Label(new Rect(Mathf.Clamp(PointX(i)-45f,plot.x,Math.Max(plot.x,plot.xMax-90f)),plot.yMax+7f,90f,35f),buckets[i].Period.Label,date);
        // The mouse x picks the nearest bucket. For example, with 13 buckets, a pointer at 25% of
        // the width gives round(0.25 × 12) = 3.
        int hovered=plot.Contains(Event.current.mousePosition)
            ? Mathf.Clamp(Mathf.RoundToInt((Event.current.mousePosition.x-plot.x)/plot.width*Math.Max(0,buckets.Length-1)),0,buckets.Length-1)
            : -1;
        if(hovered>=0 && Event.current.type==EventType.MouseDown && Event.current.button==0)
        { _financeReportSelectedGroup=hovered; var group=buckets[hovered].Period;
            // Event.current.Use() consumes the click so that controls drawn later in this frame do
            // not also react to it.
            SelectFinanceDetail(group.Label,null,group.StartMonth,group.EndMonth,"Journal entries for the selected chart period."); Event.current.Use(); }
        // Hovering previews a bucket without changing the stored selection. The bounds check below
        // also covers a stored index that is now past the end because the bucket count shrank.
        int selected=hovered>=0?hovered:_financeReportSelectedGroup;
        if(selected>=0 && selected<buckets.Length)
        {
            DrawRect(new Rect(PointX(selected),plot.y,1f,plot.height),new Color(.75f,.85f,.92f,.45f));
            var item=buckets[selected];
            GUILayout.Label(item.Period.Label+" · Revenue "+FinanceMoney(item.Revenue)
                +" · Net profit "+FinanceMoney(item.NetProfit));
        }
        else GUILayout.Label("Hover for period values · click a point to inspect its journal entries.");
        if(!_financeReportRevenueLine && !_financeReportNetLine)
            GUILayout.Label("Select a series to show its trend.");
    }
    /// <summary>
    /// Draws a waterfall from labelled values, with colours by kind: blue for totals, green for
    /// increases and red for decreases. Connector lines run at the running balance, and clicking a
    /// bar opens the journal entries for the whole selected period.
    /// </summary>
    private void DrawFinanceWaterfall(string key,string title,string[] labels,double[] values,bool[] totals,float height = 260f)
    {
        if(labels==null || values==null || labels.Length!=values.Length)
            throw new ArgumentException("Each waterfall value requires a label.");
        var segments=BuildFinanceWaterfallSegments(values,totals);
        DrawModernSectionHeader(title);
        Rect rect=GUILayoutUtility.GetRect(100f,height,GUILayout.ExpandWidth(true));
        var plot=new Rect(rect.x+68f,rect.y+28f,Math.Max(1f,rect.width-86f),Math.Max(1f,rect.height-90f));
        RecordFinanceControl("chart.waterfall:"+key,plot);
        DrawRect(rect,new Color(.025f,.065f,.095f));
        if(segments.Length==0) { GUI.Label(new Rect(rect.x+12f,rect.y+32f,rect.width-24f,24f),"No booked values in this period."); return; }
        double min=Math.Min(0d,segments.Min(s=>Math.Min(s.Start,s.End))); double max=Math.Max(0d,segments.Max(s=>Math.Max(s.Start,s.End)));
        // The local function reads min and max when it is called, so the padding applied below
        // also affects every Y call that follows.
        float Y(double point)=>plot.yMax-(float)((point-min)/(max-min))*plot.height;
        // A range of at least 1 plus the 13% headroom on max keep max - min positive.
        double range=Math.Max(1d,max-min);
        if(min<0d) min-=range*.1d;
        max+=range*.13d;
        var unit=FinanceChartUnit(Math.Max(Math.Abs(min),Math.Abs(max)));
        var tick=new GUIStyle(GUI.skin.label){fontSize=10,alignment=TextAnchor.MiddleRight};
        var value=new GUIStyle(GUI.skin.label){fontSize=11,alignment=TextAnchor.MiddleCenter};
        var label=new GUIStyle(GUI.skin.label){fontSize=10,alignment=TextAnchor.UpperCenter,wordWrap=true};
        GUI.Label(new Rect(rect.x+8f,rect.y+3f,150f,22f),unit.Unit);
        for(int i=0;i<=4;i++){double v=min+(max-min)*i/4d;float y=Y(v);DrawRect(new Rect(plot.x,y,plot.width,1f),new Color(.35f,.47f,.55f,.22f));
            GUI.Label(new Rect(rect.x+2f,y-10f,60f,21f),FormatUiNumber(v/unit.Divisor,"0.##"),tick);}
        DrawRect(new Rect(plot.x,Y(0),plot.width,1f),new Color(.6f,.72f,.8f,.65f));
        // Each segment gets an equal slot, and the bar fills 70% of it with a minimum of 2 px.
        float slot=plot.width/segments.Length,bar=Math.Max(2f,slot*.7f); int hovered=-1;
        for(int i=0;i<segments.Length;i++)
        {
            var segment=segments[i];float x=plot.x+slot*i+(slot-bar)*.5f;
            float y1=Math.Min(Y(segment.Start),Y(segment.End)),y2=Math.Max(Y(segment.Start),Y(segment.End));
            var color=segment.IsTotal?new Color(.27f,.72f,.98f):segment.Value>=0d?new Color(.36f,.83f,.53f):new Color(.94f,.34f,.4f);
            DrawRect(new Rect(x,y1,bar,Math.Max(2f,y2-y1)),color);
            // The connector runs at this segment's end balance from its right edge to the next
            // bar's left edge. That level is where the next non-total bar starts.
            if(i+1<segments.Length)DrawLine(new Vector2(x+bar,Y(segment.End)),new Vector2(plot.x+slot*(i+1)+(slot-bar)*.5f,Y(segment.End)),new Color(.62f,.73f,.8f,.6f),1f);
            // The hit area reaches 58 px below the plot, so hovering a category label also selects
            // its bar.
            var slotRect=new Rect(plot.x+slot*i,plot.y,slot,plot.height+58f);
            RecordFinanceControl("chart.waterfall:"+key+":"+i,slotRect);
            if(slotRect.Contains(Event.current.mousePosition))hovered=i;
            // Totals show their balance. Other bars show their signed change, with an explicit "+"
            // on positive changes.
            double shown=segment.IsTotal?segment.End:segment.Value;
            GUI.Label(new Rect(x-(slot-bar)*.5f,Math.Max(rect.y+7f,y1-22f),slot,21f),
                (shown>0d && !segment.IsTotal?"+":"")+FormatUiNumber(shown/unit.Divisor,"0.##"),value);
            GUI.Label(new Rect(plot.x+slot*i+2f,plot.yMax+9f,Math.Max(1f,slot-4f),48f),labels[i],label);
        }
        if(hovered>=0)
        {   var segment=segments[hovered];
            GUI.Label(new Rect(rect.x+8,rect.y+2,rect.width-16,24),
                labels[hovered]+": "+FormatCurrency(segment.Value)+(segment.IsTotal?"":" · balance "+FormatCurrency(segment.End)),
                new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleRight,fontSize=11});
            if(Event.current.type==EventType.MouseDown && Event.current.button==0)
            { SelectFinanceDetail(title+" · "+labels[hovered],null,_financeStart,_financeEnd,
                "Journal entries for this reporting period. This chart category can span several accounts."); Event.current.Use(); }
        }
    }

    void DrawAccrualFinanceHeader()
    {
        DrawModernPageHeader("Finance", "Profit, cash, assets and annual income tax.", "ACCOUNTING");
        GUILayout.BeginHorizontal();
        for (int i = 0; i < _financeSubTabs.Length; i++)
            if (FinanceButton("finance.tab:" + i, (_financeSubTab == i ? "● " : "") + _financeSubTabs[i], GUILayout.Height(36)))
            { _financeSubTab = i; _financeWorkspaceScroll = Vector2.zero; ClearFinanceDetail(); }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Needs an accounting system. Snapshots are filtered by inclusive month bounds, and a sub-tab
    /// index outside 0 to 5 draws only the detail panel.
    /// </summary>
    void DrawAccrualFinanceReport()
    {
        if (_accountingSystem == null) return;
        RefreshAccrualFinanceHistory();
        int start = _financeStart;
        int end = _financeEnd;
        var buckets = GetAccrualFinanceBuckets(start, end);
        var monthlySnapshots = _financeReportHistory.Where(m => m.MonthIndex >= start && m.MonthIndex <= end).ToArray();
        var current = AggregateFinanceBucket(new ReportingPeriodGroup(start, end, "Selected period", false), monthlySnapshots);
        switch (_financeSubTab)
        {
            case 0: DrawFinanceOverviewPage(buckets, current, start, end); break;
            case 1: DrawFinanceIncomePage(current, buckets, start, end); break;
            case 2: DrawFinanceCashPage(current, buckets, start, end); break;
            case 3: DrawFinanceBalancePage(end); break;
            case 4: DrawFinanceTaxesPage(start, end); break;
            case 5: DrawAccrualJournal(start, end); break;
        }
        DrawFinanceDetail();
    }
    /// <summary>
    /// Rebuilds the history only when the system instance or its revision changes. Callers must
    /// ensure _accountingSystem is non-null.
    /// </summary>
    private void RefreshAccrualFinanceHistory()
    {
        long revision=_accountingSystem.Revision;
        if(ReferenceEquals(_financeReportCachedSystem,_accountingSystem)&&_financeReportCachedRevision==revision) return;
        // A different accounting system makes every stored selection, page, filter and cached
        // revision meaningless, so all of them are reset.
        if(!ReferenceEquals(_financeReportCachedSystem,_accountingSystem))
        {
            ClearFinanceDetail();
            _financeReportJournalRevision=_financeReportBalanceRevision=-1L;
            _financeReportRange=_financeReportGrain=0;
            _financeReportFrom=_financeReportTo=string.Empty;
            _financeReportJournalSearch=string.Empty;
            _financeReportAccount=null;
            _financeReportSelectedGroup=-1;
            _financeReportJournalPage=_financeReportPeriodPage=0;
        }
        _financeReportCachedSystem=_accountingSystem;
        _financeReportCachedRevision=revision;
        _financeReportHistory=_accountingSystem.GetHistory();
    }

    /// <summary>
    /// Draws the range and grain selectors and returns the inclusive month range through start and
    /// end. It returns false when custom input fails to parse or falls out of bounds, in which case
    /// start may be -1.
    /// </summary>
    private bool DrawAccrualFinancePeriod(out int start, out int end)
    {
        int previousRange=_financeReportRange;
        int previousGrain=_financeReportGrain;
        GUILayout.BeginVertical(GUI.skin.box);
        GUILayout.BeginHorizontal();
        string[] ranges={"Last 12 months","Lifetime","Custom"};
        for(int i=0;i<ranges.Length;i++) if(FinanceButton("finance.range:"+i,(_financeReportRange==i?"● ":"")+ranges[i],GUILayout.Width(135),GUILayout.Height(28))) _financeReportRange=i;
        GUILayout.FlexibleSpace();
        if(_financeWorkspaceWidth >= 1100f) DrawFinanceGrainControls();
        GUILayout.EndHorizontal();
        // "Last 12 months" is inclusive of the current month and clamped at 0. For example, with
        // _elapsedMonths = 5 the range is 0 to 5.
        start=_financeReportRange==1?0:Math.Max(0,_elapsedMonths-11); end=_elapsedMonths;
        bool valid=true;
        GUILayout.BeginHorizontal();
        if(_financeReportRange==2)
        {
            // Empty custom fields are seeded from the current range's bounds. Text that has been
            // typed is kept when switching ranges.
            if(string.IsNullOrEmpty(_financeReportFrom)) _financeReportFrom=FinanceInputMonth(start);
            if(string.IsNullOrEmpty(_financeReportTo)) _financeReportTo=FinanceInputMonth(end);
            GUILayout.Label("From",GUILayout.Width(42));
            GUI.SetNextControlName("finance.custom.from");
            _financeReportFrom=GUILayout.TextField(_financeReportFrom,GUILayout.Width(110));
            RecordFinanceControl("finance.custom.from",GUILayoutUtility.GetLastRect());
            GUILayout.Label("To",GUILayout.Width(28));
            GUI.SetNextControlName("finance.custom.to");
            _financeReportTo=GUILayout.TextField(_financeReportTo,GUILayout.Width(110));
            RecordFinanceControl("finance.custom.to",GUILayoutUtility.GetLastRect());
            // Parsing short-circuits, so if From fails, end keeps its preset value. The bounds
            // checks require 0 ≤ start ≤ end ≤ _elapsedMonths.
            valid=TryFinanceInputMonth(_financeReportFrom,out start)&&TryFinanceInputMonth(_financeReportTo,out end)
                  &&start>=0&&end>=start&&end<=_elapsedMonths;
        }
        else GUILayout.Label(FinanceInputMonth(start)+" — "+FinanceInputMonth(end));
        GUILayout.FlexibleSpace();
        if(_financeWorkspaceWidth < 1100f) DrawFinanceGrainControls();
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        // Changing the range or grain alters the bucket layout, so the stored bucket selection,
        // paging and detail are dropped.
        if(previousRange!=_financeReportRange||previousGrain!=_financeReportGrain)
        { _financeReportSelectedGroup=-1; _financeReportJournalPage=_financeReportPeriodPage=0; ClearFinanceDetail(); }
        if(!valid) DrawError("Choose an inclusive period within "+FinanceInputMonth(0)+" — "
            +FinanceInputMonth(_elapsedMonths)+" (MM/YYYY).");
        return valid;
    }
    private void DrawFinanceGrainControls()
    {
        GUILayout.Label("Chart point",GUILayout.Width(85));
        string[] options={"Month","Quarter","Year"};
        for(int i=0;i<options.Length;i++) if(FinanceButton("finance.grain:"+i,(_financeReportGrain==i?"● ":"")+options[i],GUILayout.Width(90),GUILayout.Height(30))) _financeReportGrain=i;
    }
    private string FinanceInputMonth(int monthIndex)
    {
        // _currentDate corresponds to index _elapsedMonths, so other indices are offsets from it.
        // For example, with _elapsedMonths = 14, index 0 is 14 months before the current month.
        var date=_currentDate.AddMonths(monthIndex-_elapsedMonths);
        return $"{date.Month:00}/{date.Year:0000}";
    }
    private bool TryFinanceInputMonth(string input,out int monthIndex)
    {
        monthIndex=-1;
        var parts=input.Split('/');
        // NumberStyles.None accepts digits only, with no sign or spaces. Leading zeros are
        // allowed, so both "3/2030" and "03/2030" parse.
        if(parts.Length!=2 || !int.TryParse(parts[0],NumberStyles.None,CultureInfo.InvariantCulture,out int month)
           || !int.TryParse(parts[1],NumberStyles.None,CultureInfo.InvariantCulture,out int year)
           || month<1 || month>12 || year<1 || year>9999) return false;
        var first=_currentDate.AddMonths(-_elapsedMonths);
        // The index counts months from the first simulated month. For example, if that month is
        // January of year Y, then March of Y+1 gives 12 + 3 − 1 = 14. The result can be negative
        // or beyond _elapsedMonths, and the caller checks both.
        monthIndex=(year-first.Year)*12+month-first.Month;
        return true;
    }
    }
}
