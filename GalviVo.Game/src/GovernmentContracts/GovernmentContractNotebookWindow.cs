/*
 * An IMGUI window that shows a title, an optional row of tabs and scrolling plain text, and can be
 * dragged by its title strip and resized from a handle. Geometry is held in two forms. _windowRect
 * is a top-left rectangle used for drawing and clamped to the virtual screen. ContractUIState
 * stores the same position with y negated, and ToWindowRect and FromWindowRect convert between the
 * two. While the window is open, OnGUI writes the rectangle back into _state after each GUI.Window
 * call. Callers create it through CreateRuntimeUi or rely on Awake, then push text with SetContent
 * and tabs with SetTabs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalviVo.Game.UI;

namespace GalviVo.Game.GovernmentContracts
{
    public sealed class GovernmentContractNotebookWindow : MonoBehaviour
    {
        private const float WindowOpacity = 1f;
        /// <summary>
        /// A state whose size equals this one or PreviousCompactDefaultSize is replaced with
        /// _defaultSize by NormalizeState.
        /// </summary>
        private static readonly Vector2 LegacyDefaultSize = new Vector2(760f, 460f);
        private static readonly Vector2 PreviousCompactDefaultSize = new Vector2(560f, 340f);
        /// <summary>
        /// Used when _defaultSize is unset and as the size CreateRuntimeUi gives when no initial
        /// state is passed.
        /// </summary>
        private static readonly Vector2 CompactDefaultSize = new Vector2(448f, 272f);
        private static readonly Color OpaqueWindowFillColor = new Color(0.08f, 0.11f, 0.15f, 1f);

        /// <summary>
        /// Read only by Awake, and only when the current state has no positive size.
        /// </summary>
        [SerializeField]
        private bool _openByDefault;

        /// <summary>
        /// Follows the state convention of a negated y, so -120 becomes a top offset of 120 in
        /// ToWindowRect.
        /// </summary>
        [SerializeField]
        private Vector2 _defaultPosition = new Vector2(120f, -120f);

        [SerializeField]
        private Vector2 _defaultSize;

        /// <summary>
        /// Enforced by NormalizeState, ToWindowRect, CalculateResizedRect and ClampWindowToScreen;
        /// the last also caps the maximum at the virtual screen size.
        /// </summary>
        [SerializeField]
        private Vector2 _minimumSize = new Vector2(400f, 240f);

        [SerializeField]
        private Vector2 _maximumSize = new Vector2(1800f, 1100f);

        /// <summary>
        /// Top-left origin, in the same units as the virtual screen size that OnGUI clamps it
        /// against.
        /// </summary>
        private Rect _windowRect;
        private ContractUIState _state = new ContractUIState();
        private Vector2 _contentScroll;
        private string _title = "Government Contract Notebook";
        private string _content = string.Empty;
        private IReadOnlyList<string> _tabLabels = Array.Empty<string>();
        /// <summary>
        /// -1 whenever there are no tabs; otherwise SetTabs keeps it within the label range.
        /// </summary>
        private int _selectedTabIndex = -1;
        private bool _isResizing;
        /// <summary>
        /// Captured on MouseDown, so each drag event computes the size from the start values plus
        /// the total mouse movement instead of adding up small per-event changes.
        /// </summary>
        private Vector2 _resizeStartMouseVirtual;
        private Vector2 _resizeStartSize;
        /// <summary>
        /// A hash of the type name and instance ID, passed to GUI.Window as the window's ID.
        /// </summary>
        private int _windowId;
        private Action<int> _tabSelected;
        /// <summary>
        /// Built on first use inside OnGUI, because these styles copy GUI.skin.
        /// </summary>
        private GUIStyle _contentLabelStyle;
        private GUIStyle _selectedTabStyle;

        /// <summary>
        /// Returns the current object, not a copy. OnGUI and ApplyState replace _state with new
        /// objects, so a held reference stops following the window; CaptureState returns a detached
        /// copy.
        /// </summary>
        public ContractUIState State
        {
            get { return _state; }
        }

        /// <summary>
        ///     Builds a simple IMGUI notebook window under the supplied parent transform.
        /// </summary>
        public static GovernmentContractNotebookWindow CreateRuntimeUi(
            Transform parent,
            ContractUIState initialState = null,
            int sortingOrder = 140)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            GameObject windowObject = new GameObject("GovernmentContractNotebookWindowRuntime");
            windowObject.transform.SetParent(parent, false);

            GovernmentContractNotebookWindow window = windowObject.AddComponent<GovernmentContractNotebookWindow>();
            window.InitializeDefaults();
            // The caller's state is copied, so later changes to it do not reach the window.
            ContractUIState state = initialState == null
                ? new ContractUIState { IsOpen = false, Position = new Vector2(120f, -120f), Size = CompactDefaultSize }
                : new ContractUIState
                {
                    IsOpen = initialState.IsOpen,
                    Position = initialState.Position,
                    Size = initialState.Size
                };
            // ApplyState runs after AddComponent, so it overrides whatever defaults Awake may
            // already have applied.
            window.ApplyState(state);
            return window;
        }

        private void Awake()
        {
            InitializeDefaults();
            _windowId = (GetType().Name + "_" + GetInstanceID()).GetHashCode();

            // Seeds from the serialized fields only when no valid size is present yet.
            if (_state.Size.x <= 0f || _state.Size.y <= 0f)
            {
                ApplyState(new ContractUIState
                {
                    IsOpen = _openByDefault,
                    Position = _defaultPosition,
                    Size = _defaultSize
                });
            }
        }

        /// <summary>
        /// Null is ignored. InitializeDefaults runs first so NormalizeState has a usable
        /// _defaultSize even before Awake.
        /// </summary>
        public void ApplyState(ContractUIState state)
        {
            if (state == null)
            {
                return;
            }

            InitializeDefaults();
            _state = NormalizeState(state);
            _windowRect = ToWindowRect(_state);
        }

        /// <summary>
        /// Syncs _state from the rectangle first, so a window moved since the last OnGUI is
        /// captured, then returns a copy whose Position has y negated.
        /// </summary>
        public ContractUIState CaptureState()
        {
            _state = FromWindowRect(_windowRect, _state.IsOpen);
            return new ContractUIState
            {
                IsOpen = _state.IsOpen,
                Position = _state.Position,
                Size = _state.Size
            };
        }

        /// <summary>
        /// A blank title falls back to the default, and null content shows as empty text.
        /// </summary>
        public void SetContent(string title, string content)
        {
            _title = string.IsNullOrWhiteSpace(title)
                ? "Government Contract Notebook"
                : title.Trim();
            _content = content ?? string.Empty;
        }

        /// <summary>
        /// The index is clamped to the labels: with 3 tabs, 7 becomes 2 and -1 becomes 0. An empty
        /// or null list sets -1. The callback may be null.
        /// </summary>
        public void SetTabs(IReadOnlyList<string> tabLabels, int selectedTabIndex, Action<int> tabSelected)
        {
            _tabLabels = tabLabels ?? Array.Empty<string>();
            _selectedTabIndex = _tabLabels.Count == 0
                ? -1
                : Mathf.Clamp(selectedTabIndex, 0, _tabLabels.Count - 1);
            _tabSelected = tabSelected;
        }

        public void ClearTabs()
        {
            SetTabs(Array.Empty<string>(), -1, null);
        }

        public void Open()
        {
            _state.IsOpen = true;
        }

        /// <summary>
        /// Clearing _isResizing keeps a resize cut short by closing from carrying on when the
        /// window reopens.
        /// </summary>
        public void Close()
        {
            _state.IsOpen = false;
            _isResizing = false;
        }

        /// <summary>
        /// Accepting a contract opens the notebook and evaluating one closes it; neither changes
        /// content or tabs.
        /// </summary>
        public void NotifyContractAccepted()
        {
            Open();
        }

        public void NotifyContractEvaluated()
        {
            Close();
        }

        public void OnCloseButtonClicked()
        {
            Close();
        }

        public void OnNotebookButtonClicked()
        {
            Open();
        }

        /// <summary>
        /// Nothing is drawn or clamped while closed. The rectangle is clamped before GUI.Window in
        /// case the screen shrank, and again afterwards because a drag may have pushed it
        /// off-screen.
        /// </summary>
        private void OnGUI()
        {
            if (!_state.IsOpen)
            {
                return;
            }

            float scale = GalviVoGuiScaling.CalculateScale();
            Vector2 virtualScreenSize = GalviVoGuiScaling.GetVirtualScreenSize(scale);
            ClampWindowToScreen(virtualScreenSize);

            Color previousColor = GUI.color;
            GUI.color = new Color(previousColor.r, previousColor.g, previousColor.b, WindowOpacity);
            // The finally block puts GUI.color back even when GUIUtility.ExitGUI throws out of the
            // window function.
            try
            {
                using (new GalviVoGuiScaling.Scope(scale, 16))
                {
                    _windowRect = GUI.Window(
                        _windowId,
                        _windowRect,
                        DrawWindowContents,
                        _title);

                    ClampWindowToScreen(virtualScreenSize);
                    _state = FromWindowRect(_windowRect, _state.IsOpen);
                }
            }
            finally
            {
                GUI.color = previousColor;
            }
        }

        /// <summary>
        /// Coordinates here are relative to the window. The close button sits 34 units from the
        /// right edge, and ExitGUI ends this GUI pass right after closing.
        /// </summary>
        private void DrawWindowContents(int windowId)
        {
            DrawOpaqueWindowBackground();

            if (GUI.Button(new Rect(_windowRect.width - 34f, 4f, 30f, 20f), "X"))
            {
                Close();
                GUIUtility.ExitGUI();
            }

            // The content starts 28 units down, below the title bar; tabs add 34 more (26 of tab
            // height plus 8 of gap).
            float top = 28f;
            if (_tabLabels.Count > 0)
            {
                DrawTabs(top);
                top += 34f;
            }

            // The 44 units left at the bottom and the 26 trimmed from the width keep the text
            // clear of the resize handle and the edges.
            GUILayout.BeginArea(new Rect(10f, top, _windowRect.width - 26f, _windowRect.height - top - 44f));
            _contentScroll = GUILayout.BeginScrollView(_contentScroll);
            GUILayout.Label(_content, GetContentLabelStyle(), GUILayout.ExpandWidth(true));
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // A 74x24 handle placed 8 units from the right edge and 10 from the bottom.
            Rect resizeHandleRect = new Rect(_windowRect.width - 82f, _windowRect.height - 34f, 74f, 24f);
            GUI.Box(resizeHandleRect, "Resize");
            HandleResize(resizeHandleRect);

            // The drag strip covers the title bar except its last 40 units, where the close button
            // is, and is not registered while a resize is in progress.
            if (!_isResizing)
            {
                GUI.DragWindow(new Rect(0f, 0f, _windowRect.width - 40f, 24f));
            }
        }

        /// <summary>
        /// The tab area is at least 80 wide and each tab is between 96 and 180. At width 448 the
        /// area is 428, so 3 tabs get about 142.7 each, while 6 tabs are held at 96 each, 576 in
        /// all, which runs past the area.
        /// </summary>
        private void DrawTabs(float top)
        {
            float tabAreaWidth = Mathf.Max(80f, _windowRect.width - 20f);
            float tabWidth = Mathf.Clamp(tabAreaWidth / _tabLabels.Count, 96f, 180f);

            GUILayout.BeginArea(new Rect(10f, top, tabAreaWidth, 26f));
            GUILayout.BeginHorizontal();
            for (int i = 0; i < _tabLabels.Count; i++)
            {
                string label = _tabLabels[i];
                GUIStyle style = i == _selectedTabIndex ? GetSelectedTabStyle() : GUI.skin.button;
                if (GUILayout.Button(label, style, GUILayout.Width(tabWidth), GUILayout.Height(26f)))
                {
                    // ExitGUI stops the current layout pass after the callback, which may change
                    // tabs or content.
                    _selectedTabIndex = i;
                    _tabSelected?.Invoke(i);
                    GUIUtility.ExitGUI();
                }
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Paints the whole window with whiteTexture tinted by OpaqueWindowFillColor, then restores
        /// the previous tint.
        /// </summary>
        private void DrawOpaqueWindowBackground()
        {
            Color previousColor = GUI.color;
            GUI.color = OpaqueWindowFillColor;
            GUI.DrawTexture(new Rect(0f, 0f, _windowRect.width, _windowRect.height), Texture2D.whiteTexture);
            GUI.color = previousColor;
        }

        private void HandleResize(Rect resizeHandleRect)
        {
            Event currentEvent = Event.current;
            if (currentEvent == null)
            {
                return;
            }

            // Reads the mouse inside the window function, so positions are window-local and the
            // handle rectangle can be tested directly.
            Vector2 mousePosition = currentEvent.mousePosition;

            if (currentEvent.type == EventType.MouseDown && resizeHandleRect.Contains(mousePosition))
            {
                _isResizing = true;
                _resizeStartMouseVirtual = mousePosition;
                _resizeStartSize = new Vector2(_windowRect.width, _windowRect.height);
                currentEvent.Use();
                return;
            }

            if (_isResizing && currentEvent.type == EventType.MouseDrag)
            {
                _windowRect = CalculateResizedRect(
                    _windowRect,
                    _resizeStartMouseVirtual,
                    _resizeStartSize,
                    mousePosition,
                    _minimumSize,
                    _maximumSize);
                currentEvent.Use();
                return;
            }

            // A release anywhere, inside or outside the window, ends the resize. Close also resets
            // the flag, so a window closed mid-drag does not resume resizing.
            if (_isResizing && currentEvent.rawType == EventType.MouseUp)
            {
                _isResizing = false;
                currentEvent.Use();
            }
        }

        /// <summary>
        /// Only width and height change; the position is kept. Example: starting at 448x272 and
        /// moving the mouse by (+100, -50) gives 548x222, and a minimum height of 240 raises that
        /// to 548x240.
        /// </summary>
        public static Rect CalculateResizedRect(
            Rect currentRect,
            Vector2 startMousePosition,
            Vector2 startSize,
            Vector2 currentMousePosition,
            Vector2 minimumSize,
            Vector2 maximumSize)
        {
            Vector2 delta = currentMousePosition - startMousePosition;
            currentRect.width = Mathf.Clamp(startSize.x + delta.x, minimumSize.x, maximumSize.x);
            currentRect.height = Mathf.Clamp(startSize.y + delta.y, minimumSize.y, maximumSize.y);
            return currentRect;
        }

        /// <summary>
        /// Keeps the whole window on screen. On a 1280-wide screen, a 448-wide window at x 1000
        /// moves to x 832. A window wider than the screen gets maxX 0 and is pinned to the left
        /// edge.
        /// </summary>
        private void ClampWindowToScreen(Vector2 virtualScreenSize)
        {
            _windowRect.width = Mathf.Clamp(_windowRect.width, _minimumSize.x, Mathf.Min(_maximumSize.x, virtualScreenSize.x));
            _windowRect.height = Mathf.Clamp(_windowRect.height, _minimumSize.y, Mathf.Min(_maximumSize.y, virtualScreenSize.y));

            float maxX = Mathf.Max(0f, virtualScreenSize.x - _windowRect.width);
            float maxY = Mathf.Max(0f, virtualScreenSize.y - _windowRect.height);
            _windowRect.x = Mathf.Clamp(_windowRect.x, 0f, maxX);
            _windowRect.y = Mathf.Clamp(_windowRect.y, 0f, maxY);
        }

        /// <summary>
        /// Works on a copy. A non-positive size, or one equal to either old default size, becomes
        /// _defaultSize before both axes are clamped. Position is left unchanged here.
        /// </summary>
        private ContractUIState NormalizeState(ContractUIState state)
        {
            ContractUIState normalized = new ContractUIState
            {
                IsOpen = state.IsOpen,
                Position = state.Position,
                Size = state.Size
            };

            if (normalized.Size.x <= 0f || normalized.Size.y <= 0f)
            {
                normalized.Size = _defaultSize;
            }
            else if ((Mathf.Approximately(normalized.Size.x, LegacyDefaultSize.x)
                        && Mathf.Approximately(normalized.Size.y, LegacyDefaultSize.y))
                || (Mathf.Approximately(normalized.Size.x, PreviousCompactDefaultSize.x)
                        && Mathf.Approximately(normalized.Size.y, PreviousCompactDefaultSize.y)))
            {
                normalized.Size = _defaultSize;
            }

            normalized.Size = new Vector2(
                Mathf.Clamp(normalized.Size.x, _minimumSize.x, _maximumSize.x),
                Mathf.Clamp(normalized.Size.y, _minimumSize.y, _maximumSize.y));
            return normalized;
        }

        private Rect ToWindowRect(ContractUIState state)
        {
            float x = state.Position.x;
            // A non-positive y is negated, so -120 becomes 120, while a positive 120 is also taken
            // as 120. Because the clamped rectangle's y is never negative, FromWindowRect always
            // stores y of zero or below.
            float y = state.Position.y <= 0f ? -state.Position.y : state.Position.y;
            float width = Mathf.Clamp(state.Size.x, _minimumSize.x, _maximumSize.x);
            float height = Mathf.Clamp(state.Size.y, _minimumSize.y, _maximumSize.y);
            return new Rect(x, y, width, height);
        }

        private ContractUIState FromWindowRect(Rect rect, bool isOpen)
        {
            return new ContractUIState
            {
                IsOpen = isOpen,
                Position = new Vector2(rect.x, -rect.y),
                Size = new Vector2(rect.width, rect.height)
            };
        }

        /// <summary>
        /// richText is off, so markup in the content is shown as literal text.
        /// </summary>
        private GUIStyle GetContentLabelStyle()
        {
            if (_contentLabelStyle == null)
            {
                _contentLabelStyle = new GUIStyle(GUI.skin.label)
                {
                    wordWrap = true,
                    richText = false
                };
            }

            return _contentLabelStyle;
        }

        private GUIStyle GetSelectedTabStyle()
        {
            if (_selectedTabStyle == null)
            {
                _selectedTabStyle = new GUIStyle(GUI.skin.button)
                {
                    fontStyle = FontStyle.Bold
                };
            }

            return _selectedTabStyle;
        }

        /// <summary>
        /// Called from Awake, ApplyState and CreateRuntimeUi, so _defaultSize is valid whichever of
        /// them runs first.
        /// </summary>
        private void InitializeDefaults()
        {
            if (_defaultSize.x <= 0f || _defaultSize.y <= 0f)
            {
                _defaultSize = CompactDefaultSize;
            }

        }
    }
}
