/*
 * Holds a government contract's required aircraft performance and lifecycle terms, with an
 * optional economic snapshot that fixes pricing. WithEconomics attaches a snapshot and derives the
 * total operating-cost ceiling from it, so that Validate's consistency check holds.
 * AsCivilRequirements maps the values onto the civil ContractRequirements type. Validate checks
 * snapshot consistency, checks lifecycle terms when a lifecycle model version is set, looks up the
 * category and range-checks the numeric limits.
 */
using System;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Math;

namespace GalviVo.Core.GovernmentContracts;

public sealed class GovernmentContractRequirements
{
    /// <summary>
    /// These backing fields let WithEconomics overwrite init-only values on a clone.
    /// </summary>
    private ContractEconomicSnapshot? _economicSnapshot;
    private double _maximumOperatingCostPerUnit;

    public ContractEconomicSnapshot? EconomicSnapshot { get => _economicSnapshot; init => _economicSnapshot = value; }
    /// <summary>
    /// Returns 0 when no snapshot is attached.
    /// </summary>
    public int PricingModelVersion => EconomicSnapshot?.ModelVersion ?? 0;
    public GovernmentContractRequirements WithEconomics(ContractEconomicSnapshot economic)
    {
        // MemberwiseClone makes a shallow copy. The original keeps its own snapshot, and reference
        // members such as OperatingProfileId are shared rather than copied.
        var value = (GovernmentContractRequirements)MemberwiseClone();
        value._economicSnapshot = economic;
        // The ceiling is the per-hour allowance times the required life. For example, 50 per hour
        // over 2000 hours gives 100000, which MaximumOperationCostPerHour turns back into 50.
        value._maximumOperatingCostPerUnit = economic.AllowedOperationCostPerHour * MinimumExpectedLifeHours;
        // Throws if the clone lacks a positive LifecycleModelVersion, because a snapshot requires
        // one.
        value.Validate();
        return value;
    }
    /// <summary>
    /// Mirrors the mapping in the pricing service but keeps the economic snapshot.
    /// </summary>
    public ContractRequirements AsCivilRequirements() =>
        new()
        {
            EconomicSnapshot = EconomicSnapshot,
            RequiredCategory = RequiredAircraftType,
            LifecycleModelVersion = LifecycleModelVersion,
            MinimumExpectedLifeHours = MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = MaximumServiceIntervalHours,
            MinimumSupportMonths = MinimumSupportMonths,
            UtilizationHoursPerMonth = UtilizationHoursPerMonth,
            AverageFlightHours = AverageFlightHours,
            OperatingProfileId = OperatingProfileId,
            ProcurementPreference = ProcurementPreference,
            MaximumOperatingCostPerUnit = MaximumOperatingCostPerUnit,
            MinimumReliability = MinimumReliability,
            MinimumRangeKilometers = MinimumRangeKilometers,
            MinimumSpeed = new ContractSpeedRequirement(
                SpeedAltitudeBand.ToAltitudeMeters(),
                MinimumMaximumSpeedMetersPerSecond),
            MinimumPayloadKilograms = MinimumPayloadKilograms,
            MinimumManeuverability = MinimumManeuverability,
            MinimumCrew = MinimumCrewSize,
            MaximumRequiredRunwayLengthMeters = MaximumRequiredRunwayLengthMeters,
        };

    /// <summary>
    /// Zero life hours give 0 instead of dividing by zero. With a snapshot attached, that fails
    /// Validate unless the snapshot allows about 0 per hour.
    /// </summary>
    public double MaximumOperationCostPerHour =>
        MinimumExpectedLifeHours <= 0
            ? 0d
            : MaximumOperatingCostPerUnit / MinimumExpectedLifeHours;

    public int LifecycleModelVersion { get; init; }

    public double MinimumExpectedLifeHours { get; init; }
    public int MaximumServiceIntervalHours { get; init; } = 1000;
    /// <summary>
    /// Returns the maximum interval unchanged, so both names read the same value.
    /// </summary>
    public int MinimumServiceIntervalHours => MaximumServiceIntervalHours;
    public int MinimumSupportMonths { get; init; } = 120;
    public double UtilizationHoursPerMonth { get; init; } = 100d;
    public double AverageFlightHours { get; init; } = 2d;
    public string OperatingProfileId { get; init; } = "civil";
    public GovernmentContractSpeedAltitudeBand SpeedAltitudeBand { get; init; } =
        GovernmentContractSpeedAltitudeBand.Medium;
    public ProcurementPreference ProcurementPreference { get; init; }
    public double MaximumOperatingCostPerUnit
    {
        get => _maximumOperatingCostPerUnit;
        init => _maximumOperatingCostPerUnit = value;
    }

    public AircraftCategory RequiredAircraftType { get; init; }
    public double MinimumMaximumSpeedMetersPerSecond { get; init; }
    public double MinimumRangeKilometers { get; init; }
    public double MinimumPayloadKilograms { get; init; }
    public double MinimumReliability { get; init; }
    public double MinimumManeuverability { get; init; }
    public int MinimumCrewSize { get; init; }
    public double MaximumRequiredRunwayLengthMeters { get; init; }
    public void Validate()
    {
        // A snapshot is accepted only with a positive lifecycle model version and a per-hour limit
        // within 1e-6 of the snapshot's allowance.
        if (EconomicSnapshot is not null)
        {
            EconomicSnapshot.Validate();
            if (LifecycleModelVersion <= 0 ||
                System.Math.Abs(MaximumOperationCostPerHour - EconomicSnapshot.AllowedOperationCostPerHour) > 1e-6)
                throw new InvalidOperationException(
                    "Government operating limit differs from its economic snapshot.");
        }
        if (LifecycleModelVersion > 0)
            LifecycleContractPolicy.Validate(
                MinimumExpectedLifeHours,
                MaximumServiceIntervalHours,
                MinimumSupportMonths,
                UtilizationHoursPerMonth,
                AverageFlightHours,
                OperatingProfileId,
                MaximumOperatingCostPerUnit);
        // The returned profile is discarded; only the lookup of RequiredAircraftType is performed
        // here.
        AircraftCategoryCatalog.GetProfile(RequiredAircraftType);
        // Finiteness is checked before the ranges because NaN fails every comparison and would
        // pass the checks below.
        Numeric.ThrowIfNotFinite(MinimumMaximumSpeedMetersPerSecond, nameof(MinimumMaximumSpeedMetersPerSecond));
        Numeric.ThrowIfNotFinite(MinimumRangeKilometers, nameof(MinimumRangeKilometers));
        Numeric.ThrowIfNotFinite(MinimumPayloadKilograms, nameof(MinimumPayloadKilograms));
        Numeric.ThrowIfNotFinite(MinimumReliability, nameof(MinimumReliability));
        Numeric.ThrowIfNotFinite(MinimumManeuverability, nameof(MinimumManeuverability));
        Numeric.ThrowIfNotFinite(MaximumRequiredRunwayLengthMeters, nameof(MaximumRequiredRunwayLengthMeters));

        if (MinimumMaximumSpeedMetersPerSecond <= 0)
            throw new ArgumentOutOfRangeException(nameof(MinimumMaximumSpeedMetersPerSecond), "Minimum speed must be > 0.");
        if (MinimumRangeKilometers <= 0)
            throw new ArgumentOutOfRangeException(nameof(MinimumRangeKilometers), "Minimum range must be > 0.");
        if (MinimumPayloadKilograms < 0)
            throw new ArgumentOutOfRangeException(nameof(MinimumPayloadKilograms), "Minimum payload must be >= 0.");
        // Reliability is a fraction in [0, 1] and maneuverability is on a 0 to 100 scale. Payload
        // may be 0, but speed, range and runway length must be positive.
        if (MinimumReliability is < 0 or > 1)
            throw new ArgumentOutOfRangeException(nameof(MinimumReliability), "Minimum reliability must be within [0, 1].");
        if (MinimumManeuverability is < 0 or > 100)
            throw new ArgumentOutOfRangeException(nameof(MinimumManeuverability), "Minimum maneuverability must be within [0, 100].");
        if (MinimumCrewSize < 1)
            throw new ArgumentOutOfRangeException(nameof(MinimumCrewSize), "Minimum crew size must be >= 1.");
        if (MaximumRequiredRunwayLengthMeters <= 0)
            throw new ArgumentOutOfRangeException(nameof(MaximumRequiredRunwayLengthMeters), "Maximum runway length must be > 0.");
    }
}
