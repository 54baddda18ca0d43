/*
 * Shared floating-point guards: checks that reject NaN, infinities or negatives with
 * ArgumentOutOfRangeException, a clamp that validates its inputs, and a comparison within a
 * tolerance.
 */
using System;

namespace GalviVo.Core.Math
{
    public static class Numeric
    {
        public const double Epsilon = 1e-09;

        /// <summary>
        /// Every argument must be finite, and a min above max throws ArgumentException. Equal
        /// bounds return that bound.
        /// </summary>
        public static double Clamp(double value, double min, double max)
        {
            ThrowIfNotFinite(value, nameof(value));
            ThrowIfNotFinite(min, nameof(min));
            ThrowIfNotFinite(max, nameof(max));

            if (min > max)
            {
                throw new ArgumentException("Minimum must be lower than or equal to maximum.");
            }

            if (value < min)
            {
                return min;
            }

            return value > max ? max : value;
        }

        /// <summary>
        /// True when the values differ by at most tolerance, with the bound itself counting as
        /// equal. With the default 1e-6, 1.0 and 1.0000005 compare equal.
        /// </summary>
        public static bool AlmostEqual(double left, double right, double tolerance = 1e-06)
        {
            ThrowIfNotFinite(left, nameof(left));
            ThrowIfNotFinite(right, nameof(right));
            ThrowIfNegative(tolerance, nameof(tolerance));
            return System.Math.Abs(left - right) <= tolerance;
        }

        public static void ThrowIfNotFinite(double value, string paramName)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new ArgumentOutOfRangeException(paramName, "Value must be finite.");
            }
        }

        /// <summary>
        /// The finiteness check runs first because NaN &lt; 0.0 is false, so NaN would otherwise
        /// pass the negative test.
        /// </summary>
        public static void ThrowIfNegative(double value, string paramName)
        {
            ThrowIfNotFinite(value, paramName);
            if (value < 0.0)
            {
                throw new ArgumentOutOfRangeException(paramName, "Value must be greater than or equal to zero.");
            }
        }
    }
}
