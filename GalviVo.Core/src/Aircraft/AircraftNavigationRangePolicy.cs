using System;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Converts airframe navigation equipment into bounded certified-range semantics.
/// </summary>
public static class AircraftNavigationRangePolicy
{
    /// <summary>
    /// Range caps in kilometers for each navigation tier. The advanced tier has no cap and is
    /// represented by positive infinity.
    /// </summary>
    public const double NoNavigationMaximumCertifiedRangeKilometers = 1_500d;
    public const double BasicNavigationMaximumCertifiedRangeKilometers = 4_000d;

    /// <summary>
    /// Gets the ordinary-flight legal range cap, in kilometers, for a navigation equipment tier.
    /// </summary>
    public static double GetMaximumCertifiedRangeKilometers(AircraftNavigationEquipment navigationEquipment)
    {
        // An undefined equipment value throws rather than falling back to a default cap.
        return navigationEquipment switch
        {
            AircraftNavigationEquipment.None => NoNavigationMaximumCertifiedRangeKilometers,
            AircraftNavigationEquipment.BasicNavigationSuite => BasicNavigationMaximumCertifiedRangeKilometers,
            AircraftNavigationEquipment.AdvancedNavigationSuite => double.PositiveInfinity,
            _ => throw new ArgumentOutOfRangeException(nameof(navigationEquipment), "Navigation equipment must be a defined value.")
        };
    }

    /// <summary>
    /// Returns the range that may be advertised, certified, or used for ordinary passenger/cargo employability.
    /// </summary>
    public static double GetCertifiedRangeKilometers(
        AircraftNavigationEquipment navigationEquipment,
        double physicalRangeKilometers)
    {
        // The input must be finite and non-negative; zero is allowed and returns zero.
        Numeric.ThrowIfNotFinite(physicalRangeKilometers, nameof(physicalRangeKilometers));

        if (physicalRangeKilometers < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(physicalRangeKilometers), "Physical range must be >= 0.");
        }

        var maximumRange = GetMaximumCertifiedRangeKilometers(navigationEquipment);
        // With infinite headroom the physical range is returned unchanged. Otherwise it is
        // clamped, so 2,500 km with basic navigation stays 2,500, while 5,000 km is capped to
        // 4,000.
        return double.IsPositiveInfinity(maximumRange)
            ? physicalRangeKilometers
            : System.Math.Min(physicalRangeKilometers, maximumRange);
    }

    public static bool IsRangeCapped(
        AircraftNavigationEquipment navigationEquipment,
        double physicalRangeKilometers)
    {
        // The 1E-09 tolerance keeps a range that equals the cap, or differs from it only by
        // rounding, from counting as capped. For example, 1,500 km with no navigation is not
        // capped, but 1,500.1 km is.
        return GetCertifiedRangeKilometers(navigationEquipment, physicalRangeKilometers)
            < physicalRangeKilometers - 1E-09d;
    }
}
