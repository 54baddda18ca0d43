/*
 * A horizontal IMGUI slider whose thumb is 1.5× the skin's thumb size and whose clickable area is
 * 1.2× the thumb. Horizontal handles every event pass: mouse press and drag, arrow, Home and End
 * keys, and painting. It takes the value in and returns the updated value. A per-control state
 * object keeps the drag offset, while hotControl and keyboardControl track the active drag and
 * keyboard focus. Layout reserves a rect through GUILayout and passes it to Horizontal.
 */
using UnityEngine;

namespace GalviVo.Game.UI
{
    public static class GalviVoSlider
    {
        /// <summary>
        /// Holds the pointer's distance from the thumb centre when the thumb was grabbed, so
        /// dragging keeps that gap instead of snapping the thumb centre to the cursor.
        /// </summary>
        private sealed class DragState { public float Offset; }

        public const float VisualScale = 1.5f;
        public const float HitScale = 1.2f;

        /// <summary>
        /// The 10 px floor covers skins whose thumb has no fixed size (0); after 1.5× that gives 15
        /// px.
        /// </summary>
        public static float ThumbWidth => Mathf.Max(10f, GUI.skin.horizontalSliderThumb.fixedWidth) * VisualScale;
        public static float ThumbHeight => Mathf.Max(10f, GUI.skin.horizontalSliderThumb.fixedHeight) * VisualScale;

        public static Rect ThumbRect(Rect rect, float value, float min, float max)
        {
            float width = Mathf.Min(ThumbWidth, rect.width);
            // The thumb centre moves from rect.x + w/2 to xMax − w/2, so the thumb stays inside
            // rect. For example, with x = 0, width 200, w = 15 and the value at mid-range, the
            // centre is 100 and the thumb's x is 92.5.
            return new Rect(Mathf.Lerp(rect.x + width * 0.5f, rect.xMax - width * 0.5f, Mathf.InverseLerp(min, max, value)) - width * 0.5f, rect.center.y - ThumbHeight * 0.5f, width, ThumbHeight);
        }

        public static Rect HitRect(Rect thumb)
        {
            return new Rect(thumb.center.x - thumb.width * HitScale * 0.5f, thumb.center.y - thumb.height * HitScale * 0.5f, thumb.width * HitScale, thumb.height * HitScale);
        }

        public static float Layout(float value, float min, float max, params GUILayoutOption[] options)
        {
            var layoutOptions = new System.Collections.Generic.List<GUILayoutOption>(options);
            layoutOptions.Add(GUILayout.ExpandWidth(true));
            layoutOptions.Add(GUILayout.MinHeight(ThumbHeight * HitScale));
            return Horizontal(GUILayoutUtility.GetRect(1f, ThumbHeight * HitScale, layoutOptions.ToArray()), value, min, max);
        }

        public static float Horizontal(Rect rect, float value, float min, float max, float step = 0f)
        {
            value = Mathf.Clamp(value, min, max);
            // The ID comes from a constant hash plus call order. Sliders must be issued in the
            // same order every pass so drag state and focus stay with the same one.
            int id = GUIUtility.GetControlID("WT accessible slider".GetHashCode(), FocusType.Passive, rect);
            DragState state = (DragState)GUIUtility.GetStateObject(typeof(DragState), id);
            Rect thumb = ThumbRect(rect, value, min, max);

            // This is the inverse of ThumbRect: it maps a pointer x back to a value. The Max(1, …)
            // avoids dividing by zero when rect is no wider than the thumb.
            float Position(float x) => Mathf.Lerp(min, max, Mathf.Clamp01((x - rect.x - thumb.width * 0.5f) / Mathf.Max(1f, rect.width - thumb.width)));
            Rect hit = HitRect(thumb);
            Event e = Event.current;
            switch (e.GetTypeForControl(id))
            {
                case EventType.MouseDown:
                    // Only the left button starts a drag. Pressing on the track outside the hit
                    // area gives an offset of 0, so the thumb centre jumps to the pointer.
                    if (!GUI.enabled || e.button != 0 || (!hit.Contains(e.mousePosition) && !rect.Contains(e.mousePosition))) break;
                    // The slider also takes keyboard focus, so the arrow keys work right after a
                    // click.
                    GUIUtility.keyboardControl = GUIUtility.hotControl = id;
                    state.Offset = hit.Contains(e.mousePosition) ? e.mousePosition.x - thumb.center.x : 0f;
                    value = Position(e.mousePosition.x - state.Offset);
                    GUI.changed = true;
                    e.Use();
                    break;
                case EventType.MouseDrag:
                    // Owning hotControl keeps the drag alive after the pointer leaves rect. While
                    // GUI is disabled, drag events are still consumed but the value does not
                    // change.
                    if (GUIUtility.hotControl != id) break;
                    if (GUI.enabled) { value = Position(e.mousePosition.x - state.Offset); GUI.changed = true; }
                    e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id && e.button == 0) { GUIUtility.hotControl = 0; e.Use(); }
                    break;
                case EventType.KeyDown:
                    if (!GUI.enabled || GUIUtility.keyboardControl != id || (e.keyCode != KeyCode.LeftArrow && e.keyCode != KeyCode.RightArrow && e.keyCode != KeyCode.Home && e.keyCode != KeyCode.End)) break;
                    // Home and End jump to the ends. The arrows move by step when it is positive,
                    // otherwise by 1% of the range, or 10% with Shift. For example, in a 0..50
                    // range, Shift+Right from 20 gives 25.
                    value = e.keyCode == KeyCode.Home ? min : e.keyCode == KeyCode.End ? max : Mathf.Clamp(value + (e.keyCode == KeyCode.LeftArrow ? -1f : 1f) * (step > 0f ? step : (max - min) * (e.shift ? 0.1f : 0.01f)), min, max);
                    GUI.changed = true;
                    e.Use();
                    break;
                case EventType.Repaint:
                    // The track is a 6 px strip through the vertical centre, whatever the rect's
                    // height.
                    Rect track = new Rect(rect.x, rect.center.y - 3f, rect.width, 6f);
                    GUI.skin.horizontalSlider.Draw(track, GUIContent.none, rect.Contains(e.mousePosition), false, false, false);
                    GUI.skin.horizontalSliderThumb.Draw(thumb, GUIContent.none, hit.Contains(e.mousePosition), GUIUtility.hotControl == id, false, GUIUtility.keyboardControl == id);
                    break;
            }
            // The value is clamped on entry, so out-of-range input comes back clamped even with no
            // event. The caller must store the returned value.
            return value;
        }
    }
}
