/*
 * Computes dynamic pressure q = ½ρv², and lift or drag as q times reference area times a
 * coefficient, using SI values taken from the unit types.
 */
using GalviVo.Core.Math;
using GalviVo.Core.Units;

namespace GalviVo.Core.Physics
{
    public sealed class AerodynamicsCalculator : IAerodynamicsCalculator
    {
        /// <summary>
        /// Returns a plain double in pascals. Example: 1.225 kg/m³ at 100 m/s gives 0.5 × 1.225 ×
        /// 10000 = 6125.
        /// </summary>
        public double CalculateDynamicPressure(
            Density airDensity,
            Speed airspeed)
        {
            var squaredMetersPerSecond = airspeed.MetersPerSecond * airspeed.MetersPerSecond;
            return 0.5 * airDensity.KilogramsPerCubicMeter * squaredMetersPerSecond;
        }

        public Force CalculateLift(
            Density airDensity,
            Speed airspeed,
            Area referenceArea,
            double liftCoefficient)
        {
            // A lift coefficient may be negative, so only finiteness is checked here; drag below
            // requires a coefficient of zero or more.
            Numeric.ThrowIfNotFinite(liftCoefficient, nameof(liftCoefficient));
            return CalculateForce(airDensity, airspeed, referenceArea, liftCoefficient);
        }

        public Force CalculateDrag(
            Density airDensity,
            Speed airspeed,
            Area referenceArea,
            double dragCoefficient)
        {
            Numeric.ThrowIfNegative(dragCoefficient, nameof(dragCoefficient));
            return CalculateForce(airDensity, airspeed, referenceArea, dragCoefficient);
        }

        /// <summary>
        /// Lift and drag use the same formula and differ only in the coefficient passed in.
        /// </summary>
        private static Force CalculateForce(
            Density airDensity,
            Speed airspeed,
            Area referenceArea,
            double coefficient)
        {
            var squaredMetersPerSecond = airspeed.MetersPerSecond * airspeed.MetersPerSecond;

            return Force.FromNewtons(
                0.5 * airDensity.KilogramsPerCubicMeter * squaredMetersPerSecond * referenceArea.SquareMeters * coefficient);
        }
    }
}
