/*
 * Turns an aircraft's reliability, maintenance interval and durability into an expected life in
 * flight hours, and counts how many maintenance boundaries a stretch of flying crosses. Both
 * calculations validate their inputs first and take their constants from LifecycleBalance.
 */
using System;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Fleet
{
    using Math = System.Math;

    /// <summary>
    /// Lifecycle model of flight hours and maintenance.
    /// </summary>
    public static class LifecycleCalculator
    {
        /// <summary>
        /// ExpectedLifeHours ≈ 30,000 × ReliabilityFactor(Reliability)
        ///               × MaintenanceEffect(IntervalHours) × (1 + 0.08 × Durability)
        /// </summary>
        public static double CalculateExpectedLifeHours(
            AircraftCategory category,
            double reliability,
            int intervalHours,
            int durability)
        {
            ValidateDurability(durability);
            ValidateServiceInterval(intervalHours);
            ValidateReliability(reliability);
            // The result is discarded; the call only throws ArgumentOutOfRangeException for a
            // category with no reference life, and category does not otherwise affect the result.
            LifecycleBalance.ReferenceLifeHours(category);
            // 1.25 equals 1 / 0.8, so peak is the curve's value at reliability 1 and both branches
            // meet there.
            var peak = Math.Pow(1.25, LifecycleBalance.ReliabilityExponent);
            // Example: 0.8 gives 1; 0.5 gives about 0.49, floored to 0.5; 1.2 gives about 1.40 ×
            // 1.3 ≈ 1.82.
            var reliabilityFactor = reliability <= 1
                ? Math.Max(0.5, Math.Pow(reliability / LifecycleBalance.ReliabilityReference,
                    LifecycleBalance.ReliabilityExponent))
                : peak * (1 + LifecycleBalance.ReliabilityExponent * (reliability - 1));
            // Shorter intervals lengthen life: 200 h gives about 1.38, capped at 1.2; 1000 h gives
            // 1; 8000 h gives about 0.66.
            var maintenanceEffect = Clamp(
                Math.Pow(1000.0 / intervalHours, LifecycleBalance.ServiceExponent), 0.65, 1.2);
            // Example: reliability 0.8, interval 1000 and durability 5 give 30,000 × 1 × 1 × 1.4 =
            // 42,000 hours.
            return LifecycleBalance.DesignReferenceLifeHours * reliabilityFactor * maintenanceEffect *
                   (1 + LifecycleBalance.LifetimePerDurabilityLevel * durability);
        }

        /// <summary>
        /// Conditional count of completed maintenance events over an active interval,
        /// assuming a deterministic per-interval schedule.
        /// </summary>
        public static int CountServiceEvents(double previousHours, double flownHours, int intervalHours)
        {
            RequireFiniteNonNegative(previousHours, nameof(previousHours));
            RequireFiniteNonNegative(flownHours, nameof(flownHours));
            ValidateServiceInterval(intervalHours);
            // Catches two large finite values whose sum becomes infinity.
            RequireFiniteNonNegative(previousHours + flownHours, nameof(flownHours));
            // Counts interval boundaries crossed. Example: 950 previous, 100 flown, interval 500
            // gives 2 − 1 = 1 event.
            var events = Math.Floor((previousHours + flownHours) / intervalHours) -
                         Math.Floor(previousHours / intervalHours);
            if (events > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(flownHours));
            return (int)events;
        }

        public static void ValidateDurability(int durability)
        {
            if (durability < 0 || durability > 10)
                throw new ArgumentOutOfRangeException(nameof(durability));
        }

        public static void ValidateServiceInterval(int intervalHours)
        {
            // 8000 hours is accepted in addition to the catalog intervals.
            if (intervalHours == 8000) return;
            foreach (var supported in LifecycleBalance.ServiceIntervalsHours)
            {
                if (intervalHours == supported) return;
            }
            throw new ArgumentOutOfRangeException(
                nameof(intervalHours), "Service interval must be a supported number of flight hours.");
        }

        public static void ValidateReliability(double reliability) =>
            RequireFiniteNonNegative(reliability, nameof(reliability));

        public static void RequireFiniteNonNegative(double value, string name)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0) throw new ArgumentOutOfRangeException(name);
        }

        internal static double Clamp(double value, double min, double max) =>
            Math.Max(min, Math.Min(max, value));
    }
}
