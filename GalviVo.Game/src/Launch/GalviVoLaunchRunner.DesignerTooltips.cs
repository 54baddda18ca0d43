/*
 * Builds the read-only explanation tooltips for engine and aircraft figures, all with ids under
 * "designer.", by reading values already computed on an Engine or Aircraft and turning them into
 * text lines. Some builders recompute intermediate numbers, such as fuel mass, summed thrust or a
 * weight residual, only for display; the final figure in each tooltip is always read from the
 * model, not from that recomputation. Most builders finish through BuildTechnicalTooltip, the cost
 * builders through BuildCompleteProductionCostTooltip, and AppendTooltipNotes adds trailing notes
 * to a finished tooltip. Nothing here changes state; the instance builders only read
 * _researchCalculator, _engineVersionDevelopment, _headquarters and the version baseline year.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Engines;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Production;
using GalviVo.Core.Research;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Explains engine engineering time: a parameter summary, then the complexity from a fresh
        /// research quote, then an optional version-development line, and last the month figure the
        /// caller passes in. The tooltip does not compute the months itself, so resultMonths must
        /// already reflect the same engine.
        /// </summary>
        private ModifierTooltipDefinition BuildEngineEngineeringTimeTooltip(
            Engine engine,
            int resultMonths)
        {
            // The quote is requested with null as the second argument, and only its
            // ComplexityNormalized value is used; a value of 0.425 is shown as 42.5%.
            var quote = _researchCalculator.CalculateEngineQuote(engine, null);
            // The summary comes back as a mutable list, so the complexity lines here are appended
            // after the engine parameters.
            var lines = BuildEngineParameterSummary(engine);
            lines.Add(
                "Calculated complexity: " +
                FormatUiNumber(quote.ComplexityNormalized * 100d, "0.0") +
                "%.");
            lines.Add("Complexity combines engine architecture, size, compression, installed options, RPM, efficiency optimization and precision engineering.");
            // The version line appears only while a version development is active; its 10%
            // starting share is a literal written into the text, while the year comes from the
            // active version's source development start.
            if (_engineVersionDevelopment != null)
            {
                lines.Add(
                    "Version development starts at " +
                    FormatUiNumber(10d, "0") +
                    "% of full development time, then benefits from technology progress since " +
                    _engineVersionDevelopment.SourceDevelopmentStartedYear +
                    ".");
            }

            // resultMonths comes from the caller, so this line matches whatever value the caller
            // already computed.
            lines.Add("Final engineering time: " + FormatUiInteger(resultMonths) + " months.");
            return BuildTechnicalTooltip(
                "designer.engine.engineering-time",
                "Engine Engineering Time",
                lines);
        }

        /// <summary>
        /// Engine cost view: the parts breakdown, parts total, man-days and complete cost all come
        /// from engine.Performance, and any gap between the breakdown and the parts total is listed
        /// under the label "Engine production adjustment".
        /// </summary>
        private static ModifierTooltipDefinition BuildEngineCompleteCostTooltip(
            Engine engine)
        {
            return BuildCompleteProductionCostTooltip(
                "designer.engine.complete-cost",
                "Complete Engine Production Cost",
                engine.Performance.CostBreakdown,
                engine.Performance.Cost,
                engine.Performance.ProductionManDays,
                engine.Performance.CompleteProductionCost,
                "Engine production adjustment");
        }

        /// <summary>
        /// Shows how total sea-level output is formed from the per-engine value. Both output
        /// numbers are supplied by the caller; only the engine count and the unit are read here.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftEngineOutputTooltip(
            Aircraft aircraft,
            double perEngineOutput,
            double totalOutput)
        {
            // An engine count of zero or less is shown as 1, matching the Math.Max(..., 1) clamp
            // used throughout this file.
            var engineCount = Math.Max(aircraft.Airframe.Parameters.EngineCount, 1);
            // PowerKilowatts outputs are labelled kW and every other output kind N; for example
            // 350.0 x 2 = 700.0 kW.
            var unit = aircraft.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
                ? "kW"
                : "N";
            return BuildTechnicalTooltip(
                "designer.aircraft.engine-output",
                "Installed Sea-level Engine Output",
                new[]
                {
                    "Engine: " + aircraft.Engine.Definition.DisplayName + ".",
                    "Per-engine output at 0 m: " +
                        FormatUiNumber(perEngineOutput, "0.0") + " " + unit + ".",
                    "Installed engines: " + FormatUiInteger(engineCount) + ".",
                    "Total output = " +
                        FormatUiNumber(perEngineOutput, "0.0") + " x " +
                        FormatUiInteger(engineCount) + " = " +
                        FormatUiNumber(totalOutput, "0.0") + " " + unit + "."
                });
        }

        /// <summary>
        /// Lists the inputs that shape top speed, then one line per altitude point pairing total
        /// thrust with the stored maximum speed at that point.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftSpeedTooltip(Aircraft aircraft)
        {
            var parameters = aircraft.Airframe.Parameters;
            var performance = aircraft.Performance;
            // The category profile and the navigation effects are looked up only to show their
            // speed and drag deltas; the speeds listed below already include them.
            var category = AircraftCategoryCatalog
                .GetProfile(aircraft.FamilyDefinition.Category);
            var effects = AircraftNavigationEquipmentBalance
                .GetEffects(aircraft.TypeDefinition.NavigationEquipment);
            var lines = new List<string>
            {
                "Wing area: " + FormatUiNumber(parameters.WingAreaSquareMeters, "0.0") + " m2.",
                "Airframe drag coefficient: " +
                    FormatUiNumber(aircraft.Airframe.Performance.DragCoefficient, "0.0000") +
                    ".",
                "Wing: " + HumanizeUiToken(parameters.WingPosition.ToString()) + ", " +
                    HumanizeUiToken(parameters.WingShape.ToString()) + ", " +
                    GetWingProfileDisplayName(parameters) + ".",
                "Navigation drag change: " +
                    FormatSignedNumber(effects.DragCoefficientDelta, "0.0000") + " Cd.",
                "Category speed change: " +
                    FormatSignedNumber(
                        category.SpeedModifierMetersPerSecond * 3.6,
                        "0.0") +
                    " km/h.",
                "At each altitude, speed is derived from total engine thrust, air density, wing area and effective drag; " +
                    "delta/profile and jet-envelope rules are then applied."
            };

            // One line per entry of MaxSpeedByAltitude; an empty list leaves only the explanatory
            // lines above.
            for (var i = 0; i < performance.MaxSpeedByAltitude.Count; i++)
            {
                var point = performance.MaxSpeedByAltitude[i];
                // Thrust is recomputed at each point's altitude and multiplied by the clamped
                // engine count, so 12000 N per engine at 3000 m with two engines shows 24000 N.
                // The speed shown next to it is the stored value, converted with x 3.6 (100 m/s
                // becomes 360.0 km/h).
                var totalThrust = aircraft.Engine.Performance
                    .GetThrustNewtonsAtAltitude(point.AltitudeMeters) *
                    Math.Max(parameters.EngineCount, 1);
                lines.Add(
                    FormatUiNumber(point.AltitudeMeters, "0") +
                    " m: " + FormatUiNumber(totalThrust, "0") +
                    " N total thrust -> " +
                    FormatUiNumber(point.MaxSpeedMetersPerSecond * 3.6, "0.0") +
                    " km/h.");
            }

            return BuildTechnicalTooltip("designer.aircraft.speed", "Aircraft Speed Influences", lines);
        }

        /// <summary>
        /// Walks through how the certified range is reached: fuel mass, cruise burn, cruise speed,
        /// the stored physical range, and then the navigation-equipment cap applied by
        /// AircraftNavigationRangePolicy.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftCertifiedRangeTooltip(
            Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            var equipment = aircraft.TypeDefinition.NavigationEquipment;
            // Fuel mass uses the 0.72 kg/L factor also printed in the text: 1000 L becomes 720.0
            // kg. The same factor appears in the wet-weight and empty-weight tooltips.
            var fuelKilograms = aircraft.Airframe.Parameters.FuelAmountLiters * 0.72d;
            var optimalCruiseKilometersPerHour =
                performance.OptimalCruiseSpeedMetersPerSecond * 3.6d;
            // The certified value comes from the policy called with the stored physical range, not
            // from the fuel, burn and speed values shown above, which only illustrate the formula.
            var certifiedRange =
                AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(
                    equipment,
                    performance.RangeKilometers);
            var limit =
                AircraftNavigationRangePolicy.GetMaximumCertifiedRangeKilometers(
                    equipment);
            // When the equipment has no cap the policy returns positive infinity, which is shown
            // as "unlimited" instead of being passed to the number formatter.
            var limitText = double.IsPositiveInfinity(limit)
                ? "unlimited"
                : FormatUiNumber(limit, "0") + " km";

            return BuildTechnicalTooltip(
                "designer.aircraft.certified-range",
                "Certified Range Calculation",
                new[]
                {
                    "Fuel: " +
                        FormatUiNumber(
                            aircraft.Airframe.Parameters.FuelAmountLiters,
                            "0") +
                        " L x " + FormatUiNumber(0.72d, "0.00") +
                        " kg/L = " + FormatUiNumber(fuelKilograms, "0.0") + " kg.",
                    "Cruise burn: " +
                        FormatUiNumber(
                            performance.AverageCruiseFuelBurnKilogramsPerHour,
                            "0.0") +
                        " kg/h.",
                    "Optimal cruise speed: " +
                        FormatUiNumber(optimalCruiseKilometersPerHour, "0.0") +
                        " km/h.",
                    "Physical range = fuel / burn x speed = " +
                        FormatUiNumber(performance.RangeKilometers, "0.0") +
                        " km.",
                    "Navigation: " + HumanizeUiToken(equipment.ToString()) +
                        "; certification limit: " + limitText + ".",
                    "Certified range = min(physical range, limit) = " +
                        FormatUiNumber(certifiedRange, "0.0") + " km."
                });
        }

        /// <summary>
        /// Explains cruise fuel burn: the full-throttle figure at the optimal cruise altitude, the
        /// load fraction, and the baseline and working flows whose sum is the stored cruise burn.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftCruiseFuelTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            var parameters = aircraft.Airframe.Parameters;
            var category = AircraftCategoryCatalog
                .GetProfile(aircraft.FamilyDefinition.Category);
            // Engine performance is sampled at the aircraft's stored optimal cruise altitude, so
            // the per-engine burn matches that altitude and not sea level.
            var cruisePerformance = aircraft.Engine.Performance
                .GetPerformanceAtAltitude(performance.OptimalCruiseAltitudeMeters);
            // Full-throttle installed burn = per-engine burn x clamped engine count x category
            // multiplier; 120 kg/h x 2 x 1.100 = 264.0 kg/h. The figure is for display only; the
            // final line shows the stored average cruise burn.
            var fullThrottleBurn = cruisePerformance.FuelConsumptionKilogramsPerHour *
                Math.Max(parameters.EngineCount, 1) *
                category.FuelConsumptionMultiplier;

            return BuildTechnicalTooltip(
                "designer.aircraft.cruise-fuel",
                "Cruise Fuel Burn Calculation",
                new[]
                {
                    "Cruise altitude: " +
                        FormatUiNumber(performance.OptimalCruiseAltitudeMeters, "0") +
                        " m.",
                    "Per-engine full-throttle burn there: " +
                        FormatUiNumber(cruisePerformance.FuelConsumptionKilogramsPerHour, "0.0") +
                        " kg/h.",
                    "Engine count: " + FormatUiInteger(Math.Max(parameters.EngineCount, 1)) +
                        "; category fuel multiplier: x" +
                        FormatUiNumber(category.FuelConsumptionMultiplier, "0.000") + ".",
                    "Full-throttle installed burn: " +
                        FormatUiNumber(fullThrottleBurn, "0.0") + " kg/h.",
                    "Installed drag includes nacelle form, skin friction, cooling and interference before calculating required thrust. " +
                    "Engine load is " +
                        FormatUiNumber(performance.CruiseLoadFraction * 100d, "0.0") +
                    "%. Piston load uses shaft power at the actual flight speed; jet load uses thrust.",
                    "Baseline of all running engines: " +
                        FormatUiNumber(performance.CruiseBaselineFuelBurnKilogramsPerHour, "0.00") +
                        " kg/h; variable working flow: " +
                        FormatUiNumber(performance.CruiseWorkingFuelBurnKilogramsPerHour, "0.00") +
                        " kg/h. These sum to cruise flow, with full-load fuel unchanged.",
                    "Final cruise burn: " +
                        FormatUiNumber(performance.AverageCruiseFuelBurnKilogramsPerHour, "0.0") +
                        " kg/h."
                });
        }

        /// <summary>
        /// Shows the type's direct payload limit input with a short note on its effect.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftPayloadLimitTooltip(
            Aircraft aircraft)
        {
            // A missing limit is shown as 0.0 kg, so this tooltip does not tell an unset limit
            // apart from a zero one; the useful-weight tooltip checks HasValue instead.
            var limit = aircraft.Airframe.Parameters.PayloadLimitKilograms ?? 0d;
            return BuildTechnicalTooltip(
                "designer.aircraft.payload-limit",
                "Payload Limit",
                new[]
                {
                    "Direct type input: " + FormatUiNumber(limit, "0.0") + " kg.",
                    "The limit caps useful weight and sets final takeoff weight to aircraft weight with fuel plus the capped payload."
                });
        }

        /// <summary>
        /// Shows useful weight as MTOW minus fueled weight, the optional type payload limit, and
        /// the final stored payload capacity.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftUsefulWeightTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            // The displayed difference is clamped at zero, so a fueled weight above MTOW shows 0.0
            // kg instead of a negative value.
            var lines = new List<string>
            {
                "Maximum takeoff weight: " +
                    FormatUiNumber(performance.MaximumTakeoffWeightKilograms, "0.0") + " kg.",
                "Aircraft weight with fuel: " +
                    FormatUiNumber(performance.AircraftWeightWithFuelKilograms, "0.0") + " kg.",
                "Available useful weight = MTOW - fueled weight = " +
                    FormatUiNumber(
                        Math.Max(
                            0d,
                            performance.MaximumTakeoffWeightKilograms -
                            performance.AircraftWeightWithFuelKilograms),
                        "0.0") + " kg."
            };
            // The limit line is added only when a payload limit is set, unlike the payload-limit
            // tooltip, which prints 0 for a missing one.
            if (aircraft.Airframe.Parameters.PayloadLimitKilograms.HasValue)
            {
                lines.Add(
                    "Type payload limit: " +
                    FormatUiNumber(
                        aircraft.Airframe.Parameters.PayloadLimitKilograms.Value,
                        "0.0") + " kg.");
            }
            // The final figure is the stored PayloadCapacity; it can sit below the difference
            // above when a payload limit applies.
            lines.Add("Final useful weight: " +
                FormatUiNumber(performance.PayloadCapacity.Kilograms, "0.0") + " kg.");
            return BuildTechnicalTooltip(
                "designer.aircraft.useful-weight",
                "Useful Weight Calculation",
                lines);
        }

        /// <summary>
        /// Lists the inputs of the takeoff-weight formula in the text and ends with the stored
        /// MTOW, which the text says is floored at fueled weight and can be lowered by a payload
        /// limit.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftMaximumTakeoffWeightTooltip(
            Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            var parameters = aircraft.Airframe.Parameters;
            // The runway type is turned into a length in meters for the runway line; the formula
            // itself is not evaluated here.
            var runwayLength = ResolveRunwayLengthMeters(parameters.RunwayType);
            // Thrust is taken at altitude 0 and multiplied by the clamped engine count, giving the
            // sea-level total that the text names as a formula input.
            var totalThrust = aircraft.Engine.Performance.GetThrustNewtonsAtAltitude(0d) *
                Math.Max(parameters.EngineCount, 1);
            return BuildTechnicalTooltip(
                "designer.aircraft.mtow",
                "Maximum Takeoff Weight Calculation",
                new[]
                {
                    "Runway: " + HumanizeUiToken(parameters.RunwayType.ToString()) +
                        " (" + FormatUiNumber(runwayLength, "0") + " m).",
                    "Wing area: " + FormatUiNumber(parameters.WingAreaSquareMeters, "0.0") +
                        " m2; lift coefficient: " +
                        FormatUiNumber(aircraft.Airframe.Performance.LiftCoefficient, "0.000") + ".",
                    "Sea-level engine thrust: " + FormatUiNumber(totalThrust, "0") +
                        " N from " + FormatUiInteger(Math.Max(parameters.EngineCount, 1)) +
                        " engine(s).",
                    "MTOW is the square root of runway length x air density x wing area x takeoff lift x total thrust / gravity.",
                    "It cannot fall below fueled aircraft weight (" +
                        FormatUiNumber(performance.AircraftWeightWithFuelKilograms, "0.0") +
                        " kg), and an enabled payload limit can lower it.",
                    "Final MTOW: " +
                        FormatUiNumber(performance.MaximumTakeoffWeightKilograms, "0.0") + " kg."
                });
        }

        /// <summary>
        /// Breaks fueled weight into empty weight, a 5% margin and fuel mass, then shows the stored
        /// total.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftWetWeightTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            // The margin is recomputed here as 5% of empty weight, so 2000 kg gives 100.0 kg; the
            // 5 in the text is a separate literal.
            var marginKilograms = performance.EmptyAircraftWeightKilograms * 0.05d;
            var fuelKilograms = aircraft.Airframe.Parameters.FuelAmountLiters * 0.72d;
            return BuildTechnicalTooltip(
                "designer.aircraft.wet-weight",
                "Aircraft Weight With Fuel",
                new[]
                {
                    "Empty aircraft: " + FormatUiNumber(performance.EmptyAircraftWeightKilograms, "0.0") + " kg.",
                    "Wet-weight margin (" +
                        FormatUiNumber(5d, "0.0") + "%): " +
                        FormatUiNumber(marginKilograms, "0.0") + " kg.",
                    "Fuel: " + FormatUiNumber(aircraft.Airframe.Parameters.FuelAmountLiters, "0") +
                        " L x " + FormatUiNumber(0.72d, "0.00") + " kg/L = " +
                        FormatUiNumber(fuelKilograms, "0.0") + " kg.",
                    "Total: " + FormatUiNumber(performance.AircraftWeightWithFuelKilograms, "0.0") + " kg."
                });
        }

        /// <summary>
        /// Rebuilds a component list for empty weight and treats whatever the components do not
        /// explain as size and speed scaling, so the listed lines always add up to the stored empty
        /// weight.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftEmptyWeightTooltip(
            Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            var parameters = aircraft.Airframe.Parameters;
            // Fuel mass is removed from the airframe's total weight so the structure line counts
            // no carried fuel.
            var visibleFuelKilograms = parameters.FuelAmountLiters * 0.72d;
            // The structure estimate is floored at 50 kg, so an airframe whose total weight is
            // mostly fuel still shows 50.0 kg.
            var adjustedBaseStructure = Math.Max(
                50d,
                aircraft.Airframe.Performance.TotalWeight.Kilograms -
                    visibleFuelKilograms);
            var engineCount = Math.Max(parameters.EngineCount, 1);
            var engineWeight = aircraft.Engine.Performance.Weight.Kilograms * engineCount;
            // Systems weight = 200 + 150 per engine + 200 per crew member; two engines and three
            // crew give 200 + 300 + 600 = 1100 kg.
            var systemsWeight = 200d + engineCount * 150d + parameters.CrewCount * 200d;
            var categoryProfile = AircraftCategoryCatalog
                .GetProfile(aircraft.FamilyDefinition.Category);
            var navigationEffects = AircraftNavigationEquipmentBalance
                .GetEffects(aircraft.TypeDefinition.NavigationEquipment);
            // A missing landing gear counts as 0 kg.
            var gearWeight = performance.LandingGear?.MassKilograms ?? 0d;
            var preScale = adjustedBaseStructure +
                engineWeight +
                systemsWeight +
                categoryProfile.WeightModifierKilograms +
                navigationEffects.ExtraWeightKilograms +
                gearWeight;
            // The residual is the stored empty weight minus the sum of the listed parts, and it
            // may be negative. A stored 3000 kg against a 2800 kg sum shows +200.0 kg.
            var structuralResidual = performance.EmptyAircraftWeightKilograms - preScale;
            return BuildTechnicalTooltip(
                "designer.aircraft.empty-weight",
                "Empty Aircraft Weight Breakdown",
                new[]
                {
                    "Airframe structure without carried fuel: " + FormatUiNumber(adjustedBaseStructure, "0.0") + " kg.",
                    "Engines: " + FormatUiInteger(engineCount) + " x " + FormatUiNumber(aircraft.Engine.Performance.Weight.Kilograms, "0.0") + " = " + FormatUiNumber(engineWeight, "0.0") + " kg.",
                    "Nominal systems (base + engines + " + FormatUiInteger(parameters.CrewCount) + " crew): " + FormatUiNumber(systemsWeight, "0.0") + " kg.",
                    "Category structure: " + FormatSignedNumber(categoryProfile.WeightModifierKilograms, "0.0") + " kg; navigation: " + FormatSignedNumber(navigationEffects.ExtraWeightKilograms, "0.0") + " kg.",
                    "Landing gear (included once): " + FormatUiNumber(gearWeight, "0.0") + " kg.",
                    "Aircraft-size and high-speed structural scaling: " + FormatSignedNumber(structuralResidual, "0.0") + " kg.",
                    "Final empty weight: " + FormatUiNumber(performance.EmptyAircraftWeightKilograms, "0.0") + " kg."
                });
        }

        /// <summary>
        /// Shows how passenger capacity relates to useful weight with a 250 kg allowance per
        /// passenger.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftPassengerTooltip(Aircraft aircraft)
        {
            // The allowance is a display constant only; the passenger count on the last line is
            // the stored PassengerCapacity, not recomputed from it. For 1300 kg the text implies
            // floor(1300 / 250) = 5.
            const double allowanceKilograms = 250d;
            return BuildTechnicalTooltip(
                "designer.aircraft.passengers",
                "Passenger Capacity Calculation",
                new[]
                {
                    "Useful weight: " + FormatUiNumber(aircraft.Performance.PayloadCapacity.Kilograms, "0.0") + " kg.",
                    "Planning allowance: " + FormatUiNumber(allowanceKilograms, "0") + " kg per passenger.",
                    "Passengers = floor(useful weight / allowance) = " + FormatUiInteger(aircraft.Performance.PassengerCapacity) + "."
                });
        }

        /// <summary>
        /// Lists the reliability inputs in order (engines, airframe multiplier, category and
        /// navigation deltas, type research result), then the company bonus and the effective value
        /// used for display.
        /// </summary>
        private ModifierTooltipDefinition BuildAircraftReliabilityTooltip(Aircraft aircraft)
        {
            var parameters = aircraft.Airframe.Parameters;
            var category = AircraftCategoryCatalog
                .GetProfile(aircraft.FamilyDefinition.Category);
            var navigationEffects = AircraftNavigationEquipmentBalance
                .GetEffects(aircraft.TypeDefinition.NavigationEquipment);
            // The company bonus depends only on the headquarters quality level, read from
            // _headquarters on each call.
            var companyBonus = HeadquartersBalance
                .GetCompanyReliabilityBonus(_headquarters.CompanyQualityLevel);
            // The final value is derived from the stored OverallReliability by
            // ResolveEffectiveAircraftReliability; the text says bonuses may push it past 100%.
            var finalReliability = ResolveEffectiveAircraftReliability(
                aircraft.Performance.OverallReliability);
            return BuildTechnicalTooltip(
                "designer.aircraft.reliability",
                "Overall Aircraft Reliability",
                new[]
                {
                    "Engine reliability: " + FormatUiNumber(aircraft.Engine.Performance.Reliability, "0.000") +
                        " across " + FormatUiInteger(Math.Max(parameters.EngineCount, 1)) +
                        " engine(s); multi-engine complexity applies a penalty.",
                    "Airframe reliability multiplier: x" + FormatUiNumber(aircraft.Airframe.Performance.ReliabilityModifier, "0.000") + ".",
                    "Category change: " + FormatSignedNumber(category.ReliabilityModifierDelta, "0.000") +
                        "; navigation change: " + FormatSignedNumber(navigationEffects.ReliabilityDelta, "0.000") + ".",
                    "After type research modifiers: " + FormatUiNumber(aircraft.Performance.OverallReliability, "0.000") + ".",
                    "Company quality level " + FormatUiInteger(_headquarters.CompanyQualityLevel) +
                        " adds up to " + FormatSignedNumber(companyBonus, "0.000") + ".",
                    "Final displayed reliability: " + FormatUiNumber(finalReliability, "0.000") + "; bonuses may exceed 100%."
                });
        }

        /// <summary>
        /// Lists the inputs that shape maneuverability and ends with the airframe's stored value.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftManeuverabilityTooltip(Aircraft aircraft)
        {
            var parameters = aircraft.Airframe.Parameters;
            // Wing loading = airframe total weight / wing area, with the area floored at 0.001 m2
            // so an area of zero cannot divide by zero; 1500 kg over 20 m2 gives 75.0 kg/m2.
            var wingLoading = aircraft.Airframe.Performance.TotalWeight.Kilograms /
                Math.Max(parameters.WingAreaSquareMeters, 0.001d);
            return BuildTechnicalTooltip(
                "designer.aircraft.maneuverability",
                "Maneuverability Influences",
                new[]
                {
                    "Wing loading: " + FormatUiNumber(wingLoading, "0.0") +
                        " kg/m2 from " + FormatUiNumber(aircraft.Airframe.Performance.TotalWeight.Kilograms, "0.0") +
                        " kg / " + FormatUiNumber(parameters.WingAreaSquareMeters, "0.0") + " m2.",
                    "Wing: " + HumanizeUiToken(parameters.WingPosition.ToString()) +
                        ", " + HumanizeUiToken(parameters.WingShape.ToString()) +
                        ", " + GetWingProfileDisplayName(parameters) +
                        ", aspect ratio " + FormatUiNumber(parameters.WingAspectRatio, "0.0") + ".",
                    "High-lift and tail controls: " + HumanizeUiToken(parameters.FlapType.ToString()) +
                        ", leading edge flaps " + (parameters.HasLeadingEdgeFlaps ? "enabled" : "disabled") +
                        ", " + HumanizeUiToken(parameters.TailType.ToString()) + " tail.",
                    "Construction standard: " + HumanizeUiToken(parameters.ConstructionStandard.ToString()) + ".",
                    "Final airframe maneuverability: " + FormatUiNumber(aircraft.Airframe.Performance.Maneuverability, "0.0") + "."
                });
        }

        /// <summary>
        /// Itemises aircraft parts cost through the shared breakdown builder, then appends two
        /// fixed notes on where fuel capacity and crew count appear.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftProductionPartsTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            // With no stored breakdown, one is built from the total alone under the label
            // "Aircraft", so the tooltip still renders.
            var breakdown = performance.CostBreakdown ??
                ProductionBreakdown.FromTotal("Aircraft", performance.TotalProductionCost);
            // Notes are appended after the breakdown lines, so they appear at the end of the
            // tooltip.
            return AppendTooltipNotes(
                BuildProductionBreakdownTooltip(
                    "designer.aircraft.production-parts",
                    "Aircraft Production Parts Breakdown",
                    breakdown,
                    performance.TotalProductionCost,
                    "0",
                    "Type production optimization"),
                "Fuel capacity is included in 'Physical size (wing, payload and fuel capacity)'.",
                "Crew count affects aircraft weight; the current economy model has no separate crew-seat parts charge.");
        }

        /// <summary>
        /// Same layout as the parts tooltip but for production man-days, formatted with one decimal
        /// place and without extra notes.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftProductionManDaysTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            // Falls back to a breakdown built from the man-day total when none is stored.
            var breakdown = performance.ProductionManDaysBreakdown ??
                ProductionBreakdown.FromTotal("Aircraft", performance.TotalProductionManDays);
            return BuildProductionBreakdownTooltip(
                "designer.aircraft.production-md",
                "Aircraft Production MD Breakdown",
                breakdown,
                performance.TotalProductionManDays,
                "0.0",
                "Type production optimization");
        }

        /// <summary>
        /// Complete aircraft cost: parts, labor from total man-days, and the stored complete cost,
        /// followed by one note.
        /// </summary>
        private static ModifierTooltipDefinition BuildAircraftCompleteCostTooltip(Aircraft aircraft)
        {
            var performance = aircraft.Performance;
            // The same fallback as the parts tooltip is used, so both views show the same items.
            var breakdown = performance.CostBreakdown ??
                ProductionBreakdown.FromTotal("Aircraft", performance.TotalProductionCost);
            return AppendTooltipNotes(
                BuildCompleteProductionCostTooltip(
                    "designer.aircraft.complete-cost",
                    "Complete Aircraft Production Cost",
                    breakdown,
                    performance.TotalProductionCost,
                    performance.TotalProductionManDays,
                    performance.CompleteProductionCost,
                    "Type production optimization"),
                "Fuel capacity is included in the shared physical-size item; crew count has no separate seat price in the current economy model.");
        }

        /// <summary>
        /// Aircraft counterpart of the engine engineering-time tooltip; lists the four complexity
        /// inputs with their share percentages, the quote's complexity, fast-development points, an
        /// optional version line and the caller's month count.
        /// </summary>
        private ModifierTooltipDefinition BuildAircraftEngineeringTimeTooltip(
            Aircraft aircraft,
            int resultMonths)
        {
            // Only ComplexityNormalized is read from the quote; the shares in the text are
            // literals beside the input values and are not applied here.
            var quote = _researchCalculator.CalculateTypeQuote(aircraft, null);
            // The first entry of MaxSpeedByAltitude is shown as the sea-level speed, converted
            // with x 3.6; an empty list shows 0.0 km/h.
            var lines = new List<string>
            {
                "Change magnitude: " + FormatUiNumber(aircraft.Development.ChangeMagnitudeScore, "0.000") + " (50% of complexity).",
                "Changed parameters: " + FormatUiInteger(aircraft.Development.ChangedParameterCount) + " (25% of complexity).",
                "Aircraft weight: " + FormatUiNumber(aircraft.Performance.TotalWeight.Kilograms, "0.0") + " kg (15% of complexity).",
                "Sea-level speed: " + FormatUiNumber(aircraft.Performance.MaxSpeedByAltitude.Count > 0 ? aircraft.Performance.MaxSpeedByAltitude[0].MaxSpeedMetersPerSecond * 3.6 : 0d, "0.0") + " km/h (10% of complexity).",
                "Calculated complexity: " + FormatUiNumber(quote.ComplexityNormalized * 100d, "0.0") + "%; fast-development research points: " + FormatUiInteger(aircraft.TypeDefinition.ResearchModifiers.FastDevelopmentPoints) + "."
            };
            // The version line appears only when a baseline year is resolved; no year means no
            // version line.
            var versionDiscountBaselineYear = ResolveActiveTypeVersionDiscountBaselineYear();
            if (versionDiscountBaselineYear.HasValue)
            {
                lines.Add(
                    "Version development starts at " +
                    FormatUiNumber(10d, "0") +
                    "% of full development time, then benefits from technology progress since " +
                    versionDiscountBaselineYear.Value +
                    ".");
            }
            lines.Add("Final engineering time: " + FormatUiInteger(resultMonths) + " months.");
            return BuildTechnicalTooltip(
                "designer.aircraft.engineering-time",
                "Aircraft Engineering Time",
                lines);
        }

        /// <summary>
        /// Shared cost layout: every breakdown item, an optional adjustment line, a separator, the
        /// parts subtotal, labor and the complete cost. All totals are supplied by the caller; only
        /// the adjustment and the labor cost are computed here.
        /// </summary>
        private static ModifierTooltipDefinition BuildCompleteProductionCostTooltip(
            string id,
            string title,
            ProductionBreakdown partsBreakdown,
            double partsTotal,
            double productionManDays,
            double completeTotal,
            string adjustmentLabel)
        {
            // The capacity covers the items plus the header and footer lines; it is only a size
            // hint.
            var lines = new List<string>(partsBreakdown.Items.Count + 7);
            lines.Add("Production parts:");
            for (var i = 0; i < partsBreakdown.Items.Count; i++)
            {
                var item = partsBreakdown.Items[i];
                lines.Add("  " + HumanizeProductionBreakdownLabel(item.Label) + ": " + FormatUiNumber(item.Amount, "0"));
            }
            // The adjustment is whatever the parts total differs from the sum of the breakdown
            // items. With items summing to 1000 and a parts total of 950, it shows -50 under
            // adjustmentLabel.
            var partsAdjustment = partsTotal - partsBreakdown.Total;
            // Differences of 0.0001 or less are treated as rounding noise and get no line.
            if (Math.Abs(partsAdjustment) > 0.0001d)
            {
                lines.Add("  " + adjustmentLabel + ": " + FormatUiNumber(partsAdjustment, "0"));
            }
            // Labor cost comes from ProductionEconomyBalance for the given man-days.
            var laborCost = ProductionEconomyBalance.CalculateLaborCost(productionManDays);
            lines.Add("------------------------------");
            lines.Add("Parts subtotal: " + FormatUiNumber(partsTotal, "0"));
            // The rate of 80 in the text is a literal; the labor figure after "=" is the value
            // returned by CalculateLaborCost.
            lines.Add("Labor: " + FormatUiNumber(productionManDays, "0.0") + " MD x " + FormatUiNumber(80d, "0") + " = " + FormatUiNumber(laborCost, "0"));
            lines.Add("Complete cost: " + FormatUiNumber(completeTotal, "0"));
            // The lines go into the same constructor slot BuildTechnicalTooltip uses, the one
            // AppendTooltipNotes reads back as NeutralLines.
            return new ModifierTooltipDefinition(id, title, null, null, lines);
        }

        /// <summary>
        /// Returns a new mutable list describing the engine's design inputs, so the caller can
        /// append more lines.
        /// </summary>
        private static List<string> BuildEngineParameterSummary(Engine engine)
        {
            var parameters = engine.Parameters;
            var lines = new List<string>
            {
                "Engine type: " + HumanizeUiToken(engine.Definition.EngineType.ToString()) + "."
            };
            // Thrust engines show turbine size, bypass, compression, afterburner and boost; every
            // other output kind falls to the else branch with cylinders, displacement, boost,
            // injection and optimization height.
            if (engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons)
            {
                // Turbine diameter is stored in meters and shown in centimeters, so 0.85 becomes
                // 85 cm.
                lines.Add(
                    "Diameter " + FormatUiNumber(parameters.TurbineDiameterMeters * 100d, "0") +
                    " cm; bypass " + FormatUiNumber(parameters.BypassRatio, "0.00") +
                    "; compression " + FormatUiNumber(parameters.CompressionRatio, "0.00") + ".");
                lines.Add(
                    "Afterburner " + (parameters.HasAfterburner ? "enabled" : "disabled") +
                    "; boost " + HumanizeUiToken(parameters.BoostType.ToString()) + ".");
            }
            else
            {
                lines.Add(
                    FormatUiInteger(parameters.CylinderCount) + " cylinders; " +
                    FormatUiNumber(parameters.DisplacementLiters, "0.0") +
                    " L; compression " + FormatUiNumber(parameters.CompressionRatio, "0.00") + ".");
                lines.Add(
                    "Boost " + HumanizeUiToken(parameters.BoostType.ToString()) +
                    "; injection " + HumanizeUiToken(parameters.PistonInjectionType.ToString()) +
                    "; optimization height " +
                    FormatUiNumber(parameters.OptimizationAltitudeMeters, "0") + " m.");
            }

            // This shared line is added for both branches; cooling efficiency is a fraction shown
            // as a percentage (0.72 becomes 72.0%), while EfficiencyOptimizationsPercent is
            // already a percentage.
            lines.Add(
                "RPM " + FormatUiNumber(parameters.MaximumSpeed, "0") +
                "; cooling " + FormatUiNumber(parameters.CoolingEfficiency * 100d, "0.0") +
                "% ; efficiency optimization " +
                FormatUiNumber(parameters.EfficiencyOptimizationsPercent, "0.0") +
                "% ; precision level " + FormatUiInteger(parameters.PrecisionEngineeringLevel) + ".");
            return lines;
        }

        /// <summary>
        /// Wraps lines with the given id and title, leaving both the positive and negative slots
        /// null.
        /// </summary>
        private static ModifierTooltipDefinition BuildTechnicalTooltip(
            string id,
            string title,
            IEnumerable<string> lines)
        {
            // The lines are copied into a new list, so later changes to the caller's sequence do
            // not reach the tooltip.
            return new ModifierTooltipDefinition(id, title, null, null, new List<string>(lines));
        }

        /// <summary>
        /// Returns a new tooltip with the same id, title, positive and negative lines, and the
        /// notes added after the existing neutral lines; the input tooltip is left unchanged.
        /// </summary>
        private static ModifierTooltipDefinition AppendTooltipNotes(
            ModifierTooltipDefinition tooltip,
            params string[] notes)
        {
            // Sized for every existing line plus every note, even though blank notes are skipped
            // below.
            var lines = new List<string>(tooltip.NeutralLines.Count + notes.Length);
            lines.AddRange(tooltip.NeutralLines);
            for (var i = 0; i < notes.Length; i++)
            {
                // Null, empty or whitespace-only notes are dropped, so passing one adds no blank
                // line.
                if (!string.IsNullOrWhiteSpace(notes[i]))
                {
                    lines.Add(notes[i]);
                }
            }

            return new ModifierTooltipDefinition(
                tooltip.Id,
                tooltip.Title,
                tooltip.PositiveLines,
                tooltip.NegativeLines,
                lines);
        }

        /// <summary>
        /// Replaces the first matching raw role-module token with a readable name; checks run in
        /// order, and only the first match is replaced, so a label holding two tokens keeps the
        /// second.
        /// </summary>
        private static string HumanizeProductionBreakdownLabel(string label)
        {
            // Matching is ordinal and case-sensitive. The label must not be null, because Contains
            // is called on it.
            if (label.Contains("Role module (PassengerCabin)", StringComparison.Ordinal))
            {
                return label.Replace("Role module (PassengerCabin)", "Passenger cabin and seats", StringComparison.Ordinal);
            }

            if (label.Contains("Role module (CargoSpace)", StringComparison.Ordinal))
            {
                return label.Replace("Role module (CargoSpace)", "Cargo space", StringComparison.Ordinal);
            }

            if (label.Contains("Role module (SpecialEquipment)", StringComparison.Ordinal))
            {
                return label.Replace("Role module (SpecialEquipment)", "Special equipment", StringComparison.Ordinal);
            }

            if (label.Contains("Role module (CombatEquipment)", StringComparison.Ordinal))
            {
                return label.Replace("Role module (CombatEquipment)", "Combat equipment", StringComparison.Ordinal);
            }

            return label;
        }

        /// <summary>
        /// Adds a leading "+" to zero and to positive values, so 0 shows as "+0.0"; negative values
        /// get no prefix added here.
        /// </summary>
        private static string FormatSignedNumber(double value, string format)
        {
            return (value >= 0d ? "+" : string.Empty) + FormatUiNumber(value, format);
        }
    }
}
