/*
 * Plain data types for factory state and results. The snapshot classes expose public getters and
 * setters and start their string IDs empty unless noted otherwise. FactorySupportProductionReport
 * keeps its setters internal, so only code in this assembly fills it, and it computes its total
 * expense on read. The two records carry an immutable support request and a per-line production
 * report.
 */
using Newtonsoft.Json;

namespace GalviVo.Core.Factories
{
    /// <summary>
    /// Guaranteed defaults to true, so a request built with only a design ID and a spare-part count
    /// is guaranteed.
    /// </summary>
    public sealed record FactorySupportRequest(
        string DesignId,
        int AirframeSpareParts,
        bool Guaranteed = true);

    /// <summary>
    /// Result of factory-side spare-part work.
    /// </summary>
    public sealed class FactorySupportProductionReport
    {
        /// <summary>
        /// The internal setters let callers outside this assembly read the figures but not change
        /// them.
        /// </summary>
        public int MonthIndex { get; internal set; }
        public double UsedManDays { get; internal set; }
        public double MaterialExpenses { get; internal set; }
        public double LaborExpenses { get; internal set; }
        public double EquipmentExpenses { get; internal set; }
        /// <summary>
        /// Computed on every read rather than stored: for example, 100 material + 50 labor + 25
        /// equipment gives 175.
        /// </summary>
        public double TotalExpenses => MaterialExpenses + LaborExpenses + EquipmentExpenses;
        public int CompletedAirframeSpareParts { get; internal set; }
        public double CompletedInventoryCostBasis { get; internal set; }
    }

    public sealed class FactorySiteSnapshot
    {
        public string FactoryId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public int ConstructionMonthsRemaining { get; set; }
        public int OperatingMonths { get; set; }
        /// <summary>
        /// Defaults to int.MaxValue, so a snapshot that never sets it carries the largest possible
        /// int instead of zero.
        /// </summary>
        public int WorkforceEmployeeLimit { get; set; } = int.MaxValue;
        /// <summary>
        /// Defaults to 20, the same default as in FactoryMonthlyBudgetSnapshot; the setter does no
        /// range check.
        /// </summary>
        public int PartsAllocationPercent { get; set; } = 20;
        /// <summary>
        /// Has no initializer, so it stays null until a line is assigned.
        /// </summary>
        public FactoryLineSnapshot Line { get; set; }
        public int CapacitySchemaVersion { get; set; }
        public int BuildingSize { get; set; }
        public double LegacyCapacityMd { get; set; }
        public bool NeedsLegacyCapacityMigration { get; set; }
        public double BaselineAircraftManDays { get; set; }
        public int ExpansionMonthsRemaining { get; set; }
    }

    public sealed class FactorySupportInventorySnapshot
    {
        public string DesignId { get; set; } = string.Empty;
        public int AirframeSpareParts { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from a cost basis of 0.
        /// </summary>
        public double? TotalCostBasis { get; set; }
        public int UnvaluedUnits { get; set; }
    }

    public sealed class FactorySupportWorkOrderSnapshot
    {
        public string DesignId { get; set; } = string.Empty;
        public string FactoryId { get; set; } = string.Empty;
        public bool Guaranteed { get; set; }
        public int RemainingUnits { get; set; }
        public double CompletedManDays { get; set; }
        public double UnitManDays { get; set; }
        public double UnitMaterialCost { get; set; }
        public double UnitOverheadCost { get; set; }
    }

    public sealed class FactoryMonthlyBudgetSnapshot
    {
        public string FactoryId { get; set; } = string.Empty;
        public int CapacitySchemaVersion { get; set; }
        public double AvailableCapacityManDays { get; set; }
        public double UsedManDays { get; set; }
        /// <summary>
        /// Defaults to 20, matching FactorySiteSnapshot; nothing here keeps the two values in sync.
        /// </summary>
        public int PartsAllocationPercent { get; set; } = 20;
        public double SupportUsedManDays { get; set; }
    }

    public sealed class FactoryLineSnapshot
    {
        public string LineId { get; set; } = string.Empty;
        /// <summary>
        /// Unlike LineId, this has no initializer and is null until a design is assigned.
        /// </summary>
        public string AssignedDesignId { get; set; }
        public int MonthlyProductionTargetUnits { get; set; }
        public int TotalProductionTargetUnits { get; set; }
        public int LifetimeProducedUnits { get; set; }
        public int Employees { get; set; }
        public double CarryOverManDays { get; set; }
    }

    public sealed class FactoryEquipmentSnapshot
    {
        /// <summary>
        /// FactoryId and LineId have no initializer and start null, while EquipmentId and DesignId
        /// start as empty strings.
        /// </summary>
        public string FactoryId { get; set; }
        public string LineId { get; set; }
        public string EquipmentId { get; set; } = string.Empty;
        public string DesignId { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so an unset building size stays distinct from 0.
        /// </summary>
        public int? BuildingSize { get; set; }
        public double BaselineProductionManDays { get; set; }
        public int AutomationTier { get; set; }
        public double PurchaseCost { get; set; }
        public bool IsInstalled { get; set; }
        public int InstallationMonthsRemaining { get; set; }
        public int LifetimeProducedUnits { get; set; }
        public double CumulativeBaselineLaborExpenses { get; set; }
        public double CumulativeActualLaborExpenses { get; set; }
        public double CumulativeActiveEquipmentExpenses { get; set; }
    }

    public sealed class FactoryWarehouseEntrySnapshot
    {
        public string DesignId { get; set; } = string.Empty;
        public int Units { get; set; }
    }

    /// <summary>
    /// Read-only factory report for one line.
    /// </summary>
    public sealed record LineProductionReport(
        string FactoryId,
        string FactoryDisplayName,
        string LineId,
        string AssignedDesignId,
        string AssignedDesignName,
        int Employees,
        int TargetUnits,
        int TotalProductionTargetUnits,
        int LifetimeProducedUnits,
        int ProducedUnits,
        double AvailableManDays,
        double UsedManDays,
        double CarryOverManDays,
        int CapacityUnitsAtCurrentStaff,
        bool IsBlocked,
        string StatusMessage,
        int RequiredEngines,
        int EngineFactoryEmployees,
        int EngineDiscardedEngines,
        int WarehouseUnitsAfterProduction,
        double BaselineLaborExpenses,
        double ActualLaborExpenses,
        double GrossLaborSavings,
        double ActiveEquipmentExpenses);
}
