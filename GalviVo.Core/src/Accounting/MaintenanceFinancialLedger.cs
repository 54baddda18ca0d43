/*
 * Accumulates per-design maintenance revenue, production cost and service labor cost month by
 * month, and keeps the most recently registered month's figures beside the running totals.
 * RegisterMonth adds a FleetMonthReport into both maps only when its month index is past
 * LastProcessedMonth, so replayed or earlier months are dropped. The aggregate properties re-sum
 * the totals on every read. CreateSnapshot and RestoreSnapshot move both maps and the month bounds
 * out and in as one unit, and each path that takes entries in runs Validate over all of them
 * before touching state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.Accounting
{
    public sealed class MaintenanceFinancialLedger
    {
        /// <summary>
        /// Running sums keyed by design id with ordinal comparison, so ids differing only in case
        /// are separate designs.
        /// </summary>
        readonly Dictionary<string, FleetMaintenanceResult> totals =
            new Dictionary<string, FleetMaintenanceResult>(StringComparer.Ordinal);

        readonly Dictionary<string, FleetMaintenanceResult> lastMonth =
            new Dictionary<string, FleetMaintenanceResult>(StringComparer.Ordinal);

        /// <summary>
        /// Both bounds start at -1, meaning no month has been registered yet.
        /// </summary>
        public int FirstTrackedMonth { get; private set; } = -1;
        public int LastProcessedMonth { get; private set; } = -1;

        public double Revenue => totals.Values.Sum(value => value.Revenue);
        public double ProductionCost => totals.Values.Sum(value => value.ProductionCost);
        public double ServiceLaborCost => totals.Values.Sum(value => value.ServiceLaborCost);
        /// <summary>
        /// Recomputes all three sums on each read; for example totals of revenue 500, production
        /// 300 and labor 50 give a profit of 150.
        /// </summary>
        public double Profit => Revenue - ProductionCost - ServiceLaborCost;

        /// <summary>
        /// Unknown designs read as a zero result rather than throwing, which RegisterMonth relies
        /// on when a design appears for the first time.
        /// </summary>
        public FleetMaintenanceResult GetTotals(string designId)
        {
            return totals.TryGetValue(designId, out FleetMaintenanceResult value)
                ? value
                : new FleetMaintenanceResult(0, 0);
        }

        public FleetMaintenanceResult GetLastMonth(string designId)
        {
            return lastMonth.TryGetValue(designId, out FleetMaintenanceResult value)
                ? value
                : new FleetMaintenanceResult(0, 0);
        }

        public void RegisterMonth(int monthIndex, FleetMonthReport report)
        {
            if (monthIndex < 0) throw new ArgumentOutOfRangeException(nameof(monthIndex));
            if (report == null) throw new ArgumentNullException(nameof(report));
            // A month at or before the last processed one is ignored without error, so registering
            // the same report twice does not double the totals.
            if (monthIndex <= LastProcessedMonth) return;

            // Every entry is checked before any map changes, so one bad entry throws with the
            // ledger left as it was.
            foreach (var entry in report.MaintenanceByDesign)
                Validate(entry.Key, entry.Value);

            // Cleared rather than merged, so a design missing from this month's report reads as
            // zero from GetLastMonth.
            lastMonth.Clear();
            foreach (var entry in report.MaintenanceByDesign)
            {
                FleetMaintenanceResult existing = GetTotals(entry.Key);
                // Each field adds separately, e.g. an existing revenue of 100 plus 40 this month
                // stores 140.
                totals[entry.Key] = new FleetMaintenanceResult(
                    existing.Revenue + entry.Value.Revenue,
                    existing.ProductionCost + entry.Value.ProductionCost)
                {
                    ServiceLaborCost = existing.ServiceLaborCost + entry.Value.ServiceLaborCost
                };
                lastMonth[entry.Key] = entry.Value;
            }

            // Only the first accepted month sets this; later months leave it alone.
            if (FirstTrackedMonth < 0) FirstTrackedMonth = monthIndex;
            LastProcessedMonth = monthIndex;
        }

        public MaintenanceFinancialSnapshot CreateSnapshot()
        {
            // The maps go into new dictionaries, so later RegisterMonth calls do not change the
            // snapshot's maps.
            return new MaintenanceFinancialSnapshot
            {
                FirstTrackedMonth = FirstTrackedMonth,
                LastProcessedMonth = LastProcessedMonth,
                TotalsByDesign = new Dictionary<string, FleetMaintenanceResult>(
                    totals,
                    StringComparer.Ordinal),
                LastMonthByDesign = new Dictionary<string, FleetMaintenanceResult>(
                    lastMonth,
                    StringComparer.Ordinal)
            };
        }

        public void RestoreSnapshot(MaintenanceFinancialSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            // -1 for both bounds is the empty ledger; a first month later than the last processed
            // month is rejected.
            if (snapshot.FirstTrackedMonth < -1 ||
                snapshot.LastProcessedMonth < -1 ||
                snapshot.FirstTrackedMonth > snapshot.LastProcessedMonth)
                throw new ArgumentException("Invalid maintenance accounting period.");
            foreach (var entry in snapshot.TotalsByDesign)
                Validate(entry.Key, entry.Value);
            foreach (var entry in snapshot.LastMonthByDesign)
                Validate(entry.Key, entry.Value);

            // State is replaced only after all checks above have passed.
            totals.Clear();
            lastMonth.Clear();
            foreach (var entry in snapshot.TotalsByDesign) totals.Add(entry.Key, entry.Value);
            foreach (var entry in snapshot.LastMonthByDesign) lastMonth.Add(entry.Key, entry.Value);
            FirstTrackedMonth = snapshot.FirstTrackedMonth;
            LastProcessedMonth = snapshot.LastProcessedMonth;
        }

        /// <summary>
        /// Rejects a blank id or a null result, and passes each amount to RequireFiniteNonNegative.
        /// </summary>
        static void Validate(string id, FleetMaintenanceResult value)
        {
            if (string.IsNullOrWhiteSpace(id) || value == null)
                throw new ArgumentException("Invalid maintenance sales entry.");
            LifecycleCalculator.RequireFiniteNonNegative(value.Revenue, "Revenue");
            LifecycleCalculator.RequireFiniteNonNegative(value.ProductionCost, "ProductionCost");
            LifecycleCalculator.RequireFiniteNonNegative(value.ServiceLaborCost, "ServiceLaborCost");
        }
    }
}
