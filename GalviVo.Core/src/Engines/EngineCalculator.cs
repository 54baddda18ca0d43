/*
 * Computes an engine's performance report from a definition, user parameters, an atmosphere model
 * and optional technology modifiers. Calculate first validates its inputs and zeroes the bypass
 * ratio for every type except turbofan. It then derives a sea-level output: shaft power in
 * kilowatts for piston types, or thrust in newtons for turbojet and turbofan. That output is
 * scaled by technology, precision-engineering and afterburner factors and evaluated at each
 * altitude from the balance table. Weight, reliability, length, frontal area, and itemized parts
 * cost and man-days come from the same normalized parameters. The helpers keep no state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Math;
using GalviVo.Core.Physics;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Engines
{
    /// <summary>
    /// Holds no instance fields; every helper is private static and reads only its arguments, the
    /// constants below and the shared altitude array.
    /// </summary>
    public sealed class EngineCalculator : IEngineCalculator
    {
        /// <summary>
        /// Floor applied inside CalculateReliability and again in Calculate after the precision
        /// multiplier, so the reported reliability is never below 0.30.
        /// </summary>
        private const double MinimumReliability = 0.30;
        /// <summary>
        /// Cylinder bounds for piston types; Inline engines use 8 instead of this maximum, both in
        /// validation and in the cylinder power scale.
        /// </summary>
        private const int PistonCylinderMin = 2;
        private const int PistonCylinderMax = 48;
        /// <summary>
        /// Piston ranges, checked inclusively by ValidateContextualInputs before any formula runs.
        /// </summary>
        private const double PistonCompressionMin = 3.0;
        private const double PistonCompressionMax = 12.0;
        private const double PistonOptimizationMin = 0.0;
        private const double PistonOptimizationMax = 10000.0;
        private const double PistonSpeedMin = 500.0;
        private const double PistonSpeedMax = 7000.0;
        /// <summary>
        /// Jet ranges, checked inclusively; the bypass range is enforced only for turbofans.
        /// </summary>
        private const double JetCompressionMin = 5.0;
        private const double JetCompressionMax = 50.0;
        /// <summary>
        /// Turbine diameter bounds; the minimum also floors the density ratio in
        /// CalculateJetAltitudeOutputScale, and both bounds clamp the jet core diameter.
        /// </summary>
        private const double JetTurbineDiameterMinMeters = 0.05;
        private const double JetTurbineDiameterMaxMeters = 4.0;
        /// <summary>
        /// The minimum, 0.1, is also the largest cooling-efficiency gain that efficiency
        /// optimizations can give in GetCoolingEfficiencyWithOptimizations.
        /// </summary>
        private const double JetBypassRatioMin = 0.1;
        private const double JetBypassRatioMax = 20.0;
        private const double JetSpeedMin = 2000.0;
        private const double JetSpeedMax = 100000.0;
        /// <summary>
        /// Altitudes at which BuildAltitudePerformance evaluates output; the report holds one point
        /// per entry, in this order.
        /// </summary>
        private static readonly double[] EvaluationAltitudes = CoreBalance.Atmosphere.EvaluationAltitudesMeters;

        /// <summary>
        /// Null definition, parameters or atmosphere model throw ArgumentNullException; technology
        /// modifiers may be null. Steps run in a fixed order: validate, normalize bypass, compute
        /// output, then weight, reliability, costs and dimensions from the normalized parameters.
        /// </summary>
        public EnginePerformanceReport Calculate(
            EngineDefinition definition,
            EngineParameters parameters,
            IAtmosphereModel atmosphereModel,
            HistoricalCampaignTechnologyModifiers? technologyModifiers = null)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (atmosphereModel == null)
            {
                throw new ArgumentNullException(nameof(atmosphereModel));
            }

            // Self-validation of both objects runs before the type-dependent range checks, so
            // out-of-range input throws before any formula reads it.
            definition.Validate();
            parameters.Validate();
            ValidateContextualInputs(definition.EngineType, parameters);
            // From here on only effectiveParameters is read, which for non-turbofans is a clone
            // with BypassRatio set to zero.
            var effectiveParameters = NormalizeParametersForEngineType(definition.EngineType, parameters);
            // The sanitized modifiers feed every later technology multiplier, both at sea level
            // and per altitude.
            var sanitizedTech = HistoricalCampaignTechnologyModifiers.Sanitize(technologyModifiers);
            var precisionEffects = PrecisionEngineeringBalance.GetEffects(effectiveParameters.PrecisionEngineeringLevel);

            // Only Turbojet and Turbofan produce thrust; every other type, including the generic
            // Piston, is treated as producing shaft power.
            var isJet = IsJetFamily(definition.EngineType);
            var outputKind = isJet ? EngineOutputKind.ThrustNewtons : EngineOutputKind.PowerKilowatts;
            var baseSeaLevelOutput = outputKind == EngineOutputKind.PowerKilowatts
                ? CalculateSeaLevelPower(definition, effectiveParameters)
                : CalculateSeaLevelThrust(definition, effectiveParameters);

            // The technology multiplier is applied before the precision and afterburner factors,
            // and the product is kept as the fuel reference. Precision output gains and the
            // afterburner output factor therefore do not raise fuel flow through the output term.
            var engineEfficiencyMultiplier = isJet ? sanitizedTech.EnginePerformanceMultiplier : sanitizedTech.PistonEnginePerformanceMultiplier;
            var baseSeaLevelOutputForFuelConsumption = baseSeaLevelOutput * engineEfficiencyMultiplier;
            // Example: a turbojet with base thrust 20000 N, technology 1.0, precision output 1.0
            // and no afterburner reports 20000 × 0.8 = 16000 N while its fuel reference stays
            // 20000; with an afterburner it reports 24000 N.
            var seaLevelOutput = ApplyJetAfterburnerOutputFactor(baseSeaLevelOutputForFuelConsumption * precisionEffects.OutputMultiplier, outputKind, effectiveParameters);
            var altitudePerformance = BuildAltitudePerformance(
                definition,
                effectiveParameters,
                atmosphereModel,
                outputKind,
                seaLevelOutput,
                baseSeaLevelOutputForFuelConsumption,
                sanitizedTech);
            // Floored a second time because the precision reliability multiplier can push the
            // already-floored value below 0.30.
            var reliability = System.Math.Max(MinimumReliability, CalculateReliability(definition, effectiveParameters) * precisionEffects.ReliabilityMultiplier);
            // The weight formulas see the boosted seaLevelOutput. The precision-adjusted weight,
            // not the durability-scaled one, feeds the cost and man-day breakdowns.
            Mass engineWeightMass = CalculateWeight(definition, effectiveParameters, seaLevelOutput, outputKind);
            Mass adjustedEngineWeight = Mass.FromKilograms(engineWeightMass.Kilograms * precisionEffects.WeightMultiplier);
            // Durability adds 2% weight per level, e.g. level 3 turns 500 kg into 530 kg.
            Mass weight = Mass.FromKilograms(adjustedEngineWeight.Kilograms * (1.0 + effectiveParameters.DurabilityLevel * 0.02));
            ProductionBreakdown partsCostBreakdown = CalculateCostBreakdown(definition, effectiveParameters, seaLevelOutput, outputKind, adjustedEngineWeight, precisionEffects);
            ProductionBreakdown manDaysBreakdown = CalculateProductionManDaysBreakdown(definition, effectiveParameters, adjustedEngineWeight, precisionEffects);

            // Each durability level adds an item worth 3.5% of the breakdown total computed before
            // the item is appended; level 2 on a total of 10000 adds 700.
            if (effectiveParameters.DurabilityLevel > 0)
            {
                partsCostBreakdown = new ProductionBreakdown(partsCostBreakdown.Items.Concat(new[]
                {
                    new ProductionBreakdownItem($"Engine durability", partsCostBreakdown.Total * effectiveParameters.DurabilityLevel * 0.035),
                }));

                manDaysBreakdown = new ProductionBreakdown(manDaysBreakdown.Items.Concat(new[]
                {
                    new ProductionBreakdownItem($"Engine durability", manDaysBreakdown.Total * effectiveParameters.DurabilityLevel * 0.035),
                }));
            }

            // Applies to any engine type. It runs after durability, so its 6% cost and man-day
            // items use the durability-inclusive totals, and the 4% weight increase compounds on
            // the durability-scaled weight.
            if (effectiveParameters.HasReverseThrust)
            {
                weight = Mass.FromKilograms(weight.Kilograms * 1.04);
                partsCostBreakdown = new ProductionBreakdown(partsCostBreakdown.Items.Concat(new[]
                {
                    new ProductionBreakdownItem($"Reverse thrust mechanism", partsCostBreakdown.Total * 0.06),
                }));

                manDaysBreakdown = new ProductionBreakdown(manDaysBreakdown.Items.Concat(new[]
                {
                    new ProductionBreakdownItem($"Reverse thrust mechanism", manDaysBreakdown.Total * 0.06),
                }));
            }

            // Totals are read from the final breakdowns so the durability and reverse-thrust items
            // are included.
            double partsCost = partsCostBreakdown.Total;
            double productionManDays = manDaysBreakdown.Total;
            // The core diameter is computed once because both length and frontal area scale with
            // it.
            double engineCoreDiameterMeters = CalculateEngineCoreDiameterMeters(definition.EngineType, effectiveParameters);
            double engineLengthMeters = CalculateEngineLengthMeters(definition.EngineType, effectiveParameters, engineCoreDiameterMeters);
            double engineFrontalAreaSquareMeters = CalculateEngineFrontalAreaSquareMeters(effectiveParameters, engineCoreDiameterMeters);

            return new EnginePerformanceReport(
                outputKind,
                altitudePerformance,
                reliability,
                weight,
                partsCost,
                productionManDays,
                engineLengthMeters,
                engineFrontalAreaSquareMeters,
                partsCostBreakdown,
                manDaysBreakdown);
        }

        /// <summary>
        /// Factors that do not depend on altitude are computed once before the loop. At each
        /// altitude, output is sea-level output times an altitude scale, an optimization-altitude
        /// factor and a piston boost factor; the last two are 1.0 for jets. Fuel flow is derived
        /// from the fuel reference output rather than the reported output, then scaled by the
        /// afterburner, efficiency and technology factors.
        /// </summary>
        private static IReadOnlyList<EngineAltitudePerformance> BuildAltitudePerformance(
            EngineDefinition definition,
            EngineParameters parameters,
            IAtmosphereModel atmosphereModel,
            EngineOutputKind outputKind,
            double seaLevelOutput,
            double fuelReferenceSeaLevelOutput,
            HistoricalCampaignTechnologyModifiers technologyModifiers)
        {
            bool isJet = IsJetFamily(definition.EngineType);
            EngineAltitudePerformance[] points = new EngineAltitudePerformance[EvaluationAltitudes.Length];

            // Jets use the raw cooling efficiency; pistons add up to 0.1 from efficiency
            // optimizations.
            double coolingEfficiency = isJet
                ? parameters.CoolingEfficiency
                : GetCoolingEfficiencyWithOptimizations(parameters);
            // Efficiency optimizations cut fuel flow only for pistons.
            double efficiencySfcFactor = isJet
                ? 1.0
                : GetEfficiencyFuelSpecificConsumptionFactor(parameters);
            // Jets rise 1.5% per unit of compression above 5, so ratio 25 gives 1.3. Pistons fall
            // linearly from 1.0 at ratio 3 to 0.8 at ratio 12.
            double pistonCompressionSfcFactor = isJet
                ? 1.0 + System.Math.Max(0.0, parameters.CompressionRatio - 5.0) * 0.015
                : GetPistonCompressionFuelSpecificConsumptionFactor(parameters);
            // Fractional power of maximum speed relative to 50000 (jet) or 2500 (piston), clamped.
            // A piston at 2500 gives 1.0; at 5000 it gives 2^0.2 ≈ 1.149.
            double fuelSpeedFactor = isJet
                ? Numeric.Clamp(System.Math.Pow(parameters.MaximumSpeed / 50000.0, 0.24), 0.75, 1.65)
                : Numeric.Clamp(System.Math.Pow(parameters.MaximumSpeed / 2500.0, 0.2), 0.8, 1.55);
            // Applied to both families, because jet parameters also carry a BoostType.
            double boostFuelFactor = GetBoostFuelFactor(parameters.BoostType);
            // Direct injection cuts piston fuel flow by 10%; jets ignore the injection type.
            double injectionFuelFactor = !isJet && parameters.PistonInjectionType == PistonInjectionType.DirectInjection
                ? 0.9
                : 1.0;
            // Used in both fuel formulas: lower cooling efficiency raises fuel flow, e.g. cooling
            // 0.6 gives 1.04 and cooling 1.0 gives 1.0.
            double turbofanSfcPenaltyBase = 1.0 + (1.0 - coolingEfficiency) * 0.1;
            // Mirrors the afterburner output factor, 1.2 with an afterburner and 0.8 without,
            // applied once per point.
            double afterburnerFuelFlowFactor = outputKind == EngineOutputKind.ThrustNewtons ? GetJetAfterburnerFuelFlowFactor(parameters) : 1.0;

            for (int index = 0; index < EvaluationAltitudes.Length; index++)
            {
                double altitudeMeters = EvaluationAltitudes[index];
                // Queried once per altitude; the supplied model alone decides how density falls
                // with height.
                double densityRatio = atmosphereModel.GetDensityRatioAtAltitude(altitudeMeters);
                double optimizationFactor = isJet
                    ? 1.0
                    : CalculateOptimizationFactor(altitudeMeters, parameters.OptimizationAltitudeMeters, parameters.BoostType);
                // Pistons scale linearly with density. Jets raise density to an exponent between
                // 0.32 and 0.66, so they lose output more slowly; density 0.5 with exponent 0.5
                // keeps about 0.707 of sea-level thrust.
                double altitudeOutputScale = isJet
                    ? CalculateJetAltitudeOutputScale(densityRatio, definition.EngineType, parameters)
                    : densityRatio;
                double pistonBoostAltitudeFactor = isJet
                    ? 1.0
                    : CalculatePistonBoostAltitudeFactor(altitudeMeters, parameters.OptimizationAltitudeMeters, parameters.BoostType);
                // For jets this value is in newtons, because seaLevelOutput holds thrust when
                // outputKind is ThrustNewtons.
                double outputKilowatts = (seaLevelOutput * altitudeOutputScale * optimizationFactor) * pistonBoostAltitudeFactor;
                // Same scaling as the reported output, applied to the fuel reference so fuel flow
                // follows altitude without the precision or afterburner output factors.
                double fuelReferenceKilowatts = (fuelReferenceSeaLevelOutput * altitudeOutputScale * optimizationFactor) * pistonBoostAltitudeFactor;
                // Jets report their output directly as thrust; pistons convert shaft power to an
                // estimated propeller thrust.
                double thrustNewtons = outputKind == EngineOutputKind.ThrustNewtons
                    ? outputKilowatts
                    : CalculatePistonThrustNewtons(outputKilowatts, parameters);

                double fuelLitersPerHour;
                if (outputKind == EngineOutputKind.PowerKilowatts)
                {
                    // Fuel flow is power × the definition's consumption per kilowatt-hour × the
                    // factors above, plus 0.6% per cylinder above 12; 16 cylinders adds 2.4%.
                    fuelLitersPerHour = fuelReferenceKilowatts
                        * definition.PropFuelConsumptionPerKilowattHour
                        * pistonCompressionSfcFactor
                        * boostFuelFactor
                        * injectionFuelFactor
                        * turbofanSfcPenaltyBase
                        * fuelSpeedFactor
                        * (1.0 + System.Math.Max(0.0, parameters.CylinderCount - 12) * 0.006);
                }
                else
                {
                    // The turbofan correction is interpolated on a log bypass scale from the
                    // balance table; turbojets take a flat 1.2 factor instead.
                    double turbofanBypassSfcFactor = definition.EngineType == EngineType.Turbofan
                        ? CalculateTurbofanBypassSpecificFuelFactor(parameters.BypassRatio)
                        : 1.0;
                    double turbojetOverallPressureRatioSfcPenaltyFactor = definition.EngineType == EngineType.Turbojet
                        ? 1.2
                        : 1.0;
                    fuelLitersPerHour =
                        (fuelReferenceKilowatts / 1000.0)
                        * definition.JetFuelConsumptionPerKiloNewtonHour
                        * pistonCompressionSfcFactor
                        * boostFuelFactor
                        * turbofanSfcPenaltyBase
                        * turbofanBypassSfcFactor
                        * turbojetOverallPressureRatioSfcPenaltyFactor
                        * fuelSpeedFactor;
                }

                fuelLitersPerHour *= afterburnerFuelFlowFactor;
                fuelLitersPerHour *= efficiencySfcFactor;
                double fuelEfficiencyMultiplier = isJet
                    ? technologyModifiers.FuelEfficiencyMultiplier
                    : technologyModifiers.PistonFuelEfficiencyMultiplier;
                // Dividing by the fuel-efficiency multiplier means a multiplier of 1.25 cuts fuel
                // flow to 80%.
                fuelLitersPerHour /= fuelEfficiencyMultiplier;

                points[index] = new EngineAltitudePerformance(
                    altitudeMeters,
                    outputKilowatts,
                    fuelLitersPerHour,
                    thrustNewtons);
            }

            // Returned as a read-only wrapper, so callers cannot replace points in the list.
            return Array.AsReadOnly(points);
        }

        /// <summary>
        /// Thrust ≈ 0.82 × power / effective velocity, where the velocity grows with power and
        /// maximum speed and is clamped to 30–130. Example: 1000 kW at speed 2500 gives 25 + 32.7 +
        /// 22.5 ≈ 80.2, so about 10200 N.
        /// </summary>
        private static double CalculatePistonThrustNewtons(double outputKilowatts, EngineParameters parameters)
        {
            double effectiveVelocity = Numeric.Clamp(
                25.0
                + System.Math.Pow(System.Math.Max(outputKilowatts, 1.0), 0.52) * 0.9
                + System.Math.Sqrt(System.Math.Max(parameters.MaximumSpeed, 1.0)) * 0.45,
                30.0,
                130.0);

            double thrustNewtons = outputKilowatts * 1000.0 * 0.82 / System.Math.Max(effectiveVelocity, 1e-9);
            // Floored at zero so the reported thrust is never negative.
            return System.Math.Max(0.0, thrustNewtons);
        }

        /// <summary>
        /// Power is displacement × base power per liter × dimensionless factors: volumetric
        /// efficiency (base × compression × cooling, clamped 0.52–2.2), boost, arrangement,
        /// cylinder scale, speed, injection and efficiency-optimization retention. Higher cooling
        /// efficiency lowers power here, from 1.1 at 0 to 0.9 at 1.
        /// </summary>
        private static double CalculateSeaLevelPower(EngineDefinition definition, EngineParameters parameters)
        {
            double coolingEfficiency = GetCoolingEfficiencyWithOptimizations(parameters);
            double efficiencyPowerRetentionFactor = GetEfficiencyPowerRetentionFactor(parameters);
            double compressionPowerFactor = GetPistonCompressionPowerFactor(parameters);
            double coolingPowerFactor = 1.1 - coolingEfficiency * 0.2;
            double boostPowerFactor = GetBoostPowerFactor(parameters.BoostType);
            double cylinderArrangementPowerMultiplier = definition.EngineType switch
            {
                EngineType.Inline => 1.0,
                EngineType.V => 1.08,
                EngineType.Radial => 1.05,
                EngineType.Piston => 0.97,
                _ => 1.0,
            };

            // The cylinder scale rises from 0.68 at 2 cylinders to 1.30 at the configured maximum.
            // An 8-cylinder inline gives 0.68 + 6/6 × 0.62 = 1.30; a 12-cylinder V gives 0.68 +
            // 10/46 × 0.62 ≈ 0.815.
            var configuredMaxCylinders = definition.EngineType == EngineType.Inline
                ? 8
                : PistonCylinderMax;
            var cylinderPowerScale = Numeric.Clamp(
                0.68 + (parameters.CylinderCount - 2.0) / (configuredMaxCylinders - 2) * 0.62,
                0.6,
                1.35);
            // Speed 2500 gives 1.0; speed 5000 gives 2^0.55 ≈ 1.46.
            var speedPowerScale = Numeric.Clamp(System.Math.Pow(parameters.MaximumSpeed / 2500.0, 0.55), 0.55, 1.65);
            // Carburetor engines lose 12% power; other injection types keep full power.
            var injectionPowerScale = parameters.PistonInjectionType == PistonInjectionType.Carburetor
                ? 0.88
                : 1.0;
            var volumetricEfficiency = Numeric.Clamp(definition.BaseVolumetricEfficiency * compressionPowerFactor * coolingPowerFactor, 0.52, 2.2);
            var power = parameters.DisplacementLiters * definition.BasePowerPerLiterKilowatts * volumetricEfficiency * boostPowerFactor * cylinderArrangementPowerMultiplier * cylinderPowerScale * speedPowerScale * injectionPowerScale * efficiencyPowerRetentionFactor;

            return power;
        }

        /// <summary>
        /// Thrust is base thrust per square meter × turbine diameter squared × dimensionless
        /// factors. Turbojets get a 1.12 architecture factor; turbofans get the interpolated bypass
        /// correction and then the low-bypass high-thrust penalty.
        /// </summary>
        private static double CalculateSeaLevelThrust(EngineDefinition definition, EngineParameters parameters)
        {
            var airflowScale = parameters.TurbineDiameterMeters * parameters.TurbineDiameterMeters;
            var bypassThrustFactor = definition.EngineType == EngineType.Turbofan
                ? CalculateTurbofanBypassThrustFactor(parameters.BypassRatio)
                : 1.0;
            // Ranges from 1.06 at cooling 0 down to 0.90 at cooling 1, so better cooling trades
            // away thrust.
            var coolingFactor = 1.06 - parameters.CoolingEfficiency * 0.16;
            // Adds 1.2% per unit of compression above 5; ratio 30 gives 1.30.
            var compressionFactor = 1.0 + System.Math.Max(0.0, parameters.CompressionRatio - 5.0) * 0.012;
            // Speed 50000 gives 1.0; speed 100000 gives 2^0.4 ≈ 1.32.
            var speedFactor = Numeric.Clamp(System.Math.Pow(parameters.MaximumSpeed / 50000.0, 0.4), 0.6, 1.9);
            var architectureFactor = definition.EngineType switch
            {
                EngineType.Turbojet => 1.12,
                EngineType.Turbofan => 1.0,
                _ => 1.0,
            };
            var boostFactor = GetJetBoostFactor(parameters.BoostType);
            var thrust = definition.BaseJetThrustPerSquareMeterNewtons * airflowScale * bypassThrustFactor * coolingFactor * compressionFactor * speedFactor * architectureFactor * boostFactor;
            if (definition.EngineType != EngineType.Turbofan)
            {
                return thrust;
            }

            return ApplyLowBypassHighThrustScalingPenalty(thrust, parameters.BypassRatio);
        }

        /// <summary>
        /// The table value is a percent: +10 becomes a 1.10 thrust multiplier.
        /// </summary>
        private static double CalculateTurbofanBypassThrustFactor(double bypassRatio)
        {
            double correctionPercent = InterpolateLogBypassCorrectionPercent(bypassRatio, EngineDesignerBalance.Engine.TurbofanBypassThrustCorrectionPercent);
            return 1.0 + correctionPercent / 100.0;
        }

        /// <summary>
        /// Same conversion as the thrust factor, using the SFC correction table.
        /// </summary>
        private static double CalculateTurbofanBypassSpecificFuelFactor(double bypassRatio)
        {
            double correctionPercent = InterpolateLogBypassCorrectionPercent(bypassRatio, EngineDesignerBalance.Engine.TurbofanBypassSfcCorrectionPercent);
            return 1.0 + correctionPercent / 100.0;
        }

        /// <summary>
        /// Interpolates linearly in log(bypass ratio) between table nodes, holding end values
        /// constant outside them. Throws InvalidOperationException when the correction table length
        /// differs from the node count. Example with nodes 1 and 4 and corrections 0 and 10: bypass
        /// 2 gives ln2/ln4 = 0.5, so 5 percent.
        /// </summary>
        private static double InterpolateLogBypassCorrectionPercent(double bypassRatio, IReadOnlyList<double> correctionPercent)
        {
            double[] bypassRatioNodes = EngineDesignerBalance.Engine.TurbofanBypassRatioCorrectionNodes;
            if (correctionPercent.Count != bypassRatioNodes.Length)
            {
                throw new InvalidOperationException("Turbofan bypass correction table must match the bypass node count.");
            }

            if (bypassRatio <= bypassRatioNodes[0])
            {
                return correctionPercent[0];
            }

            var lastIndex = bypassRatioNodes.Length - 1;
            if (bypassRatio >= bypassRatioNodes[lastIndex])
            {
                return correctionPercent[lastIndex];
            }

            // Skips intervals whose upper node lies below the ratio; the first interval that
            // contains it is interpolated.
            for (var index = 0; index < lastIndex; index++)
            {
                var lowerBypass = bypassRatioNodes[index];
                var upperBypass = bypassRatioNodes[index + 1];
                if (bypassRatio > upperBypass)
                {
                    continue;
                }

                var logFraction = (System.Math.Log(bypassRatio) - System.Math.Log(lowerBypass)) / (System.Math.Log(upperBypass) - System.Math.Log(lowerBypass));
                return correctionPercent[index] + logFraction * (correctionPercent[index + 1] - correctionPercent[index]);
            }

            return correctionPercent[lastIndex];
        }

        /// <summary>
        /// Only turbofans above 150 kN with bypass below 5 are penalized: 12% × bypass deficit
        /// fraction × each 100 kN of excess, capped at 50%. Example: 250 kN at bypass 2.5 gives 0.5
        /// × 1.0 × 0.12 = 6%, so 235 kN.
        /// </summary>
        private static double ApplyLowBypassHighThrustScalingPenalty(double thrustNewtons, double bypassRatio)
        {
            if (thrustNewtons <= 150000.0 || bypassRatio >= 5.0)
            {
                return thrustNewtons;
            }

            var bypassDeficitNormalized = Numeric.Clamp((5.0 - bypassRatio) / 5.0, 0.0, 1.0);
            var thrustExcessNormalized = System.Math.Max(0.0, thrustNewtons - 150000.0) / 100000.0;
            var penalty = Numeric.Clamp(bypassDeficitNormalized * thrustExcessNormalized * 0.12, 0.0, 0.5);
            return thrustNewtons * (1.0 - penalty);
        }

        /// <summary>
        /// Starts from the definition's base reliability and subtracts compression, boost,
        /// high-bypass, speed, cylinder and complexity penalties. Cooling adds or subtracts around
        /// 0.5. Example piston: compression 8 costs 0.075, and speed 3000 costs 0.012.
        /// </summary>
        private static double CalculateReliability(EngineDefinition definition, EngineParameters parameters)
        {
            var isJet = IsJetFamily(definition.EngineType);
            var coolingEfficiency = isJet
                ? parameters.CoolingEfficiency
                : GetCoolingEfficiencyWithOptimizations(parameters);
            var compressionPenalty = isJet
                ? System.Math.Max(0.0, parameters.CompressionRatio - 5.0) * 0.005
                : System.Math.Max(0.0, parameters.CompressionRatio - 3.0) * 0.015;
            var boostPenalty = GetBoostPenalty(parameters.BoostType, isJet);
            // Cooling 0.5 is neutral; 0.9 adds 0.056 and 0.2 subtracts 0.042.
            var coolingPenalty = (coolingEfficiency - 0.5) * 0.14;
            // Only bypass above 18 costs reliability, 0.002 per unit, so the validated maximum of
            // 20 costs 0.004.
            var highBypassPenalty = definition.EngineType == EngineType.Turbofan ? System.Math.Max(0.0, parameters.BypassRatio - 18.0) * 0.0020 : 0.0;
            var speedPenalty = isJet
                ? System.Math.Max(0.0, parameters.MaximumSpeed - 50000.0) / 50000.0 * 0.075
                : System.Math.Max(0.0, parameters.MaximumSpeed - 2500.0) / 2500.0 * 0.06;
            // Each piston cylinder above 12 costs 0.0035; 24 cylinders cost 0.042.
            var cylinderCountPenalty = isJet ? 0.0 : System.Math.Max(0.0, parameters.CylinderCount - 12) * 0.0035;
            var complexityPenalty = GetComplexityPenalty(definition.EngineType) * definition.ComplexityFactor;
            var rawReliability = definition.BaseReliability - compressionPenalty - boostPenalty - highBypassPenalty
                - speedPenalty - cylinderCountPenalty - complexityPenalty + coolingPenalty;

            return System.Math.Max(MinimumReliability, rawReliability);
        }

        /// <summary>
        /// Chooses the formula by output kind and floors the result at 10 kg.
        /// </summary>
        private static Mass CalculateWeight(
            EngineDefinition definition,
            EngineParameters parameters,
            double seaLevelOutput,
            EngineOutputKind outputKind)
        {
            double calculatedWeight = outputKind == EngineOutputKind.ThrustNewtons
                ? CalculateJetWeightKilograms(definition, parameters)
                : CalculatePistonWeightKilograms(definition, parameters, seaLevelOutput);

            return Mass.FromKilograms(System.Math.Max(10.0, calculatedWeight));
        }

        /// <summary>
        /// Base weight plus turbine-area-driven compressor and combustor groups, bypass,
        /// high-compression and high-speed additions, all scaled by a cooling factor. An
        /// afterburner then multiplies the whole total, base weight included, by 1.35.
        /// </summary>
        private static double CalculateJetWeightKilograms(EngineDefinition definition, EngineParameters parameters)
        {
            var turbineDiameterMeters = parameters.TurbineDiameterMeters;
            var turbineArea = turbineDiameterMeters * turbineDiameterMeters;
            var compressionFactor = Numeric.Clamp(
                0.92 + (parameters.CompressionRatio - 5.0) * 0.009,
                0.85,
                1.6);
            var speedFactor = Numeric.Clamp(0.86 + parameters.MaximumSpeed / 12000.0 * 0.32, 0.75, 1.45);
            var corePressureFactor = Numeric.Clamp(System.Math.Pow(System.Math.Max(turbineDiameterMeters, 0.1) / 1.2, 0.9), 0.45, 2.4);

            double compressorWeight;
            double combustorWeight;
            double bypassWeight;
            double hotSectionSizeAddition;
            if (definition.EngineType == EngineType.Turbofan)
            {
                var bypassRatio = parameters.BypassRatio;
                // The combustor share shrinks as bypass grows. Bypass weight is 6 per unit of
                // ratio plus 20 per unit below 1, so bypass 0.5 gives 3 + 10 = 13.
                compressorWeight = 0.58 + 0.03 * System.Math.Sqrt(System.Math.Max(bypassRatio, 0.1));
                combustorWeight = 0.23 + 0.42 / (bypassRatio + 0.8);
                bypassWeight = bypassRatio * 6.0 + System.Math.Max(0.0, 1.0 - bypassRatio) * 20.0;
                var hotSectionForTurbofan = 1.65 + 0.15 * bypassRatio;
                hotSectionSizeAddition = System.Math.Max(0.0, parameters.MaximumSpeed - 5000.0) * 0.022 * hotSectionForTurbofan;
            }
            else
            {
                compressorWeight = 0.52;
                combustorWeight = 0.68;
                bypassWeight = 0.0;
                hotSectionSizeAddition = System.Math.Max(0.0, parameters.MaximumSpeed - 5000.0) * 0.018;
            }

            var compressorGroupWeight = turbineArea * definition.WeightPerTurbineSquareMeter * compressorWeight * corePressureFactor;
            var combustorAndTurbineWeight = turbineArea * definition.WeightPerTurbineSquareMeter * combustorWeight * compressionFactor * speedFactor;
            // Adds 8 per unit of compression above 25.
            var highCompressionWeightAddition = System.Math.Max(0.0, parameters.CompressionRatio - 25.0) * 8.0;
            // 1.06 at cooling 0.75 and about 1.15 at cooling 0.95, clamped 0.8–1.22.
            var coolingWeightFactor = Numeric.Clamp(1.06 + (parameters.CoolingEfficiency - 0.75) * 0.45, 0.8, 1.22);

            var totalWeight = definition.BaseWeightKilograms + (compressorGroupWeight + combustorAndTurbineWeight + bypassWeight + highCompressionWeightAddition + hotSectionSizeAddition) * coolingWeightFactor;

            if (parameters.HasAfterburner)
            {
                totalWeight *= 1.35;
            }

            return totalWeight;
        }

        /// <summary>
        /// Crankcase-scaled base weight plus component terms (displacement power law, per-cylinder,
        /// per-liter volume, boost hardware, high speed, high compression and power scaling) times
        /// a cooling factor. The power input already includes the technology and precision
        /// multipliers, so those raise weight through powerScalingWeight.
        /// </summary>
        private static double CalculatePistonWeightKilograms(EngineDefinition definition, EngineParameters parameters, double seaLevelPowerKilowatts)
        {
            // Displacement is floored at 1 liter for weight only; the cost and size formulas use
            // the raw value.
            var displacement = System.Math.Max(parameters.DisplacementLiters, 1.0);
            var architectureFactor = definition.EngineType switch
            {
                EngineType.Radial => 0.72,
                EngineType.V => 1.12,
                EngineType.Inline => 1.02,
                EngineType.Piston => 0.9,
                _ => 1.02,
            };
            var crankcaseScale = Numeric.Clamp(
                0.28 + displacement / 60.0,
                0.35,
                1.25);
            var displacementWeight = System.Math.Pow(displacement, 1.24) * definition.WeightPerDisplacementLiter * 0.45 * architectureFactor;
            var cylinderWeightPerCylinder = definition.EngineType switch
            {
                EngineType.Radial => 3.2,
                EngineType.V => 5.1,
                EngineType.Inline => 4.8,
                EngineType.Piston => 4.6,
                _ => 4.8,
            };
            var cylinderWeight = parameters.CylinderCount * cylinderWeightPerCylinder;
            var cylinderVolumeWeightPerLiter = definition.EngineType switch
            {
                EngineType.Radial => 2.2,
                EngineType.V => 4.8,
                EngineType.Inline => 3.2,
                EngineType.Piston => 2.8,
                _ => 3.2,
            };
            var cylinderVolumeWeight = displacement * cylinderVolumeWeightPerLiter;
            // Boost hardware weight grows with displacement; a turbo on 20 L adds 18 + 22 = 40.
            var boostWeight = parameters.BoostType switch
            {
                BoostType.None => 0.0,
                BoostType.Turbo => 18.0 + displacement * 1.1,
                BoostType.Supercharger => 12.0 + displacement * 0.8,
                _ => 0.0,
            };
            var highSpeedWeight = System.Math.Max(0.0, parameters.MaximumSpeed - 2200.0) * 0.008;
            var compressionWeight = System.Math.Max(0.0, parameters.CompressionRatio - 6.5) * displacement * 0.45;
            // Specific power rises with compression, speed, poorer cooling and boost. Dividing
            // power by it means the same power weighs less in a more aggressive engine, and the
            // 0.4 floor keeps the divisor positive.
            var specificPower = Numeric.Clamp(
                0.42
                    + parameters.CompressionRatio * 0.05
                    + parameters.MaximumSpeed / 3000.0 * 0.24
                    + (1.0 - parameters.CoolingEfficiency) * 0.26
                    + GetPistonSpecificPowerBoost(parameters.BoostType),
                0.4,
                2.2);
            var powerScalingWeight = seaLevelPowerKilowatts / specificPower * 0.18;
            var coolingWeightFactor = Numeric.Clamp(
                1.08 + (parameters.CoolingEfficiency - 0.6) * 0.28,
                0.82,
                1.22);

            return definition.BaseWeightKilograms * crankcaseScale
                + (displacementWeight + cylinderWeight + cylinderVolumeWeight + boostWeight + highSpeedWeight + compressionWeight + powerScalingWeight) * coolingWeightFactor;
        }

        /// <summary>
        /// Itemized parts cost. Jets start from a turbine-size base; pistons start from crankcase,
        /// cylinder and displacement items. Each later step appends its signed delta through
        /// AddMultiplierAdjustment, so item values sum to the running total. Multipliers compound
        /// in order, each applied to the total left by the steps before it.
        /// </summary>
        private static ProductionBreakdown CalculateCostBreakdown(
            EngineDefinition definition,
            EngineParameters parameters,
            double seaLevelOutput,
            EngineOutputKind outputKind,
            Mass weight,
            PrecisionEngineeringEffects precisionEffects)
        {
            bool isJet = outputKind == EngineOutputKind.ThrustNewtons;
            List<ProductionBreakdownItem> items = new List<ProductionBreakdownItem>();
            double total;

            if (isJet)
            {
                var hotSectionSizeBase = definition.EngineType == EngineType.Turbofan ? 55000.0 : 30000.0;
                var turbineDiameterFactor = System.Math.Max(parameters.TurbineDiameterMeters, 1e-9) / 1.2;
                // The base grows with (diameter / 1.2 m)^2.1; a 0.6 m turbofan gives 55000 ×
                // 0.5^2.1 ≈ 12830.
                total = hotSectionSizeBase * System.Math.Pow(turbineDiameterFactor, 2.1);

                items.Add(new ProductionBreakdownItem("Turbine circumference and architecture", total));

                AddMultiplierAdjustment(items, "Compressor pressure ratio", ref total, ProductionEconomyBalance.GetJetCompressionPartsMultiplier(parameters.CompressionRatio));

                if (definition.EngineType == EngineType.Turbofan)
                {
                    // Bypass counts only up to 12, so 2.5% per unit adds at most 30%.
                    var bypassRatio = Numeric.Clamp(parameters.BypassRatio, 0.0, 12.0);
                    AddMultiplierAdjustment(items, "Bypass hardware", ref total, 1.0 + bypassRatio * 0.025);
                }
            }
            else
            {
                // Cylinder count floored at 1 so the per-cylinder volume division cannot divide by
                // zero.
                var cylinderCountForCost = System.Math.Max(1, parameters.CylinderCount);
                // Per-cylinder volume relative to 0.6 L, raised to 0.55. Twelve cylinders on 27 L
                // (2.25 L each) give 3.75^0.55 ≈ 2.07, so cylinder cost is about 12 × 115 × 2.07 ≈
                // 2855.
                var cylinderVolumeScalePartsImpact = System.Math.Pow(System.Math.Max(parameters.DisplacementLiters / cylinderCountForCost, 1e-9) / 0.6, 0.55);

                var crankcaseCost = 200.0;
                var cylinderCombustionCost = cylinderCountForCost * 115.0 * cylinderVolumeScalePartsImpact;
                var displacementCost = parameters.DisplacementLiters * 140.0;

                items.Add(new ProductionBreakdownItem("Crankcase", crankcaseCost));
                items.Add(new ProductionBreakdownItem("Cylinders and cylinder volume", cylinderCombustionCost));
                items.Add(new ProductionBreakdownItem("Displacement hardware", displacementCost));

                total = crankcaseCost + cylinderCombustionCost + displacementCost;

                AddMultiplierAdjustment(items, $"Engine architecture ({definition.EngineType})", ref total, ProductionEconomyBalance.GetEngineArchitecturePartsMultiplier(definition.EngineType));

                AddMultiplierAdjustment(items, "Compression ratio", ref total, ProductionEconomyBalance.GetPistonCompressionPartsMultiplier(parameters.CompressionRatio));

                if (parameters.PistonInjectionType == PistonInjectionType.DirectInjection)
                {
                    AddMultiplierAdjustment(items, "Direct injection", ref total, 1.08);
                }
            }

            // Shared option multipliers run after the type-specific steps and before the
            // afterburner and precision steps; applyParts selects the parts coefficients.
            AddEngineProductionOptionMultipliers(items, ref total, parameters, isJet, applyParts: true);

            if (isJet && parameters.HasAfterburner)
            {
                AddMultiplierAdjustment(items, "Afterburner", ref total, 1.35);
            }

            AddMultiplierAdjustment(items, $"Precision engineering (level {precisionEffects.Level})", ref total, precisionEffects.ProductionCostMultiplier);
            // Appends an item only when the total fell below 1.
            AddMinimumAdjustment(items, "Minimum engine cost", ref total, 1.0);

            return new ProductionBreakdown(items);
        }

        /// <summary>
        /// Mirrors the cost breakdown in step order with man-day coefficients: afterburner 1.45
        /// instead of 1.35, direct injection 1.06 instead of 1.08, and bypass 3.5% per unit instead
        /// of 2.5%.
        /// </summary>
        private static ProductionBreakdown CalculateProductionManDaysBreakdown(
            EngineDefinition definition,
            EngineParameters parameters,
            Mass weight,
            PrecisionEngineeringEffects precisionEffects)
        {
            bool isJet = IsJetFamily(definition.EngineType);
            List<ProductionBreakdownItem> items = new List<ProductionBreakdownItem>();
            double total;

            if (isJet)
            {
                var hotSectionSizeBase = definition.EngineType == EngineType.Turbofan ? 340.0 : 200.0;
                var turbineDiameterFactor = System.Math.Max(parameters.TurbineDiameterMeters, 1e-9) / 1.2;
                // A 0.6 m turbofan gives 340 × 0.5^2.1 ≈ 79 man-days before any adjustments.
                total = hotSectionSizeBase * System.Math.Pow(turbineDiameterFactor, 2.1);

                items.Add(new ProductionBreakdownItem("Turbine circumference and architecture", total));

                AddMultiplierAdjustment(items, "Compressor pressure ratio", ref total, ProductionEconomyBalance.GetJetCompressionManDaysMultiplier(parameters.CompressionRatio));

                if (definition.EngineType == EngineType.Turbofan)
                {
                    var bypassRatio = Numeric.Clamp(parameters.BypassRatio, 0.0, 12.0);
                    AddMultiplierAdjustment(items, "Bypass hardware", ref total, 1.0 + bypassRatio * 0.035);
                }
            }
            else
            {
                var cylinderCountForHours = System.Math.Max(1, parameters.CylinderCount);
                // Same per-cylinder volume measure as the cost path, with exponent 0.45, so larger
                // cylinders add labor more slowly than parts cost.
                var cylinderVolumeScaleManHoursImpact = System.Math.Pow(System.Math.Max(parameters.DisplacementLiters / cylinderCountForHours, 1e-9) / 0.6, 0.45);

                var baseHourCost = 14.0;
                var cylinderWorkCost = cylinderCountForHours * 5.5 * cylinderVolumeScaleManHoursImpact;
                var displacementWorkCost = parameters.DisplacementLiters * 5.83;

                items.Add(new ProductionBreakdownItem("Base assembly", baseHourCost));
                items.Add(new ProductionBreakdownItem("Cylinders and cylinder volume", cylinderWorkCost));
                items.Add(new ProductionBreakdownItem("Displacement assembly", displacementWorkCost));

                total = baseHourCost + cylinderWorkCost + displacementWorkCost;

                AddMultiplierAdjustment(items, $"Engine architecture ({definition.EngineType})", ref total, ProductionEconomyBalance.GetEngineArchitectureManDaysMultiplier(definition.EngineType));

                AddMultiplierAdjustment(items, "Compression ratio", ref total, ProductionEconomyBalance.GetPistonCompressionManDaysMultiplier(parameters.CompressionRatio));

                if (parameters.PistonInjectionType == PistonInjectionType.DirectInjection)
                {
                    AddMultiplierAdjustment(items, "Direct injection", ref total, 1.06);
                }
            }

            AddEngineProductionOptionMultipliers(items, ref total, parameters, isJet, applyParts: false);

            if (isJet && parameters.HasAfterburner)
            {
                AddMultiplierAdjustment(items, "Afterburner", ref total, 1.45);
            }

            AddMultiplierAdjustment(items, $"Precision engineering (level {precisionEffects.Level})", ref total, precisionEffects.ProductionManDaysMultiplier);
            AddMinimumAdjustment(items, "Minimum engine production time", ref total, 1.0);

            return new ProductionBreakdown(items);
        }

        /// <summary>
        /// Appends five items in a fixed order even when a multiplier is 1.0 (a zero delta), so
        /// every breakdown has boost, high-speed, cooling, altitude and efficiency rows. The parts
        /// and man-day paths differ only in coefficients.
        /// </summary>
        private static void AddEngineProductionOptionMultipliers(List<ProductionBreakdownItem> items, ref double total, EngineParameters parameters, bool isJet, bool applyParts)
        {
            double boostMultiplier = 1.0;
            switch (parameters.BoostType)
            {
                case BoostType.Turbo:
                    // Jets carry a BoostType as well, so these multipliers apply to both families.
                    boostMultiplier = applyParts ? 1.22 : 1.2;
                    break;
                case BoostType.Supercharger:
                    boostMultiplier = applyParts ? 1.16 : 1.14;
                    break;
            }

            AddMultiplierAdjustment(items, "Boost system", ref total, boostMultiplier);

            double speedReference = isJet ? 50000.0 : 2500.0;
            // Each 25% above the reference speed adds 8% parts cost or 10% man-days; a piston at
            // 3125 gives scale 1 and parts × 1.08. At or below the reference the multiplier is
            // 1.0.
            double highSpeedScale = System.Math.Max(0.0, parameters.MaximumSpeed / speedReference - 1.0) / 0.25;
            double highSpeedScaleFactor = applyParts ? 0.08 : 0.1;
            AddMultiplierAdjustment(items, "High-speed hardware", ref total, 1.0 + highSpeedScale * highSpeedScaleFactor);

            // Each 0.1 of cooling above 0.75 adds 4% parts cost or 3% man-days.
            double coolingScale = System.Math.Max(0.0, parameters.CoolingEfficiency - 0.75) / 0.1;
            double coolingScaleFactor = applyParts ? 0.04 : 0.03;
            AddMultiplierAdjustment(items, "Cooling system", ref total, 1.0 + coolingScale * coolingScaleFactor);

            // Each 1000 m above 1500 m adds 0.5% parts cost or 0.8% man-days.
            double altitudeOptimizationScale = System.Math.Max(0.0, parameters.OptimizationAltitudeMeters - 1500.0) / 1000.0;
            double altitudeOptimizationScaleFactor = applyParts ? 0.005 : 0.008;
            AddMultiplierAdjustment(items, "Altitude optimization", ref total, 1.0 + altitudeOptimizationScale * altitudeOptimizationScaleFactor);

            // Efficiency optimizations saturate at 30 percent, adding at most 12% parts cost or
            // 20% man-days.
            double efficiencyOptimizationNormalized = Numeric.Clamp(parameters.EfficiencyOptimizationsPercent / 30.0, 0.0, 1.0);

            double efficiencyOptimizationScaleFactor = applyParts ? 0.12 : 0.2;
            AddMultiplierAdjustment(items, "Efficiency optimization", ref total, 1.0 + efficiencyOptimizationNormalized * efficiencyOptimizationScaleFactor);
        }

        /// <summary>
        /// Records the change a multiplier makes as an item and updates the running total, keeping
        /// item values summed to the total; multipliers below 1 produce negative items.
        /// </summary>
        private static void AddMultiplierAdjustment(List<ProductionBreakdownItem> items, string label, ref double total, double multiplier)
        {
            double delta = total * (multiplier - 1.0);
            items.Add(new ProductionBreakdownItem(label, delta));
            total += delta;
        }

        /// <summary>
        /// Tops the total up to the minimum with a positive item; a total already at or above it is
        /// left alone.
        /// </summary>
        private static void AddMinimumAdjustment(List<ProductionBreakdownItem> items, string label, ref double total, double minimum)
        {
            if (total >= minimum)
            {
                return;
            }

            items.Add(new ProductionBreakdownItem(label, minimum - total));
            total = minimum;
        }

        /// <summary>
        /// Piston output factor for distance from the optimization altitude, in units of 10000 m
        /// capped at 1.45; the result is clamped to 0.82–1.16. Unboosted at the optimization
        /// altitude gives 1.15, and 5000 m away gives 1 + 0.075 − 0.1 = 0.975. Boost damps the
        /// mismatch term and adds a small tolerance.
        /// </summary>
        private static double CalculateOptimizationFactor(double altitudeMeters, double optimizationAltitudeMeters, BoostType boostType)
        {
            var normalizedDistance = Numeric.Clamp(System.Math.Abs(altitudeMeters - optimizationAltitudeMeters) / 10000.0, 0.0, 1.45);
            var match = 0.15 * (1.0 - Numeric.Clamp(normalizedDistance, 0.0, 1.0));
            var mismatch = normalizedDistance * 0.2;
            var boostPenalty = boostType switch
            {
                BoostType.Turbo => 0.55,
                BoostType.Supercharger => 0.65,
                _ => 1.0,
            };
            var boostTolerance = boostType switch
            {
                BoostType.Turbo => 0.015,
                BoostType.Supercharger => 0.01,
                _ => 0.0,
            };

            return Numeric.Clamp(1.0 + match + boostTolerance - mismatch * boostPenalty, 0.82, 1.16);
        }

        /// <summary>
        /// Additional piston factor by altitude; it is 1.0 without boost.
        /// </summary>
        private static double CalculatePistonBoostAltitudeFactor(double altitudeMeters, double optimizationAltitudeMeters, BoostType boostType)
        {
            if (boostType == BoostType.None)
            {
                return 1.0;
            }

            // Turbo: up to +51% rising from 1200 m over 8000 m, up to +11% near the optimization
            // altitude fading over 7000 m, and up to −8% below 1200 m, clamped 0.99–1.81. At 5200
            // m optimized for 5200 m: 1 + 0.255 + 0.11 = 1.365.
            if (boostType == BoostType.Turbo)
            {
                var highAltitudeTurboBonus = Numeric.Clamp((altitudeMeters - 1200.0) / 8000.0, 0.0, 1.0) * 0.51;
                var lowAltitudeTurboPenalty = Numeric.Clamp((1200.0 - altitudeMeters) / 1200.0, 0.0, 1.0) * 0.08;
                var optimizationAltitudeDelta = System.Math.Abs(altitudeMeters - optimizationAltitudeMeters);
                var optimizationAltitudeSpecific = (1.0 - Numeric.Clamp(optimizationAltitudeDelta / 7000.0, 0.0, 1.0)) * 0.11;
                return Numeric.Clamp(1.0 + highAltitudeTurboBonus + optimizationAltitudeSpecific - lowAltitudeTurboPenalty, 0.99, 1.81);
            }

            // Supercharger: bonuses near the optimization altitude and for height relative to it
            // (reference at least 1000 m), minus a mitigation away from it, capped at 1.0, so this
            // factor can lower output down to 0.82 but never raise it. At sea level optimized for
            // 4000 m: 1 + 0.058 − 0.072 = 0.986.
            var optimizationAltitudeDeltaForSupercharger = System.Math.Abs(altitudeMeters - optimizationAltitudeMeters);
            var optimizationAltitudeNormalized = 1.0 - Numeric.Clamp(optimizationAltitudeDeltaForSupercharger / 5000.0, 0.0, 1.0);
            var superchargerOptimizationAltitudeBonus = optimizationAltitudeNormalized * 0.29;
            var superchargerOptimizationAltitudeMitigation = (1.0 - optimizationAltitudeNormalized) * 0.09;
            var superchargerOptimizationAltitudeReference = System.Math.Max(optimizationAltitudeMeters, 1000.0);
            var superchargerHighAltitudeBonus = Numeric.Clamp(altitudeMeters / superchargerOptimizationAltitudeReference, 0.0, 1.0) * 0.39;
            var superchargerExtremeHighAltitudeBonus = Numeric.Clamp((altitudeMeters - superchargerOptimizationAltitudeReference) / 5000.0, 0.0, 1.0) * 0.04999999999999999;
            return Numeric.Clamp(1.0 + superchargerOptimizationAltitudeBonus - superchargerOptimizationAltitudeMitigation + superchargerHighAltitudeBonus + superchargerExtremeHighAltitudeBonus, 0.82, 1.0);
        }

        /// <summary>
        /// The exponent starts at 0.62 and drops with compression above 20 and cooling above 0.7.
        /// It then gains 0.05 for turbojets or loses 0.02 for turbofans and is clamped to
        /// 0.32–0.66; a turbojet at compression 20 and cooling 0.7 gives 0.67, clamped to 0.66.
        /// Density is clamped to [0.05, 1] before the power is taken.
        /// </summary>
        private static double CalculateJetAltitudeOutputScale(double densityRatio, EngineType engineType, EngineParameters parameters)
        {
            var jetAltitudeReductionFactor = 0.62 - (parameters.CompressionRatio - 20.0) * 0.0018 - (parameters.CoolingEfficiency - 0.7) * 0.05;
            var engineTypeCompensation = engineType switch
            {
                EngineType.Turbojet => 0.05,
                EngineType.Turbofan => -0.02,
                _ => 0.0,
            };
            jetAltitudeReductionFactor += engineTypeCompensation;
            jetAltitudeReductionFactor = Numeric.Clamp(jetAltitudeReductionFactor, 0.32, 0.66);
            return System.Math.Pow(Numeric.Clamp(densityRatio, JetTurbineDiameterMinMeters, 1.0), jetAltitudeReductionFactor);
        }

        /// <summary>
        /// Maps efficiency optimizations to 0–1, with 30 percent as full effect and negative values
        /// giving 0.
        /// </summary>
        private static double GetEfficiencyOptimizationNormalized(EngineParameters parameters)
        {
            double referenceRange = 30.0;
            if (referenceRange <= 1e-9)
            {
                return 0.0;
            }
            return Numeric.Clamp((parameters.EfficiencyOptimizationsPercent - 0.0) / referenceRange, 0.0, 1.0);
        }

        /// <summary>
        /// Full effect costs 20% of piston power.
        /// </summary>
        private static double GetEfficiencyPowerRetentionFactor(EngineParameters parameters)
        {
            var effectiveness = GetEfficiencyOptimizationNormalized(parameters);
            var powerRetentionTradeoffFactor = 1.0 - effectiveness * 0.2;
            return Numeric.Clamp(powerRetentionTradeoffFactor, 0.05, 1.0);
        }

        /// <summary>
        /// Full effect adds 0.1 cooling efficiency, capped at 1.
        /// </summary>
        private static double GetCoolingEfficiencyWithOptimizations(EngineParameters parameters)
        {
            var effectiveness = GetEfficiencyOptimizationNormalized(parameters);
            return Numeric.Clamp(parameters.CoolingEfficiency + effectiveness * JetBypassRatioMin, 0.0, 1.0);
        }

        /// <summary>
        /// Full effect cuts piston fuel flow by 30%.
        /// </summary>
        private static double GetEfficiencyFuelSpecificConsumptionFactor(EngineParameters parameters)
        {
            var effectiveness = GetEfficiencyOptimizationNormalized(parameters);
            var efficiencyOptimizationSfcReductionFactor = 1.0 - effectiveness * 0.3;
            return Numeric.Clamp(efficiencyOptimizationSfcReductionFactor, 0.05, 1.0);
        }

        /// <summary>
        /// Maps compression linearly from 0 at ratio 3 to 1 at ratio 12.
        /// </summary>
        private static double GetPistonCompressionNormalized(EngineParameters parameters)
        {
            double referenceRange = 9.0;
            if (referenceRange <= 1e-9)
            {
                return 0.0;
            }
            return Numeric.Clamp(
                (parameters.CompressionRatio - 3.0) / referenceRange,
                0.0,
                1.0);
        }

        /// <summary>
        /// Ranges from 1.0 at ratio 3 to 2.0 at ratio 12, multiplied into volumetric efficiency
        /// before its 2.2 clamp.
        /// </summary>
        private static double GetPistonCompressionPowerFactor(EngineParameters parameters)
        {
            var normalized = GetPistonCompressionNormalized(parameters);
            return 1.0 + normalized * 1.0;
        }

        private static double GetPistonCompressionFuelSpecificConsumptionFactor(EngineParameters parameters)
        {
            var normalized = GetPistonCompressionNormalized(parameters);
            return 1.0 - normalized * 0.19999999999999996;
        }

        /// <summary>
        /// Changes only jets: 1.2 with an afterburner and 0.8 without, so enabling it raises thrust
        /// by 50%.
        /// </summary>
        private static double ApplyJetAfterburnerOutputFactor(double baseSeaLevelOutput, EngineOutputKind outputKind, EngineParameters parameters)
        {
            if (outputKind != EngineOutputKind.ThrustNewtons)
            {
                return baseSeaLevelOutput;
            }

            double afterburnerOutputMultiplier = parameters.HasAfterburner
                ? 1.2
                : 0.8;
            return baseSeaLevelOutput * afterburnerOutputMultiplier;
        }

        private static double GetJetAfterburnerFuelFlowFactor(EngineParameters parameters)
        {
            return parameters.HasAfterburner
                ? 1.2
                : 0.8;
        }

        /// <summary>
        /// Turbo adds 28% piston power and supercharger 20%; unlisted values fall back to 1.0.
        /// </summary>
        private static double GetBoostPowerFactor(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.None => 1.0,
                BoostType.Turbo => 1.28,
                BoostType.Supercharger => 1.2,
                _ => 1.0,
            };
        }

        /// <summary>
        /// Turbo slightly lowers fuel flow, while supercharger raises it by 8%.
        /// </summary>
        private static double GetBoostFuelFactor(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.None => 1.0,
                BoostType.Turbo => 0.98,
                BoostType.Supercharger => 1.08,
                _ => 1.0,
            };
        }

        /// <summary>
        /// Added into the specific-power sum used by the piston weight formula.
        /// </summary>
        private static double GetPistonSpecificPowerBoost(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.None => 0.0,
                BoostType.Turbo => 0.24,
                BoostType.Supercharger => 0.17,
                _ => 0.0,
            };
        }

        /// <summary>
        /// Thrust multipliers used in CalculateSeaLevelThrust.
        /// </summary>
        private static double GetJetBoostFactor(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.None => 1.0,
                BoostType.Turbo => 1.05,
                BoostType.Supercharger => 1.03,
                _ => 1.0,
            };
        }

        /// <summary>
        /// Reliability penalties, larger for pistons than for jets.
        /// </summary>
        private static double GetBoostPenalty(BoostType boostType, bool isJet)
        {
            return boostType switch
            {
                BoostType.None => 0.0,
                BoostType.Turbo => isJet ? 0.03 : 0.06,
                BoostType.Supercharger => isJet ? 0.02 : 0.045,
                _ => 0.0,
            };
        }

        /// <summary>
        /// Jets use the turbine diameter clamped to its validated range. Pistons use 0.22 m plus
        /// terms for the square root of displacement and for cylinder count, scaled by arrangement
        /// and clamped 0.25–2.3 m. A 27 L V12 gives 0.22 + 0.218 + 0.048 ≈ 0.486 m.
        /// </summary>
        private static double CalculateEngineCoreDiameterMeters(EngineType engineType, EngineParameters parameters)
        {
            if (IsJetFamily(engineType))
            {
                return Numeric.Clamp(parameters.TurbineDiameterMeters, JetTurbineDiameterMinMeters, JetTurbineDiameterMaxMeters);
            }

            var cylinderArrangementFactor = GetPistonCoreDiameterArrangementFactor(engineType);
            var coreDiameter = (0.22 +
                System.Math.Sqrt(System.Math.Max(parameters.DisplacementLiters, 0.0)) * 0.042 +
                parameters.CylinderCount * 0.004) * cylinderArrangementFactor;

            return Numeric.Clamp(coreDiameter, 0.25, 2.3);
        }

        /// <summary>
        /// Length is 0.42 + 1.25 × core diameter + 0.028 × compression, plus 0.018 per liter for
        /// pistons, clamped 0.4–12 m. The V12 above at compression 7 gives 0.42 + 0.608 + 0.196 +
        /// 0.486 ≈ 1.71 m.
        /// </summary>
        private static double CalculateEngineLengthMeters(EngineType engineType, EngineParameters parameters, double coreDiameterMeters)
        {
            bool isJet = IsJetFamily(engineType);
            double estimatedLength = 0.42 +
                coreDiameterMeters * 1.25 +
                parameters.CompressionRatio * 0.028;

            if (!isJet)
            {
                estimatedLength += parameters.DisplacementLiters * 0.018;
            }

            return Numeric.Clamp(estimatedLength, 0.4, 12.0);
        }

        /// <summary>
        /// Circle area of the core diameter, scaled by compression, cooling and boost factors and
        /// clamped to 0.04–14 m².
        /// </summary>
        private static double CalculateEngineFrontalAreaSquareMeters(EngineParameters parameters, double coreDiameterMeters)
        {
            double baseFacingArea = System.Math.PI * coreDiameterMeters * coreDiameterMeters * 0.25;
            double compressionFactor = 1.0 + parameters.CompressionRatio * 0.009;
            double coolingFactor = 1.0 + (parameters.CoolingEfficiency - 0.5) * 0.22;
            double boostFactor = GetBoostFrontalAreaFactor(parameters.BoostType);
            double adjusted = baseFacingArea * compressionFactor * coolingFactor * boostFactor;

            return Numeric.Clamp(adjusted, 0.04, 14.0);
        }

        private static double GetPistonCoreDiameterArrangementFactor(EngineType engineType)
        {
            return engineType switch
            {
                EngineType.Inline => 0.9,
                EngineType.V => 1.0,
                EngineType.Radial => 1.45,
                EngineType.Piston => 0.95,
                _ => 0.9,
            };
        }

        private static double GetBoostFrontalAreaFactor(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.Turbo => 1.12,
                BoostType.Supercharger => 1.08,
                _ => 1.0,
            };
        }

        /// <summary>
        /// Only Turbojet and Turbofan count as jets.
        /// </summary>
        private static bool IsJetFamily(EngineType engineType)
        {
            return engineType == EngineType.Turbojet || engineType == EngineType.Turbofan;
        }

        /// <summary>
        /// Every non-jet type, including any value not listed, takes the piston paths.
        /// </summary>
        private static bool IsPistonFamily(EngineType engineType)
        {
            return !IsJetFamily(engineType);
        }

        /// <summary>
        /// Base complexity penalty, multiplied by the definition's complexity factor in
        /// CalculateReliability.
        /// </summary>
        private static double GetComplexityPenalty(EngineType engineType)
        {
            return engineType switch
            {
                EngineType.Piston => 0.02,
                EngineType.Inline => 0.03,
                EngineType.V => 0.04,
                EngineType.Radial => 0.05,
                EngineType.Turbojet => 0.1,
                EngineType.Turbofan => 0.12,
                _ => 0.04,
            };
        }

        /// <summary>
        /// Turbofan parameters are returned as given. Every other type gets a clone with bypass
        /// zeroed, so no later formula sees a nonzero bypass ratio for it.
        /// </summary>
        private static EngineParameters NormalizeParametersForEngineType(EngineType engineType, EngineParameters parameters)
        {
            if (engineType == EngineType.Turbofan)
            {
                return parameters;
            }

            var normalized = parameters.Clone();
            normalized.BypassRatio = 0.0;
            return normalized;
        }

        /// <summary>
        /// Type-dependent checks with inclusive bounds; the first failure throws. Pistons:
        /// cylinders 2–48 (2–8 for Inline), compression 3–12, optimization altitude 0–10000, speed
        /// 500–7000. Jets: compression 5–50, turbine diameter 0.05–4 and speed 2000–100000, with
        /// bypass 0.1–20 for turbofans.
        /// </summary>
        private static void ValidateContextualInputs(EngineType engineType, EngineParameters parameters)
        {
            if (IsPistonFamily(engineType))
            {
                var pistonMaximumCylinders = engineType == EngineType.Inline
                    ? 8
                    : PistonCylinderMax;
                ThrowOutOfRangeIfOutside(
                    parameters.CylinderCount,
                    PistonCylinderMin,
                    pistonMaximumCylinders,
                    nameof(EngineParameters.CylinderCount));
                ThrowOutOfRangeIfOutside(
                    parameters.CompressionRatio,
                    PistonCompressionMin,
                    PistonCompressionMax,
                    nameof(EngineParameters.CompressionRatio));
                ThrowOutOfRangeIfOutside(
                    parameters.OptimizationAltitudeMeters,
                    PistonOptimizationMin,
                    PistonOptimizationMax,
                    nameof(EngineParameters.OptimizationAltitudeMeters));
                ThrowOutOfRangeIfOutside(
                    parameters.MaximumSpeed,
                    PistonSpeedMin,
                    PistonSpeedMax,
                    nameof(EngineParameters.MaximumSpeed));
            }
            else
            {
                ThrowOutOfRangeIfOutside(
                    parameters.CompressionRatio,
                    JetCompressionMin,
                    JetCompressionMax,
                    nameof(EngineParameters.CompressionRatio));
                ThrowOutOfRangeIfOutside(
                    parameters.TurbineDiameterMeters,
                    JetTurbineDiameterMinMeters,
                    JetTurbineDiameterMaxMeters,
                    nameof(EngineParameters.TurbineDiameterMeters));
                if (engineType == EngineType.Turbofan)
                {
                    ThrowOutOfRangeIfOutside(
                        parameters.BypassRatio,
                        JetBypassRatioMin,
                        JetBypassRatioMax,
                        nameof(EngineParameters.BypassRatio));
                }
                else
                {
                    // Non-turbofan jets need only a non-negative bypass ratio, because
                    // normalization zeroes it before use.
                    Numeric.ThrowIfNegative(parameters.BypassRatio, nameof(EngineParameters.BypassRatio));
                }
                ThrowOutOfRangeIfOutside(
                    parameters.MaximumSpeed,
                    JetSpeedMin,
                    JetSpeedMax,
                    nameof(EngineParameters.MaximumSpeed));
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException naming the parameter, with the inclusive range in the
        /// message.
        /// </summary>
        private static void ThrowOutOfRangeIfOutside(double value, double minInclusive, double maxInclusive, string parameterName)
        {
            if (value < minInclusive || value > maxInclusive)
            {
                throw new ArgumentOutOfRangeException(parameterName, $"Value must be in range [{minInclusive}, {maxInclusive}].");
            }
        }
    }
}
