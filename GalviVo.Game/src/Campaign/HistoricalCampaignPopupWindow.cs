/*
 * An IMGUI popup that shows one historical event as a movable, resizable window with a headline, a
 * date, an image or placeholder, and a scrolling article. Show copies the event's fields into
 * private state and opens the popup, and Close only clears IsOpen. Draw must run during OnGUI: it
 * clamps the rect, hands DrawWindowContents to GUI.Window, then clamps again. Resize state
 * persists across events in fields that HandleResize updates. Styles are built lazily on first
 * use. CaptureLayoutState and ApplyLayoutState save and restore the rect between sessions.
 */
using UnityEngine;
using GalviVo.Core.Campaign;
using GalviVo.Game.UI;

namespace GalviVo.Game.Campaign
{
    /// <summary>
    /// IMGUI-based popup window that displays a historical campaign event bulletin.
    /// </summary>
    public sealed class HistoricalCampaignPopupWindow
    {
        /// <summary>
        /// Also reused in DrawImagePanel as the top offset of the placeholder title inside the
        /// image panel.
        /// </summary>
        private const float HeaderHeight = 24f;
        /// <summary>
        /// Used when a restored layout has a non-positive width or height.
        /// </summary>
        private static readonly Vector2 DefaultSize = new Vector2(860f, 680f);
        /// <summary>
        /// This is the floor for a drag-resize, and ClampToScreen lowers it when the screen is too
        /// small to fit it.
        /// </summary>
        private static readonly Vector2 MinimumSize = new Vector2(620f, 460f);
        private static readonly Color WindowBodyColor = new Color(0.08f, 0.10f, 0.13f, 1.0f);
        private static readonly Color ContentPanelColor = new Color(0.11f, 0.14f, 0.18f, 1.0f);
        private static readonly Color HeaderColor = new Color(0.16f, 0.19f, 0.24f, 1.0f);
        private static readonly Color BorderColor = new Color(0.30f, 0.36f, 0.44f, 1.0f);

        /// <summary>
        /// Gives GUI.Window an identifier that stays the same across frames so IMGUI can track this
        /// window; every instance computes the same id from the same string.
        /// </summary>
        private readonly int _windowId = "HistoricalCampaignPopupWindow_Runtime".GetHashCode();

        private Rect _windowRect = new Rect(96f, 96f, DefaultSize.x, DefaultSize.y);
        private Vector2 _articleScroll;
        /// <summary>
        /// While true, the header drag is suppressed, and each drag event recomputes the size from
        /// the two start values below rather than adding to the current size.
        /// </summary>
        private bool _isResizing;
        private Vector2 _resizeStartMouse;
        private Vector2 _resizeStartSize;

        private Texture2D _image;
        private string _title = string.Empty;
        private string _dateText = string.Empty;
        private string _articleText = string.Empty;
        private string _alternateImageFileName = string.Empty;

        public bool IsOpen { get; private set; }

        /// <summary>Captures the popup's current window rect as a persistable state object.</summary>
        public PopupWindowState CaptureLayoutState()
        {
            // IsOpen is stored as false whatever the popup's current state, and ApplyLayoutState
            // does not read it.
            return new PopupWindowState
            {
                IsOpen = false,
                PositionX = _windowRect.x,
                PositionY = _windowRect.y,
                SizeX = _windowRect.width,
                SizeY = _windowRect.height
            };
        }

        /// <summary>Restores the popup's window rect from a previously captured layout state.</summary>
        public void ApplyLayoutState(PopupWindowState state)
        {
            if (state == null)
                return;

            // The position is taken as saved; it is brought back on screen by the next Draw
            // through ClampToScreen.
            _windowRect = new Rect(
                state.PositionX,
                state.PositionY,
                state.SizeX > 0f ? state.SizeX : DefaultSize.x,
                state.SizeY > 0f ? state.SizeY : DefaultSize.y);
        }

        /// <summary>
        /// These are built lazily in the getters below because they copy GUI.skin.label, which
        /// Unity only allows inside OnGUI.
        /// </summary>
        private GUIStyle _headlineStyle;
        private GUIStyle _dateStyle;
        private GUIStyle _articleStyle;
        private GUIStyle _placeholderStyle;
        private GUIStyle _placeholderHintStyle;
        private GUIStyle _windowTitleStyle;

        public void Show(HistoricalCampaignEventDefinition definition, Texture2D image)
        {
            _title = definition.Title;
            // The year is zero-padded to four digits and the month to two, so month 7 prints as
            // "07".
            _dateText = string.Format("{0:D4}-{1:D2}", definition.Year, definition.Month);
            _articleText = definition.ArticleText;
            // This name is only used in the placeholder hint that DrawImagePanel shows when no
            // image was supplied.
            _alternateImageFileName = HistoricalCampaignImageLoader.BuildAlternateFileName(definition.Title);
            _image = image;
            // The scroll resets so a newly shown article starts at its top.
            _articleScroll = Vector2.zero;
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Draw(Vector2 virtualScreenSize)
        {
            if (!IsOpen)
                return;

            // The first clamp fits a stale rect to the current screen size before layout. The
            // second catches a drag or resize made during this GUI.Window call.
            ClampToScreen(virtualScreenSize);
            _windowRect = GUI.Window(_windowId, _windowRect, DrawWindowContents, "Historical Bulletin");
            ClampToScreen(virtualScreenSize);
        }

        private void DrawWindowContents(int windowId)
        {
            // Rects inside the window callback are window-local, so (0, 0) is the window's
            // top-left corner.
            DrawSolidRect(new Rect(0f, HeaderHeight, _windowRect.width, _windowRect.height - HeaderHeight), WindowBodyColor);
            DrawSolidRect(new Rect(0f, 0f, _windowRect.width, HeaderHeight), HeaderColor);

            GUI.Label(new Rect(12f, 2f, _windowRect.width - 56f, 20f), "Historical Bulletin", GetWindowTitleStyle());
            if (GUI.Button(new Rect(_windowRect.width - 34f, 4f, 30f, 20f), "X"))
            {
                Close();
                // This abandons the rest of this GUI pass, so no further controls are laid out for
                // a popup that has just closed.
                GUIUtility.ExitGUI();
            }

            var contentRect = new Rect(12f, 30f, _windowRect.width - 24f, _windowRect.height - 42f);
            DrawSolidRect(contentRect, ContentPanelColor);

            GUILayout.BeginArea(contentRect);

            GUILayout.Label(_title, GetHeadlineStyle());
            GUILayout.Space(2f);
            GUILayout.Label(_dateText, GetDateStyle());
            GUILayout.Space(8f);

            // The image panel takes 48% of the window height, kept within 220–380. For example,
            // 680 gives 326.4, while 900 would give 432 and is capped at 380.
            var imageHeight = Mathf.Clamp(_windowRect.height * 0.48f, 220f, 380f);
            var imageRect = GUILayoutUtility.GetRect(10f, imageHeight, GUILayout.ExpandWidth(true), GUILayout.Height(imageHeight));
            DrawImagePanel(imageRect);

            GUILayout.Space(8f);

            // ExpandHeight lets the article fill whatever height remains below the image.
            _articleScroll = GUILayout.BeginScrollView(_articleScroll, GUILayout.ExpandHeight(true));
            GUILayout.Label(_articleText, GetArticleStyle(), GUILayout.ExpandWidth(true));
            GUILayout.EndScrollView();

            GUILayout.EndArea();

            // This is drawn after EndArea so it uses window coordinates, as a 14 px square inset 4
            // px from the bottom-right corner.
            var resizeHandleRect = new Rect(_windowRect.width - 18f, _windowRect.height - 18f, 14f, 14f);
            GUI.Box(resizeHandleRect, "=");
            HandleResize(resizeHandleRect);

            // The drag strip stops 40 px short of the right edge so clicks on the X button are not
            // taken as drags.
            if (!_isResizing)
                GUI.DragWindow(new Rect(0f, 0f, _windowRect.width - 40f, HeaderHeight));
        }

        private void ClampToScreen(Vector2 virtualScreenSize)
        {
            // The largest size is the screen less 24 px, but never below 320×240. The smallest
            // size is lowered to that largest size, so Clamp's minimum never exceeds its maximum.
            // For example, a 500×400 screen gives 476×376 for both limits.
            var maxPopupWidth = Mathf.Max(320f, virtualScreenSize.x - 24f);
            var maxPopupHeight = Mathf.Max(240f, virtualScreenSize.y - 24f);
            var minWidth = Mathf.Min(MinimumSize.x, maxPopupWidth);
            var minHeight = Mathf.Min(MinimumSize.y, maxPopupHeight);

            var clampedWidth = Mathf.Clamp(_windowRect.width, minWidth, maxPopupWidth);
            var clampedHeight = Mathf.Clamp(_windowRect.height, minHeight, maxPopupHeight);

            _windowRect.width = clampedWidth;
            _windowRect.height = clampedHeight;

            // If the window is still wider or taller than the screen, the limit becomes 0 and pins
            // the window to the left or top edge.
            var maxX = Mathf.Max(0f, virtualScreenSize.x - _windowRect.width);
            var maxY = Mathf.Max(0f, virtualScreenSize.y - _windowRect.height);
            _windowRect.x = Mathf.Clamp(_windowRect.x, 0f, maxX);
            _windowRect.y = Mathf.Clamp(_windowRect.y, 0f, maxY);
        }

        private void HandleResize(Rect resizeHandleRect)
        {
            var evt = Event.current;
            if (evt == null)
                return;

            var mousePosition = evt.mousePosition;

            if (evt.type == EventType.MouseDown && resizeHandleRect.Contains(mousePosition))
            {
                _isResizing = true;
                _resizeStartMouse = mousePosition;
                _resizeStartSize = new Vector2(_windowRect.width, _windowRect.height);
                // Using the event stops other controls from reacting to the same press.
                evt.Use();
            }
            else if (_isResizing && evt.type == EventType.MouseDrag)
            {
                var delta = mousePosition - _resizeStartMouse;
                // The size is the start size plus the total mouse movement, raised to MinimumSize;
                // ClampToScreen applies the upper limit afterwards. For example, a start width of
                // 860 and a drag of -300 give 560, which is raised to 620.
                _windowRect.width = Mathf.Max(MinimumSize.x, _resizeStartSize.x + delta.x);
                _windowRect.height = Mathf.Max(MinimumSize.y, _resizeStartSize.y + delta.y);
                evt.Use();
            }
            else if (_isResizing && evt.rawType == EventType.MouseUp)
            {
                _isResizing = false;
                evt.Use();
            }
        }

        private void DrawImagePanel(Rect imageRect)
        {
            DrawSolidRect(imageRect, new Color(0.05f, 0.06f, 0.08f, 1.0f));
            DrawBorder(imageRect, BorderColor);

            if (_image != null)
            {
                // The 2 px inset keeps the border visible, and ScaleToFit preserves the image's
                // aspect ratio inside the panel.
                GUI.DrawTexture(new Rect(imageRect.x + 2f, imageRect.y + 2f, imageRect.width - 4f, imageRect.height - 4f), _image, ScaleMode.ScaleToFit);
                return;
            }

            var titleRect = new Rect(imageRect.x + 16f, imageRect.y + HeaderHeight, imageRect.width - 32f, 32f);
            var hintRect = new Rect(imageRect.x + 16f, imageRect.y + 62f, imageRect.width - 32f, imageRect.height - 78f);

            GUI.Label(titleRect, "No event image found", GetPlaceholderStyle());
            // The hint names both accepted file names: the title as written and the alternate
            // built in Show.
            GUI.Label(hintRect, "Accepted: " + _title + ".png\nAlso works: " + _alternateImageFileName + ".png", GetPlaceholderHintStyle());
        }

        private static void DrawBorder(Rect rect, Color color)
        {
            // The four 1 px strips are drawn along the top, bottom, left and right edges.
            DrawSolidRect(new Rect(rect.x, rect.y, rect.width, 1f), color);
            DrawSolidRect(new Rect(rect.x, rect.yMax - 1f, rect.width, 1f), color);
            DrawSolidRect(new Rect(rect.x, rect.y, 1f, rect.height), color);
            DrawSolidRect(new Rect(rect.xMax - 1f, rect.y, 1f, rect.height), color);
        }

        private static void DrawSolidRect(Rect rect, Color color)
        {
            // This tints the white texture with the given color, then restores GUI.color so the
            // tint does not spill onto later controls.
            var previousColor = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill);
            GUI.color = previousColor;
        }

        private GUIStyle GetHeadlineStyle()
        {
            if (_headlineStyle != null)
                return _headlineStyle;

            _headlineStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 17,
                fontStyle = FontStyle.Bold,
                wordWrap = true
            };

            return _headlineStyle;
        }

        private GUIStyle GetDateStyle()
        {
            if (_dateStyle != null)
                return _dateStyle;

            _dateStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Italic,
                wordWrap = false
            };

            return _dateStyle;
        }

        private GUIStyle GetArticleStyle()
        {
            if (_articleStyle != null)
                return _articleStyle;

            // richText is off so any angle-bracket markup in an article shows as literal text.
            _articleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 13,
                wordWrap = true,
                richText = false
            };

            return _articleStyle;
        }

        private GUIStyle GetPlaceholderStyle()
        {
            if (_placeholderStyle != null)
                return _placeholderStyle;

            _placeholderStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 18,
                fontStyle = FontStyle.Bold,
                wordWrap = true
            };

            return _placeholderStyle;
        }

        private GUIStyle GetPlaceholderHintStyle()
        {
            if (_placeholderHintStyle != null)
                return _placeholderHintStyle;

            _placeholderHintStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.UpperCenter,
                fontStyle = FontStyle.Italic,
                fontSize = 13,
                wordWrap = true
            };

            return _placeholderHintStyle;
        }

        private GUIStyle GetWindowTitleStyle()
        {
            if (_windowTitleStyle != null)
                return _windowTitleStyle;

            _windowTitleStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 15,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };

            return _windowTitleStyle;
        }
    }
}
