/*
 * Holds the state of engine manufacturing: per-site settings and counters, queued work orders,
 * stored equipment, stock tallies, and one month's report. EngineManufacturingSnapshot gathers
 * sites, equipment, stock dictionaries and work orders into one object. Sites derive readiness,
 * capacity and resale value from their own fields and FactoryBalance. Setting a site's engine
 * target or part reserve fires an internal callback so an owner can react.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;

namespace GalviVo.Core.Factories
{
    using Math = System.Math;

    public sealed class EngineManufacturingSite
    {
        /// <summary>
        /// Backing fields for the two properties that notify callbacks and the one that clamps its
        /// input.
        /// </summary>
        private int monthlyEngineTarget;
        /// <summary>
        /// The default of 20 skips the setter, which clamps later values into 1..100, so 0 becomes
        /// 1 and 150 becomes 100.
        /// </summary>
        private int partsAllocationPercent = 20;
        private int partReserve;

        public string SiteId { get; set; } = "";
        public string EngineDesignId { get; set; } = "";
        public FactoryBuildingSize BuildingSize { get; set; }
        public int ConstructionMonthsRemaining { get; set; }
        public int OperatingMonths { get; set; }
        public int MonthlyEngineTarget
        {
            get => monthlyEngineTarget;
            set
            {
                monthlyEngineTarget = value;
                // Fires on every assignment, even when the value is unchanged; with no handler
                // attached, the null-conditional call does nothing.
                EngineTargetChanged?.Invoke(value);
            }
        }
        public int PartsAllocationPercent { get => partsAllocationPercent; set => partsAllocationPercent = Math.Max(1, Math.Min(100, value)); }
        public int PartReserve { get => partReserve; set { partReserve = value; PartReserveChanged?.Invoke(value); } }
        public int ExpansionMonthsRemaining { get; set; }
        public int InstallationMonthsRemaining { get; set; }
        public double EquipmentCost { get; set; }
        public FactoryAutomationTier AutomationTier { get; set; }
        /// <summary>
        /// int.MaxValue acts as no cap; multiplying by 21d does double arithmetic, so
        /// AvailableManDays does not overflow and falls back to building capacity.
        /// </summary>
        public int WorkforceEmployeeLimit { get; set; } = int.MaxValue;
        public string EquipmentId { get; set; } = "";
        public long LifetimeProducedEngines { get; set; }
        public long LifetimeProducedParts { get; set; }
        public int LastProducedEngines { get; set; }
        public int LastProducedParts { get; set; }
        /// <summary>
        /// -1 means no production month has been recorded yet.
        /// </summary>
        public int LastProductionMonth { get; set; } = -1;
        /// <summary>
        /// Resale is half of what FactoryBalance returns for the building's size and progress.
        /// </summary>
        public double BuildingResaleValue => FactoryBalance.GetBuildingResaleValue(BuildingSize, ConstructionMonthsRemaining, ExpansionMonthsRemaining, OperatingMonths) * 0.5;
        public bool IsOperational => ConstructionMonthsRemaining == 0;
        /// <summary>
        /// Ready requires construction, expansion and installation all at zero and a non-empty
        /// design id.
        /// </summary>
        public bool IsReady => IsOperational && ExpansionMonthsRemaining == 0 && InstallationMonthsRemaining == 0 && EngineDesignId.Length > 0;
        public double BuildingCapacityManDays => FactoryBalance.GetBuildingCapacityManDays(BuildingSize);
        /// <summary>
        /// Each allowed employee counts as 21 man-days, so a capacity of 500 with a limit of 10
        /// gives min(500, 210) = 210; a site that is not ready gives 0.
        /// </summary>
        public double AvailableManDays => IsReady ? Math.Min(BuildingCapacityManDays, WorkforceEmployeeLimit * 21d) : 0;

        /// <summary>
        /// Both callbacks are null until same-assembly code assigns them.
        /// </summary>
        internal Action<int> EngineTargetChanged { get; set; }
        internal Action<int> PartReserveChanged { get; set; }
    }

    /// <summary>
    /// Queued production job: IsParts marks parts work, and RemainingUnits and CompletedManDays
    /// track progress against the per-unit man-days and costs.
    /// </summary>
    public sealed class EngineManufacturingWorkSnapshot
    {
        public string EngineDesignId { get; set; } = "";
        public bool IsParts { get; set; }
        public string PartsGroupId { get; set; } = "";
        public string SiteId { get; set; } = "";
        public int Priority { get; set; }
        public int RemainingUnits { get; set; }
        public double CompletedManDays { get; set; }
        public double UnitManDays { get; set; }
        public double UnitMaterialCost { get; set; }
        public double UnitOverheadCost { get; set; }
    }

    public sealed class StoredEngineEquipment
    {
        public string EquipmentId { get; set; } = "";
        public string EngineDesignId { get; set; } = "";
        public FactoryAutomationTier AutomationTier { get; set; }
        public FactoryBuildingSize BuildingSize { get; set; }
        public double PurchaseCost { get; set; }
    }

    public sealed class EngineManufacturingSnapshot
    {
        /// <summary>
        /// Sequence counters start at 1; LastProcessedMonth starts at -1, meaning no month has run.
        /// </summary>
        public int NextSiteSequence { get; set; } = 1;
        public int NextEquipmentSequence { get; set; } = 1;
        public int LastProcessedMonth { get; set; } = -1;
        public List<EngineManufacturingSite> Sites { get; set; } = new List<EngineManufacturingSite>();
        public List<StoredEngineEquipment> StoredEquipment { get; set; } = new List<StoredEngineEquipment>();
        /// <summary>
        /// Stock maps use ordinal keys, so design ids match case-sensitively.
        /// </summary>
        public Dictionary<string, int> EngineStock { get; set; } = new Dictionary<string, int>(StringComparer.Ordinal);
        public Dictionary<string, int> PartStock { get; set; } = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// These five dictionaries have no initializer and start null, so readers must handle null.
        /// </summary>
        public Dictionary<string, double> EngineStockCostBasis { get; set; }
        public Dictionary<string, double> PartStockCostBasis { get; set; }
        public Dictionary<string, int> EngineStockTargets { get; set; }
        public Dictionary<string, int> PartsStockTargets { get; set; }
        public Dictionary<string, string> EnginePartsGroups { get; set; }
        public List<EngineManufacturingWorkSnapshot> WorkOrders { get; set; } = new List<EngineManufacturingWorkSnapshot>();
    }

    public sealed class EngineManufacturingMonthReport
    {
        /// <summary>
        /// Internal setters let only same-assembly code fill in a report.
        /// </summary>
        public int MonthIndex { get; internal set; }
        public double UsedManDays { get; internal set; }
        public double MaterialExpenses { get; internal set; }
        public double LaborExpenses { get; internal set; }
        public double MaintenanceExpenses { get; internal set; }
        public double EquipmentExpenses { get; internal set; }
        public int CompletedEngines { get; internal set; }
        public int CompletedParts { get; internal set; }
        public double CompletedEngineCostBasis { get; internal set; }
        public double CompletedPartCostBasis { get; internal set; }
        public Dictionary<string, double> ProductionManDaysBySite { get; } = new Dictionary<string, double>(StringComparer.Ordinal);
        public Dictionary<string, double> PartsManDaysBySite { get; } = new Dictionary<string, double>(StringComparer.Ordinal);
        public Dictionary<string, int> ProducedEnginesByDesign { get; } = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Recomputed on each read from the four expense fields; UsedManDays and cost bases are not
        /// part of it.
        /// </summary>
        public double TotalExpenses => MaterialExpenses + LaborExpenses + MaintenanceExpenses + EquipmentExpenses;
    }
}
