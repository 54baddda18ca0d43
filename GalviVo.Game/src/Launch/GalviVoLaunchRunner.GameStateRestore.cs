/*
 * Rebuilds the runner's in-memory game from a deserialized save payload, and supplies the JSON
 * settings used for save files. LoadGameState validates the payload first. It then restores the
 * date and UI selections, clamping numbers into range and replacing undefined enum values with
 * defaults. Next it rebuilds the designer parameters and the saved engine, family and aircraft
 * designs. Last it restores the boards, factory, finance, fleet and statistics objects from their
 * snapshots. Later steps read earlier results: spare-part targets are filtered against the
 * restored designs, and previews, selected indexes and contract pruning run only once every
 * collection is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Categories;
using GalviVo.Core.Airframes;
using GalviVo.Core.Fleet;
using GalviVo.Core.Company;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Save;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Overwrites runner state field by field from the payload. Fields whose saved value is out
        /// of range, blank or undefined get a clamped or default value instead of failing the load.
        /// Engine and aircraft designs that throw while rebuilding are logged and skipped, so one
        /// bad design does not stop the rest of the load.
        /// </summary>
        private void LoadGameState(RunnerGameSavePayload data)
        {
            // A null payload is rejected before any runner field is touched.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The three validations run before the first assignment, so they see the payload
            // exactly as deserialized.
            ValidateSavePayloadVersion(data.Version);
            ValidateTechnologySaveData(data);
            ValidateCurrentWorkflowSave(data);

            // A missing company name becomes an empty string, and a present one is trimmed.
            _playerCompanyName = data.PlayerCompanyName?.Trim() ?? string.Empty;
            // A year of zero or below falls back to the start year of SimulationDate.GalviVoStart;
            // for example, a saved 0 gives that start year.
            var restoredYear = data.CurrentYear > 0 ? data.CurrentYear : SimulationDate.GalviVoStart.Year;
            // Month values above 12 are reduced to 12, and values below 1 become 1. For example,
            // a saved 0 becomes 1 and a saved 15 becomes 12.
            var restoredMonth = data.CurrentMonth < 1
                ? 1
                : data.CurrentMonth > 12
                    ? 12
                    : data.CurrentMonth;
            _currentDate = new SimulationDate(restoredYear, restoredMonth);
            // A negative elapsed-month count is stored as 0.
            _elapsedMonths = Math.Max(data.ElapsedMonths, 0);
            _monthlyCompletions.RestoreSnapshot(data.MonthlyCompletionSummary);
            // The completions panel's rect and scroll are reset to their defaults rather than
            // restored.
            _monthlyCompletionsRect = default;
            _monthlyCompletionsScroll = default;
            // The navigation model version is passed along with the saved tab and company sub-tab
            // to resolve the main tab.
            _tab = ResolveSavedMainTab(data.Tab, data.CompanySubTab, data.NavigationModelVersion);
            _showHistoricalArchive = false;
            _showPastOrdersWindow = false;
            _showGovernmentPastOrdersWindow = false;
            _pastOrdersScroll = Vector2.zero;
            _governmentPastOrdersScroll = Vector2.zero;
            // Collapsed and expanded list rows are not saved, so every group starts expanded or
            // closed as on a fresh start.
            _collapsedMyMachinesFamilyIds.Clear();
            _collapsedMyMachinesTypeIds.Clear();
            _expandedContractDiagnosticIds.Clear();
            _financeSubTab = ResolveSavedFinanceSubTab(data.FinanceSubTab);
            // A saved finance sub-tab of 6 forces the asset tab to 1. Any other sub-tab keeps the
            // saved asset tab clamped to 0..1, so 3 becomes 1 and -2 becomes 0.
            _financeAssetTab = data.FinanceSubTab == 6
                ? 1
                : Mathf.Clamp(
                    data.FinanceAssetTab,
                    0,
                    1);
            // Sub-tab indexes are clamped to the length of the current tab arrays, so a save with
            // more tabs than exist lands on the last one.
            _researchSubTab = Mathf.Clamp(data.ResearchSubTab, 0, _researchSubTabs.Length - 1);
            _myMachinesSubTab = Mathf.Clamp(
                data.MyMachinesSubTab,
                0,
                _myMachinesSubTabs.Length - 1);
            // The upper bound is at least 0, so an empty definition list still gives index 0. A
            // saved 9 with four definitions becomes 3.
            _selectedEngineDefinitionIndex = Mathf.Clamp(data.SelectedEngineDefinitionIndex, 0, Math.Max(_engineDefinitions.Count - 1, 0));
            _selectedAirframeDefinitionIndex = Mathf.Clamp(data.SelectedAirframeDefinitionIndex, 0, Math.Max(_airframeDefinitions.Count - 1, 0));
            // The engine count goes through the same NormalizeEngineCount used for each saved
            // family below.
            _lockedEngineCount = NormalizeEngineCount(data.LockedEngineCount);
            _engineDesignerFamily = data.EngineDesignerFamily;
            // NotSelected from a save is replaced with Propeller, so the designer always
            // has a concrete engine family.
            _familyAllowedEngineFamily = data.FamilyAllowedEngineFamily == AircraftAllowedEngineFamily.NotSelected
                ? AircraftAllowedEngineFamily.Propeller
                : data.FamilyAllowedEngineFamily;
            _selectedPistonArrangement = data.SelectedPistonArrangement;
            _selectedJetTurbineType = data.SelectedJetTurbineType;
            _lockedStructure = data.LockedStructure;
            _lockedMaterial = data.LockedMaterial;
            // An undefined construction standard falls back to the default for the saved category;
            // this reads data.SelectedAircraftCategory because the field is only assigned on the
            // next line.
            _familyConstructionStandard = Enum.IsDefined(typeof(AircraftConstructionStandard), data.FamilyConstructionStandard)
                ? data.FamilyConstructionStandard
                : ResolveDefaultConstructionStandard(data.SelectedAircraftCategory);
            _selectedAircraftCategory = data.SelectedAircraftCategory;
            // A blank saved name keeps the name the runner already holds instead of clearing it.
            // The same applies to the next three names.
            _engineDesignName = string.IsNullOrWhiteSpace(data.EngineDesignName) ? _engineDesignName : data.EngineDesignName;
            _aircraftDesignName = string.IsNullOrWhiteSpace(data.AircraftDesignName) ? _aircraftDesignName : data.AircraftDesignName;
            _familyName = string.IsNullOrWhiteSpace(data.FamilyName) ? _familyName : data.FamilyName;
            _typeName = string.IsNullOrWhiteSpace(data.TypeName) ? _typeName : data.TypeName;
            _selectedAircraftPictureId = ResolveValidAircraftPictureId(data.SelectedAircraftPictureId);
            // Crew count is kept in 1..20, so a saved 0 becomes 1 and 25 becomes 20.
            _typeCrewCount = Mathf.Clamp(data.TypeCrewCount, 1, 20);
            _typeTailType = data.TypeTailType;
            // Wing shape and profile start from the current _baseAirframeParameters and are set
            // again further down once the saved base parameters have been restored.
            _typeWingShape = _baseAirframeParameters.WingShape;
            _typeWingProfile = _baseAirframeParameters.WingProfile;
            // A saved wing area of zero or less is replaced by the area of the base parameters
            // held before the saved base parameters are restored further down; either value then
            // goes through ClampTypeWingArea.
            _typeWingAreaSquareMeters = ClampTypeWingArea(
                data.TypeWingAreaSquareMeters <= 0d ? _baseAirframeParameters.WingAreaSquareMeters : data.TypeWingAreaSquareMeters);
            _typePayloadLimitEnabled = data.TypePayloadLimitEnabled;
            // Payload limit is clamped to the type payload range constants even when the limit is
            // disabled.
            _typePayloadLimitKilograms = Math.Clamp(data.TypePayloadLimitKilograms, TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms);
            _typeFlapType = data.TypeFlapType;
            _typeHasLeadingEdgeFlaps = data.TypeHasLeadingEdgeFlaps;
            _typeHasBackupSystems = data.TypeHasBackupSystems;
            _typeLandingGearType = data.TypeLandingGearType;
            _typeRunwayType = data.TypeRunwayType;
            // These float values are clamped to fixed ranges: cowling to 0.1..0.9 (a saved 1.2
            // becomes 0.9), cleanliness to 0..20 percent, and fuel to 40..500000 liters.
            _typeCowling = Mathf.Clamp((float)data.TypeCowling, 0.1f, 0.9f);
            _typeAerodynamicCleanlinessPercent = Mathf.Clamp((float)data.TypeAerodynamicCleanlinessPercent, 0f, 20f);
            _typeFuelLiters = Mathf.Clamp((float)data.TypeFuelLiters, 40f, 500000f);
            // Precision engineering and construction durability levels share the 0..10 range.
            _typePrecisionEngineeringLevel = Mathf.Clamp(
                data.TypePrecisionEngineeringLevel,
                0,
                10);
            // An undefined navigation equipment value falls back to the role default for the
            // category assigned just above.
            _typeNavigationEquipment = Enum.IsDefined(
                typeof(AircraftNavigationEquipment),
                data.TypeNavigationEquipment)
                    ? data.TypeNavigationEquipment
                    : ResolveDefaultTypeRoleConfiguration(_selectedAircraftCategory).NavigationEquipment;
            _typeConstructionDurabilityLevel = Mathf.Clamp(
                data.TypeConstructionDurabilityLevel,
                0,
                10);
            _typeServiceIntervalHours = NormalizeServiceInterval(data.TypeServiceIntervalHours);
            _typePropellerPitch = data.TypePropellerPitch;
            _typePropellerBladeCount = data.TypePropellerBladeCount;
            _typeHasPassengerCabin = data.TypeHasPassengerCabin;
            _typeHasCargoSpace = data.TypeHasCargoSpace;
            // Weapon payload is kept between zero and the same maximum used for the payload limit.
            _typeWeaponPayloadKilograms = Math.Clamp(
                data.TypeWeaponPayloadKilograms, 0d, TypePayloadLimitMaxKilograms);
            _typeHasSpecialEquipment = data.TypeHasSpecialEquipment;
            _typeHasCombatEquipment = data.TypeHasCombatEquipment;
            // The module selection is computed from the four role flags restored just above, so it
            // must come after them. It is then applied at once.
            _typeRoleModuleSelection = ResolveRoleModuleSelection(
                _typeHasPassengerCabin,
                _typeHasCargoSpace,
                _typeHasSpecialEquipment,
                _typeHasCombatEquipment);
            ApplyRoleModuleSelection(_typeRoleModuleSelection);
            // The modifier map is rebuilt from scratch. Null entries and blank research ids are
            // skipped, and a repeated id keeps only its last entry because assignment overwrites.
            _researchModifiersByResearchId.Clear();
            if (data.ResearchModifiersByResearchId is not null)
            {
                for (var i = 0; i < data.ResearchModifiersByResearchId.Count; i++)
                {
                    var entry = data.ResearchModifiersByResearchId[i];
                    if (entry is null || string.IsNullOrWhiteSpace(entry.ResearchId))
                    {
                        continue;
                    }

                    // Each of the three point values is passed through ClampPoints on its own.
                    _researchModifiersByResearchId[entry.ResearchId] =
                        new TypeResearchModifierPoints
                        {
                            ReliabilityPoints =
                                TypeResearchModifierPoints.ClampPoints(
                                    entry.ReliabilityPoints),
                            ProductionOptimizationPoints =
                                TypeResearchModifierPoints.ClampPoints(
                                    entry.ProductionOptimizationPoints),
                            FastDevelopmentPoints =
                                TypeResearchModifierPoints.ClampPoints(
                                    entry.FastDevelopmentPoints)
                        };
                }
            }
            // Each contract filter whose saved enum value is undefined falls back to a fixed
            // default: All for both status filters and MediumTransportNarrowBody for the category
            // filter.
            _contractDeliverabilityFilter = Enum.IsDefined(
                typeof(ContractDeliverabilityFilter),
                data.ContractDeliverabilityFilter)
                    ? data.ContractDeliverabilityFilter
                    : ContractDeliverabilityFilter.All;
            _contractDeliveryStatusFilter = Enum.IsDefined(
                typeof(ContractDeliveryStatusFilter),
                data.ContractDeliveryStatusFilter)
                    ? data.ContractDeliveryStatusFilter
                    : ContractDeliveryStatusFilter.All;
            _contractRequestedCategoryFilterEnabled =
                data.ContractRequestedCategoryFilterEnabled;
            _contractRequestedCategoryFilter = Enum.IsDefined(
                typeof(AircraftCategory),
                data.ContractRequestedCategoryFilter)
                    ? data.ContractRequestedCategoryFilter
                    : AircraftCategory.MediumTransportNarrowBody;
            // Minimum and maximum quantity filters are each clamped on their own to 5..500, so 2
            // becomes 5 and 900 becomes 500.
            _contractQuantityFilterMin = Mathf.Clamp(
                data.ContractQuantityFilterMin,
                5,
                500);
            _contractQuantityFilterMax = Mathf.Clamp(
                data.ContractQuantityFilterMax,
                5,
                500);
            _disablePendingProposalAdvancePrompt = data.DisablePendingProposalAdvancePrompt;
            // Open dialogs are never restored; loading always closes them.
            _showPendingProposalAdvanceDialog = false;
            _showFirstDesignApprovalDialog = false;
            _governmentContractNotebookState =
                ReadGovernmentNotebookWindowSaveState(data.GovernmentContractNotebookState);
            RestoreDemandNotebookStates(data.DemandNotebookStates);
            // The second argument passes a default window rectangle, here 980 by 620 at (120,
            // 100). The pending-proposal dialog below passes 620 by 190 at the origin.
            var pastOrdersWindowState = ReadPopupWindowSaveState(
                data.PastOrdersWindowState,
                new Rect(120f, 100f,
                    980f, 620f));
            _pastOrdersWindowRect = pastOrdersWindowState.Rect;
            var pendingDialogState = ReadPopupWindowSaveState(
                data.PendingProposalDialogState,
                new Rect(0f, 0f,
                    620f,
                    190f));
            _pendingProposalAdvanceDialogRect = pendingDialogState.Rect;
            _historicalCampaignPopupWindow.ApplyLayoutState(
                data.HistoricalCampaignPopupState);
            // Fired campaign events are replaced before the category is normalized and the archive
            // restored, so both of those steps see the loaded event set.
            _historicalCampaignState.ReplaceFiredEventIds(
                data.FiredHistoricalCampaignEventIds);
            NormalizeSelectedAircraftCategoryForHistoricalCampaign();
            RestoreHistoricalCampaignArchive(data.HistoricalCampaignArchiveEntries);
            // The campaign action message is cleared only when a historical campaign is active.
            if (_historicalCampaign is not null)
            {
                _campaignActionMessage = string.Empty;
            }

            // The popup's layout is applied above but the popup itself is closed, so a load never
            // opens it.
            _historicalCampaignPopupWindow.Close();
            // Notebook state is applied here and again at the end, once the contract boards have
            // been restored.
            ApplyGovernmentContractNotebookState();
            ApplyDemandNotebookStates();
            if (data.EngineParameters is not null)
            {
                _engineParameters = data.EngineParameters.Clone();
            }

            // The saved base parameters get their wing profile normalized and aspect ratio
            // clamped. The type wing shape and profile, set provisionally earlier, are then taken
            // from them.
            if (data.BaseAirframeParameters is not null)
            {
                _baseAirframeParameters = data.BaseAirframeParameters.Clone();
                _baseAirframeParameters.WingProfile = NormalizeFamilyWingProfile(_baseAirframeParameters.WingProfile);
                _baseAirframeParameters.WingAspectRatio = ClampWingAspectRatio(_baseAirframeParameters.WingAspectRatio);
                _typeWingShape = _baseAirframeParameters.WingShape;
                _typeWingProfile = _baseAirframeParameters.WingProfile;
            }

            if (data.ResearchBoardSnapshot is not null)
            {
                // The research board is created only if none exists yet; the snapshot is then
                // restored into it.
                _researchBoard ??= new ResearchBoard();
                _researchBoard.RestoreSnapshot(data.ResearchBoardSnapshot);
            }

            // Saved engines are skipped when null, when their definition id is blank, or when no
            // engine definition matches the id by ordinal comparison.
            _savedEngines.Clear();
            if (data.SavedEngines is not null)
            {
                for (var i = 0; i < data.SavedEngines.Count; i++)
                {
                    var state = data.SavedEngines[i];
                    if (state is null || string.IsNullOrWhiteSpace(state.EngineDefinitionId))
                    {
                        continue;
                    }

                    var definition = _engineDefinitions.FirstOrDefault(def =>
                        string.Equals(def.Id, state.EngineDefinitionId, StringComparison.Ordinal));
                    if (definition is null)
                    {
                        continue;
                    }

                    try
                    {
                        // Missing saved parameters are replaced with defaults built from the
                        // matched definition.
                        var engineParameters = state.Parameters?.Clone() ?? CreateDefaultEngineParameters(definition);
                        var variantDevelopmentBaselineYear =
                            NormalizeOptionalYear(
                                state.VersionDevelopmentBaselineYear);
                        // The second argument is the baseline year when one was normalized and the
                        // current year otherwise. The variant year below gets the development
                        // start year in the same position.
                        var developmentStartedYear = NormalizeRequiredYear(
                            state.DevelopmentStartedYear,
                            variantDevelopmentBaselineYear
                            ?? _currentDate.Year);
                        var variantDevelopmentStartedYear = NormalizeRequiredYear(
                            state.VariantDevelopmentStartedYear,
                            developmentStartedYear);
                        _savedEngines.Add(new SavedEngineDesign(
                            string.IsNullOrWhiteSpace(state.Name) ? "Loaded Engine" : state.Name,
                            string.IsNullOrWhiteSpace(state.ResearchId) ? CreateUniqueEngineResearchId(state.Name) : state.ResearchId,
                            definition,
                            engineParameters,
                            developmentStartedYear,
                            variantDevelopmentStartedYear,
                            variantDevelopmentBaselineYear,
                            state.SourceResearchId ?? string.Empty,
                            state.ApprovedYear,
                            state.FrozenYear,
                            state.FrozenMonth));
                    }
                    catch (Exception ex)
                    {
                        // A failing engine is logged and left out, and the loop moves on to the
                        // next one.
                        Debug.LogWarning($"[Save] Failed to restore engine '{state.Name}': {ex.Message}");
                    }
                }
            }

            // Families have no try/catch, so an exception while building one ends the whole load
            // instead of skipping that family.
            _savedFamilies.Clear();
            if (data.SavedFamilies is not null)
            {
                for (var i = 0; i < data.SavedFamilies.Count; i++)
                {
                    var state = data.SavedFamilies[i];
                    if (state is null)
                    {
                        continue;
                    }

                    _savedFamilies.Add(new SavedFamilyDesign(
                        string.IsNullOrWhiteSpace(state.Name) ? "Loaded Family" : state.Name,
                        string.IsNullOrWhiteSpace(state.FamilyId) ? BuildFamilyId() : state.FamilyId,
                        NormalizeEngineCount(state.LockedEngineCount),
                        state.LockedStructureType,
                        state.LockedMaterialType,
                        ResolveSavedFamilyWingArea(state),
                        ResolveSavedFamilyWingAspectRatio(state),
                        state.WingPosition,
                        Enum.IsDefined(typeof(WingShape), state.WingShape) ? state.WingShape : WingShape.Straight,
                        Enum.IsDefined(typeof(WingProfileType), state.WingProfile) ? NormalizeFamilyWingProfile(state.WingProfile) : WingProfileType.Naca4DigitLight,
                        state.AllowedEngineFamily == AircraftAllowedEngineFamily.NotSelected
                            ? AircraftAllowedEngineFamily.Propeller
                            : state.AllowedEngineFamily,
                        Enum.IsDefined(typeof(AircraftConstructionStandard), state.ConstructionStandard)
                            ? state.ConstructionStandard
                            : ResolveDefaultConstructionStandard(_selectedAircraftCategory),
                        state.UseModularWingProfile,
                        state.WingDesignSpeedKph,
                        state.WingPayloadAgility,
                        state.WingProfileEfficiency,
                        state.TechnologySnapshot,
                        state.ReferenceFamilyDefinition,
                        state.ReferenceTypeDefinition)
                    {
                        EngineLayout = state.EngineLayout
                    });
                }
            }

            // Without an aircraft factory no design is rebuilt, and the list stays empty. Entries
            // lacking a family or type definition are skipped.
            _savedAircraftDesigns.Clear();
            if (data.SavedAircraftDesigns is not null && _aircraftFactory is not null)
            {
                for (var i = 0; i < data.SavedAircraftDesigns.Count; i++)
                {
                    var state = data.SavedAircraftDesigns[i];
                    if (state is null || state.FamilyDefinition is null || state.TypeDefinition is null)
                    {
                        continue;
                    }

                    try
                    {
                        // A valid frozen year and month rebuild the aircraft for that date;
                        // otherwise the factory builds it from the definitions alone.
                        var frozenDateRestored = TryCreateSimulationDate(
                            state.FrozenYear,
                            state.FrozenMonth,
                            out var frozenDate);
                        // The family definition passed to the build is first resolved against the
                        // saved engine research id.
                        var restoredFamilyDefinition =
                            ResolveFamilyDefinitionWithSavedEngineTechnology(
                                state.EngineResearchId, state.FamilyDefinition);
                        var aircraft = frozenDateRestored
                            ? BuildAircraftForDate(
                                restoredFamilyDefinition,
                                state.TypeDefinition,
                                frozenDate)
                            : _aircraftFactory.CreateAircraft(
                                restoredFamilyDefinition,
                                state.TypeDefinition);
                        // A blank design id falls back to the type definition id. A blank display
                        // name falls back to the saved name, and a blank name falls back to the
                        // display name.
                        var designId = string.IsNullOrWhiteSpace(state.DesignId)
                            ? state.TypeDefinition.Id
                            : state.DesignId;
                        var displayName = string.IsNullOrWhiteSpace(state.DisplayName)
                            ? state.Name
                            : state.DisplayName;
                        var catalogItem = new FactoryAircraftTypeCatalogItem(designId, displayName, aircraft);
                        var typeBaselineYear = NormalizeOptionalYear(
                            state.TypeVersionDevelopmentBaselineYear);
                        var developmentStartedYear = NormalizeRequiredYear(
                            state.DevelopmentStartedYear,
                            typeBaselineYear
                            ?? _currentDate.Year);
                        var variantDevelopmentStartedYear = NormalizeRequiredYear(
                            state.VariantDevelopmentStartedYear,
                            developmentStartedYear);
                        _savedAircraftDesigns.Add(new SavedAircraftDesign(
                            string.IsNullOrWhiteSpace(state.Name) ? displayName : state.Name,
                            catalogItem,
                            string.IsNullOrWhiteSpace(state.EngineResearchId) ? "engine:unknown" : state.EngineResearchId,
                            string.IsNullOrWhiteSpace(state.FamilyResearchId) ? "family:unknown" : state.FamilyResearchId,
                            string.IsNullOrWhiteSpace(state.TypeResearchId) ? "type:unknown" : state.TypeResearchId,
                            ResolveValidAircraftPictureId(state.AircraftPictureId),
                            developmentStartedYear,
                            variantDevelopmentStartedYear,
                            typeBaselineYear,
                            state.SourceTypeResearchId ?? string.Empty,
                            state.ApprovedYear,
                            state.FrozenYear,
                            state.FrozenMonth,
                            state.IsDecommissioned));
                    }
                    catch (Exception ex)
                    {
                        Debug.LogWarning($"[Save] Failed to restore aircraft '{state.Name}': {ex.Message}");
                    }
                }
            }

            // Warehouse selections skip entries with a blank contract or design id; a repeated
            // contract id keeps the last value.
            _selectedWarehouseDesignByContractId.Clear();
            if (data.SelectedWarehouseDesignByContractId is not null)
            {
                for (var i = 0; i < data.SelectedWarehouseDesignByContractId.Count; i++)
                {
                    var entry = data.SelectedWarehouseDesignByContractId[i];
                    if (entry is null ||
                        string.IsNullOrWhiteSpace(entry.Key) ||
                        string.IsNullOrWhiteSpace(entry.Value))
                    {
                        continue;
                    }

                    _selectedWarehouseDesignByContractId[entry.Key] = entry.Value;
                }
            }

            // Each exclusion entry becomes an ordinal set of its non-blank design ids. An entry
            // left with no valid ids is dropped, and a repeated contract id replaces the earlier
            // set.
            _excludedWarehouseDesignByContractId.Clear();
            if (data.ExcludedWarehouseDesignByContractId is not null)
            {
                for (var i = 0; i < data.ExcludedWarehouseDesignByContractId.Count; i++)
                {
                    var entry = data.ExcludedWarehouseDesignByContractId[i];
                    if (entry is null ||
                        string.IsNullOrWhiteSpace(entry.ContractId) ||
                        entry.DesignIds is null ||
                        entry.DesignIds.Count == 0)
                    {
                        continue;
                    }

                    var designIds = new HashSet<string>(StringComparer.Ordinal);
                    for (var j = 0; j < entry.DesignIds.Count; j++)
                    {
                        var designId = entry.DesignIds[j];
                        if (!string.IsNullOrWhiteSpace(designId))
                        {
                            designIds.Add(designId);
                        }
                    }

                    if (designIds.Count > 0)
                    {
                        _excludedWarehouseDesignByContractId[entry.ContractId] = designIds;
                    }
                }
            }

            // These four maps are cleared together, but only the profit map is refilled from the
            // save; the two quantity-input maps start empty.
            _deliveredContractProfitById.Clear();
            _machineStatistics.Clear();
            _governmentDeliveryQuantityInputById.Clear();
            _factoryScrapQuantityInputByDesignId.Clear();
            if (data.DeliveredContractProfitById is not null)
            {
                for (var i = 0; i < data.DeliveredContractProfitById.Count; i++)
                {
                    var entry = data.DeliveredContractProfitById[i];
                    if (entry is null || string.IsNullOrWhiteSpace(entry.Key))
                    {
                        continue;
                    }

                    _deliveredContractProfitById[entry.Key] = entry.Value;
                }
            }

            _machineStatistics.RestoreSnapshot(data.MachineStatisticsSnapshot);

            // Each board or factory snapshot is restored only when both the snapshot and the
            // target object exist; otherwise the target keeps its current state.
            if (data.ContractBoardSnapshot is not null && _contractBoard is not null)
            {
                _contractBoard.RestoreSnapshot(data.ContractBoardSnapshot);
            }

            if (data.GovernmentContractBoardSnapshot is not null && _governmentContractBoard is not null)
            {
                _governmentContractBoard.RestoreSnapshot(data.GovernmentContractBoardSnapshot);
            }

            if (data.FactoryStateSnapshot is not null && _productionFactory is not null)
            {
                _productionFactory.RestoreSnapshot(data.FactoryStateSnapshot);
                // This runs right after the factory snapshot, so it acts on the restored factory
                // together with the design list built above.
                StopProductionForDecommissionedDesigns();
            }

            // Manufacturing, the inventory journal and both parts registries are always replaced
            // with new instances, so a missing snapshot leaves them empty rather than holding
            // pre-load data.
            _engineManufacturing = new EngineManufacturingNetwork();
            if (data.EngineManufacturingSnapshot is not null)
            {
                _engineManufacturing.RestoreSnapshot(data.EngineManufacturingSnapshot);
            }

            _inventoryJournal = new InventoryJournal();
            if (data.InventoryJournalSnapshot is not null)
            {
                _inventoryJournal.RestoreSnapshot(data.InventoryJournalSnapshot);
            }
            // The journal is attached only after the new instance has been restored.
            AttachInventoryJournal();
            _showInventoryJournal = false;
            _showWarehouseHistory = false;

            _enginePartsGroups = new SparePartsGroupRegistry();
            _airframePartsGroups = new SparePartsGroupRegistry();
            if (data.EnginePartsGroups is not null)
            {
                _enginePartsGroups.RestoreSnapshot(data.EnginePartsGroups);
            }

            if (data.AirframePartsGroups is not null)
            {
                _airframePartsGroups.RestoreSnapshot(data.AirframePartsGroups);
            }

            // External engine supply is read from the factory snapshot and then applied through
            // ConfigureAircraftEngineSupply.
            _separateEngineProduction = data.FactoryStateSnapshot.UsesExternalEngineSupply;
            ConfigureAircraftEngineSupply();

            if (data.AccountingSnapshot is not null && _accountingSystem is not null)
            {
                _accountingSystem.RestoreSnapshot(data.AccountingSnapshot);
            }

            // The loan portfolio and headquarters are always new instances, and any pending
            // emergency loan offer is dropped.
            _loanPortfolio = new LoanPortfolio();
            if (data.LoanPortfolioSnapshot is not null)
            {
                _loanPortfolio.RestoreSnapshot(data.LoanPortfolioSnapshot);
            }

            _pendingEmergencyLoanOffer = null;

            _headquarters = new HeadquartersState();
            if (data.HeadquartersSnapshot is not null)
            {
                _headquarters.RestoreSnapshot(data.HeadquartersSnapshot);
            }

            _companyRunStatistics =
                new CompanyRunStatistics();
            if (data.CompanyRunStatisticsSnapshot is not null)
            {
                _companyRunStatistics.RestoreSnapshot(
                    data.CompanyRunStatisticsSnapshot);
            }
            else
            {
                var soldUnits = _machineStatistics
                    .SoldAircraftUnitsByDesignId.Values.Sum();
                var warehouseUnits = _productionFactory?
                    .WarehouseUnitsByDesign.Values.Sum() ?? 0;
                _companyRunStatistics.RegisterAircraftSold(soldUnits);
                _companyRunStatistics.RegisterAircraftProduced(
                    checked(soldUnits + warehouseUnits));
            }

            if (data.ReputationSnapshot is not null)
            {
                _reputation.RestoreSnapshot(data.ReputationSnapshot);
            }

            if (data.FleetSnapshot is not null)
            {
                // Parts groups are refreshed before the fleet is restored. The restored fleet is
                // then snapshotted again and restored a second time, so the repricing below
                // applies to each cohort.
                RefreshPartsGroups();
                _fleet.RestoreSnapshot(data.FleetSnapshot);

                var restored = _fleet.CreateSnapshot();
                _fleet.RestoreSnapshot(restored with
                {
                    Cohorts = restored.Cohorts
                        .Select(c => c with
                        {
                            // A loaded cohort carries the catalogue maintenance quote it was
                            // created with. Reprice it against today's economy.
                            Offer = RepriceMaintenanceOffer(c.Offer)
                        })
                        .ToArray()
                });
            }

            if (data.MaintenanceFinancialSnapshot is not null)
            {
                _maintenanceFinance.RestoreSnapshot(data.MaintenanceFinancialSnapshot);
            }

            // Spare-part targets are kept only for designs restored above and only when positive.
            // A target of 0, or one for a design that failed to load, is dropped; a null map
            // counts as empty.
            _airframeSparePartStockTargets.Clear();
            foreach (var target in data.AirframeSparePartStockTargets
                     ?? new Dictionary<string, int>())
            {
                if (_savedAircraftDesigns.Any(d => d.CatalogItem.DesignId == target.Key)
                    && target.Value > 0)
                {
                    _airframeSparePartStockTargets[target.Key] = target.Value;
                }
            }

            // A saved start year above zero is used with its month clamped to 1..12, so month 14
            // becomes 12. Otherwise records start at the current date.
            _fleetRecordStartDate = data.FleetRecordStartYear > 0
                ? new SimulationDate(
                    data.FleetRecordStartYear,
                    Mathf.Clamp(data.FleetRecordStartMonth, 1, 12))
                : _currentDate;

            RefreshDevelopedAircraftTypeStatistics();

            // A saved bankrupt flag stays set; otherwise bankruptcy is decided by the policy check
            // on current cash.
            _isBankrupt = data.IsBankrupt
                          || (_accountingSystem is not null && BankruptcyPolicy.IsBankrupt(_accountingSystem.Cash));
            // Modifier entries and approved years are filled in after the research board and
            // design lists are back. Proposed projects then get fresh quotes.
            EnsureResearchModifierEntriesForSavedDesigns();
            BackfillApprovedYearsFromResearchBoard();
            if (_researchBoard is not null)
            {
                foreach (var pendingProject in _researchBoard.GetProjectsByStatus(ResearchStatus.Proposed))
                {
                    TryRefreshResearchProposalQuote(pendingProject, null);
                }
            }
            // Parts groups are refreshed again now that designs and fleet are both restored.
            RefreshPartsGroups();
            // A selected index becomes -1 when its list is empty and is clamped otherwise; a saved
            // 7 with three engines becomes 2.
            _selectedSavedEngineIndex = _savedEngines.Count == 0 ? -1 : Mathf.Clamp(data.SelectedSavedEngineIndex, 0, _savedEngines.Count - 1);
            _selectedSavedFamilyIndex = _savedFamilies.Count == 0 ? -1 : Mathf.Clamp(data.SelectedSavedFamilyIndex, 0, _savedFamilies.Count - 1);
            _selectedSavedAircraftDesignIndex = _savedAircraftDesigns.Count == 0 ? -1 : Mathf.Clamp(data.SelectedSavedAircraftDesignIndex, 0, _savedAircraftDesigns.Count - 1);
            // When no valid picture was restored, the selected aircraft design's picture is used
            // instead.
            if (string.IsNullOrWhiteSpace(_selectedAircraftPictureId) &&
                _selectedSavedAircraftDesignIndex >= 0 &&
                _selectedSavedAircraftDesignIndex < _savedAircraftDesigns.Count)
            {
                _selectedAircraftPictureId = ResolveValidAircraftPictureId(
                    _savedAircraftDesigns[_selectedSavedAircraftDesignIndex].AircraftPictureId);
            }
            _contractActionMessage = string.Empty;
            _factoryActionMessage = string.Empty;
            _researchActionMessage = string.Empty;
            _leftScroll = Vector2.zero;
            _rightScroll = Vector2.zero;
            _lastGeneratedContracts.Clear();
            // Transient messages, scroll positions, generated contracts and the factory report are
            // reset before previews are rebuilt from the restored parameters.
            ResetFactoryPlannerView();
            _lastFactoryReport = null;
            RebuildEnginePreview();
            RebuildAircraftPreview();
            if (_contractBoard is not null)
            {
                // Delivery selections are pruned against open contracts and against a catalog that
                // includes drafts and inactive designs.
                PruneContractDeliverySelections(
                    _contractBoard.OpenContracts,
                    BuildProductionCatalog(activeDevelopedOnly: false, includeDrafts: true));
            }

            if (_governmentContractBoard is not null)
            {
                PruneGovernmentDeliveryQuantityInputs(_governmentContractBoard.ActiveDeliveryContracts);
            }
            // The notebook state is applied a second time and the window content refreshed, now
            // that both contract boards are restored.
            ApplyGovernmentContractNotebookState();
            RefreshGovernmentContractNotebookWindowContent();
        }

        /// <summary>
        /// Null properties are left out when writing, and JSON members without a matching property
        /// are ignored when reading. Replace makes deserialized objects and collections replace the
        /// defaults a constructor set instead of merging into them. Inventory journal snapshots go
        /// through their own converter.
        /// </summary>
        private static JsonSerializerSettings CreateSaveJsonSettings()
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            settings.Converters.Add(
                new InventoryJournalSnapshotJsonConverter());
            return settings;
        }
    }
}
