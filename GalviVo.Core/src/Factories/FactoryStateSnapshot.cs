using System;
using System.Collections.Generic;

namespace GalviVo.Core.Factories
{
    /// <summary>
    /// Saved state of the aircraft production system. Newtonsoft.Json maps these public
    /// properties by name, so renaming one stops older saves from filling it.
    /// </summary>
    public sealed class FactoryStateSnapshot
    {
        public FactorySiteSnapshot[] Factories { get; set; } = Array.Empty<FactorySiteSnapshot>();
        public FactoryEquipmentSnapshot[] Equipment { get; set; } = Array.Empty<FactoryEquipmentSnapshot>();
        public FactoryWarehouseEntrySnapshot[] Warehouse { get; set; } = Array.Empty<FactoryWarehouseEntrySnapshot>();
        public FactorySupportInventorySnapshot[] SupportInventory { get; set; } = Array.Empty<FactorySupportInventorySnapshot>();
        public FactorySupportWorkOrderSnapshot[] SupportWorkOrders { get; set; } = Array.Empty<FactorySupportWorkOrderSnapshot>();
        public bool UsesExternalEngineSupply { get; set; }
        /// <summary>
        /// Cost basis of the aircraft in the warehouse, keyed by design id.
        /// </summary>
        public Dictionary<string, double> WarehouseCostBasis { get; set; }
        public Dictionary<string, int> AircraftStockTargets { get; set; }
        public FactoryMonthlyBudgetSnapshot[] MonthlyBudgets { get; set; } = Array.Empty<FactoryMonthlyBudgetSnapshot>();
        /// <summary>
        /// Month the budgets belong to; -1 means none has been opened.
        /// </summary>
        public int ProductionBudgetMonth { get; set; } = -1;
        public int NextFactorySequence { get; set; } = 1;
        public int NextEquipmentSequence { get; set; } = 1;
        public bool AutomaticStockReplenishment { get; set; }
    }
}
