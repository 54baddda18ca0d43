/*
 * Draws an engine preview card in immediate-mode GUI, and only during Repaint events. It first
 * tries a texture loaded from Resources at a fixed path for the engine kind, caching the result
 * per kind, and frames that image on a two-tone card. If nothing loads, it builds a schematic from
 * tinted rectangles and circles placed around the card centre instead. Every shape is drawn with
 * one of two lazily built white textures, a 1×1 pixel or a 64×64 soft-edged disc, and GUI.color
 * supplies the colour. The textures and the per-kind cache are static and shared by every caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalviVo.Game.UI
{
    public static class EnginePreviewPainter
    {
        /// <summary>
        /// Stores whatever Resources.Load returned, including null. A null entry fails the `cached
        /// != null` test, so a kind with no asset is looked up again on every repaint instead of
        /// being remembered as missing.
        /// </summary>
        private static readonly Dictionary<EnginePreviewKind, Texture2D> CachedTexturesByKind = new Dictionary<EnginePreviewKind, Texture2D>();

        /// <summary>
        /// Built on first use and reused afterwards. The null checks use Unity's overloaded
        /// equality, so a texture that Unity has destroyed is rebuilt.
        /// </summary>
        private static Texture2D _pixelTexture;
        private static Texture2D _circleTexture;

        /// <summary>
        /// Any kind without a case shows its enum name, so a new enum member still gets a label.
        /// </summary>
        public static string GetLabel(EnginePreviewKind kind)
        {
            switch (kind)
            {
                case EnginePreviewKind.InlinePiston:
                    return "Inline Piston";
                case EnginePreviewKind.VPiston:
                    return "V Piston";
                case EnginePreviewKind.RadialPiston:
                    return "Radial Piston";
                case EnginePreviewKind.Turbojet:
                    return "Turbojet";
                case EnginePreviewKind.LowBypassTurbofan:
                    return "Low-bypass Turbofan";
                case EnginePreviewKind.HighBypassTurbofan:
                    return "High-bypass Turbofan";
                default:
                    return kind.ToString();
            }
        }

        public static void Draw(Rect rect, EnginePreviewKind kind)
        {
            // Returning on every non-Repaint pass means this consumes no input and reserves no
            // layout space, so the caller must supply a rect that is already allocated.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            Texture2D importedTexture = LoadImportedTexture(kind);
            if (importedTexture != null)
            {
                DrawImportedTextureCard(rect, importedTexture);
                return;
            }

            DrawFallbackCard(rect, kind);
        }

        private static Texture2D LoadImportedTexture(EnginePreviewKind kind)
        {
            if (CachedTexturesByKind.TryGetValue(kind, out Texture2D cached) && cached != null)
            {
                return cached;
            }

            // The path is relative to a Resources folder and has no file extension. The cache
            // stores the result, whether or not an asset was found.
            Texture2D loaded = Resources.Load<Texture2D>(GetResourcePath(kind));
            CachedTexturesByKind[kind] = loaded;
            return loaded;
        }

        private static string GetResourcePath(EnginePreviewKind kind)
        {
            switch (kind)
            {
                case EnginePreviewKind.InlinePiston:
                    return "WT03/Previews/Engines/inline_piston";
                case EnginePreviewKind.VPiston:
                    return "WT03/Previews/Engines/v_piston";
                case EnginePreviewKind.RadialPiston:
                    return "WT03/Previews/Engines/radial_piston";
                case EnginePreviewKind.Turbojet:
                    return "WT03/Previews/Engines/turbojet";
                case EnginePreviewKind.LowBypassTurbofan:
                    return "WT03/Previews/Engines/turbofan_low_bypass";
                case EnginePreviewKind.HighBypassTurbofan:
                    return "WT03/Previews/Engines/turbofan_high_bypass";
                // An unlisted kind uses the inline piston asset path. If that asset loads, an
                // unlisted kind shows the inline piston image.
                default:
                    return "WT03/Previews/Engines/inline_piston";
            }
        }

        private static void DrawImportedTextureCard(Rect rect, Texture2D texture)
        {
            Texture2D pixel = GetPixelTexture();
            // Layers are a light card, a dark panel inset 4 px, and the image inset a further 4
            // px. For a 200×120 rect that gives a 192×112 panel and a 184×104 image area.
            // ScaleToFit keeps the image's aspect ratio inside that area.
            DrawRect(rect, new Color(0.93f, 0.95f, 0.99f, 1f), pixel);
            DrawRect(new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f), new Color(0.20f, 0.25f, 0.34f, 1f), pixel);
            GUI.DrawTexture(new Rect(rect.x + 8f, rect.y + 8f, rect.width - 16f, rect.height - 16f), texture, ScaleMode.ScaleToFit, true);
        }

        private static void DrawFallbackCard(Rect rect, EnginePreviewKind kind)
        {
            Texture2D pixel = GetPixelTexture();
            Texture2D circle = GetCircleTexture();

            // Light outer card, then a slightly darker panel inset 6 px on each side.
            DrawRect(rect, new Color(0.94f, 0.97f, 1f, 1f), pixel);
            DrawRect(new Rect(rect.x + 6f, rect.y + 6f, rect.width - 12f, rect.height - 12f), new Color(0.84f, 0.90f, 0.98f, 1f), pixel);

            // All schematic shapes use fixed pixel offsets from the centre and do not scale with
            // rect. In a small rect they spill past the card; the V piston, for example, reaches
            // from centre.x − 96 to centre.x + 135.
            Vector2 center = rect.center;
            Color baseColor = new Color(0.28f, 0.35f, 0.45f, 1f);
            Color accent = new Color(0.94f, 0.56f, 0.22f, 1f);
            Color detail = new Color(0.76f, 0.81f, 0.88f, 1f);

            // There is no default case, so an unlisted kind gets only the two background panels.
            switch (kind)
            {
                case EnginePreviewKind.InlinePiston:
                    DrawInlinePiston(center, baseColor, accent, detail, pixel, circle);
                    break;
                case EnginePreviewKind.VPiston:
                    DrawVPiston(center, baseColor, accent, detail, pixel, circle);
                    break;
                case EnginePreviewKind.RadialPiston:
                    DrawRadialPiston(center, baseColor, accent, detail, pixel, circle);
                    break;
                case EnginePreviewKind.Turbojet:
                    DrawTurbojet(center, baseColor, accent, pixel, circle);
                    break;
                case EnginePreviewKind.LowBypassTurbofan:
                    DrawTurbofan(center, baseColor, detail, accent, false, pixel, circle);
                    break;
                case EnginePreviewKind.HighBypassTurbofan:
                    DrawTurbofan(center, baseColor, detail, accent, true, pixel, circle);
                    break;
            }
        }

        private static void DrawInlinePiston(Vector2 center, Color baseColor, Color accent, Color detail, Texture2D pixel, Texture2D circle)
        {
            // The block is 172×48 and centred. Four 24 px cylinder heads sit above it at a 36 px
            // pitch starting 16 px in, so the last one spans block.x + 124 to 148, inside the 172
            // px width.
            Rect block = new Rect(center.x - 86f, center.y - 24f, 172f, 48f);
            DrawRect(block, baseColor, pixel);
            DrawRect(new Rect(block.x + 8f, block.y + 8f, block.width - 16f, 7f), detail, pixel);

            for (int i = 0; i < 4; i++)
            {
                DrawRect(new Rect(block.x + 16f + i * 36f, block.y - 12f, 24f, 12f), accent, pixel);
            }

            // The hub is centred 14 px past the block's right edge and reaches xMax + 28. The
            // shaft starts at xMax + 22, so it overlaps the hub and sticks out 12 px beyond it.
            DrawCircle(new Vector2(block.xMax + 14f, center.y), 14f, new Color(0.15f, 0.19f, 0.24f, 1f), circle);
            DrawRect(new Rect(block.xMax + 22f, center.y - 2f, 18f, 4f), detail, pixel);
        }

        private static void DrawVPiston(Vector2 center, Color baseColor, Color accent, Color detail, Texture2D pixel, Texture2D circle)
        {
            // A 48×40 crankcase sits between two 80×26 banks, each rotated ±22° about its own
            // centre. The left bank spans centre.x − 96 to −16 and the right bank +16 to +96
            // before rotation.
            DrawRect(new Rect(center.x - 24f, center.y - 20f, 48f, 40f), baseColor, pixel);
            DrawRotatedRect(new Rect(center.x - 96f, center.y - 13f, 80f, 26f), -22f, baseColor, pixel);
            DrawRotatedRect(new Rect(center.x + 16f, center.y - 13f, 80f, 26f), 22f, baseColor, pixel);

            for (int i = 0; i < 3; i++)
            {
                // Each row of three heads has a 22 px pitch and is drawn axis-aligned, not rotated
                // with its bank. The left row sits above the centre at y − 35 and the right row
                // below it at y + 27.
                DrawRect(new Rect(center.x - 79f + i * 22f, center.y - 35f, 14f, 8f), accent, pixel);
                DrawRect(new Rect(center.x + 14f + i * 22f, center.y + 27f, 14f, 8f), accent, pixel);
            }

            DrawCircle(new Vector2(center.x + 108f, center.y), 13f, new Color(0.16f, 0.20f, 0.25f, 1f), circle);
            DrawRect(new Rect(center.x + 119f, center.y - 2f, 16f, 4f), detail, pixel);
        }

        private static void DrawRadialPiston(Vector2 center, Color baseColor, Color accent, Color detail, Texture2D pixel, Texture2D circle)
        {
            DrawCircle(center, 42f, baseColor, circle);
            DrawCircle(center, 18f, detail, circle);

            for (int i = 0; i < 7; i++)
            {
                // Seven cylinders are spaced by 2π/7 (about 51.4°) on a 52 px ring, starting at
                // angle 0, directly right of centre. Because screen y grows downward, each next
                // cylinder lies clockwise on screen.
                float angle = i / 7f * Mathf.PI * 2f;
                float x = center.x + Mathf.Cos(angle) * 52f;
                float y = center.y + Mathf.Sin(angle) * 52f;
                DrawCircle(new Vector2(x, y), 12f, accent, circle);
            }

            // The shaft runs from centre.x + 52 to + 90. It is drawn after the cylinders, so it
            // lies over the one at angle 0, which is centred at the same x.
            DrawRect(new Rect(center.x + 52f, center.y - 3f, 38f, 6f), detail, pixel);
        }

        private static void DrawTurbojet(Vector2 center, Color baseColor, Color accent, Texture2D pixel, Texture2D circle)
        {
            // The 192×44 body has a light disc on its right edge and a dark disc 8 px inside its
            // left edge. To the left of the body, an orange shape and a smaller yellow one further
            // out are both tilted −8°.
            Rect body = new Rect(center.x - 96f, center.y - 22f, 192f, 44f);
            DrawRect(body, baseColor, pixel);
            DrawCircle(new Vector2(body.xMax, center.y), 22f, new Color(0.66f, 0.72f, 0.80f, 1f), circle);
            DrawCircle(new Vector2(body.xMin + 8f, center.y), 13f, new Color(0.14f, 0.18f, 0.24f, 1f), circle);
            DrawRotatedRect(new Rect(body.x - 28f, center.y - 6f, 24f, 12f), -8f, accent, pixel);
            DrawRotatedRect(new Rect(body.x - 40f, center.y - 3f, 14f, 6f), -8f, new Color(1f, 0.82f, 0.28f, 1f), pixel);
        }

        private static void DrawTurbofan(Vector2 center, Color baseColor, Color detail, Color accent, bool highBypass, Texture2D pixel, Texture2D circle)
        {
            // High bypass gives 220×52 with a core radius of 28; low bypass gives 190×44 with 20.
            // Offsetting by 0.56 of the width moves the right edge to centre.x + 0.44 × width,
            // which is 96.8 px for high bypass and 83.6 px for low.
            float width = highBypass ? 220f : 190f;
            float height = highBypass ? 52f : 44f;
            float coreRadius = highBypass ? 28f : 20f;
            Rect outer = new Rect(center.x - width * 0.56f, center.y - height * 0.5f, width, height);

            DrawRect(outer, baseColor, pixel);
            DrawCircle(new Vector2(outer.xMax, center.y), coreRadius, detail, circle);
            // The inner disc is 45% of the core radius: 12.6 px for high bypass and 9 px for low.
            DrawCircle(new Vector2(outer.xMax, center.y), coreRadius * 0.45f, new Color(0.14f, 0.19f, 0.25f, 1f), circle);
            // A dark 4 px strip runs near the bottom, 44 px shorter than the body. A 28%-alpha
            // white strip near the top is drawn over the base colour.
            DrawRect(new Rect(outer.x + 18f, outer.y + outer.height - 7f, outer.width - 44f, 4f), new Color(0.16f, 0.20f, 0.27f, 1f), pixel);
            DrawRect(new Rect(outer.x + 16f, outer.y + 3f, outer.width - 36f, 5f), new Color(1f, 1f, 1f, 0.28f), pixel);

            if (highBypass)
            {
                // High bypass only: an accent bar sits 10 px above the body's top edge.
                DrawRect(new Rect(outer.x + 60f, outer.y - 10f, 72f, 8f), accent, pixel);
            }
        }

        private static void DrawRect(Rect rect, Color color, Texture2D texture)
        {
            // The white texture takes its colour from GUI.color. Restoring the previous tint keeps
            // this colour from leaking into controls the caller draws later.
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, texture);
            GUI.color = previous;
        }

        private static void DrawRotatedRect(Rect rect, float angleDeg, Color color, Texture2D texture)
        {
            // RotateAroundPivot changes GUI.matrix. Saving and restoring the matrix limits the
            // rotation to this one rectangle, turned about its own centre.
            Matrix4x4 previous = GUI.matrix;
            GUIUtility.RotateAroundPivot(angleDeg, rect.center);
            DrawRect(rect, color, texture);
            GUI.matrix = previous;
        }

        private static void DrawCircle(Vector2 center, float radius, Color color, Texture2D texture)
        {
            // The disc texture is stretched over a square whose side is twice the radius. A
            // non-square rect would give an ellipse.
            DrawRect(new Rect(center.x - radius, center.y - radius, radius * 2f, radius * 2f), color, texture);
        }

        private static Texture2D GetPixelTexture()
        {
            if (_pixelTexture != null)
            {
                return _pixelTexture;
            }

            // One white pixel, so the colour drawn is exactly the GUI.color tint.
            _pixelTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _pixelTexture.wrapMode = TextureWrapMode.Clamp;
            _pixelTexture.filterMode = FilterMode.Bilinear;
            _pixelTexture.SetPixel(0, 0, Color.white);
            _pixelTexture.Apply();
            return _pixelTexture;
        }

        private static Texture2D GetCircleTexture()
        {
            if (_circleTexture != null)
            {
                return _circleTexture;
            }

            const int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distances are measured from pixel centres to the texture centre, so dx and
                    // dy run from −31.5 to 31.5. Pixels up to 31 away are opaque. Alpha then falls
                    // linearly to 0 at 32; for example, a distance of 31.5 gives alpha 0.5.
                    // Anything beyond 32 is clear.
                    float dx = (x - size * 0.5f + 0.5f);
                    float dy = (y - size * 0.5f + 0.5f);
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    if (distance <= size * 0.5f - 1f)
                    {
                        tex.SetPixel(x, y, Color.white);
                    }
                    else if (distance <= size * 0.5f)
                    {
                        float alpha = 1f - Mathf.InverseLerp(size * 0.5f - 1f, size * 0.5f, distance);
                        tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                    else
                    {
                        tex.SetPixel(x, y, Color.clear);
                    }
                }
            }
            // Apply uploads the SetPixel writes to the GPU. Without it, the drawn texture would
            // not show them.
            tex.Apply();
            _circleTexture = tex;
            return _circleTexture;
        }
    }
}
