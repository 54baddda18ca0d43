/*
 * Resets all per-run game state for a new game and draws the intro, load-game and options menus
 * with Unity's immediate-mode GUI. A new game rebuilds designer selections and parameters,
 * contract boards, production, finance, fleet and campaign state. It then replays campaign events
 * up to the start month and processes one government-contract month at the start date. The menu
 * methods move between screens by assigning _runtimeScreen, and the options menu remembers which
 * screen opened it so Back can return there. The load menu depends on InitializeSaveSystem having
 * created _savePersistence. The resolution list is a fixed table filtered against the current
 * display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Save;
using GalviVo.Game.RuntimeData;
using GalviVo.Game.UI;
using GalviVo.Game.Audio;
using GalviVo.Game.GovernmentContracts;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds every piece of per-run state so a new game starts from fixed defaults;
        /// startDate defaults to SimulationDate.GalviVoStart when null, for both the fleet
        /// record start and the current date.
        /// </summary>
        private void ResetRuntimeStateForNewGame(SimulationDate? startDate = null)
        {
            _monthlyCompletions.RestoreSnapshot(null);
            _monthlyCompletionsRect = default;
            _monthlyCompletionsScroll = Vector2.zero;
            _selectedAircraftCategory = AircraftCategory.LightSportAndRecreational;
            // The steps below index _engineDefinitions with this value directly, so the lookup
            // must yield an in-range index and the definitions list must not be empty.
            _selectedEngineDefinitionIndex = FindIndexById(_engineDefinitions.Select(d => d.Id).ToArray(), _engineDefinitionId);
            _selectedAirframeDefinitionIndex = FindIndexById(_airframeDefinitions.Select(d => d.Id).ToArray(), _airframeDefinitionId);
            // The engine count is normalized before CreateDefaultAirframeParameters receives it,
            // so the base airframe is always built for a normalized count.
            _lockedEngineCount = NormalizeEngineCount(_defaultEngineCount);
            _lockedStructure = StructureType.Truss;
            _lockedMaterial = MaterialType.WoodFabric;
            _familyAllowedEngineFamily = AircraftAllowedEngineFamily.Propeller;
            // The engine selectors are synced from the chosen definition's engine type before
            // default engine parameters are built, and the base airframe parameters are assigned
            // before SyncTypeAirframeFromBase and RebuildEnginePreview run.
            SyncEngineSelectorsFromDefinition(_engineDefinitions[_selectedEngineDefinitionIndex].EngineType);
            _engineParameters = CreateDefaultEngineParameters(_engineDefinitions[_selectedEngineDefinitionIndex]);
            _baseAirframeParameters = CreateDefaultAirframeParameters(_lockedEngineCount);
            ResetPropulsionDesignerState();
            _selectedAircraftPictureId = ResolveValidAircraftPictureId(_selectedAircraftPictureId);
            SyncTypeAirframeFromBase();
            RebuildEnginePreview();
            // The modifier source exists only when a historical campaign is loaded. It reads the
            // date through a lambda, so it sees later changes to _currentDate rather than the
            // value at construction.
            _historicalCampaignContractModifierSource = _historicalCampaign == null
                ? null
                : new HistoricalCampaignRuntimeContractModifierSource(_historicalCampaign, _historicalCampaignState, () => _currentDate);
            // These lambdas capture fields, not values. _reputation and _headquarters are replaced
            // a few steps below, and the generator and evaluator read those new instances whenever
            // they are invoked. The fuel price is looked up for the current date, and the flag is
            // true only for non-jet engine types.
            _contractBoard = new ContractBoard(
                new ContractGenerator(6003901, null, _historicalCampaignContractModifierSource, () => _currentDate, () => _reputation.PriceMultiplier),
                new ContractEvaluator(
                    () => _currentDate.Year, () => _headquarters.CompanyQualityLevel,
                    (aircraft, requirements, nonDeliveryDays) => CreateCivilContractServiceOffer(aircraft, requirements, nonDeliveryDays),
                    aircraft => _aviationFuelMarket.Get(_currentDate, !IsJetFamily(aircraft.Engine.Definition.EngineType)).DollarsPerKilogram));
            _productionFactory = new AircraftProductionFactory();
            _engineManufacturing = new EngineManufacturingNetwork();
            _enginePartsGroups = new SparePartsGroupRegistry();
            _airframePartsGroups = new SparePartsGroupRegistry();
            _separateEngineProduction = true;
            _lastEngineManufacturingReport = null;
            // Engine supply is configured after the production factory and engine network have
            // been replaced, so it works on this run's instances.
            ConfigureAircraftEngineSupply();
            // The generator and the board share one random provider instance.
            var governmentRandomProvider = new SystemGovernmentContractRandomProvider();
            var governmentGenerator = new GovernmentContractGenerator(governmentRandomProvider, null, _historicalCampaignContractModifierSource, () => _reputation.PriceMultiplier);
            _governmentContractBoard = new GovernmentContractBoard(governmentGenerator, governmentRandomProvider, null, new GovernmentContractPricingService(() => _reputation.PriceMultiplier));
            // The gateway is bound to the newly created _productionFactory. Any later replacement
            // of that field would not reach the gateway.
            _governmentInventoryGateway = new FactoryGovernmentContractInventoryGateway(_productionFactory);
            _accountingSystem = new AccountingSystem(750000000.0);
            _loanPortfolio = new LoanPortfolio();
            _researchBoard = new ResearchBoard();
            _headquarters = new HeadquartersState();
            _companyRunStatistics = new CompanyRunStatistics();
            _reputation = new CompanyReputation();
            _fleet = new FleetRegistry(24581065331920718UL);
            _maintenanceFinance = new MaintenanceFinancialLedger();
            _airframeSparePartStockTargets.Clear();
            _lastFleetReport = null;
            _fleetRecordStartDate = startDate ?? SimulationDate.GalviVoStart;
            _selectedFleetDesignId = string.Empty;
            _selectedFleetEngineId = string.Empty;
            _fleetEquipmentTab = 0;
            _fleetActionMessage = string.Empty;
            _forecastCacheKey = string.Empty;
            _typeConstructionDurabilityLevel = 0;
            _typeServiceIntervalHours = 1000;
            _isBankrupt = false;
            _pendingEmergencyLoanOffer = null;
            _loanActionMessage = string.Empty;
            _loanPrepaymentInputs.Clear();
            _loanPrepaymentStrategies.Clear();
            _lastGeneratedContracts.Clear();
            _savedEngines.Clear();
            _savedFamilies.Clear();
            _savedAircraftDesigns.Clear();
            _researchModifiersByResearchId.Clear();
            _collapsedMyMachinesFamilyIds.Clear();
            _collapsedMyMachinesTypeIds.Clear();
            _expandedContractDiagnosticIds.Clear();
            _selectedWarehouseDesignByContractId.Clear();
            _excludedWarehouseDesignByContractId.Clear();
            _deliveredContractProfitById.Clear();
            _machineStatistics.Clear();
            _governmentDeliveryQuantityInputById.Clear();
            _factoryScrapQuantityInputByDesignId.Clear();
            // A value of -1 means no entry is selected in the saved engine, family and design
            // lists.
            _selectedSavedEngineIndex = -1;
            _selectedSavedFamilyIndex = -1;
            _selectedSavedAircraftDesignIndex = -1;
            _typeCompareEnabled = false;
            _typeCompareReferenceIndex = -1;
            _typeCompareTarget = TypeCompareTarget.SavedType;
            _typeCompareCategoryIndex = 0;
            _lastFactoryReport = null;
            _currentDate = startDate ?? SimulationDate.GalviVoStart;
            _elapsedMonths = 0;
            // Accrual accounting is enabled only after the date and month counter are reset, so it
            // is anchored at month 0 of the new start date. Moving this call above the date reset
            // would anchor it to the previous run's date.
            _accountingSystem.EnableAccrualAccounting(_elapsedMonths, _currentDate);
            // The journal is replaced before AttachInventoryJournal, so that call works on this
            // run's journal rather than the previous run's.
            _inventoryJournal = new InventoryJournal();
            AttachInventoryJournal();
            _showInventoryJournal = false;
            _showWarehouseHistory = false;
            _lastLoggedTechnologyModifierYear = int.MinValue;
            _tab = 0;
            _showHistoricalArchive = false;
            _financeSubTab = 0;
            ResetFinanceWorkspace();
            _researchSubTab = 0;
            _myMachinesSubTab = 0;
            _contractActionMessage = string.Empty;
            _governmentContractActionMessage = string.Empty;
            _governmentDeliveryActionMessage = string.Empty;
            // The campaign message is cleared only when a campaign is loaded. Otherwise it keeps
            // its current value.
            if (_historicalCampaign != null)
            {
                _campaignActionMessage = string.Empty;
            }

            _factoryActionMessage = string.Empty;
            _researchActionMessage = string.Empty;
            _saveActionMessage = string.Empty;
            _showPastOrdersWindow = false;
            _showGovernmentPastOrdersWindow = false;
            _leftScroll = Vector2.zero;
            _rightScroll = Vector2.zero;
            ResetFactoryPlannerView();
            _pastOrdersScroll = Vector2.zero;
            _governmentPastOrdersScroll = Vector2.zero;
            // The previous demand notebook window's GameObject is destroyed before the reference
            // is dropped, so the old window does not outlive the run. Unity performs the
            // destruction at the end of the frame.
            if (_demandNotebookWindow != null)
            {
                Destroy(_demandNotebookWindow.gameObject);
            }
            _demandNotebookWindow = null;
            _demandNotebookState = CreateDefaultDemandNotebookState();
            _pinnedDemandCategories.Clear();
            _selectedDemandNotebookCategory = null;
            _showPendingProposalAdvanceDialog = false;
            _showFirstDesignApprovalDialog = false;
            _disablePendingProposalAdvancePrompt = false;
            _contractDeliverabilityFilter = ContractDeliverabilityFilter.All;
            _contractDeliveryStatusFilter = ContractDeliveryStatusFilter.All;
            _contractRequestedCategoryFilterEnabled = false;
            _contractRequestedCategoryFilter = AircraftCategory.LightSportAndRecreational;
            _contractQuantityFilterMin = 5;
            _contractQuantityFilterMax = 500;
            _engineVersionDevelopment = null;
            _typeVersionDevelopment = null;
            _editingEngineResearchId = string.Empty;
            _editingFamilyResearchId = string.Empty;
            _editingTypeResearchId = string.Empty;
            // Fired-event ids are replaced before the replay, so the replay below starts from an
            // empty fired set. Category normalization runs only after the replay has marked the
            // events.
            _historicalCampaignState.ReplaceFiredEventIds(null);
            ApplyHistoricalCampaignEventsUpToCurrentDate();
            NormalizeSelectedAircraftCategoryForHistoricalCampaign();
            _historicalCampaignArchive.Clear();
            _historicalCampaignArchiveScroll = Vector2.zero;
            _historicalCampaignPopupWindow.Close();
            // _lastLoggedTechnologyModifierYear was reset to int.MinValue above, and that can
            // never equal a real year, so the first call after a reset always counts as a year
            // change.
            LogHistoricalCampaignTechnologyModifiersIfYearChanged();
            if (_governmentContractBoard != null)
            {
                // One government-contract month is processed at the start date. The event strings
                // are joined with single spaces, and an empty event list leaves the message
                // cleared.
                GovernmentContractMonthlyUpdate monthlyGovernmentContracts = _governmentContractBoard.ProcessMonth(_currentDate);
                if (monthlyGovernmentContracts.Events.Count > 0)
                {
                    _governmentContractActionMessage = string.Join(" ", monthlyGovernmentContracts.Events);
                }
            }
            ResetGovernmentContractNotebookWindow();
        }

        /// <summary>
        /// Marks as fired every scheduled event whose year-month key is at or before the current
        /// one, comparing month keys only and ignoring days. For example, with the current date in
        /// March 1950, an event scheduled for March 1950 is marked and one for April 1950 is not.
        /// This relies on CreateMonthKey producing keys that order chronologically.
        /// </summary>
        private void ApplyHistoricalCampaignEventsUpToCurrentDate()
        {
            if (_historicalCampaign == null)
            {
                return;
            }

            int currentMonthKey = HistoricalCampaignValidator.CreateMonthKey(_currentDate.Year, _currentDate.Month);
            IReadOnlyList<HistoricalCampaignEventDefinition> scheduledEvents = _historicalCampaign.ScheduledEvents;
            for (int index = 0; index < scheduledEvents.Count; index++)
            {
                HistoricalCampaignEventDefinition scheduledEvent = scheduledEvents[index];
                if (HistoricalCampaignValidator.CreateMonthKey(scheduledEvent.Year, scheduledEvent.Month) <= currentMonthKey)
                {
                    _historicalCampaignState.TryMarkFired(scheduledEvent.Id);
                }
            }
        }
        private void InitializeSaveSystem()
        {
            // The player-info folder layout is ensured before the save path is resolved from it.
            GalviVoRuntimePaths.EnsurePlayerInfoLayout();
            string saveFilePath = GalviVoRuntimePaths.GetSaveFilePath(SaveFileName);
            _savePersistence = new GameSavePersistenceService(saveFilePath, _saveJsonSettings);
            // Clearing the stored error lets the load menu call the persistence service again
            // instead of repeating an old failure.
            _saveStorageError = null;

            Debug.Log($"[RuntimeData] Player Info root: {GalviVoRuntimePaths.GetPlayerInfoRootPath()}");
            Debug.Log($"[Save] Using save file: {saveFilePath}");
        }
        private void LoadIntroBackgroundTexture()
        {
            // Resources.Load returns null for a missing asset. Each texture is only warned about,
            // and DrawIntroLogo checks for null before drawing.
            _introBackgroundTexture = Resources.Load<Texture2D>(IntroBackgroundResourcePath);

            if (_introBackgroundTexture == null)
            {
                Debug.LogWarning($"[Menu] Intro background not found in Resources at '{IntroBackgroundResourcePath}'.");
            }
            _introLogoTexture = Resources.Load<Texture2D>(IntroLogoResourcePath);

            if (_introLogoTexture == null)
            {
                Debug.LogWarning($"[Menu] Intro logo not found in Resources at '{IntroLogoResourcePath}'.");
            }
        }

        private void LoadBuildManifest()
        {
            _buildManifest = GalviVoBuildManifestService.LoadOrCreateRuntimeManifest();
        }
        private void DrawIntroScreen(Vector2 virtualScreenSize)
        {
            DrawModernIntroScreen(virtualScreenSize);
        }

        private void DrawBuildManifestSummary()
        {
            // The version comes from Application.version when it is not blank, then from the
            // manifest's GameVersion, then "0.0.0". For example, a blank Application.version with
            // a manifest GameVersion of "1.2" shows "v1.2".
            string version = !string.IsNullOrWhiteSpace(Application.version)
                ? Application.version
                : string.IsNullOrWhiteSpace(_buildManifest.GameVersion) ? "0.0.0" : _buildManifest.GameVersion;

            // The manifest's platform takes precedence, and the runtime platform is used only when
            // the manifest leaves it blank.
            string platform = string.IsNullOrWhiteSpace(_buildManifest.TargetPlatform)
                ? Application.platform.ToString()
                : _buildManifest.TargetPlatform;

            string summary =
                $"v{version}  •  {platform}  •  {FormatBuildManifestTimestamp(_buildManifest.BuildTimestampUtc)}";

            // The commit segment is appended only when the manifest has a non-blank value.
            if (!string.IsNullOrWhiteSpace(_buildManifest.GitCommit))
            {
                summary += $"  •  {_buildManifest.GitCommit}";
            }

            // The flexible spaces on both sides center the non-expanding label horizontally.
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(summary, ModernStyle("WT Muted Label"), GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        private void DrawIntroLogo(Vector2 virtualScreenSize, Rect panelRect)
        {
            if (_introLogoTexture == null)
            {
                return;
            }

            // Clamping each dimension to at least 1 keeps the aspect-ratio division from dividing
            // by zero.
            int logoWidth = Math.Max(_introLogoTexture.width, 1);
            int logoHeight = Math.Max(_introLogoTexture.height, 1);
            float aspectRatio = (float)logoWidth / logoHeight;
            // The width is capped at 720 or the screen width minus 80. The height follows from the
            // aspect ratio and must fit in the space above the panel minus 24, or the width is
            // shrunk to match. For example, a 1000x250 logo on a 1280-wide screen with the panel
            // at y=100 gives width 720 and height 180. The available height is 76, so the logo
            // becomes 304x76.
            float drawWidth = Mathf.Min(720f, virtualScreenSize.x - 80f);
            float drawHeight = drawWidth / aspectRatio;
            float availableHeight = Mathf.Max(panelRect.y - 24f, 0f);
            if (drawHeight > availableHeight)
            {
                drawHeight = availableHeight;
                drawWidth = drawHeight * aspectRatio;
            }

            // Logos that would end up smaller than 40 units on either side are not drawn at all.
            if (drawWidth < 40f || drawHeight < 40f)
            {
                return;
            }

            // The logo is centered horizontally, with its bottom edge 12 units above the panel. In
            // the example above it spans y=12 to y=88.
            Rect logoRect = new Rect(
                (virtualScreenSize.x - drawWidth) * 0.5f,
                panelRect.y - drawHeight - 12f,
                drawWidth,
                drawHeight);
            GUI.DrawTexture(logoRect, _introLogoTexture, ScaleMode.ScaleToFit, true);
        }

        private void DrawLoadMenuScreen(Vector2 virtualScreenSize)
        {
            DrawIntroBackground(virtualScreenSize);

            float outerMargin = 20f;
            Rect panelRect = new Rect(
                outerMargin,
                outerMargin,
                virtualScreenSize.x - outerMargin * 2f,
                virtualScreenSize.y - outerMargin * 2f);

            DrawRect(panelRect, new Color(0.05f, 0.08f, 0.12f, 0.96f));
            GUILayout.BeginArea(panelRect);

            GUILayout.Label("Load Game");

            GUILayout.BeginHorizontal();
            // Back and Exit are drawn before the save checks, so they remain usable when the save
            // storage fails.
            if (GUILayout.Button("Back", GUILayout.Width(180f), GUILayout.Height(44f)))
            {
                _runtimeScreen = RuntimeScreen.Intro;
            }
            if (GUILayout.Button("Exit", GUILayout.Width(180f), GUILayout.Height(44f)))
            {
                Application.Quit();
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            if (_savePersistence == null)
            {
                DrawError("Save system is not initialized.");
                // Every early return must close the area opened by BeginArea, or the IMGUI layout
                // groups are left unbalanced.
                GUILayout.EndArea();
                return;
            }

            IReadOnlyList<GameSaveSlotEntry> entries;
            try
            {
                // A stored error is rethrown so that it takes the same display path as a fresh
                // failure. Once an error is recorded, GetOrderedForLoadMenu is not called again on
                // later frames until InitializeSaveSystem clears it.
                if (_saveStorageError != null) throw new InvalidDataException(_saveStorageError);
                entries = _savePersistence.GetOrderedForLoadMenu();
            }
            catch (Exception exception) when (exception is IOException || exception is InvalidDataException)
            {
                // Only the first failure message is kept. Later exceptions are caught but do not
                // overwrite it.
                if (_saveStorageError == null) _saveStorageError = "Save storage cannot be loaded: " + exception.Message;
                DrawError(_saveStorageError);
                GUILayout.EndArea();
                return;
            }

            if (entries.Count == 0)
            {
                GUILayout.Label("No saves found.");
                GUILayout.EndArea();
                return;
            }

            _loadMenuScroll = GUILayout.BeginScrollView(_loadMenuScroll);

            for (int i = 0; i < entries.Count; i++)
            {
                GameSaveSlotEntry entry = entries[i];
                GUILayout.BeginHorizontal(GUI.skin.box);

                // The type is compared to "autosave" ignoring case, and every other value is shown
                // as MANUAL.
                string displayType = string.Equals(entry.Type, "autosave", StringComparison.OrdinalIgnoreCase) ? "AUTOSAVE" : "MANUAL";
                GUILayout.Label($"[{displayType}] {entry.SlotName}", GUILayout.Width(420f));
                GUILayout.Label($"Created: {entry.CreatedAtIso}", GUILayout.Width(200f));
                GUILayout.Label($"Month: {FormatUiInteger(entry.GameMonth)}", GUILayout.Width(120f));

                if (GUILayout.Button("Load", GUILayout.Width(100f), GUILayout.Height(24f)))
                {
                    // The load runs inside the draw loop on the frame the button is clicked.
                    LoadFromSaveEntry(entry);
                }

                GUILayout.EndHorizontal();
            }

            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        private void DrawOptionsScreen(Vector2 virtualScreenSize)
        {
            DrawIntroBackground(virtualScreenSize);

            // The list is built lazily when no labels exist yet, and OpenOptionsMenu also rebuilds
            // it every time the menu is opened.
            if (_availableResolutionLabels.Length == 0)
            {
                RefreshResolutionOptions();
            }

            float panelWidth = Mathf.Min(920f, virtualScreenSize.x - 20f);
            float panelHeight = Mathf.Min(760f, virtualScreenSize.y - 20f);
            Rect panelRect = new Rect(
                (virtualScreenSize.x - panelWidth) * 0.5f,
                (virtualScreenSize.y - panelHeight) * 0.5f,
                panelWidth,
                panelHeight);

            DrawRect(panelRect, new Color(0.04f, 0.07f, 0.11f, 0.96f));
            GUILayout.BeginArea(panelRect, GUI.skin.box);

            GUILayout.Label("Options");
            GUILayout.Space(4f);
            GUILayout.Label("Music Volume");

            // Without a music player the slider starts at 0.5, and its changes are not stored
            // anywhere.
            float currentVolume = _musicPlaylistPlayer?.Volume ?? 0.5f;
            float sliderValue = GalviVoSlider.Layout(currentVolume, 0f, 1f, GUILayout.Height(28f));
            GUILayout.BeginHorizontal();
            GUILayout.Label("Muted", GUILayout.Width(100f));
            GUILayout.FlexibleSpace();
            GUILayout.Label($"{Mathf.RoundToInt(sliderValue * 100f)}%", GUILayout.Width(60f));
            GUILayout.FlexibleSpace();
            GUILayout.Label("Full", GUILayout.Width(100f));
            GUILayout.EndHorizontal();

            // Comparing with Mathf.Approximately avoids assigning the volume on frames when the
            // slider has not moved.
            if (_musicPlaylistPlayer != null && !Mathf.Approximately(sliderValue, currentVolume))
            {
                _musicPlaylistPlayer.Volume = sliderValue;
            }
            GUILayout.Space(10f);
            GUILayout.Label("Music Credits");

            GUILayout.Label("Hypnotic Chill (Extended 4 minute mix) — studiocomposer");
            GUILayout.Label("Young Visionaries_Looping — Sam Porter");
            GUILayout.Label("Riding Sky Waves_v001 — Sam Porter");
            GUILayout.Label("Network_v001_Looping — Sam Porter");
            GUILayout.Label("Scaling Up — tunesmith");
            GUILayout.Space(12f);
            GUILayout.Label($"Current Resolution: {Screen.width} x {Screen.height}");
            GUILayout.Label("Select a resolution and apply it. Text stays at 16 px or larger.");
            GUILayout.Space(10f);

            if (_availableResolutionLabels.Length > 0)
            {
                // The labels are laid out in two columns once there are six or more, and in one
                // column otherwise.
                int columns = _availableResolutionLabels.Length >= 6 ? 2 : 1;
                // The stored index is clamped before use, so an index left over from a longer
                // earlier list stays in range.
                _selectedResolutionOptionIndex = GUILayout.SelectionGrid(
                    Mathf.Clamp(_selectedResolutionOptionIndex, 0, _availableResolutionLabels.Length - 1),
                    _availableResolutionLabels,
                    columns);
            }
            else
            {
                GUILayout.Label("No supported resolutions were detected.");
            }

            GUILayout.Space(10f);
            GUILayout.Label("Display Mode: " + DisplayModeLabels[Mathf.Clamp(_selectedDisplayModeIndex, 0, DisplayModeLabels.Length - 1)]);
            _selectedDisplayModeIndex = GUILayout.SelectionGrid(
                Mathf.Clamp(_selectedDisplayModeIndex, 0, DisplayModeLabels.Length - 1),
                DisplayModeLabels,
                DisplayModeLabels.Length,
                GUILayout.Height(38f));
            GUILayout.Space(12f);

            // Resolution and display-mode choices take effect only through this button. Back
            // returns without applying them.
            if (GUILayout.Button("Apply Display Settings", GUILayout.Height(44f)))
            {
                ApplySelectedDisplaySettings();
            }

            if (GUILayout.Button("Back", GUILayout.Height(44f)))
            {
                _runtimeScreen = _optionsReturnScreen;
            }

            if (!string.IsNullOrWhiteSpace(_optionsActionMessage))
            {
                GUILayout.Space(10f);
                GUILayout.Label(_optionsActionMessage);
            }

            if (Application.isEditor)
            {
                GUILayout.Space(8f);
                GUILayout.Label("In the Unity Editor, resolution requests may not change the Game view size exactly.");
            }

            GUILayout.EndArea();
        }

        private void OpenOptionsMenu()
        {
            // The current screen is saved before switching, and the Back button on the options
            // screen returns to it.
            _optionsReturnScreen = _runtimeScreen;
            RefreshResolutionOptions();
            _optionsActionMessage = string.Empty;
            _runtimeScreen = RuntimeScreen.OptionsMenu;
        }

        /// <summary>
        /// Keeps the table entries that fit within the larger of the desktop and window sizes and
        /// drops duplicate sizes. It adds the current window size if the table lacks it, then sorts
        /// by area, then width, then height. On a 1920x1080 display, a 2560x1440 entry is dropped
        /// and 1920x1080 is kept. The labels array is built in the same order, so label indices
        /// match option indices.
        /// </summary>
        private void RefreshResolutionOptions()
        {
            int maxWidth = Math.Max(Screen.currentResolution.width, Screen.width);
            int maxHeight = Math.Max(Screen.currentResolution.height, Screen.height);

            _availableResolutionOptions.Clear();
            for (int index = 0; index < CommonResolutionOptions.Length; index++)
            {
                ResolutionOption option = CommonResolutionOptions[index];
                if (option.Width > maxWidth || option.Height > maxHeight)
                {
                    continue;
                }

                if (_availableResolutionOptions.Any(existing => existing.Width == option.Width && existing.Height == option.Height))
                {
                    continue;
                }

                _availableResolutionOptions.Add(option);
            }

            // Because the current window size is always present after this step, the
            // closest-option search below finds an exact match with a score of 0.
            if (!_availableResolutionOptions.Any(option => option.Width == Screen.width && option.Height == Screen.height))
            {
                _availableResolutionOptions.Add(new ResolutionOption(Screen.width, Screen.height));
            }

            _availableResolutionOptions.Sort((left, right) =>
            {
                int leftArea = left.Width * left.Height;
                int rightArea = right.Width * right.Height;
                int compare = leftArea.CompareTo(rightArea);
                if (compare != 0)
                {
                    return compare;
                }

                compare = left.Width.CompareTo(right.Width);
                return compare == 0 ? left.Height.CompareTo(right.Height) : compare;
            });

            _availableResolutionLabels = _availableResolutionOptions.Select(option => option.Label).ToArray();
            _selectedResolutionOptionIndex = GetClosestResolutionOptionIndex(Screen.width, Screen.height);
            _selectedDisplayModeIndex = GetDisplayModeIndex(Screen.fullScreenMode);
        }

        /// <summary>
        /// Picks the option with the smallest sum of absolute width and height differences, summed
        /// as a long, and ties keep the earliest, smaller-area option. For example, for 1366x768,
        /// 1280x720 scores 86+48=134 and 1600x900 scores 234+132=366, so 1280x720 wins. An empty
        /// list yields index 0.
        /// </summary>
        private int GetClosestResolutionOptionIndex(int width, int height)
        {
            if (_availableResolutionOptions.Count == 0)
            {
                return 0;
            }

            int bestIndex = 0;
            long bestScore = long.MaxValue;
            for (int index = 0; index < _availableResolutionOptions.Count; index++)
            {
                ResolutionOption option = _availableResolutionOptions[index];
                int deltaWidth = Math.Abs(option.Width - width);
                int deltaHeight = Math.Abs(option.Height - height);
                long score = deltaWidth + (long)deltaHeight;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestIndex = index;
                }
            }

            return bestIndex;
        }
    }
}
