/*
 * Holds one item's warehouse figures for a month as flow quantities, optional stock levels and
 * cost and revenue amounts, and groups a list of such points with a totals point of the same shape
 * into a report. Revenue, realized cost and gross profit are computed from the stored parts on
 * each read, so they always agree with them.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Fleet;

public sealed record WarehouseHistoryPoint
{
    public int MonthIndex { get; init; }
    public bool HasEvidence { get; init; }
    public bool HasEstimatedCosts { get; init; }
    public long Produced { get; init; }
    public long Sold { get; init; }
    public long AssemblyConsumed { get; init; }
    public long ServiceConsumed { get; init; }
    public long OtherReceipts { get; init; }
    public long OtherIssues { get; init; }
    public int? OpeningStock { get; init; }
    public int? ClosingStock { get; init; }
    public double ProductionCost { get; init; }
    public double SalesRevenue { get; init; }
    public double ServiceRevenue { get; init; }
    public double SalesCost { get; init; }
    public double AssemblyCost { get; init; }
    public double ServiceCost { get; init; }
    public double ServiceLaborCost { get; init; }
    public double OtherIssueCost { get; init; }
    public double OtherRevenue { get; init; }
    public double? ClosingStockValue { get; init; }

    public double Revenue => SalesRevenue + ServiceRevenue;
    /// <summary>
    /// Only sales, service and service labor costs count here; production, assembly and other issue
    /// costs are left out. Example: revenue 100 plus 20, minus costs 60, 10 and 5, gives a gross
    /// profit of 45.
    /// </summary>
    public double RealizedCost => SalesCost + ServiceCost + ServiceLaborCost;
    public double GrossProfit => Revenue - RealizedCost;
}

public sealed record WarehouseHistoryReport(
    string ItemId,
    WarehouseItemKind Kind,
    int StartMonth,
    int EndMonth,
    int FirstEvidenceMonth,
    IReadOnlyList<WarehouseHistoryPoint> Months,
    WarehouseHistoryPoint Totals);
