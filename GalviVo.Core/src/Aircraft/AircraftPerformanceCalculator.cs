/*
 * Builds an aircraft performance report from an engine and an airframe. It folds durability,
 * category, navigation equipment, precision engineering, propulsion installation and landing gear
 * effects into drag and lift coefficients and a loaded weight. It then finds the top speed at each
 * evaluation altitude by bisecting thrust minus drag, caps jet speeds, and derives the
 * takeoff-limited maximum weight, payload, cruise speed, fuel burn and range. It also sums
 * production parts cost and man-days into itemised breakdowns. The public overloads all funnel
 * into the full Calculate, whose steps depend on order: the speed loop must finish before the
 * speed weight factor and final weight exist, and maximum weight must exist before cruise speed
 * can be solved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;
using GalviVo.Core.Engines;
using GalviVo.Core.Fleet;
using GalviVo.Core.Balance;
using GalviVo.Core.Math;
using GalviVo.Core.Physics;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Aircraft;

using Math = System.Math;

public sealed class AircraftPerformanceCalculator
{
    /// <summary>
    /// The shared altitude list sets how many points the report holds, in this order.
    /// GetSpeedAtAltitude looks up the cruise altitude in these points, so a cruise altitude
    /// missing from the list falls back to the first point's speed.
    /// </summary>
    private static readonly IReadOnlyList<double> EvaluationAltitudes = CoreBalance.Atmosphere.EvaluationAltitudesMeters;

    /// <summary>
    /// Supplies air density for every evaluation altitude, for sea-level takeoff and for the cruise
    /// altitude.
    /// </summary>
    private readonly IAtmosphereModel _atmosphereModel;
    private readonly IAerodynamicsCalculator _aerodynamicsCalculator;

    public AircraftPerformanceCalculator(
        IAtmosphereModel atmosphereModel,
        IAerodynamicsCalculator aerodynamicsCalculator)
    {
        // Both dependencies are checked once here, so the rest of the class never null-checks
        // them.
        _atmosphereModel = atmosphereModel ?? throw new ArgumentNullException(nameof(atmosphereModel));
        _aerodynamicsCalculator = aerodynamicsCalculator ?? throw new ArgumentNullException(nameof(aerodynamicsCalculator));
    }

    /// <summary>
    /// Uses the LightSportAndRecreational category and defaults for everything else.
    /// </summary>
    public AircraftPerformanceReport Calculate(Engine engine, Airframe airframe)
    {
        return Calculate(engine, airframe, AircraftCategory.LightSportAndRecreational);
    }

    /// <summary>
    /// Adds no navigation equipment and leaves the remaining options at their defaults.
    /// </summary>
    public AircraftPerformanceReport Calculate(Engine engine, Airframe airframe, AircraftCategory category)
    {
        return Calculate(engine, airframe, category, AircraftNavigationEquipment.None);
    }

    /// <summary>
    /// Fills in an Unrestricted role module, durability level 0 and a 1000-hour service interval,
    /// with no technology effects.
    /// </summary>
    public AircraftPerformanceReport Calculate(
        Engine engine,
        Airframe airframe,
        AircraftCategory category,
        AircraftNavigationEquipment navigationEquipment)
    {
        return Calculate(
            engine,
            airframe,
            category,
            navigationEquipment,
            AircraftCategoryRoleRequirement.Unrestricted,
            0,
            1000);
    }

    public AircraftPerformanceReport Calculate(
        Engine engine,
        Airframe airframe,
        AircraftCategory category,
        AircraftNavigationEquipment navigationEquipment,
        AircraftCategoryRoleRequirement roleModule,
        int constructionDurabilityLevel = 0,
        int serviceIntervalHours = 1000,
        AirframeTechnologyEffects? technologyEffects = null)
    {
        // Null engine or airframe is rejected before any lifecycle or technology validation runs.
        if (engine is null)
        {
            throw new ArgumentNullException(nameof(engine));
        }

        if (airframe is null)
        {
            throw new ArgumentNullException(nameof(airframe));
        }

        // Durability, technology effects (only when supplied) and service interval are checked
        // before any derived value is computed.
        LifecycleCalculator.ValidateDurability(constructionDurabilityLevel);
        technologyEffects?.Validate();
        LifecycleCalculator.ValidateServiceInterval(serviceIntervalHours);
        // Each durability level adds 2% weight, 3.5% production effort and 0.8% drag. For example,
        // level 5 gives 1.10, 1.175 and 1.04, and level 0 leaves all three at 1.0.
        var durabilityWeightMultiplier = 1d + 0.02 * constructionDurabilityLevel;
        var durabilityProductionMultiplier = 1d + 0.035 * constructionDurabilityLevel;
        var durabilityDragMultiplier = 1d + 0.008 * constructionDurabilityLevel;
        var categoryProfile = AircraftCategoryCatalog.GetProfile(category);
        var navigationEffects = AircraftNavigationEquipmentBalance.GetEffects(navigationEquipment);
        var precisionEffects = PrecisionEngineeringBalance.GetEffects(
            airframe.Parameters.PrecisionEngineeringLevel);
        // Engine count multiplies engine mass, thrust, fuel flow, engine cost and engine man-days
        // throughout the method.
        var engineCount = airframe.Parameters.EngineCount;
        var propulsion = PropulsionInstallationCalculator.Calculate(engine, airframe.Parameters);
        // The tiny floor keeps every division by wing area finite when the parameter is zero or
        // negative.
        var wingAreaSquareMeters = System.Math.Max(airframe.Parameters.WingAreaSquareMeters, 1e-9);
        // Base drag is scaled by durability and floored at 0.01 before the wing position and
        // navigation terms are applied below.
        var dragCoefficient = System.Math.Max(
            airframe.Performance.DragCoefficient * durabilityDragMultiplier,
            0.01);
        var wingPositionDragFactor = GetWingPositionSpeedDragFactor(
            airframe.Parameters.WingPosition);
        // The gear is sized for a reference structure plus engine mass, 200 kg of fixed systems,
        // 150 kg per engine and the propulsion installation's extra mass. For example, two 100 kg
        // engines contribute 200 + 200 + 300 kg on top of the reference and propulsion masses.
        var landingGear = LandingGearCalculator.Calculate(
            airframe.Performance.LandingGearReferenceStructureKilograms
            + engine.Performance.Weight.Kilograms * engineCount
            + 200d + engineCount * 150d
            + propulsion.AdditionalMassKilograms,
            airframe.Parameters.LandingGearType,
            airframe.Performance.LandingGearSystemsTechnology,
            airframe.Performance.LandingGearBodyTechnology,
            precisionEffects.WeightMultiplier,
            airframe.Performance.LandingGearDragAdjustment,
            durabilityWeightMultiplier);
        // The propulsion installation rescales gear mass and both drag areas. Length and cost
        // multipliers are set outright, which replaces whatever the gear calculator returned.
        landingGear = landingGear with
        {
            MassKilograms = landingGear.MassKilograms *
                            propulsion.GearMassMultiplier,
            FixedMassKilograms = landingGear.FixedMassKilograms *
                                 propulsion.GearMassMultiplier,
            CruiseDragAreaSquareMeters =
                landingGear.CruiseDragAreaSquareMeters *
                propulsion.GearDragMultiplier,
            ExtendedDragAreaSquareMeters =
                landingGear.ExtendedDragAreaSquareMeters *
                propulsion.GearDragMultiplier,
            LengthMultiplier = propulsion.GearLengthMultiplier,
            CostMultiplier = propulsion.GearCostMultiplier
        };
        // Wing position scales the coefficient before the navigation delta is added, and the
        // result is held to 0.01–0.24. For example, 0.03 × 1.1 + 0.002 gives 0.035.
        dragCoefficient = Numeric.Clamp(
            dragCoefficient * wingPositionDragFactor +
            navigationEffects.DragCoefficientDelta,
            0.01,
            0.24);
        // These three values are captured by the local DragCoefficientAtSpeed function, which
        // picks the modular or legacy drag model from them.
        var hasDeltaWingDragModifier = airframe.Parameters.WingShape == WingShape.Delta;
        var wingProfile = airframe.Parameters.WingProfile;
        var modularProfile = airframe.Parameters.UseModularWingProfile;
        var engineInstallation = EngineInstallationDragCalculator.Calculate(
            engine,
            airframe.Parameters,
            propulsion);
        // Converts drag areas into a coefficient referenced to wing area: body frontal area times
        // the body coefficient, plus the gear cruise area, plus the engine installation area, all
        // divided by wing area. It is zero when the modular profile is off.
        var modularBodyDragCoefficient = modularProfile
            ? (dragCoefficient * airframe.Performance.AirframeFrontalAreaSquareMeters
                + landingGear.CruiseDragAreaSquareMeters
                + engineInstallation.TotalDragArea)
              / wingAreaSquareMeters
            : 0d;
        // Gear and engine installation drag areas expressed per unit of wing area, added by the
        // legacy drag path. For example, (0.5 + 0.3) m² over 16 m² gives 0.05.
        var legacyGearDragCoefficient =
            (landingGear.CruiseDragAreaSquareMeters
             + engineInstallation.TotalDragArea)
            / wingAreaSquareMeters;
        // Wing profile drag is scaled by durability, wing position and the propulsion multiplier
        // here. The modular path therefore does not apply those factors again per speed.
        var modularWingDragCoefficient = modularProfile
            ? airframe.Performance.WingProfileDragCoefficient
              * durabilityDragMultiplier
              * wingPositionDragFactor
              * propulsion.WingProfileDragMultiplier
            : 0d;
        // The modular profile only guards against zero, while the legacy profile clamps to
        // 0.35–2.2. The propulsion lift multiplier is applied after the clamp, so the legacy value
        // can end up outside that range.
        var wingLiftCoefficient = modularProfile
            ? Math.Max(airframe.Performance.LiftCoefficient, 0.000000001)
            : Numeric.Clamp(airframe.Performance.LiftCoefficient, 0.35, 2.2);
        wingLiftCoefficient *= propulsion.WingLiftMultiplier;
        // Fuel mass uses 0.72 kg per litre.
        var fuelMassKilograms = airframe.Parameters.FuelAmountLiters * 0.72;
        // Fuel is removed from the airframe's total weight to get an empty weight, floored at 50
        // kg; fuel is added back separately below.
        var emptyWeightKilograms = Math.Max(50.0, airframe.Performance.TotalWeight.Kilograms - fuelMassKilograms);
        var engineMassKilograms = engine.Performance.Weight.Kilograms * engineCount;
        // Systems mass is 200 kg, plus 150 kg per engine, plus 200 kg per crew member. For
        // example, one engine and two crew give 750 kg before the small-aircraft factor.
        var loadedSystemsMassKilograms = 200.0 + engineCount * 150.0 + airframe.Parameters.CrewCount * 200.0;
        loadedSystemsMassKilograms *= CalculateSmallAircraftSystemsMassFactor(
            engine,
            airframe);
        if (technologyEffects != null)
        {
            // A technology SystemsMass above 1 lightens the systems and one below 1 makes them
            // heavier.
            loadedSystemsMassKilograms /= technologyEffects.SystemsMass;
        }
        var categoryWeightModifierKilograms = categoryProfile.WeightModifierKilograms;
        // Durability scales only the empty weight here. The speed weight factor and the gear mass
        // are applied after the speed envelope is known.
        var baseLoadedWeightKilograms =
            emptyWeightKilograms * durabilityWeightMultiplier +
            engineMassKilograms +
            loadedSystemsMassKilograms +
            categoryWeightModifierKilograms +
            navigationEffects.ExtraWeightKilograms +
            propulsion.AdditionalMassKilograms;

        var evaluatedPoints = new AircraftPerformancePoint[EvaluationAltitudes.Count];
        for (var pointIndex = 0; pointIndex < EvaluationAltitudes.Count; pointIndex++)
        {
            var altitude = EvaluationAltitudes[pointIndex];
            var density = _atmosphereModel.GetDensityAtAltitude(altitude).KilogramsPerCubicMeter;
            // The local drag function is passed as a delegate so the solver can query a
            // speed-dependent drag coefficient at each trial speed.
            var maxSpeed = CalculateInstalledMaximumSpeed(
                engine,
                altitude,
                engineCount,
                density,
                wingAreaSquareMeters,
                DragCoefficientAtSpeed,
                propulsion,
                airframe.Parameters.WingDesignSpeedKph);

            // The category speed modifier is added after the force balance is solved, and the
            // point is floored at zero speed.
            maxSpeed += categoryProfile.SpeedModifierMetersPerSecond;
            evaluatedPoints[pointIndex] = new AircraftPerformancePoint(altitude, Math.Max(0, maxSpeed));
        }

        // Must run before the peak speed is read, so the speed weight factor sees the capped jet
        // speeds.
        ApplyJetSpeedEnvelope(evaluatedPoints, engine, category);
        // Uses the single fastest point across all altitudes.
        var speedWeightFactor = CalculateSpeedWeightFactor(
            GetMaximumSpeedKilometersPerHour(evaluatedPoints));
        baseLoadedWeightKilograms *= speedWeightFactor;
        // Gear mass is added after the speed factor, so the gear is never scaled by it.
        baseLoadedWeightKilograms += landingGear.MassKilograms;

        // The 5% margin applies to the dry loaded weight only, and fuel is added unscaled. For
        // example, a 1000 kg base with 100 kg of fuel gives 1150 kg.
        var equipmentIndependentLoadedWeightKilograms = baseLoadedWeightKilograms * 1.05 + fuelMassKilograms;

        var seaLevelDensity = _atmosphereModel.GetDensityAtAltitude(0).KilogramsPerCubicMeter;
        // For shaft-power engines, thrust is rescaled by takeoff efficiency relative to 0.82, so
        // an installation with exactly 0.82 takeoff efficiency leaves it unchanged.
        var seaLevelThrust = GetThrustAtAltitude(engine, 0) * engineCount *
                             propulsion.AveragePowerMultiplier *
                             (engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
                                 ? propulsion.TakeoffEfficiency / 0.82
                                 : 1.0);
        // Reverse thrust lengthens the effective runway by 20%, which raises the takeoff-limited
        // weight by about 9.5% through the square root below.
        var runwayLength = GetRunwayLengthMeters(airframe.Parameters.RunwayType) *
                           (engine.Parameters.HasReverseThrust ? 1.2 : 1.0);
        // The modular profile uses its wing lift coefficient directly, while the legacy profile
        // maps it onto the 1.68–2.835 takeoff range.
        var takeoffLiftCoefficient = modularProfile
            ? wingLiftCoefficient
            : CalculateTakeoffLiftCoefficient(wingLiftCoefficient);
        var maxWeightKilograms = CalculateMaximumWeightKilograms(
            runwayLength,
            seaLevelDensity,
            wingAreaSquareMeters,
            seaLevelThrust,
            takeoffLiftCoefficient);
        // Maximum weight never drops below the loaded weight, so the payload below is zero rather
        // than negative for underpowered designs.
        maxWeightKilograms = Math.Max(maxWeightKilograms, equipmentIndependentLoadedWeightKilograms);
        var payloadCapacityKilograms = Math.Max(
            0.0,
            maxWeightKilograms - equipmentIndependentLoadedWeightKilograms);
        // An explicit payload limit can only lower payload, and a negative limit counts as zero.
        // Maximum weight is then rebuilt so that it always equals loaded weight plus payload.
        if (airframe.Parameters.PayloadLimitKilograms is { } explicitPayloadLimitKilograms)
        {
            payloadCapacityKilograms = Math.Min(
                payloadCapacityKilograms,
                Math.Max(0.0, explicitPayloadLimitKilograms));
            maxWeightKilograms = equipmentIndependentLoadedWeightKilograms + payloadCapacityKilograms;
        }

        // Turbojets and turbofans cruise at 10 000 m; every other engine type cruises at 5000 m.
        var cruiseAltitudeMeters = engine.Definition.EngineType == EngineType.Turbojet ||
                                   engine.Definition.EngineType == EngineType.Turbofan
            ? 10000.0
            : 5000.0;
        var cruiseDensity = _atmosphereModel.GetDensityAtAltitude(cruiseAltitudeMeters).KilogramsPerCubicMeter;
        // The modular profile cruises at 55% of its lift coefficient, which raises cruise speed by
        // about 35% compared with using the full coefficient.
        var cruiseLiftCoefficient = modularProfile ? wingLiftCoefficient * 0.55 : wingLiftCoefficient;
        // The speed at which lift at maximum weight equals weight at cruise density.
        var cruiseSpeedMetersPerSecond = CalculateCruiseSpeedMetersPerSecond(
            maxWeightKilograms * 9.80665,
            cruiseDensity,
            wingAreaSquareMeters,
            cruiseLiftCoefficient);
        var maxSpeedAtCruiseAltitude = Math.Max(0, GetSpeedAtAltitude(evaluatedPoints, cruiseAltitudeMeters));
        // The 35 m/s floor yields to the available top speed, so an aircraft that cannot reach 35
        // m/s cruises at its top speed. A zero top speed gives a zero cruise speed.
        var minimumCruiseSpeed = Math.Min(35.0, maxSpeedAtCruiseAltitude);
        cruiseSpeedMetersPerSecond = Numeric.Clamp(
            cruiseSpeedMetersPerSecond,
            minimumCruiseSpeed,
            maxSpeedAtCruiseAltitude);
        // Re-solves the force balance at cruise altitude without the category modifier or the jet
        // envelope. Despite its name, this value is a speed, and it caps cruise speed to the raw
        // thrust-drag balance.
        var cruiseDragAt = CalculateInstalledMaximumSpeed(
            engine,
            cruiseAltitudeMeters,
            engineCount,
            cruiseDensity,
            wingAreaSquareMeters,
            DragCoefficientAtSpeed,
            propulsion,
            airframe.Parameters.WingDesignSpeedKph);
        cruiseSpeedMetersPerSecond = Math.Min(cruiseSpeedMetersPerSecond, cruiseDragAt);
        // Required thrust is the drag at the final cruise speed, using the same speed-dependent
        // coefficient as the top-speed solve.
        var cruiseDragCoefficient = DragCoefficientAtSpeed(cruiseSpeedMetersPerSecond);
        var cruiseRequiredThrustNewtons = 0.5 * cruiseDensity * cruiseSpeedMetersPerSecond *
                                          cruiseSpeedMetersPerSecond * wingAreaSquareMeters *
                                          cruiseDragCoefficient;
        var cruisePropulsiveEfficiency = GetPropulsiveEfficiency(
            propulsion,
            cruiseSpeedMetersPerSecond,
            airframe.Parameters.WingDesignSpeedKph);
        // The floor keeps the load-fraction division finite when installed thrust is zero.
        var cruiseAvailableThrustNewtons = Math.Max(GetInstalledThrustAtSpeed(
                engine,
                cruiseAltitudeMeters,
                cruiseSpeedMetersPerSecond,
                propulsion,
                airframe.Parameters.WingDesignSpeedKph) * engineCount,
            0.000000001);
        // The fraction is held to 0–1, so the fuel-flow model never sees more than full load, even
        // when required thrust exceeds what is available.
        var cruiseLoadFraction = Numeric.Clamp(
            cruiseRequiredThrustNewtons / cruiseAvailableThrustNewtons,
            0.0,
            1.0);
        var fuelFlow = EngineFuelFlowCalculator.Calculate(
            engine,
            cruiseAltitudeMeters,
            cruiseLoadFraction);
        // Every fuel figure below is scaled by engine count and the category's consumption
        // multiplier.
        var fuelFlowMultiplier = engineCount * categoryProfile.FuelConsumptionMultiplier;
        var baselineFuelBurnKilogramsPerHour =
            fuelFlow.BaselineKilogramsPerHour * fuelFlowMultiplier;
        var workingFuelBurnKilogramsPerHour =
            fuelFlow.VariableKilogramsPerHour * fuelFlowMultiplier;
        // The 0.12 kg/h floor keeps the range division finite.
        var fuelBurnKilogramsPerHour = Math.Max(
            0.12,
            fuelFlow.TotalKilogramsPerHour * fuelFlowMultiplier);
        // Whatever the total exceeds baseline plus working is moved into baseline, so afterwards
        // the two components sum to at least the total. For example, a total of 0.12 with baseline
        // 0.02 and working 0.05 raises baseline to 0.07.
        baselineFuelBurnKilogramsPerHour += Math.Max(
            0.0,
            fuelBurnKilogramsPerHour - baselineFuelBurnKilogramsPerHour -
            workingFuelBurnKilogramsPerHour);
        // Hours of fuel times cruise speed in km/h. For example, 100 kg at 20 kg/h lasts 5 h, and
        // at 55.6 m/s (200 km/h) that gives 1000 km.
        var range = fuelMassKilograms / fuelBurnKilogramsPerHour * (cruiseSpeedMetersPerSecond * 3.6);
        var lengthMeters = CalculateAircraftLengthMeters(maxWeightKilograms, wingAreaSquareMeters);
        var bodyFrontalAreaSquareMeters = CalculateBodyFrontalAreaSquareMeters(
            maxWeightKilograms,
            wingAreaSquareMeters);
        // Engine frontal area per engine times count, plus the empirical body area.
        var frontalAreaSquareMeters = engine.Performance.EngineFrontalAreaSquareMeters * engineCount +
                                      bodyFrontalAreaSquareMeters;
        // The product of the cruise drag coefficient and a reference area: wing area for the
        // modular profile, total frontal area otherwise.
        var cruiseDragNewtons = cruiseDragCoefficient *
                                (modularProfile ? wingAreaSquareMeters : frontalAreaSquareMeters);
        // Legacy path: applies the delta-wing and NACA light modifiers (each clamped to
        // 0.01–0.24), multiplies by the propulsion wing-profile factor, then adds the gear and
        // installation coefficient. Modular path: combines the body coefficient with the prescaled
        // wing coefficient under its own speed multipliers.
        double DragCoefficientAtSpeed(double speed)
        {
            if (!modularProfile)
            {
                return ApplySpeedDependentWingDragModifiers(
                           dragCoefficient,
                           hasDeltaWingDragModifier,
                           wingProfile,
                           speed) *
                       propulsion.WingProfileDragMultiplier +
                       legacyGearDragCoefficient;
            }

            return CalculateModularDragCoefficient(
                modularBodyDragCoefficient,
                modularWingDragCoefficient,
                hasDeltaWingDragModifier,
                airframe.Parameters.WingDesignSpeedKph,
                speed);
        }
        // Each tonne of maximum weight costs 0.35 points, and the result is held to 1–100. For
        // example, 60 − 2000 × 0.00035 gives 59.3.
        var maneuverabilityRating = Numeric.Clamp(
            airframe.Performance.Maneuverability - maxWeightKilograms * 0.00035,
            1,
            100);
        // Category, navigation and propulsion reliability deltas are summed into one additive term
        // applied after the airframe modifier.
        var reliability = CalculateOverallReliability(
            engine.Performance.Reliability *
            propulsion.AverageReliabilityMultiplier,
            airframe.Performance.ReliabilityModifier,
            engineCount,
            categoryProfile.ReliabilityModifierDelta +
            navigationEffects.ReliabilityDelta +
            propulsion.OverallReliabilityBonus);
        // The role module cost and man-days are the airframe base figures times role-specific
        // rates.
        var productionPartsCost = airframe.Performance.ProductionCost *
                                  ProductionEconomyBalance.GetRolePartsRate(roleModule);
        var productionManDays = airframe.Performance.ProductionManDays *
                                ProductionEconomyBalance.GetRoleManDaysRate(roleModule);
        var productionPartsNavigation = CalculateNavigationParts(
            navigationEquipment,
            airframe.Performance.ProductionCost);
        var productionManDaysNavigation = CalculateNavigationManDays(
            navigationEquipment,
            airframe.Performance.ProductionManDays);
        // Durability cost is only the excess over the base: base cost times (multiplier − 1).
        // Level 0 therefore adds nothing.
        var airframeDurabilityPartsCost = airframe.Performance.ProductionCost *
                                          (durabilityProductionMultiplier - 1.0);
        var airframeDurabilityManDays = airframe.Performance.ProductionManDays *
                                        (durabilityProductionMultiplier - 1.0);
        // Propeller cost is 3% of complete production cost times the excess gear cost multiplier,
        // split 65% to parts and 35% to labour at 80 per man-day. For example, 100 000 with
        // multiplier 1.2 gives 600, so 390 parts and 2.625 man-days.
        var propellerPartsCost = 0.03 * airframe.Performance.CompleteProductionCost *
                                 (propulsion.GearCostMultiplier - 1.0);
        var propulsionPartsCost = propulsion.AdditionalMaterialCost + propellerPartsCost * 0.65;
        var propulsionManDays = propulsion.AdditionalManDays + propellerPartsCost * 0.35 / 80.0;
        var airframePartsCost = airframe.Performance.ProductionCost + airframeDurabilityPartsCost +
                                productionPartsCost + productionPartsNavigation + propulsionPartsCost;
        var airframeManDays = airframe.Performance.ProductionManDays + airframeDurabilityManDays +
                              productionManDays + productionManDaysNavigation + propulsionManDays;
        var enginesPartsCost = engine.Performance.Cost * engineCount;
        var enginesManDays = engine.Performance.ProductionManDays * engineCount;
        // Precision multipliers are applied separately to airframe and engine totals, so the
        // report can expose each side already scaled.
        var airframePrecisionPartsCost = airframePartsCost *
                                         precisionEffects.ProductionCostMultiplier;
        var airframePrecisionManDays = airframeManDays *
                                       precisionEffects.ProductionManDaysMultiplier;
        var enginesPrecisionPartsCost = enginesPartsCost *
                                        precisionEffects.ProductionCostMultiplier;
        var enginesPrecisionManDays = enginesManDays *
                                      precisionEffects.ProductionManDaysMultiplier;
        var productionPartsCostTotal = airframePrecisionPartsCost + enginesPrecisionPartsCost;
        var productionManDaysTotal = airframePrecisionManDays + enginesPrecisionManDays;
        // The cost and man-day breakdowns share one builder, fed with parallel inputs so their
        // item lists line up.
        var productionCostBreakdown = BuildAircraftProductionBreakdown(
            airframe.Performance.CostBreakdown,
            airframe.Performance.ProductionCost,
            engine.Performance.CostBreakdown,
            engine.Performance.Cost,
            engineCount,
            productionPartsCost,
            $"Role module ({roleModule})",
            productionPartsNavigation,
            "Navigation equipment",
            precisionEffects.ProductionCostMultiplier,
            precisionEffects.Level,
            airframeDurabilityPartsCost,
            propulsionPartsCost);
        var productionManDaysBreakdown = BuildAircraftProductionBreakdown(
            airframe.Performance.ProductionManDaysBreakdown,
            airframe.Performance.ProductionManDays,
            engine.Performance.ProductionManDaysBreakdown,
            engine.Performance.ProductionManDays,
            engineCount,
            productionManDays,
            $"Role module ({roleModule})",
            productionManDaysNavigation,
            "Navigation equipment",
            precisionEffects.ProductionManDaysMultiplier,
            precisionEffects.Level,
            airframeDurabilityManDays,
            propulsionManDays);

        // The same fuel burn figure fills all three fuel-burn slots of the constructor.
        return new AircraftPerformanceReport(
            Array.AsReadOnly(evaluatedPoints),
            range,
            Mass.FromKilograms(payloadCapacityKilograms),
            productionPartsCostTotal,
            productionManDaysTotal,
            reliability,
            Mass.FromKilograms(equipmentIndependentLoadedWeightKilograms),
            maxWeightKilograms,
            equipmentIndependentLoadedWeightKilograms,
            baseLoadedWeightKilograms,
            lengthMeters,
            frontalAreaSquareMeters,
            cruiseDragNewtons,
            cruiseSpeedMetersPerSecond,
            cruiseAltitudeMeters,
            fuelBurnKilogramsPerHour,
            fuelBurnKilogramsPerHour,
            fuelBurnKilogramsPerHour,
            productionCostBreakdown,
            productionManDaysBreakdown,
            airframePrecisionPartsCost,
            airframePrecisionManDays,
            enginesPrecisionPartsCost,
            enginesPrecisionManDays)
        {
            LandingGear = landingGear,
            PropulsionInstallation = propulsion,
            EngineInstallationDrag = engineInstallation,
            CruiseRequiredThrustNewtons = cruiseRequiredThrustNewtons,
            CruiseAvailableThrustNewtons = cruiseAvailableThrustNewtons,
            CruiseRequiredShaftPowerKilowatts = engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
                ? cruiseRequiredThrustNewtons * cruiseSpeedMetersPerSecond /
                  (1000.0 * cruisePropulsiveEfficiency)
                : 0.0,
            CruisePropulsiveEfficiency = cruisePropulsiveEfficiency,
            CruiseLoadFraction = cruiseLoadFraction,
            CruiseBaselineFuelBurnKilogramsPerHour = baselineFuelBurnKilogramsPerHour,
            CruiseWorkingFuelBurnKilogramsPerHour = workingFuelBurnKilogramsPerHour,
            CruiseFullLoadFuelBurnKilogramsPerHour = fuelFlow.FullLoadKilogramsPerHour * fuelFlowMultiplier,
            ExpectedLifeHours = LifecycleCalculator.CalculateExpectedLifeHours(
                category,
                reliability,
                serviceIntervalHours,
                constructionDurabilityLevel)
        };
    }

    /// <summary>
    /// Items are appended in a fixed order: propulsion, durability, airframe, engines, role,
    /// navigation, and a final precision line. Near-zero amounts are skipped, although durability
    /// is skipped only when not positive. When a source breakdown exists, its items replace the
    /// single total, and engine items are multiplied by engine count. The precision line is
    /// subtotal × (multiplier − 1), so the subtotal plus that line equals the subtotal times the
    /// multiplier.
    /// </summary>
    private static ProductionBreakdown BuildAircraftProductionBreakdown(
        ProductionBreakdown? airframeBreakdown,
        double airframeTotal,
        ProductionBreakdown? engineBreakdown,
        double engineTotal,
        int engineCount,
        double roleAmount,
        string roleLabel,
        double navigationAmount,
        string navigationLabel,
        double precisionMultiplier,
        int precisionLevel,
        double durabilityAmount,
        double propulsionAmount = 0.0)
    {
        var items = new List<ProductionBreakdownItem>();
        if (Math.Abs(propulsionAmount) > 1e-9)
        {
            items.Add(new ProductionBreakdownItem("Engine installation, propeller and clearance gear", propulsionAmount));
        }

        if (durabilityAmount > 1e-9)
        {
            items.Add(new ProductionBreakdownItem("Construction durability", durabilityAmount));
        }

        if (airframeBreakdown is null)
        {
            items.Add(new ProductionBreakdownItem("Airframe", airframeTotal));
        }
        else
        {
            foreach (var item in airframeBreakdown.Items)
            {
                items.Add(new ProductionBreakdownItem($"Airframe - {item.Label}", item.Amount));
            }
        }

        if (engineBreakdown is null)
        {
            items.Add(new ProductionBreakdownItem($"Engines ({engineCount}x)", engineTotal * engineCount));
        }
        else
        {
            foreach (var item in engineBreakdown.Items)
            {
                items.Add(new ProductionBreakdownItem(
                    $"Engines ({engineCount}x) - {item.Label}",
                    item.Amount * engineCount));
            }
        }

        if (Math.Abs(roleAmount) > 1e-9)
        {
            items.Add(new ProductionBreakdownItem(roleLabel, roleAmount));
        }
        if (Math.Abs(navigationAmount) > 1e-9)
        {
            items.Add(new ProductionBreakdownItem(navigationLabel, navigationAmount));
        }

        var subtotal = 0.0;
        foreach (var item in items)
        {
            subtotal += item.Amount;
        }

        items.Add(new ProductionBreakdownItem(
            $"Precision engineering (level {precisionLevel})",
            subtotal * (precisionMultiplier - 1.0)));
        return new ProductionBreakdown(items);
    }

    /// <summary>
    /// Each suite costs the larger of a fixed minimum and a share of the airframe parts cost. For
    /// example, 300 000 in airframe parts makes the basic suite max(4000, 6000) = 6000. Any other
    /// equipment value costs nothing.
    /// </summary>
    private static double CalculateNavigationParts(
        AircraftNavigationEquipment navigationEquipment,
        double airframeParts)
    {
        return navigationEquipment switch
        {
            AircraftNavigationEquipment.BasicNavigationSuite => Math.Max(4000, airframeParts * 0.02),
            AircraftNavigationEquipment.AdvancedNavigationSuite => Math.Max(15000, airframeParts * 0.05),
            _ => 0
        };
    }

    /// <summary>
    /// Same rule as navigation parts, applied to man-days. For example, 500 airframe man-days makes
    /// the basic suite max(20, 10) = 20.
    /// </summary>
    private static double CalculateNavigationManDays(
        AircraftNavigationEquipment navigationEquipment,
        double airframeManDays)
    {
        return navigationEquipment switch
        {
            AircraftNavigationEquipment.BasicNavigationSuite => Math.Max(20, airframeManDays * 0.02),
            AircraftNavigationEquipment.AdvancedNavigationSuite => Math.Max(60, airframeManDays * 0.05),
            _ => 0
        };
    }

    /// <summary>
    /// Thrust-output engines give the same thrust at every speed. Shaft-power engines convert power
    /// to thrust as P·η/v, with speed floored at 1 m/s so static thrust stays finite. For example,
    /// 100 kW at η 0.8 and 50 m/s gives 1600 N.
    /// </summary>
    private static double GetInstalledThrustAtSpeed(
        Engine engine,
        double altitudeMeters,
        double speed,
        PropulsionInstallationReport propulsion,
        double designSpeedKph)
    {
        if (engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons)
        {
            return GetThrustAtAltitude(engine, altitudeMeters) * propulsion.AveragePowerMultiplier;
        }
        var powerKw = engine.Performance.GetPerformanceAtAltitude(altitudeMeters).Output;
        var efficiency = GetPropulsiveEfficiency(propulsion, speed, designSpeedKph);
        return Math.Max(powerKw, 0) * 1000.0 * efficiency *
               propulsion.AveragePowerMultiplier / Math.Max(1, speed);
    }

    private static double GetPropulsiveEfficiency(
        PropulsionInstallationReport propulsion,
        double speed,
        double designSpeedKph)
    {
        // The blend is the speed-to-design-speed ratio held to 0–1. For example, 150 km/h against
        // a 300 km/h design speed sits halfway between takeoff and cruise efficiency.
        var cruiseL = Numeric.Clamp(
            speed * 3.6 / Math.Max(1, designSpeedKph),
            0,
            1);
        return propulsion.TakeoffEfficiency +
               (propulsion.CruiseEfficiency - propulsion.TakeoffEfficiency) * cruiseL;
    }

    private static double CalculateInstalledMaximumSpeed(
        Engine engine,
        double altitude,
        int engineCount,
        double density,
        double wingArea,
        Func<double, double> coefficientAtSpeed,
        PropulsionInstallationReport propulsion,
        double designSpeedKph)
    {
        // Positive margin means total installed thrust still exceeds drag at that speed.
        double Margin(double speed) =>
            GetInstalledThrustAtSpeed(
                    engine,
                    altitude,
                    speed,
                    propulsion,
                    designSpeedKph) * engineCount -
            0.5 * density * speed * speed * wingArea *
            coefficientAtSpeed(speed);

        // No excess thrust even at rest means the aircraft has no top speed.
        if (Margin(0) <= 0)
        {
            return 0;
        }

        var low = 0.0;
        var high = 100.0;
        // Doubles the bracket from 100 m/s and stops at 6400 m/s. If thrust still exceeds drag
        // there, the bisection converges to 6400.
        while (Margin(high) > 0 && high < 6400)
        {
            high *= 2;
        }

        // Bisection for 64 halvings, which shrinks the bracket far below double precision. It
        // assumes margin changes sign only once.
        for (var i = 0; i < 64; i++)
        {
            var mid = (low + high) * 0.5;
            if (Margin(mid) > 0)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }

        return (low + high) * 0.5;
    }

    private static double GetThrustAtAltitude(Engine engine, double altitudeMeters)
    {
        var thrustNewtons = engine.Performance.GetThrustNewtonsAtAltitude(altitudeMeters);
        // Negative thrust from the engine model is treated as none.
        return Math.Max(0, thrustNewtons);
    }

    private static double CalculateMaximumSpeedMetersPerSecond(
        double totalThrustNewtons,
        double densityKilogramsPerCubicMeter,
        double wingAreaSquareMeters,
        double dragCoefficient,
        bool hasDeltaWingDragModifier,
        WingProfileType wingProfile,
        double gearDragCoefficient)
    {
        // Without speed-dependent modifiers, the closed-form balance of thrust against constant
        // drag is exact.
        if (!hasDeltaWingDragModifier && wingProfile != WingProfileType.Naca4DigitLight)
        {
            return CalculateSpeedFromDragCoefficient(
                totalThrustNewtons,
                densityKilogramsPerCubicMeter,
                wingAreaSquareMeters,
                dragCoefficient + gearDragCoefficient);
        }

        var dragCoefficientAtSpeed = dragCoefficient + gearDragCoefficient;
        var speedMetersPerSecond = 0.0;
        // A four-pass fixed-point iteration: solve speed from the current coefficient, then
        // recompute the coefficient at that speed.
        for (var iteration = 0; iteration < 4; iteration++)
        {
            speedMetersPerSecond = CalculateSpeedFromDragCoefficient(
                totalThrustNewtons,
                densityKilogramsPerCubicMeter,
                wingAreaSquareMeters,
                dragCoefficientAtSpeed);
            dragCoefficientAtSpeed =
                ApplySpeedDependentWingDragModifiers(
                    dragCoefficient,
                    hasDeltaWingDragModifier,
                    wingProfile,
                    speedMetersPerSecond) + gearDragCoefficient;
        }

        return speedMetersPerSecond;
    }

    private static double CalculateModularMaximumSpeedMetersPerSecond(
        double totalThrustNewtons,
        double densityKilogramsPerCubicMeter,
        double wingAreaSquareMeters,
        double bodyDragCoefficient,
        double wingDragCoefficient,
        bool hasDeltaWingDragModifier,
        double designSpeedKph)
    {
        // Full drag force at a speed, using the modular speed-dependent coefficient.
        double DragAt(double speed) => 0.5 * densityKilogramsPerCubicMeter *
                                      wingAreaSquareMeters * speed * speed *
                                      CalculateModularDragCoefficient(
                                          bodyDragCoefficient,
                                          wingDragCoefficient,
                                          hasDeltaWingDragModifier,
                                          designSpeedKph,
                                          speed);

        if (totalThrustNewtons <= 0)
        {
            return 0;
        }

        var low = 0.0;
        // Starts the bracket at the constant-coefficient solution (at least 1 m/s) and doubles it
        // until drag reaches thrust. Nothing caps this loop.
        var high = Math.Max(1.0, CalculateSpeedFromDragCoefficient(
            totalThrustNewtons,
            densityKilogramsPerCubicMeter,
            wingAreaSquareMeters,
            bodyDragCoefficient + wingDragCoefficient));
        while (DragAt(high) < totalThrustNewtons)
        {
            high *= 2;
        }

        for (var iteration = 0; iteration < 64; iteration++)
        {
            var speed = (low + high) * 0.5;
            if (DragAt(speed) < totalThrustNewtons)
            {
                low = speed;
            }
            else
            {
                high = speed;
            }
        }

        return (low + high) * 0.5;
    }

    private static double CalculateModularDragCoefficient(
        double bodyDragCoefficient,
        double wingDragCoefficient,
        bool hasDeltaWingDragModifier,
        double designSpeedKph,
        double speedMetersPerSecond)
    {
        var speedKph = speedMetersPerSecond * 3.6;
        var deltaReduction = hasDeltaWingDragModifier
            ? 1.0 - CalculateDeltaWingHighSpeedDragReductionRatio(speedKph)
            : 1.0;
        // The body term is floored at zero. The wing term is floored just above zero, then reduced
        // by the delta-wing ratio and scaled by the wing profile's speed multiplier.
        return Math.Max(0.0, bodyDragCoefficient) +
               Math.Max(wingDragCoefficient, 0.000000001) *
               deltaReduction *
               WingProfileCalculator.CalculateSpeedDragMultiplier(
                   speedKph,
                   designSpeedKph);
    }

    private static double CalculateSpeedFromDragCoefficient(
        double totalThrustNewtons,
        double densityKilogramsPerCubicMeter,
        double wingAreaSquareMeters,
        double dragCoefficient)
    {
        // Solves thrust = ½ρv²S·Cd for v. For example, 2000 N at density 1.225, 16 m² and Cd 0.03
        // gives √(4000/0.588) ≈ 82.5 m/s.
        var thrustToDragDenominator = Math.Max(
            densityKilogramsPerCubicMeter * wingAreaSquareMeters * dragCoefficient,
            0.000000001);
        var maxSpeedSquared =
            2 * totalThrustNewtons / thrustToDragDenominator;
        return Math.Sqrt(Math.Max(0, maxSpeedSquared));
    }

    private static double ApplyDeltaWingHighSpeedDragModifier(
        double baseDragCoefficient,
        bool hasDeltaWingDragModifier,
        double speedMetersPerSecond)
    {
        if (!hasDeltaWingDragModifier)
        {
            return baseDragCoefficient;
        }

        var speedKilometersPerHour = speedMetersPerSecond * 3.6;
        var reductionRatio = CalculateDeltaWingHighSpeedDragReductionRatio(speedKilometersPerHour);
        // The 0.01–0.24 clamp applies only on the delta-wing branch, and non-delta coefficients
        // pass through unchanged.
        return Numeric.Clamp(baseDragCoefficient * (1.0 - reductionRatio), 0.01, 0.24);
    }

    private static double ApplySpeedDependentWingDragModifiers(
        double baseDragCoefficient,
        bool hasDeltaWingDragModifier,
        WingProfileType wingProfile,
        double speedMetersPerSecond)
    {
        var modifiedDragCoefficient = ApplyDeltaWingHighSpeedDragModifier(
            baseDragCoefficient,
            hasDeltaWingDragModifier,
            speedMetersPerSecond);
        // The NACA light increase is applied on top of any delta reduction, then clamped again.
        if (wingProfile != WingProfileType.Naca4DigitLight)
        {
            return modifiedDragCoefficient;
        }

        var speedKilometersPerHour = speedMetersPerSecond * 3.6;
        var dragIncreaseRatio = CalculateNaca4DigitLightDragIncreaseRatio(speedKilometersPerHour);
        return Numeric.Clamp(
            modifiedDragCoefficient * (1.0 + dragIncreaseRatio),
            0.01,
            0.24);
    }

    private static double CalculateDeltaWingHighSpeedDragReductionRatio(double speedKilometersPerHour)
    {
        const double fullDragReductionSpeedKilometersPerHour = 500.0;
        const double maximumDragReductionSpeedKilometersPerHour = 2000.0;
        const double maximumDragReductionRatio = 0.3;

        // No reduction up to 500 km/h, then linear up to 30% at 2000 km/h. For example, 1250 km/h
        // gives 15%.
        if (speedKilometersPerHour <= fullDragReductionSpeedKilometersPerHour)
        {
            return 0.0;
        }

        var transitionRange = Math.Max(
            maximumDragReductionSpeedKilometersPerHour - fullDragReductionSpeedKilometersPerHour,
            0.000000001);
        var blend = Numeric.Clamp(
            (speedKilometersPerHour - fullDragReductionSpeedKilometersPerHour) / transitionRange,
            0.0,
            1.0);
        return maximumDragReductionRatio * blend;
    }

    private static double CalculateNaca4DigitLightDragIncreaseRatio(double speedKilometersPerHour)
    {
        const double startSpeedKilometersPerHour = 250.0;
        const double maximumDragIncreaseSpeedKilometersPerHour = 1000.0;
        const double maximumDragIncreaseRatio = 0.8;

        // No increase up to 250 km/h, then linear up to 80% at 1000 km/h. For example, 625 km/h
        // gives 40%.
        if (speedKilometersPerHour <= startSpeedKilometersPerHour)
        {
            return 0.0;
        }

        var transitionRange = Math.Max(
            maximumDragIncreaseSpeedKilometersPerHour - startSpeedKilometersPerHour,
            0.000000001);
        var blend = Numeric.Clamp(
            (speedKilometersPerHour - startSpeedKilometersPerHour) / transitionRange,
            0.0,
            1.0);
        return maximumDragIncreaseRatio * blend;
    }

    private static double CalculateMaximumWeightKilograms(
        double runwayLengthMeters,
        double seaLevelDensity,
        double wingAreaSquareMeters,
        double totalSeaLevelThrustNewtons,
        double takeoffLiftCoefficient)
    {
        // Maximum weight is √(runway·ρ·S·CL·T / g). For example, 600 m, density 1.225, 16 m², CL
        // 2.1 and 2000 N give about 2244 kg.
        var thrustDrag = runwayLengthMeters *
                         seaLevelDensity *
                         wingAreaSquareMeters *
                         takeoffLiftCoefficient *
                         totalSeaLevelThrustNewtons;
        var gravityAcceleration = 9.80665;
        // A zero or negative product, from no thrust, lift or runway, falls back to 50 kg.
        if (thrustDrag <= 0 || gravityAcceleration <= 0)
        {
            return 50;
        }

        return Math.Sqrt(thrustDrag / gravityAcceleration);
    }

    private static double CalculateTakeoffLiftCoefficient(double liftCoefficient)
    {
        const double referenceLiftCoefficient = 1.1;
        var safeReferenceLiftCoefficient = Math.Max(referenceLiftCoefficient, 1e-9);
        // The lift coefficient is normalised to 1.1 and held to 0.8–1.35, giving 1.68–2.835. For
        // example, 1.4 gives 1.273 × 2.1 ≈ 2.67.
        var normalizedLiftCoefficient = Numeric.Clamp(
            liftCoefficient / safeReferenceLiftCoefficient,
            0.8,
            1.35);
        return 2.1 * normalizedLiftCoefficient;
    }

    private static double CalculateCruiseSpeedMetersPerSecond(
        double weightNewtons,
        double densityKilogramsPerCubicMeter,
        double wingAreaSquareMeters,
        double liftCoefficient)
    {
        var liftDenominator = Math.Max(
            densityKilogramsPerCubicMeter * wingAreaSquareMeters * liftCoefficient,
            0.000000001);
        // Solves weight = ½ρv²S·CL for v.
        var speedSquared = 2 * weightNewtons / liftDenominator;
        return Math.Sqrt(Math.Max(0, speedSquared));
    }

    private static double CalculateAircraftLengthMeters(
        double maximumWeightKilograms,
        double wingAreaSquareMeters)
    {
        // An empirical fit held to 4–150 m; the last term is the weight term times 2.5. For
        // example, 16 m² and 1000 kg give about 3.5 + 2.86 + 1.25 ≈ 7.6 m.
        return Numeric.Clamp(
            3.5 +
            Math.Pow(Math.Max(wingAreaSquareMeters, 1), 0.46) * 0.8 +
            Math.Pow(Math.Max(maximumWeightKilograms / 10000, 0.05), 0.3) * 0.25 * 10000 / 1000,
            4.0, 150.0);
    }

    private static double CalculateBodyFrontalAreaSquareMeters(
        double maximumWeightKilograms,
        double wingAreaSquareMeters)
    {
        // An empirical fit in tonnes and wing area, held to 0.5–180 m².
        return Numeric.Clamp(
            0.8 +
            Math.Pow(Math.Max(maximumWeightKilograms / 1000, 0.05), 0.55) * 0.3 +
            Math.Pow(Math.Max(wingAreaSquareMeters, 1), 0.45) * 0.08,
            0.5, 180.0);
    }

    private static double CalculateOverallReliability(
        double engineReliability,
        double airframeReliabilityModifier,
        int engineCount,
        double categoryReliabilityModifierDelta)
    {
        // Each engine subtracts 20% of its unreliability, and any reliability above 1 is added
        // back. The result is scaled by the airframe modifier, the deltas are added, and it is
        // floored at 0.2. For example, 0.95 with two engines gives 1 − 0.05 × 2 × 0.2 = 0.98.
        var overallReliability =
            (1.0 - Math.Max(0.0, 1.0 - engineReliability) * engineCount * 0.2 +
             Math.Max(0.0, engineReliability - 1.0)) *
            airframeReliabilityModifier + categoryReliabilityModifierDelta;
        return Math.Max(0.2, overallReliability);
    }

    private static double CalculateSmallAircraftSystemsMassFactor(
        Engine engine,
        Airframe airframe)
    {
        // Only shaft-power engines get the small-aircraft reduction.
        if (engine.Performance.OutputKind != EngineOutputKind.PowerKilowatts)
        {
            return 1.0;
        }

        var powerBlend = CalculateSmallAircraftBlend(
            engine.Performance.GetPerformanceAtAltitude(0.0).Output,
            60.0,
            240.0);
        var wingBlend = CalculateSmallAircraftBlend(
            airframe.Parameters.WingAreaSquareMeters,
            10.0,
            60.0);
        var crewBlend = CalculateSmallAircraftBlend(
            airframe.Parameters.CrewCount,
            1.0,
            4.0);
        // The largest of the three blends wins, so one large attribute brings the full systems
        // mass back. For example, 80 kW, 8 m² and 1 crew blend to 0.111, giving a factor of 0.15 +
        // 0.85 × 0.111 ≈ 0.24.
        var smallAircraftBlend = Math.Max(powerBlend, Math.Max(wingBlend, crewBlend));
        var minimumFactor = Numeric.Clamp(0.15, 0.05, 1.0);
        return Numeric.Clamp(
            Lerp(minimumFactor, 1.0, smallAircraftBlend),
            minimumFactor,
            1.0);
    }

    private static double CalculateSmallAircraftBlend(
        double value,
        double referenceValue,
        double fullScaleValue)
    {
        // Zero at or below the reference and 1 at or above full scale, linear in between.
        if (value <= referenceValue)
        {
            return 0.0;
        }

        var denominator = Math.Max(fullScaleValue - referenceValue, 1e-9);
        return Numeric.Clamp((value - referenceValue) / denominator, 0.0, 1.0);
    }

    private static double GetMaximumSpeedKilometersPerHour(
        IReadOnlyList<AircraftPerformancePoint> speedPoints)
    {
        // Starting from zero means an empty list or all-zero speeds yields 0 km/h.
        var maximumSpeedMetersPerSecond = 0.0;
        for (var index = 0; index < speedPoints.Count; index++)
        {
            maximumSpeedMetersPerSecond = Math.Max(
                maximumSpeedMetersPerSecond,
                speedPoints[index].MaxSpeedMetersPerSecond);
        }

        return maximumSpeedMetersPerSecond * 3.6;
    }

    private static double CalculateSpeedWeightFactor(double maximumSpeedKilometersPerHour)
    {
        // A piecewise-linear curve, assumed sorted by ascending speed. Speeds below the first
        // point or above the last use that end's factor, an empty curve gives 1.0, and every
        // result is held to 0.05–5.
        var curve = PlaneDesignerBalance.Performance.SpeedWeightFactorCurve;
        if (curve.Count == 0)
        {
            return 1.0;
        }

        if (maximumSpeedKilometersPerHour <= curve[0].SpeedKilometersPerHour)
        {
            return ClampSpeedWeightFactor(curve[0].WeightFactor);
        }

        for (var index = 1; index < curve.Count; index++)
        {
            var lowerPoint = curve[index - 1];
            var upperPoint = curve[index];
            if (maximumSpeedKilometersPerHour > upperPoint.SpeedKilometersPerHour)
            {
                continue;
            }

            var speedRange = Math.Max(
                upperPoint.SpeedKilometersPerHour - lowerPoint.SpeedKilometersPerHour,
                1e-9);
            var blend = Numeric.Clamp(
                (maximumSpeedKilometersPerHour - lowerPoint.SpeedKilometersPerHour) /
                speedRange,
                0.0,
                1.0);
            return ClampSpeedWeightFactor(
                Lerp(lowerPoint.WeightFactor, upperPoint.WeightFactor, blend));
        }

        return ClampSpeedWeightFactor(curve[curve.Count - 1].WeightFactor);
    }

    private static double Lerp(double fromValue, double toValue, double blend)
    {
        // The blend is clamped, so the result never leaves the span of the two endpoints.
        return fromValue + (toValue - fromValue) * Numeric.Clamp(blend, 0.0, 1.0);
    }

    private static double ClampSpeedWeightFactor(double factor)
    {
        return Numeric.Clamp(
            factor,
            0.05,
            5.0);
    }

    /// <summary>
    /// Uniformly rescales every point so the fastest equals the limit, which keeps the shape of the
    /// altitude profile. For example, bypass ratio 5 gives 360 m/s, and a regional jet's 0.92 makes
    /// that 331.2; a 400 m/s peak then scales every point by 0.828.
    /// </summary>
    private static void ApplyJetSpeedEnvelope(
        AircraftPerformancePoint[] speedPoints,
        Engine engine,
        AircraftCategory category)
    {
        if (speedPoints == null || speedPoints.Length == 0)
        {
            return;
        }

        // Only thrust-output engines are capped.
        if (engine.Performance.OutputKind != EngineOutputKind.ThrustNewtons)
        {
            return;
        }

        var propulsionLimit = GetJetSpeedEnvelopeLimitMetersPerSecond(
            engine.Parameters.BypassRatio);
        var categoryFactor = GetJetSpeedEnvelopeCategoryFactor(category);
        var effectiveLimit = propulsionLimit * categoryFactor;
        if (effectiveLimit <= 1e-9)
        {
            return;
        }

        var maxModifiedSpeedMetersPerSecond = 0.0;
        for (var i = 0; i < speedPoints.Length; i++)
        {
            maxModifiedSpeedMetersPerSecond = Math.Max(
                maxModifiedSpeedMetersPerSecond,
                speedPoints[i].MaxSpeedMetersPerSecond);
        }

        // Designs already under the limit are left unchanged.
        if (maxModifiedSpeedMetersPerSecond <= effectiveLimit + 1e-9)
        {
            return;
        }

        var envelopeScale = effectiveLimit / maxModifiedSpeedMetersPerSecond;
        for (var i = 0; i < speedPoints.Length; i++)
        {
            var point = speedPoints[i];
            speedPoints[i] = new AircraftPerformancePoint(
                point.AltitudeMeters,
                Math.Max(0.0, point.MaxSpeedMetersPerSecond * envelopeScale));
        }
    }

    private static double GetJetSpeedEnvelopeCategoryFactor(AircraftCategory category)
    {
        // Lower factors tighten the cap for transport categories. Categories not listed keep the
        // full propulsion limit.
        return category switch
        {
            AircraftCategory.RegionalJet => 0.92,
            AircraftCategory.BusinessVipJet => 0.95,
            AircraftCategory.MediumTransportNarrowBody => 0.90,
            AircraftCategory.HeavyTransportWideBody => 0.88,
            AircraftCategory.SpecialCivil => 0.86,
            AircraftCategory.MilitaryStrategicSupport => 0.90,
            AircraftCategory.MilitaryTactical => 1.00,
            _ => 1.00
        };
    }

    private static double GetJetSpeedEnvelopeLimitMetersPerSecond(double bypassRatio)
    {
        // Higher bypass ratios get lower speed limits, and bands are checked from the top down.
        if (bypassRatio >= 8.0)
        {
            return 320.0;
        }

        if (bypassRatio >= 4.0)
        {
            return 360.0;
        }

        if (bypassRatio >= 1.0)
        {
            return 520.0;
        }

        if (bypassRatio >= 0.35)
        {
            return 760.0;
        }

        return 1020.0;
    }

    private static double GetWingPositionSpeedDragFactor(WingPosition wingPosition)
    {
        // Factors come from the balance tables, and wing positions not listed leave drag unscaled.
        return wingPosition switch
        {
            WingPosition.Low => PlaneDesignerBalance.Performance.WingPositionSpeedDragFactorLow,
            WingPosition.High => PlaneDesignerBalance.Performance.WingPositionSpeedDragFactorHigh,
            WingPosition.Biplane => PlaneDesignerBalance.Performance.WingPositionSpeedDragFactorBiplane,
            _ => 1.0
        };
    }

    private static double GetRunwayLengthMeters(RunwayType runwayType)
    {
        // Runway types not listed use the medium length.
        return runwayType switch
        {
            RunwayType.Short => PlaneDesignerBalance.Airframe.RunwayShortLengthMeters,
            RunwayType.Medium => PlaneDesignerBalance.Airframe.RunwayMediumLengthMeters,
            RunwayType.Long => PlaneDesignerBalance.Airframe.RunwayLongLengthMeters,
            _ => PlaneDesignerBalance.Airframe.RunwayMediumLengthMeters
        };
    }

    private static double GetSpeedAtAltitude(IReadOnlyList<AircraftPerformancePoint> points, double altitudeMeters)
    {
        for (var i = 0; i < points.Count; i++)
        {
            // Matches altitude within 1e-6 m. With no match it returns the first point's speed,
            // and 0 for an empty list.
            if (Math.Abs(points[i].AltitudeMeters - altitudeMeters) < 1e-6)
            {
                return points[i].MaxSpeedMetersPerSecond;
            }
        }

        return points.Count == 0 ? 0 : points[0].MaxSpeedMetersPerSecond;
    }
}
