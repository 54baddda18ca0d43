/*
 * Estimates the outer size of each engine nacelle and splits its drag into form, surface, cooling
 * and interference drag areas. When the engine reports no frontal area, one is derived from
 * turbine diameter for thrust engines or from displacement otherwise. The installation groups
 * scale every component and are computed from the engine and airframe when the caller passes none.
 */
using System;
using System.Linq;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Aircraft
{
    /// <summary>
    /// External physical dimensions and decomposed drag for each engine installation.
    /// FrontalAreaPerEngine is measured normal to the airflow.  WettedAreaPerEngine
    /// is that physical nacelle surface.
    /// </summary>
    public sealed record EngineInstallationDragReport(
        int EngineCount,
        double FrontalAreaPerEngine,
        double WettedAreaPerEngine,
        double FormDragArea,
        double SurfaceDragArea,
        double CoolingDragArea,
        double InterferenceDragArea,
        bool GeometryEstimated)
    {
        /// <summary>
        /// The sum of the four components, recomputed on each access.
        /// </summary>
        public double TotalDragArea =>
            FormDragArea + SurfaceDragArea + CoolingDragArea + InterferenceDragArea;
    }

    public static class EngineInstallationDragCalculator
    {
        public static EngineInstallationDragReport Calculate(
            Engine engine,
            AirframeParameters airframe,
            PropulsionInstallationReport? installation = null)
        {
            if (engine is null || airframe is null)
            {
                throw new ArgumentNullException(engine is null ? nameof(engine) : nameof(airframe));
            }
            if (airframe.EngineCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(airframe.EngineCount));
            }

            // Thrust-producing engines get a lower form coefficient and no cooling drag.
            bool jetOutput = engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons;

            double area = engine.Performance.EngineFrontalAreaSquareMeters;
            Math.Numeric.ThrowIfNegative(area, "rawArea");
            Math.Numeric.ThrowIfNegative(
                engine.Performance.EngineLengthMeters,
                nameof(engine.Performance.EngineLengthMeters));
            Math.Numeric.ThrowIfNotFinite(airframe.EngineCowling, nameof(airframe.EngineCowling));

            // Set when either area or length is missing, although only area is replaced here; a
            // missing length falls back to the diameter a few steps later.
            bool geometryEstimated =
                area <= 0d || engine.Performance.EngineLengthMeters <= 0d;
            if (area <= 0d)
            {
                // Diameter and displacement both have a floor of 0.1. For example, a turbine
                // diameter of 1.0 gives about 0.785, and 6 litres gives 0.11 times 1 to the power
                // 2/3, which is 0.11.
                area = jetOutput
                    ? (System.Math.PI *
                       System.Math.Pow(System.Math.Max(0.1, engine.Parameters.TurbineDiameterMeters), 2) /
                       4.0)
                    : 0.11 *
                      System.Math.Pow(
                          System.Math.Max(0.1, engine.Parameters.DisplacementLiters) /
                          6.0,
                          1.0 / 1.5);
            }

            // A turbofan with a bypass ratio of 5 widens the area by a factor of 1.6, and a
            // negative ratio counts as 0.
            double typeFactor = engine.Definition.EngineType == EngineType.Turbofan
                ? 1d + 0.12 * System.Math.Max(0d, engine.Parameters.BypassRatio)
                : 1d;

            // Adds an 8 percent margin, then takes the diameter of a circle with that area; the
            // length is never shorter than that diameter.
            double frontalArea = area * typeFactor * 1.08;
            double diameter = System.Math.Sqrt(4d * frontalArea / System.Math.PI);
            double length = System.Math.Max(diameter, engine.Performance.EngineLengthMeters);
            double wettedArea = System.Math.PI * diameter * length;
            int count = airframe.EngineCount;
            installation ??= PropulsionInstallationCalculator.Calculate(engine, airframe);
            // Cowling is turned into an openness value between 0 and 1, so a cowling of 0.7 gives
            // 0.3 and a piston form coefficient of 0.10 + 0.036.
            double cowling = System.Math.Min(1d, System.Math.Max(0d, 1d - airframe.EngineCowling));
            // Weights each installation group by its engine count and drag multiplier, and every
            // drag component below scales with this total.
            double totalForm = installation.Groups.Sum(
                group => group.Count * group.DragMultiplier);
            double form =
                totalForm *
                frontalArea *
                ((jetOutput ? 0.08 : 0.10) + cowling * 0.12);
            double surface = totalForm * wettedArea * 0.004;
            double cooling = jetOutput
                ? 0d
                : totalForm * frontalArea * 0.025 * (0.5 + 0.5 * cowling);
            // A single engine has no interference drag; with more engines it is 10 percent of form
            // plus surface drag.
            double interference = count == 1 ? 0d : (form + surface) * 0.10;

            return new EngineInstallationDragReport(
                count, frontalArea, wettedArea,
                form, surface, cooling, interference, geometryEstimated);
        }
    }
}
