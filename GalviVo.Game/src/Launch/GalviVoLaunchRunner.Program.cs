/*
 * Draws the whole immediate-mode UI for the launch runner and holds the start-up path that builds
 * the simulation services. OnGUI picks a theme, then sends the intro, load, options and bankruptcy
 * screens to their own drawers and returns. Otherwise it draws the gameplay shell: header, tab
 * toolbar, status bar, fleet alert, and either a full-width workspace or two columns chosen by
 * `_tab` and the archive flag, followed by popups and modal dialogs. Dialog flags disable the
 * shell, while the dialogs are drawn after `GUI.enabled` is restored so they stay usable.
 * TryInitialize wraps InitializeCoreSystems, which loads the JSON definitions and the campaign,
 * then builds builders and a factory that share one date-driven technology modifier source.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Data;
using GalviVo.Core.Engines;
using GalviVo.Core.Physics;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Campaign;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Unity calls OnGUI once per GUI event (layout, repaint, input), so every GUILayout
        /// Begin/End pair must match on every path; each early return below closes the area it
        /// opened before leaving.
        /// </summary>
        private void OnGUI()
        {
            // Everything inside these scopes is laid out in the virtual coordinates of the scaling
            // scope, and both scopes are disposed when the block ends, including on the early
            // returns.
            using (GalviVoGuiScaling.Scope guiScope = GalviVoGuiScaling.Begin())
            {
                // The Inconsolata theme applies only to these five screens; any other
                // `_runtimeScreen` value falls back to the default theme.
                bool useInconsolataUi = _runtimeScreen == RuntimeScreen.Intro ||
                                        _runtimeScreen == RuntimeScreen.Gameplay ||
                                        _runtimeScreen == RuntimeScreen.LoadMenu ||
                                        _runtimeScreen == RuntimeScreen.OptionsMenu ||
                                        _runtimeScreen == RuntimeScreen.Bankruptcy;
                using GalviVoUiTheme.Scope uiThemeScope = GalviVoUiTheme.Begin(useInconsolataUi);
                // Every pane, popup and dialog below sizes itself against this virtual size.
                Vector2 virtualScreenSize = guiScope.VirtualScreenSize;

                // Each full-screen menu clears tooltip interaction, skips
                // BeginModifierTooltipFrame, and returns before the gameplay shell and every
                // overlay, so none of the gameplay dialogs can appear over a menu.
                if (_runtimeScreen == RuntimeScreen.Intro)
                {
                    ClearModifierTooltipInteraction();
                    DrawIntroScreen(virtualScreenSize);
                    return;
                }

                if (_runtimeScreen == RuntimeScreen.LoadMenu)
                {
                    ClearModifierTooltipInteraction();
                    DrawLoadMenuScreen(virtualScreenSize);
                    return;
                }

                if (_runtimeScreen == RuntimeScreen.OptionsMenu)
                {
                    ClearModifierTooltipInteraction();
                    DrawOptionsScreen(virtualScreenSize);
                    return;
                }

                if (_runtimeScreen == RuntimeScreen.Bankruptcy)
                {
                    ClearModifierTooltipInteraction();
                    DrawBankruptcyScreen(virtualScreenSize);
                    return;
                }

                // The tooltip frame is started only on the gameplay path, pairing with
                // DrawModifierTooltipOverlay at the end. `wasGuiEnabled` is captured so both exits
                // from the shell can restore it.
                BeginModifierTooltipFrame();
                bool wasGuiEnabled = GUI.enabled;
                // This check runs before the header is drawn, so pending completions disable the
                // Options button too. The other modal flags checked further down leave the header
                // enabled.
                if (_monthlyCompletions.HasPending)
                {
                    // Dim main game logic so nothing else steals focus.
                    GUI.enabled = false;
                }

                // The shell is inset 10 units on every side. For a 1920x1080 virtual screen, root
                // is 1900x1060 at (10,10), and root.width feeds the column math below.
                Rect root = new Rect(10f, 10f, virtualScreenSize.x - 20f, virtualScreenSize.y - 20f);
                DrawRect(root, useInconsolataUi ? GalviVoUiTheme.Canvas : new Color(0.08f, 0.12f, 0.18f, 0.98f));
                GUILayout.BeginArea(root);

                GUILayout.BeginHorizontal();
                GUILayout.Label("GalviVo Designer");
                GUILayout.FlexibleSpace();

                if (GUILayout.Button("Options", GUILayout.Width(120f), GUILayout.Height(26f)))
                {
                    OpenOptionsMenu();
                }
                GUILayout.EndHorizontal();

                GUILayout.Label("Live tuning UI for M2 engines and M3/M4 airframe+type composition.");

                // Until initialization succeeds, only the header and this status are drawn. Retry
                // clears the error and calls TryInitialize synchronously inside this GUI event.
                // EndArea and the GUI.enabled restore must run before returning to keep the layout
                // balanced.
                if (!_initialized)
                {
                    if (!string.IsNullOrWhiteSpace(_initError))
                    {
                        DrawError(_initError);
                        if (GUILayout.Button("Retry Initialization", GUILayout.Height(30f)))
                        {
                            _initError = string.Empty;
                            _initialized = false;
                            TryInitialize();
                        }
                    }
                    else
                    {
                        GUILayout.Label("Initializing...");
                    }

                    GUILayout.EndArea();
                    GUI.enabled = wasGuiEnabled;
                    return;
                }

                // Any open modal dialog disables everything from the toolbar down. The dialogs
                // themselves are drawn after GUI.enabled is restored, so they remain interactive.
                if (_showPendingProposalAdvanceDialog ||
                    _showFirstDesignApprovalDialog ||
                    _monthlyCompletions.HasPending ||
                    _pendingEmergencyLoanOffer != null)
                {
                    GUI.enabled = false;
                }

                // Picking a different tab closes the historical archive. Clicking the tab that is
                // already selected leaves the archive open.
                int selectedTab = GUILayout.Toolbar(_tab, _tabs, GUILayout.Height(34f));
                if (selectedTab != _tab)
                {
                    _showHistoricalArchive = false;
                }

                _tab = selectedTab;

                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label("Date: " + FormatSimulationDate(_currentDate), GUILayout.Width(220f));
                GUILayout.Label("Company: " + _playerCompanyName, GUILayout.Width(220f));
                // Month advance goes through the handler, which may open the pending-proposal
                // prompt instead of advancing.
                if (GUILayout.Button("Next Month", GUILayout.Width(150f), GUILayout.Height(26f)))
                {
                    HandleNextMonthButtonPressed();
                }
                // While `_showHistoricalArchive` is set, it overrides `_tab` in both panes and
                // turns off every layout flag below.
                if (GUILayout.Button("Historical Archive", GUILayout.Width(170f), GUILayout.Height(26f)))
                {
                    _showHistoricalArchive = true;
                }
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Save and Exit", GUILayout.Width(160f), GUILayout.Height(26f)))
                {
                    SaveAndExitToMainMenu();
                }
                // Without an accounting system, the cash readout shows zero instead of failing.
                double talerek = _accountingSystem?.Cash ?? 0d;
                DrawSignedCurrencyInline("Cash: " + FormatCurrency(talerek), talerek, 220f);
                GUILayout.EndHorizontal();

                string historicalCampaignStatusLabel = BuildHistoricalCampaignStatusLabel();
                if (!string.IsNullOrWhiteSpace(historicalCampaignStatusLabel))
                {
                    GUILayout.BeginHorizontal(GUI.skin.box);
                    GUILayout.Label(historicalCampaignStatusLabel);
                    GUILayout.EndHorizontal();
                }

                if (!string.IsNullOrWhiteSpace(_saveActionMessage))
                {
                    GUILayout.BeginHorizontal(GUI.skin.box);
                    GUILayout.Label(_saveActionMessage);
                    GUILayout.EndHorizontal();
                }

                GUILayout.Space(6f);

                // Fleet report alert banner
                if (_lastFleetReport != null)
                {
                    // The banner shows only when at least one count is positive. Clicking it jumps
                    // to tab 2 with `_myMachinesSubTab` 2, which DrawMyMachinesTab draws.
                    if (_lastFleetReport.GuaranteedShortfall > 0 || _lastFleetReport.AccidentLosses > 0)
                    {
                        string alertMsg = $"Fleet: {_lastFleetReport.GuaranteedShortfall} warranty maintenance missed • {_lastFleetReport.AccidentLosses} aircraft lost — review support";
                        if (GUILayout.Button(alertMsg))
                        {
                            _tab = 2;
                            _myMachinesSubTab = 2;
                        }
                    }
                }

                // Layout by tab: 1 uses the wide designer column, 5 and 8 replace both columns
                // with a full-width workspace, and 0, 2 and 7 get the balanced two-pane split. All
                // flags are false while the archive is shown.
                bool compactAirframeTab =
                    !_showHistoricalArchive &&
                    _tab == 1;
                bool useHeadquartersLayout =
                    !_showHistoricalArchive &&
                    _tab == 7;
                bool useFactoryPlannerLayout =
                    !_showHistoricalArchive &&
                    _tab == 5;
                bool useFinanceWorkspaceLayout =
                    !_showHistoricalArchive &&
                    _tab == 8;
                bool useTwoPaneBalanceLayout =
                    !_showHistoricalArchive &&
                    (_tab == 0 || _tab == 2 || useHeadquartersLayout);
                if (useFactoryPlannerLayout)
                {
                    DrawFactoryPlanner(root.width, virtualScreenSize.y);
                }
                else if (useFinanceWorkspaceLayout)
                {
                    DrawFinanceWorkspace(root.width, virtualScreenSize.y);
                }
                else
                {
                GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));

                // Left width is the larger of a fixed minimum and a share of root.width, capped so
                // the right pane keeps minRightWidth, but never below 430. Tab 0 at root.width
                // 1900: shared = max(430, 1360) = 1360, left = min(max(560, 950), 1360) = 950. Tab
                // 1 at 1000: shared = max(430, 380) = 430, left = min(900, 430) = 430, so the
                // right pane gets less than its 620 minimum.
                float fixedLeftWidth = compactAirframeTab
                    ? 900f
                    : (useTwoPaneBalanceLayout ? 560f : 430f);
                float minRightWidth = compactAirframeTab
                    ? 620f
                    : (useTwoPaneBalanceLayout ? 540f : 430f);
                float leftPaneProportion = compactAirframeTab
                    ? 0.58f
                    : (useTwoPaneBalanceLayout ? (useHeadquartersLayout ? 0.48f : 0.5f) : 0.44f);
                float sharedColumnWidth = Mathf.Max(430f, root.width - minRightWidth);
                float leftColumnWidth = Mathf.Min(
                    Mathf.Max(fixedLeftWidth, root.width * leftPaneProportion),
                    sharedColumnWidth);

                GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(leftColumnWidth), GUILayout.ExpandHeight(true));
                // The designer pane is drawn without the `_leftScroll` scroll view that wraps the
                // other left panes.
                if (compactAirframeTab)
                {
                    DrawAirframeDesignerPane();
                }
                else
                {
                    _leftScroll = GUILayout.BeginScrollView(_leftScroll);
                    // The archive is checked first. Tabs 5 and 8 never reach this chain, and the
                    // final else draws the headquarters page for any tab index not matched above.
                    if (_showHistoricalArchive)
                    {
                        DrawHistoricalArchiveTab();
                    }
                    else if (_tab == 0)
                    {
                        DrawEngineTab();
                    }
                    else if (_tab == 1)
                    {
                        DrawAirframeTab();
                    }
                    else if (_tab == 2)
                    {
                        DrawMyMachinesTab();
                    }
                    else if (_tab == 3)
                    {
                        DrawResearchTab();
                    }
                    else if (_tab == 4)
                    {
                        DrawDemandTab();
                    }
                    else if (_tab == 6)
                    {
                        DrawContractsTab();
                    }
                    else if (_tab == 7)
                    {
                        DrawGovernmentContractsTab();
                    }
                    else
                    {
                        DrawHeadquartersPage();
                    }
                    GUILayout.EndScrollView();
                }
                GUILayout.EndVertical();

                // The right pane takes whatever width is left and keeps its own scroll position in
                // `_rightScroll`, separate from the left pane's.
                GUILayout.BeginVertical(GUI.skin.box, GUILayout.ExpandHeight(true), GUILayout.ExpandWidth(true));
                _rightScroll = GUILayout.BeginScrollView(_rightScroll);
                // The right-pane dispatch mirrors the left chain, with the same archive precedence
                // and the same final else for unmatched tab indexes.
                if (_showHistoricalArchive)
                {
                    DrawHistoricalArchiveReport();
                }
                else if (_tab == 0)
                {
                    DrawEngineReport();
                }
                else if (_tab == 1)
                {
                    DrawAirframeReport();
                }
                else if (_tab == 2)
                {
                    DrawMyMachinesReport();
                }
                else if (_tab == 3)
                {
                    DrawResearchReport();
                }
                else if (_tab == 4)
                {
                    DrawDemandReport();
                }
                else if (_tab == 6)
                {
                    DrawContractsReport();
                }
                else if (_tab == 7)
                {
                    DrawGovernmentContractsReport();
                }
                else
                {
                    DrawHeadquartersReport();
                }
                GUILayout.EndScrollView();
                GUILayout.EndVertical();

                GUILayout.EndHorizontal();
                }

                // This is reached on every initialized path, including the full-width workspaces.
                // Restoring GUI.enabled here, before the overlays, keeps the dialogs below
                // clickable even when the shell was disabled.
                GUILayout.EndArea();
                GUI.enabled = wasGuiEnabled;

                // Refresh floating demand notebook windows, then draw the shared
                // tooltip and list popups in the virtual coordinate system.
                RefreshDemandNotebookWindows();
                DrawModifierTooltipOverlay(virtualScreenSize);
                DrawPastOrdersWindow(virtualScreenSize);
                DrawGovernmentPastOrdersWindow(virtualScreenSize);
                DrawWarehouseHistoryWindow(virtualScreenSize);
                _historicalCampaignPopupWindow.Draw(virtualScreenSize);
                // Each modal dialog checks its own flag and returns immediately when hidden, so
                // calling all of them every event costs nothing while they are closed.
                DrawPendingProposalAdvanceDialog(virtualScreenSize);
                DrawFirstDesignApprovalDialog(virtualScreenSize);
                DrawEmergencyLoanDialog(virtualScreenSize);
                DrawMonthlyCompletionsDialog(virtualScreenSize);
            }
        }

        /// <summary>
        /// This guard blocks advancing while completions are pending, independent of whether the
        /// button was enabled. Otherwise it either raises the proposal prompt, deferring the
        /// advance to the dialog's YES buttons, or advances at once.
        /// </summary>
        private void HandleNextMonthButtonPressed()
        {
            if (_monthlyCompletions.HasPending)
            {
                return;
            }

            if (ShouldShowPendingProposalAdvanceDialog())
            {
                _showPendingProposalAdvanceDialog = true;
                return;
            }

            AdvanceToNextMonth();
        }

        /// <summary>
        /// The prompt is skipped once "don't ask me again" sets
        /// `_disablePendingProposalAdvancePrompt`, or when there is no research board. Otherwise it
        /// appears only if at least one visible project is still Proposed.
        /// </summary>
        private bool ShouldShowPendingProposalAdvanceDialog()
        {
            if (_disablePendingProposalAdvancePrompt || _researchBoard == null)
            {
                return false;
            }

            return CountVisiblePendingResearchProposals() > 0;
        }

        private int CountVisiblePendingResearchProposals()
        {
            return GetVisibleResearchProjectsByStatus(ResearchStatus.Proposed).Count;
        }

        /// <summary>
        /// The count is re-read every event, and the dialog closes itself as soon as it drops to
        /// zero, so it never shows a stale zero count.
        /// </summary>
        private void DrawPendingProposalAdvanceDialog(Vector2 virtualScreenSize)
        {
            if (!_showPendingProposalAdvanceDialog)
            {
                return;
            }

            int pendingProposalCount = CountVisiblePendingResearchProposals();
            if (pendingProposalCount <= 0)
            {
                _showPendingProposalAdvanceDialog = false;
                return;
            }

            DrawRect(new Rect(0f, 0f, virtualScreenSize.x, virtualScreenSize.y), new Color(0f, 0f, 0f, 0.62f));
            // A rect still at or above the top-left origin counts as never placed and is centred.
            // A 500-wide rect on a 1920 screen gets x = (1920 - 500) * 0.5 = 710.
            if (_pendingProposalAdvanceDialogRect.x <= 0f && _pendingProposalAdvanceDialogRect.y <= 0f)
            {
                _pendingProposalAdvanceDialogRect.x = (virtualScreenSize.x - _pendingProposalAdvanceDialogRect.width) * 0.5f;
                _pendingProposalAdvanceDialogRect.y = (virtualScreenSize.y - _pendingProposalAdvanceDialogRect.height) * 0.5f;
            }

            Vector2 minimumSize = new Vector2(500f, 170f);
            ClampPopupWindowRect(ref _pendingProposalAdvanceDialogRect, virtualScreenSize, minimumSize, 20f);

            // GUI.Window returns the rect after any drag or resize inside the contents callback,
            // so it is clamped both before drawing and after the window reports its new rect.
            _pendingProposalAdvanceDialogRect = GUI.Window(
                PendingProposalAdvanceDialogWindowId,
                _pendingProposalAdvanceDialogRect,
                DrawPendingProposalAdvanceDialogContents,
                "Pending Proposals");
            ClampPopupWindowRect(ref _pendingProposalAdvanceDialogRect, virtualScreenSize, minimumSize, 20f);
        }

        /// <summary>
        /// The inner area leaves 28 units at the top for the title bar and 26 at the bottom for the
        /// resize handle. All three buttons close the dialog and clear the resize flag, so a resize
        /// in progress does not carry over to the next opening.
        /// </summary>
        private void DrawPendingProposalAdvanceDialogContents(int windowId)
        {
            int pendingProposalCount = CountVisiblePendingResearchProposals();
            DrawRect(new Rect(0f, 0f, _pendingProposalAdvanceDialogRect.width, _pendingProposalAdvanceDialogRect.height), new Color(0.06f, 0.09f, 0.13f, 0.98f));

            GUILayout.BeginArea(new Rect(10f, 28f, _pendingProposalAdvanceDialogRect.width - 20f, _pendingProposalAdvanceDialogRect.height - 54f));
            GUILayout.Label("Do you have proposals ready and not approved, do you want to continue");
            GUILayout.Label("Pending proposals: " + FormatUiInteger(pendingProposalCount));
            GUILayout.FlexibleSpace();

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("NO", GUILayout.Height(30f)))
            {
                _showPendingProposalAdvanceDialog = false;
                _isPendingProposalDialogResizing = false;
            }

            if (GUILayout.Button("YES", GUILayout.Height(30f)))
            {
                _showPendingProposalAdvanceDialog = false;
                _isPendingProposalDialogResizing = false;
                // YES advances once and leaves the prompt enabled for next month. The third button
                // also sets the flag that makes ShouldShowPendingProposalAdvanceDialog return
                // false from then on.
                AdvanceToNextMonth();
            }

            if (GUILayout.Button("YES, don't ask me again", GUILayout.Height(30f)))
            {
                _disablePendingProposalAdvancePrompt = true;
                _showPendingProposalAdvanceDialog = false;
                _isPendingProposalDialogResizing = false;
                AdvanceToNextMonth();
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();

            // The 14x14 handle sits 18 units in from the bottom-right corner, and resizing uses
            // the same 500x170 minimum as the outer clamp.
            Rect resizeHandle = new Rect(_pendingProposalAdvanceDialogRect.width - 18f, _pendingProposalAdvanceDialogRect.height - 18f, 14f, 14f);
            GUI.Box(resizeHandle, "=");
            HandlePopupWindowResize(ref _pendingProposalAdvanceDialogRect, resizeHandle, new Vector2(500f, 170f), ref _isPendingProposalDialogResizing, ref _pendingProposalResizeStartMouse, ref _pendingProposalResizeStartSize);
            // Dragging is allowed only from a 24-unit title strip that stops 40 units short of the
            // right edge, and it is skipped while resizing so the two gestures do not both move
            // the window.
            if (!_isPendingProposalDialogResizing)
            {
                GUI.DragWindow(new Rect(0f, 0f, _pendingProposalAdvanceDialogRect.width - 40f, 24f));
            }
        }

        /// <summary>
        /// This dialog follows the same pattern as the proposal prompt: dim the screen, centre on
        /// first showing, clamp to a 420x140 minimum. OK is its only way to close.
        /// </summary>
        private void DrawFirstDesignApprovalDialog(Vector2 virtualScreenSize)
        {
            if (!_showFirstDesignApprovalDialog)
            {
                return;
            }

            DrawRect(new Rect(0f, 0f, virtualScreenSize.x, virtualScreenSize.y), new Color(0f, 0f, 0f, 0.62f));
            if (_firstDesignApprovalDialogRect.x <= 0f && _firstDesignApprovalDialogRect.y <= 0f)
            {
                _firstDesignApprovalDialogRect.x = (virtualScreenSize.x - _firstDesignApprovalDialogRect.width) * 0.5f;
                _firstDesignApprovalDialogRect.y = (virtualScreenSize.y - _firstDesignApprovalDialogRect.height) * 0.5f;
            }

            Vector2 minimumSize = new Vector2(420f, 140f);
            ClampPopupWindowRect(ref _firstDesignApprovalDialogRect, virtualScreenSize, minimumSize, 20f);

            _firstDesignApprovalDialogRect = GUI.Window(
                FirstDesignApprovalDialogWindowId,
                _firstDesignApprovalDialogRect,
                DrawFirstDesignApprovalDialogContents,
                "Government Contract");
        }

        private void DrawFirstDesignApprovalDialogContents(int windowId)
        {
            DrawRect(new Rect(0f, 0f, _firstDesignApprovalDialogRect.width, _firstDesignApprovalDialogRect.height), new Color(0.06f, 0.09f, 0.13f, 0.98f));
            GUILayout.BeginArea(new Rect(14f, 34f, _firstDesignApprovalDialogRect.width - 28f, _firstDesignApprovalDialogRect.height - 48f));
            GUILayout.Label("Approve design first");
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("OK", GUILayout.Height(30f)))
            {
                _showFirstDesignApprovalDialog = false;
            }
            GUILayout.EndArea();
            // The whole top 26 units act as the drag strip, since this dialog has no resize
            // handle.
            GUI.DragWindow(new Rect(0f, 0f, _firstDesignApprovalDialogRect.width, 26f));
        }


        /// <summary>
        /// The `_initialized` guard makes repeated calls harmless. Core systems must load before
        /// ResetRuntimeStateForNewGame runs. Any exception leaves `_initialized` false and stores
        /// the full exception text, including the stack trace, for OnGUI's error panel and Retry
        /// button.
        /// </summary>
        private void TryInitialize()
        {
            try
            {
                if (_initialized)
                {
                    return;
                }

                InitializeCoreSystems();

                ResetRuntimeStateForNewGame();

                _initialized = true;
            }
            catch (Exception ex)
            {
                _initError = ex.ToString();
                Debug.LogError(_initError);
            }
        }

        private void InitializeCoreSystems()
        {
            // When every service exists and both definition lists are non-empty, only the aircraft
            // picture options are refreshed. A failed campaign load leaves `_historicalCampaign`
            // null, so this check fails on every later call and the full load runs again.
            if (_engineRepo != null && _airframeRepo != null && _engineBuilder != null && _airframeBuilder != null && _aircraftFactory != null && _historicalCampaign != null && _engineDefinitions.Count > 0 && _airframeDefinitions.Count > 0)
            {
                EnsureAircraftPictureOptionsLoaded();
                return;
            }

            var (enginePath, airframePath) = ResolveDefinitionPaths();

            _engineRepo = new JsonEngineDefinitionRepository().LoadFromFile(enginePath);
            _airframeRepo = new JsonAirframeDefinitionRepository().LoadFromFile(airframePath);
            // Definitions are ordered by DisplayName with the default string comparer, giving the
            // UI a stable alphabetical list.
            _engineDefinitions = _engineRepo.GetAll().OrderBy(x => x.DisplayName).ToList();
            _airframeDefinitions = _airframeRepo.GetAll().OrderBy(x => x.DisplayName).ToList();
            // Either list being empty is fatal: the exception reaches TryInitialize's catch, even
            // though the repositories have already been assigned.
            if (_engineDefinitions.Count == 0 || _airframeDefinitions.Count == 0)
            {
                throw new InvalidOperationException("No engine/airframe definitions found.");
            }

            string campaignPath = ResolveHistoricalCampaignPath();
            // Unlike missing definitions, a campaign that fails to load is not fatal. The campaign
            // is set to null, the reason goes into `_campaignActionMessage`, and initialization
            // continues.
            if (new HistoricalCampaignJsonRepository().TryLoadFromFile(campaignPath, out HistoricalCampaignService loadedCampaign, out string campaignError))
            {
                _historicalCampaign = loadedCampaign;
                Debug.Log($"[Campaign] Loaded {_historicalCampaign.ScheduledEvents.Count} scheduled events " +
                          $"({_historicalCampaign.AllEvents.Count} definitions) from {campaignPath}.");
                for (int i = 0; i < _historicalCampaign.LoadWarnings.Count; i++)
                {
                    Debug.LogWarning("[Campaign] " + _historicalCampaign.LoadWarnings[i]);
                }
            }
            else
            {
                _historicalCampaign = null;
                _campaignActionMessage = "Historical campaign disabled: " + campaignError;
                Debug.LogError("[Campaign] " + _campaignActionMessage);
            }

            // The lambda reads `_currentDate` each time it is called rather than capturing the
            // date at construction, so technology modifiers follow the simulation date without
            // rebuilding the builders.
            _historicalCampaignTechnologyModifierSource = new HistoricalCampaignRuntimeTechnologyModifierSource(
                _historicalCampaignTechnologyProgression,
                () => _currentDate);

            // Both builders share `_atmosphereModel` and the same modifier source, and they must
            // exist before the factory that composes them.
            _engineBuilder = new EngineBuilder(
                new EngineCalculator(),
                _atmosphereModel,
                _historicalCampaignTechnologyModifierSource);
            _airframeBuilder = new AirframeBuilder(
                new AirframeCalculator(_aerodynamicsCalculator, _atmosphereModel),
                _historicalCampaignTechnologyModifierSource);
            // The factory combines both builders with performance and development-cost calculators
            // and the two repositories loaded above.
            _aircraftFactory = new AircraftFactory(
                _engineBuilder,
                _airframeBuilder,
                new AircraftPerformanceCalculator(_atmosphereModel, _aerodynamicsCalculator),
                new DevelopmentCostCalculator(),
                _engineRepo,
                _airframeRepo);
            EnsureAircraftPictureOptionsLoaded();
        }
    }
}
