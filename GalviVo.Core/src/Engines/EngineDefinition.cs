/*
 * Describes one engine model as init-only tuning constants with defaults, from which output, fuel
 * use, weight, cost and production effort are derived elsewhere. Object initialization runs no
 * checks, so a definition with bad values stays usable until Validate is called. Validate throws
 * on the first blank name field, then passes every numeric constant through
 * Numeric.ThrowIfNegative, and finally requires AvailableFromYear to be at least 1.
 */
namespace GalviVo.Core.Engines;

public sealed class EngineDefinition
{
    public string Id { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// EngineFuelFlowCalculator branches on this value: Turbojet and Turbofan take the jet path,
    /// while Piston, Inline, V and Radial take the shaft path. Any other value makes that
    /// calculation throw.
    /// </summary>
    public EngineType EngineType { get; init; }

    public double BaseVolumetricEfficiency { get; init; } = 0.85;

    public double BasePowerPerLiterKilowatts { get; init; } = 35.0;

    public double BaseJetThrustPerSquareMeterNewtons { get; init; } = 95000.0;

    public double PropFuelConsumptionPerKilowattHour { get; init; } = 0.24;

    public double JetFuelConsumptionPerKiloNewtonHour { get; init; } = 72.0;

    public double BaseReliability { get; init; } = 0.84;

    public double BaseWeightKilograms { get; init; } = 200.0;

    public double WeightPerDisplacementLiter { get; init; } = 11.0;

    public double WeightPerTurbineSquareMeter { get; init; } = 360.0;

    public double BaseCost { get; init; } = 25000.0;

    public double CostPerOutputUnit { get; init; } = 90.0;

    public double BaseProductionManDays { get; init; } = 52.0;

    public double ComplexityFactor { get; init; } = 1.0;

    public int AvailableFromYear { get; init; } = 1;

    public void Validate()
    {
        // IsNullOrWhiteSpace rejects null, empty and whitespace-only text alike, so an Id made
        // only of spaces fails here just as a missing one does.
        if (string.IsNullOrWhiteSpace(Id))
        {
            throw new ArgumentException(
                "Engine definition id cannot be empty.",
                nameof(Id));
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            throw new ArgumentException(
                "Engine definition display name cannot be empty.",
                nameof(DisplayName));
        }

        // Math here resolves to the GalviVo.Core.Math namespace, which is found through the
        // enclosing GalviVo.Core namespace before System.Math is considered.
        Math.Numeric.ThrowIfNegative(
            BaseVolumetricEfficiency,
            nameof(BaseVolumetricEfficiency));

        Math.Numeric.ThrowIfNegative(
            BasePowerPerLiterKilowatts,
            nameof(BasePowerPerLiterKilowatts));

        Math.Numeric.ThrowIfNegative(
            BaseJetThrustPerSquareMeterNewtons,
            nameof(BaseJetThrustPerSquareMeterNewtons));

        Math.Numeric.ThrowIfNegative(
            PropFuelConsumptionPerKilowattHour,
            nameof(PropFuelConsumptionPerKilowattHour));

        Math.Numeric.ThrowIfNegative(
            JetFuelConsumptionPerKiloNewtonHour,
            nameof(JetFuelConsumptionPerKiloNewtonHour));

        Math.Numeric.ThrowIfNegative(BaseReliability, nameof(BaseReliability));
        Math.Numeric.ThrowIfNegative(BaseWeightKilograms, nameof(BaseWeightKilograms));

        Math.Numeric.ThrowIfNegative(
            WeightPerDisplacementLiter,
            nameof(WeightPerDisplacementLiter));

        Math.Numeric.ThrowIfNegative(
            WeightPerTurbineSquareMeter,
            nameof(WeightPerTurbineSquareMeter));

        Math.Numeric.ThrowIfNegative(BaseCost, nameof(BaseCost));
        Math.Numeric.ThrowIfNegative(CostPerOutputUnit, nameof(CostPerOutputUnit));

        Math.Numeric.ThrowIfNegative(
            BaseProductionManDays,
            nameof(BaseProductionManDays));

        Math.Numeric.ThrowIfNegative(ComplexityFactor, nameof(ComplexityFactor));

        // Years count from 1, so 0 or any negative year is rejected while the default of 1 passes.
        if (AvailableFromYear < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(AvailableFromYear),
                "Available-from year must be greater than or equal to 1.");
        }
    }
}
