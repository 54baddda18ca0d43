using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Fleet;

using Math = System.Math;

/// <summary>Replayable aggregate warehouse state for already persisted immutable monthly snapshots.</summary>
public static class WarehouseHistory
{
    /// <summary>
    /// Classifies an item id by an exact, case-sensitive prefix. A null id throws
    /// ArgumentNullException, and an id without one of the four known prefixes throws
    /// ArgumentException, so Build rejects such ids before it reads the journal.
    /// </summary>
    public static WarehouseItemKind GetKind(string itemId) =>
        itemId == null
            ? throw new ArgumentNullException(nameof(itemId))
            : itemId.StartsWith("aircraft:", StringComparison.Ordinal) ? WarehouseItemKind.Aircraft
            : itemId.StartsWith("motor-engine:", StringComparison.Ordinal) ? WarehouseItemKind.Engine
            : itemId.StartsWith("motor-part:", StringComparison.Ordinal) ||
              itemId.StartsWith("airframe-spare-part:", StringComparison.Ordinal) ? WarehouseItemKind.SpareParts
            : throw new ArgumentException("Unknown warehouse stock item.", nameof(itemId));

    /// <summary>
    /// Replays every journal entry for one item into a point for each month from startMonth to
    /// endMonth inclusive, plus a totals point.
    /// </summary>
    public static WarehouseHistoryReport Build(
        InventoryJournal journal,
        string itemId,
        int startMonth,
        int endMonth)
    {
        if (journal == null) throw new ArgumentNullException(nameof(journal));
        // A negative start, an inverted range or a span over 24000 months is rejected under
        // startMonth's name. For example, 0..24000 passes and yields 24001 points, while 0..24001
        // throws.
        if (startMonth < 0 || endMonth < startMonth || (long)endMonth - startMonth > 24000L)
            throw new ArgumentOutOfRangeException(nameof(startMonth));
        WarehouseItemKind kind = GetKind(itemId);
        InventoryMovement[] movements = journal.Movements.Where(m => m.ItemId == itemId).ToArray();
        InventoryServiceEvent[] services = journal.Services.Where(s => s.ItemId == itemId).ToArray();
        // The earliest month with any movement, service event or decision for the item, or -1 when
        // none exists. It bounds which months count as having evidence.
        int recorded = new[] { movements.Select(m => m.MonthIndex), services.Select(s => s.MonthIndex),
            journal.Decisions.Where(d => d.ItemId == itemId).Select(d => d.MonthIndex) }.SelectMany(v => v).DefaultIfEmpty(-1).Min();
        var byMonthMoves = movements.GroupBy(m => m.MonthIndex).ToDictionary(g => g.Key, g => g.ToArray());
        var byMonthServices = services.GroupBy(s => s.MonthIndex).ToDictionary(g => g.Key, g => g.ToArray());
        int balance = 0; double value = 0; bool estimated = false;
        // Movements before the window are replayed only to carry balance, value and the estimated
        // flag forward, so the first month opens with the stock left at that point. Balance takes
        // After from the last such movement in journal order.
        foreach (InventoryMovement m in movements.Where(m => m.MonthIndex < startMonth))
        {
            // A receipt adds its cost and an issue subtracts it. For example, receiving 5 units
            // costing 100 and then issuing 2 costing 40 leaves a value of 60.
            balance = m.After; value += m.Change >= 0 ? m.Cost : -m.Cost; estimated |= m.CostIsEstimated;
        }
        var points = new List<WarehouseHistoryPoint>();
        for (int month = startMonth; month <= endMonth; month++)
        {
            // A month has evidence only from the first recorded month through journal.MonthIndex.
            // With recorded = -1, no month has evidence.
            bool known = recorded >= 0 && month >= recorded && month <= journal.MonthIndex;
            int open = balance;
            long produced = 0, sold = 0, assembled = 0, serviced = 0, receipts = 0, issues = 0;
            double cost = 0, revenue = 0, sales = 0, assembly = 0, service = 0, otherIssue = 0, otherRevenue = 0;
            if (byMonthMoves.TryGetValue(month, out InventoryMovement[] moves))
                foreach (InventoryMovement movement in moves)
                {
                    estimated |= movement.CostIsEstimated;
                    value += movement.Change >= 0 ? movement.Cost : -movement.Cost;
                    balance = movement.After;
                    // An "Opening balance" movement resets the month's opening stock to its After
                    // instead of counting as a receipt, wherever it falls in the month.
                    if (movement.Reason == "Opening balance") open = movement.After;
                    else if (movement.Change > 0) { if (movement.Reason == "production") { produced += movement.Change; cost += movement.Cost; } else receipts += movement.Change; }
                    else if (movement.Change < 0)
                    {
                        // Widening before negating keeps int.MinValue from overflowing.
                        long quantity = -(long)movement.Change;
                        // Issues are classified in this order: aircraft sales, engines consumed by
                        // aircraft assembly, non-aircraft service consumption, then everything
                        // else. A zero change lands in no bucket but still updates balance and
                        // value.
                        if (kind == WarehouseItemKind.Aircraft && movement.Reason == "sale") { sold += quantity; sales += movement.Cost; revenue += movement.Revenue; }
                        else if (kind == WarehouseItemKind.Engine && movement.Context?.ServiceKind == "Aircraft assembly") { assembled += quantity; assembly += movement.Cost; }
                        else if (kind != WarehouseItemKind.Aircraft && IsService(movement.Context?.ServiceKind)) { serviced += quantity; service += movement.Cost; }
                        else { issues += quantity; otherIssue += movement.Cost; otherRevenue += movement.Revenue; }
                    }
                }
            // Service revenue and labor come from service events rather than movements, and both
            // are zero for aircraft items.
            double serviceRevenue = kind != WarehouseItemKind.Aircraft && byMonthServices.TryGetValue(month, out InventoryServiceEvent[] events) ? events.Sum(e => e.Revenue) : 0, labor = kind != WarehouseItemKind.Aircraft && byMonthServices.TryGetValue(month, out InventoryServiceEvent[] laborEvents) ? laborEvents.Sum(e => e.ServiceLaborCost) : 0;
            // Months without evidence still report flow counts, but their stock fields are null.
            // The estimated flag is cumulative, so once set it stays set for later months. Closing
            // value is clamped at zero.
            points.Add(new WarehouseHistoryPoint {
                MonthIndex = month, HasEvidence = known, HasEstimatedCosts = estimated,
                OpeningStock = known ? open : null, ClosingStock = known ? balance : null, ClosingStockValue = known ? Math.Max(0, value) : null,
                Produced = produced, Sold = sold, AssemblyConsumed = assembled, ServiceConsumed = serviced, OtherReceipts = receipts, OtherIssues = issues,
                ProductionCost = cost, SalesRevenue = revenue, ServiceRevenue = serviceRevenue, SalesCost = sales, AssemblyCost = assembly, ServiceCost = service, OtherIssueCost = otherIssue, OtherRevenue = otherRevenue, ServiceLaborCost = labor });
        }
        // MonthIndex -1 marks the totals row as not a month. Opening stock is taken from the first
        // point and closing stock from the last, while flows and amounts are summed. The validated
        // range guarantees at least one point.
        WarehouseHistoryPoint totals = new() { MonthIndex = -1, HasEvidence = points.Any(p => p.HasEvidence), HasEstimatedCosts = points.Any(p => p.HasEstimatedCosts),
            OpeningStock = points[0].OpeningStock, ClosingStock = points[^1].ClosingStock, ClosingStockValue = points[^1].ClosingStockValue,
            Produced = points.Sum(p => p.Produced), Sold = points.Sum(p => p.Sold), AssemblyConsumed = points.Sum(p => p.AssemblyConsumed), ServiceConsumed = points.Sum(p => p.ServiceConsumed), OtherReceipts = points.Sum(p => p.OtherReceipts), OtherIssues = points.Sum(p => p.OtherIssues),
            ProductionCost = points.Sum(p => p.ProductionCost), SalesRevenue = points.Sum(p => p.SalesRevenue), ServiceRevenue = points.Sum(p => p.ServiceRevenue), SalesCost = points.Sum(p => p.SalesCost), AssemblyCost = points.Sum(p => p.AssemblyCost), ServiceCost = points.Sum(p => p.ServiceCost), OtherIssueCost = points.Sum(p => p.OtherIssueCost), OtherRevenue = points.Sum(p => p.OtherRevenue), ServiceLaborCost = points.Sum(p => p.ServiceLaborCost) };
        return new WarehouseHistoryReport(itemId, kind, startMonth, endMonth, recorded, points.AsReadOnly(), totals);
    }
    /// <summary>
    /// Only these three exact, case-sensitive service kinds count as service consumption.
    /// </summary>
    private static bool IsService(string? kind) => kind is "Airframe service" or "Engine service" or "Engine replacement";
}

/// <summary>One operational report group over monthly evidence.</summary>
public sealed record WarehouseHistoryPeriod(
    GalviVo.Core.Simulation.ReportingPeriodGroup Period,
    WarehouseHistoryPoint Totals,
    int KnownMonths)
{
    /// <summary>
    /// The inclusive month count, so months 3 through 5 give 3.
    /// </summary>
    public int TotalMonths => Period.EndMonth - Period.StartMonth + 1;
}
