using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Fleet
{
    public sealed record SupportForecastPoint(
        int MonthIndex,
        int GuaranteedUnits,
        int ActiveUnits,
        int AirframeSpareParts);

    public sealed record EngineFleetDemand(
        string EngineDesignId,
        string PartsGroupId,
        int EngineParts,
        int ReplacementEngines,
        bool Guaranteed);

    public sealed record FleetMaintenanceResult(double Revenue, double ProductionCost)
    {
        public double ServiceLaborCost { get; init; }

        /// <summary>
        /// Profit subtracts both costs, and ServiceLaborCost stays 0 unless set with an
        /// initializer; for example, revenue 100, production cost 60 and labor 15 give a profit of
        /// 25.
        /// </summary>
        public double Profit => Revenue - ProductionCost - ServiceLaborCost;
    }

    internal sealed class FleetMaintenanceLedger : Dictionary<string, FleetMaintenanceResult>
    {
        /// <summary>
        /// Equality goes by content, so the ledger equals any read-only dictionary of the same size
        /// whose keys each map to a value-equal record, whatever its insertion order.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is IReadOnlyDictionary<string, FleetMaintenanceResult> other
                && Count == other.Count
                && this.All(p => other.TryGetValue(p.Key, out var value) && value == p.Value);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // XOR-combining the per-pair hashes makes the result independent of enumeration order,
            // in step with Equals.
            foreach (var pair in this)
                hash ^= HashCode.Combine(pair.Key, pair.Value);
            return hash;
        }
    }

    public sealed record GuaranteeMaintenanceDemand(
        long AirframeParts,
        long EngineParts,
        long ReplacementEngines);
}
