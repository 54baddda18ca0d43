/*
 * Immutable value pairing an altitude in meters with a maximum speed in meters per second,
 * compared by value.
 */
namespace GalviVo.Core.Aircraft
{
    public readonly record struct AircraftPerformancePoint(double AltitudeMeters, double MaxSpeedMetersPerSecond);
}
