/*
 * Defines the data shapes the launch runner keeps in memory and in its save payload, plus a small
 * engine supply that reads the runner's own state. SavedFamilyDesign and SavedAircraftDesign
 * normalize their inputs when built, while the *State classes beside them hold the same fields as
 * plain settable properties with default values. RunnerGameSavePayload gathers UI selections,
 * designer inputs, lists of those state records and subsystem snapshots into one object. Map-like
 * data is stored as lists of key/value entry classes. ManufacturedAircraftEngineSupply resolves an
 * aircraft design to its engine research id through the runner's saved designs, then subtracts
 * reserved replacement engines from the manufactured stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Engines;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Machines;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch;

public sealed partial class GalviVoLaunchRunner : MonoBehaviour
{
    /// <summary>
    /// Immutable width and height pair for a screen resolution choice. Label formats them for
    /// display, so 1920 and 1080 give "1920 x 1080".
    /// </summary>
    private readonly struct ResolutionOption
    {
        public ResolutionOption(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public string Label => $"{Width} x {Height}";
    }

    /// <summary>
    /// In-memory family design whose constructor forces wing values into allowed ranges. Later code
    /// can therefore rely on stored values without checking them again. Unlike the constructor
    /// arguments, the stored properties cannot be changed afterwards, apart from the technology
    /// snapshot and the research references.
    /// </summary>
    private sealed class SavedFamilyDesign
    {
        public SavedFamilyDesign(
            string name,
            string familyId,
            int lockedEngineCount,
            StructureType lockedStructureType,
            MaterialType lockedMaterialType,
            double wingAreaSquareMeters,
            double wingAspectRatio,
            WingPosition wingPosition,
            WingShape wingShape,
            WingProfileType wingProfile,
            AircraftAllowedEngineFamily allowedEngineFamily,
            AircraftConstructionStandard constructionStandard,
            bool useModularWingProfile = true,
            double wingDesignSpeedKph = 350.0,
            double wingPayloadAgility = 0,
            double wingProfileEfficiency = 50.0,
            AirframeTechnologySnapshot? technologySnapshot = null,
            AircraftFamilyDefinition? referenceFamilyDefinition = null,
            AircraftTypeDefinition? referenceTypeDefinition = null)
        {
            Name = name;
            FamilyId = familyId;
            LockedEngineCount = lockedEngineCount;
            LockedStructureType = lockedStructureType;
            LockedMaterialType = lockedMaterialType;
            // The lower bound keeps wing area at least 1.0 square meter, so an input of 0.5 or a
            // negative value is stored as 1.0. The upper bound is the shared
            // TypeWingAreaMaxSquareMeters limit.
            WingAreaSquareMeters = Math.Clamp(wingAreaSquareMeters, 1.0, TypeWingAreaMaxSquareMeters);
            WingAspectRatio = ClampWingAspectRatio(wingAspectRatio);
            WingPosition = wingPosition;
            WingShape = wingShape;
            WingProfile = NormalizeFamilyWingProfile(wingProfile);
            AllowedEngineFamily = allowedEngineFamily;
            ConstructionStandard = constructionStandard;
            UseModularWingProfile = useModularWingProfile;
            // The three wing profile values all go through SnapWingProfileValue, each with its own
            // bounds and step. The defaults 350 and 50 for speed and efficiency match the defaults
            // on SavedFamilyDesignState, so a state record missing those values builds the same
            // design as one that omits them here.
            WingDesignSpeedKph = SnapWingProfileValue(wingDesignSpeedKph, 100.0, 2000.0, 50.0);
            WingPayloadAgility = SnapWingProfileValue(wingPayloadAgility, -100.0, 100.0, 5.0);
            WingProfileEfficiency = SnapWingProfileValue(wingProfileEfficiency, 0.0, 100.0, 5.0);
            TechnologySnapshot = technologySnapshot;
            ReferenceFamilyDefinition = referenceFamilyDefinition;
            ReferenceTypeDefinition = referenceTypeDefinition;
        }

        public string Name { get; }
        public string FamilyId { get; }
        public int LockedEngineCount { get; }
        /// <summary>
        /// EngineLayout is not a constructor parameter. It keeps its default unless it is set in an
        /// object initializer at construction time.
        /// </summary>
        public EngineLayout EngineLayout { get; init; }
        public StructureType LockedStructureType { get; }
        public MaterialType LockedMaterialType { get; }
        public double WingAreaSquareMeters { get; }
        public double WingAspectRatio { get; }
        public WingPosition WingPosition { get; }
        public WingShape WingShape { get; }
        public WingProfileType WingProfile { get; }
        public bool UseModularWingProfile { get; }
        public double WingDesignSpeedKph { get; }
        public double WingPayloadAgility { get; }
        public double WingProfileEfficiency { get; }
        public AircraftAllowedEngineFamily AllowedEngineFamily { get; }
        public AircraftConstructionStandard ConstructionStandard { get; }
        public AirframeTechnologySnapshot? TechnologySnapshot { get; private set; }
        /// <summary>
        /// Replaces the snapshot after construction. Passing null clears it.
        /// </summary>
        public void SetTechnologySnapshot(AirframeTechnologySnapshot? snapshot) => TechnologySnapshot = snapshot;
        public AircraftFamilyDefinition? ReferenceFamilyDefinition { get; private set; }
        public AircraftTypeDefinition? ReferenceTypeDefinition { get; private set; }
        /// <summary>
        /// Copies both reference definitions from the given aircraft, overwriting any references
        /// that were passed to the constructor.
        /// </summary>
        public void SetResearchReference(GalviVo.Core.Aircraft.Aircraft aircraft)
        {
            ReferenceFamilyDefinition = aircraft.FamilyDefinition;
            ReferenceTypeDefinition = aircraft.TypeDefinition;
        }
    }

    /// <summary>
    /// In-memory aircraft design that ties a catalog item to its engine, family and type research
    /// ids, and tracks lifecycle years. Approval, frozen date and decommissioning are the only
    /// parts that change after construction.
    /// </summary>
    private sealed class SavedAircraftDesign
    {
        public SavedAircraftDesign(
            string name,
            FactoryAircraftTypeCatalogItem catalogItem,
            string engineResearchId,
            string familyResearchId,
            string typeResearchId,
            string aircraftPictureId,
            int developmentStartedYear,
            int variantDevelopmentStartedYear,
            int? typeVersionDevelopmentBaselineYear = null,
            string sourceTypeResearchId = "",
            int? approvedYear = null,
            int? frozenYear = null,
            int? frozenMonth = null,
            bool isDecommissioned = false)
        {
            Name = name;
            CatalogItem = catalogItem;
            EngineResearchId = engineResearchId;
            FamilyResearchId = familyResearchId;
            TypeResearchId = typeResearchId;
            // A null picture id becomes an empty string, so readers never see null here.
            AircraftPictureId = aircraftPictureId ?? string.Empty;
            // Falls back first on the normalized baseline year and, when that is null, on the year
            // of SimulationDate.GalviVoStart. This must run before the next two lines, because
            // both use DevelopmentStartedYear as their own fallback.
            DevelopmentStartedYear = NormalizeRequiredYear(developmentStartedYear, NormalizeOptionalYear(typeVersionDevelopmentBaselineYear) ?? SimulationDate.GalviVoStart.Year);
            VariantDevelopmentStartedYear = NormalizeRequiredYear(variantDevelopmentStartedYear, DevelopmentStartedYear);
            // Because of the fallback, TypeVersionDevelopmentBaselineYear is never null after
            // construction, even though its type allows null. With no baseline and a development
            // start of 1950, it becomes 1950.
            TypeVersionDevelopmentBaselineYear = NormalizeOptionalYear(typeVersionDevelopmentBaselineYear) ?? DevelopmentStartedYear;
            SourceTypeResearchId = sourceTypeResearchId ?? string.Empty;
            ApprovedYear = NormalizeOptionalYear(approvedYear);
            // The frozen date is stored only if year and month together form a valid date.
            // Otherwise both fields end up null.
            SetFrozenDate(frozenYear, frozenMonth);
            IsDecommissioned = isDecommissioned;
        }

        public string Name { get; }
        public FactoryAircraftTypeCatalogItem CatalogItem { get; }
        public string EngineResearchId { get; }
        public string FamilyResearchId { get; }
        public string TypeResearchId { get; }
        public string AircraftPictureId { get; }
        public int DevelopmentStartedYear { get; }
        public int VariantDevelopmentStartedYear { get; }
        public int? TypeVersionDevelopmentBaselineYear { get; }
        public string SourceTypeResearchId { get; }
        public int? ApprovedYear { get; private set; }
        public int? FrozenYear { get; private set; }
        public int? FrozenMonth { get; private set; }
        public bool IsDecommissioned { get; private set; }

        /// <summary>
        /// A frozen date counts only when both parts are present. A year without a month reports
        /// false.
        /// </summary>
        public bool HasFrozenDate => FrozenYear.HasValue && FrozenMonth.HasValue;
        /// <summary>
        /// The constructor turns a null source id into an empty string, so a design built without
        /// one is never treated as a type version development.
        /// </summary>
        public bool IsTypeVersionDevelopment => !string.IsNullOrWhiteSpace(SourceTypeResearchId);

        /// <summary>
        /// Nothing in this class sets IsDecommissioned back to false, so decommissioning is one-way
        /// for an instance.
        /// </summary>
        public void Decommission()
        {
            IsDecommissioned = true;
        }

        public void SetApprovedYear(int? approvedYear)
        {
            ApprovedYear = NormalizeOptionalYear(approvedYear);
        }

        /// <summary>
        /// A null date clears both fields. Otherwise year and month are normalized separately. If
        /// either normalization yields null, HasFrozenDate reports false.
        /// </summary>
        public void SetFrozenDate(SimulationDate? date)
        {
            if (!date.HasValue)
            {
                FrozenYear = null;
                FrozenMonth = null;
                return;
            }

            FrozenYear = NormalizeOptionalYear(date.Value.Year);
            FrozenMonth = NormalizeOptionalMonth(date.Value.Month);
        }

        /// <summary>
        /// Delegates to the SimulationDate overload when the pair converts to a date. Otherwise it
        /// clears both fields, so a stale frozen date never survives an invalid update.
        /// </summary>
        public void SetFrozenDate(int? year, int? month)
        {
            if (TryCreateSimulationDate(year, month, out SimulationDate date))
            {
                SetFrozenDate(date);
                return;
            }

            FrozenYear = null;
            FrozenMonth = null;
        }

        /// <summary>
        /// Rebuilds the date from the stored year and month each time it is called. It fails when
        /// either part is missing or the pair does not form a valid date.
        /// </summary>
        public bool TryGetFrozenDate(out SimulationDate date)
            => TryCreateSimulationDate(FrozenYear, FrozenMonth, out date);
    }

    /// <summary>
    /// Immutable bundle describing one request for bonus contracts tied to a historical campaign
    /// event. It carries the event, the balance key, which effect and target month it belongs to,
    /// how many contracts are wanted and a military weight multiplier.
    /// </summary>
    private readonly struct HistoricalCampaignBonusBatchRequest
    {
        public HistoricalCampaignBonusBatchRequest(
            string eventId,
            string eventTitle,
            string balanceKey,
            int effectIndex,
            int targetMonthIndex,
            int requestedContracts,
            double militaryWeightMultiplier)
        {
            EventId = eventId;
            EventTitle = eventTitle;
            BalanceKey = balanceKey;
            EffectIndex = effectIndex;
            TargetMonthIndex = targetMonthIndex;
            RequestedContracts = requestedContracts;
            MilitaryWeightMultiplier = militaryWeightMultiplier;
        }

        public string EventId { get; }
        public string EventTitle { get; }
        public string BalanceKey { get; }
        public int EffectIndex { get; }
        public int TargetMonthIndex { get; }
        public int RequestedContracts { get; }
        public double MilitaryWeightMultiplier { get; }
    }

    /// <summary>
    /// Whole-game save object. Most strings and collections start at empty or new values, so fields
    /// left unfilled still read as empty rather than null. The message strings and snapshot
    /// properties near the end have no initializer and stay at their type's default until assigned.
    /// </summary>
    private sealed class RunnerGameSavePayload
    {
        public int Version { get; set; }
        public string PlayerCompanyName { get; set; } = string.Empty;
        public string EngineDesignName { get; set; } = string.Empty;
        public string AircraftDesignName { get; set; } = string.Empty;
        public string FamilyName { get; set; } = string.Empty;
        public string TypeName { get; set; } = string.Empty;
        public string SelectedAircraftPictureId { get; set; } = string.Empty;
        /// <summary>
        /// Type designer defaults: a 1000-hour service interval, 3 propeller blades and 120 months
        /// of guaranteed support, used whenever these values are not assigned.
        /// </summary>
        public int TypeServiceIntervalHours { get; set; } = 1000;
        public int TypePropellerBladeCount { get; set; } = 3;
        public int TypeGuaranteedSupportMonths { get; set; } = 120;
        public bool IsBankrupt { get; set; }
        public int ElapsedMonths { get; set; }
        public int CurrentYear { get; set; }
        public int CurrentMonth { get; set; }
        public int Tab { get; set; }
        public int FinanceSubTab { get; set; }
        public int CompanySubTab { get; set; }
        public int NavigationModelVersion { get; set; }
        public int FinanceAssetTab { get; set; }
        public int ResearchSubTab { get; set; }
        public int MyMachinesSubTab { get; set; }
        public int SelectedEngineDefinitionIndex { get; set; }
        public int SelectedAirframeDefinitionIndex { get; set; }
        public int SelectedSavedEngineIndex { get; set; }
        public int SelectedSavedFamilyIndex { get; set; }
        public int SelectedSavedAircraftDesignIndex { get; set; }
        public int LockedEngineCount { get; set; }
        public EngineDesignerFamily EngineDesignerFamily { get; set; }
        public AircraftAllowedEngineFamily FamilyAllowedEngineFamily { get; set; }
        public EngineType SelectedPistonArrangement { get; set; }
        public EngineType SelectedJetTurbineType { get; set; }
        public StructureType LockedStructure { get; set; }
        public MaterialType LockedMaterial { get; set; }
        public AircraftConstructionStandard FamilyConstructionStandard { get; set; }
        public AircraftCategory SelectedAircraftCategory { get; set; }
        public int TypeCrewCount { get; set; }
        public TailType TypeTailType { get; set; }
        public WingShape TypeWingShape { get; set; }
        public WingProfileType TypeWingProfile { get; set; }
        public double TypeWingAreaSquareMeters { get; set; }
        public bool TypePayloadLimitEnabled { get; set; }
        public double TypePayloadLimitKilograms { get; set; }
        public FlapType TypeFlapType { get; set; }
        public bool TypeHasLeadingEdgeFlaps { get; set; }
        public bool TypeHasBackupSystems { get; set; }
        public LandingGearType TypeLandingGearType { get; set; }
        public RunwayType TypeRunwayType { get; set; }
        public double TypeCowling { get; set; }
        public double TypeAerodynamicCleanlinessPercent { get; set; }
        public double TypeFuelLiters { get; set; }
        public int TypePrecisionEngineeringLevel { get; set; }
        public int TypeConstructionDurabilityLevel { get; set; }
        public PropellerPitch TypePropellerPitch { get; set; }
        public AircraftNavigationEquipment TypeNavigationEquipment { get; set; }
        public bool TypeHasPassengerCabin { get; set; }
        public bool TypeHasCargoSpace { get; set; }
        public double TypeWeaponPayloadKilograms { get; set; }
        public bool TypeHasSpecialEquipment { get; set; }
        public bool TypeHasCombatEquipment { get; set; }
        public ContractDeliverabilityFilter ContractDeliverabilityFilter { get; set; }
        public ContractDeliveryStatusFilter ContractDeliveryStatusFilter { get; set; }
        public bool ContractRequestedCategoryFilterEnabled { get; set; }
        public AircraftCategory ContractRequestedCategoryFilter { get; set; }
        public int ContractQuantityFilterMin { get; set; }
        public int ContractQuantityFilterMax { get; set; }
        public bool DisablePendingProposalAdvancePrompt { get; set; }
        public NotebookWindowSaveState GovernmentContractNotebookState { get; set; } = new();
        public List<DemandNotebookStateEntry> DemandNotebookStates { get; set; } = new();
        public PopupWindowState PastOrdersWindowState { get; set; } = new();
        public PopupWindowState PendingProposalDialogState { get; set; } = new();
        public PopupWindowState HistoricalCampaignPopupState { get; set; } = new();
        public EngineParameters EngineParameters { get; set; } = new();
        public AirframeParameters BaseAirframeParameters { get; set; } = new();
        /// <summary>
        /// The saved design lists hold the settable state records rather than SavedFamilyDesign or
        /// SavedAircraftDesign, whose constructors and private setters apply normalization.
        /// </summary>
        public List<SavedEngineDesignState> SavedEngines { get; set; } = new();
        public List<SavedFamilyDesignState> SavedFamilies { get; set; } = new();
        public List<SavedAircraftDesignState> SavedAircraftDesigns { get; set; } = new();
        public List<ResearchModifierStateEntry> ResearchModifiersByResearchId { get; set; } = new();
        /// <summary>
        /// Contract and design lookups are kept as lists of key/value entries, so duplicate keys
        /// are possible in the stored form.
        /// </summary>
        public List<StringStringStateEntry> SelectedWarehouseDesignByContractId { get; set; } = new();
        public List<ContractExcludedWarehouseDesignStateEntry> ExcludedWarehouseDesignByContractId { get; set; } = new();
        public List<StringDoubleStateEntry> DeliveredContractProfitById { get; set; } = new();
        public List<StringIntStateEntry> SoldAircraftUnitsByDesignId { get; set; } = new();
        public List<string> FiredHistoricalCampaignEventIds { get; set; } = new();
        public List<HistoricalCampaignArchiveEntry> HistoricalCampaignArchiveEntries { get; set; } = new();
        /// <summary>
        /// Keys compare ordinally, which is case-sensitive and culture-independent. If the setter
        /// assigns another dictionary, that dictionary's comparer applies instead.
        /// </summary>
        public Dictionary<string, int> AirframeSparePartStockTargets { get; set; }
            = new(StringComparer.Ordinal);
        public string ContractActionMessage { get; set; }
        public string FactoryActionMessage { get; set; }
        public string ResearchActionMessage { get; set; }
        public MachineStatisticsSnapshot MachineStatisticsSnapshot { get; set; }
        public ContractBoardSnapshot ContractBoardSnapshot { get; set; }
        public GovernmentContractBoardSnapshot GovernmentContractBoardSnapshot { get; set; }
        public ResearchBoardSnapshot ResearchBoardSnapshot { get; set; }
        /// <summary>
        /// Nullable, so an absent monthly summary can be told apart from an empty one.
        /// </summary>
        public MonthlyCompletionSummarySnapshot? MonthlyCompletionSummary { get; set; }
        public FactoryStateSnapshot FactoryStateSnapshot { get; set; }
        public EngineManufacturingSnapshot EngineManufacturingSnapshot { get; set; }
        public InventoryJournalSnapshot InventoryJournalSnapshot { get; set; }
        public SparePartsGroupRegistrySnapshot EnginePartsGroups { get; set; }
        public SparePartsGroupRegistrySnapshot AirframePartsGroups { get; set; }
        public bool SeparateEngineProduction { get; set; }
        public AccountingSystemSnapshot AccountingSnapshot { get; set; }
        public LoanPortfolioSnapshot LoanPortfolioSnapshot { get; set; }
        public HeadquartersSnapshot HeadquartersSnapshot { get; set; }
        public CompanyRunStatisticsSnapshot CompanyRunStatisticsSnapshot { get; set; }
        public CompanyReputationSnapshot ReputationSnapshot { get; set; }
        public FleetRegistrySnapshot FleetSnapshot { get; set; }
        public MaintenanceFinancialSnapshot MaintenanceFinancialSnapshot { get; set; }
        public int FleetRecordStartYear { get; set; }
        public int FleetRecordStartMonth { get; set; }
    }

    /// <summary>
    /// Notebook window state. It holds flat position and size floats as well as nullable vector
    /// objects for the same values, so either shape can be read.
    /// </summary>
    private sealed class NotebookWindowSaveState
    {
        public bool IsOpen { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float SizeX { get; set; }
        public float SizeY { get; set; }
        public LegacyVector2State? Position { get; set; }
        public LegacyVector2State? Size { get; set; }
    }

    /// <summary>
    /// Pairs an aircraft category with the notebook window state for that category's demand view.
    /// The payload keeps one entry per category in a list.
    /// </summary>
    private sealed class DemandNotebookStateEntry
    {
        public AircraftCategory Category { get; set; }
        public NotebookWindowSaveState State { get; set; } = new();
    }

    /// <summary>
    /// Simple X/Y pair used by the nullable Position and Size of a notebook window state.
    /// </summary>
    private sealed class LegacyVector2State
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>
    /// Stored form of a saved engine design. It has the same year, approval and frozen fields as
    /// aircraft designs, plus a source research id and baseline year for version developments.
    /// </summary>
    private sealed class SavedEngineDesignState
    {
        public string Name { get; set; } = string.Empty;
        public string ResearchId { get; set; } = string.Empty;
        public string EngineDefinitionId { get; set; } = string.Empty;
        public EngineParameters Parameters { get; set; } = new();
        public int DevelopmentStartedYear { get; set; }
        public int VariantDevelopmentStartedYear { get; set; }
        public int? ApprovedYear { get; set; }
        public int? FrozenYear { get; set; }
        public int? FrozenMonth { get; set; }
        public string SourceResearchId { get; set; } = string.Empty;
        public int? VersionDevelopmentBaselineYear { get; set; }
    }

    /// <summary>
    /// Settable mirror of SavedFamilyDesign, including EngineLayout. Values here are not clamped or
    /// snapped. That happens only when a SavedFamilyDesign is constructed from them.
    /// </summary>
    private sealed class SavedFamilyDesignState
    {
        public string Name { get; set; } = string.Empty;
        public string FamilyId { get; set; } = string.Empty;
        public int LockedEngineCount { get; set; }
        public EngineLayout EngineLayout { get; set; }
        public StructureType LockedStructureType { get; set; }
        public MaterialType LockedMaterialType { get; set; }
        public double WingAreaSquareMeters { get; set; }
        public double WingAspectRatio { get; set; }
        public WingPosition WingPosition { get; set; }
        public WingShape WingShape { get; set; }
        public WingProfileType WingProfile { get; set; }
        public bool UseModularWingProfile { get; set; } = true;
        public double WingDesignSpeedKph { get; set; } = 350.0;
        public double WingPayloadAgility { get; set; }
        public double WingProfileEfficiency { get; set; } = 50.0;
        public AircraftAllowedEngineFamily AllowedEngineFamily { get; set; }
        public AircraftConstructionStandard ConstructionStandard { get; set; }
        public AirframeTechnologySnapshot? TechnologySnapshot { get; set; }
        public AircraftFamilyDefinition? ReferenceFamilyDefinition { get; set; }
        public AircraftTypeDefinition? ReferenceTypeDefinition { get; set; }
    }

    /// <summary>
    /// Stored form of a saved aircraft design. It keeps the family and type definitions with a
    /// design id and display name instead of a catalog item object, and it carries the same
    /// lifecycle years and decommission flag.
    /// </summary>
    private sealed class SavedAircraftDesignState
    {
        public string Name { get; set; } = string.Empty;
        public AircraftFamilyDefinition? FamilyDefinition { get; set; }
        public AircraftTypeDefinition? TypeDefinition { get; set; }
        public string EngineResearchId { get; set; } = string.Empty;
        public string FamilyResearchId { get; set; } = string.Empty;
        public string TypeResearchId { get; set; } = string.Empty;
        public string DesignId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string SourceTypeResearchId { get; set; } = string.Empty;
        public string AircraftPictureId { get; set; } = string.Empty;
        public int DevelopmentStartedYear { get; set; }
        public int VariantDevelopmentStartedYear { get; set; }
        public int? ApprovedYear { get; set; }
        public int? FrozenYear { get; set; }
        public int? FrozenMonth { get; set; }
        public int? TypeVersionDevelopmentBaselineYear { get; set; }
        public bool IsDecommissioned { get; set; }
    }

    /// <summary>
    /// Per-research point allocations for reliability, production optimization and fast
    /// development, keyed by research id.
    /// </summary>
    private sealed class ResearchModifierStateEntry
    {
        public string ResearchId { get; set; } = string.Empty;
        public int ReliabilityPoints { get; set; }
        public int ProductionOptimizationPoints { get; set; }
        public int FastDevelopmentPoints { get; set; }
    }

    /// <summary>
    /// One contract id with the list of warehouse design ids excluded for that contract.
    /// </summary>
    private sealed class ContractExcludedWarehouseDesignStateEntry
    {
        public string ContractId { get; set; } = string.Empty;
        public List<string> DesignIds { get; set; } = new();
    }

    /// <summary>
    /// Generic key/value entries that let the payload store string-keyed maps as lists.
    /// </summary>
    private sealed class StringStringStateEntry
    {
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    private sealed class StringDoubleStateEntry
    {
        public string Key { get; set; } = string.Empty;
        public double Value { get; set; }
    }

    private sealed class StringIntStateEntry
    {
        public string Key { get; set; } = string.Empty;
        public int Value { get; set; }
    }

    /// <summary>
    /// Editable draft of engine plant settings. Stock target and part reserve are each kept as a
    /// number and as text, and both text fields start as "0" to match the numeric defaults. All
    /// members are public mutable fields.
    /// </summary>
    private sealed class EnginePlantDraft
    {
        public int Tier;
        public int StockTarget;
        public int PartReserve;
        public string DesignId = string.Empty;
        public string StockTargetText = "0";
        public string PartReserveText = "0";
        public string SourceSignature = string.Empty;
    }

    private sealed partial class ManufacturedAircraftEngineSupply : IValuedExternalAircraftEngineSupply, IExternalAircraftEngineSupply
    {
        /// <summary>
        /// The runner that owns this supply. As a nested class it reads the runner's private design
        /// list and manufacturing state directly.
        /// </summary>
        private readonly GalviVoLaunchRunner _owner;

        public ManufacturedAircraftEngineSupply(GalviVoLaunchRunner owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Readable by callers, but only this class can set it.
        /// </summary>
        public double LastConsumptionCost { get; private set; }

        /// <summary>
        /// Finds the first saved aircraft design whose catalog design id equals the given id, using
        /// ordinal string equality, and returns its engine research id. It returns null when no
        /// design matches.
        /// </summary>
        private string EngineId(string aircraftId)
            => _owner._savedAircraftDesigns
                .FirstOrDefault(design => design.CatalogItem.DesignId == aircraftId)?
                .EngineResearchId;

        /// <summary>
        /// Available count is manufactured units minus reserved replacement engines, floored at
        /// zero. With 10 units and 3 reserved the result is 7. With 2 units and 5 reserved the
        /// subtraction gives -3, which becomes 0.
        /// </summary>
        public int AvailableEngines(string aircraftId)
        {
            string engineId = EngineId(aircraftId);
            // An aircraft id with no matching saved design reports zero engines rather than
            // failing.
            if (engineId == null)
            {
                return 0;
            }

            int reserved = _owner.GetReservedReplacementEngines(engineId);
            return Math.Max(0, _owner._engineManufacturing.GetEngineUnits(engineId) - reserved);
        }
    }
}
