/*
 * Handles the display options, the intro and bankruptcy screens, starting a new game, and saving
 * and loading a running game. Saving works in two steps: CreateSavePayload copies the runner's
 * fields and each subsystem's snapshot into a RunnerGameSavePayload. The manual and autosave paths
 * then serialize that payload to JSON with _saveJsonSettings and pass it to _savePersistence,
 * under a slot name built from the current date and company name. Loading runs in a fixed order:
 * deserialize, validate, reset the runtime, then call LoadGameState. Display choices are written
 * to PlayerPrefs when applied and read back, clamped, by ApplySavedDisplaySettings. The outcome of
 * each action is reported through _optionsActionMessage or _saveActionMessage, and
 * SaveAndExitToMainMenu reads that message back to decide whether to leave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Campaign;
using GalviVo.Core.Simulation;
using GalviVo.Game.Save;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Both selection indices are clamped before use, so a stale selection past the end of the
        /// list still picks a real entry; for example, index 7 with five options becomes 4.
        /// PlayerPrefs are only written after Screen.SetResolution returns without throwing. The
        /// clamped indices are then stored back so the menu shows what was requested.
        /// </summary>
        private void ApplySelectedDisplaySettings()
        {
            // With an empty list there is no valid index for the clamp below to produce, so the
            // method reports the problem and stops.
            if (_availableResolutionOptions.Count == 0)
            {
                _optionsActionMessage = "No resolution options are available.";
                return;
            }

            int resolutionIndex = Mathf.Clamp(_selectedResolutionOptionIndex, 0, _availableResolutionOptions.Count - 1);
            ResolutionOption resolution = _availableResolutionOptions[resolutionIndex];
            int displayModeIndex = Mathf.Clamp(_selectedDisplayModeIndex, 0, DisplayModeLabels.Length - 1);
            FullScreenMode targetMode = ResolveFullScreenMode(displayModeIndex);

            try
            {
                Screen.SetResolution(resolution.Width, resolution.Height, targetMode);
                // The stored value is the menu's display mode index, not the FullScreenMode value.
                // ApplySavedDisplaySettings reads the same three keys back and turns the index
                // into a mode through ResolveFullScreenMode.
                PlayerPrefs.SetInt(DisplayModePreferenceKey, displayModeIndex);
                PlayerPrefs.SetInt(DisplayWidthPreferenceKey, resolution.Width);
                PlayerPrefs.SetInt(DisplayHeightPreferenceKey, resolution.Height);
                PlayerPrefs.Save();

                // The message says "Requested" because SetResolution only asks for the change; the
                // menu text is built from the chosen option, not from the resolution that actually
                // results.
                _optionsActionMessage = "Requested display: " + resolution.Label + " | " + DisplayModeLabels[displayModeIndex];
                _selectedResolutionOptionIndex = resolutionIndex;
                _selectedDisplayModeIndex = displayModeIndex;
            }
            catch (Exception ex)
            {
                // On failure the selection indices keep their previous values and nothing new is
                // persisted, although some PlayerPrefs writes may already have happened if the
                // exception came after SetResolution.
                _optionsActionMessage = "Display change failed: " + ex.Message;
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// The selection is first taken from the actual current screen mode. This means the options
        /// menu shows the right mode even when there are no saved preferences, and also in batch
        /// mode, where the method returns before touching the display.
        /// </summary>
        private void ApplySavedDisplaySettings()
        {
            _selectedDisplayModeIndex = GetDisplayModeIndex(Screen.fullScreenMode);
            if (Application.isBatchMode || !PlayerPrefs.HasKey(DisplayModePreferenceKey))
            {
                return;
            }

            // The stored index is clamped to the label range. This is needed because PlayerPrefs
            // can hold any integer, and the result is used directly as a mode index.
            int savedDisplayModeIndex = Mathf.Clamp(PlayerPrefs.GetInt(DisplayModePreferenceKey, _selectedDisplayModeIndex), 0, DisplayModeLabels.Length - 1);
            // The upper bounds are raised to at least 640x480 because Math.Clamp throws when its
            // minimum exceeds its maximum. For example, on a 1920x1080 display a saved width of
            // 2560 becomes 1920, and a saved width of 300 becomes 640.
            int maxAvailableWidth = Math.Max(Screen.currentResolution.width, 640);
            int maxAvailableHeight = Math.Max(Screen.currentResolution.height, 480);
            // If the width or height key is missing, the current window size is used as the
            // default value and then clamped the same way.
            int savedWidth = Math.Clamp(PlayerPrefs.GetInt(DisplayWidthPreferenceKey, Screen.width), 640, maxAvailableWidth);
            int savedHeight = Math.Clamp(PlayerPrefs.GetInt(DisplayHeightPreferenceKey, Screen.height), 480, maxAvailableHeight);

            try
            {
                Screen.SetResolution(savedWidth, savedHeight, ResolveFullScreenMode(savedDisplayModeIndex));
                // The selected mode is only replaced once the saved resolution has been requested
                // without an exception. On failure the mode read from the screen stays selected
                // and only a warning is logged.
                _selectedDisplayModeIndex = savedDisplayModeIndex;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Options] Saved display settings could not be applied: " + ex.Message);
            }
        }

        private static int GetDisplayModeIndex(FullScreenMode fullScreenMode)
        {
#pragma warning disable CS0618
            return fullScreenMode == FullScreenMode.FullScreenWindow || fullScreenMode == FullScreenMode.ExclusiveFullScreen ? FullScreenDisplayModeIndex : WindowedDisplayModeIndex;
#pragma warning restore CS0618
        }

        /// <summary>
        /// This is not an exact inverse of GetDisplayModeIndex. ExclusiveFullScreen maps to the
        /// full-screen index, which resolves back to FullScreenWindow, and any index other than the
        /// full-screen one yields Windowed.
        /// </summary>
        private static FullScreenMode ResolveFullScreenMode(int displayModeIndex)
        {
            return displayModeIndex == FullScreenDisplayModeIndex
                ? FullScreenMode.FullScreenWindow
                : FullScreenMode.Windowed;
        }

        /// <summary>
        /// The texture is scaled to cover the whole area: the larger of the two axis ratios is
        /// used, so one axis fits exactly and the other overflows evenly on both sides. For
        /// example, a 1024x1024 texture on a 1920x1080 area gets scale 1.875, is drawn at
        /// 1920x1920, and is offset to y = -420.
        /// </summary>
        private void DrawIntroBackground(Vector2 virtualScreenSize)
        {
            Rect background = new Rect(0f, 0f, virtualScreenSize.x, virtualScreenSize.y);
            if (_introBackgroundTexture != null)
            {
                // A zero-sized texture is treated as 1 pixel on that axis so that the scale
                // divisions below cannot divide by zero.
                float textureWidth = _introBackgroundTexture.width > 0 ? _introBackgroundTexture.width : 1f;
                float textureHeight = _introBackgroundTexture.height > 0 ? _introBackgroundTexture.height : 1f;
                float scale = Mathf.Max(background.width / textureWidth, background.height / textureHeight);
                float drawWidth = textureWidth * scale;
                float drawHeight = textureHeight * scale;
                Rect imageRect = new Rect(
                    background.x + (background.width - drawWidth) * 0.5f,
                    background.y + (background.height - drawHeight) * 0.5f,
                    drawWidth,
                    drawHeight);
                GUI.DrawTexture(imageRect, _introBackgroundTexture, ScaleMode.StretchToFill);
            }
            else
            {
                DrawRect(background, new Color(0.11f, 0.14f, 0.18f, 1f));
            }

            // This translucent black layer is drawn in both branches, so the texture and the flat
            // fallback colour are dimmed by the same amount under the menu.
            DrawRect(background, new Color(0f, 0f, 0f, 0.44f));
        }

        /// <summary>
        /// Draws the end-of-run summary on top of the intro background. The panel is at most
        /// 720x560 and shrinks on small screens to keep a 40-unit margin on each side. BeginArea
        /// and BeginVertical must each be matched by their End calls within this method, or the
        /// GUILayout stack is left unbalanced.
        /// </summary>
        private void DrawBankruptcyScreen(Vector2 virtualScreenSize)
        {
            DrawIntroBackground(virtualScreenSize);
            float panelWidth = Mathf.Min(720f, virtualScreenSize.x - 80f);
            float panelHeight = Mathf.Min(560f, virtualScreenSize.y - 80f);
            Rect panel = new Rect((virtualScreenSize.x - panelWidth) * 0.5f, (virtualScreenSize.y - panelHeight) * 0.5f, panelWidth, panelHeight);
            DrawRect(panel, new Color(0.04f, 0.07f, 0.11f, 0.96f));
            GUILayout.BeginArea(panel, GUI.skin.box);
            GUILayout.Space(28f);
            GUIStyle style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 34, fontStyle = FontStyle.Bold };
            GUILayout.Label("BANKROT...", style, GUILayout.Height(58f));
            GUILayout.Label(_playerCompanyName + " can no longer meet its financial obligations.", new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 18 }, GUILayout.Height(38f));
            GUILayout.Space(22f);
            GUILayout.BeginVertical(GUI.skin.box);
            DrawMetric("Company Lifetime", FormatRunDuration(_elapsedMonths));
            DrawMetric("Aircraft Types Developed", _companyRunStatistics.DevelopedAircraftTypes, "0");
            DrawMetric("variants developet", _companyRunStatistics.TotalAircraftVariants, "0");
            DrawMetric("Aircraft Produced", _companyRunStatistics.TotalAircraftProduced, "0");
            DrawMetric("Aircraft Sold", _companyRunStatistics.TotalAircraftSold, "0");
            // When no accounting system exists, the final cash is shown as zero rather than
            // failing.
            DrawMetric("Final Cash", _accountingSystem?.Cash ?? 0d, "0.00");
            GUILayout.EndVertical();
            if (!string.IsNullOrWhiteSpace(_saveActionMessage))
            {
                GUILayout.Space(12f);
                GUILayout.Label(_saveActionMessage, new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter });
            }
            GUILayout.FlexibleSpace();
            // The return button only switches screens; game state is replaced the next time a new
            // game is started or a save is loaded.
            if (GUILayout.Button("Return to Main Menu", GUILayout.Height(38f))) { _runtimeScreen = RuntimeScreen.Intro; }
            GUILayout.Space(18f);
            GUILayout.EndArea();
        }

        /// <summary>
        /// Negative month counts are treated as zero. For example, 27 months gives "2 year(s), 3
        /// month(s) (27 months total)", with each number formatted through FormatUiInteger.
        /// </summary>
        private static string FormatRunDuration(int elapsedMonths)
        {
            int safeMonths = Math.Max(elapsedMonths, 0);
            int years = safeMonths / 12;
            int months = safeMonths % 12;
            return FormatUiInteger(years) + " year(s), " + FormatUiInteger(months) + " month(s) (" + FormatUiInteger(safeMonths) + " months total)";
        }

        private void StartNewGameFromMenu()
        {
            // The parameterless overload always starts at SimulationDate.GalviVoStart with the
            // historical campaign message.
            StartNewGameFromMenu(SimulationDate.GalviVoStart, "Historical campaign started.");
        }

        private void StartNewGameFromMenu(SimulationDate startDate, string message)
        {
            // If initialization does not succeed, the method returns silently, so the screen and
            // the save message stay as they were.
            TryInitialize();
            if (!_initialized)
            {
                return;
            }

            // The runtime is reset before switching to gameplay. The government contract notebook
            // is only opened afterwards, so the check below sees the active contract of the
            // freshly reset board.
            ResetRuntimeStateForNewGame(startDate);
            _runtimeScreen = RuntimeScreen.Gameplay;

            if (_governmentContractBoard?.ActiveContract != null)
            {
                OpenGovernmentContractNotebookWindow();
            }

            _saveActionMessage = message;
            Debug.Log("[Save] " + message);
        }

        /// <summary>
        /// Every path assigns _saveActionMessage, and failures always begin with "Save failed:".
        /// SaveAndExitToMainMenu depends on that exact prefix. The slot name and the elapsed months
        /// are passed to the persistence layer alongside the JSON, and the returned entry supplies
        /// the name and timestamp shown to the player.
        /// </summary>
        private void CreateManualSave()
        {
            if (_savePersistence == null)
            {
                _saveActionMessage = "Save failed: save system not initialized.";
                return;
            }

            try
            {
                RunnerGameSavePayload payload = CreateSavePayload();
                string payloadJson = JsonConvert.SerializeObject(payload, Formatting.None, _saveJsonSettings);
                string slotName = BuildSaveSlotName();
                GameSaveSlotEntry entry = _savePersistence.CreateManualSave(slotName, _elapsedMonths, _playerCompanyName, payloadJson);
                _saveActionMessage = "Saved: " + entry.SlotName + " (Created: " + entry.CreatedAtIso + ")";
                Debug.Log("[Save] Manual save created: " + entry.Id);
            }
            catch (Exception ex)
            {
                _saveActionMessage = "Save failed: " + ex.Message;
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Leaves for the main menu only when a save appears to have been written. That is judged
        /// from the message CreateManualSave leaves behind, so this method is tied to that method's
        /// message wording.
        /// </summary>
        private void SaveAndExitToMainMenu()
        {
            string previousSaveMessage = _saveActionMessage;
            CreateManualSave();
            // CreateManualSave sets the message on every path, so there is always a value here to
            // test. An ordinal prefix check catches both the missing-persistence case and the
            // exception case.
            if (_saveActionMessage.StartsWith("Save failed:", StringComparison.Ordinal))
            {
                return;
            }

            // A non-blank message identical to the one shown before the call is taken to mean that
            // no new save was recorded, so the player stays in the game. A success normally
            // changes the text, because it includes the slot name and creation time.
            if (string.Equals(_saveActionMessage, previousSaveMessage, StringComparison.Ordinal) &&
                !string.IsNullOrWhiteSpace(previousSaveMessage))
            {
                return;
            }

            // Gameplay-only dialogs are closed on the way out so they do not reappear over the
            // menu.
            _runtimeScreen = RuntimeScreen.Intro;
            _showFirstDesignApprovalDialog = false;
            CloseGovernmentContractNotebookWindow();
        }

        /// <summary>
        /// Unlike a manual save, failures here are only logged. _saveActionMessage keeps its
        /// previous text, and nothing is reported when the save system is missing.
        /// AutosaveRetentionCount is handed to the persistence layer along with the payload.
        /// </summary>
        private void CreateAutosave()
        {
            if (_savePersistence == null)
            {
                return;
            }

            try
            {
                RunnerGameSavePayload payload = CreateSavePayload();
                string payloadJson = JsonConvert.SerializeObject(payload, Formatting.None, _saveJsonSettings);
                string slotName = BuildSaveSlotName();
                GameSaveSlotEntry entry = _savePersistence.CreateAutosave(slotName, _elapsedMonths, _playerCompanyName, payloadJson, AutosaveRetentionCount);
                _saveActionMessage = "Autosave: " + entry.SlotName + " (Created: " + entry.CreatedAtIso + ")";
                Debug.Log("[Save] Autosave created: " + entry.Id);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        private void MaybeCreateAutosave()
        {
            // Month zero is skipped, so no autosave is written at the very start of a campaign,
            // even though zero is divisible by any interval.
            if (_elapsedMonths <= 0)
            {
                return;
            }

            // An autosave is written only on exact multiples of the interval. For example, with a
            // 12-month interval, months 12, 24 and 36 save and month 13 does not.
            if ((_elapsedMonths % AutosaveIntervalMonths) != 0)
            {
                return;
            }

            CreateAutosave();
        }

        private string BuildSaveSlotName()
        {
            // A blank company name falls back to "Player Company", and a non-blank one is trimmed.
            // The slot name is then the formatted current date, " - ", and the company name.
            string companyName = string.IsNullOrWhiteSpace(_playerCompanyName) ? "Player Company" : _playerCompanyName.Trim();
            return FormatSimulationDate(_currentDate) + " - " + companyName;
        }

        private void ContinueLastPlayedSave()
        {
            // A null entry is rejected even when TryGetContinueSave reports success, so
            // LoadFromSaveEntry is never given null.
            if (!TryGetContinueSave(out GameSaveSlotEntry entry) || entry == null)
            {
                _saveActionMessage = "Continue failed: no save available.";
                return;
            }

            LoadFromSaveEntry(entry);
        }

        /// <summary>
        /// Every check on the payload runs before ResetRuntimeStateForNewGame. A corrupt or
        /// incompatible save therefore fails with "Load failed:" and the current game is left
        /// untouched. An exception thrown by LoadGameState itself comes after the reset, so the
        /// runtime then holds whatever the reset and the partial load produced.
        /// </summary>
        private void LoadFromSaveEntry(GameSaveSlotEntry entry)
        {
            try
            {
                // Initialization is attempted here as well, because loading from the main menu can
                // happen before any new game has been started.
                TryInitialize();
                if (!_initialized)
                {
                    return;
                }

                // Deserialization can yield null, for example for the JSON text null. That case is
                // turned into an exception so it reaches the catch block with a readable message.
                RunnerGameSavePayload payload = JsonConvert.DeserializeObject<RunnerGameSavePayload>(entry.PayloadJson, _saveJsonSettings);
                if (payload == null)
                {
                    throw new InvalidDataException("Save payload is empty.");
                }

                ValidateSavePayloadVersion(payload.Version);
                ValidateTechnologySaveData(payload);
                ValidateCurrentWorkflowSave(payload);
                // Clears the runtime state with no start date. LoadGameState then fills the date
                // and every other value from the payload.
                ResetRuntimeStateForNewGame(null);
                LoadGameState(payload);
                // The entry is only marked as last played after the state has loaded, so Continue
                // never points at a save that just failed. The null-conditional call skips this
                // when persistence is absent.
                _savePersistence?.MarkAsLastPlayed(entry.Id);
                // A bankrupt save opens directly on the bankruptcy screen, and gameplay windows
                // are closed so they do not show over it.
                _runtimeScreen = _isBankrupt ? RuntimeScreen.Bankruptcy : RuntimeScreen.Gameplay;
                if (_isBankrupt)
                {
                    CloseWindowsForBankruptcy();
                }

                _saveActionMessage = "Loaded: " + entry.SlotName + " (Created: " + entry.CreatedAtIso + ")";
                Debug.Log("[Save] Loaded save: " + entry.Id);
            }
            catch (Exception ex)
            {
                _saveActionMessage = "Load failed: " + ex.Message;
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Builds a complete save from the runner's current fields and subsystem snapshots. The
        /// research modifier and warehouse exclusion lists are sorted by ordinal key, so repeated
        /// saves of the same state list them in the same order. The other dictionaries are written
        /// in their enumeration order. The method also updates the inventory journal's month index
        /// as it runs.
        /// </summary>
        private RunnerGameSavePayload CreateSavePayload()
        {
            // CompanySubTab is always written as 0 and NavigationModelVersion as 1. The pending
            // proposal dialog is always saved as hidden, keeping only its window rectangle. The
            // wing shape and normalized wing profile come from _baseAirframeParameters, not from
            // separate type fields.
            RunnerGameSavePayload payload = new RunnerGameSavePayload
            {
                Version = SavePayloadVersion,
                PlayerCompanyName = _playerCompanyName,
                IsBankrupt = _isBankrupt,
                ElapsedMonths = _elapsedMonths,
                CurrentYear = _currentDate.Year,
                CurrentMonth = _currentDate.Month,
                Tab = _tab,
                CompanySubTab = 0,
                NavigationModelVersion = 1,
                FinanceAssetTab = _financeAssetTab,
                FinanceSubTab = _financeSubTab,
                ResearchSubTab = _researchSubTab,
                MyMachinesSubTab = _myMachinesSubTab,
                SelectedEngineDefinitionIndex = _selectedEngineDefinitionIndex,
                SelectedAirframeDefinitionIndex = _selectedAirframeDefinitionIndex,
                SelectedSavedEngineIndex = _selectedSavedEngineIndex,
                SelectedSavedFamilyIndex = _selectedSavedFamilyIndex,
                SelectedSavedAircraftDesignIndex = _selectedSavedAircraftDesignIndex,
                LockedEngineCount = _lockedEngineCount,
                EngineDesignerFamily = _engineDesignerFamily,
                FamilyAllowedEngineFamily = _familyAllowedEngineFamily,
                SelectedPistonArrangement = _selectedPistonArrangement,
                SelectedJetTurbineType = _selectedJetTurbineType,
                LockedStructure = _lockedStructure,
                LockedMaterial = _lockedMaterial,
                FamilyConstructionStandard = _familyConstructionStandard,
                SelectedAircraftCategory = _selectedAircraftCategory,
                EngineDesignName = _engineDesignName,
                AircraftDesignName = _aircraftDesignName,
                FamilyName = _familyName,
                TypeName = _typeName,
                SelectedAircraftPictureId = _selectedAircraftPictureId,
                TypeCrewCount = _typeCrewCount,
                TypeTailType = _typeTailType,
                TypeWingShape = _baseAirframeParameters.WingShape,
                TypeWingProfile = NormalizeFamilyWingProfile(_baseAirframeParameters.WingProfile),
                TypeWingAreaSquareMeters = _typeWingAreaSquareMeters,
                TypePayloadLimitEnabled = _typePayloadLimitEnabled,
                TypePayloadLimitKilograms = _typePayloadLimitKilograms,
                TypeFlapType = _typeFlapType,
                TypeHasLeadingEdgeFlaps = _typeHasLeadingEdgeFlaps,
                TypeHasBackupSystems = _typeHasBackupSystems,
                TypeLandingGearType = _typeLandingGearType,
                TypeRunwayType = _typeRunwayType,
                TypeCowling = _typeCowling,
                TypeAerodynamicCleanlinessPercent = _typeAerodynamicCleanlinessPercent,
                TypeFuelLiters = _typeFuelLiters,
                TypePrecisionEngineeringLevel = _typePrecisionEngineeringLevel,
                TypeConstructionDurabilityLevel = _typeConstructionDurabilityLevel,
                TypeServiceIntervalHours = _typeServiceIntervalHours,
                TypePropellerPitch = _typePropellerPitch,
                TypePropellerBladeCount = _typePropellerBladeCount,
                TypeNavigationEquipment = _typeNavigationEquipment,
                TypeHasPassengerCabin = _typeHasPassengerCabin,
                TypeHasCargoSpace = _typeHasCargoSpace,
                TypeWeaponPayloadKilograms = _typeWeaponPayloadKilograms,
                TypeHasSpecialEquipment = _typeHasSpecialEquipment,
                TypeHasCombatEquipment = _typeHasCombatEquipment,
                ContractDeliverabilityFilter = _contractDeliverabilityFilter,
                ContractDeliveryStatusFilter = _contractDeliveryStatusFilter,
                ContractRequestedCategoryFilterEnabled = _contractRequestedCategoryFilterEnabled,
                ContractRequestedCategoryFilter = _contractRequestedCategoryFilter,
                ContractQuantityFilterMin = _contractQuantityFilterMin,
                ContractQuantityFilterMax = _contractQuantityFilterMax,
                DisablePendingProposalAdvancePrompt = _disablePendingProposalAdvancePrompt,
                GovernmentContractNotebookState = CreateGovernmentNotebookWindowSaveState(_governmentContractNotebookState),
                DemandNotebookStates = CreateDemandNotebookSaveStates(),
                PastOrdersWindowState = CreatePopupWindowSaveState(_showPastOrdersWindow, _pastOrdersWindowRect),
                PendingProposalDialogState = CreatePopupWindowSaveState(false, _pendingProposalAdvanceDialogRect),
                HistoricalCampaignPopupState = _historicalCampaignPopupWindow.CaptureLayoutState(),
                FiredHistoricalCampaignEventIds = _historicalCampaignState.CreateSnapshot().ToList(),
                HistoricalCampaignArchiveEntries = _historicalCampaignArchive
                    .Select(entry => new HistoricalCampaignArchiveEntry { Title = entry.Title, Year = entry.Year, Month = entry.Month })
                    .ToList(),
                EngineParameters = _engineParameters.Clone(),
                BaseAirframeParameters = _baseAirframeParameters.Clone()
            };

            // Each engine's definition is stored by its Id only. VersionDevelopmentBaselineYear is
            // set only for version developments, where it repeats the development start year; for
            // all other engines it is null.
            for (int index = 0; index < _savedEngines.Count; index++)
            {
                SavedEngineDesign engine = _savedEngines[index];
                payload.SavedEngines.Add(new SavedEngineDesignState
                {
                    Name = engine.Name,
                    ResearchId = engine.ResearchId,
                    EngineDefinitionId = engine.Definition.Id,
                    Parameters = engine.Parameters.Clone(),
                    DevelopmentStartedYear = engine.DevelopmentStartedYear,
                    VariantDevelopmentStartedYear = engine.VariantDevelopmentStartedYear,
                    VersionDevelopmentBaselineYear = engine.IsVersionDevelopment ? engine.DevelopmentStartedYear : (int?)null,
                    SourceResearchId = engine.SourceResearchId,
                    ApprovedYear = engine.ApprovedYear,
                    FrozenYear = engine.FrozenYear,
                    FrozenMonth = engine.FrozenMonth
                });
            }

            // Families are copied field by field, one state entry per saved family, in list order,
            // so the saved indices line up with SelectedSavedFamilyIndex above.
            for (int index = 0; index < _savedFamilies.Count; index++)
            {
                SavedFamilyDesign family = _savedFamilies[index];
                payload.SavedFamilies.Add(new SavedFamilyDesignState
                {
                    Name = family.Name,
                    FamilyId = family.FamilyId,
                    LockedEngineCount = family.LockedEngineCount,
                    EngineLayout = family.EngineLayout,
                    LockedStructureType = family.LockedStructureType,
                    LockedMaterialType = family.LockedMaterialType,
                    WingAreaSquareMeters = family.WingAreaSquareMeters,
                    WingAspectRatio = family.WingAspectRatio,
                    WingPosition = family.WingPosition,
                    WingShape = family.WingShape,
                    WingProfile = family.WingProfile,
                    UseModularWingProfile = family.UseModularWingProfile,
                    WingDesignSpeedKph = family.WingDesignSpeedKph,
                    WingPayloadAgility = family.WingPayloadAgility,
                    WingProfileEfficiency = family.WingProfileEfficiency,
                    AllowedEngineFamily = family.AllowedEngineFamily,
                    ConstructionStandard = family.ConstructionStandard,
                    TechnologySnapshot = family.TechnologySnapshot,
                    ReferenceFamilyDefinition = family.ReferenceFamilyDefinition,
                    ReferenceTypeDefinition = family.ReferenceTypeDefinition
                });
            }

            // Each design's catalog item is flattened into the id, display name and the family and
            // type definitions. As with engines, the type version baseline year is filled only for
            // type version developments.
            for (int index = 0; index < _savedAircraftDesigns.Count; index++)
            {
                SavedAircraftDesign design = _savedAircraftDesigns[index];
                payload.SavedAircraftDesigns.Add(new SavedAircraftDesignState
                {
                    Name = design.Name,
                    EngineResearchId = design.EngineResearchId,
                    FamilyResearchId = design.FamilyResearchId,
                    TypeResearchId = design.TypeResearchId,
                    DesignId = design.CatalogItem.DesignId,
                    DisplayName = design.CatalogItem.DisplayName,
                    FamilyDefinition = design.CatalogItem.Aircraft.FamilyDefinition,
                    TypeDefinition = design.CatalogItem.Aircraft.TypeDefinition,
                    DevelopmentStartedYear = design.DevelopmentStartedYear,
                    VariantDevelopmentStartedYear = design.VariantDevelopmentStartedYear,
                    TypeVersionDevelopmentBaselineYear = design.IsTypeVersionDevelopment ? design.DevelopmentStartedYear : (int?)null,
                    SourceTypeResearchId = design.SourceTypeResearchId,
                    AircraftPictureId = design.AircraftPictureId,
                    ApprovedYear = design.ApprovedYear,
                    FrozenYear = design.FrozenYear,
                    FrozenMonth = design.FrozenMonth,
                    IsDecommissioned = design.IsDecommissioned
                });
            }

            // Each modifier's three point totals are written under its research id, sorted by
            // ordinal key.
            foreach (KeyValuePair<string, TypeResearchModifierPoints> modifier in _researchModifiersByResearchId.OrderBy(item => item.Key, StringComparer.Ordinal))
            {
                payload.ResearchModifiersByResearchId.Add(new ResearchModifierStateEntry
                {
                    ResearchId = modifier.Key,
                    ReliabilityPoints = modifier.Value.ReliabilityPoints,
                    ProductionOptimizationPoints = modifier.Value.ProductionOptimizationPoints,
                    FastDevelopmentPoints = modifier.Value.FastDevelopmentPoints
                });
            }

            // Contract-to-design selections are copied unsorted, one entry per dictionary pair.
            foreach (KeyValuePair<string, string> selection in _selectedWarehouseDesignByContractId)
            {
                payload.SelectedWarehouseDesignByContractId.Add(new StringStringStateEntry
                {
                    Key = selection.Key,
                    Value = selection.Value
                });
            }

            // Contracts with a blank id or an empty set are left out. Design ids are filtered,
            // de-duplicated and sorted ordinally; for example, {"b", "a", " "} is saved as ["a",
            // "b"].
            foreach (KeyValuePair<string, HashSet<string>> exclusion in _excludedWarehouseDesignByContractId.OrderBy(item => item.Key, StringComparer.Ordinal))
            {
                if (string.IsNullOrWhiteSpace(exclusion.Key) || exclusion.Value.Count == 0)
                {
                    continue;
                }

                payload.ExcludedWarehouseDesignByContractId.Add(new ContractExcludedWarehouseDesignStateEntry
                {
                    ContractId = exclusion.Key,
                    DesignIds = exclusion.Value
                        .Where(designId => !string.IsNullOrWhiteSpace(designId))
                        .Distinct(StringComparer.Ordinal)
                        .OrderBy(designId => designId, StringComparer.Ordinal)
                        .ToList()
                });
            }

            // Delivered contract profits are copied unsorted, one key and value per entry.
            foreach (KeyValuePair<string, double> profit in _deliveredContractProfitById)
            {
                payload.DeliveredContractProfitById.Add(new StringDoubleStateEntry
                {
                    Key = profit.Key,
                    Value = profit.Value
                });
            }

            // Sold units per design are written as their own list next to the machine statistics
            // snapshot, so the payload holds both.
            payload.MachineStatisticsSnapshot = _machineStatistics.CreateSnapshot();
            foreach (KeyValuePair<string, int> soldUnits in _machineStatistics.SoldAircraftUnitsByDesignId)
            {
                payload.SoldAircraftUnitsByDesignId.Add(new StringIntStateEntry
                {
                    Key = soldUnits.Key,
                    Value = soldUnits.Value
                });
            }
            // Snapshots from the contract boards, research board, factory and accounting system
            // are only taken when those objects exist. Otherwise the payload keeps whatever
            // defaults its properties have.
            if (_contractBoard != null)
            {
                payload.ContractBoardSnapshot = _contractBoard.CreateSnapshot();
            }

            if (_governmentContractBoard != null)
            {
                payload.GovernmentContractBoardSnapshot = _governmentContractBoard.CreateSnapshot();
            }
            if (_researchBoard != null)
            {
                payload.ResearchBoardSnapshot = _researchBoard.CreateSnapshot();
            }
            // RefreshPartsGroups runs before the factory and parts-group snapshots below, so it
            // must stay ahead of them.
            RefreshPartsGroups();
            if (_productionFactory != null)
            {
                payload.FactoryStateSnapshot = _productionFactory.CreateSnapshot();
            }
            if (_accountingSystem != null)
            {
                payload.AccountingSnapshot = _accountingSystem.CreateSnapshot();
            }
            // These subsystems are used without null checks, unlike the boards above, so they must
            // already exist whenever a save is created.
            payload.LoanPortfolioSnapshot = _loanPortfolio.CreateSnapshot();
            payload.HeadquartersSnapshot = _headquarters.CreateSnapshot();
            payload.CompanyRunStatisticsSnapshot = _companyRunStatistics.CreateSnapshot();
            payload.ReputationSnapshot = _reputation.CreateSnapshot();
            payload.FleetSnapshot = _fleet.CreateSnapshot();
            payload.MaintenanceFinancialSnapshot = _maintenanceFinance.CreateSnapshot();
            payload.MonthlyCompletionSummary = _monthlyCompletions.CreateSnapshot();
            payload.EngineManufacturingSnapshot = _engineManufacturing.CreateSnapshot();
            // The journal's month index is set on the live journal, not on the payload. Saving
            // therefore changes runtime state, so that the snapshot records the current month.
            _inventoryJournal.MonthIndex = _elapsedMonths;
            payload.InventoryJournalSnapshot = _inventoryJournal.CreateSnapshot();
            payload.EnginePartsGroups = _enginePartsGroups.CreateSnapshot();
            payload.AirframePartsGroups = _airframePartsGroups.CreateSnapshot();
            payload.SeparateEngineProduction = _separateEngineProduction;
            // Spare-part stock targets are written as a new dictionary with an ordinal key
            // comparer.
            payload.AirframeSparePartStockTargets = _airframeSparePartStockTargets.ToDictionary(t => t.Key, t => t.Value, StringComparer.Ordinal);
            // The fleet record start date is stored as separate year and month values, like the
            // current date at the top of the payload.
            payload.FleetRecordStartYear = _fleetRecordStartDate.Year;
            payload.FleetRecordStartMonth = _fleetRecordStartDate.Month;
            return payload;
        }
    }
}
