/*
 * Immutable monthly snapshot that combines per-line reports, the engine factory report, man-day
 * totals and utilization, aircraft output, warehouse stock by design, and expense totals.
 */
using System.Collections.Generic;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Factories;

public sealed record FactoryMonthlyProductionReport(
    int MonthIndex,
    SimulationDate Date,
    IReadOnlyList<LineProductionReport> LineReports,
    EngineFactoryProductionReport EngineFactoryReport,
    double TotalAvailableManDays,
    double TotalUsedManDays,
    double CapacityUtilization,
    int TotalAircraftProduced,
    IReadOnlyDictionary<string, int> WarehouseUnitsByDesign,
    int TotalWarehouseUnits,
    double TotalFactoryMaintenanceExpenses,
    double TotalActiveEquipmentExpenses)
{
    /// <summary>
    /// These init-only values sit outside the positional constructor, so any that are not set in an
    /// object initializer stay 0, or false for UsesExternalEngineSupply.
    /// </summary>
    public double TotalPhysicalCapacityManDays { get; init; }

    public double TotalStaffCapacityManDays { get; init; }

    public double SupportProductionManDays { get; init; }

    public double PhysicalCapacityUtilization { get; init; }

    public bool UsesExternalEngineSupply { get; init; }
}
