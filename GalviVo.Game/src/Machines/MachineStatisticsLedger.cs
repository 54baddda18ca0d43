/*
 * Keeps running per-id totals of produced and sold aircraft and engine units, plus sales revenue
 * per design, and flags designs whose revenue includes estimates. The Register and Add methods
 * validate their input, trim ids and add to the totals with overflow checks, so bad input or
 * overflow throws. Getters trim ids the same way and return 0 for blank or unknown ids.
 * CreateSnapshot copies all six collections into a MachineStatisticsSnapshot, and RestoreSnapshot
 * clears the ledger before reloading one. MachineEconomicsCalculator is separate and stateless,
 * turning costs and revenue into cost and profit figures.
 */
using System;
using System.Collections.Generic;

namespace GalviVo.Game.Machines
{
    /// <summary>Aggregated machine statistics; individual machines remain ephemeral.</summary>
    public sealed class MachineStatisticsLedger
    {
        /// <summary>
        /// Keys are trimmed ids compared ordinally, so "A1" and "a1" are separate entries, while "
        /// A1 " and "A1" share one.
        /// </summary>
        private readonly Dictionary<string, int> _producedAircraftUnitsByDesignId = new(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _soldAircraftUnitsByDesignId = new(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _producedEngineUnitsByResearchId = new(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _soldEngineUnitsByResearchId = new(StringComparer.Ordinal);
        private readonly Dictionary<string, double> _salesRevenueByDesignId = new(StringComparer.Ordinal);
        /// <summary>
        /// Design ids that received at least one estimated revenue amount; an id stays flagged even
        /// after later exact revenue, until Clear or RestoreSnapshot.
        /// </summary>
        private readonly HashSet<string> _estimatedSalesRevenueDesignIds = new(StringComparer.Ordinal);

        /// <summary>
        /// These expose the live dictionaries read-only; keys are stored trimmed, so callers
        /// indexing them directly must trim their own ids, unlike the Get methods.
        /// </summary>
        public IReadOnlyDictionary<string, int> ProducedAircraftUnitsByDesignId { get { return _producedAircraftUnitsByDesignId; } }
        public IReadOnlyDictionary<string, int> SoldAircraftUnitsByDesignId { get { return _soldAircraftUnitsByDesignId; } }
        public IReadOnlyDictionary<string, int> ProducedEngineUnitsByResearchId { get { return _producedEngineUnitsByResearchId; } }
        public IReadOnlyDictionary<string, int> SoldEngineUnitsByResearchId { get { return _soldEngineUnitsByResearchId; } }
        public IReadOnlyDictionary<string, double> SalesRevenueByDesignId { get { return _salesRevenueByDesignId; } }

        /// <summary>
        /// Adds aircraftUnits to the design and, unless includeEngineProduction is false,
        /// enginesPerAircraft × aircraftUnits to the engine; e.g. 3 aircraft with 4 engines each
        /// add 3 and 12.
        /// </summary>
        public void RegisterProduction(
            string designId,
            string engineResearchId,
            int enginesPerAircraft,
            int aircraftUnits,
            bool includeEngineProduction = true)
        {
            ValidateMachineEvent(designId, engineResearchId, enginesPerAircraft, aircraftUnits);
            // The product is computed before any add, so an overflowing product throws while the
            // ledger is still untouched, even when engine production is skipped.
            int engineUnits = checked(enginesPerAircraft * aircraftUnits);

            AddUnits(_producedAircraftUnitsByDesignId, designId, aircraftUnits);
            // With false, only the aircraft total changes.
            if (includeEngineProduction)
            {
                AddUnits(_producedEngineUnitsByResearchId, engineResearchId, engineUnits);
            }
        }

        /// <summary>Registra una producción de motores.</summary>
        public void RegisterEngineProduction(string engineResearchId, int units)
        {
            RegisterEngineUnits(_producedEngineUnitsByResearchId, engineResearchId, units);
        }

        /// <summary>Registra una venta única de motores agregados, sin afectar su producción normal.</summary>
        public void RegisterEngineSale(string engineResearchId, int units)
        {
            RegisterEngineUnits(_soldEngineUnitsByResearchId, engineResearchId, units);
        }

        /// <summary>
        /// Shared guard for the engine-only entry points: the id must be non-blank and units
        /// positive before AddUnits trims the id and adds.
        /// </summary>
        private static void RegisterEngineUnits(
            Dictionary<string, int> values,
            string id,
            int units)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Engine ID is required.", nameof(id));
            }
            if (units <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(units));
            }

            AddUnits(values, id, units);
        }

        /// <summary>
        /// Records a sale by adding aircraft units, the derived engine units and the revenue in
        /// that order; ids, counts and revenue are all validated before any total changes.
        /// </summary>
        public void RegisterSale(
            string designId,
            string engineResearchId,
            int enginesPerAircraft,
            int aircraftUnits,
            double salesRevenue)
        {
            ValidateMachineEvent(designId, engineResearchId, enginesPerAircraft, aircraftUnits);
            if (double.IsNaN(salesRevenue) || double.IsInfinity(salesRevenue) || salesRevenue < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(salesRevenue), "Sales revenue must be finite and >= 0.");
            }

            // A checked overflow here throws before any sold total is updated.
            int engineUnits = checked(enginesPerAircraft * aircraftUnits);
            AddUnits(_soldAircraftUnitsByDesignId, designId, aircraftUnits);
            AddUnits(_soldEngineUnitsByResearchId, engineResearchId, engineUnits);
            AddRevenue(designId, salesRevenue);
        }

        /// <summary>
        /// Adds revenue without changing any unit count; blank ids and negative, NaN or infinite
        /// amounts throw.
        /// </summary>
        public void AddSalesRevenue(string designId, double salesRevenue, bool isEstimate = false)
        {
            if (string.IsNullOrWhiteSpace(designId))
            {
                throw new ArgumentException("Design ID cannot be empty.", nameof(designId));
            }
            if (double.IsNaN(salesRevenue) || double.IsInfinity(salesRevenue) || salesRevenue < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(salesRevenue), "Sales revenue must be finite and >= 0.");
            }

            AddRevenue(designId, salesRevenue);
            if (isEstimate)
            {
                // Trimmed to match the keys that AddRevenue writes.
                _estimatedSalesRevenueDesignIds.Add(designId.Trim());
            }
        }

        public int GetProducedAircraftUnits(string designId) { return GetUnits(_producedAircraftUnitsByDesignId, designId); }
        public int GetSoldAircraftUnits(string designId) { return GetUnits(_soldAircraftUnitsByDesignId, designId); }
        public int GetProducedEngineUnits(string researchId) { return GetUnits(_producedEngineUnitsByResearchId, researchId); }
        public int GetSoldEngineUnits(string researchId) { return GetUnits(_soldEngineUnitsByResearchId, researchId); }

        public double GetSalesRevenue(string designId)
        {
            // Blank ids return 0 instead of throwing, as does a design that has units but no
            // revenue.
            return !string.IsNullOrWhiteSpace(designId) && _salesRevenueByDesignId.TryGetValue(designId.Trim(), out double value) ? value : 0;
        }

        public bool IsSalesRevenueEstimated(string designId)
        {
            return !string.IsNullOrWhiteSpace(designId) && _estimatedSalesRevenueDesignIds.Contains(designId.Trim());
        }

        /// <summary>
        /// Every collection is copied, so later ledger changes don't alter the snapshot, and edits
        /// to the snapshot don't reach the ledger.
        /// </summary>
        public MachineStatisticsSnapshot CreateSnapshot()
        {
            return new MachineStatisticsSnapshot
            {
                ProducedAircraftUnitsByDesignId = new Dictionary<string, int>(_producedAircraftUnitsByDesignId, StringComparer.Ordinal),
                SoldAircraftUnitsByDesignId = new Dictionary<string, int>(_soldAircraftUnitsByDesignId, StringComparer.Ordinal),
                ProducedEngineUnitsByResearchId = new Dictionary<string, int>(_producedEngineUnitsByResearchId, StringComparer.Ordinal),
                SoldEngineUnitsByResearchId = new Dictionary<string, int>(_soldEngineUnitsByResearchId, StringComparer.Ordinal),
                SalesRevenueByDesignId = new Dictionary<string, double>(_salesRevenueByDesignId, StringComparer.Ordinal),
                EstimatedSalesRevenueDesignIds = new List<string>(_estimatedSalesRevenueDesignIds)
            };
        }

        public void RestoreSnapshot(MachineStatisticsSnapshot snapshot)
        {
            // Clearing first means a null snapshot leaves an empty ledger and no old entry
            // survives a restore.
            Clear();
            if (snapshot == null) { return; }

            RestoreUnits(snapshot.ProducedAircraftUnitsByDesignId, _producedAircraftUnitsByDesignId);
            RestoreUnits(snapshot.SoldAircraftUnitsByDesignId, _soldAircraftUnitsByDesignId);
            RestoreUnits(snapshot.ProducedEngineUnitsByResearchId, _producedEngineUnitsByResearchId);
            RestoreUnits(snapshot.SoldEngineUnitsByResearchId, _soldEngineUnitsByResearchId);

            if (snapshot.SalesRevenueByDesignId != null)
            {
                foreach (KeyValuePair<string, double> pair in snapshot.SalesRevenueByDesignId)
                {
                    // Entries with blank keys, or with NaN, infinite, zero or negative revenue,
                    // are skipped; a skipped zero still reads back as 0 from GetSalesRevenue.
                    if (!string.IsNullOrWhiteSpace(pair.Key)
                        && !double.IsNaN(pair.Value)
                        && !double.IsInfinity(pair.Value)
                        && pair.Value > 0)
                    {
                        // This assigns rather than adds, so if two keys trim to the same id, the
                        // one enumerated last wins.
                        _salesRevenueByDesignId[pair.Key.Trim()] = pair.Value;
                    }
                }
            }

            if (snapshot.EstimatedSalesRevenueDesignIds != null)
            {
                foreach (string designId in snapshot.EstimatedSalesRevenueDesignIds)
                {
                    // Estimate flags are restored whether or not the id still has revenue.
                    if (!string.IsNullOrWhiteSpace(designId)) { _estimatedSalesRevenueDesignIds.Add(designId.Trim()); }
                }
            }
        }

        public void Clear()
        {
            _producedAircraftUnitsByDesignId.Clear();
            _soldAircraftUnitsByDesignId.Clear();
            _producedEngineUnitsByResearchId.Clear();
            _soldEngineUnitsByResearchId.Clear();
            _salesRevenueByDesignId.Clear();
            _estimatedSalesRevenueDesignIds.Clear();
        }

        /// <summary>
        /// Shared validation for production and sale events: both ids must be non-blank and both
        /// counts at least 1.
        /// </summary>
        private static void ValidateMachineEvent(string designId, string engineResearchId, int enginesPerAircraft, int aircraftUnits)
        {
            if (string.IsNullOrWhiteSpace(designId))
            {
                throw new ArgumentException("Design ID cannot be empty.", nameof(designId));
            }
            if (string.IsNullOrWhiteSpace(engineResearchId))
            {
                throw new ArgumentException("Engine research ID cannot be empty.", nameof(engineResearchId));
            }
            if (enginesPerAircraft <= 0) { throw new ArgumentOutOfRangeException(nameof(enginesPerAircraft)); }
            if (aircraftUnits <= 0) { throw new ArgumentOutOfRangeException(nameof(aircraftUnits)); }
        }

        private void AddRevenue(string designId, double salesRevenue)
        {
            // Uses the same trim as AddUnits, so a design's revenue and unit totals share one key.
            string key = designId.Trim();
            _salesRevenueByDesignId.TryGetValue(key, out double current);
            double sum = current + salesRevenue;
            // The sum of two finite non-negative amounts can only overflow to positive infinity;
            // throwing here leaves the stored total unchanged.
            if (double.IsInfinity(sum)) { throw new OverflowException("Sales revenue overflowed."); }
            _salesRevenueByDesignId[key] = sum;
        }

        private static void AddUnits(Dictionary<string, int> values, string key, int units)
        {
            string normalized = key.Trim();
            values.TryGetValue(normalized, out int current);
            // checked makes a total past Int32.MaxValue throw OverflowException before the
            // dictionary is written.
            values[normalized] = checked(current + units);
        }

        private static int GetUnits(IReadOnlyDictionary<string, int> values, string key)
        {
            // Trims like AddUnits, so lookups match ids that were registered with surrounding
            // spaces.
            return !string.IsNullOrWhiteSpace(key) && values.TryGetValue(key.Trim(), out int units) ? units : 0;
        }

        private static void RestoreUnits(IReadOnlyDictionary<string, int> source, Dictionary<string, int> destination)
        {
            if (source == null) { return; }
            foreach (KeyValuePair<string, int> pair in source)
            {
                // Blank keys and zero or negative counts are dropped; a key that trims to an id
                // already restored overwrites it.
                if (!string.IsNullOrWhiteSpace(pair.Key) && pair.Value > 0) { destination[pair.Key.Trim()] = pair.Value; }
            }
        }
    }

    /// <summary>Serializable record without production lots or physical parts.</summary>
    public sealed class MachineStatisticsSnapshot
    {
        /// <summary>
        /// Plain settable collections make the snapshot serializable; RestoreSnapshot accepts any
        /// of them being null.
        /// </summary>
        public Dictionary<string, int> ProducedAircraftUnitsByDesignId { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> SoldAircraftUnitsByDesignId { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> ProducedEngineUnitsByResearchId { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> SoldEngineUnitsByResearchId { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, double> SalesRevenueByDesignId { get; set; } = new Dictionary<string, double>();
        public List<string> EstimatedSalesRevenueDesignIds { get; set; } = new List<string>();
    }

    /// <summary>Immediate machine cost and profit metrics.</summary>
    public readonly struct MachineCostSummary
    {
        /// <summary>
        /// Holds the fixed cost with the derived total cost and profit; profit is negative when
        /// costs exceed revenue.
        /// </summary>
        public MachineCostSummary(double fixedCosts, double totalCosts, double totalProfit)
        {
            FixedCosts = fixedCosts;
            TotalCosts = totalCosts;
            TotalProfit = totalProfit;
        }

        public double FixedCosts { get; }
        public double TotalCosts { get; }
        public double TotalProfit { get; }
    }

    /// <summary>Immediate machine economic formulas.</summary>
    public static class MachineEconomicsCalculator
    {
        /// <summary>
        /// Splits research cost evenly; e.g. 900 over 3 users gives 300, and zero or negative users
        /// give 0 instead of a division.
        /// </summary>
        public static double AllocateSharedResearchCost(double researchCost, int exactDesignUsers)
        {
            if (double.IsNaN(researchCost) || double.IsInfinity(researchCost) || researchCost < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(researchCost));
            }

            return exactDesignUsers > 0 ? researchCost / exactDesignUsers : 0.0;
        }

        /// <summary>
        /// Total cost is fixedCosts + producedUnits × unitProductionCost, and profit is revenue
        /// minus that; e.g. 1000 + 10 × 50 = 1500, and revenue 1200 gives profit -300.
        /// </summary>
        public static MachineCostSummary Calculate(
            double fixedCosts,
            int producedUnits,
            double unitProductionCost,
            double salesRevenue)
        {
            if (!IsFiniteNonNegative(fixedCosts)
                || producedUnits < 0
                || !IsFiniteNonNegative(unitProductionCost)
                || !IsFiniteNonNegative(salesRevenue))
            {
                throw new ArgumentOutOfRangeException("Machine economics inputs must be >= 0.");
            }

            double totalCosts = fixedCosts + (producedUnits * unitProductionCost);
            // Multiplying a large count by a large cost can exceed the double range even though
            // each input is finite.
            if (double.IsInfinity(totalCosts))
            {
                throw new OverflowException("Total machine costs overflowed.");
            }

            return new MachineCostSummary(fixedCosts, totalCosts, salesRevenue - totalCosts);
        }

        private static bool IsFiniteNonNegative(double value)
        {
            // Rejects NaN, both infinities and negatives, while zero passes.
            return !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0;
        }
    }
}
