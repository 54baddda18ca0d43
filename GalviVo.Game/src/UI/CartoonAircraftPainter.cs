/*
 * Draws a flat, side-on cartoon of an aircraft inside an IMGUI rectangle, deriving part sizes from
 * airframe numbers and picking part shapes from enum values. Draw is the only entry point: it
 * paints the backdrop, fuselage and wings itself, then passes the fuselage rect, wing offset and
 * colours to the helpers for tail, engines, landing gear and nose, so each later part paints over
 * the earlier ones. Every shape is a white texture tinted through DrawRect, which sets GUI.color
 * for one call and then restores it. Circles stretch a cached soft-edged disc texture, and rotated
 * pieces briefly change GUI.matrix. Both textures live in static fields and are built on first
 * use.
 */
using UnityEngine;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;

namespace GalviVo.Game.UI
{
    public static class CartoonAircraftPainter
    {
        /// <summary>
        /// A 1x1 white texture that is stretched and tinted to draw every solid rectangle; it is
        /// built once by GetPixelTexture and then reused.
        /// </summary>
        private static Texture2D _pixelTexture;
        /// <summary>
        /// A 64x64 white disc with a one-pixel soft rim; DrawCircle stretches it to any radius and
        /// tints it.
        /// </summary>
        private static Texture2D _circleTexture;

        public static void Draw(Rect rect, AirframeParameters parameters, EngineType engineType, double bypassRatio = 0.0)
        {
            // Drawing only happens in the Repaint pass, so Layout and input events leave the
            // screen and GUI state untouched.
            if (Event.current.type != EventType.Repaint) return;

            var pixel = GetPixelTexture();
            var circle = GetCircleTexture();

            // Background backdrop.
            var backdrop = new Color(0.94f, 0.97f, 1f, 1f);
            DrawRect(rect, backdrop, pixel);

            // Inset of 6 px on every side, which leaves a 6-pixel frame of the lighter backdrop
            // around the inner panel.
            var innerRect = new Rect(rect.x + 6, rect.y + 6, rect.width - 12, rect.height - 12);
            DrawRect(innerRect, new Color(0.83f, 0.90f, 0.98f, 1f), pixel);

            float cx = rect.x + rect.width * 0.5f;
            float cy = rect.y + rect.height * 0.56f;

            // Example: 20 m² of wing gives 47 px, which is raised to the 70 px floor; in a 300 px
            // wide rect the cap is 268, keeping 16 px free on each side.
            float wingSpan = Mathf.Clamp((float)(parameters.WingAreaSquareMeters * 2.35), 70f, rect.width - 32f);
            // Example: 1000 L of fuel gives 120 + 24 = 144 px; an empty tank gives 120, which the
            // clamp raises to 130.
            float fuselageLength = Mathf.Clamp(120f + (float)(parameters.FuelAmountLiters * 0.024), 130f, rect.width - 24f);
            // Example: 2 crew give 22.2 px; 0 crew give 18, which is raised to 20, and 11 or more
            // crew hit the 40 px cap.
            float fuselageHeight = Mathf.Clamp(18f + parameters.CrewCount * 2.1f, 20f, 40f);
            // Example: 20 m² gives 10.4 px; the 17 px cap is reached from about 115 m² upward.
            float wingThickness = Mathf.Clamp(9f + (float)(parameters.WingAreaSquareMeters * 0.07), 10f, 17f);

            // Any material not listed falls back to a neutral grey.
            var materialColor = parameters.MaterialType switch
            {
                MaterialType.WoodFabric => new Color(0.86f, 0.73f, 0.54f, 1f),
                MaterialType.Aluminum => new Color(0.77f, 0.83f, 0.89f, 1f),
                MaterialType.Composite => new Color(0.66f, 0.74f, 0.80f, 1f),
                _ => new Color(0.78f, 0.80f, 0.84f, 1f),
            };
            var wingColor = new Color(0.28f, 0.54f, 0.76f, 1f);
            var accentColor = new Color(0.95f, 0.58f, 0.22f, 1f);
            var lineColor = new Color(0.15f, 0.21f, 0.31f, 1f);

            // The fuselage is centred on (cx, cy), and every later part is placed relative to this
            // rect.
            var fuselage = new Rect(cx - fuselageLength * 0.5f, cy - fuselageHeight * 0.5f, fuselageLength, fuselageHeight);
            DrawRect(fuselage, materialColor, pixel);
            // A translucent highlight runs 4 px inside the top edge, and a dark 2 px line marks
            // the bottom edge.
            DrawRect(new Rect(fuselage.x + 4, fuselage.y + 4, fuselage.width - 8, 2), new Color(1f, 1f, 1f, 0.35f), pixel);
            DrawRect(new Rect(fuselage.x, fuselage.yMax - 2, fuselage.width, 2), lineColor, pixel);

            // GUI y grows downward, so negative offsets lift the wing above the fuselage centre. A
            // biplane's upper wing uses -8, and its lower wing is drawn later at a fixed +13.
            float wingCenterOffset = parameters.WingPosition switch
            {
                WingPosition.High => -11f,
                WingPosition.Low => 7f,
                WingPosition.Biplane => -8f,
                _ => 0f,
            };

            // Either flag alone is enough to draw the orange leading-edge strip.
            bool hasLeadingEdgeFlap = parameters.HasLeadingEdgeFlaps || parameters.FlapType == FlapType.LeadingEdge;

            DrawWing(cx, cy + wingCenterOffset, wingSpan, wingThickness, parameters.WingShape, wingColor, lineColor, pixel);
            if (hasLeadingEdgeFlap)
            {
                // The strip spans 92% of the wing and sits 2 px above the wing's top edge.
                DrawRect(new Rect(cx - wingSpan * 0.46f, cy + wingCenterOffset - wingThickness * 0.5f - 2f, wingSpan * 0.92f, 2f), accentColor, pixel);
            }

            if (parameters.WingPosition == WingPosition.Biplane)
            {
                // The lower biplane wing is 92% as wide and 94% as thick; the two 3x12 struts at
                // cx-24 and cx+21 join the two wings.
                DrawWing(cx, cy + 13f, wingSpan * 0.92f, wingThickness * 0.94f, parameters.WingShape, wingColor, lineColor, pixel);
                if (hasLeadingEdgeFlap)
                {
                    DrawRect(new Rect(cx - wingSpan * 0.42f, cy + 13f - wingThickness * 0.47f - 2f, wingSpan * 0.84f, 2f), accentColor, pixel);
                }
                DrawRect(new Rect(cx - 24f, cy - 3f, 3f, 12f), lineColor, pixel);
                DrawRect(new Rect(cx + 21f, cy - 3f, 3f, 12f), lineColor, pixel);
            }

            // The call order sets the stacking: tail, then engines, then gear, then nose are each
            // drawn over what came before.
            DrawTail(parameters.TailType, fuselage, accentColor, lineColor, pixel);
            DrawEngines(parameters.EngineCount, engineType, bypassRatio, fuselage, wingCenterOffset, wingSpan, lineColor, pixel, circle);
            DrawLandingGear(parameters.LandingGearType, fuselage, lineColor, pixel, circle);
            DrawCowlingNose(parameters.EngineCowling, fuselage, accentColor, lineColor, pixel);
        }

        private static void DrawWing(float centerX, float centerY, float wingSpan, float wingThickness, WingShape wingShape, Color wingColor, Color outline, Texture2D pixel)
        {
            // A wing shape not listed draws no wing body, only the outline line below.
            switch (wingShape)
            {
                case WingShape.Straight:
                    DrawRect(new Rect(centerX - wingSpan * 0.5f, centerY - wingThickness * 0.5f, wingSpan, wingThickness), wingColor, pixel);
                    break;
                case WingShape.Swept:
                    // Each swept half is 54% of the span, so the halves overlap by 4% at the
                    // centre. Each half turns about its own centre by 12° in opposite directions.
                    // Example: with a 200 px span, the left half starts at cx-104 and is 108 px
                    // wide.
                    DrawRotatedRect(new Rect(centerX - wingSpan * 0.52f, centerY - wingThickness * 0.5f, wingSpan * 0.54f, wingThickness), -12f, wingColor, pixel);
                    DrawRotatedRect(new Rect(centerX - wingSpan * 0.02f, centerY - wingThickness * 0.5f, wingSpan * 0.54f, wingThickness), 12f, wingColor, pixel);
                    break;
                case WingShape.Delta:
                    // Delta halves are wider (60% of span), 5% thicker and tilted 20°, giving a
                    // broader, steeper shape than the swept wing.
                    DrawRotatedRect(new Rect(centerX - wingSpan * 0.58f, centerY - wingThickness * 0.5f, wingSpan * 0.60f, wingThickness * 1.05f), -20f, wingColor, pixel);
                    DrawRotatedRect(new Rect(centerX - wingSpan * 0.02f, centerY - wingThickness * 0.5f, wingSpan * 0.60f, wingThickness * 1.05f), 20f, wingColor, pixel);
                    break;
            }

            // The outline always follows the bottom edge of a straight wing of the full span,
            // whatever shape was drawn.
            DrawRect(new Rect(centerX - wingSpan * 0.5f, centerY + wingThickness * 0.5f, wingSpan, 2), outline, pixel);
        }

        private static void DrawTail(TailType tailType, Rect fuselage, Color accent, Color outline, Texture2D pixel)
        {
            // The tail is anchored at the fuselage's left end; the nose and the single engine sit
            // at the right end (xMax).
            float tailX = fuselage.xMin + 8f;
            float tailY = fuselage.yMin + 3f;
            // A tail type not listed draws only the base line below.
            switch (tailType)
            {
                case TailType.Classic:
                    DrawRect(new Rect(tailX - 14f, tailY + 7f, 24f, 5f), accent, pixel);
                    DrawRect(new Rect(tailX + 4f, tailY - 8f, 4f, 15f), accent, pixel);
                    break;
                case TailType.TTail:
                    DrawRect(new Rect(tailX + 4f, tailY - 12f, 4f, 20f), accent, pixel);
                    DrawRect(new Rect(tailX - 9f, tailY - 12f, 28f, 5f), accent, pixel);
                    break;
                case TailType.VTail:
                    DrawRotatedRect(new Rect(tailX - 2f, tailY - 10f, 4f, 16f), -27f, accent, pixel);
                    DrawRotatedRect(new Rect(tailX + 9f, tailY - 10f, 4f, 16f), 27f, accent, pixel);
                    break;
                case TailType.Twin:
                    DrawRect(new Rect(tailX - 10f, tailY + 7f, 26f, 4f), accent, pixel);
                    DrawRect(new Rect(tailX - 8f, tailY - 9f, 4f, 15f), accent, pixel);
                    DrawRect(new Rect(tailX + 10f, tailY - 9f, 4f, 15f), accent, pixel);
                    break;
            }

            // The tail base line is 32 px wide and sits 11 px below tailY, under all tail
            // variants.
            DrawRect(new Rect(tailX - 15f, tailY + 11f, 32f, 2f), outline, pixel);
        }

        private static void DrawEngines(int engineCount, EngineType engineType, double bypassRatio, Rect fuselage, float wingCenterOffset, float wingSpan, Color outline, Texture2D pixel, Texture2D circle)
        {
            // Engines sit on the wing's height, 1 px above the wing centre line.
            float engineY = fuselage.center.y + wingCenterOffset - 1f;
            float[] enginePositions;
            // Counts of 1, 3 and 5 include an engine at the nose (xMax - 6). Any count outside
            // 1–6, including zero or a negative number, falls back to that single nose engine.
            switch (engineCount)
            {
                case 1:
                    enginePositions = new[] { fuselage.xMax - 6f };
                    break;
                case 2:
                    // Example: with a 200 px span, the two engines sit 52 px either side of the
                    // fuselage centre.
                    enginePositions = new[] { fuselage.center.x - wingSpan * 0.26f, fuselage.center.x + wingSpan * 0.26f };
                    break;
                case 3:
                    enginePositions = new[] { fuselage.xMax - 6f, fuselage.center.x - wingSpan * 0.26f, fuselage.center.x + wingSpan * 0.26f };
                    break;
                case 4:
                    enginePositions = new[]
                    {
                        fuselage.center.x - wingSpan * 0.32f,
                        fuselage.center.x - wingSpan * 0.14f,
                        fuselage.center.x + wingSpan * 0.14f,
                        fuselage.center.x + wingSpan * 0.32f
                    };
                    break;
                case 5:
                    enginePositions = new[]
                    {
                        fuselage.center.x - wingSpan * 0.34f,
                        fuselage.center.x - wingSpan * 0.18f,
                        fuselage.xMax - 6f,
                        fuselage.center.x + wingSpan * 0.18f,
                        fuselage.center.x + wingSpan * 0.34f
                    };
                    break;
                case 6:
                    enginePositions = new[]
                    {
                        fuselage.center.x - wingSpan * 0.36f,
                        fuselage.center.x - wingSpan * 0.20f,
                        fuselage.center.x - wingSpan * 0.04f,
                        fuselage.center.x + wingSpan * 0.04f,
                        fuselage.center.x + wingSpan * 0.20f,
                        fuselage.center.x + wingSpan * 0.36f
                    };
                    break;
                default:
                    enginePositions = new[] { fuselage.xMax - 6f };
                    break;
            }

            foreach (var x in enginePositions)
            {
                DrawSingleEngine(new Vector2(x, engineY), engineType, bypassRatio, outline, pixel, circle);
            }

            // A thin rule 12 px below the engine row spans the fuselage length.
            DrawRect(new Rect(fuselage.xMin, engineY + 12f, fuselage.width, 1.5f), outline, pixel);
        }

        private static void DrawSingleEngine(Vector2 center, EngineType engineType, double bypassRatio, Color outline, Texture2D pixel, Texture2D circle)
        {
            // Any engine type other than turbojet or turbofan is drawn as a piston radial with a
            // propeller.
            bool isJet = engineType == EngineType.Turbojet || engineType == EngineType.Turbofan;
            // The geared look needs a bypass ratio strictly above 10; a ratio of exactly 10 draws
            // a plain turbofan.
            bool isGeared = engineType == EngineType.Turbofan && bypassRatio > 10.0;

            if (!isJet)
            {
                // Piston radial + propeller.
                var engineColor = new Color(0.79f, 0.24f, 0.22f, 1f);
                float radius = 7f;
                DrawCircle(center, radius, engineColor, circle);
                // The propeller is a 16 px vertical blade at the disc's right edge plus a 14 px
                // bar running from the centre to the right.
                DrawRect(new Rect(center.x + radius - 1f, center.y - 8f, 2f, 16f), outline, pixel);
                DrawRect(new Rect(center.x + radius - 7f, center.y - 1f, 14f, 2f), outline, pixel);
                return;
            }

            // Jet turbine nacelle.
            var nacelle = new Color(0.33f, 0.38f, 0.45f, 1f);
            var hub = new Color(0.72f, 0.77f, 0.84f, 1f);

            if (engineType == EngineType.Turbojet)
            {
                float bodyLength = 20f;
                float bodyHeight = 10f;
                // The turbojet is a 20x10 body with a light intake disc at its right end, a dark
                // nozzle at its left end and an orange exhaust reaching 8 px further left.
                DrawRect(new Rect(center.x - bodyLength * 0.5f, center.y - bodyHeight * 0.5f, bodyLength, bodyHeight), nacelle, pixel);
                DrawCircle(new Vector2(center.x + bodyLength * 0.5f, center.y), 5.5f, hub, circle);
                DrawCircle(new Vector2(center.x - bodyLength * 0.5f, center.y), 3.2f, new Color(0.14f, 0.17f, 0.22f, 1f), circle);
                DrawRect(new Rect(center.x - bodyLength * 0.5f - 8f, center.y - 2f, 7f, 4f), new Color(0.93f, 0.56f, 0.18f, 1f), pixel);
            }
            else
            {
                // The turbofan is three concentric discs: nacelle, hub at 58% and spinner at 28%.
                // Example: a geared fan with radius 10.5 gives a 6.09 hub and a 2.94 spinner, plus
                // a small bar just below the nacelle.
                float radius = isGeared ? 10.5f : 8.2f;
                DrawCircle(center, radius, nacelle, circle);
                DrawCircle(center, radius * 0.58f, hub, circle);
                DrawCircle(center, radius * 0.28f, new Color(0.14f, 0.18f, 0.24f, 1f), circle);
                if (isGeared)
                {
                    DrawRect(new Rect(center.x - 3f, center.y + radius + 1f, 6f, 2f), outline, pixel);
                }
            }
        }

        private static void DrawLandingGear(LandingGearType gearType, Rect fuselage, Color outline, Texture2D pixel, Texture2D circle)
        {
            // Wheels are centred 13 px below the fuselage's bottom edge; the legs start at that
            // edge.
            float gearY = fuselage.yMax + 13f;
            float leftX = fuselage.center.x - 28f;
            float rightX = fuselage.center.x + 20f;
            float noseX = fuselage.xMax - 8f;

            // Retractable gear shows only two flat door strips. A gear type not listed draws
            // nothing.
            switch (gearType)
            {
                case LandingGearType.Fixed:
                    DrawRect(new Rect(leftX, fuselage.yMax, 2f, 12f), outline, pixel);
                    DrawRect(new Rect(rightX, fuselage.yMax, 2f, 12f), outline, pixel);
                    // Only fixed gear adds the smaller nose wheel near the front.
                    DrawCircle(new Vector2(leftX + 1f, gearY), 5f, new Color(0.08f, 0.08f, 0.1f, 1f), circle);
                    DrawCircle(new Vector2(rightX + 1f, gearY), 5f, new Color(0.08f, 0.08f, 0.1f, 1f), circle);
                    DrawCircle(new Vector2(noseX, gearY - 1f), 3.8f, new Color(0.08f, 0.08f, 0.1f, 1f), circle);
                    break;
                case LandingGearType.SemiRetractable:
                    DrawRect(new Rect(leftX + 2f, fuselage.yMax + 2f, 2f, 7f), outline, pixel);
                    DrawRect(new Rect(rightX - 2f, fuselage.yMax + 2f, 2f, 7f), outline, pixel);
                    DrawCircle(new Vector2(leftX + 3f, gearY - 2f), 4.5f, new Color(0.10f, 0.10f, 0.12f, 1f), circle);
                    DrawCircle(new Vector2(rightX - 1f, gearY - 2f), 4.5f, new Color(0.10f, 0.10f, 0.12f, 1f), circle);
                    break;
                case LandingGearType.Retractable:
                    DrawRect(new Rect(leftX - 3f, fuselage.yMax + 3f, 11f, 2f), new Color(0.2f, 0.24f, 0.30f, 1f), pixel);
                    DrawRect(new Rect(rightX - 5f, fuselage.yMax + 3f, 11f, 2f), new Color(0.2f, 0.24f, 0.30f, 1f), pixel);
                    break;
            }
        }

        private static void DrawCowlingNose(double cowling, Rect fuselage, Color accent, Color outline, Texture2D pixel)
        {
            // The cowling value is clamped to 0..1 and shrinks the nose as it grows. Example: 0
            // gives a 16x20 nose, 1 gives 7x13, and 0.5 gives 11.5x16.5.
            float cowlingRatio = Mathf.Clamp01((float)cowling);
            float noseWidth = Mathf.Lerp(16f, 7f, cowlingRatio);
            float noseHeight = Mathf.Lerp(20f, 13f, cowlingRatio);
            // The nose starts 2 px inside the fuselage's right edge, so it overlaps the fuselage
            // and leaves no gap.
            var nose = new Rect(fuselage.xMax - 2f, fuselage.center.y - noseHeight * 0.5f, noseWidth, noseHeight);
            DrawRect(nose, accent, pixel);
            DrawRect(new Rect(nose.x + 1f, nose.y + 1f, nose.width - 2f, 2f), new Color(1f, 1f, 1f, 0.35f), pixel);
            DrawRect(new Rect(nose.x, nose.yMax - 2f, nose.width, 2f), outline, pixel);
        }

        private static void DrawRect(Rect rect, Color color, Texture2D texture)
        {
            // GUI.color is saved and restored, so the tint does not carry over into the caller's
            // later GUI drawing.
            var old = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, texture);
            GUI.color = old;
        }

        private static void DrawRotatedRect(Rect rect, float angleDeg, Color color, Texture2D texture)
        {
            // RotateAroundPivot adds a rotation to GUI.matrix; putting the saved matrix back keeps
            // later shapes unrotated.
            var matrix = GUI.matrix;
            GUIUtility.RotateAroundPivot(angleDeg, rect.center);
            DrawRect(rect, color, texture);
            GUI.matrix = matrix;
        }

        private static void DrawCircle(Vector2 center, float radius, Color color, Texture2D texture)
        {
            // A circle is the disc texture drawn in a square of side 2·radius, whose transparent
            // corners give the round shape.
            DrawRect(new Rect(center.x - radius, center.y - radius, radius * 2f, radius * 2f), color, texture);
        }

        private static Texture2D GetPixelTexture()
        {
            // Unity's overloaded null check is also true once the texture has been destroyed, so
            // in that case it is rebuilt here.
            if (_pixelTexture != null) return _pixelTexture;
            _pixelTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _pixelTexture.wrapMode = TextureWrapMode.Clamp;
            // Clamp wrapping on a single texel gives a uniform colour across any stretched rect.
            _pixelTexture.filterMode = FilterMode.Bilinear;
            _pixelTexture.SetPixel(0, 0, Color.white);
            _pixelTexture.Apply();
            return _pixelTexture;
        }

        private static Texture2D GetCircleTexture()
        {
            if (_circleTexture != null) return _circleTexture;

            const int size = 64;
            _circleTexture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            _circleTexture.wrapMode = TextureWrapMode.Clamp;
            _circleTexture.filterMode = FilterMode.Bilinear;

            var center = new Vector2(size * 0.5f, size * 0.5f);
            float radius = size * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // The 0.5 offset measures from pixel centres, so dx and dy run from -31.5 to
                    // 31.5 and the disc is symmetric.
                    float dx = x - center.x + 0.5f;
                    float dy = y - center.y + 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // Pixels within 31 px of the centre are opaque, and those beyond 32 px are
                    // clear. In between, alpha falls linearly: a distance of 31.5 gives alpha 0.5.
                    if (dist <= radius - 1f)
                    {
                        _circleTexture.SetPixel(x, y, Color.white);
                    }
                    else if (dist <= radius)
                    {
                        float alpha = 1f - Mathf.InverseLerp(radius - 1f, radius, dist);
                        _circleTexture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else
                    {
                        _circleTexture.SetPixel(x, y, Color.clear);
                    }
                }
            }

            // Apply uploads the pixels set above to the GPU; without it, the SetPixel changes
            // would not show when drawn.
            _circleTexture.Apply();
            return _circleTexture;
        }
    }
}
