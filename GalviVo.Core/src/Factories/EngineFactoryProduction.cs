/*
 * Defines immutable records for engine manufacturing demands, per-design catalog costs and
 * aggregate factory production report totals. The catalog item can also be built directly from an
 * Engine.
 */
using System.Collections.Generic;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Factories {

    public sealed record EngineManufacturingDemand(string EngineDesignId, string PartsGroupId, int Engines, int Parts, bool Guaranteed = true, bool ForAircraftProduction = false);

    public sealed record EngineManufacturingCatalogItem(string EngineDesignId, string PartsGroupId, double MaterialCost, double ManDays) {
        public bool IsPartsGroupAnchor { get; init; }

        /// <summary>
        /// Copies the engine's performance cost and production man-days into MaterialCost and
        /// ManDays, so the item reflects the engine at construction time.
        /// </summary>
        public EngineManufacturingCatalogItem(string id, string group, Engine engine)
            : this(id, group, engine.Performance.Cost, engine.Performance.ProductionManDays) {
        }
    }

    public sealed record EngineFactoryProductionReport(IReadOnlyList<EngineProductionReport> Entries, int TotalRequiredEngines, int TotalProducedEngines, int TotalDiscardedEngines, int TotalAutoAssignedEmployees, double TotalRequiredManDays, double TotalCapacityManDays);
}
