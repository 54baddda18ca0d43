/*
 * Pairs an altitude with the minimum speed a contract requires at that altitude, and rejects
 * values that cannot form such a limit.
 */
using System;
using GalviVo.Core.Math;

namespace GalviVo.Core.Contracts;

public readonly record struct ContractSpeedRequirement(
    double AltitudeMeters,
    double MinimumSpeedMetersPerSecond)
{
    public void Validate()
    {
        // An altitude of zero is allowed, while the speed must be finite and strictly positive.
        Numeric.ThrowIfNegative(AltitudeMeters, nameof(AltitudeMeters));
        Numeric.ThrowIfNotFinite(MinimumSpeedMetersPerSecond, nameof(MinimumSpeedMetersPerSecond));
        if (MinimumSpeedMetersPerSecond <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(MinimumSpeedMetersPerSecond),
                "Minimum speed must be greater than zero.");
    }
}
