/*
 * Holds the mutable design choices for one engine, with defaults that together form a complete
 * layout. Clone copies all sixteen properties, and since each is a value type, the copy shares
 * nothing with its source. A new property must also be added to Clone, or copies will fall back to
 * its default. Validate checks each rule in turn and throws on the first violation, starting with
 * the service interval, which is delegated to Fleet.EngineMaintenancePolicy.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Engines;

public sealed class EngineParameters
{
    public BoostType BoostType { get; set; }
    public PistonInjectionType PistonInjectionType { get; set; } = PistonInjectionType.DirectInjection;

    /// <summary>
    /// EngineFuelFlowCalculator divides this by 1000, and the internal loss scales linearly with
    /// it.
    /// </summary>
    public double DisplacementLiters { get; set; } = 12.0;

    public int CylinderCount { get; set; } = 12;

    public double CompressionRatio { get; set; } = 12.0;

    public double OptimizationAltitudeMeters { get; set; } = 1500.0;

    public double TurbineDiameterMeters { get; set; } = 1.2;

    public double BypassRatio { get; set; } = 0.2;

    /// <summary>
    /// EngineFuelFlowCalculator compares this against 2400 to form its speed ratio. It therefore
    /// raises internal loss both through that quadratic term and through the separate MaximumSpeed
    /// / 120 factor.
    /// </summary>
    public double MaximumSpeed { get; set; } = 2500.0;

    public double CoolingEfficiency { get; set; } = 0.75;

    public int PrecisionEngineeringLevel { get; set; }

    public double EfficiencyOptimizationsPercent { get; set; }

    /// <summary>
    /// For Turbojet and Turbofan engines, EngineFuelFlowCalculator treats the full-load fuel flow
    /// as including afterburner fuel when this is set.
    /// </summary>
    public bool HasAfterburner { get; set; }

    public bool HasReverseThrust { get; set; }

    public int ServiceIntervalHours { get; set; } = 500;
    public int DurabilityLevel { get; set; }

    public EngineParameters Clone() =>
        new()
        {
            DisplacementLiters = DisplacementLiters,
            CylinderCount = CylinderCount,
            CompressionRatio = CompressionRatio,
            BoostType = BoostType,
            PistonInjectionType = PistonInjectionType,
            OptimizationAltitudeMeters = OptimizationAltitudeMeters,
            TurbineDiameterMeters = TurbineDiameterMeters,
            BypassRatio = BypassRatio,
            MaximumSpeed = MaximumSpeed,
            CoolingEfficiency = CoolingEfficiency,
            PrecisionEngineeringLevel = PrecisionEngineeringLevel,
            EfficiencyOptimizationsPercent = EfficiencyOptimizationsPercent,
            HasAfterburner = HasAfterburner,
            HasReverseThrust = HasReverseThrust,
            ServiceIntervalHours = ServiceIntervalHours,
            DurabilityLevel = DurabilityLevel
        };

    public void Validate()
    {
        Fleet.EngineMaintenancePolicy.ValidateSelectableServiceInterval(
            ServiceIntervalHours);

        // Both ends are inclusive, so 0 and 10 pass and 11 throws.
        if (DurabilityLevel is < 0 or > 10)
            throw new ArgumentOutOfRangeException(nameof(DurabilityLevel));

        Numeric.ThrowIfNegative(DisplacementLiters, nameof(DisplacementLiters));

        if (CylinderCount < 1)
            throw new ArgumentOutOfRangeException(
                nameof(CylinderCount),
                "Cylinder count must be >= 1.");

        Numeric.ThrowIfNegative(CompressionRatio, nameof(CompressionRatio));

        Numeric.ThrowIfNegative(
            OptimizationAltitudeMeters,
            nameof(OptimizationAltitudeMeters));

        Numeric.ThrowIfNegative(TurbineDiameterMeters, nameof(TurbineDiameterMeters));
        Numeric.ThrowIfNegative(BypassRatio, nameof(BypassRatio));
        Numeric.ThrowIfNegative(MaximumSpeed, nameof(MaximumSpeed));

        // Enum.IsDefined catches integers cast to PistonInjectionType that name no member, which a
        // plain assignment would accept.
        if (!Enum.IsDefined(PistonInjectionType))
            throw new ArgumentOutOfRangeException(
                nameof(PistonInjectionType),
                "Unsupported piston injection type.");

        // The value is clamped into [0, 1] and compared back with itself to within 1e-6. A value
        // such as 1.2 is clamped to 1.0, does not match, and is rejected.
        if (!Numeric.AlmostEqual(
                Numeric.Clamp(CoolingEfficiency, 0.0, 1.0),
                CoolingEfficiency,
                1e-6))
            throw new ArgumentOutOfRangeException(
                nameof(CoolingEfficiency),
                "Cooling efficiency must be within [0, 1].");

        if (PrecisionEngineeringLevel is < 0 or > 10)
            throw new ArgumentOutOfRangeException(
                nameof(PrecisionEngineeringLevel),
                "Precision engineering level must be within [0, 10].");

        // This uses the same clamp-and-compare test with a percent range, so 30 passes and 35 is
        // rejected.
        if (
            !Numeric.AlmostEqual(
                Numeric.Clamp(
                    EfficiencyOptimizationsPercent,
                    0.0,
                    30.0),
                EfficiencyOptimizationsPercent,
                1e-6)
        )
            throw new ArgumentOutOfRangeException(
                nameof(EfficiencyOptimizationsPercent),
                "Efficiency optimizations must be within [0, 30] %.");
    }
}
