/*
 * Declares immutable records for per-item production decisions and monthly stock balances, plus a
 * mutable snapshot that gathers movements, service events and decisions under a month index; all
 * three types hold data only.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Fleet
{
    public sealed record InventoryProductionDecision(
        int MonthIndex,
        string ItemId,
        string SiteId,
        int OpeningStock,
        int Target,
        int Requested,
        int AllocationPercent,
        double AvailableManDays,
        int Produced,
        string Reason);

    public sealed record InventoryMonthlyBalance(
        int MonthIndex,
        int Opening,
        long Receipts,
        long Issues,
        int Closing);

    public sealed class InventoryJournalSnapshot
    {
        public int MonthIndex { get; set; }
        /// <summary>
        /// Starts at -1 rather than 0, so an unset value stays distinct from month zero.
        /// </summary>
        public int FirstTrackedMonth { get; set; } = -1;
        public List<InventoryMovement> Movements { get; set; } = new();
        public List<InventoryServiceEvent> Services { get; set; } = new();
        public List<InventoryProductionDecision> Decisions { get; set; } = new();
    }
}
