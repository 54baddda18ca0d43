/*
 * Draws the reusable widgets for the launch runner's IMGUI screens: KPI icons built from line
 * segments, a KPI card grid, engine comparison figures with percentage deltas, an
 * output-by-altitude chart, numbered workflow step strips and the government contract workflow
 * header. The engine KPI and chart methods read an engine's performance report and compare it with
 * a reference engine. Every icon outline is broken down into straight segments and passed to
 * DrawLine. The government header takes the stage, status text and tone from the contract board's
 * active, evaluated and closed records. It then builds the next-action text from the factory
 * warehouse stock. Small helpers turn raw tokens and status strings into display text and tones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Maps each KPI icon to a fixed RGBA tint. Power and Speed share one value, and Weight and
        /// Payload share another. Any other enum value falls back to the theme's muted text colour.
        /// </summary>
        private static Color ResolveModernKpiIconColor(ModernKpiIcon icon)
        {
            switch (icon)
            {
                case ModernKpiIcon.Power: return new Color(0.48f, 0.70f, 0.98f, 1f);
                case ModernKpiIcon.Reliability: return new Color(0.43f, 0.81f, 0.53f, 1f);
                case ModernKpiIcon.Weight: return new Color(0.91f, 0.71f, 0.34f, 1f);
                case ModernKpiIcon.PartsCost: return new Color(0.68f, 0.57f, 0.82f, 1f);
                case ModernKpiIcon.CompleteCost: return new Color(0.79f, 0.63f, 0.88f, 1f);
                case ModernKpiIcon.SpecificFuel: return new Color(0.38f, 0.76f, 0.82f, 1f);
                case ModernKpiIcon.Speed: return new Color(0.48f, 0.70f, 0.98f, 1f);
                case ModernKpiIcon.Range: return new Color(0.35f, 0.78f, 0.70f, 1f);
                case ModernKpiIcon.Payload: return new Color(0.91f, 0.71f, 0.34f, 1f);
                case ModernKpiIcon.Maneuverability: return new Color(0.91f, 0.48f, 0.38f, 1f);
                default: return GalviVoUiTheme.TextMuted;
            }
        }

        /// <summary>
        /// Draws the vector glyph for a KPI icon inside rect, using only straight segments. All
        /// coordinates are fractions of the rect, so the same glyph scales to any icon size. An
        /// icon value with no case draws nothing.
        /// </summary>
        private static void DrawModernKpiIcon(
            Rect rect,
            ModernKpiIcon icon,
            Color color)
        {
            // Converts a fractional (x, y) inside rect to GUI pixels. For example, (0.5, 0.5) in a
            // 20x20 rect at (100, 40) gives (110, 50); y grows downward as in IMGUI.
            Vector2 Point(float x, float y)
            {
                return new Vector2(
                    rect.x + rect.width * x,
                    rect.y + rect.height * y);
            }

            switch (icon)
            {
                case ModernKpiIcon.Power:
                    // A closed outline: the first and last points are the same, so the polyline
                    // ends where it started.
                    DrawModernIconPolyline(
                        color,
                        2.2f,
                        Point(0.58f, 0.03f),
                        Point(0.22f, 0.52f),
                        Point(0.48f, 0.52f),
                        Point(0.36f, 0.97f),
                        Point(0.79f, 0.39f),
                        Point(0.53f, 0.39f),
                        Point(0.58f, 0.03f));
                    break;

                case ModernKpiIcon.Reliability:
                    // Closed nine-segment outline with a thicker stroke, followed by a separate
                    // three-point check stroke inside it.
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.50f, 0.05f),
                        Point(0.85f, 0.20f),
                        Point(0.82f, 0.58f),
                        Point(0.68f, 0.81f),
                        Point(0.50f, 0.95f),
                        Point(0.32f, 0.81f),
                        Point(0.18f, 0.58f),
                        Point(0.15f, 0.20f),
                        Point(0.50f, 0.05f));
                    DrawModernIconPolyline(
                        color,
                        2.0f,
                        Point(0.31f, 0.50f),
                        Point(0.45f, 0.64f),
                        Point(0.70f, 0.36f));
                    break;

                case ModernKpiIcon.Weight:
                    // Arc from 180 to 360 degrees: the sine is negative over that range and GUI y
                    // grows downward, so this is the half of the ellipse above its centre at y
                    // 0.30.
                    DrawModernIconArc(rect, color, 2.0f, 0.50f, 0.30f, 0.17f, 0.18f, 180f, 360f, 8);
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.34f, 0.30f),
                        Point(0.22f, 0.86f),
                        Point(0.78f, 0.86f),
                        Point(0.66f, 0.30f),
                        Point(0.34f, 0.30f));
                    break;

                case ModernKpiIcon.PartsCost:
                    // Two concentric circles around the rect centre, with 12 and 10 segments. The
                    // spokes below start just outside the outer circle's 0.23 radius.
                    DrawModernIconCircle(rect, color, 2.0f, 0.50f, 0.50f, 0.23f, 12);
                    DrawModernIconCircle(rect, color, 2.0f, 0.50f, 0.50f, 0.09f, 10);
                    // Eight spokes, 45 degrees (PI * 0.25) apart. Their inner and outer ends sit
                    // at 0.27 and 0.42 of the width. Only width is used, so in a non-square rect
                    // the spokes stay round while the circles stretch.
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = i * Mathf.PI * 0.25f;
                        Vector2 direction = new Vector2(
                            Mathf.Cos(angle),
                            Mathf.Sin(angle));
                        Vector2 center = Point(0.50f, 0.50f);
                        DrawLine(
                            center + direction * (rect.width * 0.27f),
                            center + direction * (rect.width * 0.42f),
                            color,
                            2.4f);
                    }
                    break;

                case ModernKpiIcon.CompleteCost:
                    // Three ellipses stacked at y 0.23, 0.45 and 0.67. Only the top one is full.
                    // The other two run from 0 to 180 degrees, which with positive sine is the
                    // lower half on screen.
                    DrawModernIconArc(rect, color, 2.0f, 0.50f, 0.23f, 0.31f, 0.13f, 0f, 360f, 16);
                    DrawModernIconArc(rect, color, 2.0f, 0.50f, 0.45f, 0.31f, 0.13f, 0f, 180f, 8);
                    DrawModernIconArc(rect, color, 2.0f, 0.50f, 0.67f, 0.31f, 0.13f, 0f, 180f, 8);
                    // The vertical sides sit at centre x 0.50 minus and plus the 0.31 radius, so
                    // they join the left and right ends of the top and bottom ellipses.
                    DrawLine(Point(0.19f, 0.23f), Point(0.19f, 0.68f), color, 2.0f);
                    DrawLine(Point(0.81f, 0.23f), Point(0.81f, 0.68f), color, 2.0f);
                    break;

                case ModernKpiIcon.SpecificFuel:
                    // Closed 12-segment outline; the start and end point (0.50, 0.04) is repeated.
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.50f, 0.04f),
                        Point(0.26f, 0.39f),
                        Point(0.20f, 0.58f),
                        Point(0.25f, 0.77f),
                        Point(0.36f, 0.90f),
                        Point(0.50f, 0.95f),
                        Point(0.64f, 0.90f),
                        Point(0.75f, 0.77f),
                        Point(0.80f, 0.58f),
                        Point(0.74f, 0.39f),
                        Point(0.50f, 0.04f));
                    // Short inner diagonal drawn with a thinner stroke than the outline.
                    DrawLine(Point(0.58f, 0.75f), Point(0.68f, 0.62f), color, 1.7f);
                    break;

                case ModernKpiIcon.Speed:
                    // Upper half-ellipse centred at (0.50, 0.62) with equal radii. A needle runs
                    // from that same centre, and a small hub circle sits there as well.
                    DrawModernIconArc(rect, color, 2.1f, 0.50f, 0.62f, 0.39f, 0.39f, 180f, 360f, 12);
                    DrawLine(Point(0.16f, 0.78f), Point(0.84f, 0.78f), color, 2.1f);
                    DrawLine(Point(0.50f, 0.62f), Point(0.73f, 0.38f), color, 2.2f);
                    DrawModernIconCircle(rect, color, 2.0f, 0.50f, 0.62f, 0.05f, 8);
                    break;

                case ModernKpiIcon.Range:
                    // The outer and inner circles share the centre (0.50, 0.38). The open V
                    // polyline below has its ends near the outer circle and its tip near the
                    // bottom of the rect.
                    DrawModernIconCircle(rect, color, 2.1f, 0.50f, 0.38f, 0.30f, 14);
                    DrawModernIconCircle(rect, color, 1.8f, 0.50f, 0.38f, 0.09f, 10);
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.25f, 0.55f),
                        Point(0.50f, 0.94f),
                        Point(0.75f, 0.55f));
                    break;

                case ModernKpiIcon.Payload:
                    // One polyline traces the outer closed shape, returns to (0.14, 0.30) and then
                    // continues to the centre and back to the right corner. This draws an inner
                    // edge without a second call.
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.14f, 0.30f),
                        Point(0.50f, 0.12f),
                        Point(0.86f, 0.30f),
                        Point(0.86f, 0.79f),
                        Point(0.50f, 0.95f),
                        Point(0.14f, 0.79f),
                        Point(0.14f, 0.30f),
                        Point(0.50f, 0.48f),
                        Point(0.86f, 0.30f));
                    DrawLine(Point(0.50f, 0.48f), Point(0.50f, 0.95f), color, 2.1f);
                    DrawLine(Point(0.32f, 0.21f), Point(0.68f, 0.39f), color, 1.8f);
                    break;

                case ModernKpiIcon.Maneuverability:
                    // Closed 14-point outline; (0.08, 0.58) is both the first and last point.
                    DrawModernIconPolyline(
                        color,
                        2.1f,
                        Point(0.08f, 0.58f),
                        Point(0.36f, 0.47f),
                        Point(0.48f, 0.10f),
                        Point(0.58f, 0.07f),
                        Point(0.59f, 0.43f),
                        Point(0.87f, 0.54f),
                        Point(0.88f, 0.64f),
                        Point(0.58f, 0.59f),
                        Point(0.45f, 0.90f),
                        Point(0.36f, 0.88f),
                        Point(0.39f, 0.57f),
                        Point(0.08f, 0.66f),
                        Point(0.08f, 0.58f));
                    break;
            }
        }

        /// <summary>
        /// Joins consecutive points with DrawLine, giving points.Length - 1 segments. With fewer
        /// than two points, nothing is drawn.
        /// </summary>
        private static void DrawModernIconPolyline(
            Color color,
            float thickness,
            params Vector2[] points)
        {
            for (int index = 1; index < points.Length; index++)
            {
                DrawLine(points[index - 1], points[index], color, thickness);
            }
        }

        /// <summary>
        /// Shorthand for a full 0 to 360 degree arc with equal X and Y radius fractions. Because
        /// the fractions scale by the rect's width and height separately, a non-square rect gives
        /// an ellipse.
        /// </summary>
        private static void DrawModernIconCircle(
            Rect rect,
            Color color,
            float thickness,
            float centerX,
            float centerY,
            float radius,
            int segments)
        {
            DrawModernIconArc(
                rect,
                color,
                thickness,
                centerX,
                centerY,
                radius,
                radius,
                0f,
                360f,
                segments);
        }

        /// <summary>
        /// Approximates an elliptical arc with `segments` straight lines between start and end
        /// degrees. Centre and radii are fractions of the rect. With segments at zero or below, the
        /// loop does not run and nothing is drawn.
        /// </summary>
        private static void DrawModernIconArc(
            Rect rect,
            Color color,
            float thickness,
            float centerX,
            float centerY,
            float radiusX,
            float radiusY,
            float startDegrees,
            float endDegrees,
            int segments)
        {
            Vector2 PointAt(float degrees)
            {
                float radians = degrees * Mathf.Deg2Rad;
                return new Vector2(
                    rect.x + rect.width * (centerX + Mathf.Cos(radians) * radiusX),
                    rect.y + rect.height * (centerY + Mathf.Sin(radians) * radiusY));
            }

            // The start point is computed once before the loop. Each step then draws from the
            // previous point to the next one, so a full circle ends exactly on its start.
            Vector2 previous = PointAt(startDegrees);
            for (int index = 1; index <= segments; index++)
            {
                // Evenly spaces the angle by segment index. For example, from 0 to 180 over 8
                // segments gives steps of 22.5 degrees, and index 8 lands exactly on 180.
                float degrees = Mathf.Lerp(
                    startDegrees,
                    endDegrees,
                    index / (float)segments);
                Vector2 current = PointAt(degrees);
                DrawLine(previous, current, color, thickness);
                previous = current;
            }
        }

        /// <summary>
        /// Lays KPI cards out in rows of `columns` items; the last row may be shorter. A null or
        /// empty item list draws nothing.
        /// </summary>
        private static void DrawModernKpiGrid(int columns, params ModernKpiItem[] items)
        {
            if (items == null || items.Length == 0)
            {
                return;
            }

            // The clamp keeps the row size between 1 and the item count. For example, 6 items with
            // 3 columns gives rows at offsets 0 and 3, while columns 0 becomes 1 and columns 10
            // becomes 6. This also keeps the loop step from being zero.
            int itemsPerRow = Mathf.Clamp(columns, 1, items.Length);
            for (int offset = 0; offset < items.Length; offset += itemsPerRow)
            {
                // Adds vertical spacing only between rows, not before the first one.
                if (offset > 0)
                {
                    GUILayout.Space(6f);
                }

                DrawModernKpiRow(items.Skip(offset).Take(itemsPerRow).ToArray());
            }
        }

        /// <summary>
        /// Returns a copy of the named style whose font shrinks one point at a time until the text
        /// fits availableWidth or the size reaches minimumFontSize. The shared style itself is not
        /// changed.
        /// </summary>
        private static GUIStyle CreateFittedSingleLineKpiStyle(
            string styleName,
            string text,
            float availableWidth,
            int minimumFontSize)
        {
            // Clipping and no word wrap keep the value on a single line; if the minimum size still
            // does not fit, the excess is cut off.
            GUIStyle style = new GUIStyle(ModernStyle(styleName))
            {
                clipping = TextClipping.Clip,
                wordWrap = false
            };
            // A null text is measured as an empty string, so the width check always has content to
            // measure.
            GUIContent content = new GUIContent(text ?? string.Empty);
            // The minimum is checked first. If the copied style already has a font size at or
            // below the minimum, including zero, no measuring or shrinking happens.
            while (style.fontSize > minimumFontSize &&
                   style.CalcSize(content).x > availableWidth)
            {
                style.fontSize--;
            }

            return style;
        }

        /// <summary>
        /// Draws a label/value pair. When a unified machine report is being drawn (depth counter
        /// above zero), it uses the parameter row layout instead of its own card.
        /// </summary>
        private static void DrawModernInfoRow(
            string label,
            string value,
            float labelWidth = 210f)
        {
            if (s_unifiedMachineReportDepth > 0)
            {
                DrawParameterValueRow(label, value);
                return;
            }

            GUILayout.BeginHorizontal(ModernStyle("WT Card"));
            GUILayout.Label(label, ModernStyle("WT Muted Label"), GUILayout.Width(labelWidth));
            GUILayout.Label(value);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Builds six KPI cards for the current engine: output, reliability, weight, parts cost,
        /// complete cost and specific fuel. When hasReference is set, each card also gets a
        /// percentage delta against the reference engine. The reference engine's performance is
        /// read even when hasReference is false, so a non-null engine must always be passed.
        /// </summary>
        private static void DrawModernEngineKpis(
            Engine currentEngine,
            Engine referenceEngine,
            bool hasReference)
        {
            EnginePerformanceReport current = currentEngine.Performance;
            EnginePerformanceReport reference = referenceEngine.Performance;
            double currentOutput = ResolveEngineOutputAtSeaLevel(currentEngine);
            double referenceOutput = ResolveEngineOutputAtSeaLevel(referenceEngine);
            // The unit label comes only from the current engine's output kind: kilowatts for power
            // output, otherwise newtons.
            string outputUnit = current.OutputKind == EngineOutputKind.PowerKilowatts
                ? "kW"
                : "N";
            bool currentJetFamily = IsJetFamily(currentEngine.Definition.EngineType);
            bool referenceJetFamily = IsJetFamily(referenceEngine.Definition.EngineType);
            double currentFuel = ResolveEngineSpecificFuelConsumption(currentEngine);
            double referenceFuel = ResolveEngineSpecificFuelConsumption(referenceEngine);
            // Jet-family engines report fuel per newton of output, and the others report fuel per
            // kilowatt-hour. This is why the fuel delta further down needs both engines in the
            // same family.
            string fuelUnit = currentJetFamily ? "L/N" : "L/kWh";

            // Tones start as Neutral so that cards without a delta still get a defined tone;
            // BuildModernDelta overwrites them through its out parameter.
            ModernUiTone outputTone = ModernUiTone.Neutral;
            ModernUiTone reliabilityTone = ModernUiTone.Neutral;
            ModernUiTone weightTone = ModernUiTone.Neutral;
            ModernUiTone partsTone = ModernUiTone.Neutral;
            ModernUiTone completeTone = ModernUiTone.Neutral;
            ModernUiTone fuelTone = ModernUiTone.Neutral;
            string outputDelta = hasReference
                ? BuildModernDelta(
                    currentOutput,
                    referenceOutput,
                    false,
                    out outputTone)
                : null;
            string reliabilityDelta = hasReference
                ? BuildModernDelta(
                    current.Reliability,
                    reference.Reliability,
                    false,
                    out reliabilityTone)
                : null;
            // Weight, parts cost, complete cost and fuel pass lowerIsBetter = true, so a decrease
            // shows as favourable. Output and reliability pass false.
            string weightDelta = hasReference
                ? BuildModernDelta(
                    current.Weight.Kilograms,
                    reference.Weight.Kilograms,
                    true,
                    out weightTone)
                : null;
            string partsDelta = hasReference
                ? BuildModernDelta(
                    current.Cost,
                    reference.Cost,
                    true,
                    out partsTone)
                : null;
            string completeDelta = hasReference
                ? BuildModernDelta(
                    current.CompleteProductionCost,
                    reference.CompleteProductionCost,
                    true,
                    out completeTone)
                : null;
            // The fuel delta is left null when the engines are in different families, since the
            // two fuel figures are in different units.
            string fuelDelta = hasReference && currentJetFamily == referenceJetFamily
                ? BuildModernDelta(
                    currentFuel,
                    referenceFuel,
                    true,
                    out fuelTone)
                : null;

            // Three columns over six items gives two rows of three cards.
            DrawModernKpiGrid(
                3,
                new ModernKpiItem(
                    current.OutputKind == EngineOutputKind.PowerKilowatts
                        ? "POWER @ 0m"
                        : "THRUST @ 0m",
                    FormatUiNumber(currentOutput, "0") + " " + outputUnit,
                    outputDelta,
                    outputTone,
                    ModernKpiIcon.Power),
                new ModernKpiItem(
                    "RELIABILITY",
                    FormatUiNumber(current.Reliability * 100.0, "0.0") + "%",
                    reliabilityDelta,
                    reliabilityTone,
                    ModernKpiIcon.Reliability),
                new ModernKpiItem(
                    "WEIGHT",
                    FormatUiNumber(current.Weight.Kilograms, "0") + " kg",
                    weightDelta,
                    weightTone,
                    ModernKpiIcon.Weight),
                new ModernKpiItem(
                    "PARTS COST",
                    FormatCurrency(current.Cost),
                    partsDelta,
                    partsTone,
                    ModernKpiIcon.PartsCost),
                new ModernKpiItem(
                    "COMPLETE COST",
                    FormatCurrency(current.CompleteProductionCost),
                    completeDelta,
                    completeTone,
                    ModernKpiIcon.CompleteCost),
                new ModernKpiItem(
                    "SPECIFIC FUEL",
                    FormatUiNumber(currentFuel, "0.0000") + " " + fuelUnit,
                    fuelDelta,
                    fuelTone,
                    ModernKpiIcon.SpecificFuel));
        }

        /// <summary>
        /// Returns fuel per unit of output at sea level (0 m) when the altitude lookup succeeds.
        /// Otherwise it uses the first entry of the altitude performance list, whatever its
        /// altitude. With an empty list, it returns 0.
        /// </summary>
        private static double ResolveEngineSpecificFuelConsumption(Engine engine)
        {
            if (TryGetEngineAltitudePerformanceValues(
                engine,
                0.0,
                out double output,
                out double fuel))
            {
                return CalculateFuelPerOutputMetric(
                    output,
                    fuel,
                    IsJetFamily(engine.Definition.EngineType));
            }

            IReadOnlyList<EngineAltitudePerformance> points = engine.Performance.AltitudePerformance;
            if (points.Count == 0)
            {
                return 0.0;
            }

            return CalculateFuelPerOutputMetric(
                points[0].Output,
                points[0].FuelConsumptionKilogramsPerHour,
                IsJetFamily(engine.Definition.EngineType));
        }

        /// <summary>
        /// Formats the relative change of current against reference as a signed percentage and sets
        /// a tone through the out parameter. When the reference is at or below 1e-9 in magnitude,
        /// no percentage can be taken, so it returns "no baseline" with a neutral tone.
        /// </summary>
        private static string BuildModernDelta(
            double current,
            double reference,
            bool lowerIsBetter,
            out ModernUiTone tone)
        {
            if (Math.Abs(reference) <= 0.000000001)
            {
                tone = ModernUiTone.Neutral;
                return "no baseline";
            }

            // Dividing by the absolute value of the reference keeps the sign of the percentage
            // equal to the sign of (current - reference), even for negative references. For
            // example, current 110 and reference 100 gives +10.
            double percent = (current - reference) / Math.Abs(reference) * 100.0;
            // Exactly zero change counts as favourable in both directions.
            bool favorable = lowerIsBetter ? percent <= 0.0 : percent >= 0.0;
            // Changes smaller than 0.05 percent in magnitude stay Neutral. Otherwise the tone is
            // Success or Danger. For example, weight 95 kg against 100 kg with lowerIsBetter gives
            // -5 percent and Success.
            tone = Math.Abs(percent) < 0.05 ? ModernUiTone.Neutral : favorable ? ModernUiTone.Success : ModernUiTone.Danger;
            // A plus sign is added for zero or positive values, so no change reads "+0.0%".
            // Negative values rely on the number formatting for their minus sign.
            return (percent >= 0.0 ? "+" : string.Empty) + FormatUiNumber(percent, "0.0") + "%";
        }

        /// <summary>
        /// Plots output against altitude for the current engine, and for the reference engine when
        /// one is given. Both curves share one scale. When the current point list is empty, nothing
        /// is drawn, including the header.
        /// </summary>
        private static void DrawModernEnginePowerChart(
            IReadOnlyList<EngineAltitudePerformance> currentPoints,
            IReadOnlyList<EngineAltitudePerformance> referencePoints,
            string currentLabel,
            string referenceLabel)
        {
            if (currentPoints.Count == 0)
            {
                return;
            }

            DrawModernSectionHeader("Power by Altitude", "A live curve keeps the outcome next to the parameters that produce it.");
            // Reserves at least 520x250 pixels in the layout and lets the width stretch to fill
            // the row.
            Rect chartOuter = GUILayoutUtility.GetRect(
                520f,
                250f,
                GUILayout.ExpandWidth(true));
            DrawRect(chartOuter, GalviVoUiTheme.Panel);
            // The plot area is inset 54 px on the left to leave room for the 50 px-wide axis
            // labels. It is also inset 34 px at the top for the caption line and 36 px at the
            // bottom for the altitude caption.
            Rect chart = new Rect(
                chartOuter.x + 54f,
                chartOuter.y + 34f,
                chartOuter.width - 74f,
                chartOuter.height - 70f);
            DrawRect(chart, new Color(0.035f, 0.070f, 0.105f));

            // Both series are merged before the maximums are taken, so the curves share one scale
            // and stay comparable.
            EngineAltitudePerformance[] allPoints = referencePoints == null
                ? currentPoints.ToArray()
                : currentPoints.Concat(referencePoints).ToArray();
            // The maximums are floored at 1 so that the divisions in DrawModernChartLine never
            // divide by zero or a negative value.
            double maximumAltitude = Math.Max(
                allPoints.Max(point => point.AltitudeMeters),
                1.0);
            double maximumOutput = Math.Max(
                allPoints.Max(point => point.Output),
                1.0);
            // Five horizontal gridlines at 0, 25, 50, 75 and 100 percent of the maximum output,
            // each with its value printed to the left. For example, a maximum of 2000 gives labels
            // 0, 500, 1000, 1500 and 2000.
            for (int index = 0; index <= 4; index++)
            {
                float ratio = index / 4f;
                float y = chart.yMax - chart.height * ratio;
                DrawLine(
                    new Vector2(chart.x, y),
                    new Vector2(chart.xMax, y),
                    new Color(0.19f, 0.30f, 0.40f, 0.55f),
                    1f);
                GUI.Label(
                    new Rect(chartOuter.x, y - 10f, 50f, 20f),
                    FormatUiNumber(maximumOutput * ratio, "0"),
                    ModernStyle("WT Muted Label"));
            }

            DrawModernChartLine(
                currentPoints,
                chart,
                maximumAltitude,
                maximumOutput,
                GalviVoUiTheme.Accent,
                3f);
            // A non-null but empty reference list draws no curve, but the caption still shows the
            // baseline label, because that caption checks only for null.
            if (referencePoints != null && referencePoints.Count > 0)
            {
                DrawModernChartLine(
                    referencePoints,
                    chart,
                    maximumAltitude,
                    maximumOutput,
                    GalviVoUiTheme.TextMuted,
                    2f);
            }

            GUI.Label(
                new Rect(
                    chart.x,
                    chartOuter.yMax - 30f,
                    chart.width,
                    24f),
                "Altitude 0 — " + FormatUiNumber(maximumAltitude, "0") + " m",
                ModernStyle("WT Muted Label"));
            GUI.Label(
                new Rect(chart.x, chartOuter.y + 6f, chart.width, 24f),
                referencePoints == null ? currentLabel : currentLabel + "  •  baseline: " + referenceLabel,
                ModernStyle("WT Muted Label"));
        }

        /// <summary>
        /// Draws one series as a polyline in plotRect, scaled against the shared maximums. Fewer
        /// than two points draws nothing.
        /// </summary>
        private static void DrawModernChartLine(
            IReadOnlyList<EngineAltitudePerformance> points,
            Rect plotRect,
            double maximumAltitude,
            double maximumOutput,
            Color color,
            float thickness)
        {
            if (points.Count < 2)
            {
                return;
            }

            // Points are sorted by altitude so the line moves steadily left to right whatever the
            // input order.
            EngineAltitudePerformance[] ordered = points
                .OrderBy(point => point.AltitudeMeters)
                .ToArray();

            // X is altitude divided by the maximum altitude. Y is measured up from the bottom edge
            // because GUI y grows downward. For example, 5000 m with a maximum of 10000 m sits
            // halfway across.
            Vector2 Map(EngineAltitudePerformance point)
            {
                return new Vector2(
                    plotRect.x + (float)(point.AltitudeMeters / maximumAltitude) * plotRect.width,
                    plotRect.yMax - (float)(point.Output / maximumOutput) * plotRect.height);
            }

            for (int index = 1; index < ordered.Length; index++)
            {
                DrawLine(
                    Map(ordered[index - 1]),
                    Map(ordered[index]),
                    color,
                    thickness);
            }
        }

        /// <summary>
        /// Draws one horizontal strip of step labels. Every index up to completedThroughIndex is
        /// marked done with a tick. The active index uses the active style, or the danger badge
        /// when failed. All other steps are idle and show their 1-based number.
        /// </summary>
        private static void DrawModernWorkflowSteps(
            string[] labels,
            int activeIndex,
            int completedThroughIndex,
            bool failed = false)
        {
            GUILayout.BeginHorizontal();
            for (int index = 0; index < labels.Length; index++)
            {
                // The completed check comes first, so a step that is both completed and active
                // shows as done; failed has no effect on it.
                string style = index <= completedThroughIndex
                    ? "WT Step Done"
                    : index == activeIndex
                        ? failed ? "WT Danger Badge" : "WT Step Active"
                        : "WT Step Idle";
                GUILayout.Label(
                    (index <= completedThroughIndex ? "✓" : FormatUiInteger(index + 1)) + "  " + labels[index],
                    ModernStyle(style),
                    GUILayout.ExpandWidth(true),
                    GUILayout.Height(34f));
            }

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws the government contracts page header, the four-stage step strip and a next-action
        /// card. The stage and status are taken from the first matching case: active delivery,
        /// accepted contract, available offer, latest closed delivery, then latest evaluated
        /// contract. Nothing is drawn unless both the contract board and the production factory
        /// exist.
        /// </summary>
        private void DrawGovernmentWorkflowHeader()
        {
            if (_governmentContractBoard == null || _productionFactory == null)
            {
                return;
            }

            GovernmentContract activeContract = _governmentContractBoard.ActiveContract;
            GovernmentDeliveryContract activeDelivery = _governmentContractBoard.ActiveDeliveryContract;
            // The most recent evaluated contract and closed delivery are taken to be the last
            // entries of their lists. Empty lists give null.
            GovernmentContract latestEvaluated = _governmentContractBoard.EvaluatedContracts.Count == 0
                ? null
                : _governmentContractBoard.EvaluatedContracts[_governmentContractBoard.EvaluatedContracts.Count - 1];
            GovernmentDeliveryContract latestClosedDelivery =
                _governmentContractBoard.ClosedDeliveryContracts.Count == 0
                    ? null
                    : _governmentContractBoard.ClosedDeliveryContracts[
                        _governmentContractBoard.ClosedDeliveryContracts.Count - 1];

            // The defaults mean no stage is completed (-1) and the status reads as no active
            // offer. These values stay in place when none of the cases below match.
            int activeStep = 0;
            int completedThroughStep = -1;
            string statusText = "NO ACTIVE OFFER";
            ModernUiTone statusTone = ModernUiTone.Neutral;
            bool failed = false;
            // An active delivery puts the strip on Delivery (index 3) with Offer through
            // Evaluation marked done. The status then depends on whether any units are still owed.
            if (activeDelivery != null)
            {
                activeStep = 3;
                completedThroughStep = 2;
                statusText = activeDelivery.RemainingUnits > 0
                    ? "DELIVERY ACTIVE"
                    : "DELIVERY COMPLETE";
                statusTone = activeDelivery.RemainingUnits > 0
                    ? ModernUiTone.Warning
                    : ModernUiTone.Success;
            }
            else if (activeContract != null && activeContract.Status == GovernmentContractStatus.Accepted)
            {
                activeStep = 2;
                completedThroughStep = 1;
                statusText = "AWAITING EVALUATION";
                statusTone = ModernUiTone.Warning;
            }
            else if (activeContract != null && activeContract.Status == GovernmentContractStatus.Available)
            {
                activeStep = 0;
                statusText = "OFFER AVAILABLE";
                statusTone = ModernUiTone.Accent;
            }
            else if (latestClosedDelivery != null)
            {
                activeStep = 3;
                completedThroughStep = 3;
                statusText = "DELIVERY CLOSED";
                statusTone = ModernUiTone.Success;
            }
            else if (latestEvaluated?.EvaluationResult != null)
            {
                activeStep = 2;
                completedThroughStep = 1;
                failed = !latestEvaluated.EvaluationResult.IsSuccess;
                statusText = latestEvaluated.EvaluationResult.IsSuccess
                    ? "EVALUATION PASSED"
                    : "EVALUATION FAILED";
                statusTone = failed ? ModernUiTone.Danger : ModernUiTone.Success;
            }

            DrawModernPageHeader(
                "Government Contracts",
                "Review the offer, submit an approved design, await evaluation, then fulfil the resulting delivery contract.",
                statusText,
                statusTone);
            // The step labels are in index order, 0 to 3, matching the activeStep and
            // completedThroughStep values chosen above.
            DrawModernWorkflowSteps(
                new[] { "Offer", "Accepted", "Evaluation", "Delivery" },
                activeStep,
                completedThroughStep,
                failed);

            GUILayout.Space(6f);
            BeginModernCard();
            GUILayout.Label("NEXT ACTION", ModernStyle("WT Card Header"));
            GUILayout.Label(BuildGovernmentNextActionText(activeContract, activeDelivery));
            EndModernCard();
        }

        /// <summary>
        /// Chooses one instruction line in priority order: active delivery, available offer,
        /// accepted contract, then a default message.
        /// </summary>
        private string BuildGovernmentNextActionText(
            GovernmentContract activeContract,
            GovernmentDeliveryContract activeDelivery)
        {
            // With a delivery active, the text depends on warehouse stock for the delivery's
            // design. If no units are in stock, it asks for the remaining count to be built.
            // Otherwise it offers the smaller of stock and remaining units; for example, 5 in
            // stock against 3 remaining gives "Deliver 3".
            if (activeDelivery != null && _productionFactory != null)
            {
                int available = _productionFactory.GetWarehouseUnits(activeDelivery.AircraftDesignId);
                if (available <= 0)
                {
                    return "Build " + FormatUiInteger(activeDelivery.RemainingUnits) +
                           " more aircraft for this delivery contract.";
                }

                int deliverable = Math.Min(available, activeDelivery.RemainingUnits);
                return "Deliver " + FormatUiInteger(deliverable) +
                       " ready aircraft from the warehouse.";
            }

            if (activeContract != null && activeContract.Status == GovernmentContractStatus.Available)
            {
                return "Select an approved design and submit it before " +
                       FormatSimulationDate(activeContract.AvailabilityExpiresOn) + ".";
            }

            if (activeContract != null && activeContract.Status == GovernmentContractStatus.Accepted)
            {
                // An accepted contract without an evaluation date gets a generic waiting message
                // instead of a dated one.
                if (!activeContract.EvaluationDueOn.HasValue)
                {
                    return "The selected design is waiting for government evaluation.";
                }

                return "The selected design will be evaluated automatically in " +
                       FormatSimulationDate(activeContract.EvaluationDueOn.Value) + ".";
            }

            return "No action is required. A new offer is generated in January when no offer is active.";
        }

        /// <summary>
        /// Turns a code-style token into spaced text. A space is inserted before an uppercase
        /// letter that follows a character that is neither uppercase nor a space, and underscores
        /// become spaces. For example, "EngineType" becomes "Engine Type", while "HTTPServer" stays
        /// unchanged because its capitals follow capitals. Null or blank input returns a dash.
        /// </summary>
        private static string HumanizeUiToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "—";
            }

            System.Text.StringBuilder builder =
                new System.Text.StringBuilder(value.Length + 8);
            for (int index = 0; index < value.Length; index++)
            {
                char current = value[index];
                // The split test looks at the original previous character, so an underscore before
                // a capital counts as "not a space" and still causes a space to be inserted.
                if (index > 0 &&
                    char.IsUpper(current) &&
                    !char.IsUpper(value[index - 1]) &&
                    value[index - 1] != ' ')
                {
                    builder.Append(' ');
                }

                builder.Append(current == '_' ? ' ' : current);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Picks a tone from keywords in a status string, ignoring case. Checks run in order:
        /// success words first, then pending words, then failure words. Anything unmatched gets
        /// Accent, and null or blank input gets Neutral.
        /// </summary>
        private static ModernUiTone ResolveModernStatusTone(string status)
        {
            if (string.IsNullOrWhiteSpace(status))
            {
                return ModernUiTone.Neutral;
            }

            // "ineligible" contains "eligible", so it is excluded here. It then falls through to
            // the Danger check below instead of matching Success.
            if (status.Contains("approved", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("completed", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("ready", StringComparison.OrdinalIgnoreCase) ||
                (status.Contains("eligible", StringComparison.OrdinalIgnoreCase) &&
                 !status.Contains("ineligible", StringComparison.OrdinalIgnoreCase)))
            {
                return ModernUiTone.Success;
            }

            // For example, "In Progress" or "Waiting for parts" match here and return Warning,
            // provided none of the success keywords matched first.
            if (status.Contains("progress", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("pending", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("waiting", StringComparison.OrdinalIgnoreCase))
            {
                return ModernUiTone.Warning;
            }

            if (status.Contains("failed", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("ineligible", StringComparison.OrdinalIgnoreCase) ||
                status.Contains("locked", StringComparison.OrdinalIgnoreCase))
            {
                return ModernUiTone.Danger;
            }

            return ModernUiTone.Accent;
        }
    }
}
