// Stand-in for Unity (not Unity): IMGUI value types (styles, skins, contents, events), held as plain values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Plain-value imitations of Unity's IMGUI types with nothing rendered: style sizes come from
    /// character and line counts, and drawing with a style appends a screen item through
    /// GUI.Record, or, for the skin's slider thumb, sets the thumb rect on the slider just recorded
    /// in Host.Drawn. Copying a style or cloning a skin copies each style state and offset, and a
    /// mouse event reports its position only inside the container it was aimed at.
    /// </summary>
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, A = 97, Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279 }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public enum TextClipping { Overflow, Clip }

    /// <summary>No font is loaded in the stand-in; styles and skins hold none.</summary>
    public class Font : Object
    {
        public int fontSize { get; set; }
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text) => this.text = text;

        public GUIContent(string text, string tooltip) : this(text) => this.tooltip = tooltip;

        public GUIContent(Texture image) => this.image = image;

        public GUIContent(string text, Texture image) : this(text) => this.image = image;

        public GUIContent(GUIContent src) : this(src.text, src.tooltip) => image = src.image;

        /// <summary>
        /// Each access builds a new instance, unlike Unity, where none is one shared instance.
        /// </summary>
        public static GUIContent none => new GUIContent(string.Empty);

        public string text { get; set; } = string.Empty;

        public string tooltip { get; set; } = string.Empty;

        public Texture image { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;

        public Texture2D background { get; set; }

        internal GUIStyleState Clone() => (GUIStyleState)MemberwiseClone();
    }

    /// <summary>Held as plain values; sizes are estimated from text length (7 px a character, 20 px a line).</summary>
    public class GUIStyle
    {
        internal const float CharWidth = 7f;
        internal const float LineHeight = 20f;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = other.normal.Clone();
            hover = other.hover.Clone();
            active = other.active.Clone();
            focused = other.focused.Clone();
            onNormal = other.onNormal.Clone();
            onHover = other.onHover.Clone();
            onActive = other.onActive.Clone();
            onFocused = other.onFocused.Clone();
            border = Copy(other.border);
            margin = Copy(other.margin);
            padding = Copy(other.padding);
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
        }

        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        /// <summary>
        /// A new style on each access, unlike Unity, which hands back one cached style.
        /// </summary>
        public static GUIStyle none => new GUIStyle();

        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;

        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? string.Empty;
            string[] lines = text.Split('\n');
            float width = fixedWidth > 0f ? fixedWidth : lines.Max(l => l.Length) * CharWidth + padding.horizontal;
            float height = fixedHeight > 0f ? fixedHeight : lines.Length * LineHeight + padding.vertical;
            if (content?.image != null && fixedWidth <= 0f)
                width += content.image.width;
            return new Vector2(width, height);
        }

        /// <summary>
        /// Line counts are estimated rather than measured with a font as Unity does: with zero
        /// padding, a wrapped 30-character line at width 110 needs 210 px, so it takes ceil(1.9) =
        /// 2 lines, 40 px; an empty line still counts as one.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0f)
                return fixedHeight;
            float usable = Math.Max(CharWidth, width - padding.horizontal);
            int lines = (content?.text ?? string.Empty).Split('\n')
                .Sum(l => wordWrap ? Math.Max(1, (int)Math.Ceiling(l.Length * CharWidth / usable)) : 1);
            return lines * LineHeight + padding.vertical;
        }

        /// <summary>
        /// Drawing records the content's text on the screen, as a label does; the skin's slider track records a slider
        /// named by the label before it, and its thumb, drawn next, gives that slider its position.
        /// </summary>
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            if (this == GUI.skin.horizontalSliderThumb && Host.Drawn.LastOrDefault() is { Kind: ScreenItemKind.Slider } slider)
                slider.Thumb = position;
            else
                GUI.Record(this == GUI.skin.horizontalSlider ? ScreenItemKind.Slider : ScreenItemKind.Label, position, content);
        }

        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
            => Draw(position, new GUIContent(text), isHover, isActive, on, hasKeyboardFocus);

        public static implicit operator GUIStyle(string styleName) => GUI.skin.GetStyle(styleName);
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb", fixedWidth = 12f, fixedHeight = 12f };
        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle { name = "horizontalscrollbarthumb" };
        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle { name = "verticalscrollbarthumb" };
        public GUIStyle[] customStyles { get; set; } = Array.Empty<GUIStyle>();

        private IEnumerable<GUIStyle> AllStyles => new[]
        {
            box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb,
            horizontalScrollbar, horizontalScrollbarThumb, verticalScrollbar, verticalScrollbarThumb
        }.Concat(customStyles ?? Array.Empty<GUIStyle>());

        public GUIStyle FindStyle(string styleName)
            => AllStyles.FirstOrDefault(s => s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase));

        /// <summary>As in Unity, a missing style is reported and an empty one returned.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style = FindStyle(styleName);
            if (style == null)
            {
                Debug.LogWarning($"Unable to find style '{styleName}' in skin '{name}'");
                return new GUIStyle();
            }

            return style;
        }

        protected override Object CloneObject()
        {
            var copy = (GUISkin)base.CloneObject();
            copy.box = new GUIStyle(box);
            copy.label = new GUIStyle(label);
            copy.textField = new GUIStyle(textField);
            copy.textArea = new GUIStyle(textArea);
            copy.button = new GUIStyle(button);
            copy.toggle = new GUIStyle(toggle);
            copy.window = new GUIStyle(window);
            copy.horizontalSlider = new GUIStyle(horizontalSlider);
            copy.horizontalSliderThumb = new GUIStyle(horizontalSliderThumb);
            copy.horizontalScrollbar = new GUIStyle(horizontalScrollbar);
            copy.horizontalScrollbarThumb = new GUIStyle(horizontalScrollbarThumb);
            copy.verticalScrollbar = new GUIStyle(verticalScrollbar);
            copy.verticalScrollbarThumb = new GUIStyle(verticalScrollbarThumb);
            copy.customStyles = customStyles?.Select(s => new GUIStyle(s)).ToArray();
            return copy;
        }
    }

    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, MinWidth, MinHeight, ExpandWidth, ExpandHeight }

        internal GUILayoutOption(Kind kind, float value)
        {
            OptionKind = kind;
            Value = value;
        }

        internal Kind OptionKind { get; }

        internal float Value { get; }
    }

    /// <summary>The event being processed; the host sets it for each pass.</summary>
    public class Event
    {
        private Vector2 _mousePosition;

        public static Event current { get; internal set; }

        public EventType type { get; set; }

        public EventType rawType { get; internal set; }

        public int button { get; set; }

        public KeyCode keyCode { get; set; }

        public bool shift { get; set; }

        public bool control { get; set; }

        public bool command { get; set; }

        public Vector2 delta { get; set; }

        /// <summary>Where the host aims a mouse event: inside the container the target was drawn in, else far away.</summary>
        internal string TargetContainer { get; set; }

        public Vector2 mousePosition
        {
            get => TargetContainer != null && TargetContainer == GUILayoutUtility.ContainerPath ? _mousePosition : new Vector2(-100000f, -100000f);
            set => _mousePosition = value;
        }

        /// <summary>
        /// A Repaint or Layout event is left as it is with no log entry, unlike Unity, which logs a
        /// message when Use is called on those types.
        /// </summary>
        public void Use()
        {
            if (type != EventType.Repaint && type != EventType.Layout)
                type = EventType.Used;
        }

        /// <summary>
        /// The control ID is ignored and the event's own type returned, unlike Unity, which can
        /// give Ignore when another control holds the mouse.
        /// </summary>
        public EventType GetTypeForControl(int controlID) => type;
    }

    /// <summary>Keeps the text and selection of a text field; only select-all is asked for.</summary>
    public class TextEditor
    {
        public string text { get; set; } = string.Empty;

        public int cursorIndex { get; set; }

        public int selectIndex { get; set; }

        public void SelectAll()
        {
            selectIndex = 0;
            cursorIndex = text.Length;
        }
    }
}
