/*
 * Turns the state of aircraft factories and engine sites into display rows for a factory planner,
 * then filters and sorts those rows. Build walks every aircraft factory and every engine site and
 * works out measured man-days, plan and output text, and a status. The shared Status priority
 * chain picks each status, and the No equipment and No workforce results also flag a row for
 * attention. NormalizeAllocation turns raw man-day figures into clamped fractions. FilterAndSort
 * orders rows deterministically, with name and id as tie-breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Factories;
using GalviVo.Core.Balance;
namespace GalviVo.Game.Launch
{
public static class FactoryPlannerProjection
{
    /// <summary>
    /// Returns a false result with all three fractions zero unless the capacity is a finite
    /// positive number and both figures are present and finite. Otherwise production is clamped
    /// first and support only fills what is left. For example, capacity 100, production 70 and
    /// support 50 give 0.7, 0.3 (not 0.5) and a remainder of 0.
    /// </summary>
    public static FactoryPlannerAllocation NormalizeAllocation(double physicalMD, double? productionMD, double? supportMD)
    { if(!Finite(physicalMD)||physicalMD<=0d||!productionMD.HasValue||!supportMD.HasValue||!Finite(productionMD.Value)||!Finite(supportMD.Value))return new(false,0d,0d,0d);
        double p=Math.Min(1d,Math.Max(0d,productionMD.Value)/physicalMD); double s=Math.Min(1d-p,Math.Max(0d,supportMD.Value)/physicalMD); return new(true,p,s,Math.Max(0d,1d-p-s));}
    public static IReadOnlyList<FactoryPlannerRow> Build(AircraftProductionFactory aircraft, EngineManufacturingNetwork engines, FactoryMonthlyProductionReport airReport=null, EngineManufacturingMonthReport engineReport=null, Func<string,string> aircraftName=null, Func<string,string> engineName=null, IReadOnlyDictionary<string,int> airframePartsTargets=null, Func<string,string> enginePartsGroup=null)
    { var rows=new List<FactoryPlannerRow>();
        // ToDictionary throws if two monthly budgets share a factory id.
        if(aircraft!=null){var snapshot=aircraft.CreateSnapshot(); var budgets=snapshot.MonthlyBudgets.ToDictionary(item=>item.FactoryId,item=>item.UsedManDays,StringComparer.Ordinal);
            foreach(var site in aircraft.Factories){var equipment=aircraft.GetEquipmentForFactory(site.FactoryId);var report=airReport?.LineReports.FirstOrDefault(item=>item.FactoryId==site.FactoryId);
                // Support is known only when the report covers the same month as the budget. It is
                // the budget's total used man-days minus the report's production man-days, floored
                // at zero, so 120 used and 90 produced give 30.
                double? supportManDays=report!=null&&snapshot.ProductionBudgetMonth==airReport.MonthIndex?Math.Max(0d,(budgets.TryGetValue(site.FactoryId,out var used)?used:0d)-report.UsedManDays):null;
                int? target=equipment!=null?aircraft.GetAircraftStockTarget(equipment.DesignId):null;
                bool stockTargetReached=target.HasValue&&aircraft.GetWarehouseUnits(equipment.DesignId)>=target.Value;
                int requested=aircraft.GetRequestedAircraftUnits(site.FactoryId);
                string partsGroup=equipment==null?"":aircraft.ResolveAirframePartsGroup(equipment.DesignId);
                int partsTarget=airframePartsTargets!=null&&airframePartsTargets.TryGetValue(partsGroup,out var at)?at:0;
                bool sparePartsBelowTarget=aircraft.GetAirframeSparePartUnits(partsGroup)<partsTarget;
                // The parts group is empty when no equipment is fitted. A deficit means spare
                // stock is under its target, or some support work order for a design in the same
                // parts group still has units left.
                bool spareDeficit=sparePartsBelowTarget|snapshot.SupportWorkOrders.Any(order=>order.RemainingUnits>0&&aircraft.ResolveAirframePartsGroup(order.DesignId)==partsGroup);
                // Because | binds tighter than &&, understaffed means the workforce limit is zero
                // and either aircraft are requested or spares are short. Idle depends on the mode.
                // In automatic replenishment it means nothing is requested and spares are
                // sufficient. Otherwise it means a zero monthly target or a reached stock limit.
                string status=Status(site.IsUnderConstruction,site.ExpansionMonthsRemaining>0,equipment!=null&&equipment.IsInstalled&&!equipment.IsReady,equipment!=null,site.WorkforceEmployeeLimit==0&&requested>0|spareDeficit,aircraft.AutomaticStockReplenishment?requested==0&&!spareDeficit:(site.Line?.MonthlyProductionTargetUnits??0)==0|stockTargetReached);
                rows.Add(new(site.FactoryId,false,site.DisplayName,equipment==null?"No product":ResolveName(equipment.DesignId,aircraftName),site.BuildingSize,equipment?.AutomationTier,SafeCapacity(site.BuildingCapacityManDays),SafeCapacity(site.AvailableManDays),report?.UsedManDays,supportManDays,aircraft.AutomaticStockReplenishment?$"Shared target stock {(target.HasValue?target.Value.ToString():"unlimited")} · parts {partsTarget}":$"{site.Line?.MonthlyProductionTargetUnits??0} aircraft/month{(target.HasValue?$" · stock limit {target.Value}":"")} · parts {partsTarget}",target.HasValue?$"Stock {aircraft.GetWarehouseUnits(equipment.DesignId)} / {target.Value}":report==null?"—":$"{report.ProducedUnits} aircraft",status,status=="No equipment"||status=="No workforce")
                {IsBuilding=site.IsUnderConstruction,IsExpanding=site.ExpansionMonthsRemaining>0,IsInstalling=equipment!=null&&equipment.IsInstalled&&!equipment.IsReady,MeasuredMonth=report!=null?airReport.MonthIndex:null});}}
        if(engines!=null){var equipmentWork=engines.CreateSnapshot().WorkOrders;
            foreach(var site in engines.Sites){bool designed=!string.IsNullOrWhiteSpace(site.EngineDesignId); string partsGroup=designed?enginePartsGroup?.Invoke(site.EngineDesignId):null;
                int stockTarget=engines.GetEngineStockTarget(site.EngineDesignId); int partTarget=partsGroup==null?site.PartReserve:engines.GetPartsStockTarget(partsGroup);
                // An engine site is idle only when three things hold. Engine stock meets its
                // target. The parts target is zero or met. No open work order belongs to this
                // site, or is unassigned (empty SiteId) and matches its parts group or engine
                // design.
                bool siteIdle=engines.GetEngineUnits(site.EngineDesignId)>=stockTarget&&(partTarget==0||(partsGroup!=null&&engines.GetPartUnits(partsGroup)>=partTarget))&&!equipmentWork.Any(w=>w.RemainingUnits>0&&(w.SiteId==site.SiteId||(w.SiteId.Length==0&&(w.IsParts?w.PartsGroupId==partsGroup:w.EngineDesignId==site.EngineDesignId))));
                string status=Status(!site.IsOperational,site.ExpansionMonthsRemaining>0,site.InstallationMonthsRemaining>0,designed,site.WorkforceEmployeeLimit==0&&(site.MonthlyEngineTarget>0||site.PartReserve>0),siteIdle);
                double? engineDemand=engineReport!=null&&engineReport.ProductionManDaysBySite.TryGetValue(site.SiteId,out var production)?production:(double?)null;
                double? partDemand=engineReport!=null&&engineReport.PartsManDaysBySite.TryGetValue(site.SiteId,out var parts)?parts:(double?)null;
                // The site id doubles as the display name. A measured month is set only when the
                // report has both production and parts man-days for this site.
                rows.Add(new(site.SiteId,true,site.SiteId,designed?ResolveName(site.EngineDesignId,engineName):"No product",site.BuildingSize,designed?site.AutomationTier:(FactoryAutomationTier?)null,SafeCapacity(site.BuildingCapacityManDays),SafeCapacity(site.AvailableManDays),engineDemand,partDemand,$"Shared target stock {stockTarget} · parts {partTarget}",designed?$"Stock {engines.GetEngineUnits(site.EngineDesignId)} engines · last month {site.LastProducedEngines} · total built {site.LifetimeProducedEngines}":"—",status,status=="No equipment"||status=="No workforce"){IsBuilding=!site.IsOperational,IsExpanding=site.ExpansionMonthsRemaining>0,IsInstalling=site.InstallationMonthsRemaining>0,MeasuredMonth=engineDemand.HasValue&&partDemand.HasValue?engineReport.MonthIndex:null});}}
        return rows.ToArray();}
    public static IReadOnlyList<FactoryPlannerRow> FilterAndSort(IEnumerable<FactoryPlannerRow> rows, FactoryPlannerTypeFilter type=FactoryPlannerTypeFilter.All, FactoryPlannerStatusFilter status=FactoryPlannerStatusFilter.All, FactoryPlannerSort sort=FactoryPlannerSort.Name, bool descending=false)
    { if(rows==null)throw new ArgumentNullException(nameof(rows));var filtered=rows.Where(row=>type==FactoryPlannerTypeFilter.All||(type==FactoryPlannerTypeFilter.Engine?row.IsEngine:!row.IsEngine)).Where(row=>status switch
        {FactoryPlannerStatusFilter.Attention=>row.Attention,FactoryPlannerStatusFilter.Ready=>row.IsReady,FactoryPlannerStatusFilter.Building=>row.IsBuilding,FactoryPlannerStatusFilter.Expanding=>row.IsExpanding,FactoryPlannerStatusFilter.Installing=>row.IsInstalling,FactoryPlannerStatusFilter.Idle=>row.Status=="Idle",_=>true});
        IOrderedEnumerable<FactoryPlannerRow> ordered;
        // Rows with a measured allocation come first in both directions, and only the utilization
        // order within each group follows the descending flag.
        if(sort==FactoryPlannerSort.Utilization){var base_=filtered.OrderBy(row=>!row.HasMeasuredAllocation);ordered=descending?base_.ThenByDescending(row=>Utilization(row)):base_.ThenBy(row=>Utilization(row));}
        else if(sort==FactoryPlannerSort.Capacity)ordered=descending?filtered.OrderByDescending(row=>SafeCapacity(row.PhysicalMD)):filtered.OrderBy(row=>SafeCapacity(row.PhysicalMD));
        else if(sort==FactoryPlannerSort.Type)ordered=descending?filtered.OrderByDescending(row=>row.IsEngine):filtered.OrderBy(row=>row.IsEngine);
        else ordered=descending?filtered.OrderByDescending(row=>row.Name,StringComparer.OrdinalIgnoreCase):filtered.OrderBy(row=>row.Name,StringComparer.OrdinalIgnoreCase);
        // Name and then id break ties, so rows that compare equal still get a stable order.
        return ordered.ThenBy(row=>row.Name,StringComparer.OrdinalIgnoreCase).ThenBy(row=>row.Id,StringComparer.Ordinal).ToArray();}
    /// <summary>
    /// SafeCapacity maps NaN, infinities and negatives to zero.
    /// </summary>
    static double Utilization(FactoryPlannerRow row)=>row.NormalizedProductionFraction+row.SupportFraction; static bool Finite(double value)=>!(double.IsNaN(value)||double.IsInfinity(value)); static double SafeCapacity(double value)=>Finite(value)?Math.Max(0d,value):0d;
    /// <summary>
    /// Falls back to the raw id when no resolver is given or it yields a blank name.
    /// </summary>
    static string ResolveName(string id,Func<string,string> name){var value=name?.Invoke(id);return string.IsNullOrWhiteSpace(value)?id:value;}
    /// <summary>
    /// Checks run in priority order, so a site under construction reports Building even if it also
    /// lacks equipment or staff.
    /// </summary>
    static string Status(bool building,bool expanding,bool installing,bool equipped,bool understaffed,bool idle)=>building?"Building":expanding?"Expanding":installing?"Installing":!equipped?"No equipment":understaffed?"No workforce":idle?"Idle":"Ready";
}
}
