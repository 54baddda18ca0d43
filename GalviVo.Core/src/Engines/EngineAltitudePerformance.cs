/*
 * Immutable value pairing an altitude with output, fuel flow and thrust, which defaults to zero.
 */
namespace GalviVo.Core.Engines
{
    public readonly record struct EngineAltitudePerformance(
        double AltitudeMeters,
        double Output,
        double FuelConsumptionKilogramsPerHour,
        double ThrustNewtons = 0);
}
