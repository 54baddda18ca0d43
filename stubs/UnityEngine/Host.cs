// Stand-in for Unity (not Unity): the host's part - the frame loop, the screen as recorded by the
// last Repaint pass, and input given as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        private sealed class Step
        {
            public Action Before;
            public Event Input;
        }

        private sealed class TypedText
        {
            public string Name;
            public string Text;
            public bool Applied;
        }

        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> s_messages = new Dictionary<(System.Type, string), MethodInfo>();
        private static readonly Queue<Step> s_steps = new Queue<Step>();
        private static TypedText s_typed;
        private static Vector2 s_mousePosition;
        private static string s_mouseContainer;

        internal static List<ScreenItem> Drawn { get; private set; } = new List<ScreenItem>();

        /// <summary>What the last frame's Repaint pass drew, in order.</summary>
        public static IReadOnlyList<ScreenItem> Screen { get; private set; } = Array.Empty<ScreenItem>();

        /// <summary>Frames still needed to deliver the queued input.</summary>
        public static int PendingFrames => s_steps.Count;

        internal static void Register(MonoBehaviour behaviour)
        {
            s_behaviours.Add(behaviour);
            Send(behaviour, "Awake");
        }

        internal static void Unregister(MonoBehaviour behaviour) => s_behaviours.Remove(behaviour);

        private static MethodInfo Message(System.Type type, string name)
        {
            if (!s_messages.TryGetValue((type, name), out MethodInfo method))
            {
                for (System.Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, System.Type.EmptyTypes);
                s_messages[(type, name)] = method;
            }

            return method;
        }

        /// <summary>As in Unity, an exception in a message is logged and the frame goes on.</summary>
        internal static void Send(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = Message(behaviour.GetType(), name);
            if (method == null)
                return;
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is ExitGUIException)
            {
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        /// <summary>Start once for new behaviours, Update, then OnGUI for Layout, the frame's input event if any, and Repaint.</summary>
        public static void RunFrame()
        {
            Step step = s_steps.Count > 0 ? s_steps.Dequeue() : null;
            step?.Before?.Invoke();
            foreach (MonoBehaviour b in Live())
            {
                if (!b.Started)
                {
                    b.Started = true;
                    Send(b, "Start");
                }
            }

            foreach (MonoBehaviour b in Live())
                Send(b, "Update");

            Drawn = new List<ScreenItem>();
            GuiPass(AtMouse(EventType.Layout));
            if (step?.Input != null)
                GuiPass(step.Input);
            GuiPass(AtMouse(EventType.Repaint));
            Screen = Drawn;
            s_typed = null;
            Time.realtimeSinceStartup += Time.FrameStep;
        }

        /// <summary>The mouse stays where the last press left it, as a real one does, so what the game draws on hover shows.</summary>
        private static Event AtMouse(EventType type)
            => new Event { type = type, mousePosition = s_mousePosition, TargetContainer = s_mouseContainer };

        private static IEnumerable<MonoBehaviour> Live() => s_behaviours.ToArray().Where(b => b.isActiveAndEnabled);

        private static void GuiPass(Event e)
        {
            e.rawType = e.type;
            GUIUtility.BeginPass();
            int index = 0;
            foreach (MonoBehaviour b in Live().Where(b => Message(b.GetType(), "OnGUI") != null))
            {
                Event.current = e;
                GUI.ResetState();
                GUILayoutUtility.BeginPass($"b{index++}");
                Send(b, "OnGUI");
            }

            Event.current = null;
        }

        /// <summary>
        /// Finds the Nth (from 1) enabled button, toggle or option with this text (or this first line) on the screen,
        /// else the Nth label or box, and queues a mouse down then a mouse up at its centre. False when nothing matches.
        /// </summary>
        public static bool Click(string text, int n = 1)
        {
            var controls = new List<(Rect Rect, string Container)>();
            var labels = new List<(Rect Rect, string Container)>();
            foreach (ScreenItem item in Screen.Where(i => i.Enabled))
            {
                if (item.Kind == ScreenItemKind.Options)
                {
                    for (int i = 0; i < item.Options.Length; i++)
                        if (Reads(item.Options[i], text))
                            controls.Add((item.OptionRects[i], item.Container));
                }
                else if (Reads(item.Text, text) && item.Kind is ScreenItemKind.Button or ScreenItemKind.Toggle)
                {
                    controls.Add((item.Rect, item.Container));
                }
                else if (Reads(item.Text, text) && item.Kind == ScreenItemKind.Label)
                {
                    labels.Add((item.Rect, item.Container));
                }
            }

            List<(Rect Rect, string Container)> candidates = controls.Count > 0 ? controls : labels;
            if (n < 1 || n > candidates.Count)
                return false;
            (Rect rect, string container) = candidates[n - 1];
            Press(rect.center, container);
            return true;
        }

        /// <summary>
        /// Queues a press at PERCENT of the thumb's travel along the first enabled slider whose label starts with
        /// NAME, as a mouse clicks a point of its track. False when no slider matches.
        /// </summary>
        public static bool Slide(string name, int percent)
        {
            ScreenItem slider = Screen.FirstOrDefault(i => i.Kind == ScreenItemKind.Slider && i.Enabled && i.Label.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            if (slider == null)
                return false;
            Press(new Vector2(slider.Rect.x + slider.Thumb.width * 0.5f + percent / 100f * (slider.Rect.width - slider.Thumb.width), slider.Rect.center.y), slider.Container);
            return true;
        }

        /// <summary>A mouse down then a mouse up at the point; the mouse moves there first and stays.</summary>
        private static void Press(Vector2 point, string container)
        {
            s_steps.Enqueue(new Step { Before = () => (s_mousePosition, s_mouseContainer) = (point, container), Input = new Event { type = EventType.MouseDown, mousePosition = point, TargetContainer = container } });
            s_steps.Enqueue(new Step { Input = new Event { type = EventType.MouseUp, mousePosition = point, TargetContainer = container } });
        }

        private static bool Reads(string shown, string text) => shown == text || shown.Split('\n')[0] == text;

        /// <summary>
        /// Gives TEXT to the first text field whose control name contains NAME or whose label starts with it, with
        /// focus; sends Enter the next frame and takes focus away the frame after. False when no field matches.
        /// </summary>
        public static bool Type(string name, string text)
        {
            if (!Screen.Any(i => i.Kind == ScreenItemKind.TextField && Matches(i.Name, i.Label, name)))
                return false;
            s_steps.Enqueue(new Step { Before = () => s_typed = new TypedText { Name = name, Text = text } });
            s_steps.Enqueue(new Step { Input = new Event { type = EventType.KeyDown, keyCode = KeyCode.Return } });
            s_steps.Enqueue(new Step { Before = () => GUIUtility.keyboardControl = 0 });
            return true;
        }

        public static void Key(KeyCode keyCode)
            => s_steps.Enqueue(new Step { Input = new Event { type = EventType.KeyDown, keyCode = keyCode } });

        private static bool Matches(string controlName, string label, string name)
            => (controlName?.Contains(name, StringComparison.OrdinalIgnoreCase) ?? false)
                || (label?.StartsWith(name, StringComparison.OrdinalIgnoreCase) ?? false);

        internal static bool TakeTypedText(string controlName, string label, out string text)
        {
            text = null;
            if (s_typed == null || s_typed.Applied || !Matches(controlName, label, s_typed.Name))
                return false;
            s_typed.Applied = true;
            text = s_typed.Text;
            return true;
        }
    }
}
