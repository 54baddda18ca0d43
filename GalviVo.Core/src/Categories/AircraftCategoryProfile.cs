/*
 * Immutable description of one aircraft category's design envelope: a crew range, min/max pairs
 * for maximum weight, required speed, range, payload and maneuverability, and weight, speed,
 * reliability and fuel modifiers. The constructor stores every argument and then runs Validate, so
 * any instance that exists has passed its range rules. The passenger-capacity helpers turn the
 * payload range into seat counts, but only for categories whose requirement policy asks for a
 * passenger cabin.
 */
using System;
using GalviVo.Core.Balance;
using GalviVo.Core.Math;

namespace GalviVo.Core.Categories;

public sealed class AircraftCategoryProfile
{
    public AircraftCategoryProfile(
        AircraftCategory category,
        string displayName,
        int minCrew,
        int maxCrew,
        double minMaximumWeightKilograms,
        double maxMaximumWeightKilograms,
        double minRequiredSpeedKilometersPerHour,
        double maxRequiredSpeedKilometersPerHour,
        double minRequiredRangeKilometers,
        double maxRequiredRangeKilometers,
        double minRequiredPayloadKilograms,
        double maxRequiredPayloadKilograms,
        double minRequiredManeuverability,
        double maxRequiredManeuverability,
        double weightModifierKilograms = 0d,
        double speedModifierMetersPerSecond = 0d,
        double reliabilityModifierDelta = 0d,
        double fuelConsumptionMultiplier = 1d)
    {
        Category = category;
        // A null name throws here, before Validate runs; a blank or whitespace-only name passes
        // this check and is rejected by Validate instead.
        DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
        MinCrew = minCrew;
        MaxCrew = maxCrew;
        MinMaximumWeightKilograms = minMaximumWeightKilograms;
        MaxMaximumWeightKilograms = maxMaximumWeightKilograms;
        MinRequiredSpeedKilometersPerHour = minRequiredSpeedKilometersPerHour;
        MaxRequiredSpeedKilometersPerHour = maxRequiredSpeedKilometersPerHour;
        MinRequiredRangeKilometers = minRequiredRangeKilometers;
        MaxRequiredRangeKilometers = maxRequiredRangeKilometers;
        MinRequiredPayloadKilograms = minRequiredPayloadKilograms;
        MaxRequiredPayloadKilograms = maxRequiredPayloadKilograms;
        MinRequiredManeuverability = minRequiredManeuverability;
        MaxRequiredManeuverability = maxRequiredManeuverability;
        WeightModifierKilograms = weightModifierKilograms;
        SpeedModifierMetersPerSecond = speedModifierMetersPerSecond;
        ReliabilityModifierDelta = reliabilityModifierDelta;
        FuelConsumptionMultiplier = fuelConsumptionMultiplier;
        // Validate reads the properties, so it must run after every assignment above; any failure
        // throws out of the constructor.
        Validate();
    }

    public AircraftCategory Category { get; }

    public string DisplayName { get; }

    public int MinCrew { get; }

    public int MaxCrew { get; }

    public double MinMaximumWeightKilograms { get; }

    public double MaxMaximumWeightKilograms { get; }

    public double MinRequiredSpeedKilometersPerHour { get; }

    public double MaxRequiredSpeedKilometersPerHour { get; }

    public double MinRequiredRangeKilometers { get; }

    public double MaxRequiredRangeKilometers { get; }

    public double MinRequiredPayloadKilograms { get; }

    public double MaxRequiredPayloadKilograms { get; }

    public double MinRequiredManeuverability { get; }

    public double MaxRequiredManeuverability { get; }

    public double WeightModifierKilograms { get; }

    public double SpeedModifierMetersPerSecond { get; }

    public double ReliabilityModifierDelta { get; }

    public double FuelConsumptionMultiplier { get; }

    /// <summary>
    /// Dividing by 3.6 converts km/h to m/s, for example 360 km/h gives 100 m/s.
    /// </summary>
    public double MinRequiredSpeedMetersPerSecond => MinRequiredSpeedKilometersPerHour / 3.6;

    public double MaxRequiredSpeedMetersPerSecond => MaxRequiredSpeedKilometersPerHour / 3.6;

    /// <summary>
    /// Read from the requirement balance policy on each access rather than stored on the profile.
    /// </summary>
    public bool HasPassengerCapacityRequirement =>
        AircraftCategoryRequirementBalance.GetPolicy(Category).RoleRequirement == AircraftCategoryRoleRequirement.PassengerCabin;

    /// <summary>
    /// Floors minimum payload divided by mass per passenger: 5,100 kg at the default 250 kg gives
    /// 20.4, so 20 seats. Without a cabin requirement it returns 0 before checking the argument at
    /// all. The 1e-9 threshold rejects zero and negative values, which would otherwise divide by
    /// zero or give negative counts.
    /// </summary>
    public int GetMinimumPassengerCapacity(double kilogramsPerPassenger = 250d)
    {
        if (!HasPassengerCapacityRequirement)
        {
            return 0;
        }

        Numeric.ThrowIfNotFinite(kilogramsPerPassenger, nameof(kilogramsPerPassenger));
        if (kilogramsPerPassenger <= 1e-9)
        {
            throw new ArgumentOutOfRangeException(nameof(kilogramsPerPassenger), "Kilograms per passenger must be greater than zero.");
        }

        return (int)System.Math.Floor(MinRequiredPayloadKilograms / kilogramsPerPassenger);
    }

    public int GetMaximumPassengerCapacity(double kilogramsPerPassenger = 250d)
    {
        if (!HasPassengerCapacityRequirement)
        {
            return 0;
        }

        Numeric.ThrowIfNotFinite(kilogramsPerPassenger, nameof(kilogramsPerPassenger));
        if (kilogramsPerPassenger <= 1e-9)
        {
            throw new ArgumentOutOfRangeException(nameof(kilogramsPerPassenger), "Kilograms per passenger must be greater than zero.");
        }

        // Taking the Max keeps the maximum seat count from falling below the minimum. Because
        // Validate orders the payload pair and the divisor is positive, the floor of the larger
        // payload is already at least the minimum. Example: 5,100 to 12,400 kg at 250 kg gives 20
        // to 49 seats.
        int minimumCapacity = GetMinimumPassengerCapacity(kilogramsPerPassenger);
        int maximumCapacity = (int)System.Math.Floor(MaxRequiredPayloadKilograms / kilogramsPerPassenger);
        return System.Math.Max(minimumCapacity, maximumCapacity);
    }

    /// <summary>
    /// Properties are get-only, so calling this again after construction gives the same outcome.
    /// The modifiers only need to be finite and may be negative. The fuel multiplier must be
    /// strictly positive.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            throw new ArgumentException("Display name cannot be empty.", nameof(DisplayName));
        }

        // Requires at least one crew member and allows MinCrew equal to MaxCrew.
        if (MinCrew < 1 || MaxCrew < MinCrew)
        {
            throw new ArgumentOutOfRangeException(nameof(MinCrew), "Crew range is invalid.");
        }

        ValidateRange(MinMaximumWeightKilograms, MaxMaximumWeightKilograms, nameof(MinMaximumWeightKilograms), nameof(MaxMaximumWeightKilograms));
        ValidateRange(MinRequiredSpeedKilometersPerHour, MaxRequiredSpeedKilometersPerHour, nameof(MinRequiredSpeedKilometersPerHour), nameof(MaxRequiredSpeedKilometersPerHour));
        ValidateRange(MinRequiredRangeKilometers, MaxRequiredRangeKilometers, nameof(MinRequiredRangeKilometers), nameof(MaxRequiredRangeKilometers));
        ValidateRange(MinRequiredPayloadKilograms, MaxRequiredPayloadKilograms, nameof(MinRequiredPayloadKilograms), nameof(MaxRequiredPayloadKilograms));
        ValidateRange(MinRequiredManeuverability, MaxRequiredManeuverability, nameof(MinRequiredManeuverability), nameof(MaxRequiredManeuverability));
        Numeric.ThrowIfNotFinite(WeightModifierKilograms, nameof(WeightModifierKilograms));
        Numeric.ThrowIfNotFinite(SpeedModifierMetersPerSecond, nameof(SpeedModifierMetersPerSecond));
        Numeric.ThrowIfNotFinite(ReliabilityModifierDelta, nameof(ReliabilityModifierDelta));
        Numeric.ThrowIfNotFinite(FuelConsumptionMultiplier, nameof(FuelConsumptionMultiplier));
        if (FuelConsumptionMultiplier <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(FuelConsumptionMultiplier), "Fuel consumption multiplier must be greater than zero.");
        }
    }

    /// <summary>
    /// Finiteness is checked first because NaN fails every comparison and would slip past both of
    /// the checks below. Only the minimum is tested against zero, since an ordered maximum is then
    /// non-negative too. Equal bounds are allowed, for example 0 and 0.
    /// </summary>
    private static void ValidateRange(double minValue, double maxValue, string minName, string maxName)
    {
        Numeric.ThrowIfNotFinite(minValue, minName);
        Numeric.ThrowIfNotFinite(maxValue, maxName);
        if (minValue < 0d)
        {
            throw new ArgumentOutOfRangeException(minName, minName + " must be >= 0.");
        }

        if (maxValue < minValue)
        {
            throw new ArgumentException(minName + " must be less than or equal to " + maxName + ".");
        }
    }
}
