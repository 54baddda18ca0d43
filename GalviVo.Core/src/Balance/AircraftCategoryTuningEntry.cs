using GalviVo.Core.Categories;

namespace GalviVo.Core.Balance;

/// <summary>Represents one aircraft-category tuning row.</summary>
/// <param name="Category">Aircraft category targeted by the tuning entry.</param>
/// <param name="DisplayName">English display name for the category.</param>
/// <param name="MinCrew">Inclusive minimum crew size.</param>
/// <param name="MaxCrew">Inclusive maximum crew size.</param>
/// <param name="MinMaximumWeightKilograms">Inclusive minimum maximum weight.</param>
/// <param name="MaxMaximumWeightKilograms">Inclusive maximum maximum weight.</param>
/// <param name="MinRequiredSpeedKilometersPerHour">Minimum cruise speed in km/h.</param>
/// <param name="MaxRequiredSpeedKilometersPerHour">Maximum cruise speed in km/h.</param>
/// <param name="MinRequiredRangeKilometers">Minimum range in kilometers.</param>
/// <param name="MaxRequiredRangeKilometers">Maximum range in kilometers.</param>
/// <param name="MinRequiredPayloadKilograms">Minimum payload in kilograms.</param>
/// <param name="MaxRequiredPayloadKilograms">Maximum payload in kilograms.</param>
/// <param name="WeightModifierKilograms">Additive structural weight modifier in kilograms.</param>
/// <param name="SpeedModifierMetersPerSecond">Additive cruise-speed modifier in meters per second.</param>
/// <param name="ReliabilityModifierDelta">Additive reliability modifier.</param>
/// <param name="FuelConsumptionMultiplier">Fuel consumption multiplier.</param>
public readonly record struct AircraftCategoryTuningEntry(
    AircraftCategory Category,
    string DisplayName,
    int MinCrew,
    int MaxCrew,
    double MinMaximumWeightKilograms,
    double MaxMaximumWeightKilograms,
    double MinRequiredSpeedKilometersPerHour,
    double MaxRequiredSpeedKilometersPerHour,
    double MinRequiredRangeKilometers,
    double MaxRequiredRangeKilometers,
    double MinRequiredPayloadKilograms,
    double MaxRequiredPayloadKilograms,
    double WeightModifierKilograms,
    double SpeedModifierMetersPerSecond,
    double ReliabilityModifierDelta,
    double FuelConsumptionMultiplier)
{
    /// <summary>Converts this entry into the richer category profile shape.</summary>
    /// <returns>The equivalent category profile, with zero and one as its two trailing values.</returns>
    public AircraftCategoryProfile ToProfile()
    {
        // Every argument here is passed by position, and all but the first four are doubles.
        // Swapping any two of them, such as a minimum and maximum pair or two modifiers, still
        // compiles and silently corrupts the profile. Keep this order exactly matched to the
        // profile constructor. Nothing checks that each minimum is at most its maximum or that
        // crew counts are non-negative; values pass through as given. The two trailing values are
        // fixed at zero and one for every entry, so no tuning row can change them.
        return new AircraftCategoryProfile(
            Category,
            DisplayName,
            MinCrew,
            MaxCrew,
            MinMaximumWeightKilograms,
            MaxMaximumWeightKilograms,
            MinRequiredSpeedKilometersPerHour,
            MaxRequiredSpeedKilometersPerHour,
            MinRequiredRangeKilometers,
            MaxRequiredRangeKilometers,
            MinRequiredPayloadKilograms,
            MaxRequiredPayloadKilograms,
            WeightModifierKilograms,
            SpeedModifierMetersPerSecond,
            ReliabilityModifierDelta,
            FuelConsumptionMultiplier,
            0d,
            1d);
    }
}
