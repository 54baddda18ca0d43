/*
 * Immutable value records that hold balance tuning data. Each aircraft category gets crew, weight,
 * speed, range, payload and maneuverability bounds plus modifiers, and two point types form lookup
 * tables keyed by speed and by aspect ratio. ToProfile copies a category entry into an
 * AircraftCategoryProfile, passing every field through by name. As readonly record structs, they
 * compare by value and cannot change after construction.
 */
namespace GalviVo.Core.Balance;

using GalviVo.Core.Categories;

/// <summary>
/// Paired Min/Max fields bound each quantity, and nothing here checks that min does not exceed max.
/// Units differ: the required speed bounds are in km/h, but SpeedModifierMetersPerSecond is in m/s.
/// </summary>
public readonly record struct AircraftCategoryBalanceEntry(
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
    double MinRequiredManeuverability,
    double MaxRequiredManeuverability,
    double WeightModifierKilograms,
    double SpeedModifierMetersPerSecond,
    double ReliabilityModifierDelta,
    double FuelConsumptionMultiplier)
{
    /// <summary>
    /// Named arguments map the eighteen fields one-to-one, so reordering the profile constructor's
    /// parameters cannot swap values silently.
    /// </summary>
    public AircraftCategoryProfile ToProfile()
    {
        return new AircraftCategoryProfile(
            category: Category,
            displayName: DisplayName,
            minCrew: MinCrew,
            maxCrew: MaxCrew,
            minMaximumWeightKilograms: MinMaximumWeightKilograms,
            maxMaximumWeightKilograms: MaxMaximumWeightKilograms,
            minRequiredSpeedKilometersPerHour: MinRequiredSpeedKilometersPerHour,
            maxRequiredSpeedKilometersPerHour: MaxRequiredSpeedKilometersPerHour,
            minRequiredRangeKilometers: MinRequiredRangeKilometers,
            maxRequiredRangeKilometers: MaxRequiredRangeKilometers,
            minRequiredPayloadKilograms: MinRequiredPayloadKilograms,
            maxRequiredPayloadKilograms: MaxRequiredPayloadKilograms,
            minRequiredManeuverability: MinRequiredManeuverability,
            maxRequiredManeuverability: MaxRequiredManeuverability,
            weightModifierKilograms: WeightModifierKilograms,
            speedModifierMetersPerSecond: SpeedModifierMetersPerSecond,
            reliabilityModifierDelta: ReliabilityModifierDelta,
            fuelConsumptionMultiplier: FuelConsumptionMultiplier);
    }
}

/// <summary>
/// One sample of a speed-to-weight-factor table; the order of the points and any interpolation are
/// up to the caller.
/// </summary>
public readonly record struct SpeedWeightFactorPoint(
    double SpeedKilometersPerHour,
    double WeightFactor);

/// <summary>
/// One row linking an aspect ratio to multipliers for drag, wing mass and maneuverability.
/// </summary>
public readonly record struct AspectRatioEffectPoint(
    double AspectRatio,
    double DragMultiplier,
    double WingMassMultiplier,
    double ManeuverabilityMultiplier);
