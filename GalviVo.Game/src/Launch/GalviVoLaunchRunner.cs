/*
 * Links production events to the accounting system and groups related designs for parts sharing,
 * alongside the runner's UI and runtime state fields. Building, expanding, equipping, relocating
 * and selling engine sites and aircraft factories are booked as asset purchases, disposals,
 * expenses or cash income. Building asset ids start with a "motor-building:" or
 * "aircraft-building:" prefix plus the site id, so a later sale can find every asset of a site.
 * Inventory is valued from warehouse units through the production catalog, and closing a month
 * refreshes that value before a balance check. RefreshPartsGroups puts engine designs into parts
 * groups by family root and similarity, merges airframe families, and moves spare-part stock
 * targets onto group keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Data;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Production;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Audio;
using GalviVo.Game.GovernmentContracts;
using GalviVo.Game.Save;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Positions match WindowedDisplayModeIndex (0) and FullScreenDisplayModeIndex (1) below,
        /// so a selected index can be used for both the label and the mode.
        /// </summary>
        private static readonly string[] DisplayModeLabels = new string[] { "Windowed", "Full screen" };
        /// <summary>
        /// Fixed width-by-height choices offered as screen resolutions;
        /// _selectedResolutionOptionIndex indexes into this array.
        /// </summary>
        private static readonly ResolutionOption[] CommonResolutionOptions = new ResolutionOption[]
        {
            new ResolutionOption(1280, 800),
            new ResolutionOption(1280, 720),
            new ResolutionOption(1366, 768),
            new ResolutionOption(1600, 900),
            new ResolutionOption(1680, 1050),
            new ResolutionOption(1786, 1344),
            new ResolutionOption(1920, 1080),
            new ResolutionOption(1920, 1200),
            new ResolutionOption(2560, 1080),
            new ResolutionOption(2560, 1440),
            new ResolutionOption(3440, 1440),
            new ResolutionOption(3840, 2160)
        };
        private bool _showEngineSimilarity;
        private bool _contractUiCacheActive;
        private const int ModernCampaignStartYear = 2020;
        /// <summary>
        /// Distinct ids for the separate dialog windows, so each window keeps its own state; the
        /// values only need to differ from one another.
        /// </summary>
        private const int PastOrdersWindowId = 9401;
        private const int PendingProposalAdvanceDialogWindowId = 9402;
        private const int GovernmentPastOrdersWindowId = 9403;
        private const int EmergencyLoanDialogWindowId = 9404;
        private const int FirstDesignApprovalDialogWindowId = 9405;
        private const string HistoricalCampaignBonusContractBatchEffectType = "bonus_contract_batch";
        private const double VersionDevelopmentResearchCostMultiplier = 0.1;
        private const double VersionDevelopmentResearchTimeMultiplier = 0.1;
        private const double VersionDevelopmentTechnologyProgressWeight = 0.5;
        /// <summary>
        /// Exponent for sliders whose value grows with a power of the slider position.
        /// </summary>
        private const double ExponentialSliderPower = 2d;
        /// <summary>
        /// Bounds for the type designer's wing area (square metres) and payload limit (kilograms)
        /// inputs.
        /// </summary>
        private const double TypeWingAreaMinSquareMeters = 1d;
        private const double TypeWingAreaMaxSquareMeters = 1000d;
        private const double TypePayloadLimitMinKilograms = 0d;
        private const double TypePayloadLimitMaxKilograms = 250000d;
        private const string AircraftPicturesResourcePath = "WT04/AircraftPictures";
        private const float ModifierTooltipHoverDelaySeconds = 0.5f;
        private const float ModifierTooltipHoverRadiusPixels = 26f;
        private const float ModifierTooltipIconSize = 18f;
        private const float ReportLabelColumnWidth = 240f;
        /// <summary>
        /// Static, so it is shared by every runner instance rather than held per object.
        /// </summary>
        private static int s_dragSelectTextFieldKeyboardControl;
        private EngineBuilder _engineBuilder;
        private AirframeBuilder _airframeBuilder;
        private AircraftFactory _aircraftFactory;
        private HistoricalCampaignService _historicalCampaign;
        private HistoricalCampaignRuntimeContractModifierSource _historicalCampaignContractModifierSource;
        private HistoricalCampaignRuntimeTechnologyModifierSource _historicalCampaignTechnologyModifierSource;
        private ContractBoard _contractBoard;
        private GovernmentContractBoard _governmentContractBoard;
        private IGovernmentContractInventoryGateway _governmentInventoryGateway;
        private AircraftProductionFactory _productionFactory;
        private AccountingSystem _accountingSystem;
        private ResearchBoard _researchBoard;
        private bool _isBankrupt;
        private EngineDefinitionRepository _engineRepo;
        private AirframeDefinitionRepository _airframeRepo;
        private Engine _enginePreview;
        private GalviVo.Core.Aircraft.Aircraft _aircraftPreview;
        private FactoryMonthlyProductionReport _lastFactoryReport;
        private GovernmentContractNotebookWindow _governmentContractNotebookWindow;
        private GovernmentContractNotebookWindow _demandNotebookWindow;
        private AircraftCategory? _selectedDemandNotebookCategory;
        private int _tab;
        private int _financeSubTab;
        private int _researchSubTab;
        private int _myMachinesSubTab;
        private int _selectedEngineDefinitionIndex;
        private int _selectedAirframeDefinitionIndex;
        private int _factoryEquipmentDesignIndex;
        private int _factoryAutomationTierSelection;
        private int _factoryViewTab;
        /// <summary>
        /// The retired inventory view of the factory tab tree; drawing the factory redirects it to
        /// the Equipment Depot planner tab.
        /// </summary>
        private const int FactoryViewInventory = 1;
        private int _selectedFactoryIndex;
        private int _factoryDepotInstallTargetIndex;
        private bool _typeCompareEnabled;
        private TypeCompareTarget _typeCompareTarget;
        private int _typeCompareCategoryIndex;
        private EngineDesignerFamily _engineDesignerFamily;
        private AircraftConstructionStandard _familyConstructionStandard;
        private AircraftCategory _selectedAircraftCategory;
        private TailType _typeTailType;
        private WingShape _typeWingShape;
        private AircraftRoleModuleSelection _typeRoleModuleSelection;
        private bool _typePayloadLimitEnabled;
        private bool _typeHasLeadingEdgeFlaps;
        private bool _typeHasBackupSystems;
        private double _typeAerodynamicCleanlinessPercent;
        private int _typePrecisionEngineeringLevel;
        private AircraftNavigationEquipment _typeNavigationEquipment;
        private bool _typeHasPassengerCabin;
        private bool _typeHasCargoSpace;
        private double _typeWeaponPayloadKilograms;
        private bool _typeHasSpecialEquipment;
        private bool _typeHasCombatEquipment;
        private int _elapsedMonths;
        private ContractDeliverabilityFilter _contractDeliverabilityFilter;
        private ContractDeliveryStatusFilter _contractDeliveryStatusFilter;
        private bool _contractRequestedCategoryFilterEnabled;
        private AircraftCategory _contractRequestedCategoryFilter;
        private EngineVersionDevelopmentContext _engineVersionDevelopment;
        private TypeVersionDevelopmentContext _typeVersionDevelopment;
        private bool _initialized;
        private bool _showHistoricalArchive;
        private bool _showPastOrdersWindow;
        private bool _showGovernmentPastOrdersWindow;
        private Vector2 _leftScroll;
        private Vector2 _rightScroll;
        private Vector2 _historicalCampaignArchiveScroll;
        private Vector2 _pastOrdersScroll;
        private Vector2 _governmentPastOrdersScroll;
        private EmergencyLoanOffer _pendingEmergencyLoanOffer;
        private bool _isPastOrdersWindowResizing;
        private bool _isGovernmentPastOrdersWindowResizing;
        private bool _isPendingProposalDialogResizing;
        private Vector2 _pastOrdersResizeStartMouse;
        private Vector2 _pastOrdersResizeStartSize;
        private Vector2 _governmentPastOrdersResizeStartMouse;
        private Vector2 _governmentPastOrdersResizeStartSize;
        private Vector2 _pendingProposalResizeStartMouse;
        private Vector2 _pendingProposalResizeStartSize;
        private bool _showPendingProposalAdvanceDialog;
        private bool _showFirstDesignApprovalDialog;
        private bool _disablePendingProposalAdvancePrompt;
        private int _loanRepaymentModeIndex;
        private bool _hasModifierTooltipHoverCandidate;
        private float _modifierTooltipTrackedSinceTime;
        private Texture2D _modifierTooltipCircleTexture;
        private GUIStyle _modifierTooltipQuestionStyle;
        private GUIStyle _modifierTooltipTitleStyle;
        private GUIStyle _modifierTooltipBodyStyle;
        private const string IntroBackgroundResourcePath = "WT04/Menu/main_menu_background";
        private const string IntroLogoResourcePath = "WT04/Menu/main_menu_logo";
        private const string SaveFileName = "saves.json";
        /// <summary>
        /// Autosaves are taken every six simulated months and four of them are kept;
        /// SavePayloadVersion identifies the save payload layout.
        /// </summary>
        private const int AutosaveIntervalMonths = 6;
        private const int AutosaveRetentionCount = 4;
        private const int SavePayloadVersion = 19;
        private GameSavePersistenceService _savePersistence;
        private Texture2D _introBackgroundTexture;
        private Texture2D _introLogoTexture;
        private RuntimeScreen _runtimeScreen;
        private Vector2 _loadMenuScroll;
        /// <summary>
        /// Keys under which the chosen display mode and resolution width and height are stored
        /// between sessions.
        /// </summary>
        private const string DisplayModePreferenceKey = "GalviVo.Display.Mode";
        private const string DisplayWidthPreferenceKey = "GalviVo.Display.Width";
        private const string DisplayHeightPreferenceKey = "GalviVo.Display.Height";
        private const int WindowedDisplayModeIndex = 0;
        private const int FullScreenDisplayModeIndex = 1;
        private int _selectedResolutionOptionIndex;
        private int _selectedDisplayModeIndex;
        private RuntimeScreen _optionsReturnScreen;
        private MusicPlaylistPlayer _musicPlaylistPlayer;
        private EngineManufacturingMonthReport _lastEngineManufacturingReport;
        private int _enginePlantSelection;
        private int _enginePlantDesignSelection;
        private int _enginePlantTierSelection;
        private const float InstallationCardHeight = 238f;
        private Vector2 _factoryChoiceScroll;
        private int _factoryPlannerTab;
        private int _factoryPlannerDetailTab;
        private int _factoryPlannerType;
        private int _factoryPlannerStatus;
        private FactoryPlannerSort _factoryPlannerSort;
        private bool _factoryPlannerDescending;
        private bool _showFactoryPlannerConstruction;
        private bool _showFactoryCapacityInspector;
        private int _factoryConstructionKind;
        private Vector2 _factoryPlannerTableScroll;
        private Vector2 _factoryPlannerDetailScroll;
        private float _factoryPlannerRefreshAt;
        private int _factoryWarehouseFilter;
        private int _financeReportRange;
        private int _financeReportGrain;
        private int _financeReportJournalPage;
        private int _financeReportPeriodPage;
        private LedgerAccount? _financeReportAccount;
        private AccountingSystem _financeReportCachedSystem;
        private IReadOnlyList<MonthlyAccountingSnapshot> _financeReportGroupedHistory;
        private LedgerAccount? _financeReportJournalCachedAccount;
        private BalanceSheetReport _financeReportBalance;
        private int _financeTaxHistoryPage;
        /// <summary>
        /// Main tab indices compared against _tab to tell which workspace is open.
        /// </summary>
        private const int FinanceMainTab = 8;
        private const int HeadquartersMainTab = 9;
        private int _financeAssetTab;
        private int _financeStart;
        private int _financeEnd;
        private int _financeDetailPage;
        private Vector2 _financeWorkspaceScroll;
        private LedgerAccount? _financeDetailAccount;
        private int _financeDetailStart;
        private int _financeDetailEnd;
        private bool _financeShowPeriods;
        private AccountingSystem _financeServiceRevenueSystem;
        private double _financeServiceRevenue;
        private FleetMonthReport _lastFleetReport;
        private int _fleetEquipmentTab;
        private bool _showFleetOverview;
        private InventoryJournal _warehouseHistoryCacheJournal;
        private WarehouseHistoryReport _warehouseHistoryCache;
        private bool _showInventoryJournal;
        private int _inventoryRange;
        private int _inventoryTab;
        private int _inventoryPage;
        private Vector2 _inventoryScroll;
        private const int InventoryPageSize = 12;
        private int _typeConstructionDurabilityLevel;
        /// <summary>
        /// Nesting depth of unified machine reports; DrawItemAccountingSummary shows its
        /// explanatory footnote only when this is zero, so nested reports do not repeat it.
        /// </summary>
        private static int s_unifiedMachineReportDepth;
        private bool _drawMaintenanceChart;
        private int _modernAirframeDesignerStage;
        private Vector2 _introMenuScroll;
        private Rect _monthlyCompletionsRect;
        private Vector2 _monthlyCompletionsScroll;
        private Rect _monthlyCompletionsContinueScreenRect;
        /// <summary>
        /// While _calculationScopeDepth is above zero, RefreshPartsGroups runs once and then
        /// returns early until the flag is reset.
        /// </summary>
        private int _calculationScopeDepth;
        private bool _scopePartsGroupsRefreshed;
        private Dictionary<string, EngineManufacturingCatalogItem> _scopeEngineCatalog;
        private IReadOnlyList<GovernmentContractSubmissionAssessment> _governmentAssessments;
        private int _governmentAssessmentBuildCount;
        private FleetRegistry _assemblyReservationFleet;
        private SimulationDate _assemblyReservationDate;
        private string _saveStorageError;
        private PropellerPitch _typePropellerPitch;
        private bool _propulsionLayoutInputsKnown;
        private int _propulsionLayoutEngineCount;
        private bool _propulsionLayoutJet;
        private bool _showWarehouseHistory;
        private bool _warehouseHistoryResizing;
        private Vector2 _warehouseHistoryResizeMouse;
        private Vector2 _warehouseHistoryResizeSize;
        private Vector2 _warehouseHistoryScroll;
        private int _warehouseHistoryPage;
        private int _warehouseHistoryGrain;
        private Rect _warehouseChartRect;
        private WarehouseHistoryReport _warehouseChartPeriodsReport;
        private SimulationDate _warehouseChartPeriodsOrigin;
        private IReadOnlyList<WarehouseHistoryPeriod> _warehouseChartPeriods;

        /// <summary>
        /// Assumes the site was just added and is the last entry in Sites or Factories, so call it
        /// right after the build; the asset comes into service once construction finishes, e.g.
        /// elapsed month 10 with 6 months left gives month 16.
        /// </summary>
        private void BookFactoryConstruction(bool engine, double cost)
        {
            // The engine flag selects the motor site list or the aircraft factory list for both
            // the id and the remaining construction months.
            string siteId = engine ? _engineManufacturing.Sites.Last().SiteId : _productionFactory.Factories.Last().FactoryId;
            int months = engine ? _engineManufacturing.Sites.Last().ConstructionMonthsRemaining : _productionFactory.Factories.Last().ConstructionMonthsRemaining;
            // The prefixed id is what BookBuildingDisposal later matches exactly when it sells the
            // site.
            _accountingSystem.RegisterAssetPurchase(_elapsedMonths, _currentDate, (engine ? "motor-building:" : "aircraft-building:") + siteId, siteId + " construction", cost, FixedAssetKind.Plant, _elapsedMonths + months);
        }
        /// <summary>
        /// Expansion assets get their own id made of the site prefix, ":expansion:" and the booking
        /// month, so a sale finds them through the prefix-plus-colon match; they come into service
        /// after the given months.
        /// </summary>
        private void BookBuildingExpansion(bool engine, string siteId, double cost, int months)
        {
            _accountingSystem.RegisterAssetPurchase(_elapsedMonths, _currentDate, (engine ? "motor-building:" : "aircraft-building:") + siteId + ":expansion:" + _elapsedMonths, siteId + " expansion", cost, FixedAssetKind.Plant, _elapsedMonths + months);
        }
        /// <summary>
        /// Records production equipment as a fixed asset under its own equipment id, which
        /// BookEquipmentDisposal later uses to dispose of it.
        /// </summary>
        private void BookEquipmentPurchase(bool engine, string siteId, double cost)
        {
            // A zero or negative cost, or no accounting system yet, books nothing.
            if (cost <= 0d || _accountingSystem == null)
            {
                return;
            }
            var equipment = engine ? null : _productionFactory.GetEquipmentForFactory(siteId);
            // The engine path looks the site up by id with First, which throws if no site has that
            // id; the aircraft path asks the factory for the equipment at that site.
            var plant = engine ? _engineManufacturing.Sites.First(site => site.SiteId == siteId) : null;
            string equipmentId = engine ? plant.EquipmentId : equipment.EquipmentId;
            int installation = engine ? plant.InstallationMonthsRemaining : equipment.InstallationMonthsRemaining;
            // Service start is the booking month plus the months of installation still remaining.
            _accountingSystem.RegisterAssetPurchase(_elapsedMonths, _currentDate, equipmentId, (engine ? "Motor" : "Aircraft") + " production equipment at " + siteId, cost, FixedAssetKind.Equipment, _elapsedMonths + installation);
        }
        /// <summary>
        /// Relocation is booked as an operating expense, not added to the asset's value.
        /// </summary>
        private void BookEquipmentRelocation(string equipmentId, double cost)
        {
            // The reference joins equipment id, month and the current transaction count, so two
            // relocations of the same equipment in one month get different references.
            _accountingSystem.RegisterOperatingExpense(_elapsedMonths, _currentDate, cost, "Production equipment relocation: " + equipmentId, "relocation:" + equipmentId + ":" + _elapsedMonths + ":" + _accountingSystem.GetTransactions().Count);
            // Inventory is revalued after the expense, using the same valuation as
            // RefreshAccountingInventory.
            RefreshAccountingInventory();
        }
        /// <summary>
        /// Sells a building; with accrual accounting the recorded assets are disposed, otherwise
        /// the proceeds are booked as cash income.
        /// </summary>
        private void BookBuildingDisposal(bool engine, string siteId, double proceeds)
        {
            if (_accountingSystem == null)
            {
                return;
            }
            if (!_accountingSystem.AccrualEnabled)
            {
                // Without accrual there are no tracked assets to retire, so the sale is simple
                // income recorded with the current inventory value.
                _accountingSystem.RegisterContractIncome(_elapsedMonths, _currentDate, proceeds, CalculateInventoryWithSupport(_productionFactory.WarehouseUnitsByDesign, BuildProductionCatalog(false, true)), "Factory asset sale.", null);
                return;
            }
            string prefix = (engine ? "motor-building:" : "aircraft-building:") + siteId;
            // Matches the construction asset by exact id and expansions by prefix plus ":", so
            // "aircraft-building:F1" does not catch "aircraft-building:F10"; assets already
            // disposed are skipped.
            var assets = _accountingSystem.GetAssets().Where(a => !a.Disposed && (a.AssetId == prefix || a.AssetId.StartsWith(prefix + ":", StringComparison.Ordinal))).ToArray();
            // All proceeds go on the first matched asset and the rest are retired at zero; e.g. a
            // site with one construction and two expansions gives three disposals, and only the
            // first carries the sale price.
            for (int index = 0; index < assets.Length; index++) _accountingSystem.RegisterAssetDisposal(_elapsedMonths, _currentDate, assets[index].AssetId, index == 0 ? proceeds : 0d, "Factory sale: " + siteId);
            // This check comes after the loop, but with no matches the loop booked nothing, so the
            // exception leaves the ledger unchanged.
            if (assets.Length == 0) throw new InvalidOperationException("A factory sale requires its recorded acquisition cost.");
        }
        /// <summary>
        /// Sells stored equipment; with accrual it disposes of the asset by equipment id, otherwise
        /// it books the proceeds as cash income.
        /// </summary>
        private void BookEquipmentDisposal(string equipmentId, double proceeds)
        {
            if (_accountingSystem == null)
            {
                return;
            }
            if (_accountingSystem.AccrualEnabled)
            {
                _accountingSystem.RegisterAssetDisposal(_elapsedMonths, _currentDate, equipmentId, proceeds, "Stored production equipment sale.");
                return;
            }
            _accountingSystem.RegisterContractIncome(_elapsedMonths, _currentDate, proceeds, CalculateInventoryWithSupport(_productionFactory.WarehouseUnitsByDesign, BuildProductionCatalog(false, true)), "Stored production equipment sale.", null);
        }
        /// <summary>
        /// Values warehouse stock through the production catalog and stores it as the month's
        /// inventory snapshot; does nothing until both accounting and the production factory exist.
        /// </summary>
        private void RefreshAccountingInventory()
        {
            if (_accountingSystem == null || _productionFactory == null)
            {
                return;
            }
            _accountingSystem.UpdateInventorySnapshot(_elapsedMonths, _currentDate, CalculateInventoryWithSupport(_productionFactory.WarehouseUnitsByDesign, BuildProductionCatalog(false, true)));
        }
        /// <summary>
        /// Closes the month in the ledger, then checks that the balance sheet still balances.
        /// </summary>
        private void CloseAccountingMonth()
        {
            if (_accountingSystem == null)
            {
                return;
            }
            // Inventory is refreshed first so the closing figures include the stock as it stands
            // now.
            RefreshAccountingInventory();
            _accountingSystem.CloseMonth(_elapsedMonths, _currentDate);
            var balance = _accountingSystem.GetBalanceSheet(null);
            // The tolerance scales with total assets but never drops below one hundredth; e.g.
            // 1,000,000,000 of assets allows a 0.1 difference, while 1,000,000 would allow 0.0001
            // and so uses the 0.01 floor.
            double tolerance = Math.Max(0.01, Math.Abs(balance.TotalAssets) * 1E-10);
            if (Math.Abs(balance.BalanceDifference) > tolerance)
            {
                // Throwing stops the month advance from going on with a ledger that does not
                // balance.
                throw new InvalidOperationException("Accounting does not balance: " + balance.BalanceDifference);
            }
        }
        /// <summary>
        /// Draws one item's figures from its warehouse history over months 0 to the current month,
        /// together with the research cost allocated to it by the caller.
        /// </summary>
        private void DrawItemAccountingSummary(string itemId, double researchAllocation)
        {
            var totals = BuildWarehouseHistory(itemId, 0, _elapsedMonths).Totals;
            DrawParameterValueRow("Historical finished production cost", FormatCurrency(totals.ProductionCost));
            DrawParameterValueRow("Current stock book value", totals.ClosingStockValue.HasValue ? FormatCurrency(totals.ClosingStockValue.Value) : "No recorded stock");
            DrawParameterValueRow("Realized revenue / cost", FormatCurrency(totals.Revenue) + " / " + FormatCurrency(totals.RealizedCost));
            DrawParameterValueRow("Realized gross profit", FormatCurrency(totals.GrossProfit));
            // Units used in aircraft assembly are shown only when present and are labelled so they
            // are not read as sales.
            if (totals.AssemblyCost > 0)
            {
                DrawParameterValueRow("Transferred to aircraft (not a sale)", FormatCurrency(totals.AssemblyCost));
            }
            DrawParameterValueRow("Allocated research cost", FormatCurrency(researchAllocation));
            if (s_unifiedMachineReportDepth == 0) GUILayout.Label("Item figures use recorded historical costs. Company depreciation, unallocated overhead, interest and income tax are shown in Finance.");
        }
        /// <summary>
        /// Follows SourceResearchId links back to the first engine design that has no source, or
        /// whose id matches no saved design, and returns that id.
        /// </summary>
        private string EngineFamilyRoot(string id)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // The seen set stops the walk when a link chain loops back on itself.
            while (seen.Add(id))
            {
                // Linear search of saved engines on each step of the chain.
                var design = _savedEngines.FirstOrDefault(e => e.ResearchId == id);
                if (design == null || string.IsNullOrWhiteSpace(design.SourceResearchId)) return id;
                id = design.SourceResearchId;
            }
            // Reached only on a loop; the ordinal-smallest id in the loop is returned, so each
            // member gets the same root, e.g. A->B->A gives "A" whether the walk starts from A or
            // from B.
            return seen.OrderBy(v => v, StringComparer.Ordinal).First();
        }
        /// <summary>
        /// Builds engine and airframe parts groups, passes the airframe snapshot to the production
        /// factory, and moves spare-part targets onto group ids.
        /// </summary>
        private void RefreshPartsGroups()
        {
            if (_calculationScopeDepth > 0 && _scopePartsGroupsRefreshed) return;
            // Only engines that are approved or whose research is completed are grouped.
            foreach (var design in _savedEngines.Where(e => e.ApprovedYear.HasValue || _researchBoard?.IsCompleted(ResearchSubjectType.Engine, e.ResearchId) == true))
            {
                // Designs that already have a group keep it; only new ones are resolved.
                if (_enginePartsGroups.GetGroupId(design.ResearchId) == null)
                {
                    // The resolver gets the design, its family root and a comparer that returns
                    // the percentage difference between two engines built at a reference date.
                    _enginePartsGroups.Resolve(design.ResearchId, EngineFamilyRoot(design.ResearchId), (a, b) =>
                    {
                        var left = _savedEngines.FirstOrDefault(e => e.ResearchId == a); var right = _savedEngines.FirstOrDefault(e => e.ResearchId == b);
                        // If either id has no saved design, the comparer reports a full 100
                        // percent difference.
                        return left != null && right != null ? MachineSimilarityCalculator.EngineDifference(BuildSavedEngineAtReferenceDate(left), BuildSavedEngineAtReferenceDate(right), true).DifferencePercent : 100d;
                    });
                }
            }
            _airframePartsGroups.MergeFamilyGroups();
            // Airframe designs are grouped by family research id, after family groups are merged
            // and only for designs ready for production.
            foreach (var design in _savedAircraftDesigns.Where(IsAircraftDesignReadyForProduction))
            {
                _airframePartsGroups.ResolveFamily(design.CatalogItem.DesignId, design.FamilyResearchId);
            }
            // The factory gets a snapshot taken after grouping, so production sees the updated
            // group ids.
            _productionFactory?.SetAirframePartsGroups(_airframePartsGroups.CreateSnapshot());
            // ToArray copies the entries so the dictionary can be changed inside the loop; targets
            // already keyed by their group id, or with no group, stay as they are.
            foreach (var stock in _airframeSparePartStockTargets.ToArray())
            {
                string group = _airframePartsGroups.GetGroupId(stock.Key) ?? stock.Key;
                if (group == stock.Key) continue;
                _airframeSparePartStockTargets.TryGetValue(group, out int value);
                // Targets are added into the group's total, computed as long and capped at
                // int.MaxValue; e.g. {D1: 5, G: 3} with D1 in group G becomes {G: 8}.
                _airframeSparePartStockTargets[group] = (int)Math.Min(int.MaxValue, (long)value + stock.Value);
                _airframeSparePartStockTargets.Remove(stock.Key);
            }
            // Marks the work done for the current calculation scope so repeated calls inside it
            // return at the check above.
            if (_calculationScopeDepth > 0) _scopePartsGroupsRefreshed = true;
        }
    }
}
