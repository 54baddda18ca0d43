/*
 * Builds a new inventory valuation from an aircraft inventory plus airframe spare parts and
 * unfinished support work orders taken from a factory snapshot. Aircraft entries are copied first.
 * Spare parts are keyed "airframe-spare-part:" plus the design id, and work in progress is keyed
 * "support-wip:" plus the design id and a running index. Add overwrites any existing entry with
 * the same key. Spare parts use their recorded cost basis when every unit is valued, and otherwise
 * a catalog-based estimate.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Factories;

namespace GalviVo.Core.Accounting;

public static class FleetInventoryValuation
{
    public static IReadOnlyDictionary<string, InventoryValueEntry> AddSupport(
        IReadOnlyDictionary<string, InventoryValueEntry> aircraftInventory,
        FactoryStateSnapshot factory,
        IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
    {
        var result = new Dictionary<string, InventoryValueEntry>(StringComparer.Ordinal);
        foreach (var item in aircraftInventory)
        {
            result.Add(item.Key, item.Value);
        }

        foreach (FactorySupportInventorySnapshot stock in factory.SupportInventory)
        {
            if (stock.AirframeSpareParts <= 0)
            {
                continue;
            }

            // Fully valued stock is priced at the recorded basis averaged per part; for example,
            // 50,000 over 10 parts gives 5,000 each.
            if (stock.TotalCostBasis.HasValue && stock.UnvaluedUnits == 0)
            {
                Add(
                    result,
                    "airframe-spare-part:" + stock.DesignId,
                    stock.AirframeSpareParts,
                    stock.TotalCostBasis.Value / stock.AirframeSpareParts);
                continue;
            }

            // Stock that is not fully valued and has no catalog entry is dropped, even when it has
            // a partial cost basis.
            if (!catalog.TryGetValue(stock.DesignId, out FactoryAircraftTypeCatalogItem? catalogItem))
            {
                continue;
            }

            AircraftPerformanceReport performance = catalogItem.Aircraft.Performance;
            // Overhead per man-day is small-building monthly maintenance plus hand-built equipment
            // purchase cost times its monthly active share, divided by the small building's
            // man-day capacity.
            double productionOverhead = (FactoryBalance.GetBuildingMonthlyMaintenance(FactoryBuildingSize.Small)
                + FactoryBalance.GetEquipmentPurchaseCost(
                    FactoryAutomationTier.HandBuilt,
                    FactoryBuildingSize.Small)
                * FactoryBalance.GetMonthlyActiveEquipmentCostShare(FactoryAutomationTier.HandBuilt))
                / FactoryBalance.GetBuildingCapacityManDays(FactoryBuildingSize.Small);
            double unitCost = performance.AirframeProductionCost
                + performance.AirframeProductionManDays * (80d + productionOverhead);
            // Unvalued units, or all units when there is no basis, are charged 1% of the estimated
            // unit cost, then averaged with the basis; for example, a basis of 4,000 with 2
            // unvalued of 10 parts at 100,000 gives (4,000 + 2 × 1,000) / 10 = 600.
            Add(
                result,
                "airframe-spare-part:" + stock.DesignId,
                stock.AirframeSpareParts,
                ((stock.TotalCostBasis ?? 0d)
                    + (stock.TotalCostBasis.HasValue ? stock.UnvaluedUnits : stock.AirframeSpareParts)
                        * 0.01 * unitCost)
                    / stock.AirframeSpareParts);
        }

        // The index advances only for orders that pass the filter, so work-in-progress keys stay
        // distinct within this loop.
        int index = 0;
        foreach (FactorySupportWorkOrderSnapshot order in factory.SupportWorkOrders)
        {
            // Orders with no progress or a zero unit man-days are skipped, which also avoids
            // dividing by zero below.
            if (order.CompletedManDays <= 0d || order.UnitManDays <= 0d)
            {
                continue;
            }

            // For example, 20 completed man-days on a 40-man-day unit with 8,000 of material and
            // overhead give 20 × (80 + 200) = 5,600.
            double accumulatedCost = order.CompletedManDays
                                     * (80d + (order.UnitMaterialCost + order.UnitOverheadCost) / order.UnitManDays);
            Add(
                result,
                $"support-wip:{order.DesignId}:{index++}",
                1,
                accumulatedCost);
        }

        return result;
    }

    private static void Add(
        IDictionary<string, InventoryValueEntry> inventory,
        string id,
        int units,
        double cost)
    {
        if (units <= 0)
        {
            return;
        }

        // An existing entry with the same id is replaced rather than summed.
        inventory[id] = new InventoryValueEntry(id, units, cost, units * cost);
    }
}
