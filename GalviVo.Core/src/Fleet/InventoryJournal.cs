/*
 * Keeps a month-ordered ledger of stock movements per item, plus service events and per-month
 * production decisions, and derives current quantities and running stock values from the
 * movements. Callers set MonthIndex, and optionally CurrentContext, before recording. Most writers
 * validate their input, then call Start so history cannot run backwards, add a record with the
 * next shared sequence number and increment Revision. Record seeds an opening balance the first
 * time an item appears and otherwise requires the caller's before quantity to match the journal.
 * CreateSnapshot and RestoreSnapshot round-trip the three record lists, and restore rebuilds
 * balances and values from the movements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalviVo.Core.Fleet
{
    using Math = System.Math;

    public sealed class InventoryJournal
    {
        /// <summary>
        /// Reserved reason for an item's first movement; Record rejects it, so only SeedOpening and
        /// restored snapshots produce opening entries, and GetBalance counts them as opening stock
        /// rather than inbound.
        /// </summary>
        public const string OpeningReason = "Opening balance";

        private readonly List<InventoryMovement> movements = new();
        private readonly List<InventoryServiceEvent> services = new();
        private readonly List<InventoryProductionDecision> decisions = new();
        /// <summary>
        /// Quantity per item after its latest movement; keys are ordinal, so ids that differ only
        /// in case are separate items.
        /// </summary>
        private readonly Dictionary<string, int> balances = new(StringComparer.Ordinal);
        /// <summary>
        /// Raw signed sum of movement costs per item, which may go negative, unlike currentValues.
        /// </summary>
        private readonly Dictionary<string, double> valueTotals = new(StringComparer.Ordinal);
        /// <summary>
        /// The valueTotals figures floored at zero; this is what CurrentValues and GetStockValue
        /// expose.
        /// </summary>
        private readonly Dictionary<string, double> currentValues = new(StringComparer.Ordinal);
        /// <summary>
        /// Maps a (month, item, site) key to its decision's position in decisions, so a later
        /// decision for the same key replaces the earlier one in place.
        /// </summary>
        private readonly Dictionary<(int Month, string Item, string Site), int> decisionIndices = new();
        private readonly HashSet<string> knownItems = new(StringComparer.Ordinal);
        private readonly ReadOnlyDictionary<string, int> balanceView;
        private readonly ReadOnlyDictionary<string, double> valueView;
        private readonly ReadOnlyCollection<InventoryMovement> movementView;
        private readonly ReadOnlyCollection<InventoryServiceEvent> serviceView;
        private readonly ReadOnlyCollection<InventoryProductionDecision> decisionView;
        /// <summary>
        /// Sorted cache of knownItems, built on demand by ItemIds and cleared by TrackItem whenever
        /// a new id is added.
        /// </summary>
        private IReadOnlyList<string> itemIds;
        /// <summary>
        /// Last sequence number handed out; movements and services draw from this one counter, so
        /// event numbers increase across both lists.
        /// </summary>
        private long sequence;
        /// <summary>
        /// Highest month holding any recorded event; Start refuses a MonthIndex below it.
        /// </summary>
        private int latestEventMonth = -1;

        /// <summary>
        /// Month of the first recorded event, or -1 while nothing has been recorded.
        /// </summary>
        public int FirstTrackedMonth { get; private set; } = -1;
        public InventoryJournal()
        {
            // The views wrap the live collections, so they show later changes; RestoreSnapshot
            // clears and refills these same instances so the views stay attached.
            balanceView = new(balances);
            valueView = new(currentValues);
            movementView = movements.AsReadOnly();
            serviceView = services.AsReadOnly();
            decisionView = decisions.AsReadOnly();
        }
        /// <summary>
        /// Incremented on every change, including reclassification and restore, so consumers can
        /// compare it to detect updates.
        /// </summary>
        public long Revision { get; private set; }
        /// <summary>
        /// Month stamped on new events; it must not be set below the latest recorded month before
        /// the next write.
        /// </summary>
        public int MonthIndex { get; set; }
        public InventoryContext CurrentContext { get; set; }
        public IReadOnlyList<InventoryMovement> Movements => movementView;
        public IReadOnlyList<InventoryServiceEvent> Services => serviceView;
        public IReadOnlyList<InventoryProductionDecision> Decisions => decisionView;
        public IReadOnlyDictionary<string, int> CurrentBalances => balanceView;
        public IReadOnlyDictionary<string, double> CurrentValues => valueView;
        public IReadOnlyList<string> ItemIds => itemIds ??= Array.AsReadOnly(knownItems
            .OrderBy(id => id, StringComparer.Ordinal).ToArray());

        /// <summary>
        /// A repeat call with the same quantity does nothing, while a different quantity throws
        /// because journal and stock disagree. The first call writes an opening movement from 0 to
        /// quantity and adds cost to the item's value.
        /// </summary>
        public void SeedOpening(string itemId, int quantity, double cost = 0, bool costIsEstimated = false)
        {
            ValidateItem(itemId, quantity, cost);
            if (balances.TryGetValue(itemId, out var existing))
            {
                if (existing != quantity)
                    throw new InvalidOperationException(
                        "Inventory journal does not match physical stock: " + itemId);
                return;
            }
            // Start runs before the Add, so a backwards month throws before anything is written.
            Start(); movements.Add(new(++sequence, MonthIndex, itemId, 0, quantity,
                quantity, OpeningReason, cost, null) { CostIsEstimated = costIsEstimated });
            balances.Add(itemId, quantity); AddValue(itemId, cost); Revision++;
        }

        /// <summary>
        /// Logs a change of change units on an item known to hold before units. Example: an item
        /// seeded at 5 units with cost 100, then Record(before 5, change -2, cost 30) gives after 3
        /// and value 70; a positive change would add the 30 instead.
        /// </summary>
        public void Record(
            string itemId, int before, int change, string reason, double cost,
            InventoryContext context = null, double revenue = 0, bool costIsEstimated = false)
        {
            ValidateItem(itemId, before, cost);
            // The same helper checks revenue as a finite, non-negative amount.
            ValidateItem(itemId, before, revenue);
            if (string.IsNullOrWhiteSpace(reason) || reason == OpeningReason)
                throw new ArgumentException("A movement reason is required.", nameof(reason));
            // checked makes an int overflow throw OverflowException instead of wrapping to a wrong
            // balance.
            var after = checked(before + change);
            if (after < 0) throw new InvalidOperationException("A stock movement cannot overdraw inventory.");
            // A zero change passes validation but leaves no trace: no opening seed, no month check
            // and no revision.
            if (change == 0) return;
            // Seeds an unseen item at before with zero cost; for a known item this throws unless
            // before equals the journal balance, which keeps each movement's Before equal to the
            // previous After.
            SeedOpening(itemId, before, 0, costIsEstimated);
            Start(); movements.Add(new(++sequence, MonthIndex, itemId, before, change, after, reason, cost,
                context ?? CurrentContext) { Revenue = revenue, CostIsEstimated = costIsEstimated });
            balances[itemId] = after;
            // cost is an unsigned amount; the sign of change decides whether it adds to or removes
            // from the item's value.
            AddValue(itemId, change >= 0 ? cost : -cost);
            Revision++;
        }

        public bool ConfirmAircraftSale(string itemId, int units, double revenue, InventoryContext context) =>
            ClassifyAircraftWithdrawal(itemId, units, revenue, context, "sale");

        public bool ConfirmAircraftScrap(string itemId, int units, double recovery, InventoryContext context) =>
            ClassifyAircraftWithdrawal(itemId, units, recovery, context, "scrap");

        /// <summary>
        /// Turns the latest withdrawal of exactly units of an aircraft item in the current month
        /// into a sale or scrap by copying the record with the new reason, revenue and context.
        /// Quantities and stock value stay as they were. Returns false when no such withdrawal
        /// exists, for example if it was logged under another MonthIndex or another unit count.
        /// </summary>
        private bool ClassifyAircraftWithdrawal(string itemId, int units, double revenue, InventoryContext context, string reason)
        {
            ValidateItem(itemId, units, revenue);
            if (!itemId.StartsWith("aircraft:", StringComparison.Ordinal) || units <= 0 || context == null)
                throw new ArgumentException("Invalid aircraft sale.");
            // Searching from the end picks the most recent match, so two identical withdrawals are
            // reclassified one per call.
            var i = movements.FindLastIndex(m => m.MonthIndex == MonthIndex && m.ItemId == itemId &&
                                                 m.Change == -units && m.Reason == "withdrawal");
            if (i < 0) return false;
            // The with-expression keeps sequence, month and quantities; only the listed fields
            // change.
            movements[i] = movements[i] with
            {
                Reason = reason, Revenue = revenue, Context = context
            };
            Revision++;
            return true;
        }

        public double GetStockValue(string itemId)
        {
            // A null or unknown id reports zero value rather than throwing.
            return itemId != null && currentValues.TryGetValue(itemId, out var value) ? value : 0;
        }

        /// <summary>
        /// The raw total is kept apart from the floored value so a deficit carries forward.
        /// Example: total 50 minus 80 gives total -30 and value 0; a later +40 gives total 10 and
        /// value 10, not 40.
        /// </summary>
        private void AddValue(string itemId, double change)
        {
            var total = (valueTotals.TryGetValue(itemId, out var value) ? value : 0) + change;
            valueTotals[itemId] = total;
            currentValues[itemId] = Math.Max(0, total);
            TrackItem(itemId);
        }

        private void TrackItem(string itemId)
        {
            // Only a newly added id clears the sorted cache.
            if (!knownItems.Add(itemId)) return;
            itemIds = null;
        }

        /// <summary>
        /// Moves units between two item ids as a pair of group-transfer movements with the same
        /// cost, taking it from the source value and adding it to the destination.
        /// </summary>
        public void RecordTransfer(string sourceItemId, int sourceBefore,
            string destinationItemId, int destinationBefore, int units, double cost,
            InventoryContext context)
        {
            ValidateItem(sourceItemId, sourceBefore, cost);
            ValidateItem(destinationItemId, destinationBefore, cost);
            if (sourceItemId == destinationItemId || units <= 0 || sourceBefore < units || context == null)
                throw new ArgumentException("Invalid inventory transfer.");
            // The overflow and balance checks run before either movement, so the second Record
            // cannot throw after the first has already been written.
            checked { _ = destinationBefore + units; }
            // An item not yet in the journal passes this check; Record then seeds it at the given
            // before quantity.
            if (balances.TryGetValue(sourceItemId, out var source) && source != sourceBefore ||
                balances.TryGetValue(destinationItemId, out var destination) &&
                destination != destinationBefore)
                throw new InvalidOperationException("Inventory transfer does not match physical stock.");
            Start(); Record(sourceItemId, sourceBefore, -units, "group-transfer", cost, context);
            Record(destinationItemId, destinationBefore, units, "group-transfer", cost, context);
        }

        /// <summary>
        /// Logs service evidence without changing quantities or values. Fulfilled may not exceed
        /// requested, and a request of zero aircraft passes validation but records nothing.
        /// </summary>
        public void RecordService(string itemId, int requestedAircraft, int fulfilledAircraft,
            int unitsPerAircraft, InventoryContext context, string reason, double revenue = 0,
            double productionCost = 0, double serviceLaborCost = 0)
        {
            if (string.IsNullOrWhiteSpace(itemId) || context == null || string.IsNullOrWhiteSpace(reason) ||
                requestedAircraft < 0 || fulfilledAircraft < 0 ||
                fulfilledAircraft > requestedAircraft || unitsPerAircraft < 1)
                throw new ArgumentException("Invalid service evidence.");
            // ValidateItem is used here for its id and amount checks on the three money figures.
            ValidateItem(itemId, 0, revenue);
            ValidateItem(itemId, 0, productionCost);
            ValidateItem(itemId, 0, serviceLaborCost);
            if (requestedAircraft == 0) return;
            Start(); services.Add(new(++sequence, MonthIndex, itemId, requestedAircraft,
                fulfilledAircraft, unitsPerAircraft, context, reason)
            { Revenue = revenue, ProductionCost = productionCost, ServiceLaborCost = serviceLaborCost });
            TrackItem(itemId);
            Revision++;
        }

        /// <summary>
        /// Keeps at most one decision per month, item and site: a repeat replaces the earlier one
        /// at its position, so Decisions keeps first-arrival order. Decisions take no sequence
        /// number.
        /// </summary>
        public void RecordDecision(InventoryProductionDecision decision)
        {
            // The decision's month must equal the current MonthIndex.
            ValidateDecision(decision, MonthIndex);
            Start();
            var key = (decision.MonthIndex, decision.ItemId, decision.SiteId);
            if (decisionIndices.TryGetValue(key, out var index))
                decisions[index] = decision;
            else
            {
                decisionIndices.Add(key, decisions.Count);
                decisions.Add(decision);
            }
            TrackItem(decision.ItemId);
            Revision++;
        }

        /// <summary>
        /// AllocationPercent must lie in 0 to 100 inclusive and AvailableManDays must be finite and
        /// non-negative.
        /// </summary>
        private static void ValidateDecision(InventoryProductionDecision decision, int monthIndex)
        {
            if (decision == null || decision.MonthIndex != monthIndex ||
                decision.OpeningStock < 0 || decision.Target < 0 || decision.Requested < 0 ||
                decision.Produced < 0 || decision.AllocationPercent < 0 ||
                decision.AllocationPercent > 100 || double.IsNaN(decision.AvailableManDays) ||
                double.IsInfinity(decision.AvailableManDays) || decision.AvailableManDays < 0 ||
                string.IsNullOrWhiteSpace(decision.ItemId) || string.IsNullOrWhiteSpace(decision.SiteId) ||
                string.IsNullOrWhiteSpace(decision.Reason))
                throw new ArgumentException("Invalid production evidence.");
        }

        /// <summary>
        /// Replays the item's movements up to and including month to give opening, inbound,
        /// outbound and closing quantities, relying on movements being in month order. Example:
        /// closing 8 at the end of month 2, then +5 and -3 in month 3, gives opening 8, in 5, out
        /// 3, closing 10. An item seeded in the month reports the seed as opening; an item with no
        /// movements gives zeros.
        /// </summary>
        public InventoryMonthlyBalance GetBalance(string itemId, int month)
        {
            int opening = 0, after = 0;
            // long totals keep sums of many int changes from overflowing.
            long inbound = 0, outbound = 0;
            foreach (var movement in movements.Where(m => m.ItemId == itemId && m.MonthIndex <= month))
            {
                // Each earlier movement overwrites both values, so the last one before the month
                // becomes the opening and also the closing when the month has no movements.
                if (movement.MonthIndex < month)
                    opening = after = movement.After;
                else
                {
                    if (movement.Reason == OpeningReason) opening = movement.After;
                    else if (movement.Change > 0) inbound += movement.Change;
                    else outbound -= movement.Change;
                    after = movement.After;
                }
            }
            return new(month, opening, inbound, outbound, after);
        }

        /// <summary>
        /// An id missing on one side counts as 0, so it fails only when the other side is non-zero;
        /// the first mismatch found throws.
        /// </summary>
        public void ValidateBalances(IReadOnlyDictionary<string, int> physicalStock)
        {
            if (physicalStock == null) throw new ArgumentNullException(nameof(physicalStock));
            foreach (var id in balances.Keys.Union(physicalStock.Keys, StringComparer.Ordinal))
            {
                var journal = balances.TryGetValue(id, out var value) ? value : 0;
                var stock = physicalStock.TryGetValue(id, out value) ? value : 0;
                if (journal != stock)
                    throw new InvalidOperationException("Inventory evidence differs from physical stock: " + id);
            }
        }

        /// <summary>
        /// Copies the three lists into new lists; balances, values and the sequence counter are not
        /// stored but rebuilt by RestoreSnapshot.
        /// </summary>
        public InventoryJournalSnapshot CreateSnapshot()
        {
            return new() { FirstTrackedMonth = FirstTrackedMonth, MonthIndex = MonthIndex,
                Movements = movements.ToList(), Services = services.ToList(),
                Decisions = decisions.ToList() };
        }

        /// <summary>
        /// Rebuilds everything in a staged journal and copies it over this one only after every
        /// check passes, so a bad snapshot throws and leaves current state untouched. Revision is
        /// incremented, not restored.
        /// </summary>
        public void RestoreSnapshot(InventoryJournalSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            var staged = new InventoryJournal { MonthIndex = snapshot.MonthIndex };
            if (snapshot.MonthIndex < 0 ||
                snapshot.FirstTrackedMonth < -1 ||
                snapshot.FirstTrackedMonth > snapshot.MonthIndex)
                throw new ArgumentException("Invalid inventory coverage.");
            // Shared by movements and services so neither list reuses a sequence number.
            var sequences = new HashSet<long>();
            var lastSequence = 0L;
            var previousMonth = -1;
            foreach (var movement in snapshot.Movements ?? new List<InventoryMovement>())
            {
                if (movement == null) throw new ArgumentException("Null inventory movement.");
                ValidateItem(movement.ItemId, movement.Before, movement.Cost);
                ValidateItem(movement.ItemId, movement.Before, movement.Revenue);
                // Movement sequences must strictly increase and months never decrease; the long
                // cast keeps Before + Change from overflowing before the comparison.
                if (movement.Sequence <= lastSequence || !sequences.Add(movement.Sequence) ||
                    movement.MonthIndex < previousMonth ||
                    movement.MonthIndex < snapshot.FirstTrackedMonth ||
                    movement.MonthIndex > snapshot.MonthIndex ||
                    string.IsNullOrWhiteSpace(movement.Reason) || movement.After < 0 ||
                    (long)movement.Before + movement.Change != movement.After)
                    throw new ArgumentException("Invalid inventory movement chain.");
                // An item's first movement must be an opening from 0; later ones must chain from
                // the running balance and cannot be a second opening.
                if (!staged.balances.TryGetValue(movement.ItemId, out var before))
                {
                    if (movement.Reason != OpeningReason || movement.Before != 0)
                        throw new ArgumentException("Missing opening balance.");
                }
                else if (movement.Reason == OpeningReason || before != movement.Before)
                    throw new ArgumentException("Broken inventory balance.");
                staged.balances[movement.ItemId] = movement.After;
                staged.movements.Add(movement);
                // Same signed-cost rule as Record, so rebuilt values match what live recording
                // produced.
                staged.AddValue(movement.ItemId, movement.Change >= 0 ? movement.Cost : -movement.Cost);
                staged.latestEventMonth = Math.Max(staged.latestEventMonth, movement.MonthIndex);
                lastSequence = movement.Sequence; previousMonth = movement.MonthIndex;
            }
            // Service sequences must increase among themselves, checked apart from the movement
            // order.
            lastSequence = 0;
            foreach (var service in snapshot.Services ?? new List<InventoryServiceEvent>())
            {
                if (service == null || service.Sequence <= lastSequence || !sequences.Add(service.Sequence) ||
                    service.MonthIndex < snapshot.FirstTrackedMonth ||
                    service.MonthIndex > snapshot.MonthIndex)
                    throw new ArgumentException("Invalid inventory service chain.");
                ValidateItem(service.ItemId, 0, service.Revenue);
                ValidateItem(service.ItemId, 0, service.ProductionCost);
                ValidateItem(service.ItemId, 0, service.ServiceLaborCost);
                // A zero request is rejected because RecordService never stores one.
                if (service.Context == null || service.RequestedAircraft <= 0 ||
                    service.FulfilledAircraft < 0 ||
                    service.FulfilledAircraft > service.RequestedAircraft ||
                    service.UnitsPerAircraft < 1 || string.IsNullOrWhiteSpace(service.Reason))
                    throw new ArgumentException("Invalid saved service evidence.");
                staged.services.Add(service);
                staged.TrackItem(service.ItemId);
                staged.latestEventMonth = Math.Max(staged.latestEventMonth, service.MonthIndex);
                lastSequence = service.Sequence;
            }
            foreach (var decision in snapshot.Decisions ?? new List<InventoryProductionDecision>())
            {
                if (decision == null || decision.MonthIndex < snapshot.FirstTrackedMonth ||
                    decision.MonthIndex > snapshot.MonthIndex)
                    throw new ArgumentException("Invalid inventory planning month.");
                // Each decision is checked against its own month, since restored decisions may
                // come from any tracked month.
                ValidateDecision(decision, decision.MonthIndex);
                var key = (decision.MonthIndex, decision.ItemId, decision.SiteId);
                // Unlike RecordDecision, a repeated key here is an error rather than a
                // replacement.
                if (staged.decisionIndices.ContainsKey(key))
                    throw new ArgumentException("Duplicate inventory planning decision.");
                staged.decisionIndices.Add(key, staged.decisions.Count);
                staged.decisions.Add(decision); staged.TrackItem(decision.ItemId);
                staged.latestEventMonth = Math.Max(staged.latestEventMonth, decision.MonthIndex);
            }
            // Any saved event requires a coverage start.
            if (snapshot.FirstTrackedMonth == -1 &&
                staged.movements.Count + staged.services.Count + staged.decisions.Count > 0)
                throw new ArgumentException("Missing inventory coverage start.");
            // Merges movements and services in sequence order and requires months never to
            // decrease across the combined timeline. Example: movement sequence 4 in month 3
            // followed by service sequence 5 in month 2 throws.
            var movementIndex = 0; var serviceIndex = 0; int? previousEventMonth = null;
            while (movementIndex < staged.movements.Count || serviceIndex < staged.services.Count)
            {
                int month;
                if (serviceIndex == staged.services.Count ||
                    movementIndex < staged.movements.Count &&
                    staged.movements[movementIndex].Sequence < staged.services[serviceIndex].Sequence)
                    month = staged.movements[movementIndex++].MonthIndex;
                else
                    month = staged.services[serviceIndex++].MonthIndex;
                if (previousEventMonth is { } previous && month < previous)
                    throw new ArgumentException("Inventory event timeline runs backwards.");
                previousEventMonth = month;
            }
            movements.Clear(); movements.AddRange(staged.movements);
            services.Clear(); services.AddRange(staged.services);
            decisions.Clear(); decisions.AddRange(staged.decisions);
            balances.Clear(); foreach (var pair in staged.balances) balances.Add(pair.Key, pair.Value);
            valueTotals.Clear(); foreach (var pair in staged.valueTotals) valueTotals.Add(pair.Key, pair.Value);
            currentValues.Clear(); foreach (var pair in staged.currentValues) currentValues.Add(pair.Key, pair.Value);
            decisionIndices.Clear(); foreach (var pair in staged.decisionIndices) decisionIndices.Add(pair.Key, pair.Value);
            knownItems.Clear(); foreach (var item in staged.knownItems) knownItems.Add(item);
            itemIds = null;
            latestEventMonth = staged.latestEventMonth;
            FirstTrackedMonth = snapshot.FirstTrackedMonth;
            MonthIndex = snapshot.MonthIndex;
            // The counter resumes at the highest saved sequence so new events number above all
            // restored ones; CurrentContext is cleared and must be set again.
            sequence = sequences.Count == 0 ? 0 : sequences.Max(); CurrentContext = null; Revision++;
        }

        /// <summary>
        /// Runs before each write: rejects a negative MonthIndex or one below the latest recorded
        /// month, fixes the first tracked month on the first event, and advances the latest month.
        /// </summary>
        private void Start()
        {
            if (MonthIndex < 0 || MonthIndex < latestEventMonth)
                throw new InvalidOperationException("Inventory history cannot run backwards.");
            if (FirstTrackedMonth < 0) FirstTrackedMonth = MonthIndex;
            latestEventMonth = MonthIndex;
        }

        /// <summary>
        /// Requires a non-blank id, a non-negative quantity and a finite non-negative amount; used
        /// for costs and revenues alike.
        /// </summary>
        private static void ValidateItem(string id, int quantity, double cost)
        {
            if (string.IsNullOrWhiteSpace(id) || quantity < 0 || double.IsNaN(cost) ||
                double.IsInfinity(cost) || cost < 0)
                throw new ArgumentException("Invalid inventory quantity or cost.");
        }
    }
}
