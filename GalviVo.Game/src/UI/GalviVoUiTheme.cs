/*
 * Builds a themed copy of a source GUISkin, caches it by the source's instance ID, and installs it
 * as GUI.skin for the lifetime of a Scope. Begin captures the current skin, the Scope constructor
 * installs the themed copy, and Dispose puts the captured skin back, so callers wrap drawing code
 * in a using block. The copy restyles the built-in styles and appends the named WT custom styles,
 * which GetStyle resolves through whichever skin is active at the time. Every background is a
 * small generated texture: a rounded rectangle sampled as a signed distance field and drawn as a
 * nine-slice image.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalviVo.Game.UI;

/// <summary>
/// Applies the GalviVo dark industrial theme on top of the active GUI.skin
/// for one IMGUI subtree.
/// </summary>
public static class GalviVoUiTheme
{
    public const string PageHeaderStyleName = "WT Page Header";
    public const string PageTitleStyleName = "WT Page Title";
    public const string PageSubtitleStyleName = "WT Page Subtitle";
    public const string CardStyleName = "WT Card";
    public const string SelectedCardStyleName = "WT Selected Card";
    public const string CardHeaderStyleName = "WT Card Header";
    public const string SectionHeaderStyleName = "WT Section Header";
    public const string MutedLabelStyleName = "WT Muted Label";
    public const string AccentBadgeStyleName = "WT Accent Badge";
    public const string SuccessBadgeStyleName = "WT Success Badge";
    public const string WarningBadgeStyleName = "WT Warning Badge";
    public const string DangerBadgeStyleName = "WT Danger Badge";
    public const string NeutralBadgeStyleName = "WT Neutral Badge";
    public const string PrimaryButtonStyleName = "WT Primary Button";
    public const string SecondaryButtonStyleName = "WT Secondary Button";
    public const string DangerButtonStyleName = "WT Danger Button";
    public const string KpiCardStyleName = "WT KPI Card";
    public const string DesignerKpiCardStyleName = "WT Designer KPI Card";
    public const string KpiLabelStyleName = "WT KPI Label";
    public const string KpiValueStyleName = "WT KPI Value";
    public const string DesignerKpiLabelStyleName = "WT Designer KPI Label";
    public const string DesignerKpiValueStyleName = "WT Designer KPI Value";
    public const string StepDoneStyleName = "WT Step Done";
    public const string StepActiveStyleName = "WT Step Active";
    public const string StepIdleStyleName = "WT Step Idle";
    public const string TableHeaderStyleName = "WT Table Header";

    /// <summary>
    /// The 7-pixel slice equals the corner radius, so each corner arc lies in an unstretched border
    /// region of the 20-pixel texture. The border stroke is 1.15 pixels wide.
    /// </summary>
    private const int RoundedTextureSize = 20;
    private const int RoundedSlice = 7;
    private const float RoundedRadius = 7f;
    private const float RoundedBorderWidth = 1.15f;

    /// <summary>
    /// Each value is a six-digit RGB hex string parsed by Hex. A string that fails to parse yields
    /// magenta.
    /// </summary>
    public static readonly Color Canvas = Hex("050B12");
    public static readonly Color Panel = Hex("07111A");
    public static readonly Color Card = Hex("09141E");
    public static readonly Color CardRaised = Hex("0C1A26");
    public static readonly Color Border = Hex("182735");
    public static readonly Color BorderStrong = Hex("243847");
    public static readonly Color TextPrimary = Hex("DDE6EE");
    public static readonly Color TextMuted = Hex("8F9EAC");
    public static readonly Color Accent = Hex("2F6FB8");
    public static readonly Color AccentHover = Hex("3B82CB");
    public static readonly Color Success = Hex("55C978");
    public static readonly Color Warning = Hex("E0A94F");
    public static readonly Color Danger = Hex("E56363");

    /// <summary>
    /// Skins are keyed by the source skin's instance ID, so each distinct source skin gets its own
    /// themed clone. Entries are only added or overwritten.
    /// </summary>
    private static readonly Dictionary<int, GUISkin> ThemedSkins = new();

    /// <summary>
    /// A default Scope, as returned by Begin(false), holds a null previous skin, so its Dispose
    /// leaves GUI.skin untouched.
    /// </summary>
    public readonly struct Scope : System.IDisposable
    {
        private readonly GUISkin _previousSkin;

        internal Scope(GUISkin previousSkin)
        {
            _previousSkin = previousSkin;
            // GetOrCreateSkin runs while GUI.skin is still the previous skin. The Create*Style
            // helpers copy from GUI.skin, so the custom styles start from the source skin's
            // unthemed label, box and button.
            GUI.skin = GetOrCreateSkin(previousSkin);
        }

        public void Dispose()
        {
            // This null check is what makes disposing a disabled (default) scope a no-op.
            if (_previousSkin != null)
                GUI.skin = _previousSkin;
        }
    }

    /// <summary>
    /// Temporarily activates the GalviVo skin for the current IMGUI subtree.
    /// </summary>
    public static Scope Begin(bool enabled)
        => enabled ? new Scope(GUI.skin) : default;

    public static GUIStyle GetStyle(string styleName)
        => GUI.skin.GetStyle(styleName);

    private static GUISkin GetOrCreateSkin(GUISkin source)
    {
        int sourceId = source.GetInstanceID();
        // The Unity null comparison treats a destroyed skin as null, so a cached skin that no
        // longer exists is rebuilt rather than returned.
        if (ThemedSkins.TryGetValue(sourceId, out GUISkin cached) && cached != null)
            return cached;

        // Instantiate clones the source, so the restyling below changes only the copy and never
        // the skin that is restored on Dispose.
        GUISkin skin = Object.Instantiate(source);
        skin.name = $"GalviVo Dark Industrial ({source.name})";

        // These textures are shared by several styles. The box, badge and button helpers also
        // generate further textures of their own on each call.
        Texture2D panel = CreateRoundedPanelTexture(Panel, Border);
        Texture2D card = CreateRoundedPanelTexture(Card, Border);
        Texture2D cardRaised = CreateRoundedPanelTexture(CardRaised, BorderStrong);
        Texture2D selected = CreateRoundedPanelTexture(Hex("0E2B45"), Accent);
        Texture2D input = CreateRoundedPanelTexture(Hex("050D15"), Border);
        Texture2D button = CreateRoundedPanelTexture(Hex("0D1822"), BorderStrong);
        Texture2D buttonHover = CreateRoundedPanelTexture(Hex("112534"), Hex("315168"));
        Texture2D buttonActive = CreateRoundedPanelTexture(Hex("0A1A29"), Accent);
        Texture2D primary = CreateRoundedPanelTexture(Hex("183F68"), Accent);
        Texture2D primaryHover = CreateRoundedPanelTexture(Hex("1F548A"), AccentHover);
        Texture2D danger = CreateRoundedPanelTexture(Hex("3D1D22"), Hex("9D4149"));
        Texture2D dangerHover = CreateRoundedPanelTexture(Hex("52242A"), Danger);

        // Passing null textures keeps the source label's backgrounds and changes only its text
        // colours.
        ConfigureStyle(skin.label, null, null, null, TextPrimary);
        skin.label.wordWrap = true;
        skin.label.padding = new RectOffset(3, 3, 2, 2);

        ConfigureStyle(skin.box, card, cardRaised, selected, TextPrimary);
        skin.box.border = CreateRoundedSlice();
        skin.box.padding = new RectOffset(10, 10, 8, 8);
        skin.box.margin = new RectOffset(3, 3, 3, 3);

        ConfigureStyle(skin.button, button, buttonHover, buttonActive, TextPrimary);
        // ConfigureStyle has already set the on* states to the button textures. These lines
        // overwrite them, so a toggled-on button uses the primary fill and white text. The order
        // matters: moving these lines above ConfigureStyle would let it undo them.
        skin.button.onNormal.background = primary;
        skin.button.onNormal.textColor = Color.white;
        skin.button.onHover.background = primaryHover;
        skin.button.onHover.textColor = Color.white;
        skin.button.onActive.background = primaryHover;
        skin.button.onActive.textColor = Color.white;
        skin.button.border = CreateRoundedSlice();
        skin.button.padding = new RectOffset(10, 10, 6, 6);
        skin.button.margin = new RectOffset(2, 2, 2, 2);

        ConfigureStyle(skin.textField, input, cardRaised, selected, TextPrimary);
        skin.textField.border = CreateRoundedSlice();
        skin.textField.padding = new RectOffset(8, 8, 5, 5);
        skin.textField.focused.background = selected;
        // SetAllTextColors inside ConfigureStyle set focused text to TextPrimary. This assignment
        // overrides it with white.
        skin.textField.focused.textColor = Color.white;

        ConfigureStyle(skin.textArea, input, cardRaised, selected, TextPrimary);
        skin.textArea.border = CreateRoundedSlice();
        skin.textArea.padding = new RectOffset(8, 8, 6, 6);

        ConfigureStyle(skin.toggle, null, null, null, TextPrimary);

        // The same panel texture is used for every state, so windows do not change look on hover
        // or focus. The top padding is larger than the other sides.
        ConfigureStyle(skin.window, panel, panel, panel, TextPrimary);
        skin.window.border = CreateRoundedSlice();
        skin.window.padding = new RectOffset(12, 12, 24, 12);

        ConfigureStyle(skin.horizontalSlider, input, input, input, TextPrimary);
        skin.horizontalSlider.border = CreateRoundedSlice();
        ConfigureStyle(skin.horizontalSliderThumb, primary, primaryHover, primaryHover, TextPrimary);
        skin.horizontalSliderThumb.border = CreateRoundedSlice();

        ConfigureStyle(skin.verticalScrollbar, input, input, input, TextPrimary);
        skin.verticalScrollbar.border = CreateRoundedSlice();
        ConfigureStyle(skin.verticalScrollbarThumb, button, buttonHover, buttonActive, TextPrimary);
        skin.verticalScrollbarThumb.border = CreateRoundedSlice();
        ConfigureStyle(skin.horizontalScrollbar, input, input, input, TextPrimary);
        skin.horizontalScrollbar.border = CreateRoundedSlice();
        ConfigureStyle(skin.horizontalScrollbarThumb, button, buttonHover, buttonActive, TextPrimary);
        skin.horizontalScrollbarThumb.border = CreateRoundedSlice();

        // The source's existing custom styles are kept, with null treated as empty, and the WT
        // styles are appended after them.
        List<GUIStyle> customStyles = new(skin.customStyles ?? System.Array.Empty<GUIStyle>());
        customStyles.Add(CreateBoxStyle(PageHeaderStyleName, panel, BorderStrong, 14, 12));
        customStyles.Add(CreateLabelStyle(PageTitleStyleName, TextPrimary, 24, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateLabelStyle(PageSubtitleStyleName, TextMuted, 14, FontStyle.Normal, TextAnchor.MiddleLeft));
        customStyles.Add(CreateBoxStyle(CardStyleName, card, Border, 12, 10));
        customStyles.Add(CreateBoxStyle(SelectedCardStyleName, selected, Accent, 12, 10));
        customStyles.Add(CreateLabelStyle(CardHeaderStyleName, TextPrimary, 18, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateBoxStyle(SectionHeaderStyleName, cardRaised, BorderStrong, 10, 7, 16, FontStyle.Bold));
        customStyles.Add(CreateLabelStyle(MutedLabelStyleName, TextMuted, 13, FontStyle.Normal, TextAnchor.MiddleLeft));
        customStyles.Add(CreateBadgeStyle(AccentBadgeStyleName, Hex("173F69"), Accent, Hex("A9D0FF")));
        customStyles.Add(CreateBadgeStyle(SuccessBadgeStyleName, Hex("173D2A"), Success, Hex("A8F0BD")));
        customStyles.Add(CreateBadgeStyle(WarningBadgeStyleName, Hex("4A341B"), Warning, Hex("FFD994")));
        customStyles.Add(CreateBadgeStyle(DangerBadgeStyleName, Hex("4B2227"), Danger, Hex("FFB0B0")));
        customStyles.Add(CreateBadgeStyle(NeutralBadgeStyleName, Hex("1A2A38"), BorderStrong, TextMuted));
        customStyles.Add(CreateButtonStyle(PrimaryButtonStyleName, primary, primaryHover, Accent, Color.white));
        customStyles.Add(CreateButtonStyle(SecondaryButtonStyleName, button, buttonHover, BorderStrong, TextPrimary));
        customStyles.Add(CreateButtonStyle(DangerButtonStyleName, danger, dangerHover, Danger, Color.white));
        customStyles.Add(CreateBoxStyle(KpiCardStyleName, cardRaised, BorderStrong, 12, 10));
        customStyles.Add(CreateBoxStyle(DesignerKpiCardStyleName, primary, Accent, 12, 10));
        customStyles.Add(CreateLabelStyle(KpiLabelStyleName, TextMuted, 13, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateLabelStyle(KpiValueStyleName, TextPrimary, 24, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateLabelStyle(DesignerKpiLabelStyleName, Hex("BFDFFF"), 14, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateLabelStyle(DesignerKpiValueStyleName, Color.white, 26, FontStyle.Bold, TextAnchor.MiddleLeft));
        customStyles.Add(CreateBadgeStyle(StepDoneStyleName, Hex("173D2A"), Success, Hex("B6F3C6")));
        customStyles.Add(CreateBadgeStyle(StepActiveStyleName, Hex("173F69"), Accent, Color.white));
        customStyles.Add(CreateBadgeStyle(StepIdleStyleName, Hex("111E2A"), Border, TextMuted));
        customStyles.Add(CreateBoxStyle(TableHeaderStyleName, cardRaised, BorderStrong, 8, 6, 13, FontStyle.Bold));

        skin.customStyles = customStyles.ToArray();
        // The skin is cached only after it is fully built. A later Begin on the same source skin
        // returns this instance without regenerating textures.
        ThemedSkins[sourceId] = skin;
        return skin;
    }

    /// <summary>
    /// Copies the current GUI.skin label and gives it the same padding as the themed label, so
    /// custom labels line up with plain ones.
    /// </summary>
    private static GUIStyle CreateLabelStyle(
        string name,
        Color textColor,
        int fontSize,
        FontStyle fontStyle,
        TextAnchor alignment)
    {
        GUIStyle style = new(GUI.skin.label)
        {
            name = name,
            fontSize = fontSize,
            fontStyle = fontStyle,
            alignment = alignment,
            wordWrap = true,
            padding = new RectOffset(3, 3, 2, 2)
        };
        SetAllTextColors(style, textColor);
        return style;
    }

    /// <summary>
    /// A fontSize of 0 leaves Unity's default size in place. The hover and active states share one
    /// newly generated CardRaised texture outlined in borderColor, so cards lighten when hovered
    /// while keeping their own border colour.
    /// </summary>
    private static GUIStyle CreateBoxStyle(
        string name,
        Texture2D background,
        Color borderColor,
        int horizontalPadding,
        int verticalPadding,
        int fontSize = 0,
        FontStyle fontStyle = FontStyle.Normal)
    {
        GUIStyle style = new(GUI.skin.box)
        {
            name = name,
            border = CreateRoundedSlice(),
            padding = new RectOffset(horizontalPadding, horizontalPadding, verticalPadding, verticalPadding),
            margin = new RectOffset(3, 3, 3, 3),
            fontSize = fontSize,
            fontStyle = fontStyle,
            alignment = TextAnchor.MiddleLeft,
            wordWrap = true
        };
        style.normal.background = background;
        style.hover.background = CreateRoundedPanelTexture(CardRaised, borderColor);
        style.active.background = style.hover.background;
        SetAllTextColors(style, TextPrimary);
        return style;
    }

    /// <summary>
    /// A single texture serves normal, hover and active, so badges give no hover feedback. With
    /// wordWrap off, the text stays on one line. Other states keep whatever the copied box style
    /// had.
    /// </summary>
    private static GUIStyle CreateBadgeStyle(string name, Color fill, Color border, Color text)
    {
        Texture2D badge = CreateRoundedPanelTexture(fill, border);
        GUIStyle style = new(GUI.skin.box)
        {
            name = name,
            border = CreateRoundedSlice(),
            padding = new RectOffset(9, 9, 5, 5),
            margin = new RectOffset(2, 2, 2, 2),
            alignment = TextAnchor.MiddleCenter,
            fontStyle = FontStyle.Bold,
            wordWrap = false,
            normal = { background = badge },
            hover = { background = badge },
            active = { background = badge }
        };
        SetAllTextColors(style, text);
        return style;
    }

    /// <summary>
    /// Pressing shows a Card fill with the given border. The onNormal and onHover states reuse the
    /// hover texture, so a toggled-on button looks like a hovered one.
    /// </summary>
    private static GUIStyle CreateButtonStyle(string name, Texture2D normal, Texture2D hover, Color border, Color text)
    {
        GUIStyle style = new(GUI.skin.button)
        {
            name = name,
            border = CreateRoundedSlice(),
            padding = new RectOffset(12, 12, 7, 7),
            margin = new RectOffset(2, 2, 2, 2),
            fontStyle = FontStyle.Bold,
            normal = { background = normal },
            hover = { background = hover },
            active = { background = CreateRoundedPanelTexture(Card, border) },
            onNormal = { background = hover },
            onHover = { background = hover }
        };
        SetAllTextColors(style, text);
        return style;
    }

    /// <summary>
    /// A null texture leaves that group of states unchanged. onNormal falls back to normal when
    /// active is null. For example, the toggle passes three nulls, so only its text colours change.
    /// </summary>
    private static void ConfigureStyle(
        GUIStyle style,
        Texture2D normal,
        Texture2D hover,
        Texture2D active,
        Color textColor)
    {
        if (normal != null)
        {
            style.normal.background = normal;
            style.onNormal.background = active ?? normal;
        }
        if (hover != null)
        {
            style.hover.background = hover;
            style.onHover.background = hover;
        }
        if (active != null)
        {
            style.active.background = active;
            style.focused.background = active;
            style.onActive.background = active;
            style.onFocused.background = active;
        }
        SetAllTextColors(style, textColor);
    }

    /// <summary>
    /// Sets the same colour on all eight state slots, so no state keeps the source skin's text
    /// colour unless a caller sets it afterwards.
    /// </summary>
    private static void SetAllTextColors(GUIStyle style, Color textColor)
    {
        style.normal.textColor = textColor;
        style.hover.textColor = textColor;
        style.active.textColor = textColor;
        style.focused.textColor = textColor;
        style.onNormal.textColor = textColor;
        style.onHover.textColor = textColor;
        style.onActive.textColor = textColor;
        style.onFocused.textColor = textColor;
    }

    /// <summary>
    /// On the 20-pixel texture, a slice of 7 on each side leaves a 6-pixel centre band that
    /// stretches with the control's size.
    /// </summary>
    private static RectOffset CreateRoundedSlice()
        => new(RoundedSlice, RoundedSlice, RoundedSlice, RoundedSlice);

    /// <summary>
    /// Each pixel gets an alpha from its distance to the outer edge and a border-to-fill blend from
    /// its distance to the inner edge. For example, pixel (0,10) has an outer distance of -0.5,
    /// giving alpha 1, and an inner distance of 0.65, giving pure border colour. Pixel (1,10) has
    /// an inner distance of -0.35, so it is 85% fill. Corner pixel (0,0) has an outer distance of
    /// about 2.19, so it is fully transparent.
    /// </summary>
    private static Texture2D CreateRoundedPanelTexture(Color fill, Color border)
    {
        Texture2D texture = new(RoundedTextureSize, RoundedTextureSize, TextureFormat.RGBA32, false)
        {
            name = $"WT UI {ColorUtility.ToHtmlStringRGBA(fill)}",
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp,
            hideFlags = HideFlags.HideAndDontSave
        };

        Color[] pixels = new Color[RoundedTextureSize * RoundedTextureSize];
        for (int y = 0; y < RoundedTextureSize; y++)
        {
            for (int x = 0; x < RoundedTextureSize; x++)
            {
                // Sampling at pixel centres (+0.5) keeps the shape symmetric about the texture
                // centre at 10,10.
                Vector2 point = new(x + 0.5f, y + 0.5f);
                float outerDistance = SignedDistanceToRoundedRectangle(point, 0, RoundedRadius);
                float innerDistance = SignedDistanceToRoundedRectangle(
                    point,
                    RoundedBorderWidth,
                    Mathf.Max(0, RoundedRadius - RoundedBorderWidth));

                // A pixel whose centre lies exactly on the edge gets alpha 0.5. Full coverage
                // starts half a pixel inside the edge, which gives a one-pixel antialiased rim.
                float alpha = Mathf.Clamp01(0.5f - outerDistance);
                float fillAmount = Mathf.Clamp01(0.5f - innerDistance);
                Color color = Color.Lerp(border, fill, fillAmount);
                color.a *= alpha;
                pixels[y * RoundedTextureSize + x] = color;
            }
        }

        texture.SetPixels(pixels);
        // The CPU-side pixel copy is released after upload, so the texture cannot be read back or
        // edited afterwards.
        texture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        return texture;
    }

    /// <summary>
    /// Returns a signed distance: negative inside, zero on the outline, positive outside. The inset
    /// shrinks the box uniformly, and the radius rounds its corners.
    /// </summary>
    private static float SignedDistanceToRoundedRectangle(Vector2 point, float inset, float radius)
    {
        Vector2 center = new(RoundedTextureSize * 0.5f, RoundedTextureSize * 0.5f);
        Vector2 halfSize = new(
            RoundedTextureSize * 0.5f - inset,
            RoundedTextureSize * 0.5f - inset);
        // Folding the point into one quadrant with Abs lets a single corner test cover all four
        // corners. q is the offset past the corner circle's centre; for example, with inset 0 and
        // radius 7, that centre lies at 3 from the texture centre on each axis.
        Vector2 q = new Vector2(
            Mathf.Abs(point.x - center.x),
            Mathf.Abs(point.y - center.y)) - (halfSize - new Vector2(radius, radius));
        Vector2 outside = new(Mathf.Max(q.x, 0), Mathf.Max(q.y, 0));
        // The first term measures the distance outside the straight or corner region. The Min term
        // gives the negative depth for interior points. Subtracting the radius then turns the
        // corner point into a circular arc.
        return outside.magnitude + Mathf.Min(Mathf.Max(q.x, q.y), 0) - radius;
    }

    /// <summary>
    /// Prepends "#" for Unity's HTML colour parser. Any parse failure shows up as magenta.
    /// </summary>
    private static Color Hex(string value)
        => ColorUtility.TryParseHtmlString("#" + value, out Color color) ? color : Color.magenta;
}
