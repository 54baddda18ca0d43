/*
 * Turns an airframe definition and a set of design parameters into an AirframePerformanceReport
 * with empty mass, drag and lift coefficients, minimum speed, size, reliability, production cost,
 * man-days and reference forces. Calculate does this in one pass: it validates inputs and resolves
 * balance tables, then builds component weights into an empty mass. From that mass and the
 * parameters it derives geometry and aerodynamic coefficients, then the cost and work breakdowns.
 * The breakdowns come from static helpers that append labelled items to a list while updating a
 * running total passed by ref. The only instance state is the two injected services, used at the
 * end for sea-level forces.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Math;
using GalviVo.Core.Physics;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Airframes
{
    /// <summary>
    /// Holds no state besides the two readonly services, and every helper below is static and works
    /// only on its arguments.
    /// </summary>
    public sealed class AirframeCalculator : IAirframeCalculator
    {
        private readonly IAerodynamicsCalculator _aerodynamicsCalculator;
        private readonly IAtmosphereModel _atmosphereModel;

        /// <summary>
        /// Both services are required, and a null for either throws ArgumentNullException here, so
        /// Calculate never has to check them.
        /// </summary>
        public AirframeCalculator(
            IAerodynamicsCalculator aerodynamicsCalculator,
            IAtmosphereModel atmosphereModel)
        {
            _aerodynamicsCalculator = aerodynamicsCalculator
                ?? throw new ArgumentNullException(nameof(aerodynamicsCalculator));
            _atmosphereModel = atmosphereModel
                ?? throw new ArgumentNullException(nameof(atmosphereModel));
        }

        /// <summary>
        /// When technologyEffects is null, the sanitized campaign multipliers stand in for each of
        /// its per-component factors: the airframe multiplier for mass, materials and work, and the
        /// aerodynamics multiplier for drag and lift.
        /// </summary>
        public AirframePerformanceReport Calculate(
            AirframeDefinition definition,
            AirframeParameters parameters,
            HistoricalCampaignTechnologyModifiers? technologyModifiers = null,
            AirframeTechnologyEffects technologyEffects = null)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Validation runs before any arithmetic, so the formulas below can rely on whatever
            // ranges Validate enforces. technologyEffects is validated only when it is supplied.
            definition.Validate();
            parameters.Validate();
            technologyEffects?.Validate();

            // Sanitize accepts the nullable modifiers, so the rest of the method works with a
            // non-null value whether or not modifiers were passed.
            HistoricalCampaignTechnologyModifiers technology =
                HistoricalCampaignTechnologyModifiers.Sanitize(technologyModifiers);

            AircraftConstructionStandardEffects constructionStandardEffects =
                AircraftConstructionStandardBalance.GetEffects(parameters.ConstructionStandard);

            // Computed only on request. From here on, a null modularWingProfile selects the legacy
            // WingProfile enum branches. A non-null one replaces those branches with its own mass,
            // drag, lift, load-factor and cost figures.
            ModularWingProfile modularWingProfile =
                parameters.UseModularWingProfile ? WingProfileCalculator.Calculate(parameters) : null;

            // materialCostFactor enters only the reliability product below, not the cost
            // breakdown: wood/fabric 0.93, aluminum 1.0, any other material 1.08.
            double materialCostFactor = parameters.MaterialType == MaterialType.WoodFabric
                ? 0.93
                : parameters.MaterialType == MaterialType.Aluminum
                    ? 1.0
                    : 1.08;

            // Truss raises and monocoque lowers this weight multiplier, and any other structure
            // stays at 1.0. It multiplies both airframeWeight and materialWeight.
            double structureWeightFactor = parameters.StructureType == StructureType.Truss
                ? 1.12
                : parameters.StructureType == StructureType.Monocoque
                    ? 0.94
                    : 1.0;

            // structureModeFactor enters only the reliability product and moves the opposite way
            // from the weight factor: truss 0.95, monocoque 1.05.
            double structureModeFactor = parameters.StructureType == StructureType.Truss
                ? 0.95
                : parameters.StructureType == StructureType.Monocoque
                    ? 1.05
                    : 1.0;

            // Ratio of the chosen wing area to the reference area, with 1.0 when the reference is
            // at or below 1e-9 to avoid dividing by zero. Example: 30 m² against a 15 m² reference
            // gives 2.0.
            double wingAreaFactor = definition.ReferenceWingAreaSquareMeters > 1e-9
                ? parameters.WingAreaSquareMeters / definition.ReferenceWingAreaSquareMeters
                : 1.0;

            // Interpolated once and reused for wing mass, zero-lift drag and minimum speed.
            AspectRatioEffectPoint aspectRatioEffect = ResolveAspectRatioEffects(
                parameters.WingAspectRatio);

            PrecisionEngineeringEffects precisionEngineering =
                PrecisionEngineeringBalance.GetEffects(parameters.PrecisionEngineeringLevel);

            // The area ratio is floored at 0.2, raised to the 1.28 power and clamped to 0.3–40.
            // Example: ratio 2.0 gives about 2.43 times the base structural weight. Ratio 0.1 is
            // raised to 0.2, giving about 0.128, which the clamp lifts to 0.3.
            double fuselageWeight = definition.BaseStructuralWeightKilograms * Numeric.Clamp(
                System.Math.Pow(
                    System.Math.Max(wingAreaFactor, 0.2),
                    1.28),
                0.3,
                40.0);

            // Fuel counts at 0.72 kg per liter and each crew member at 88 kg. Each engine adds 42
            // kg plus 0.012 kg per square meter of wing.
            double fuelWeight = parameters.FuelAmountLiters * 0.72;
            double pilotWeight = parameters.CrewCount * 88.0;
            double engineSupportWeight = parameters.EngineCount * (
                42.0 + parameters.WingAreaSquareMeters * 0.012);

            // Wing mass has two terms. One is absolute, from wing area to the 1.44 power. The
            // other is proportional to base structural weight, scaled by the area ratio to the 1.7
            // power. The aspect-ratio mass multiplier applies to both.
            double wingScaleWeight = System.Math.Pow(
                parameters.WingAreaSquareMeters,
                1.44) * 5.0;
            double wingBaseWeight = definition.BaseStructuralWeightKilograms *
                0.07 * System.Math.Pow(System.Math.Max(wingAreaFactor, 0.2), 1.7);
            double wingAspectRatioMassMultiplier = aspectRatioEffect.WingMassMultiplier;
            wingScaleWeight *= wingAspectRatioMassMultiplier;
            wingBaseWeight *= wingAspectRatioMassMultiplier;
            // Wing systems weigh 1.18 kg per square meter plus 0.18 per engine. Example: 20 m²
            // with two engines gives 20 × 1.54 = 30.8 kg.
            double wingSystemWeight = parameters.WingAreaSquareMeters * (1.18 + parameters.EngineCount * 0.18);
            // This sum is taken before the modular profile multiplier below. wingScaleWeightRatio
            // is built from it, so that ratio uses the wing weight without the profile multiplier.
            double wingStructureWeight = wingScaleWeight + wingBaseWeight;

            // Applied after the aspect-ratio multiplier, so the two compound. Every later use of
            // wingScaleWeight and wingBaseWeight sees the result.
            if (modularWingProfile != null)
            {
                wingScaleWeight *= modularWingProfile.WingMassMultiplier;
                wingBaseWeight *= modularWingProfile.WingMassMultiplier;
            }

            // This is the wing structure's share of fuselage, wing and wing-systems weight. It
            // scales the modular profile's cost and work multipliers so that only the wing's
            // portion of the structural base is adjusted. The 1e-9 floor guards the division.
            double wingScaleWeightRatio = wingStructureWeight /
                System.Math.Max(fuselageWeight + wingStructureWeight + wingSystemWeight, 1e-9);

            // Gear and tail weights are derived from fuel weight, not from structure. Example: 500
            // kg of fuel gives gear 55 + √500 × 7.5 ≈ 222.7 kg and tails 170 kg.
            double gear = fuelWeight * 0.11 + System.Math.Sqrt(System.Math.Max(fuelWeight, 0.0)) * 7.5;
            double tails = fuelWeight * 0.34;
            // Equipment weighs 52 kg per engine and 26 kg per crew member.
            double equipment = parameters.EngineCount * 52.0 + parameters.CrewCount * 26.0;

            // airframeWeight is a separate figure that leaves out fuel, crew, gear, tails and
            // equipment. It passes through the same structure, wing-position, material,
            // wood-truss, construction-standard and backup factors. In this method it is used only
            // for the report's LandingGearReferenceStructureKilograms.
            double airframeWeight = (
                fuselageWeight + wingScaleWeight + wingBaseWeight + wingSystemWeight +
                engineSupportWeight + parameters.EngineCount * 52.0) * structureWeightFactor *
                GetWingPositionReferenceFactor(parameters.WingPosition);
            // The material factor is resolved from the weight it multiplies, because the
            // wood/fabric factor depends on mass.
            airframeWeight *= ResolveMaterialWeightFactor(
                parameters.MaterialType,
                airframeWeight);
            airframeWeight = ApplySmallWoodTrussWeightModifier(airframeWeight, parameters) *
                constructionStandardEffects.WeightMultiplier;

            if (parameters.HasBackupSystems)
            {
                airframeWeight *= 1.08;
            }

            // Sum of every component before any factor. The technology-effects branch later
            // regroups these same parts into fuselage, wing and systems.
            double structureWeight =
                fuselageWeight + wingScaleWeight + wingBaseWeight + wingSystemWeight +
                gear + tails + engineSupportWeight + equipment;
            // Precision engineering scales only the structure, not fuel and crew. The structure
            // and wing-position factors then apply to the whole sum.
            double materialWeight = (
                structureWeight * precisionEngineering.WeightMultiplier +
                fuelWeight + pilotWeight) * structureWeightFactor *
                GetWingPositionReferenceFactor(parameters.WingPosition);
            // Resolved again from materialWeight, which is larger than airframeWeight. A
            // wood/fabric design can therefore get a higher factor here than in the airframeWeight
            // path.
            double materialWeightMultiplier = ResolveMaterialWeightFactor(
                parameters.MaterialType,
                materialWeight);
            materialWeight *= materialWeightMultiplier;

            if (parameters.HasBackupSystems)
            {
                materialWeight *= 1.08;
            }

            // The 10% saving of the light NACA profile applies only on the legacy path; a modular
            // profile already contributed its own mass multiplier.
            if (modularWingProfile == null &&
                parameters.WingProfile == WingProfileType.Naca4DigitLight)
            {
                materialWeight *= 0.90;
            }

            // Order matters here. The wood-truss deduction is computed from the weight after the
            // material, backup and profile factors but before the construction-standard
            // multiplier.
            materialWeight = ApplySmallWoodTrussWeightModifier(materialWeight, parameters);
            materialWeight *= constructionStandardEffects.WeightMultiplier;

            // Without per-component effects, the whole mass, fuel and crew included, is divided by
            // the campaign airframe efficiency multiplier.
            if (technologyEffects == null)
            {
                materialWeight /= technology.AirframeEfficiencyMultiplier;
            }
            else
            {
                // infrastructureWeight is the combined factor applied since the raw sum: structure
                // type, wing position, material, backup, profile, wood truss and construction
                // standard. It is recovered as a ratio so it can be re-applied after the
                // per-component technology divisions.
                double infrastructureWeight = materialWeight / System.Math.Max(
                    structureWeight *
                    precisionEngineering.WeightMultiplier +
                    fuelWeight + pilotWeight,
                    1e-9);

                // Fuselage, wing and systems masses are each divided by their own technology
                // factor, then scaled by precision engineering and the recovered combined factor.
                // Fuel and crew are added back unscaled, unlike the branch above, where they pass
                // through every factor.
                materialWeight =
                    (fuselageWeight / technologyEffects.FuselageMass +
                    (wingScaleWeight + wingBaseWeight) / technologyEffects.WingMass +
                    (wingSystemWeight + gear + tails + engineSupportWeight + equipment) /
                    technologyEffects.SystemsMass) *
                    precisionEngineering.WeightMultiplier * infrastructureWeight +
                    fuelWeight + pilotWeight;
            }

            Mass emptyMass = Mass.FromKilograms(materialWeight);

            // Cleanliness has two effects. cleanlinessRatio saturates at 20 percent and drives a
            // production add-on, while cleanlinessPenalty shrinks drag linearly. Example: 10
            // percent gives ratio 0.5 and penalty 0.9; 40 percent gives ratio 1.0 and penalty 0.6.
            double cleanlinessPercent = parameters.AerodynamicCleanlinessPercent;
            double cleanlinessRatio = Numeric.Clamp(cleanlinessPercent / 20.0, 0, 1);
            double cleanlinessPenalty = 1 - cleanlinessPercent / 100.0;

            // repainting is the base term of the length estimate, built from wing area and mass in
            // tonnes with floors of 1 m² and 0.1 t. The two coefficients below enlarge it by wing
            // size, capped at 1.7, and by mass, capped at 0.6.
            double repainting = 3.5 +
                System.Math.Pow(System.Math.Max(parameters.WingAreaSquareMeters, 1), 0.46) * 0.8 +
                System.Math.Pow(System.Math.Max(materialWeight / 1000.0, 0.1), 0.31) * 1.35;
            double wingLengthFactor = System.Math.Max(parameters.WingAreaSquareMeters / 30.0, 0.05);
            double wingLengthCoeff = System.Math.Min(1.7, System.Math.Pow(wingLengthFactor, 0.35) * 0.50);
            double fuselageLengthFactor = System.Math.Max(materialWeight / 10000.0, 0.05);
            double fuselageLengthCoeff = System.Math.Min(0.6, System.Math.Pow(fuselageLengthFactor, 0.3) * 0.25);

            // zeroRollLength is reported as AircraftLengthMeters and held to 4–150.
            double zeroRollLength = Numeric.Clamp(
                repainting * (1 + wingLengthCoeff + fuselageLengthCoeff),
                4,
                150);
            // rollingLength is reported as the frontal area and serves as the reference area for
            // zero-lift drag. It mixes 19% of the length with a square-root mass term, clamped to
            // 0.6–140.
            double rollingLength = Numeric.Clamp(
                zeroRollLength * 0.19 + System.Math.Sqrt(System.Math.Max(materialWeight, 0.0)) * 0.0065,
                0.6,
                140);

            // Lift bonus from the wing position, added to the lift coefficient below.
            double wingPositionLiftBonus = parameters.WingPosition == WingPosition.High
                ? 0.08
                : parameters.WingPosition == WingPosition.Low
                    ? 0.03
                    : parameters.WingPosition == WingPosition.Biplane
                        ? 0.30
                        : 0;
            // Only swept wings scale the base lift here, by 0.93. Delta wings are instead cut by
            // 20% after the bonuses are added.
            double wingSweepAdjust = parameters.WingShape == WingShape.Straight
                ? 1.0
                : parameters.WingShape == WingShape.Swept
                    ? 0.93
                    : parameters.WingShape == WingShape.Delta
                        ? 1.0
                        : 1.0;

            // Wing-position drag deltas come from the balance tables, and any other position adds
            // nothing.
            double wingPositionDragDelta = parameters.WingPosition == WingPosition.Low
                ? PlaneDesignerBalance.Airframe.WingPositionDragDeltaLow
                : parameters.WingPosition == WingPosition.High
                    ? PlaneDesignerBalance.Airframe.WingPositionDragDeltaHigh
                    : parameters.WingPosition == WingPosition.Biplane
                        ? PlaneDesignerBalance.Airframe.WingPositionDragDeltaBiplane
                        : 0.0;
            // Straight wings add a little zero-lift drag, while swept and delta wings subtract
            // some.
            double wingSweepDrag = parameters.WingShape == WingShape.Straight
                ? 0.002
                : parameters.WingShape == WingShape.Swept
                    ? -0.003
                    : parameters.WingShape == WingShape.Delta
                        ? -0.001
                        : 0.0;

            // The flag or FlapType.LeadingEdge can trigger the leading-edge effect, so the
            // LeadingEdge entries below are zero. The effect is added once in the block that
            // follows, even when both are set.
            bool legacyLeadingEdgeFlaps = parameters.HasLeadingEdgeFlaps ||
                parameters.FlapType == FlapType.LeadingEdge;

            double flapsLiftBoost = parameters.FlapType == FlapType.None
                ? 0.0
                : parameters.FlapType == FlapType.Plain
                    ? 0.09
                    : parameters.FlapType == FlapType.Fowler
                        ? 0.16
                        : parameters.FlapType == FlapType.LeadingEdge
                            ? 0.0
                            : 0.0;
            double flapsDragBoost = parameters.FlapType == FlapType.None
                ? 0.0
                : parameters.FlapType == FlapType.Plain
                    ? 0.003
                    : parameters.FlapType == FlapType.Fowler
                        ? 0.005
                        : parameters.FlapType == FlapType.LeadingEdge
                            ? 0.0
                            : 0.0;

            // Example: plain flaps together with leading-edge flaps give a lift boost of 0.09 +
            // 0.12 = 0.21 and a drag boost of 0.005.
            if (legacyLeadingEdgeFlaps)
            {
                flapsLiftBoost += 0.12;
                flapsDragBoost += 0.002;
            }

            // landingGearAdjust and tailEffectiveness feed only reliability, while tailDragAdjust
            // goes into zero-lift drag.
            double landingGearAdjust = parameters.LandingGearType == LandingGearType.Fixed
                ? 1.03
                : parameters.LandingGearType == LandingGearType.SemiRetractable
                    ? 1.01
                    : parameters.LandingGearType == LandingGearType.Retractable
                        ? 0.97
                        : 1.0;
            double tailDragAdjust = parameters.TailType == TailType.Classic
                ? 0.0
                : parameters.TailType == TailType.TTail
                    ? -0.001
                    : parameters.TailType == TailType.VTail
                        ? -0.002
                        : parameters.TailType == TailType.Twin
                            ? 0.001
                            : 0.0;
            double tailEffectiveness = parameters.TailType == TailType.Classic
                ? 1.02
                : parameters.TailType == TailType.TTail
                    ? 0.98
                    : parameters.TailType == TailType.VTail
                        ? 0.97
                        : parameters.TailType == TailType.Twin
                            ? 1.01
                            : 1.0;
            // A cowling value of 1.0 gives 0.9, and each unit below that adds 0.12. Example: 0.5
            // gives 0.96. The result is used only in reliability.
            double cowlingAdjust = 0.9 + (1.0 - parameters.EngineCowling) * 0.12;

            // Starts from the definition's base drag plus the shape, position, flap and tail
            // deltas. A small area term is added that is zero at the reference area and negative
            // below it, with the area ratio floored at 0.1. The multipliers then follow in
            // sequence.
            double zeroDragCoefficient = definition.BaseDragCoefficient + wingSweepDrag +
                wingPositionDragDelta + flapsDragBoost +
                tailDragAdjust +
                (System.Math.Sqrt(System.Math.Max(wingAreaFactor, 0.1)) - 1.0) * 0.0012;
            zeroDragCoefficient *= aspectRatioEffect.DragMultiplier;
            zeroDragCoefficient *= constructionStandardEffects.DragMultiplier;
            zeroDragCoefficient *= cleanlinessPenalty;
            zeroDragCoefficient *= precisionEngineering.DragMultiplier;

            if (parameters.HasBackupSystems)
            {
                zeroDragCoefficient *= 1.03;
            }

            // The laminar blend is kept in a variable so the matching lift bonus below uses the
            // same value. It stays 0 on every other path.
            double legacyProfileLaminarProgressAreaBlend = 0;
            if (modularWingProfile == null &&
                parameters.WingProfile == WingProfileType.Laminar6SeriesAerodynamic)
            {
                legacyProfileLaminarProgressAreaBlend =
                    CalculateLaminarProfileAreaEffectBlend(parameters.WingAreaSquareMeters);
                // Example: 275 m² gives a blend of 0.5, so drag is cut by 2.5%.
                zeroDragCoefficient *= 1.0 -
                    (0.05 * legacyProfileLaminarProgressAreaBlend);
            }

            // Dividing by the technology factor means a factor above 1 lowers drag.
            zeroDragCoefficient /= technologyEffects?.BodyDrag ??
                technology.AerodynamicsEfficiencyMultiplier;

            // The clamp comes after every factor, so no combination leaves the range 0.014–0.19.
            // Profile drag below is kept separate and is not clamped.
            zeroDragCoefficient = Numeric.Clamp(zeroDragCoefficient, 0.014, 0.19);

            // Exists only with a modular profile. It gets the construction, cleanliness, precision
            // and technology drag factors, but not the aspect-ratio, backup or area terms applied
            // to zero-lift drag.
            double profileDragCoefficient = modularWingProfile == null
                ? 0.0
                : modularWingProfile.ProfileDragCoefficient *
                    constructionStandardEffects.DragMultiplier *
                    cleanlinessPenalty *
                    precisionEngineering.DragMultiplier /
                    (technologyEffects?.ProfileDrag ??
                    technology.AerodynamicsEfficiencyMultiplier);

            // Reported as EffectiveDragAreaSquareMeters: the zero-lift coefficient times frontal
            // area plus the profile coefficient times wing area. The speed multiplier used for the
            // reference drag force is not included.
            double wingReferenceDrag = zeroDragCoefficient * rollingLength +
                profileDragCoefficient * parameters.WingAreaSquareMeters;

            // A modular profile's maximum lift replaces the definition's base lift. The sweep
            // factor applies only to that base, before the additive bonuses.
            double liftCoefficient = (modularWingProfile?.MaximumLiftCoefficient ??
                    definition.BaseLiftCoefficient) * wingSweepAdjust + wingPositionLiftBonus +
                flapsLiftBoost + (wingAreaFactor - 1.0) * 0.012;
            if (parameters.WingShape == WingShape.Delta)
            {
                liftCoefficient *= 0.8;
            }

            if (modularWingProfile == null &&
                parameters.WingProfile == WingProfileType.Laminar6SeriesAerodynamic)
            {
                liftCoefficient *= 1.0 +
                    (0.05 * legacyProfileLaminarProgressAreaBlend);
            }
            else if (modularWingProfile == null &&
                parameters.WingProfile == WingProfileType.SymmetricalAcrobatic)
            {
                liftCoefficient *= 0.9;
            }

            liftCoefficient *= technologyEffects?.Lift ??
                technology.AerodynamicsEfficiencyMultiplier;
            // Legacy lift is clamped to 0.5–1.8. A modular profile's lift has only a 0.1 floor, so
            // it can exceed 1.8.
            liftCoefficient = modularWingProfile == null
                ? Numeric.Clamp(liftCoefficient, 0.5, 1.8)
                : System.Math.Max(0.1, liftCoefficient);

            // Wing area is floored at 1 m² to keep the loading finite.
            double wingLoadingKgPerSqm = materialWeight /
                System.Math.Max(parameters.WingAreaSquareMeters, 1);
            // Starts at 92 km/h and falls by 0.18 per kg/m² of loading, then gets additive
            // position, flap and tail terms. Example: loading 100 kg/m² gives 74; a high wing adds
            // 4 and Fowler flaps add 6, giving 84 before the multipliers.
            double minimumSpeedKph = 92 - wingLoadingKgPerSqm * 0.18;
            minimumSpeedKph += parameters.WingPosition == WingPosition.High
                ? 4
                : parameters.WingPosition == WingPosition.Low
                    ? 2
                    : parameters.WingPosition == WingPosition.Biplane
                        ? 8
                        : 0;
            minimumSpeedKph += parameters.FlapType == FlapType.None
                ? -4
                : parameters.FlapType == FlapType.Plain
                    ? 2
                    : parameters.FlapType == FlapType.Fowler
                        ? 6
                        : parameters.FlapType == FlapType.LeadingEdge
                            ? 0
                            : 0;
            if (legacyLeadingEdgeFlaps)
            {
                minimumSpeedKph += 3;
            }

            minimumSpeedKph += parameters.TailType == TailType.Classic
                ? 0
                : parameters.TailType == TailType.TTail
                    ? 4
                    : parameters.TailType == TailType.VTail
                        ? 5
                        : parameters.TailType == TailType.Twin
                            ? 3
                            : 0;
            if (modularWingProfile == null &&
                parameters.WingProfile == WingProfileType.SymmetricalAcrobatic)
            {
                minimumSpeedKph *= 1.1;
            }

            // The multipliers apply after all additive terms, so they scale the whole sum.
            minimumSpeedKph *= aspectRatioEffect.ManeuverabilityMultiplier;
            minimumSpeedKph *= constructionStandardEffects.ManeuverabilityMultiplier;

            // Scales minimum speed by √(load factor / 3.8). A load factor of 3.8 leaves it
            // unchanged, and 7.6 multiplies it by about 1.41.
            if (modularWingProfile != null)
            {
                minimumSpeedKph *= System.Math.Sqrt(
                    modularWingProfile.DesignLoadFactor / 3.8);
            }

            // The final range is 1–100 km/h, so a heavy wing loading that drives the sum negative
            // ends at 1.
            minimumSpeedKph = Numeric.Clamp(minimumSpeedKph, 1, 100);

            // PayloadLimitKilograms is used when set. Otherwise the value is 35% of base
            // structural weight, with a floor of 300.
            double fuelCapacityLiters = parameters.PayloadLimitKilograms ??
                System.Math.Max(300.0, definition.BaseStructuralWeightKilograms * 0.35);

            // This one index, built from wing area, capacity and fuel amount, is the only size
            // input to both base parts cost and base man-days.
            double structuralIndex = ProductionEconomyBalance.CalculateStructuralIndex(
                parameters.WingAreaSquareMeters,
                fuelCapacityLiters,
                parameters.FuelAmountLiters);

            double basePartsCost = ProductionEconomyBalance.CalculateAirframeBaseParts(
                structuralIndex);
            // The base is the first item, and every later adjustment is recorded as a signed
            // amount, so the items always sum to the final total.
            List<ProductionBreakdownItem> partItems = new List<ProductionBreakdownItem>
            {
                new ProductionBreakdownItem(
                    "Physical size (wing, payload and fuel capacity)",
                    basePartsCost)
            };
            double parts = basePartsCost;

            // The material, structure and construction-standard multipliers compound, each
            // computed on the running total.
            AddMultiplierAdjustment(
                partItems,
                $"Material ({parameters.MaterialType})",
                ref parts,
                GetMaterialProductionMultiplier(parameters.MaterialType, true));
            AddMultiplierAdjustment(
                partItems,
                $"Structure ({parameters.StructureType})",
                ref parts,
                GetStructureProductionMultiplier(parameters.StructureType, true));
            AddMultiplierAdjustment(
                partItems,
                $"Construction standard ({parameters.ConstructionStandard})",
                ref parts,
                constructionStandardEffects.ProductionCostMultiplier);
            // Snapshot of the total after the multiplicative steps. Each rate add-on below is a
            // fraction of this fixed base, so add-ons sum rather than compound.
            double partsStructuralBase = parts;

            if (modularWingProfile != null)
            {
                // Example: a wing share of 0.4 with WingCostMultiplier 1.5 adds 20% of the
                // structural base.
                AddRateAdjustment(
                    partItems,
                    "Modular wing profile (wing structure only)",
                    ref parts,
                    partsStructuralBase,
                    wingScaleWeightRatio *
                        (modularWingProfile.WingCostMultiplier - 1.0));
            }

            AddAirframeProductionAddons(
                partItems,
                ref parts,
                partsStructuralBase,
                parameters,
                cleanlinessRatio,
                true);
            // Multiplies everything accumulated so far, add-ons included. A factor of 1.25 cuts
            // the total by 20%.
            AddMultiplierAdjustment(
                partItems,
                "Airframe technology",
                ref parts,
                1.0 / (technologyEffects?.Materials ??
                    technology.AirframeEfficiencyMultiplier));
            // With a minimum of 0, this adds an item only when negative rates, such as biplane or
            // no-flap, pushed the total below zero. It then lifts the total back to 0.
            AddMinimumAdjustment(
                partItems,
                "Minimum airframe cost",
                ref parts,
                0.0);

            ProductionBreakdown partsBreakdown = new ProductionBreakdown(partItems);

            // Man-days follow the same sequence as parts. Passing false to the helpers selects the
            // work-side multipliers and rates.
            double baseManDays = ProductionEconomyBalance.CalculateAirframeBaseManDays(
                structuralIndex);
            List<ProductionBreakdownItem> workItems = new List<ProductionBreakdownItem>
            {
                new ProductionBreakdownItem(
                    "Physical size (wing, payload and fuel capacity)",
                    baseManDays)
            };
            double work = baseManDays;

            AddMultiplierAdjustment(
                workItems,
                $"Material ({parameters.MaterialType})",
                ref work,
                GetMaterialProductionMultiplier(parameters.MaterialType, false));
            AddMultiplierAdjustment(
                workItems,
                $"Structure ({parameters.StructureType})",
                ref work,
                GetStructureProductionMultiplier(parameters.StructureType, false));
            AddMultiplierAdjustment(
                workItems,
                $"Construction standard ({parameters.ConstructionStandard})",
                ref work,
                constructionStandardEffects.ProductionManDaysMultiplier);
            double workStructuralBase = work;

            if (modularWingProfile != null)
            {
                AddRateAdjustment(
                    workItems,
                    "Modular wing profile (wing structure only)",
                    ref work,
                    workStructuralBase,
                    wingScaleWeightRatio *
                        (modularWingProfile.WingWorkMultiplier - 1.0));
            }

            AddAirframeProductionAddons(
                workItems,
                ref work,
                workStructuralBase,
                parameters,
                cleanlinessRatio,
                false);
            AddMultiplierAdjustment(
                workItems,
                "Airframe technology",
                ref work,
                1.0 / (technologyEffects?.Work ??
                    technology.AirframeEfficiencyMultiplier));
            AddMinimumAdjustment(
                workItems,
                "Minimum airframe production time",
                ref work,
                0.0);

            ProductionBreakdown workBreakdown = new ProductionBreakdown(workItems);

            // The base reliability is multiplied by the design factors. Backup systems then add a
            // flat 0.2 and the construction standard adds its delta before precision engineering
            // scales the result. The final value is floored at 0.65.
            double reliability = definition.BaseReliabilityModifier * materialCostFactor *
                structureModeFactor * tailEffectiveness * landingGearAdjust *
                cowlingAdjust * (legacyLeadingEdgeFlaps ? 0.99 : 1.0);

            if (parameters.HasBackupSystems)
            {
                reliability += 0.2;
            }

            reliability += constructionStandardEffects.ReliabilityDelta;
            reliability *= precisionEngineering.ReliabilityMultiplier;
            reliability = System.Math.Max(0.65, reliability);

            // Reference forces are taken at altitude 0 and 100 m/s.
            Density atmosphere = _atmosphereModel.GetDensityAtAltitude(0);
            Speed referenceSpeed = Speed.FromMetersPerSecond(100);
            Area wingArea = Area.FromSquareMeters(parameters.WingAreaSquareMeters);
            Area wingReferenceArea = Area.FromSquareMeters(rollingLength);

            // Lift uses the wing area as its reference, while drag below uses the frontal area.
            Force lift = _aerodynamicsCalculator.CalculateLift(
                atmosphere,
                referenceSpeed,
                wingArea,
                liftCoefficient);

            // The profile term is rescaled by wing area over rollingLength. Against the frontal
            // reference area, the force then equals zero-lift drag on the frontal area plus
            // profile drag on the wing area. The speed multiplier is taken at 360 km/h, the same
            // speed as 100 m/s.
            Force drag = _aerodynamicsCalculator.CalculateDrag(
                atmosphere,
                referenceSpeed,
                wingReferenceArea,
                zeroDragCoefficient + profileDragCoefficient *
                    parameters.WingAreaSquareMeters *
                    (modularWingProfile == null
                        ? 1.0
                        : WingProfileCalculator.CalculateSpeedDragMultiplier(
                            360.0,
                            parameters.WingDesignSpeedKph)) / rollingLength);

            // The landing-gear fields carry airframeWeight, the systems and body technology
            // factors, and the combined cleanliness and precision drag factor out of this method.
            return new AirframePerformanceReport(
                emptyMass,
                zeroDragCoefficient,
                liftCoefficient,
                minimumSpeedKph,
                ProductionCost: parts,
                ProductionManDays: work,
                ReliabilityModifier: reliability,
                ReferenceLiftAtSeaLevel100Ms: lift,
                ReferenceDragAtSeaLevel100Ms: drag,
                AircraftLengthMeters: zeroRollLength,
                AirframeFrontalAreaSquareMeters: rollingLength,
                EffectiveDragAreaSquareMeters: wingReferenceDrag,
                AerodynamicCleanlinessPercent: cleanlinessPercent,
                CostBreakdown: partsBreakdown,
                ProductionManDaysBreakdown: workBreakdown,
                WingProfileDragCoefficient: profileDragCoefficient)
            {
                LandingGearReferenceStructureKilograms = airframeWeight,
                LandingGearSystemsTechnology = technologyEffects?.SystemsMass ??
                    technology.AirframeEfficiencyMultiplier,
                LandingGearBodyTechnology = technologyEffects?.BodyDrag ??
                    technology.AerodynamicsEfficiencyMultiplier,
                LandingGearDragAdjustment = cleanlinessPenalty *
                    precisionEngineering.DragMultiplier
            };
        }

        /// <summary>
        /// Returns the mass factor for a wing position from the balance tables, and 1.0 for any
        /// unlisted position. It applies to both airframeWeight and materialWeight.
        /// </summary>
        private static double GetWingPositionReferenceFactor(WingPosition position)
        {
            switch (position)
            {
                case WingPosition.Low:
                    return PlaneDesignerBalance.Airframe.WingPositionMassFactorLow;
                case WingPosition.High:
                    return PlaneDesignerBalance.Airframe.WingPositionMassFactorHigh;
                case WingPosition.Biplane:
                    return PlaneDesignerBalance.Airframe.WingPositionMassFactorBiplane;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// Records a multiplier's change to the running total as its own item. Example: total 1000
        /// with multiplier 0.7 adds an item of −300 and leaves 700. A multiplier of exactly 1 still
        /// adds a zero item.
        /// </summary>
        private static void AddMultiplierAdjustment(
            List<ProductionBreakdownItem> items,
            string label,
            ref double total,
            double multiplier)
        {
            double amount = total * (multiplier - 1.0);
            items.Add(new ProductionBreakdownItem(label, amount));
            total += amount;
        }

        /// <summary>
        /// Applies the design-option add-ons as fractions of addonBase. parts selects the cost
        /// rates; false selects the man-day rates. Each call appends one item for each non-zero
        /// rate, in a fixed order.
        /// </summary>
        private static void AddAirframeProductionAddons(
            List<ProductionBreakdownItem> items,
            ref double total,
            double addonBase,
            AirframeParameters parameters,
            double cleanlinessRatio,
            bool parts)
        {
            AddRateAdjustment(
                items,
                "Wing shape",
                ref total,
                addonBase,
                parameters.WingShape == WingShape.Swept
                    ? parts ? 0.12 : 0.15
                    : parameters.WingShape == WingShape.Delta
                        ? parts ? 0.18 : 0.20
                        : 0.0);

            AddRateAdjustment(
                items,
                "Wing position",
                ref total,
                addonBase,
                parameters.WingPosition == WingPosition.High
                    ? parts ? 0.04 : 0.03
                    : parameters.WingPosition == WingPosition.Biplane
                        ? parts ? -0.35 : -0.25
                        : 0.0);

            // A modular profile contributes no rate here, because its cost is handled by the
            // wing-share adjustment in Calculate.
            AddRateAdjustment(
                items,
                "Wing profile",
                ref total,
                addonBase,
                parameters.UseModularWingProfile
                    ? 0.0
                    : parameters.WingProfile == WingProfileType.Naca4DigitLight
                        ? parts ? -0.05 : -0.03
                        : parameters.WingProfile == WingProfileType.Laminar6SeriesAerodynamic
                            ? parts ? 0.12 : 0.18
                            : parameters.WingProfile == WingProfileType.SymmetricalAcrobatic
                                ? parts ? 0.08 : 0.10
                                : 0.0);

            AddRateAdjustment(
                items,
                "Wing aspect ratio",
                ref total,
                addonBase,
                GetAspectRatioProductionRate(parameters.WingAspectRatio, parts));

            AddRateAdjustment(
                items,
                "Tail",
                ref total,
                addonBase,
                parameters.TailType == TailType.TTail
                    ? parts ? 0.04 : 0.06
                    : parameters.TailType == TailType.VTail
                        ? parts ? 0.05 : 0.08
                        : parameters.TailType == TailType.Twin
                            ? parts ? 0.07 : 0.08
                            : 0.0);

            AddRateAdjustment(
                items,
                "Flaps",
                ref total,
                addonBase,
                parameters.FlapType == FlapType.None
                    ? parts ? -0.04 : -0.06
                    : parameters.FlapType == FlapType.Fowler
                        ? parts ? 0.08 : 0.12
                        : parameters.FlapType == FlapType.LeadingEdge
                            ? parts ? 0.10 : 0.14
                            : 0.0);

            // Counted only when the flap type is not already LeadingEdge, so the leading-edge rate
            // is charged once.
            if (parameters.HasLeadingEdgeFlaps &&
                parameters.FlapType != FlapType.LeadingEdge)
            {
                AddRateAdjustment(
                    items,
                    "Leading-edge flaps",
                    ref total,
                    addonBase,
                    parts ? 0.10 : 0.14);
            }

            AddRateAdjustment(
                items,
                "Landing gear",
                ref total,
                addonBase,
                parameters.LandingGearType == LandingGearType.SemiRetractable
                    ? parts ? 0.05 : 0.08
                    : parameters.LandingGearType == LandingGearType.Retractable
                        ? parts ? 0.12 : 0.18
                        : 0.0);

            if (parameters.HasBackupSystems)
            {
                AddRateAdjustment(
                    items,
                    "Backup systems",
                    ref total,
                    addonBase,
                    parts ? 0.08 : 0.12);
            }

            // The saturating ratio applies here, so at 20 percent cleanliness or more the full
            // 0.08 parts rate or 0.25 work rate is charged.
            AddRateAdjustment(
                items,
                "Aerodynamic cleanliness",
                ref total,
                addonBase,
                cleanlinessRatio * (parts ? 0.08 : 0.25));

            // The first engine adds nothing. Example: three engines add 2 × 0.015 of the base in
            // parts.
            int additionalEngines = System.Math.Max(0, parameters.EngineCount - 1);
            AddRateAdjustment(
                items,
                "Additional engine installations",
                ref total,
                addonBase,
                additionalEngines * (parts ? 0.015 : 0.020));
        }

        /// <summary>
        /// Rates within 1e-9 of zero are skipped, so unchosen options leave no item. The amount is
        /// based on addonBase, not the running total. Example: a base of 1000 with two 0.12 rates
        /// ends at 1240, not 1254.4.
        /// </summary>
        private static void AddRateAdjustment(
            List<ProductionBreakdownItem> items,
            string label,
            ref double total,
            double addonBase,
            double rate)
        {
            if (System.Math.Abs(rate) <= 1e-9)
            {
                return;
            }

            double amount = addonBase * rate;
            items.Add(new ProductionBreakdownItem(label, amount));
            total += amount;
        }

        /// <summary>
        /// A step function: up to 10 adds nothing, the bands end at 15, 25 and 35 inclusive, and
        /// anything higher takes the top rate. Example: 12 gives 0.06 for parts and 0.08 for work.
        /// </summary>
        private static double GetAspectRatioProductionRate(
            double aspectRatio,
            bool parts)
        {
            if (aspectRatio <= 10.0)
            {
                return 0.0;
            }

            if (aspectRatio <= 15.0)
            {
                return parts ? 0.06 : 0.08;
            }

            if (aspectRatio <= 25.0)
            {
                return parts ? 0.14 : 0.18;
            }

            if (aspectRatio <= 35.0)
            {
                return parts ? 0.24 : 0.30;
            }

            return parts ? 0.40 : 0.50;
        }

        /// <summary>
        /// Aluminum and any unlisted material keep 1.0. Wood/fabric lowers both cost and work,
        /// while composite raises both.
        /// </summary>
        private static double GetMaterialProductionMultiplier(
            MaterialType material,
            bool parts)
        {
            switch (material)
            {
                case MaterialType.WoodFabric:
                    return parts ? 0.7 : 0.85;
                case MaterialType.Composite:
                    return parts ? 1.45 : 1.30;
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// Only truss changes production, lowering both parts and work.
        /// </summary>
        private static double GetStructureProductionMultiplier(
            StructureType structure,
            bool parts)
        {
            return structure == StructureType.Truss
                ? parts ? 0.85 : 0.90
                : 1.0;
        }

        /// <summary>
        /// When the total falls short, a balancing item raises it to the minimum. Otherwise nothing
        /// is added.
        /// </summary>
        private static void AddMinimumAdjustment(
            List<ProductionBreakdownItem> items,
            string label,
            ref double total,
            double minimum)
        {
            if (total >= minimum)
            {
                return;
            }

            items.Add(new ProductionBreakdownItem(label, minimum - total));
            total = minimum;
        }

        /// <summary>
        /// Linear blend from 1 at 50 m² or less down to 0 at 500 m² or more. Example: 275 m² gives
        /// progress 0.5 and a blend of 0.5.
        /// </summary>
        private static double CalculateLaminarProfileAreaEffectBlend(
            double wingAreaSquareMeters)
        {
            const double fullGrowthAreaSquareMeters = 50;
            const double noAeGrowthAreaSquareMeters = 500;

            if (wingAreaSquareMeters <= fullGrowthAreaSquareMeters)
            {
                return 1.0;
            }

            if (wingAreaSquareMeters >= noAeGrowthAreaSquareMeters)
            {
                return 0.0;
            }

            double progress = Numeric.Clamp(
                (wingAreaSquareMeters - fullGrowthAreaSquareMeters) /
                System.Math.Max(noAeGrowthAreaSquareMeters - fullGrowthAreaSquareMeters, 1e-9),
                0.0,
                1.0);

            return 1.0 - progress;
        }

        /// <summary>
        /// Interpolates linearly between points of the balance curve, read as ascending by aspect
        /// ratio. Requests are clamped to 1–50, and requests beyond the curve's ends take the end
        /// points unchanged. An empty curve, or a pair of adjacent points with equal ratios,
        /// throws. Example with points at 6 and 10 whose drag multipliers are 1.0 and 0.9: a
        /// request of 8 gives weight 0.5 and drag 0.95.
        /// </summary>
        private static AspectRatioEffectPoint ResolveAspectRatioEffects(
            double aspectRatio)
        {
            IReadOnlyList<AspectRatioEffectPoint> curve =
                PlaneDesignerBalance.Airframe.WingAspectRatioEffectCurve;
            if (curve.Count == 0)
            {
                throw new InvalidOperationException(
                    "Wing aspect ratio effect curve is empty.");
            }

            double requested = Numeric.Clamp(aspectRatio, 1.0, 50.0);
            if (requested <= curve[0].AspectRatio)
            {
                return curve[0];
            }

            int lastIndex = curve.Count - 1;
            if (requested >= curve[lastIndex].AspectRatio)
            {
                return curve[lastIndex];
            }

            for (int i = 1; i < curve.Count; i++)
            {
                AspectRatioEffectPoint next = curve[i];
                if (requested > next.AspectRatio)
                {
                    continue;
                }

                AspectRatioEffectPoint previous = curve[i - 1];
                double range = next.AspectRatio - previous.AspectRatio;
                if (range <= 1e-9)
                {
                    throw new InvalidOperationException(
                        $"Wing aspect ratio effect curve has invalid range at index {i}.");
                }

                double weight = (requested - previous.AspectRatio) / range;
                // The returned point carries the requested ratio, with each multiplier
                // interpolated by the same weight.
                return new AspectRatioEffectPoint(
                    requested,
                    previous.DragMultiplier +
                        (next.DragMultiplier - previous.DragMultiplier) * weight,
                    previous.WingMassMultiplier +
                        (next.WingMassMultiplier - previous.WingMassMultiplier) * weight,
                    previous.ManeuverabilityMultiplier +
                        (next.ManeuverabilityMultiplier - previous.ManeuverabilityMultiplier) * weight);
            }

            return curve[lastIndex];
        }

        /// <summary>
        /// Aluminum and unlisted materials are neutral, and composite saves 28%. The wood/fabric
        /// factor depends on the weight being scaled.
        /// </summary>
        private static double ResolveMaterialWeightFactor(
            MaterialType materialType,
            double preMaterialWeightKilograms)
        {
            switch (materialType)
            {
                case MaterialType.Aluminum:
                    return 1.0;
                case MaterialType.Composite:
                    return 0.72;
                case MaterialType.WoodFabric:
                    return ResolveWoodFabricWeightFactor(preMaterialWeightKilograms);
                default:
                    return 1.0;
            }
        }

        /// <summary>
        /// No penalty up to 800 kg; the factor then rises linearly to 1.22 at 12000 kg and stays
        /// there beyond. Example: 6400 kg gives progress 0.5 and a factor of 1.11.
        /// </summary>
        private static double ResolveWoodFabricWeightFactor(
            double preMaterialWeightKilograms)
        {
            const double fullWoodWeightKilograms = 800;
            const double fullAluminumWeightKilograms = 12000;

            if (preMaterialWeightKilograms <= fullWoodWeightKilograms)
            {
                return 1.0;
            }

            double progress = Numeric.Clamp(
                (preMaterialWeightKilograms - fullWoodWeightKilograms) /
                System.Math.Max(fullAluminumWeightKilograms - fullWoodWeightKilograms, 1e-9),
                0.0,
                1.0);

            return 1.0 + (1.22 - 1.0) * progress;
        }

        /// <summary>
        /// Applies only to wood/fabric truss designs strictly between 800 and 3000 kg. The
        /// deduction is 30% times the distance below 3000 as a fraction of 3000. Example: 1500 kg
        /// gives progress 0.5, a 15% cut and 1275 kg. At 800 kg or less nothing is deducted, so
        /// just above 800 the cut is nearly 22%.
        /// </summary>
        private static double ApplySmallWoodTrussWeightModifier(
            double totalWeightKilograms,
            AirframeParameters parameters)
        {
            if (parameters.MaterialType != MaterialType.WoodFabric ||
                parameters.StructureType != StructureType.Truss)
            {
                return totalWeightKilograms;
            }

            const double fullBonusWeightKilograms = 3000.0;
            if (fullBonusWeightKilograms <= 1e-9 ||
                totalWeightKilograms >= fullBonusWeightKilograms ||
                totalWeightKilograms <= 800.0)
            {
                return totalWeightKilograms;
            }

            double progress = Numeric.Clamp(
                (fullBonusWeightKilograms - totalWeightKilograms) /
                fullBonusWeightKilograms,
                0.0,
                1.0);
            double deduction = progress * 0.30;
            return totalWeightKilograms * (1.0 - Numeric.Clamp(deduction, 0.0, 0.95));
        }
    }
}
