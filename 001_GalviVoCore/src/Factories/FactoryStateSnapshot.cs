using System;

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
    }
}
