/*
 * Totals one month's factory costs from a production report and values warehouse stock, looking up
 * each aircraft type in a catalog keyed by design id. CalculateMonthlyCosts walks every line
 * report and charges a flat 1680 per employee whether or not the line produced anything. It adds
 * material and engine costs only for lines with output and a design found in the catalog.
 * Engine-factory auto-assigned staff are charged at the same 1680 rate as overheads.
 * CalculateInventoryValueByDesign multiplies positive warehouse counts by each design's complete
 * production cost.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Factories;

namespace GalviVo.Core.Accounting;

/// <summary>
/// Разлічвае месячныя выдаткі фабрыкі і вартасць запасаў на складзе
/// па каталогу тыпаў самалётаў.
/// </summary>
public sealed class FactoryAccountingCalculator
{
    /// <summary>
    /// Разлічвае выдаткі за месяц: заробак работнікаў ліній, матэрыялы
    /// планераў, рухавікі (калі яны не пастаўляюцца звонку) і выдаткі на
    /// персанал рухавіковай фабрыкі.
    /// </summary>
    public AccountingCostBreakdown CalculateMonthlyCosts(
        FactoryMonthlyProductionReport report,
        IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog,
        double factoryMaintenanceExpenses = 0d,
        double activeEquipmentExpenses = 0d)
    {
        if (report == null) throw new ArgumentNullException(nameof(report));
        if (catalog == null) throw new ArgumentNullException(nameof(catalog));

        double wages = 0d;
        double materials = 0d;
        double engines = 0d;
        double overheads;

        foreach (LineProductionReport line in report.LineReports)
        {
            // Wages are added before the skip check below, so idle or unassigned lines still cost
            // wages; for example, 10 employees add 16,800.
            wages += line.Employees * 1680d;

            // A line with no output, no design id, or a design missing from the catalog
            // contributes wages only.
            if (line.ProducedUnits <= 0
                || string.IsNullOrWhiteSpace(line.AssignedDesignId)
                || !catalog.TryGetValue(line.AssignedDesignId, out FactoryAircraftTypeCatalogItem? item))
            {
                continue;
            }

            int units = line.ProducedUnits;
            var perf = item.Aircraft.Performance;
            // A zero or negative aircraft-level airframe cost falls back to the airframe's own
            // production cost.
            double unitMaterialCost = perf.AirframeProductionCost > 0d
                ? perf.AirframeProductionCost
                : item.Aircraft.Airframe.Performance.ProductionCost;
            // The fallback engine cost is the engine count times the cost of one engine; for
            // example, 2 engines at 500,000 give 1,000,000 per unit.
            double unitEngineCost = perf.EnginesProductionCost > 0d
                ? perf.EnginesProductionCost
                : item.Aircraft.Airframe.Parameters.EngineCount * item.Aircraft.Engine.Performance.Cost;

            materials += units * unitMaterialCost;
            // With external engine supply, engine cost stays zero for every line, though materials
            // are still charged.
            if (!report.UsesExternalEngineSupply)
            {
                engines += units * unitEngineCost;
            }
        }

        overheads = report.EngineFactoryReport.TotalAutoAssignedEmployees * 1680d;

        // Maintenance and equipment expenses pass through as given, and the last three components
        // are always zero from this method.
        return new AccountingCostBreakdown(
            factoryMaintenanceExpenses,
            activeEquipmentExpenses,
            overheads,
            engines,
            wages,
            materials,
            0d,
            0d,
            0d);
    }

    /// <summary>
    /// Ацэньвае запасы на складзе па поўным кошце вытворчасці кожнага тыпу.
    /// </summary>
    public IReadOnlyDictionary<string, InventoryValueEntry> CalculateInventoryValueByDesign(
        IReadOnlyDictionary<string, int> warehouseUnitsByDesign,
        IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
    {
        if (warehouseUnitsByDesign == null) throw new ArgumentNullException(nameof(warehouseUnitsByDesign));
        if (catalog == null) throw new ArgumentNullException(nameof(catalog));

        var result = new Dictionary<string, InventoryValueEntry>(StringComparer.Ordinal);
        foreach (var kvp in warehouseUnitsByDesign)
        {
            // Entries with a zero or negative count, or a design missing from the catalog, are
            // left out; for example, 3 units at 2,000,000 give 6,000,000.
            if (kvp.Value > 0 && catalog.TryGetValue(kvp.Key, out FactoryAircraftTypeCatalogItem? item))
            {
                double unitCost = item.Aircraft.Performance.CompleteProductionCost;
                double totalValue = unitCost * kvp.Value;
                result[kvp.Key] = new InventoryValueEntry(kvp.Key, kvp.Value, unitCost, totalValue);
            }
        }

        return result;
    }
}
