/*
 * Tracks company-level standing across a run. CompanyReputation turns each month's fleet report
 * into a score change, at most once per month index, and keeps a capped change log and a rolling
 * window of accident observations; both can be saved and restored through snapshots.
 * CompanyRunStatistics counts distinct developed designs, split so that no id is both a type and a
 * variant, and keeps running produced and sold totals, which also round-trip through a snapshot.
 * BankruptcyPolicy decides bankruptcy from a cash balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Math;

namespace GalviVo.Core.Company
{
    // Score 0..100, neutral start 50. Monthly factors:
    //   warranty (+0.25 per serviced defective, -3 per unserviced), normalised
    //     by the fleet size at the start of the month.
    //   safety (separate from warranty): accident losses over a 24-month window
    //     are compared with the expected fleet-risk baseline. Fewer losses than
    //     expected lift the score; more losses lower it.
    public sealed class CompanyReputation
    {
        /// <summary>
        /// Change log capped at 600 entries, both by Add and by RestoreSnapshot; the oldest entries
        /// drop first.
        /// </summary>
        private readonly List<ReputationChange> _history = new List<ReputationChange>();
        /// <summary>
        /// Expected and actual accident losses per month, for the 24 month indices ending at the
        /// latest processed month.
        /// </summary>
        private readonly List<AccidentReputationObservation> _accidentHistory =
            new List<AccidentReputationObservation>();

        public double Score { get; private set; } = 50;

        /// <summary>
        /// -1 means no month has been processed yet, so month index 0 is accepted first.
        /// </summary>
        public int LastProcessedMonth { get; private set; } = -1;

        // Passenger price multiplier from the peace-of-mind bonus: 0.85 at 0,
        // 1.00 at 50, 1.15 at 100.
        public double PriceMultiplier => 0.85 + Score * 0.003;

        public IReadOnlyList<ReputationChange> History => _history.AsReadOnly();

        /// <summary>
        /// Validates the whole report before any state changes, so a rejected report leaves the
        /// score and both histories untouched. Month indices at or below the last processed one
        /// return without effect, which makes repeats harmless but also discards months that arrive
        /// out of order.
        /// </summary>
        public void ProcessMonth(
            int monthIndex,
            GalviVo.Core.Fleet.FleetMonthReport report)
        {
            if (report == null)
                throw new ArgumentNullException(nameof(report));
            Numeric.ThrowIfNotFinite(report.AircraftHours, nameof(report.AircraftHours));
            Numeric.ThrowIfNotFinite(
                report.ExpectedAccidentLosses,
                nameof(report.ExpectedAccidentLosses));
            // Serviced plus missed is summed as long so that two large int counts cannot overflow
            // before the comparison with the warranty fleet.
            if (monthIndex < 0 || report.AircraftHours < 0 ||
                report.ExpectedAccidentLosses < 0 ||
                report.AccidentLosses < 0 ||
                report.ActiveAircraftAtStart < 0 ||
                report.WarrantyAircraft > report.ActiveAircraftAtStart ||
                report.WarrantyAircraft < 0 ||
                report.WarrantyServicedAircraft < 0 ||
                report.WarrantyMissedAircraft < 0 ||
                (long)report.WarrantyServicedAircraft +
                    report.WarrantyMissedAircraft > report.WarrantyAircraft)
            {
                throw new ArgumentOutOfRangeException(nameof(report));
            }
            if (monthIndex <= LastProcessedMonth) return;
            LastProcessedMonth = monthIndex;

            // Both warranty terms are normalised by the fleet size at the
            // start of the month, so the factor scales linearly with how many
            // aircraft you have.
            double warrantyFactor;
            // An empty fleet contributes no warranty change and avoids dividing by zero.
            if (report.ActiveAircraftAtStart == 0)
            {
                warrantyFactor = 0;
            }
            else
            {
                double missedPerAircraft = (double)report.WarrantyMissedAircraft /
                    report.ActiveAircraftAtStart;
                double servicedPerAircraft = (double)report.WarrantyServicedAircraft /
                    report.ActiveAircraftAtStart;
                // For example, a fleet of 20 with 4 serviced and 1 missed gives 0.25*0.2 - 3*0.05
                // = 0.05 - 0.15 = -0.10.
                warrantyFactor = (0.25 * servicedPerAircraft) -
                    (3.0 * missedPerAircraft);
            }

            // Pruning before the add keeps months monthIndex-23 through monthIndex, a 24-month
            // window that includes the new month.
            _accidentHistory.RemoveAll(o =>
                o.MonthIndex < monthIndex - 23);
            _accidentHistory.Add(new AccidentReputationObservation(
                monthIndex,
                report.ExpectedAccidentLosses,
                report.AccidentLosses));
            double windowExpected = _accidentHistory.Sum(o => o.ExpectedLosses);
            double windowActual = _accidentHistory.Sum(o => (double)o.ActualLosses);
            // The signal is the relative shortfall of losses against expectation, damped by +5 so
            // small baselines cannot swing it far. With 2.0 expected and 0 actual it is 2/7 ≈
            // 0.286, while 1.0 expected and 10 actual gives -9/6 = -1.5, clamped to -1.
            double accidentSignal = Numeric.Clamp(
                (windowExpected - windowActual) /
                    (windowExpected + 5.0),
                -1,
                1);
            // Confidence in the window rises linearly and reaches 1 once the window holds 5
            // expected losses.
            double sampleConfidence = System.Math.Min(
                1.0,
                windowExpected / 5.0);
            // Also scales by this month's own baseline, so a month with zero expected losses gives
            // no safety change even when the window has data; a baseline of 0.25 halves the factor
            // (0.25/0.5).
            double accidentConfidence = sampleConfidence *
                (report.ExpectedAccidentLosses /
                    (report.ExpectedAccidentLosses + 0.25));
            // Signal and both confidence terms are at most 1 in size, so the safety term stays
            // within ±0.5 per month.
            double accidentFactor = 0.5 *
                accidentSignal * accidentConfidence;

            double change = warrantyFactor + accidentFactor;
            Add(monthIndex, change,
                $"Warranty fleet {report.WarrantyAircraft}; " +
                $"serviced {report.WarrantyServicedAircraft}; " +
                $"missed {report.WarrantyMissedAircraft}; " +
                $"accidents {report.AccidentLosses}; baseline {report.ExpectedAccidentLosses:0.###}; " +
                $"safety change {accidentFactor:+0.###;-0.###;0}.");
        }

        /// <summary>
        /// Clamps the score to 0..100 and logs the change actually applied. At a bound the logged
        /// delta can be smaller than requested: 99.9 plus 0.5 logs +0.1.
        /// </summary>
        private void Add(int monthIndex, double change, string reason)
        {
            double before = Score;
            Score = Numeric.Clamp(
                Score + change,
                0,
                100);
            _history.Add(new ReputationChange(monthIndex, Score, Score - before, reason));
            if (_history.Count > 600) _history.RemoveAt(0);
        }

        /// <summary>
        /// The lists are copied with ToList, so later monthly processing does not change a
        /// snapshot's lists.
        /// </summary>
        public CompanyReputationSnapshot CreateSnapshot()
        {
            return new CompanyReputationSnapshot
            {
                Score = Score,
                LastProcessedMonth = LastProcessedMonth,
                History = _history.ToList(),
                AccidentHistory = _accidentHistory.ToList()
            };
        }

        /// <summary>
        /// Checks the score and every accident observation before touching state, so an invalid
        /// snapshot throws and leaves the current reputation unchanged. Missing lists restore as
        /// empty.
        /// </summary>
        public void RestoreSnapshot(CompanyReputationSnapshot snapshot)
        {
            if (snapshot == null)
                throw new ArgumentNullException(nameof(snapshot));
            Numeric.ThrowIfNotFinite(snapshot.Score, nameof(snapshot.Score));
            var accidentHistory = snapshot.AccidentHistory ??
                new List<AccidentReputationObservation>();
            foreach (AccidentReputationObservation observation in accidentHistory)
            {
                Numeric.ThrowIfNotFinite(observation.ExpectedLosses, nameof(observation.ExpectedLosses));
                if (observation.ExpectedLosses < 0 || observation.ActualLosses < 0 ||
                    observation.MonthIndex < 0)
                {
                    throw new ArgumentException(
                        $"Invalid accident reputation history.",
                        nameof(snapshot));
                }
            }
            Score = Numeric.Clamp(
                snapshot.Score,
                0,
                100);
            LastProcessedMonth = snapshot.LastProcessedMonth;
            _history.Clear();
            // Keeps only the newest 600 changes, matching the cap in Add.
            _history.AddRange((snapshot.History ?? new List<ReputationChange>()).TakeLast(600));
            _accidentHistory.Clear();
            // Drops observations outside the 24-month window ending at the restored last month, so
            // the window matches what ProcessMonth would hold. With LastProcessedMonth at -1
            // nothing survives, because month indices were checked to be non-negative.
            _accidentHistory.AddRange(accidentHistory
                .Where(o => o.MonthIndex >=
                    LastProcessedMonth - 23 &&
                    o.MonthIndex <= LastProcessedMonth));
        }
    }
    /// <summary>
    /// Counts distinct design ids as independent types or variants, plus running production and
    /// sales totals; ids are trimmed and compared ordinally.
    /// </summary>
    public sealed class CompanyRunStatistics
    {
        private readonly HashSet<string> _developedAircraftTypeIds =
            new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _developedAircraftVariantIds =
            new HashSet<string>(StringComparer.Ordinal);

        public int DevelopedAircraftTypes => _developedAircraftTypeIds.Count;
        public int DevelopedAircraftVariants => _developedAircraftVariantIds.Count;
        /// <summary>
        /// The sum counts distinct designs only because registration and restore keep the two sets
        /// disjoint.
        /// </summary>
        public int TotalAircraftVariants => DevelopedAircraftTypes + DevelopedAircraftVariants;
        public int TotalAircraftProduced { get; private set; }
        public int TotalAircraftSold { get; private set; }

        /// <summary>
        /// Blank ids are ignored. Registering an id as a type and then as a variant, or in the
        /// reverse order, leaves it only in the variant set.
        /// </summary>
        public void RegisterDevelopedAircraftType(string researchId, bool isVariant)
        {
            if (string.IsNullOrWhiteSpace(researchId)) return;
            string id = researchId.Trim();
            if (isVariant)
            {
                // An aircraft's design is either a derivative of someone else's or
                // an independent one; it never plays both roles at once. If the
                // type set already has this id, this variant decision is
                // authoritative and removes the contradictory entry.
                _developedAircraftTypeIds.Remove(id);
                _developedAircraftVariantIds.Add(id);
            }
            else if (!_developedAircraftVariantIds.Contains(id))
            {
                _developedAircraftTypeIds.Add(id);
            }
        }

        /// <summary>
        /// Negative counts throw. Checked arithmetic throws OverflowException past int.MaxValue and
        /// leaves the total unchanged instead of wrapping.
        /// </summary>
        public void RegisterAircraftProduced(int units)
        {
            if (units < 0) throw new ArgumentOutOfRangeException(nameof(units));
            TotalAircraftProduced = checked(TotalAircraftProduced + units);
        }

        public void RegisterAircraftSold(int units)
        {
            if (units < 0) throw new ArgumentOutOfRangeException(nameof(units));
            TotalAircraftSold = checked(TotalAircraftSold + units);
        }

        /// <summary>
        /// Sorts ids ordinally so the same sets always serialise in the same order.
        /// </summary>
        public CompanyRunStatisticsSnapshot CreateSnapshot()
        {
            return new CompanyRunStatisticsSnapshot
            {
                DevelopedAircraftTypeIds = _developedAircraftTypeIds
                    .OrderBy(id => id, StringComparer.Ordinal).ToList(),
                DevelopedAircraftVariantIds = _developedAircraftVariantIds
                    .OrderBy(id => id, StringComparer.Ordinal).ToList(),
                TotalAircraftProduced = TotalAircraftProduced,
                TotalAircraftSold = TotalAircraftSold
            };
        }

        public void RestoreSnapshot(CompanyRunStatisticsSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            _developedAircraftTypeIds.Clear();
            RestoreIds(snapshot.DevelopedAircraftTypeIds, _developedAircraftTypeIds);
            _developedAircraftVariantIds.Clear();
            RestoreIds(snapshot.DevelopedAircraftVariantIds, _developedAircraftVariantIds);
            // Defense in depth for older saves: enforce the same type/variant
            // partition at the deserialization boundary even if a hand-edited
            // snapshot contains overlapping identifiers.
            _developedAircraftTypeIds.ExceptWith(_developedAircraftVariantIds);
            // Negative saved totals are clamped to zero rather than rejected.
            TotalAircraftProduced = System.Math.Max(snapshot.TotalAircraftProduced, 0);
            TotalAircraftSold = System.Math.Max(snapshot.TotalAircraftSold, 0);
        }

        /// <summary>
        /// Tolerates a null list and skips blank entries; ids that repeat after trimming collapse
        /// in the set.
        /// </summary>
        private static void RestoreIds(
            IEnumerable<string>? source,
            HashSet<string> target)
        {
            if (source == null) return;
            foreach (string raw in source)
            {
                if (!string.IsNullOrWhiteSpace(raw)) target.Add(raw.Trim());
            }
        }
    }

    public sealed class CompanyRunStatisticsSnapshot
    {
        public List<string> DevelopedAircraftTypeIds { get; set; } = new List<string>();
        public List<string> DevelopedAircraftVariantIds { get; set; } = new List<string>();
        public int TotalAircraftProduced { get; set; }
        public int TotalAircraftSold { get; set; }
    }

    public static class BankruptcyPolicy
    {
        // Negative cash means bankruptcy. A non-finite cash value is rejected
        // rather than treated as bankruptcy.
        public static bool IsBankrupt(double cash)
        {
            if (double.IsNaN(cash) || double.IsInfinity(cash))
                throw new ArgumentOutOfRangeException(nameof(cash),
                    "Cash must be finite.");
            // Zero cash is not bankruptcy; only a strictly negative balance is.
            return cash < 0;
        }
    }
}
