/*
 * Rolls a monthly warehouse history report up into reporting periods. ReportingPeriods.BuildGroups
 * splits the report's month range into groups for the given grain. For each group, one aggregate
 * point is built. Flow and money totals sum only the months flagged as having evidence. Opening
 * stock comes from the group's first month, and closing stock and value come from its last. Each
 * resulting period carries its group, the aggregate and the number of evidenced months.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Fleet;

public static class WarehouseHistoryPeriods
{
    public static IReadOnlyList<WarehouseHistoryPeriod> Build(WarehouseHistoryReport report, SimulationDate origin, ReportingGrain grain)
    {
        if (report == null) throw new ArgumentNullException(nameof(report));
        // ToDictionary throws if two points share a MonthIndex, so the report may hold at most one
        // point per month.
        var pointsByMonth = report.Months.ToDictionary(point => point.MonthIndex);
        var periods = new List<WarehouseHistoryPeriod>();
        foreach (var group in ReportingPeriods.BuildGroups(origin, report.StartMonth, report.EndMonth, grain))
        {
            var points = new List<WarehouseHistoryPoint>();
            // Months without a point are skipped, so a group can end up with fewer points than
            // months.
            for (var month = group.StartMonth; month <= group.EndMonth; month++)
                if (pointsByMonth.TryGetValue(month, out var point)) points.Add(point);
            var evidence = points.Where(point => point.HasEvidence).ToArray();
            // Opening and closing come from the group's edge months whether or not those months
            // have evidence, and stay null when no point exists there, leaving the stock fields
            // null rather than zero.
            pointsByMonth.TryGetValue(group.StartMonth, out var opening);
            pointsByMonth.TryGetValue(group.EndMonth, out var closing);
            // Example: for a group of months 3..5 where only months 3 and 5 have evidence,
            // Produced sums those two months, OpeningStock comes from month 3 and ClosingStock
            // from month 5. With no evidence at all, every sum is zero and HasEvidence is false.
            var aggregate = new WarehouseHistoryPoint
            {
                MonthIndex = group.StartMonth,
                HasEvidence = evidence.Length > 0,
                HasEstimatedCosts = evidence.Any(point => point.HasEstimatedCosts),
                OpeningStock = opening?.OpeningStock,
                ClosingStock = closing?.ClosingStock,
                ClosingStockValue = closing?.ClosingStockValue,
                Produced = evidence.Sum(point => point.Produced),
                Sold = evidence.Sum(point => point.Sold),
                AssemblyConsumed = evidence.Sum(point => point.AssemblyConsumed),
                ServiceConsumed = evidence.Sum(point => point.ServiceConsumed),
                OtherReceipts = evidence.Sum(point => point.OtherReceipts),
                OtherIssues = evidence.Sum(point => point.OtherIssues),
                ProductionCost = evidence.Sum(point => point.ProductionCost),
                SalesRevenue = evidence.Sum(point => point.SalesRevenue),
                ServiceRevenue = evidence.Sum(point => point.ServiceRevenue),
                SalesCost = evidence.Sum(point => point.SalesCost),
                AssemblyCost = evidence.Sum(point => point.AssemblyCost),
                ServiceCost = evidence.Sum(point => point.ServiceCost),
                ServiceLaborCost = evidence.Sum(point => point.ServiceLaborCost),
                OtherIssueCost = evidence.Sum(point => point.OtherIssueCost),
                OtherRevenue = evidence.Sum(point => point.OtherRevenue)
            };
            periods.Add(new WarehouseHistoryPeriod(group, aggregate, evidence.Length));
        }
        return periods.AsReadOnly();
    }
}
