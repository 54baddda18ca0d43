/*
 * Turns airframe design values into preview-sized dimensions. Real metres are scaled by a fixed
 * factor and inputs are clamped. Fuselage size grows with fuel and crew. An average wing chord is
 * derived from the scaled area spread over the span left after the root chords. The struct is
 * immutable and only carries these five numbers.
 */
using UnityEngine;
using GalviVo.Core.Airframes;

namespace GalviVo.Game.UI
{
    internal readonly struct AircraftPreviewLayout
    {
        /// <summary>
        /// Applied once to lengths and squared for areas.
        /// </summary>
        private const float PreviewMetersScale = 0.28f;

        public AircraftPreviewLayout(
            float span,
            float fuselageLength,
            float fuselageRadius,
            float wingChord,
            float wingArea)
        {
            Span = span;
            FuselageLength = fuselageLength;
            FuselageRadius = fuselageRadius;
            WingChord = wingChord;
            WingArea = wingArea;
        }

        public float Span { get; }

        public float FuselageLength { get; }

        public float FuselageRadius { get; }

        public float WingChord { get; }

        public float WingArea { get; }

        public static AircraftPreviewLayout From(AirframeParameters parameters)
        {
            float area = Mathf.Clamp((float)parameters.WingAreaSquareMeters, 1f, 1000f);
            float aspect = Mathf.Clamp((float)parameters.WingAspectRatio, 1f, 50f);
            float previewArea = area * PreviewMetersScale * PreviewMetersScale;
            float previewSpan = Mathf.Sqrt(area * aspect) * PreviewMetersScale;
            // Example: 1000 L of fuel and 2 crew give 2.9 + 1.1 + 0.4 = 4.4, inside the 3.2 to 8.6
            // range; with one engine it becomes 4.4 × 0.8 = 3.52.
            float fuselageLength = Mathf.Clamp(2.9f + (float)(parameters.FuelAmountLiters * 0.0011) + parameters.CrewCount * 0.2f, 3.2f, 8.6f);
            float fuselageRadius = Mathf.Clamp(0.3f + parameters.CrewCount * 0.035f, 0.32f, 0.78f);

            if (parameters.EngineCount == 1)
            {
                fuselageLength = Mathf.Clamp(fuselageLength * 0.8f, 3.2f, 6.4f);
                fuselageRadius = Mathf.Clamp(fuselageRadius * 1.08f, 0.36f, 0.74f);
            }

            float tipChordRatio = ResolveTipChordRatio(parameters.WingShape);
            float rootChord = Mathf.Min(fuselageRadius * 0.68f, previewSpan * 0.21f);
            // The 0.05 floor keeps the divisor below from reaching zero.
            float chordBudget = Mathf.Max(0.05f, previewSpan - (rootChord * 2f));
            // Example with two engines: area 16, aspect 9 and 2 crew give a span of 3.36, a scaled
            // area of 1.2544, a root chord of 0.2516 and a 2.8568 budget. A straight wing then
            // averages 2.5088 / (2.8568 × 1.7) ≈ 0.517.
            float averageChord = (previewArea * 2f) / (chordBudget * (1f + tipChordRatio));
            return new AircraftPreviewLayout(previewSpan, fuselageLength, fuselageRadius, averageChord, previewArea);
        }

        internal static float ResolveTipChordRatio(WingShape wingShape)
        {
            return wingShape switch
            {
                WingShape.Straight => 0.7f,
                WingShape.Swept => 0.42f,
                WingShape.Delta => 0.035f,
                _ => 0.7f,
            };
        }
    }
}
