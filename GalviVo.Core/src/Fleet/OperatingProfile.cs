/*
 * Describes how an aircraft is flown, by id, monthly utilization and average flight length, and
 * checks those values.
 */
namespace GalviVo.Core.Fleet;

public sealed record OperatingProfile(
    string Id,
    double UtilizationHoursPerMonth,
    double AverageFlightHours)
{
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(Id))
            throw new ArgumentException("Profile id is required.", nameof(Id));

        LifecycleCalculator.RequireFiniteNonNegative(
            UtilizationHoursPerMonth, nameof(UtilizationHoursPerMonth));
        LifecycleCalculator.RequireFiniteNonNegative(
            AverageFlightHours, nameof(AverageFlightHours));

        // Unlike monthly utilization, average flight hours must also be strictly positive.
        if (AverageFlightHours <= 0)
            throw new ArgumentOutOfRangeException(nameof(AverageFlightHours));
    }
}
