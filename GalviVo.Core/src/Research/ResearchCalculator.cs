/*
 * Prices research for engines, aircraft families and aircraft types. Each quote first derives a
 * complexity in the range 0 to 1 from the subject's parameters. It then interpolates a duration
 * factor and man-months from that complexity and scales the subject's production cost into a
 * research cost rounded to cents. Every quote is then passed through the research modifier
 * multipliers, which can stretch or shorten time and raise cost.
 */
using System;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Engines;
using GalviVo.Core.Math;

namespace GalviVo.Core.Research;

public sealed class ResearchCalculator
{
    public ResearchQuote CalculateEngineQuote(
        Engine engine,
        TypeResearchModifierPoints? modifierPoints = null)
    {
        if (engine == null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        // Complexity 0.5 gives a factor of 10 from Lerp(8, 12); a production cost of 1000 then
        // gives a research cost of 10000.00.
        var complexity = CalculateEngineComplexity(engine);
        var researchTimeMonths = Lerp(8d, 12d, complexity);
        var requiredManMonths = Lerp(30d, 80d, complexity);
        var researchCost = RoundCurrency(engine.Performance.CompleteProductionCost * researchTimeMonths);
        return ApplyResearchModifierEffects(
            new ResearchQuote(researchCost, RoundToInt(requiredManMonths), complexity),
            modifierPoints);
    }

    /// <summary>
    /// Complexity 0.5 gives a factor of 1.0; with an airframe production cost of 1000, the cost is
    /// 1000 × 4.5 × 1.0 = 4500.00.
    /// </summary>
    public ResearchQuote CalculateFamilyQuote(
        Aircraft.Aircraft aircraft,
        TypeResearchModifierPoints? modifierPoints = null)
    {
        if (aircraft == null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        double complexity = CalculateFamilyComplexity(aircraft);
        double researchTimeMonths = Lerp(0.8d, 1.2d, complexity);
        double researchCost = RoundCurrency(aircraft.Performance.AirframeCompleteProductionCost * 4.5d * researchTimeMonths);
        int requiredManMonths = RoundToInt(Lerp(40d, 80d, complexity));
        return ApplyResearchModifierEffects(
            new ResearchQuote(researchCost, requiredManMonths, complexity),
            modifierPoints);
    }

    public ResearchQuote CalculateTypeQuote(
        Aircraft.Aircraft aircraft,
        TypeResearchModifierPoints? modifierPoints = null)
    {
        if (aircraft == null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        // The first speed entry is converted from m/s to km/h; with no entries, the speed adds
        // nothing to complexity.
        var maxSpeedKmh = aircraft.Performance.MaxSpeedByAltitude.Count > 0
            ? aircraft.Performance.MaxSpeedByAltitude[0].MaxSpeedMetersPerSecond * 3.6d
            : 0d;

        var changeMagnitudeComponent = Normalize(aircraft.Development.ChangeMagnitudeScore, 0d, 8d);
        var changedParameterComponent = Normalize(aircraft.Development.ChangedParameterCount, 0d, 12d);
        var weightComponent = Normalize(aircraft.Performance.TotalWeight.Kilograms, 700d, 260000d);
        var speedComponent = Normalize(maxSpeedKmh, 110d, 2600d);

        // The weights add up to 1. For example, a change score of 4 (0.5) and 6 changed parameters
        // (0.5) at minimum weight and speed give 0.25 + 0.125 = 0.375, for a duration factor of
        // 3.325.
        double complexity = changeMagnitudeComponent * 0.5d
            + changedParameterComponent * 0.25d
            + weightComponent * 0.15d
            + speedComponent * 0.1d;
        complexity = Numeric.Clamp(complexity, 0d, 1d);

        var researchTimeMonths = Lerp(2.8d, 4.2d, complexity);
        var requiredManMonths = RoundToInt(Lerp(30d, 70d, complexity));
        var researchCost = RoundCurrency(aircraft.Performance.CompleteProductionCost * researchTimeMonths);
        var quote = new ResearchQuote(researchCost, requiredManMonths, complexity);
        // Unlike the engine and family quotes, a null argument falls back to the type definition's
        // own modifier points rather than neutral effects.
        var effectivePoints = modifierPoints ?? aircraft.TypeDefinition.ResearchModifiers;
        return ApplyResearchModifierEffects(quote, effectivePoints);
    }

    /// <summary>
    /// The sum is clamped to 1. A turbofan starts at 0.7, so extra features quickly saturate it.
    /// </summary>
    private static double CalculateEngineComplexity(Engine engine)
    {
        var parameters = engine.Parameters;
        var isJet = engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons;
        // A piston with 12 cylinders (0.571) and 27 litres (0.252) averages 0.412, adding about
        // 0.062 after the 0.15 weight.
        var bigness = isJet
            ? Normalize(parameters.TurbineDiameterMeters, 0.8d, 3d)
            : Numeric.Clamp((Normalize(parameters.CylinderCount, 4d, 18d) + Normalize(parameters.DisplacementLiters, 2.4d, 100d)) * 0.5d, 0d, 1d);
        var compression = isJet
            ? Normalize(parameters.CompressionRatio, 6d, 50d)
            : Normalize(parameters.CompressionRatio, 6d, 20d);
        var featureBonus = 0d;
        if (parameters.BoostType != BoostType.None)
        {
            featureBonus += 0.08d;
        }

        if (parameters.PistonInjectionType == PistonInjectionType.DirectInjection && !isJet)
        {
            featureBonus += 0.04d;
        }

        if (parameters.HasAfterburner)
        {
            featureBonus += 0.12d;
        }

        if (isJet && engine.Definition.EngineType == EngineType.Turbofan)
        {
            featureBonus += Numeric.Clamp(parameters.BypassRatio / 20d, 0d, 1d) * 0.12d;
        }

        var speedTarget = isJet ? 50000d : 2500d;
        // Only speed above the target counts; a piston at 3000 against 2500 gives 0.2.
        var speedComponent = Numeric.Clamp((parameters.MaximumSpeed / speedTarget) - 1d, 0d, 1d);

        var efficiencyComponent = Numeric.Clamp(parameters.EfficiencyOptimizationsPercent / 30d, 0d, 1d);
        var precisionComponent = Numeric.Clamp(parameters.PrecisionEngineeringLevel / 10d, 0d, 1d);
        var typeComplexity = GetEngineTypeComplexityBase(engine.Definition.EngineType);

        return Numeric.Clamp(
            typeComplexity
            + bigness * 0.15d
            + compression * 0.15d
            + featureBonus
            + speedComponent * 0.08d
            + efficiencyComponent * 0.1d
            + precisionComponent * 0.15d,
            0d,
            1d);
    }

    private static double CalculateFamilyComplexity(Aircraft.Aircraft aircraft)
    {
        var parameters = aircraft.Airframe.Parameters;
        // With no payload limit, 35% of the base structural weight is used, with a floor of 300
        // kg; for example, 2000 kg gives 700.
        double payloadKilograms = parameters.PayloadLimitKilograms
            ?? System.Math.Max(300d, aircraft.Airframe.Definition.BaseStructuralWeightKilograms * 0.35d);
        double structuralIndex = Balance.ProductionEconomyBalance.CalculateStructuralIndex(parameters.WingAreaSquareMeters, payloadKilograms, parameters.FuelAmountLiters);
        double structuralComponent = NormalizeLogarithmic(structuralIndex, 15.6d, 2000d);

        // The base plus all bonuses can reach 1.1, which the final clamp cuts back to 1.
        double complexity = 0.2d + structuralComponent * 0.5d;
        if (parameters.MaterialType == MaterialType.Composite)
        {
            complexity += 0.1d;
        }

        if (parameters.StructureType == StructureType.Monocoque)
        {
            complexity += 0.05d;
        }

        if (parameters.WingShape != WingShape.Straight)
        {
            complexity += 0.08d;
        }

        complexity += Numeric.Clamp(parameters.PrecisionEngineeringLevel / 10d, 0d, 1d) * 0.17d;
        return Numeric.Clamp(complexity, 0d, 1d);
    }

    /// <summary>
    /// The value is clamped into the range first, then compared on a log scale. 15.6 maps to 0,
    /// 2000 maps to 1, and their geometric mean, about 176.6, maps to 0.5.
    /// </summary>
    private static double NormalizeLogarithmic(double value, double minValue, double maxValue)
    {
        return Normalize(System.Math.Log(Numeric.Clamp(value, minValue, maxValue)), System.Math.Log(minValue), System.Math.Log(maxValue));
    }

    private static ResearchQuote ApplyPrecisionEngineeringDevelopmentEffects(ResearchQuote quote, int level)
    {
        var effects = PrecisionEngineeringBalance.GetEffects(level);
        double researchCost = RoundCurrency(quote.ResearchCost * effects.DevelopmentCostMultiplier);
        int researchTime = System.Math.Max(1, RoundToInt(quote.ResearchTimeMonths * effects.DevelopmentTimeMultiplier));
        return new ResearchQuote(researchCost, researchTime, quote.ComplexityNormalized);
    }

    /// <summary>
    /// Duration is rounded and kept at least 1 month; a 1.1 multiplier turns 10 into 11. Complexity
    /// passes through unchanged.
    /// </summary>
    private static ResearchQuote ApplyResearchModifierEffects(
        ResearchQuote baseQuote,
        TypeResearchModifierPoints? modifierPoints)
    {
        var effects = TypeResearchModifierCalculator.Calculate(modifierPoints);
        var adjustedResearchTimeMonths = System.Math.Max(1, RoundToInt(baseQuote.ResearchTimeMonths * effects.ResearchTimeMultiplier));
        var adjustedResearchCost = RoundCurrency(baseQuote.ResearchCost * effects.ResearchCostMultiplier);
        return new ResearchQuote(adjustedResearchCost, adjustedResearchTimeMonths, baseQuote.ComplexityNormalized);
    }

    private static double ResolveSeaLevelOutputForComplexity(Engine engine)
    {
        if (engine.Performance.AltitudePerformance.Count == 0)
        {
            return 0d;
        }

        var reference = engine.Performance.AltitudePerformance[0];
        for (var i = 0; i < engine.Performance.AltitudePerformance.Count; i++)
        {
            var point = engine.Performance.AltitudePerformance[i];
            if (System.Math.Abs(point.AltitudeMeters) <= 0.0001d)
            {
                reference = point;
                break;
            }
        }

        return engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
            ? reference.Output
            : reference.ThrustNewtons / 1000d;
    }

    private static double GetEngineTypeComplexityBase(EngineType engineType)
    {
        return engineType switch
        {
            EngineType.Piston => 0.0d,
            EngineType.Inline => 0.03d,
            EngineType.V => 0.08d,
            EngineType.Radial => 0.05d,
            EngineType.Turbojet => 0.55d,
            EngineType.Turbofan => 0.7d,
            _ => 0d,
        };
    }

    /// <summary>
    /// A zero or reversed range returns 0 instead of dividing by zero; results are clamped to the
    /// range 0 to 1.
    /// </summary>
    private static double Normalize(double value, double minValue, double maxValue)
    {
        if ((maxValue - minValue) <= 0.000000001d)
        {
            return 0d;
        }

        return Numeric.Clamp((value - minValue) / (maxValue - minValue), 0d, 1d);
    }

    private static double Lerp(double a, double b, double t)
    {
        return a + ((b - a) * t);
    }

    /// <summary>
    /// Halves round away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
    /// </summary>
    private static int RoundToInt(double value)
    {
        return (int)System.Math.Round(value, MidpointRounding.AwayFromZero);
    }

    private static double RoundCurrency(double value)
    {
        return System.Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }
}
