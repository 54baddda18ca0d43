/*
 * Collects the adjustable design choices for an airframe, from engine and propeller layout through
 * wing geometry, flaps, landing gear, fuel, crew and runway, as mutable properties with defaults.
 * Clone makes a separate instance carrying the same values, so a caller can try changes without
 * touching the source. Validate first hands the wing and propulsion selections to their
 * calculators, then checks numeric ranges and enum values here, throwing on the first one that
 * fails.
 */
using System;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Math;

namespace GalviVo.Core.Airframes;

public sealed class AirframeParameters
{
    public int EngineCount { get; set; } = 1;

    public EngineLayout EngineLayout { get; set; }

    public PropellerPitch PropellerPitch { get; set; }

    public int PropellerBladeCount { get; set; } = 3;

    public StructureType StructureType { get; set; }

    public MaterialType MaterialType { get; set; }

    public AircraftConstructionStandard ConstructionStandard { get; set; } = AircraftConstructionStandard.Civil;

    public WingPosition WingPosition { get; set; }

    public WingShape WingShape { get; set; }

    public WingProfileType WingProfile { get; set; }

    public bool UseModularWingProfile { get; set; }

    public double WingDesignSpeedKph { get; set; } = 350d;

    public double WingPayloadAgility { get; set; }

    public double WingProfileEfficiency { get; set; } = 50d;

    public double WingAspectRatio { get; set; } = 8.0;

    public double WingAreaSquareMeters { get; set; } = 28.0;

    public TailType TailType { get; set; }

    public FlapType FlapType { get; set; } = FlapType.Plain;

    public bool HasLeadingEdgeFlaps { get; set; }

    public bool HasBackupSystems { get; set; }

    public LandingGearType LandingGearType { get; set; }

    public double EngineCowling { get; set; } = 0.5;

    public double FuelAmountLiters { get; set; } = 800d;

    public int PrecisionEngineeringLevel { get; set; }

    public double? PayloadLimitKilograms { get; set; }

    public int CrewCount { get; set; } = 2;

    public double AerodynamicCleanlinessPercent { get; set; }

    public RunwayType RunwayType { get; set; } = RunwayType.Medium;

    /// <summary>
    /// Assigns each of the 28 properties into a new object. A property added to the class must also
    /// be added here, otherwise clones silently fall back to its default.
    /// </summary>
    public AirframeParameters Clone()
    {
        return new AirframeParameters
        {
            EngineCount = EngineCount,
            EngineLayout = EngineLayout,
            PropellerPitch = PropellerPitch,
            PropellerBladeCount = PropellerBladeCount,
            StructureType = StructureType,
            MaterialType = MaterialType,
            ConstructionStandard = ConstructionStandard,
            WingPosition = WingPosition,
            WingShape = WingShape,
            WingProfile = WingProfile,
            UseModularWingProfile = UseModularWingProfile,
            WingDesignSpeedKph = WingDesignSpeedKph,
            WingPayloadAgility = WingPayloadAgility,
            WingProfileEfficiency = WingProfileEfficiency,
            WingAspectRatio = WingAspectRatio,
            WingAreaSquareMeters = WingAreaSquareMeters,
            TailType = TailType,
            FlapType = FlapType,
            HasLeadingEdgeFlaps = HasLeadingEdgeFlaps,
            HasBackupSystems = HasBackupSystems,
            LandingGearType = LandingGearType,
            EngineCowling = EngineCowling,
            FuelAmountLiters = FuelAmountLiters,
            PrecisionEngineeringLevel = PrecisionEngineeringLevel,
            PayloadLimitKilograms = PayloadLimitKilograms,
            CrewCount = CrewCount,
            AerodynamicCleanlinessPercent = AerodynamicCleanlinessPercent,
            RunwayType = RunwayType
        };
    }

    public void Validate()
    {
        // The wing-profile and propulsion checks run before the local range checks. Every check
        // here throws rather than collecting errors, so only the first problem found is reported.
        WingProfileCalculator.ValidateInputs(this);
        GalviVo.Core.Aircraft.PropulsionInstallationCalculator.ValidateSelections(
            EngineLayout,
            PropellerPitch,
            PropellerBladeCount);

        // Bounds in these patterns are inclusive: 0 or 7 engines throw, while 1 through 6 pass.
        if (EngineCount is < 1 or > 6)
        {
            throw new ArgumentOutOfRangeException(nameof(EngineCount), "Engine count must be within [1, 6].");
        }

        if (WingAreaSquareMeters is < 1d or > 1000d)
        {
            throw new ArgumentOutOfRangeException(nameof(WingAreaSquareMeters), "Wing area must be within [1, 1000] m2.");
        }

        if (WingAspectRatio is < 1d or > 50d)
        {
            throw new ArgumentOutOfRangeException(nameof(WingAspectRatio), $"Wing aspect ratio must be within [1, 50].");
        }

        // Fuel below 40 litres is rejected, so the default of 800 passes while an empty tank of 0
        // does not.
        if (FuelAmountLiters is < 40d or > 500000d)
        {
            throw new ArgumentOutOfRangeException(nameof(FuelAmountLiters), "Fuel amount must be within [40, 500000] liters.");
        }

        if (PrecisionEngineeringLevel is < 0 or > 10)
        {
            throw new ArgumentOutOfRangeException(nameof(PrecisionEngineeringLevel), "Precision engineering level must be within [0, 10].");
        }

        // A null limit skips the check entirely, zero is accepted, and only a negative value
        // throws.
        if (PayloadLimitKilograms.HasValue && PayloadLimitKilograms.Value < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(PayloadLimitKilograms), "Payload limit must be greater than or equal to zero.");
        }

        if (CrewCount is < 1 or > 20)
        {
            throw new ArgumentOutOfRangeException(nameof(CrewCount), "Crew count must be within [1, 20].");
        }

        // The slider is checked by clamping it to [0.1, 0.9] and comparing the result with the
        // original within 1e-06. The default 0.5 stays 0.5 and passes, while 0.95 clamps to 0.9, a
        // change of 0.05, and throws.
        if (!GalviVo.Core.Math.Numeric.AlmostEqual(GalviVo.Core.Math.Numeric.Clamp(EngineCowling, 0.1, 0.9), EngineCowling, 1e-06))
        {
            throw new ArgumentOutOfRangeException(nameof(EngineCowling), "Engine cowling slider must be within [0.1, 0.9].");
        }

        // This uses the same clamp-and-compare test for the [0, 20] percent range. The default of
        // 0 sits on the lower edge and passes, while 20.5 would clamp to 20 and throw.
        if (!GalviVo.Core.Math.Numeric.AlmostEqual(GalviVo.Core.Math.Numeric.Clamp(AerodynamicCleanlinessPercent, 0d, 20d), AerodynamicCleanlinessPercent, 1e-06))
        {
            throw new ArgumentOutOfRangeException(nameof(AerodynamicCleanlinessPercent), "Aerodynamic cleanliness must be within [0, 20] %.");
        }

        // Enum.IsDefined catches integers cast into the enum type that match no named member, such
        // as (RunwayType)99, which the property setter would otherwise accept.
        if (!Enum.IsDefined(typeof(RunwayType), RunwayType))
        {
            throw new ArgumentOutOfRangeException(nameof(RunwayType), "Unsupported runway type.");
        }

        if (!Enum.IsDefined(typeof(AircraftConstructionStandard), ConstructionStandard))
        {
            throw new ArgumentOutOfRangeException(nameof(ConstructionStandard), "Unsupported construction standard.");
        }

        if (!Enum.IsDefined(typeof(WingProfileType), WingProfile))
        {
            throw new ArgumentOutOfRangeException(nameof(WingProfile), "Unsupported wing profile.");
        }
    }
}
