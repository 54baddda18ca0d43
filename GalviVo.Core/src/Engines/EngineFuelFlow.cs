/*
 * Splits an engine's full-load fuel flow at one altitude into a baseline burned at any load and a
 * variable part that grows linearly with load. Calculate reads that altitude's point from the
 * engine's performance report, which must hold an entry for that exact altitude. It then picks the
 * baseline rule by engine type and returns both parts with their total.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Engines;

public sealed record EngineFuelFlowReport(
    double FullLoadKilogramsPerHour,
    double BaselineKilogramsPerHour,
    double VariableKilogramsPerHour,
    double TotalKilogramsPerHour,
    double LoadFraction,
    double InternalLossKilowatts);

public static class EngineFuelFlowCalculator
{
    public static EngineFuelFlowReport Calculate(
        Engine engine,
        double altitudeMeters,
        double load)
    {
        if (engine is null)
            throw new ArgumentNullException(nameof(engine));

        // The finite check has to come first because NaN fails both comparisons below and would
        // otherwise slip past the range test.
        Numeric.ThrowIfNotFinite(load, nameof(load));

        if (load < 0.0 || load > 1.0)
            throw new ArgumentOutOfRangeException(nameof(load), "Load must be within [0, 1].");

        Numeric.ThrowIfNegative(altitudeMeters, nameof(altitudeMeters));

        var performance = engine.Performance.GetPerformanceAtAltitude(altitudeMeters);

        Numeric.ThrowIfNegative(performance.Output, nameof(performance.Output));
        Numeric.ThrowIfNegative(
            performance.FuelConsumptionKilogramsPerHour,
            nameof(performance.FuelConsumptionKilogramsPerHour));

        var fullLoadFuel = performance.FuelConsumptionKilogramsPerHour;
        var definition = engine.Definition;

        double baseline;
        double internalLoss;

        if (definition.EngineType is EngineType.Turbojet or EngineType.Turbofan)
        {
            // With an afterburner, the full-load figure is scaled by 0.80/1.20 to remove the
            // afterburner share, but the variable part below still uses the unreduced figure. For
            // example, 1200 kg/h gives 800, and a turbojet baseline is then 800 × 0.18 = 144. At
            // load 0.5 the variable part is (1200 − 144) × 0.5 = 528, for a total of 672.
            var fuelForPropulsion = engine.Parameters.HasAfterburner
                ? fullLoadFuel * 0.80 / 1.20
                : fullLoadFuel;

            var gasGeneratorFraction = definition.EngineType == EngineType.Turbojet
                ? 0.18
                : 0.12;

            baseline = fuelForPropulsion * gasGeneratorFraction;
            internalLoss = 0.0;
        }
        else
        {
            var engineFactor = engine.Definition.EngineType switch
            {
                EngineType.Piston or EngineType.Inline => 1.00,
                EngineType.V => 1.04,
                EngineType.Radial => 1.12,
                _ => throw new ArgumentOutOfRangeException(
                    nameof(engine),
                    "Unsupported engine construction.")
            };

            Numeric.ThrowIfNegative(
                engine.Parameters.MaximumSpeed,
                nameof(engine.Parameters.MaximumSpeed));

            Numeric.ThrowIfNegative(
                engine.Parameters.DisplacementLiters,
                nameof(engine.Parameters.DisplacementLiters));

            var maximumSpeed = engine.Parameters.MaximumSpeed;
            var speedRatio = maximumSpeed / 2400.0;

            // For an inline engine with the default speed of 2500 and 12 litres, speedRatio ≈
            // 1.0417 and the bracket ≈ 124236. Multiplying by 1.00 × 0.012 × (2500/120 ≈ 20.83)
            // and dividing by 1000 gives about 31.06 kW.
            internalLoss =
                (
                    60000.0
                    + 20000.0 * speedRatio
                    + 40000.0 * speedRatio * speedRatio
                )
                *
                engineFactor
                *
                (engine.Parameters.DisplacementLiters / 1000.0)
                *
                (maximumSpeed / 120.0)
                /
                1000.0;

            Numeric.ThrowIfNotFinite(internalLoss, nameof(internalLoss));

            // This equals internalLoss / (internalLoss + Output), so 31.06 kW of loss against an
            // Output of 300 makes the baseline about 9.4 % of full-load fuel. A zero loss skips
            // the division and leaves no baseline.
            var usefulToInternalRatio =
                internalLoss > 0.0
                    ? 1.0 / (1.0 + performance.Output / internalLoss)
                    : 0.0;

            baseline = fullLoadFuel * usefulToInternalRatio;
        }

        var variable = (fullLoadFuel - baseline) * load;

        return new EngineFuelFlowReport(
            fullLoadFuel,
            baseline,
            variable,
            load == 1.0 ? fullLoadFuel : baseline + variable,
            load,
            internalLoss);
    }
}
