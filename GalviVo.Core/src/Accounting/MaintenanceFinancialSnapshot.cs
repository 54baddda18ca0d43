/*
 * Holds maintenance cost results keyed by design with ordinal keys, as running totals and for the
 * latest month, plus first tracked and last processed month indexes, where -1 means none yet.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.Accounting
{
    public sealed class MaintenanceFinancialSnapshot
    {
        public int FirstTrackedMonth { get; set; } = -1;
        public int LastProcessedMonth { get; set; } = -1;

        public Dictionary<string, FleetMaintenanceResult> TotalsByDesign { get; set; } =
            new Dictionary<string, FleetMaintenanceResult>(StringComparer.Ordinal);

        public Dictionary<string, FleetMaintenanceResult> LastMonthByDesign { get; set; } =
            new Dictionary<string, FleetMaintenanceResult>(StringComparer.Ordinal);
    }
}
