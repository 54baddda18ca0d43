// Stand-in for Unity (not Unity): immediate-mode GUI with a simple deterministic layout that records
// what each Repaint pass draws as lines of text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// GUIUtility.BeginPass and GUILayoutUtility.BeginPass reset control IDs, control names and the
    /// layout stacks, so the same call order yields the same IDs and container paths in every
    /// event. GUILayout calls place rects one after another inside nested groups and containers
    /// held in GUILayoutUtility, and hand those rects to GUI controls. The controls record a
    /// ScreenItem into Host.Drawn only during Repaint events. Mouse-down and mouse-up events drive
    /// hotControl and keyboardControl, and typed text comes from the host rather than from key
    /// events.
    /// </summary>
    public enum ScreenItemKind { Label, Button, Toggle, Options, TextField, Window, Image, Slider }

    /// <summary>One thing drawn in a Repaint pass: its text form, where it was and whether it was enabled.</summary>
    public sealed class ScreenItem
    {
        public ScreenItemKind Kind { get; internal set; }
        public string Text { get; internal set; } = string.Empty;
        public bool Enabled { get; internal set; }
        public bool On { get; internal set; }
        public string[] Options { get; internal set; }
        public Rect[] OptionRects { get; internal set; }
        public Rect Rect { get; internal set; }
        public string Container { get; internal set; }
        public Texture Texture { get; internal set; }
        public int Selected { get; internal set; }
        public string Name { get; internal set; }
        public string Label { get; internal set; }
        public Rect Thumb { get; internal set; }

        public override string ToString()
        {
            string line = Kind switch
            {
                ScreenItemKind.Button => $"[{Text}]",
                ScreenItemKind.Toggle => (On ? "[x] " : "[ ] ") + Text,
                ScreenItemKind.Options => "< " + string.Join(" | ", Options.Select((o, i) => i == Selected ? $"*{o}*" : o)) + " >",
                ScreenItemKind.TextField => "{" + Name + ": " + Text + "}",
                ScreenItemKind.Window => $"== {Text} ==",
                ScreenItemKind.Image => $"(image {Texture?.width ?? 0}x{Texture?.height ?? 0})",
                ScreenItemKind.Slider => $"(slider {Label} at {(int)Math.Round(100f * (Thumb.center.x - Rect.x - Thumb.width * 0.5f) / Math.Max(1f, Rect.width - Thumb.width))}%)",
                _ => Text,
            };
            return Enabled ? line : line + " (disabled)";
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Every control is followed by a fixed 2-pixel gap along the group's direction, whereas
        /// Unity spaces controls by the margins of their styles.
        /// </summary>
        private const float Spacing = 2f;

        private sealed class Group
        {
            public Rect Rect;
            public bool Horizontal;
            public float Cursor;
            public float Extent;
            public bool FixedWidth;
            public GUILayoutOption[] Options;
        }

        private sealed class Container
        {
            public string Path;
            public Vector2 Offset;
            public float Height;
            public int Children;
            public int GroupDepth;
        }

        private static readonly Stack<Group> s_groups = new Stack<Group>();
        private static readonly Stack<Container> s_containers = new Stack<Container>();
        private static Rect s_lastRect;

        internal static string ContainerPath => s_containers.Count > 0 ? s_containers.Peek().Path : string.Empty;

        internal static Vector2 ContainerOffset => s_containers.Count > 0 ? s_containers.Peek().Offset : Vector2.zero;

        internal static void BeginPass(string rootPath)
        {
            s_groups.Clear();
            s_containers.Clear();
            PushContainer(rootPath, Vector2.zero, Screen.width, Screen.height);
        }

        internal static void PushContainer(string path, Vector2 offset, float width, float height)
        {
            s_containers.Push(new Container { Path = path, Offset = offset, Height = height, GroupDepth = s_groups.Count });
            s_groups.Push(new Group { Rect = new Rect(0f, 0f, width, height) });
        }

        internal static void PopContainer()
        {
            Container container = s_containers.Pop();
            while (s_groups.Count > container.GroupDepth)
                s_groups.Pop();
        }

        /// <summary>A path that names a new child container of the current one the same way in every pass.</summary>
        internal static string NextChildPath(string kind)
        {
            Container container = s_containers.Peek();
            return $"{container.Path}/{kind}{container.Children++}";
        }

        internal static float RemainingHeight
        {
            get
            {
                Group g = s_groups.Peek();
                return Math.Max(60f, s_containers.Peek().Height - (g.Horizontal ? g.Rect.y : g.Rect.y + g.Cursor));
            }
        }

        private static float Option(GUILayoutOption[] options, GUILayoutOption.Kind kind, float fallback)
        {
            if (options != null)
                foreach (GUILayoutOption option in options)
                    if (option != null && option.OptionKind == kind)
                        fallback = option.Value;
            return fallback;
        }

        private static bool HasOption(GUILayoutOption[] options, GUILayoutOption.Kind kind)
            => options != null && options.Any(o => o != null && o.OptionKind == kind);

        /// <summary>Width a control gets: a fixed width, the rest of the group's width when it stretches, or its own width.</summary>
        private static float ResolveWidth(float contentWidth, GUIStyle style, GUILayoutOption[] options)
        {
            Group g = s_groups.Peek();
            float remaining = Math.Max(0f, g.Rect.width - (g.Horizontal ? g.Cursor : 0f));
            bool expand = Option(options, GUILayoutOption.Kind.ExpandWidth, g.Horizontal ? 0f : ((style?.stretchWidth ?? true) ? 1f : 0f)) > 0f;
            float width = HasOption(options, GUILayoutOption.Kind.Width) ? Option(options, GUILayoutOption.Kind.Width, 0f)
                : style != null && style.fixedWidth > 0f ? style.fixedWidth
                : expand ? Math.Max(contentWidth, remaining) : contentWidth;
            return Math.Max(width, Option(options, GUILayoutOption.Kind.MinWidth, 0f));
        }

        private static float ResolveHeight(float contentHeight, GUIStyle style, GUILayoutOption[] options)
        {
            float height = HasOption(options, GUILayoutOption.Kind.Height) ? Option(options, GUILayoutOption.Kind.Height, 0f)
                : style != null && style.fixedHeight > 0f ? style.fixedHeight : contentHeight;
            return Math.Max(height, Option(options, GUILayoutOption.Kind.MinHeight, 0f));
        }

        /// <summary>Places a rect of the given size at the group's cursor and moves the cursor past it.</summary>
        private static Rect Place(float width, float height)
        {
            Group g = s_groups.Peek();
            Rect rect = g.Horizontal
                ? new Rect(g.Rect.x + g.Cursor, g.Rect.y, width, height)
                : new Rect(g.Rect.x, g.Rect.y + g.Cursor, width, height);
            g.Cursor += (g.Horizontal ? width : height) + Spacing;
            g.Extent = Math.Max(g.Extent, g.Horizontal ? height : width);
            s_lastRect = rect;
            return rect;
        }

        internal static Rect LayoutContent(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            style ??= GUIStyle.none;
            Vector2 size = style.CalcSize(content);
            float width = ResolveWidth(size.x, style, options);
            float height = style.wordWrap ? style.CalcHeight(content, width) : size.y;
            return Place(width, ResolveHeight(height, style, options));
        }

        internal static void Space(float pixels)
        {
            Group g = s_groups.Peek();
            g.Cursor += pixels;
        }

        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            Group parent = s_groups.Peek();
            float x = parent.Horizontal ? parent.Rect.x + parent.Cursor : parent.Rect.x;
            float y = parent.Horizontal ? parent.Rect.y : parent.Rect.y + parent.Cursor;
            bool fixedWidth = HasOption(options, GUILayoutOption.Kind.Width);
            float width = fixedWidth
                ? Option(options, GUILayoutOption.Kind.Width, 0f)
                : Math.Max(0f, parent.Rect.width - (parent.Horizontal ? parent.Cursor : 0f));
            s_groups.Push(new Group { Rect = new Rect(x, y, width, 0f), Horizontal = horizontal, FixedWidth = fixedWidth, Options = options });
        }

        internal static Rect EndGroup()
        {
            Group g = s_groups.Pop();
            GUILayoutOption[] options = g.Options;
            float used = Math.Max(0f, g.Cursor - Spacing);
            float width = g.FixedWidth ? g.Rect.width : g.Horizontal ? used : g.Extent;
            float height = g.Horizontal ? g.Extent : used;
            width = Math.Max(width, Option(options, GUILayoutOption.Kind.MinWidth, 0f));
            return Place(width, ResolveHeight(height, null, options));
        }

        /// <summary>Reserves the rect of a scroll view and opens its content as a new container.</summary>
        internal static void BeginScroll(Vector2 scrollPosition, GUILayoutOption[] options)
        {
            float width = ResolveWidth(0f, null, options.Prepend(GUILayout.ExpandWidth(true)).ToArray());
            Rect view = Place(width, ResolveHeight(RemainingHeight, null, options));
            PushContainer(NextChildPath("scroll"), ContainerOffset + view.position - scrollPosition, Math.Max(0f, width - 16f), 100000f);
            s_lastRect = view;
        }

        internal static void EndScroll()
        {
            Rect view = s_lastRect;
            PopContainer();
            s_lastRect = view;
        }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
            => Place(ResolveWidth(width, null, options), ResolveHeight(height, null, options));

        public static Rect GetRect(float width, float height, GUIStyle style, params GUILayoutOption[] options)
            => Place(ResolveWidth(width, style, options), ResolveHeight(height, style, options));

        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
            => LayoutContent(content, style, options);

        /// <summary>
        /// maxHeight is not used here, so the height is never capped; Unity keeps the rect between
        /// the minimum and maximum in both directions.
        /// </summary>
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, params GUILayoutOption[] options)
            => Place(Math.Min(maxWidth, ResolveWidth(minWidth, null, options)), ResolveHeight(minHeight, null, options));

        public static Rect GetLastRect() => s_lastRect;
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f);
        /// <summary>
        /// This layout never reads the ExpandHeight option, so controls never stretch vertically;
        /// in Unity the option makes them take the spare height.
        /// </summary>
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1f : 0f);

        public static void Label(string text, params GUILayoutOption[] options) => Label(new GUIContent(text), GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(new GUIContent(text), style, options);
        public static void Label(Texture image, params GUILayoutOption[] options) => Label(new GUIContent(image), GUI.skin.label, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Label(content, GUI.skin.label, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
            => GUI.Label(GUILayoutUtility.LayoutContent(content, style, options), content, style);

        public static void Box(string text, params GUILayoutOption[] options) => Box(new GUIContent(text), GUI.skin.box, options);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => Box(new GUIContent(text), style, options);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
            => GUI.Box(GUILayoutUtility.LayoutContent(content, style, options), content, style);

        public static bool Button(string text, params GUILayoutOption[] options) => Button(new GUIContent(text), GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(new GUIContent(text), style, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, GUI.skin.button, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
            => GUI.Button(GUILayoutUtility.LayoutContent(content, style, options), content, style);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, text, GUI.skin.toggle, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            Rect rect = GUILayoutUtility.LayoutContent(new GUIContent("[x] " + text), style, options);
            return GUI.Toggle(rect, value, content, style);
        }

        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, GUI.skin.textField, options);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect rect = GUILayoutUtility.LayoutContent(new GUIContent(string.IsNullOrEmpty(text) ? " " : text), style, options.Prepend(MinWidth(60f)).ToArray());
            return GUI.TextField(rect, text, style);
        }

        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) => Toolbar(selected, texts, GUI.skin.button, options);
        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options)
        {
            float width = texts.Length == 0 ? 0f : texts.Max(t => style.CalcSize(new GUIContent(t)).x) * texts.Length;
            Rect rect = GUILayoutUtility.GetRect(width, GUIStyle.LineHeight, style, options.Prepend(ExpandWidth(true)).ToArray());
            return GUI.SelectionGrid(rect, selected, texts, texts.Length, style);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
            => SelectionGrid(selected, texts, xCount, GUI.skin.button, options);

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            xCount = Math.Max(1, xCount);
            int rows = (texts.Length + xCount - 1) / xCount;
            float cell = texts.Length == 0 ? 0f : texts.Max(t => style.CalcSize(new GUIContent(t)).x);
            Rect rect = GUILayoutUtility.GetRect(cell * xCount, rows * GUIStyle.LineHeight, style, options.Prepend(ExpandWidth(true)).ToArray());
            return GUI.SelectionGrid(rect, selected, texts, xCount, style);
        }

        public static void Space(float pixels) => GUILayoutUtility.Space(pixels);

        /// <summary>
        /// This adds no space at all, whereas Unity's flexible space takes whatever room the group
        /// has left.
        /// </summary>
        public static void FlexibleSpace() => GUILayoutUtility.Space(0f);

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        /// <summary>
        /// The style is ignored in both styled Begin overloads here, so no background is drawn and
        /// no padding is applied, unlike in Unity.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void EndVertical() => GUILayoutUtility.EndGroup();

        /// <summary>
        /// The position comes back unchanged because no scroll wheel or drag is handled here, while
        /// Unity returns it moved by such input; the style and scrollbar-visibility overloads also
        /// drop their extra arguments.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUILayoutUtility.BeginScroll(scrollPosition, options);
            return scrollPosition;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options)
            => BeginScrollView(scrollPosition, options);

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
            => BeginScrollView(scrollPosition, options);

        public static void EndScrollView() => GUILayoutUtility.EndScroll();

        public static void BeginArea(Rect screenRect)
            => GUILayoutUtility.PushContainer(GUILayoutUtility.NextChildPath("area"), GUILayoutUtility.ContainerOffset + screenRect.position, screenRect.width, screenRect.height);

        /// <summary>
        /// The style is dropped, so no background is drawn, unlike in Unity.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) => BeginArea(screenRect);

        public static void EndArea() => GUILayoutUtility.PopContainer();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_skin;
        private static readonly GUISkin s_defaultSkin = new GUISkin { name = "DefaultSkin" };
        private static string s_lastLabel = string.Empty;

        public static GUISkin skin
        {
            get => s_skin ?? s_defaultSkin;
            set => s_skin = value;
        }

        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>The state every OnGUI call starts from, as in Unity.</summary>
        internal static void ResetState()
        {
            s_skin = null;
            enabled = true;
            changed = false;
            color = contentColor = Color.white;
            matrix = Matrix4x4.identity;
            s_lastLabel = string.Empty;
        }

        internal static ScreenItem Record(ScreenItemKind kind, Rect rect, GUIContent content)
        {
            if (kind == ScreenItemKind.Label && content?.image != null)
                kind = ScreenItemKind.Image;
            string text = content?.text ?? string.Empty;
            // A glyph such as the help '?' names nothing; the text the user reads before it stays the label.
            if (kind == ScreenItemKind.Label && text.Any(char.IsLetterOrDigit))
                s_lastLabel = text;
            if (Event.current?.type != EventType.Repaint || (kind == ScreenItemKind.Label && string.IsNullOrWhiteSpace(text)))
                return new ScreenItem();
            var item = new ScreenItem
            {
                Kind = kind,
                Text = text,
                Rect = rect,
                Enabled = enabled,
                Container = GUILayoutUtility.ContainerPath,
                Texture = content?.image,
                Label = s_lastLabel,
            };
            Host.Drawn.Add(item);
            return item;
        }

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(ScreenItemKind.Label, position, content);

        public static void Box(Rect position, string text) => Box(position, new GUIContent(text), skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record(ScreenItemKind.Label, position, content);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);

        /// <summary>
        /// scaleMode, alphaBlend and imageAspect are ignored, and only the rect and texture are
        /// recorded, whereas Unity fits and blends the image by them.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend = true, float imageAspect = 0f)
        {
            if (image != null)
                Record(ScreenItemKind.Image, position, new GUIContent(image));
        }

        /// <summary>Unity's button logic: pressed on mouse down inside, clicked on mouse up inside.</summary>
        private static bool DoButton(Rect position, int id)
        {
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && e.button == 0 && position.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        e.Use();
                    }

                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        e.Use();
                        if (position.Contains(e.mousePosition))
                        {
                            changed = true;
                            return true;
                        }
                    }

                    break;
            }

            return false;
        }

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Record(content?.image != null && string.IsNullOrEmpty(content.text) ? ScreenItemKind.Image : ScreenItemKind.Button, position, content);
            return DoButton(position, id);
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, new GUIContent(text), skin.toggle);

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Record(ScreenItemKind.Toggle, position, content).On = value;
            return DoButton(position, id) ? !value : value;
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
        {
            xCount = Math.Max(1, xCount);
            int rows = Math.Max(1, (texts.Length + xCount - 1) / xCount);
            var rects = new Rect[texts.Length];
            for (int i = 0; i < texts.Length; i++)
                rects[i] = new Rect(position.x + i % xCount * position.width / xCount, position.y + i / xCount * position.height / rows, position.width / xCount, position.height / rows);
            ScreenItem item = Record(ScreenItemKind.Options, position, GUIContent.none);
            item.Options = texts;
            item.OptionRects = rects;
            item.Selected = selected;
            for (int i = 0; i < texts.Length; i++)
                if (DoButton(rects[i], GUIUtility.GetControlID(FocusType.Passive)))
                    selected = i;
            return selected;
        }

        public static int Toolbar(Rect position, int selected, string[] texts) => SelectionGrid(position, selected, texts, texts.Length, skin.button);

        /// <summary>
        /// A text field takes keyboard focus on a click. The host's typed text goes to the first field whose name
        /// (set by SetNextControlName, else the label drawn just before) matches.
        /// </summary>
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            string controlName = GUIUtility.NameOf(id);
            string label = s_lastLabel;
            // Key events are never read here, so the text changes only through host text that is
            // taken by control name or by the preceding label; Unity edits the focused field from
            // key events.
            if (Host.TakeTypedText(controlName, label, out string typed))
            {
                text = typed;
                GUIUtility.keyboardControl = id;
                changed = true;
            }

            ScreenItem item = Record(ScreenItemKind.TextField, position, new GUIContent(text ?? string.Empty));
            item.Name = controlName ?? label;
            item.Label = label;
            Event e = Event.current;
            if (e.type == EventType.MouseDown && enabled && position.Contains(e.mousePosition))
            {
                GUIUtility.keyboardControl = id;
                e.Use();
            }

            return text;
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, text, skin.window);

        /// <summary>
        /// Unity queues the window, calls its function later and returns a rect that dragging may
        /// have moved. Here the function runs at once inside this call, clientRect comes back as
        /// given, and the style is ignored.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Record(ScreenItemKind.Window, clientRect, new GUIContent(text));
            GUILayoutUtility.PushContainer($"{GUILayoutUtility.ContainerPath}/window{id}", GUILayoutUtility.ContainerOffset + clientRect.position, clientRect.width, clientRect.height);
            GUILayoutUtility.Space(GUIStyle.LineHeight);
            Color previousColor = color;
            try
            {
                func(id);
            }
            finally
            {
                color = previousColor;
                GUILayoutUtility.PopContainer();
            }

            return clientRect;
        }

        /// <summary>Windows are not dragged in the stand-in (no mouse drags are sent).</summary>
        public static void DragWindow()
        {
        }

        public static void DragWindow(Rect position)
        {
        }

        /// <summary>Windows are drawn in call order, so there is no order to change.</summary>
        public static void BringWindowToFront(int windowID)
        {
        }

        public static void SetNextControlName(string name) => GUIUtility.NextControlName = name;

        public static string GetNameOfFocusedControl() => GUIUtility.NameOf(GUIUtility.keyboardControl) ?? string.Empty;

        public static void FocusControl(string name) => GUIUtility.Focus(name);
    }

    public sealed class ExitGUIException : Exception
    {
    }

    public static class GUIUtility
    {
        private static int s_nextId;
        private static Dictionary<int, string> s_names = new Dictionary<int, string>();
        private static Dictionary<int, string> s_previousNames = new Dictionary<int, string>();
        private static readonly Dictionary<(Type, int), object> s_stateObjects = new Dictionary<(Type, int), object>();
        private static string s_pendingFocus;

        internal static string NextControlName { get; set; }

        public static int hotControl { get; set; }

        public static int keyboardControl { get; set; }

        /// <summary>IDs count from 1 in each pass, so the same call order gives the same IDs in every event.</summary>
        internal static void BeginPass()
        {
            s_nextId = 0;
            (s_previousNames, s_names) = (s_names, s_previousNames);
            s_names.Clear();
            NextControlName = null;
        }

        public static int GetControlID(FocusType focus) => GetControlID(0, focus);

        public static int GetControlID(int hint, FocusType focus, Rect rect) => GetControlID(hint, focus);

        /// <summary>
        /// The hint is ignored here, and the rect overload drops its rect as well, so the ID is
        /// just the next number in call order; Unity uses the hint to match IDs to controls.
        /// </summary>
        public static int GetControlID(int hint, FocusType focus)
        {
            int id = ++s_nextId;
            if (NextControlName != null)
            {
                s_names[id] = NextControlName;
                if (NextControlName == s_pendingFocus)
                {
                    keyboardControl = id;
                    s_pendingFocus = null;
                }

                NextControlName = null;
            }

            return id;
        }

        internal static string NameOf(int id)
            => id == 0 ? null : s_names.TryGetValue(id, out string name) ? name : s_previousNames.TryGetValue(id, out name) ? name : null;

        internal static void Focus(string name)
        {
            int id = s_names.Concat(s_previousNames).FirstOrDefault(p => p.Value == name).Key;
            keyboardControl = id;
            s_pendingFocus = id == 0 ? name : null;
        }

        public static object GetStateObject(Type t, int controlID)
        {
            if (!s_stateObjects.TryGetValue((t, controlID), out object state))
                s_stateObjects[(t, controlID)] = state = Activator.CreateInstance(t, true);
            return state;
        }

        public static void ExitGUI() => throw new ExitGUIException();

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
            => GUI.matrix.MultiplyPoint3x4(GUILayoutUtility.ContainerOffset + guiPoint);

        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
            => (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenPoint) - GUILayoutUtility.ContainerOffset;

        public static Rect GUIToScreenRect(Rect guiRect)
        {
            Vector2 min = GUIToScreenPoint(guiRect.min);
            Vector2 max = GUIToScreenPoint(guiRect.max);
            return new Rect(min, max - min);
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector2 pivot = GUIToScreenPoint(pivotPoint);
            Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
            Matrix4x4 rotation = Matrix4x4.identity;
            Vector3 xAxis = q * Vector3.right;
            Vector3 yAxis = q * Vector3.up;
            rotation[0, 0] = xAxis.x;
            rotation[1, 0] = xAxis.y;
            rotation[0, 1] = yAxis.x;
            rotation[1, 1] = yAxis.y;
            GUI.matrix = Matrix4x4.Translate(pivot) * rotation * Matrix4x4.Translate(-(Vector3)pivot) * GUI.matrix;
        }
    }
}
