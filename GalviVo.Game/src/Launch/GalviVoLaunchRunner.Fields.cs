/*
 * Holds the whole mutable state of the launch runner MonoBehaviour, split off from its behaviour:
 * inspector-serialized defaults, designer inputs, saved designs, campaign, loan, fleet, factory
 * and finance state, per-frame UI buffers and lookup caches. Fields marked readonly keep one
 * collection or calculator for the life of the component, so their contents are changed in place,
 * while the others can be swapped for new objects. Field initializers cannot read instance
 * members, which is why the notebook states and JSON settings come from static factory methods.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Physics;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Campaign;
using GalviVo.Game.Machines;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Engine and airframe spare parts get separate registries, and neither is readonly, so
        /// either can be replaced wholesale with a new registry.
        /// </summary>
        private SparePartsGroupRegistry _enginePartsGroups = new SparePartsGroupRegistry();
        private SparePartsGroupRegistry _airframePartsGroups = new SparePartsGroupRegistry();
        /// <summary>
        /// Starts as an empty array rather than null, so code reading it needs no null check.
        /// </summary>
        private object[] _contractUiInputs = Array.Empty<object>();
        /// <summary>
        /// No comparer is passed, so lookups use the default equality of Contract.
        /// </summary>
        private readonly Dictionary<Contract, ContractAvailabilitySnapshot> _contractUiAvailability = new Dictionary<Contract, ContractAvailabilitySnapshot>();
        private readonly Dictionary<Contract, IReadOnlyList<ContractDeliveryCandidate>> _contractUiCandidates = new Dictionary<Contract, IReadOnlyList<ContractDeliveryCandidate>>();
        /// <summary>
        /// Keyed by a tuple, so a report is found only when both the contract and the aircraft
        /// match.
        /// </summary>
        private readonly Dictionary<(Contract Contract, Aircraft Aircraft), ContractEvaluationReport> _contractUiEvaluations = new Dictionary<(Contract Contract, Aircraft Aircraft), ContractEvaluationReport>();
        /// <summary>
        /// Keyed by design object with the default equality of SavedAircraftDesign.
        /// </summary>
        private readonly Dictionary<SavedAircraftDesign, double> _contractUiAirframePartPrices = new Dictionary<SavedAircraftDesign, double>();

        /// <summary>
        /// The Header attribute only groups the following serialized fields under a caption in the
        /// Unity inspector.
        /// </summary>
        [Header("Default Definition IDs")]
        [SerializeField] private string _engineDefinitionId = "eng.piston.sport";
        /// <summary>
        /// As a SerializeField, a value saved in the scene or prefab replaces this initializer when
        /// Unity deserializes the component.
        /// </summary>
        [SerializeField] private string _airframeDefinitionId = "air.sport.light";

        [Header("Family Defaults")]
        [SerializeField] private int _defaultEngineCount = 1;
        /// <summary>
        /// The underscore is a C# digit separator, so this is 92000.0.
        /// </summary>
        [SerializeField] private double _baseDevelopmentCost = 92_000.0;
        [SerializeField] private double _baseDevelopmentManDays = 240.0;

        /// <summary>
        /// Ten top-level tab labels, and their order fixes the index each tab has in this array.
        /// </summary>
        private readonly string[] _tabs =
        {
            "Engine Designer",
            "Airframe + Type",
            "My Machines",
            "Engineering",
            "Demand",
            "Factory",
            "Contracts",
            "Government Contracts",
            "Finance",
            "Headquarters"
        };

        /// <summary>
        /// Six finance sub-tab labels, indexed in the order listed.
        /// </summary>
        private readonly string[] _financeSubTabs =
        {
            "Overview",
            "Income Statement",
            "Cash Flow",
            "Assets & Debt",
            "Taxes",
            "Journal"
        };

        /// <summary>
        /// Two engineering sub-tab labels.
        /// </summary>
        private readonly string[] _researchSubTabs =
        {
            "Current Engineering",
            "For Approval"
        };

        /// <summary>
        /// Three sub-tab labels for the machines view.
        /// </summary>
        private readonly string[] _myMachinesSubTabs =
        {
            "Engines",
            "Families + Types",
            "Operating Fleet"
        };

        /// <summary>
        /// One instance each of the atmosphere, aerodynamics and compliance helpers is created per
        /// runner.
        /// </summary>
        private readonly IsaAtmosphereModel _atmosphereModel = new IsaAtmosphereModel();
        private readonly AerodynamicsCalculator _aerodynamicsCalculator = new AerodynamicsCalculator();
        private readonly CategoryComplianceEvaluator _categoryComplianceEvaluator = new CategoryComplianceEvaluator();

        /// <summary>
        /// Engines, families and aircraft types each have their own list, and the selection indices
        /// further down point into them.
        /// </summary>
        private readonly List<SavedEngineDesign> _savedEngines = new List<SavedEngineDesign>();
        private readonly List<SavedFamilyDesign> _savedFamilies = new List<SavedFamilyDesign>();
        private readonly List<SavedAircraftDesign> _savedAircraftDesigns = new List<SavedAircraftDesign>();
        private readonly List<AircraftPictureOption> _aircraftPictureOptions = new List<AircraftPictureOption>();
        private readonly List<Contract> _lastGeneratedContracts = new List<Contract>();
        /// <summary>
        /// Ordinal comparison makes contract-id keys match only on exact, case-sensitive
        /// characters, whatever the culture.
        /// </summary>
        private readonly Dictionary<string, string> _selectedWarehouseDesignByContractId = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Each contract id maps to its own set of excluded design ids, so a contract with no
        /// exclusions may have no entry at all.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _excludedWarehouseDesignByContractId = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        private readonly Dictionary<string, double> _deliveredContractProfitById = new Dictionary<string, double>(StringComparer.Ordinal);
        private readonly MachineStatisticsLedger _machineStatistics = new MachineStatisticsLedger();
        /// <summary>
        /// Quantities are kept as raw text per id, not as numbers, so input that is only partly
        /// typed can still be held.
        /// </summary>
        private readonly Dictionary<string, string> _governmentDeliveryQuantityInputById = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _factoryScrapQuantityInputByDesignId = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Modifier points are looked up by research id, using ordinal comparison.
        /// </summary>
        private readonly Dictionary<string, TypeResearchModifierPoints> _researchModifiersByResearchId =
            new Dictionary<string, TypeResearchModifierPoints>(StringComparer.Ordinal);
        /// <summary>
        /// Collapsed family and type ids and expanded diagnostic ids are kept as sets, so adding an
        /// id twice has no extra effect, and all three start empty.
        /// </summary>
        private readonly HashSet<string> _collapsedMyMachinesFamilyIds = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _collapsedMyMachinesTypeIds = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _expandedContractDiagnosticIds = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The campaign state, its archive and its technology progression are readonly, so they
        /// live as long as this component and are updated in place.
        /// </summary>
        private readonly HistoricalCampaignState _historicalCampaignState = new HistoricalCampaignState();
        private readonly List<HistoricalCampaignArchiveEntry> _historicalCampaignArchive = new List<HistoricalCampaignArchiveEntry>();
        private readonly HistoricalCampaignTechnologyProgression _historicalCampaignTechnologyProgression = new HistoricalCampaignTechnologyProgression();
        private readonly FactoryAccountingCalculator _factoryAccountingCalculator = new FactoryAccountingCalculator();
        private readonly ContractPricingCalculator _contractPricingCalculator = new ContractPricingCalculator();
        private readonly ResearchCalculator _researchCalculator = new ResearchCalculator();
        private readonly HistoricalCampaignImageLoader _historicalCampaignImageLoader =
            new HistoricalCampaignImageLoader();
        private readonly HistoricalCampaignPopupWindow _historicalCampaignPopupWindow =
            new HistoricalCampaignPopupWindow();
        /// <summary>
        /// Loans, headquarters and run statistics are not readonly, so each can be replaced by a
        /// freshly built or loaded object.
        /// </summary>
        private LoanPortfolio _loanPortfolio = new LoanPortfolio();
        private HeadquartersState _headquarters = new HeadquartersState();
        private CompanyRunStatistics _companyRunStatistics = new CompanyRunStatistics();

        /// <summary>
        /// The definition lists are not readonly, so a whole new list can be assigned.
        /// </summary>
        private List<EngineDefinition> _engineDefinitions = new List<EngineDefinition>();
        private List<AirframeDefinition> _airframeDefinitions = new List<AirframeDefinition>();
        /// <summary>
        /// Engine parameters and base airframe parameters start from default-constructed objects.
        /// </summary>
        private EngineParameters _engineParameters = new EngineParameters();
        private AirframeParameters _baseAirframeParameters = new AirframeParameters();

        /// <summary>
        /// Each view keeps its own status string, and all of them start empty.
        /// </summary>
        private string _enginePreviewError = string.Empty;
        private string _aircraftPreviewError = string.Empty;
        /// <summary>Why the last type save was refused; kept apart from the preview error, which every redraw clears.</summary>
        private string _aircraftSaveError = string.Empty;
        private string _contractActionMessage = string.Empty;
        private string _governmentContractActionMessage = string.Empty;
        private string _governmentDeliveryActionMessage = string.Empty;
        private string _campaignActionMessage = string.Empty;
        /// <summary>
        /// Static factory methods supply the initial notebook states, since a field initializer
        /// cannot call an instance method.
        /// </summary>
        private GovernmentContracts.ContractUIState _governmentContractNotebookState = CreateDefaultGovernmentContractNotebookState();
        private GovernmentContracts.ContractUIState _demandNotebookState = CreateDefaultDemandNotebookState();
        /// <summary>
        /// Pinned demand categories are held in a list, so order is kept and nothing stops the same
        /// category appearing twice.
        /// </summary>
        private readonly List<AircraftCategory> _pinnedDemandCategories = new List<AircraftCategory>();
        private string _factoryActionMessage = string.Empty;
        private string _researchActionMessage = string.Empty;
        private string _initError = string.Empty;

        /// <summary>
        /// -1 is outside every valid list index, so each of these starts with nothing selected.
        /// </summary>
        private int _selectedSavedEngineIndex = -1;
        private int _selectedSavedFamilyIndex = -1;
        private int _selectedSavedAircraftDesignIndex = -1;
        private int _engineCompareReferenceIndex = -1;
        private int _typeCompareReferenceIndex = -1;
        /// <summary>
        /// The locked engine count is held apart from the serialized default count, and both start
        /// at 1.
        /// </summary>
        private int _lockedEngineCount = 1;
        /// <summary>
        /// The designer starts with the propeller engine family, the inline piston arrangement and
        /// the turbofan turbine type.
        /// </summary>
        private AircraftAllowedEngineFamily _familyAllowedEngineFamily = AircraftAllowedEngineFamily.Propeller;
        private EngineType _selectedPistonArrangement = EngineType.Inline;
        private EngineType _selectedJetTurbineType = EngineType.Turbofan;
        /// <summary>
        /// The airframe starts locked to monocoque structure and aluminium material.
        /// </summary>
        private StructureType _lockedStructure = StructureType.Monocoque;
        private MaterialType _lockedMaterial = MaterialType.Aluminum;

        private string _engineDesignName = "Prototype Engine";
        private string _aircraftDesignName = "Prototype Aircraft";
        private string _familyName = "Player Family";
        private string _typeName = "Player Variant";
        /// <summary>
        /// No picture is chosen at first, because the id starts empty.
        /// </summary>
        private string _selectedAircraftPictureId =
            string.Empty;
        /// <summary>
        /// Default type inputs: two crew, 36 m² of wing, a 1000 kg payload limit and 1500 L of
        /// fuel.
        /// </summary>
        private int _typeCrewCount = 2;
        private WingProfileType _typeWingProfile = WingProfileType.Naca4DigitLight;
        private double _typeWingAreaSquareMeters = 36.0;
        private double _typePayloadLimitKilograms = 1000.0;
        private FlapType _typeFlapType = FlapType.Plain;
        private LandingGearType _typeLandingGearType = LandingGearType.Fixed;
        private RunwayType _typeRunwayType = RunwayType.Short;
        /// <summary>
        /// Cowling starts at the fractional value 0.55.
        /// </summary>
        private double _typeCowling = 0.55;
        private double _typeFuelLiters = 1500.0;

        /// <summary>
        /// The simulation clock starts at the predefined start date, and the fleet record start at
        /// 263 begins there too.
        /// </summary>
        private SimulationDate _currentDate = SimulationDate.GalviVoStart;
        /// <summary>
        /// int.MinValue lies below any real year, so it cannot equal a year taken from the date.
        /// </summary>
        private int _lastLoggedTechnologyModifierYear = int.MinValue;
        /// <summary>
        /// The contract quantity filter starts as the range 5 to 500.
        /// </summary>
        private int _contractQuantityFilterMin = 5;
        private int _contractQuantityFilterMax = 500;
        /// <summary>
        /// Each research-edit id starts empty, meaning no research entry is being edited.
        /// </summary>
        private string _editingEngineResearchId = string.Empty;
        private string _editingFamilyResearchId = string.Empty;
        private string _editingTypeResearchId = string.Empty;
        /// <summary>
        /// Unity Rect takes x, y, width and height, so the past-orders window opens 980 by 620 at
        /// position (120, 100).
        /// </summary>
        private Rect _pastOrdersWindowRect = new Rect(120.0f, 100.0f, 980.0f, 620.0f);
        private Rect _governmentPastOrdersWindowRect = new Rect(140.0f, 110.0f, 980.0f, 620.0f);
        /// <summary>
        /// The dialog rects start at the origin and carry only their size.
        /// </summary>
        private Rect _pendingProposalAdvanceDialogRect = new Rect(0.0f, 0.0f, 620.0f, 190.0f);
        private Rect _emergencyLoanDialogRect = new Rect(0.0f, 0.0f, 720.0f, 300.0f);
        private Rect _firstDesignApprovalDialogRect = new Rect(0.0f, 0.0f, 520.0f, 160.0f);
        /// <summary>
        /// The loan amount is raw text with spaces between digit groups, so it has to be parsed
        /// before use.
        /// </summary>
        private string _loanAmountInput = "100 000 000";
        /// <summary>
        /// The term is held as an index into a list of choices, starting at 2.
        /// </summary>
        private int _loanTermIndex = 2;
        private string _loanActionMessage = string.Empty;
        /// <summary>
        /// Prepayment text and the chosen strategy are kept per loan id in two parallel
        /// dictionaries.
        /// </summary>
        private readonly Dictionary<string, string> _loanPrepaymentInputs =
            new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _loanPrepaymentStrategies =
            new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Slider text buffers and focus flags are keyed by slider id and split by double and int
        /// sliders, so the same id can be used once as each kind without clashing.
        /// </summary>
        private readonly Dictionary<string, string> _doubleSliderInputBuffer =
            new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _intSliderInputBuffer =
            new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, bool> _doubleSliderHadFocus =
            new Dictionary<string, bool>(StringComparer.Ordinal);
        private readonly Dictionary<string, bool> _intSliderHadFocus =
            new Dictionary<string, bool>(StringComparer.Ordinal);
        /// <summary>
        /// Tooltip entries for one frame are keyed by modifier id.
        /// </summary>
        private readonly Dictionary<string, ModifierTooltipFrameEntry> _modifierTooltipEntries =
            new Dictionary<string, ModifierTooltipFrameEntry>(StringComparer.Ordinal);
        private string _modifierTooltipHoverCandidateId = string.Empty;
        /// <summary>
        /// Starts at float.MaxValue, the largest float, so it sits above any finite distance.
        /// </summary>
        private float _modifierTooltipHoverCandidateDistance = float.MaxValue;
        /// <summary>
        /// The tracked and visible tooltip ids are held separately, so an id can be tracked before
        /// it is shown.
        /// </summary>
        private string _modifierTooltipTrackedId = string.Empty;
        private string _modifierTooltipVisibleId = string.Empty;
        /// <summary>
        /// The JSON serializer settings for saves are built once by a static factory and then
        /// reused.
        /// </summary>
        private readonly JsonSerializerSettings _saveJsonSettings = CreateSaveJsonSettings();
        /// <summary>
        /// The build manifest starts as a default-constructed object and is not readonly, so it can
        /// be replaced.
        /// </summary>
        private RuntimeData.GalviVoBuildManifest _buildManifest =
            new RuntimeData.GalviVoBuildManifest();
        private string _saveActionMessage = string.Empty;
        private string _playerCompanyName = "Player Company";
        /// <summary>
        /// The resolution options list and the label array are separate fields, so any change to
        /// one has to be matched in the other for the labels to stay in step with the options.
        /// </summary>
        private readonly List<ResolutionOption> _availableResolutionOptions =
            new List<ResolutionOption>();
        private string[] _availableResolutionLabels = Array.Empty<string>();
        private string _optionsActionMessage = string.Empty;

        /// <summary>
        /// The engine manufacturing network is not readonly and can be replaced as a whole.
        /// </summary>
        private EngineManufacturingNetwork _engineManufacturing = new EngineManufacturingNetwork();
        /// <summary>
        /// Engine production starts as separate.
        /// </summary>
        private bool _separateEngineProduction = true;
        private string _enginePlantMessage = string.Empty;
        /// <summary>
        /// Plant drafts are keyed by string id with ordinal comparison.
        /// </summary>
        private readonly Dictionary<string, EnginePlantDraft> _enginePlantDrafts = new Dictionary<string, EnginePlantDraft>(StringComparer.Ordinal);

        /// <summary>
        /// A nullable int lets a baseline be recorded as having no target at all, which is
        /// different from a target of zero.
        /// </summary>
        private readonly Dictionary<string, int?> _stockTargetEditBaselines =
            new Dictionary<string, int?>(StringComparer.Ordinal);
        private float _installationCardsWidth = 900.0f;
        /// <summary>
        /// No comparer is passed here, but the default string equality is ordinal as well, so these
        /// keys match the same way as the ordinal dictionaries.
        /// </summary>
        private readonly Dictionary<string, Rect> _factoryPlannerControlRects = new Dictionary<string, Rect>();
        private readonly Dictionary<string, bool> _factoryPlannerControlEnabled = new Dictionary<string, bool>();
        private string _factoryChoiceOpen = string.Empty;
        private string _factoryPlannerSelection = string.Empty;
        /// <summary>
        /// Starts as an empty array of planner rows.
        /// </summary>
        private FactoryPlannerRow[] _factoryPlannerRows = Array.Empty<FactoryPlannerRow>();
        /// <summary>
        /// Keyed by the building-size enum, so each size can hold at most one texture.
        /// </summary>
        private readonly Dictionary<FactoryBuildingSize, Texture2D> _factoryBuildingTextures =
            new Dictionary<FactoryBuildingSize, Texture2D>();

        /// <summary>
        /// Parts-target and stock-limit drafts are keyed by string id with ordinal comparison.
        /// </summary>
        private readonly Dictionary<string, AirframePartsTargetDraft> _airframePartsTargetDrafts = new Dictionary<string, AirframePartsTargetDraft>(StringComparer.Ordinal);
        private readonly Dictionary<string, AircraftStockLimitDraft> _aircraftStockLimitDrafts = new Dictionary<string, AircraftStockLimitDraft>(StringComparer.Ordinal);
        private readonly HashSet<string> _expandedFactoryProductionDetails = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// The report range starts as empty text.
        /// </summary>
        private string _financeReportFrom = string.Empty;
        private string _financeReportTo = string.Empty;
        private string _financeReportJournalSearch = string.Empty;
        /// <summary>
        /// Both -1 values lie outside any index, so no group and no journal entry start selected or
        /// expanded.
        /// </summary>
        private int _financeReportSelectedGroup = -1;
        private int _financeReportExpandedEntry = -1;
        private bool _financeReportRevenueLine = true;
        private bool _financeReportNetLine = true;
        /// <summary>
        /// The cached revision starts at -1 instead of zero.
        /// </summary>
        private long _financeReportCachedRevision = -1L;
        /// <summary>
        /// The history starts as an empty array typed as a read-only list.
        /// </summary>
        private IReadOnlyList<MonthlyAccountingSnapshot> _financeReportHistory = Array.Empty<MonthlyAccountingSnapshot>();
        /// <summary>
        /// The grouped start, end and grain all start at -1.
        /// </summary>
        private int _financeReportGroupedStart = -1;
        private int _financeReportGroupedEnd = -1;
        private int _financeReportGroupedGrain = -1;
        private FinanceReportingBucket[] _financeReportBuckets = Array.Empty<FinanceReportingBucket>();
        private AccountingJournalEntry[] _financeReportJournalRows = Array.Empty<AccountingJournalEntry>();
        /// <summary>
        /// The journal cache holds its own revision, range and search text apart from the grouped
        /// cache.
        /// </summary>
        private long _financeReportJournalRevision = -1L;
        private int _financeReportJournalStart = -1;
        private int _financeReportJournalEnd = -1;
        private string _financeReportJournalCachedSearch = string.Empty;
        /// <summary>
        /// The balance cache keeps a revision and a month, both starting at -1.
        /// </summary>
        private long _financeReportBalanceRevision = -1L;
        private int _financeReportBalanceMonth = -1;
        private bool _financeIncomeCostsExpanded = true;
        /// <summary>
        /// -1 means no tax year is chosen yet.
        /// </summary>
        private int _financeTaxSelectedYear = -1;
        private float _financeWorkspaceWidth = 1280.0f;
        /// <summary>
        /// Control rects are keyed by name with ordinal comparison.
        /// </summary>
        private readonly Dictionary<string, Rect> _financeControlRects =
            new Dictionary<string, Rect>(StringComparer.Ordinal);
        private string _financeDetailLabel = string.Empty;
        private string _financeDetailNote = string.Empty;
        private string _financeDetailSearch = string.Empty;
        /// <summary>
        /// The last drawn page starts at -1, which is outside any page index.
        /// </summary>
        private int _financeLastDrawnPage = -1;
        /// <summary>
        /// The service revenue cache has its own revision and range, each starting at -1.
        /// </summary>
        private long _financeServiceRevenueRevision = -1L;
        private int _financeServiceRevenueStart = -1;
        private int _financeServiceRevenueEnd = -1;

        /// <summary>
        /// The registry is built with a fixed unsigned 64-bit argument, so every new runner starts
        /// its fleet from the same value.
        /// </summary>
        private FleetRegistry _fleet = new FleetRegistry(24581065331920718UL);
        private MaintenanceFinancialLedger _maintenanceFinance = new MaintenanceFinancialLedger();
        private SimulationDate _fleetRecordStartDate = SimulationDate.GalviVoStart;
        private string _selectedFleetDesignId = string.Empty;
        private string _fleetActionMessage = string.Empty;
        private string _selectedFleetEngineId = string.Empty;
        /// <summary>
        /// The forecast horizon is held as an index, starting at 1.
        /// </summary>
        private int _forecastHorizonIndex = 1;
        /// <summary>
        /// The forecast starts as an empty array with an empty cache key.
        /// </summary>
        private SupportForecastPoint[] _supportForecast = Array.Empty<SupportForecastPoint>();
        private string _forecastCacheKey = string.Empty;
        private InventoryJournal _inventoryJournal = new InventoryJournal();
        /// <summary>
        /// The warehouse history cache revision starts at -1, like the other cached revisions.
        /// </summary>
        private long _warehouseHistoryCacheRevision = -1L;
        private string _inventorySelectedItem = string.Empty;
        private int _inventoryMonth = -1;
        /// <summary>
        /// A long id with -1 as the starting value, meaning no movement is selected.
        /// </summary>
        private long _inventorySelectedMovement = -1L;
        /// <summary>
        /// All four inventory filters start as empty text.
        /// </summary>
        private string _inventoryDesignFilter = string.Empty;
        private string _inventoryContractFilter = string.Empty;
        private string _inventorySourceFilter = string.Empty;
        private string _inventoryReasonFilter = string.Empty;
        /// <summary>
        /// The service interval starts at 1000 hours.
        /// </summary>
        private int _typeServiceIntervalHours = 1000;
        private CompanyReputation _reputation = new CompanyReputation();
        private string _factoryForecastCacheKey = string.Empty;
        /// <summary>
        /// Holds twelve slots, all zero when created.
        /// </summary>
        private double[] _factorySupportForecastMd = new double[12];
        /// <summary>
        /// The fuel market is readonly and is created once with the component.
        /// </summary>
        private readonly MonthlyAviationFuelMarket _aviationFuelMarket = new MonthlyAviationFuelMarket();
        private readonly Dictionary<string, Rect> _airframeStageControlRects =
            new Dictionary<string, Rect>(StringComparer.Ordinal);
        private string _pinnedMaintenanceSummary = string.Empty;
        private string _hoveredMaintenanceSummary = string.Empty;
        private string _maintenanceChartCacheKey = string.Empty;
        /// <summary>
        /// Both unit arrays start empty.
        /// </summary>
        private int[] _maintenanceGuaranteedUnits = Array.Empty<int>();
        private int[] _maintenanceActiveUnits = Array.Empty<int>();
        /// <summary>
        /// Stock targets are ints keyed by spare part id, with ordinal comparison.
        /// </summary>
        private readonly Dictionary<string, int> _airframeSparePartStockTargets = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// -1 means no intro campaign is chosen.
        /// </summary>
        private int _selectedIntroCampaignIndex = -1;
        private readonly MonthlyCompletionSummary _monthlyCompletions = new MonthlyCompletionSummary();
        /// <summary>
        /// The key is two bools, so this cache can hold at most four catalogs.
        /// </summary>
        private readonly Dictionary<(bool Full, bool IncludeDrafts), IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem>> _scopeAircraftCatalogs = new Dictionary<(bool Full, bool IncludeDrafts), IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem>>();
        /// <summary>
        /// Saved and reference engines go in separate dictionaries, so one design can map to a
        /// different Engine in each.
        /// </summary>
        private readonly Dictionary<SavedEngineDesign, Engine> _scopeSavedEngines = new Dictionary<SavedEngineDesign, Engine>();
        private readonly Dictionary<SavedEngineDesign, Engine> _scopeReferenceEngines = new Dictionary<SavedEngineDesign, Engine>();
        /// <summary>
        /// Keyed by the design object itself, using default equality.
        /// </summary>
        private readonly Dictionary<SavedAircraftDesign, Aircraft> _scopeReferenceAircraft = new Dictionary<SavedAircraftDesign, Aircraft>();
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        private object[] _governmentAssessmentInputs = Array.Empty<object>();
        /// <summary>
        /// The reservation revision starts at -1, and replacement reservations are counted per
        /// string id.
        /// </summary>
        private long _assemblyReservationRevision = -1L;
        private readonly Dictionary<string, int> _assemblyReplacementReservations =
            new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// The propeller blade count starts at 3.
        /// </summary>
        private int _typePropellerBladeCount = 3;
        private readonly Dictionary<string, Rect> _propulsionControlRects =
            new Dictionary<string, Rect>(StringComparer.Ordinal);
        private string _warehouseHistoryItem = string.Empty;
        private string _warehouseHistoryTitle = string.Empty;
        /// <summary>
        /// The history window opens 1040 by 760 at position (120, 90).
        /// </summary>
        private Rect _warehouseHistoryRect = new Rect(120.0f, 90.0f, 1040.0f, 760.0f);
        /// <summary>
        /// The range is held as an index starting at 1, and -1 means no month is selected.
        /// </summary>
        private int _warehouseHistoryRange = 1;
        private int _warehouseHistorySelectedMonth = -1;
        private string _warehouseHistoryFrom = string.Empty;
        private string _warehouseHistoryTo = string.Empty;
        /// <summary>
        /// The produced, issued and service flags all start switched on.
        /// </summary>
        private bool _warehouseHistoryProduced = true;
        private bool _warehouseHistoryIssued = true;
        private bool _warehouseHistoryService = true;
        /// <summary>
        /// -1 is the starting value, before any grain is set.
        /// </summary>
        private int _warehouseChartPeriodsGrain = -1;
    }
}
