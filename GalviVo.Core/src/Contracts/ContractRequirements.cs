/*
 * Describes what a contract demands of an aircraft: optional performance limits, lifecycle and
 * support terms, and an optional economic snapshot that fixes the allowed operating cost.
 * Properties are set through init. WithEconomics returns a validated copy that carries a snapshot
 * and the cost limit derived from it. Validate checks the snapshot against that limit, runs
 * lifecycle checks when a lifecycle model version is set, requires at least one counted
 * requirement, and range-checks each optional limit that is present.
 */
using System;
using GalviVo.Core.Categories;
using GalviVo.Core.Math;

namespace GalviVo.Core.Contracts;

public sealed class ContractRequirements
{
    /// <summary>
    /// This is a backing field rather than an auto-property so that WithEconomics can replace the
    /// snapshot on a clone, which an init accessor cannot do after construction.
    /// </summary>
    private ContractEconomicSnapshot? _economicSnapshot;

    public ContractEconomicSnapshot? EconomicSnapshot
    {
        get => _economicSnapshot;
        init => _economicSnapshot = value;
    }

    /// <summary>
    /// Reads 0 when no snapshot is attached, and DefinedRequirementCount treats that as having no
    /// pricing model.
    /// </summary>
    public int PricingModelVersion => EconomicSnapshot?.ModelVersion ?? 0;

    /// <summary>
    /// Holds the per-unit cost ceiling. It is written either by the MaximumOperatingCostPerUnit
    /// init accessor or by WithEconomics.
    /// </summary>
    private double _maximumOperatingCostPerUnit;

    /// <summary>
    /// MemberwiseClone copies every field, so the original instance stays unchanged. The limit is
    /// the hourly allowance times the minimum life: 50 per hour over 2000 hours gives 100000, and
    /// MaximumOperationCostPerHour turns that back into 50, so Validate's comparison passes.
    /// Validate runs before the copy is returned, so a clone with LifecycleModelVersion at or below
    /// 0 throws.
    /// </summary>
    public ContractRequirements WithEconomics(ContractEconomicSnapshot economic)
    {
        var result = (ContractRequirements)MemberwiseClone();
        result._economicSnapshot = economic;
        result._maximumOperatingCostPerUnit = economic.AllowedOperationCostPerHour * MinimumExpectedLifeHours;
        result.Validate();
        return result;
    }

    /// <summary>
    /// Converts the unit limit back into an hourly rate. With no positive minimum life it reports
    /// 0, so a snapshot with a nonzero allowance then fails Validate.
    /// </summary>
    public double MaximumOperationCostPerHour =>
        MinimumExpectedLifeHours > 0
            ? MaximumOperatingCostPerUnit / MinimumExpectedLifeHours
            : 0;

    public ProcurementPreference ProcurementPreference { get; init; }

    public int LifecycleModelVersion { get; init; }

    public double MinimumExpectedLifeHours { get; init; }

    public int MaximumServiceIntervalHours { get; init; } = 1000;

    public int MinimumSupportMonths { get; init; } = 120;

    public double UtilizationHoursPerMonth { get; init; } = 100;

    public double AverageFlightHours { get; init; } = 2;

    public string OperatingProfileId { get; init; } = "civil";

    /// <summary>
    /// Mirrors MaximumServiceIntervalHours and has no value of its own.
    /// </summary>
    public int MinimumServiceIntervalHours => MaximumServiceIntervalHours;

    public double MaximumOperatingCostPerUnit
    {
        get => _maximumOperatingCostPerUnit;
        init => _maximumOperatingCostPerUnit = value;
    }

    public int MaintenanceModelVersion { get; init; } = 2;

    public AircraftCategory? RequiredCategory { get; init; }

    public double? MinimumReliability { get; init; }

    public double? MaximumTotalWeightKilograms { get; init; }

    public double? MinimumRangeKilometers { get; init; }

    public ContractSpeedRequirement? MinimumSpeed { get; init; }

    public double? MinimumPayloadKilograms { get; init; }

    public double? MinimumManeuverability { get; init; }

    public int? MinimumCrew { get; init; }

    public double? MaximumRequiredRunwayLengthMeters { get; init; }

    public double? MaximumFuelConsumptionKilogramsPerHour { get; init; }

    /// <summary>
    /// Counts each optional limit that is set. A positive LifecycleModelVersion adds 3 for the
    /// lifecycle terms, plus 1 more when there is a pricing model or the preference is
    /// WholeLifeCost. For example, lifecycle version 1, no snapshot, another preference and only a
    /// minimum range give 3 + 0 + 1 = 4. RequiredCategory is never counted.
    /// </summary>
    public int DefinedRequirementCount =>
        CountIfDefined(MinimumReliability.HasValue) +
        (LifecycleModelVersion <= 0
            ? 0
            : 3 + (PricingModelVersion <= 0 && ProcurementPreference != ProcurementPreference.WholeLifeCost ? 0 : 1)) +
        CountIfDefined(MaximumTotalWeightKilograms.HasValue) +
        CountIfDefined(MinimumRangeKilometers.HasValue) +
        CountIfDefined(MinimumSpeed.HasValue) +
        CountIfDefined(MinimumPayloadKilograms.HasValue) +
        CountIfDefined(MinimumManeuverability.HasValue) +
        CountIfDefined(MinimumCrew.HasValue) +
        CountIfDefined(MaximumRequiredRunwayLengthMeters.HasValue) +
        CountIfDefined(MaximumFuelConsumptionKilogramsPerHour.HasValue);

    public void Validate()
    {
        // A snapshot is accepted only alongside a positive LifecycleModelVersion, and the derived
        // hourly limit must match its allowance within 1e-6.
        var economic = EconomicSnapshot;
        if (economic is not null)
        {
            economic.Validate();
            if (LifecycleModelVersion <= 0 || System.Math.Abs(MaximumOperationCostPerHour - economic.AllowedOperationCostPerHour) > 1e-6)
                throw new InvalidOperationException("Contract operating limit differs from its economic snapshot.");
        }

        // Only maintenance model 2 is accepted.
        if (MaintenanceModelVersion != 2)
            throw new ArgumentOutOfRangeException(nameof(MaintenanceModelVersion));

        if (LifecycleModelVersion > 0)
            LifecycleContractPolicy.Validate(
                MinimumExpectedLifeHours,
                MaximumServiceIntervalHours,
                MinimumSupportMonths,
                UtilizationHoursPerMonth,
                AverageFlightHours,
                OperatingProfileId,
                MaximumOperatingCostPerUnit);

        // This runs after the lifecycle checks, so a contract whose only terms are lifecycle ones
        // still passes with a count of at least 3.
        if (DefinedRequirementCount == 0)
            throw new InvalidOperationException("Contract must define at least one required parameter.");

        // The returned profile is discarded; only the catalog lookup for the category is wanted
        // here.
        if (RequiredCategory.HasValue)
            _ = AircraftCategoryCatalog.GetProfile(RequiredCategory.Value);

        if (MinimumReliability.HasValue)
        {
            Numeric.ThrowIfNotFinite(MinimumReliability.Value, nameof(MinimumReliability));
            if (MinimumReliability.Value is < 0 or > 1)
                throw new ArgumentOutOfRangeException(nameof(MinimumReliability),
                    "Minimum reliability must be within [0, 1].");
        }

        if (MaximumTotalWeightKilograms.HasValue)
        {
            Numeric.ThrowIfNotFinite(MaximumTotalWeightKilograms.Value, nameof(MaximumTotalWeightKilograms));
            if (MaximumTotalWeightKilograms.Value <= 0)
                throw new ArgumentOutOfRangeException(nameof(MaximumTotalWeightKilograms),
                    "Maximum total weight must be greater than zero.");
        }

        if (MinimumRangeKilometers.HasValue)
        {
            Numeric.ThrowIfNotFinite(MinimumRangeKilometers.Value, nameof(MinimumRangeKilometers));
            if (MinimumRangeKilometers.Value <= 0)
                throw new ArgumentOutOfRangeException(nameof(MinimumRangeKilometers),
                    "Minimum range must be greater than zero.");
        }

        // Altitude and speed rules are checked by ContractSpeedRequirement.Validate.
        MinimumSpeed?.Validate();

        if (MinimumPayloadKilograms.HasValue)
        {
            Numeric.ThrowIfNotFinite(MinimumPayloadKilograms.Value, nameof(MinimumPayloadKilograms));
            // A zero payload is allowed, unlike the weight, range, runway and fuel limits, which
            // must be strictly positive.
            if (MinimumPayloadKilograms.Value < 0)
                throw new ArgumentOutOfRangeException(nameof(MinimumPayloadKilograms),
                    "Minimum payload must be greater than or equal to zero.");
        }

        if (MinimumManeuverability.HasValue)
        {
            Numeric.ThrowIfNotFinite(MinimumManeuverability.Value, nameof(MinimumManeuverability));
            if (MinimumManeuverability.Value is < 0 or > 100)
                throw new ArgumentOutOfRangeException(nameof(MinimumManeuverability),
                    "Minimum maneuverability must be within [0, 100].");
        }

        // Crew is an integer, so no finiteness check applies.
        if (MinimumCrew.HasValue && MinimumCrew.Value < 1)
            throw new ArgumentOutOfRangeException(nameof(MinimumCrew),
                "Minimum crew must be greater than or equal to 1.");

        if (MaximumRequiredRunwayLengthMeters.HasValue)
        {
            Numeric.ThrowIfNotFinite(
                MaximumRequiredRunwayLengthMeters.Value,
                nameof(MaximumRequiredRunwayLengthMeters));
            if (MaximumRequiredRunwayLengthMeters.Value <= 0)
                throw new ArgumentOutOfRangeException(
                    nameof(MaximumRequiredRunwayLengthMeters),
                    "Maximum runway length must be greater than zero.");
        }

        if (MaximumFuelConsumptionKilogramsPerHour.HasValue)
        {
            Numeric.ThrowIfNotFinite(
                MaximumFuelConsumptionKilogramsPerHour.Value,
                nameof(MaximumFuelConsumptionKilogramsPerHour));
            if (MaximumFuelConsumptionKilogramsPerHour.Value <= 0)
                throw new ArgumentOutOfRangeException(
                    nameof(MaximumFuelConsumptionKilogramsPerHour),
                    "Maximum fuel consumption must be greater than zero.");
        }
    }

    private static int CountIfDefined(bool isDefined) => isDefined ? 1 : 0;
}
