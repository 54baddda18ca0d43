/*
 * Scales an aircraft category's speed, range, payload, maneuverability and reliability limits by a
 * factor read from a two-point year curve. Each Scale method validates its input, gets the factor
 * from ResolveMinimumRequirementMultiplier, and bounds the result. CreateYearAdjustedProfile
 * applies these methods to a whole profile. To get the factor, the code adds the year offset,
 * clamps the year to the curve's span, validates the curve, then interpolates linearly. Since the
 * factor never exceeds 1, scaling never raises a value.
 */
using System.Collections.Generic;
using GalviVo.Core.Categories;
using GalviVo.Core.Math;

namespace GalviVo.Core.Balance;

/// <summary>
/// Требования к типу машины (скорость, дальность, грузоподъёмность, манёвренность, надёжность)
/// масштабируются множителем, зависящим от игрового года.
/// </summary>
public static class TypeRequirementBalance
{
    /// <summary>
    /// Кривая множителя минимальных требований: 0.6 в 1946, 1.0 в 2020; между точками — линейная интерполяция.
    /// </summary>
    public static readonly IReadOnlyList<YearlyBalancePoint> MinimumRequirementMultiplierCurve =
    [
        new(Year: 1946, Multiplier: 0.6),
        new(Year: 2020, Multiplier: 1.0)
    ];

    /// <summary>
    /// Сдвиг года по умолчанию при расчёте множителя.
    /// </summary>
    public const int RequirementYearOffset = 0;

    /// <summary>
    /// Множитель растёт с годом; год меньше 1 вызывает <see cref="System.ArgumentOutOfRangeException"/>.
    /// Годы вне диапазона <see cref="MinimumRequirementMultiplierCurve"/> ограничиваются через <see cref="ClampYear"/>.
    /// </summary>
    public static double ResolveMinimumRequirementMultiplier(int year, int playerYearOffset = RequirementYearOffset)
    {
        if (year < 1)
        {
            throw new System.ArgumentOutOfRangeException(nameof(year), "Year must be greater than or equal to 1.");
        }

        // Only the base year is validated. The offset is added in long and clamped to int range so
        // extreme offsets cannot overflow. A sum below 1 is allowed and becomes 1946 through
        // ClampYear.
        var sumYear = (long)year + playerYearOffset;
        if (sumYear < int.MinValue)
        {
            sumYear = int.MinValue;
        }
        else if (sumYear > int.MaxValue)
        {
            sumYear = int.MaxValue;
        }

        // Example: year 1983 with no offset is halfway along, giving 0.6 + 0.4 × 0.5 = 0.8. Year
        // 1950 with offset −10 becomes 1940, is clamped to 1946, and gives 0.6.
        var clampedYear = ClampYear((int)sumYear);
        return ResolveCurveMultiplier(MinimumRequirementMultiplierCurve, clampedYear, nameof(MinimumRequirementMultiplierCurve));
    }

    /// <summary>
    /// Reliability input must be in [0, 1], and the scaled value is clamped back into that range.
    /// </summary>
    public static double ScaleMinimumReliability(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0 || value > 1)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Reliability must be within [0, 1].");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return Numeric.Clamp(value * multiplier, 0, 1);
    }

    /// <summary>
    /// The maximum uses the same minimum-requirement factor, so both ends of a pair move together.
    /// </summary>
    public static double ScaleMaximumReliability(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0 || value > 1)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Reliability must be within [0, 1].");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return Numeric.Clamp(value * multiplier, 0, 1);
    }

    /// <summary>
    /// Range has no upper limit, and negative input throws. For example, 2,000 km in 1946 becomes
    /// 1,200 km.
    /// </summary>
    public static double ScaleMinimumRangeKilometers(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Range must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    public static double ScaleMaximumRangeKilometers(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Range must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    /// <summary>
    /// Speed follows the same pattern: non-negative input, scaled and kept non-negative.
    /// </summary>
    public static double ScaleMinimumSpeedKilometersPerHour(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Speed must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    public static double ScaleMaximumSpeedKilometersPerHour(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Speed must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    /// <summary>
    /// Payload in kilograms, scaled the same way as range and speed.
    /// </summary>
    public static double ScaleMinimumPayloadKilograms(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Payload must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    public static double ScaleMaximumPayloadKilograms(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Payload must be greater than or equal to zero.");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return System.Math.Max(0, value * multiplier);
    }

    /// <summary>
    /// Maneuverability is a 0–100 score. Input outside that range throws, and the result is clamped
    /// to it.
    /// </summary>
    public static double ScaleMinimumManeuverability(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0 || value > 100)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Maneuverability must be within [0, 100].");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return Numeric.Clamp(value * multiplier, 0, 100);
    }

    public static double ScaleMaximumManeuverability(double value, int year, int playerYearOffset = RequirementYearOffset)
    {
        Numeric.ThrowIfNotFinite(value, nameof(value));
        if (value < 0 || value > 100)
        {
            throw new System.ArgumentOutOfRangeException(nameof(value), "Maneuverability must be within [0, 100].");
        }

        var multiplier = ResolveMinimumRequirementMultiplier(year, playerYearOffset);
        return Numeric.Clamp(value * multiplier, 0, 100);
    }

    /// <summary>
    /// Builds a new profile and leaves baseProfile unchanged. Crew, weight limits and modifier
    /// fields are copied as they are, and only the eight speed, range, payload and maneuverability
    /// bounds are scaled. Each of the eight calls resolves and validates the curve again, but all
    /// of them get the same factor for the same year and offset.
    /// </summary>
    public static AircraftCategoryProfile CreateYearAdjustedProfile(AircraftCategoryProfile baseProfile, int year, int playerYearOffset = RequirementYearOffset)
    {
        if (baseProfile is null)
        {
            throw new System.ArgumentNullException(nameof(baseProfile));
        }

        // Any bound outside its allowed range throws here, before the profile is built.
        var scaledMinSpeed = ScaleMinimumSpeedKilometersPerHour(baseProfile.MinRequiredSpeedKilometersPerHour, year, playerYearOffset);
        var scaledMinRange = ScaleMinimumRangeKilometers(baseProfile.MinRequiredRangeKilometers, year, playerYearOffset);
        var scaledMinPayload = ScaleMinimumPayloadKilograms(baseProfile.MinRequiredPayloadKilograms, year, playerYearOffset);
        var scaledMaxSpeed = ScaleMaximumSpeedKilometersPerHour(baseProfile.MaxRequiredSpeedKilometersPerHour, year, playerYearOffset);
        var scaledMaxRange = ScaleMaximumRangeKilometers(baseProfile.MaxRequiredRangeKilometers, year, playerYearOffset);
        var scaledMaxPayload = ScaleMaximumPayloadKilograms(baseProfile.MaxRequiredPayloadKilograms, year, playerYearOffset);
        var scaledMinManeuverability = ScaleMinimumManeuverability(baseProfile.MinRequiredManeuverability, year, playerYearOffset);
        var scaledMaxManeuverability = ScaleMaximumManeuverability(baseProfile.MaxRequiredManeuverability, year, playerYearOffset);

        // Сохраняем min <= max: если после масштабирования минимум превысил максимум, минимум опускается до максимума.
        if (scaledMinSpeed > scaledMaxSpeed) scaledMinSpeed = scaledMaxSpeed;
        if (scaledMinRange > scaledMaxRange) scaledMinRange = scaledMaxRange;
        if (scaledMinPayload > scaledMaxPayload) scaledMinPayload = scaledMaxPayload;
        if (scaledMinManeuverability > scaledMaxManeuverability) scaledMinManeuverability = scaledMaxManeuverability;

        // The min/max fixes above only matter if baseProfile already had an inverted pair, since
        // both ends are multiplied by the same positive factor. The arguments follow the
        // constructor's parameter order, so swapping two adjacent doubles would still compile.
        return new AircraftCategoryProfile(
            baseProfile.Category,
            baseProfile.DisplayName,
            baseProfile.MinCrew,
            baseProfile.MaxCrew,
            baseProfile.MinMaximumWeightKilograms,
            baseProfile.MaxMaximumWeightKilograms,
            scaledMinSpeed,
            scaledMaxSpeed,
            scaledMinRange,
            scaledMaxRange,
            scaledMinPayload,
            scaledMaxPayload,
            scaledMinManeuverability,
            scaledMaxManeuverability,
            baseProfile.WeightModifierKilograms,
            baseProfile.SpeedModifierMetersPerSecond,
            baseProfile.ReliabilityModifierDelta,
            baseProfile.FuelConsumptionMultiplier);
    }

    /// <summary>
    /// Bounds the year by the first and last curve points, so for a sorted curve the interpolation
    /// only sees years inside it.
    /// </summary>
    private static int ClampYear(int year)
    {
        if (year < MinimumRequirementMultiplierCurve[0].Year)
        {
            return MinimumRequirementMultiplierCurve[0].Year;
        }

        var lastPoint = MinimumRequirementMultiplierCurve[^1];
        if (year > lastPoint.Year)
        {
            return lastPoint.Year;
        }

        return year;
    }

    /// <summary>
    /// Piecewise-linear lookup. The curve is validated on every call. At or beyond either end, the
    /// end multiplier is returned. Otherwise the code interpolates between the first point whose
    /// year is not below the target and the point before it.
    /// </summary>
    private static double ResolveCurveMultiplier(IReadOnlyList<YearlyBalancePoint> curve, int clampedYear, string curveName)
    {
        if (curve is null)
        {
            throw new System.ArgumentNullException(nameof(curve));
        }

        if (curve.Count == 0)
        {
            throw new System.InvalidOperationException($"Curve '{curveName}' is empty.");
        }

        ValidateCurve(curve, curveName);

        if (clampedYear <= curve[0].Year)
        {
            return curve[0].Multiplier;
        }

        var last = curve.Count - 1;
        if (clampedYear >= curve[last].Year)
        {
            return curve[last].Multiplier;
        }

        // Example with the default curve: 2001 gives a ratio of 55 / 74 ≈ 0.743 and a multiplier
        // of 0.6 + 0.4 × 0.743 ≈ 0.897.
        for (var i = 1; i < curve.Count; i++)
        {
            var right = curve[i];
            if (clampedYear <= right.Year)
            {
                var left = curve[i - 1];
                var range = right.Year - left.Year;
                if (range <= 0)
                {
                    throw new System.InvalidOperationException($"Curve '{curveName}' has invalid year range at index {i}.");
                }

                var ratio = (double)(clampedYear - left.Year) / range;
                return left.Multiplier + ((right.Multiplier - left.Multiplier) * ratio);
            }
        }

        return curve[last].Multiplier;
    }

    /// <summary>
    /// Rejects a curve whose years fall outside [1946, 2020], repeat, or go down, or whose
    /// multiplier is NaN, infinite, zero or negative. previousYear starts at int.MinValue, so the
    /// first point only needs the range check.
    /// </summary>
    private static void ValidateCurve(IReadOnlyList<YearlyBalancePoint> curve, string curveName)
    {
        var previousYear = int.MinValue;
        for (var i = 0; i < curve.Count; i++)
        {
            var point = curve[i];
            if (point.Year < 1946 || point.Year > 2020)
            {
                throw new System.InvalidOperationException($"Curve '{curveName}' has year {point.Year} outside supported range [{1946}, {2020}].");
            }

            if (point.Year <= previousYear)
            {
                throw new System.InvalidOperationException($"Curve '{curveName}' is not sorted by ascending year.");
            }

            if (double.IsNaN(point.Multiplier) || double.IsInfinity(point.Multiplier) || point.Multiplier <= 0)
            {
                throw new System.InvalidOperationException($"Curve '{curveName}' has invalid multiplier at year {point.Year}.");
            }

            previousYear = point.Year;
        }
    }
}
