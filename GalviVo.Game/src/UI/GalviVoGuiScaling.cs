/*
 * Scales immediate-mode GUI against a 1920×1080 reference. CalculateScale takes the smaller of the
 * width and height ratios and never returns less than 1. A Scope multiplies that factor into
 * GUI.matrix and swaps in a cached skin copy whose font sizes are raised, so on-screen text stays
 * at least a minimum pixel size. Dispose restores both the matrix and the skin, which suits a
 * using block. GetVirtualScreenSize and GetVirtualMousePosition divide screen values by the scale
 * to get scaled-space coordinates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalviVo.Game.UI
{
    public static class GalviVoGuiScaling
    {
        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;
        private const float MinimumScale = 1f;
        private const int MinimumTextPixelSize = 16;

        /// <summary>
        /// The key is made from the quantized scale and the text minimum, not from the source skin.
        /// Whichever skin was active when a key was first built is the one returned for that key
        /// afterwards.
        /// </summary>
        private static readonly Dictionary<int, GUISkin> ScaledSkinsByKey = new Dictionary<int, GUISkin>();

        public readonly struct Scope : System.IDisposable
        {
            private readonly Matrix4x4 _previousMatrix;
            private readonly GUISkin _previousSkin;

            /// <summary>
            /// The constructor changes global GUI state at once. Nested scopes must be disposed in
            /// reverse order, because each one restores exactly the matrix and skin it saw.
            /// </summary>
            public Scope(float scale, int minimumTextPixelSize = MinimumTextPixelSize)
            {
                Scale = NormalizeScale(scale);
                _previousMatrix = GUI.matrix;
                _previousSkin = GUI.skin;

                // The scale is multiplied on the left, so it is applied after any transform
                // already present. This makes nested scopes compound.
                GUI.matrix = Matrix4x4.Scale(new Vector3(Scale, Scale, 1f)) * _previousMatrix;
                GUI.skin = GetScaledSkin(_previousSkin, Scale, minimumTextPixelSize);
            }

            public float Scale { get; }

            public Vector2 VirtualScreenSize => GetVirtualScreenSize(Scale);

            public void Dispose()
            {
                GUI.skin = _previousSkin;
                GUI.matrix = _previousMatrix;
            }
        }

        public static Scope Begin()
        {
            return new Scope(CalculateScale());
        }

        public static Scope Begin(int minimumTextPixelSize)
        {
            return new Scope(CalculateScale(), minimumTextPixelSize);
        }

        public static float CalculateScale()
        {
            float widthScale = Screen.width / ReferenceWidth;
            float heightScale = Screen.height / ReferenceHeight;
            float targetScale = Mathf.Min(widthScale, heightScale);
            // Worked examples: 3840×2160 gives 2; 2560×1080 gives min(1.33, 1) = 1; 1280×720 gives
            // 0.67, which is raised to 1, so small screens are never shrunk. A non-finite result
            // falls back to 1.
            if (float.IsNaN(targetScale) || float.IsInfinity(targetScale))
            {
                return MinimumScale;
            }

            return Mathf.Max(MinimumScale, targetScale);
        }

        public static Vector2 GetVirtualScreenSize(float scale)
        {
            float normalizedScale = NormalizeScale(scale);
            // For example, scale 2 on a 3840×2160 screen gives a virtual size of 1920×1080.
            return new Vector2(Screen.width / normalizedScale, Screen.height / normalizedScale);
        }

        public static Vector2 GetVirtualMousePosition(float scale)
        {
            Event current = Event.current;
            // When called outside GUI event processing there is no current event, so this returns
            // zero.
            if (current == null)
            {
                return Vector2.zero;
            }

            return current.mousePosition / NormalizeScale(scale);
        }

        private static float NormalizeScale(float scale)
        {
            if (float.IsNaN(scale) || float.IsInfinity(scale) || scale <= 0f)
            {
                return MinimumScale;
            }

            return scale;
        }

        private static GUISkin GetScaledSkin(GUISkin sourceSkin, float scale, int minimumTextPixelSize)
        {
            float normalizedScale = NormalizeScale(scale);
            int safeMinimum = Mathf.Max(1, minimumTextPixelSize);
            // The scale is quantized to hundredths with a floor of 100. For example, 1.337 becomes
            // 134, and with a minimum of 16 the key is 134016.
            int quantizedScale = Mathf.Max(100, Mathf.RoundToInt(normalizedScale * 100f));
            int cacheKey = quantizedScale * 1000 + safeMinimum;

            if (ScaledSkinsByKey.TryGetValue(cacheKey, out GUISkin cachedSkin) && cachedSkin != null)
            {
                return cachedSkin;
            }

            GUISkin scaledSkin = Object.Instantiate(sourceSkin);
            // Font sizes are in logical units, which the matrix then scales. The logical floor is
            // the screen minimum divided by the scale, rounded up: 16 at scale 1.5 gives 11, which
            // draws at 16.5 px.
            int minimumLogicalFontSize = Mathf.CeilToInt(safeMinimum / normalizedScale);

            ApplyMinimumFontSize(scaledSkin.box, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.button, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.label, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.textField, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.textArea, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.toggle, minimumLogicalFontSize);
            ApplyMinimumFontSize(scaledSkin.window, minimumLogicalFontSize);

            if (scaledSkin.customStyles != null)
            {
                for (int i = 0; i < scaledSkin.customStyles.Length; i++)
                {
                    ApplyMinimumFontSize(scaledSkin.customStyles[i], minimumLogicalFontSize);
                }
            }

            ScaledSkinsByKey[cacheKey] = scaledSkin;
            return scaledSkin;
        }

        private static void ApplyMinimumFontSize(GUIStyle style, int minimumLogicalFontSize)
        {
            if (style == null)
            {
                return;
            }

            // Sizes are only raised, never lowered. A fontSize of 0 also counts as below the floor
            // and is raised.
            if (style.fontSize < minimumLogicalFontSize)
            {
                style.fontSize = minimumLogicalFontSize;
            }
        }
    }
}
