/*
 * Prices maintenance and service offers from saved aircraft and engine designs, builds the engine
 * and aircraft catalogues, and keeps the per-frame caches behind the contract screens. An offer
 * from LifecycleCostCalculator goes through RepriceMaintenanceOffer, which replaces its unit
 * prices with prices of reference aircraft and engines built without their own research points.
 * While _calculationScopeDepth is above zero, the _scope* dictionaries hold built engines,
 * aircraft and catalogues per saved design. While _contractUiCacheActive is set, the _contractUi*
 * dictionaries memoise evaluations and prices; BeginContractUiCache sets it and clears them
 * whenever its input snapshot changes. The Unity Awake, Update and OnDestroy hooks run setup,
 * per-frame notebook capture and teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Campaign;
using GalviVo.Game.Audio;
using GalviVo.Game.GovernmentContracts;

namespace GalviVo.Game.Launch;

/// <summary>
/// First Unity entry point.
/// </summary>
public sealed partial class GalviVoLaunchRunner : MonoBehaviour
{
    /// <summary>
    /// Part and replacement prices per saved engine design, filled only while the contract UI cache
    /// is active and emptied by ClearContractUiCache.
    /// </summary>
    private readonly Dictionary<SavedEngineDesign, (double PartPrice, double ReplacementPrice)> _contractUiEnginePrices = [];


    /// <summary>
    /// A design or engine with no parts group uses its own id as its group. A preview aircraft
    /// replaces the catalogue aircraft, so unsaved edits can be priced. Without an explicit
    /// reliability, the aircraft's overall reliability goes through
    /// ResolveEffectiveAircraftReliability first.
    /// </summary>
    private ServiceOfferSnapshot BuildCombinedMaintenanceOffer(
        SavedAircraftDesign saved, double? reliability = null, Aircraft? preview = null)
    {
        // Group lookups below read _airframePartsGroups and _enginePartsGroups, so these are
        // refreshed first.
        RefreshPartsGroups();
        string designId = saved.CatalogItem.DesignId;
        string air = _airframePartsGroups!.GetGroupId(designId) ?? designId;
        string eng = _enginePartsGroups!.GetGroupId(saved.EngineResearchId) ?? saved.EngineResearchId;
        Aircraft aircraft = preview ?? saved.CatalogItem.Aircraft;
        ServiceOfferSnapshot offer = LifecycleCostCalculator.CreateEngineLifecycleServiceOffer(
            aircraft, reliability ?? ResolveEffectiveAircraftReliability(aircraft.Performance.OverallReliability), saved.EngineResearchId, air, eng);
        return RepriceMaintenanceOffer(offer);
    }

    /// <summary>
    /// Builds the engine with empty research modifier points, so prices reflect the base design and
    /// not its own research. It is cached per saved design only inside a calculation scope; outside
    /// one each call builds a new engine.
    /// </summary>
    private Engine BuildReferenceEngine(SavedEngineDesign saved)
    {
        if (_calculationScopeDepth > 0 && _scopeReferenceEngines.TryGetValue(saved, out Engine? cached)) return cached;
        Engine engine = BuildSavedEngineWithResearch(saved, new TypeResearchModifierPoints());
        if (_calculationScopeDepth > 0) _scopeReferenceEngines[saved] = engine;
        return engine;
    }

    /// <summary>
    /// Builds the engine with its own research points at its reference date: the frozen approval
    /// date when it has one, otherwise today. Inside a calculation scope the result is reused per
    /// saved design.
    /// </summary>
    private Engine BuildSavedEngineAtReferenceDate(SavedEngineDesign saved)
    {
        if (_calculationScopeDepth > 0 && _scopeSavedEngines.TryGetValue(saved, out Engine cached)) return cached;
        // Research points are looked up by the engine's own research id, unlike the reference
        // engine, which gets none.
        Engine engine = BuildSavedEngineWithResearch(saved, GetResearchModifierPoints(ResearchSubjectType.Engine, saved.ResearchId));
        if (_calculationScopeDepth > 0) _scopeSavedEngines[saved] = engine;
        return engine;
    }

    /// <summary>
    /// A frozen engine is built with the technology of its frozen date, so later technology no
    /// longer changes an approved engine; an unfrozen one follows the current date.
    /// </summary>
    private Engine BuildSavedEngineWithResearch(SavedEngineDesign saved, TypeResearchModifierPoints researchModifiers)
    {
        return saved.TryGetFrozenDate(out SimulationDate frozenDate)
            ? _engineBuilder.Build(saved.Definition, saved.Parameters, _historicalCampaignTechnologyProgression.ResolveForDate(frozenDate), researchModifiers)
            : _engineBuilder.Build(saved.Definition, saved.Parameters, researchModifiers);
    }

    /// <summary>
    /// False when no saved engine has the research id or it cannot be built, so callers fall back
    /// instead of failing.
    /// </summary>
    private bool TryBuildSavedEngineSnapshot(string researchId, out Engine engine)
    {
        // The out value is set before any return, so it stays null on both failure paths.
        engine = null;
        if (!TryGetSavedEngineDesignByResearchId(researchId, out SavedEngineDesign saved)) return false;
        try
        {
            engine = BuildSavedEngineAtReferenceDate(saved);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds "engine.name" from the name and appends ".2", ".3", ... while a saved engine or a
    /// research project already holds the id, so a new engine never inherits another's research.
    /// </summary>
    private string CreateUniqueEngineResearchId(string name)
    {
        // Example: if the base id and base id ".2" are both held, the loop stops at ".3". When
        // _researchBoard is null, only saved engines count as holders.
        string baseId = BuildNamedId("engine", name, "player");
        string researchId = baseId;
        // The condition is re-evaluated after each suffix change, and the first free id ends the
        // loop.
        for (int suffix = 2;
             _savedEngines.Any(e => e.ResearchId == researchId)
             || (_researchBoard?.TryGetResearchCost(ResearchSubjectType.Engine, researchId, out _) ?? false);
             suffix++)
        {
            researchId = baseId + "." + suffix;
        }

        return researchId;
    }

    /// <summary>
    /// Reference aircraft drop member research from the family, the installed engines and the type.
    /// Airframe part prices then come from the base design. The cache is checked before the factory
    /// null check, so a cached aircraft is returned even without a factory.
    /// </summary>
    private Aircraft BuildReferenceAircraft(SavedAircraftDesign saved)
    {
        if (_calculationScopeDepth > 0 && _scopeReferenceAircraft.TryGetValue(saved, out Aircraft? cached))
            return cached;
        if (_aircraftFactory is null) throw new InvalidOperationException("Aircraft factory is not initialized.");
        // The family keeps the saved engine's technology but gets empty research points for both
        // the airframe and the installed engines.
        AircraftFamilyDefinition familyWithoutMemberResearch = ResolveFamilyDefinitionWithSavedEngineTechnology(saved)
            .WithResearchModifiers(new TypeResearchModifierPoints())
            .WithInstalledEngineResearchModifiers(new TypeResearchModifierPoints());
        AircraftTypeDefinition typeWithoutMemberResearch = saved.CatalogItem.Aircraft.TypeDefinition;
        // Every listed type property is copied and only ResearchModifiers is reset. A property
        // added to the type definition is not carried over unless it is listed here.
        AircraftTypeDefinition referenceType = new()
        {
            Id = typeWithoutMemberResearch.Id, FamilyId = typeWithoutMemberResearch.FamilyId,
            DisplayName = typeWithoutMemberResearch.DisplayName, EngineDelta = typeWithoutMemberResearch.EngineDelta,
            AirframeDelta = typeWithoutMemberResearch.AirframeDelta,
            NavigationEquipment = typeWithoutMemberResearch.NavigationEquipment,
            HasPassengerCabin = typeWithoutMemberResearch.HasPassengerCabin,
            HasCargoSpace = typeWithoutMemberResearch.HasCargoSpace,
            WeaponPayloadKilograms = typeWithoutMemberResearch.WeaponPayloadKilograms,
            HasSpecialEquipment = typeWithoutMemberResearch.HasSpecialEquipment,
            HasCombatEquipment = typeWithoutMemberResearch.HasCombatEquipment,
            PropellerPitch = typeWithoutMemberResearch.PropellerPitch,
            PropellerBladeCount = typeWithoutMemberResearch.PropellerBladeCount,
            ConstructionDurabilityLevel = typeWithoutMemberResearch.ConstructionDurabilityLevel,
            ServiceIntervalHours = typeWithoutMemberResearch.ServiceIntervalHours,
            GuaranteedSupportMonths = typeWithoutMemberResearch.GuaranteedSupportMonths,
            ResearchModifiers = new TypeResearchModifierPoints(),
            TechnologySnapshot = typeWithoutMemberResearch.TechnologySnapshot,
            TechnologyModelVersion = typeWithoutMemberResearch.TechnologyModelVersion
        };
        // Savings and recurring terms share one frozen technology cost, even if
        // selecting the reference year changes later generated technology.
        Aircraft referenceAircraft = saved.TryGetFrozenDate(out SimulationDate frozenDate)
            ? BuildAircraftForDate(familyWithoutMemberResearch, referenceType, frozenDate)
            : _aircraftFactory.CreateAircraft(familyWithoutMemberResearch, referenceType);
        // Cached only inside a calculation scope; otherwise the next call builds the aircraft
        // again.
        if (_calculationScopeDepth > 0) _scopeReferenceAircraft[saved] = referenceAircraft;
        return referenceAircraft;
    }

    /// <summary>
    /// Both the airframe and the exact engine must be saved designs, or this throws. The airframe
    /// group id must match a saved design id. An engine group with no saved anchor engine falls
    /// back to the exact engine. Part prices come from the group anchor, and replacement prices
    /// come from the exact installed engine.
    /// </summary>
    private ServiceOfferSnapshot RepriceMaintenanceOffer(ServiceOfferSnapshot offer)
    {
        // The parts policy is applied before validation and pricing, so any change it makes is
        // what gets validated and repriced.
        offer = FleetServiceBalance.ApplyCurrentPartsPolicy(offer);
        offer.Validate();
        // An id with no group is taken as its own group.
        string aircraftGroup = _airframePartsGroups!.GetGroupId(offer.AirframePartsGroupId) ??
                               offer.AirframePartsGroupId;
        SavedAircraftDesign aircraftReference =
            _savedAircraftDesigns.FirstOrDefault(d => d.CatalogItem.DesignId == aircraftGroup)
            ?? throw new InvalidOperationException("Airframe reference design is unavailable for maintenance pricing.");
        EngineMaintenanceSpecification engineTerms = offer.EngineMaintenance;
        SavedEngineDesign exactEngine = _savedEngines.FirstOrDefault(e => e.ResearchId == engineTerms.EngineDesignId)
            ?? throw new InvalidOperationException("Exact installed engine is unavailable for maintenance pricing.");
        string engineGroup = _enginePartsGroups!.GetGroupId(engineTerms.PartsGroupId) ?? engineTerms.PartsGroupId;
        SavedEngineDesign engineAnchor = _savedEngines.FirstOrDefault(e => e.ResearchId == engineGroup) ?? exactEngine;
        // Example: an airframe part price of 1200 with 3 spare parts per service gives a service
        // price per event of 3600.
        double airframePrice = ContractUiAirframePartPrice(aircraftReference);
        ServiceOfferSnapshot result = offer with
        {
            SparePartUnitPrice = airframePrice,
            ServicePricePerEvent = airframePrice * offer.SparePartsPerService,
            EngineMaintenance = engineTerms with
            {
                PartUnitPrice = ContractUiEnginePrices(engineAnchor).PartPrice,
                // Replacement keeps the exact selected engine and its own manufacturing cost.
                ReplacementUnitPrice = ContractUiEnginePrices(exactEngine).ReplacementPrice
            },
            EngineGroups = offer.EngineGroups.Select(g => g with
            {
                Maintenance = g.Maintenance with
                {
                    PartUnitPrice = ContractUiEnginePrices(engineAnchor).PartPrice,
                    ReplacementUnitPrice = ContractUiEnginePrices(exactEngine).ReplacementPrice
                }
            }).ToArray()
        };
        // With groups present, the top-level engine terms are overwritten by the first group's
        // terms, so the two always agree.
        if (result.EngineGroups.Count > 0)
            result = result with { EngineMaintenance = result.EngineGroups[0].Maintenance };
        // Validated again after repricing, since the prices and engine terms have changed.
        result.Validate();
        return result;
    }

    /// <summary>
    /// Engines with no parts group, or a whitespace one, are left out. An engine is the group
    /// anchor when its group id equals its own research id. Each engine is built with its own
    /// research at its reference date. The map uses ordinal keys and is built once per calculation
    /// scope.
    /// </summary>
    private Dictionary<string, EngineManufacturingCatalogItem> BuildEngineManufacturingCatalog()
    {
        if (_calculationScopeDepth > 0 && _scopeEngineCatalog is not null) return _scopeEngineCatalog;
        RefreshPartsGroups();
        Dictionary<string, EngineManufacturingCatalogItem> result = new(StringComparer.Ordinal);
        foreach (SavedEngineDesign saved in _savedEngines)
        {
            string? group = _enginePartsGroups!.GetGroupId(saved.ResearchId);
            if (!string.IsNullOrWhiteSpace(group))
                result[saved.ResearchId] = new EngineManufacturingCatalogItem(
                    saved.ResearchId,
                    group,
                    BuildSavedEngineAtReferenceDate(saved))
                {
                    IsPartsGroupAnchor = group == saved.ResearchId
                };
        }

        if (_calculationScopeDepth > 0) _scopeEngineCatalog = result;
        return result;
    }

    /// <summary>
    /// Maps design id to catalogue item. Active-developed-only keeps the designs in service and
    /// ready for production (what the factories may build); otherwise decommissioned designs stay
    /// in, since their stock, fleet and spare parts still need valuing and supplying, and designs
    /// not yet ready for production (drafts) join only when asked. Within a calculation scope each
    /// of the catalogues is built once.
    /// </summary>
    private IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> BuildProductionCatalog(
        bool activeDevelopedOnly = false, bool includeDrafts = false)
    {
        (bool Full, bool IncludeDrafts) key = (!activeDevelopedOnly, includeDrafts && !activeDevelopedOnly);
        // The key merges cases: with activeDevelopedOnly, includeDrafts is ignored, so both of
        // those calls share key (false, false).
        if (_calculationScopeDepth > 0 && _scopeAircraftCatalogs.TryGetValue(key, out var cached)) return cached;
        Dictionary<string, FactoryAircraftTypeCatalogItem> result = new(StringComparer.Ordinal);
        foreach (SavedAircraftDesign saved in _savedAircraftDesigns)
        {
            bool ready = IsAircraftDesignReadyForProduction(saved);
            // Full catalogue: designs ready for production, decommissioned ones included, plus
            // unready ones when drafts are asked for. Active catalogue: ready and not
            // decommissioned. Example: a decommissioned ready design appears only in the full
            // catalogue.
            if (key.Full ? ready || key.IncludeDrafts : ready && !saved.IsDecommissioned)
                result[saved.CatalogItem.DesignId] = saved.CatalogItem;
        }

        if (_calculationScopeDepth > 0) _scopeAircraftCatalogs[key] = result;
        return result;
    }

    /// <summary>
    /// An airframe id is in use when it has a parts group or the production factory holds its spare
    /// parts; without a factory the count is zero. An engine id is also in use through engine or
    /// part stock, a site building it, or a work order naming it as engine or parts group. A
    /// manufacturing snapshot is created on each engine call.
    /// </summary>
    private bool IsPartsGroupAnchorInUse(string id, bool engine)
    {
        if (!engine)
            return _airframePartsGroups!.GetGroupId(id) is not null ||
                   (_productionFactory?.GetAirframeSparePartUnits(id) ?? 0) > 0;
        return _enginePartsGroups!.GetGroupId(id) is not null ||
               _engineManufacturing.GetEngineUnits(id) > 0 || _engineManufacturing.GetPartUnits(id) > 0 ||
               _engineManufacturing.Sites.Any(s => s.EngineDesignId == id) ||
               _engineManufacturing.CreateSnapshot().WorkOrders.Any(w => w.EngineDesignId == id || w.PartsGroupId == id);
    }

    private ServiceOfferSnapshot CreateCivilContractServiceOffer(
        Aircraft aircraft,
        ContractRequirements requirements,
        double reliability)
    {
        // A design matches either by the same aircraft instance or by the same type id, so rebuilt
        // aircraft of a saved type still match.
        SavedAircraftDesign? saved = _savedAircraftDesigns.FirstOrDefault(d =>
            ReferenceEquals(d.CatalogItem.Aircraft, aircraft) ||
            d.CatalogItem.Aircraft.TypeDefinition.Id == aircraft.TypeDefinition.Id);
        // Aircraft with no saved design get the generic contract offer, without repricing.
        if (saved is null)
            return LifecycleCostCalculator.CreateContractServiceOffer(aircraft, requirements, reliability);
        // Contracts with a lifecycle model version above zero set the support months to their
        // required minimum. Older ones keep the type's own guarantee.
        return BuildCombinedMaintenanceOffer(saved, reliability, aircraft) with
        {
            GuaranteedSupportMonths = requirements.LifecycleModelVersion > 0
                ? requirements.MinimumSupportMonths
                : aircraft.TypeDefinition.GuaranteedSupportMonths
        };
    }

    /// <summary>
    /// Draws with Unity IMGUI on each GUI pass. Without a reference id there is no family or group
    /// to show, so only a hint is drawn.
    /// </summary>
    private void DrawEngineSimilarity(Engine preview, string? referenceId)
    {
        if (string.IsNullOrWhiteSpace(referenceId))
        {
            GUILayout.Label("Save this engine, or develop a version, to compare its family and compatible parts.");
            return;
        }

        RefreshPartsGroups();
        string root = EngineFamilyRoot(referenceId);
        string? group = _enginePartsGroups!.GetGroupId(referenceId);
        // An unassigned group shows a pending note. Otherwise the anchor engine's name is shown,
        // or the raw group id when no saved engine holds that id.
        string groupText = group is null
            ? "assigned on approval"
            : _savedEngines.FirstOrDefault(e => e.ResearchId == group)?.Name ?? group;
        GUILayout.Label($"Engine parts group: {groupText}");
        // The toggle state is kept in a field so it persists between GUI passes.
        _showEngineSimilarity =
            GUILayout.Toggle(_showEngineSimilarity, "Compare engine family (parts sharing: difference <=10%)");
        if (!_showEngineSimilarity) return;
        // Every saved engine with the same family root is compared, including the referenced
        // engine itself when it is saved.
        foreach (SavedEngineDesign saved in _savedEngines.Where(e => EngineFamilyRoot(e.ResearchId) == root))
        {
            MachineSimilarityResult similarity =
                MachineSimilarityCalculator.EngineDifference(preview, BuildSavedEngineAtReferenceDate(saved));
            GUILayout.Label(
                $"{saved.Name}: {FormatUiNumber(similarity.DifferencePercent, "0.0")}% different · {(similarity.CanShareParts ? "parts-compatible" : "separate parts")}");
        }

        GUILayout.Label(
            "Shared parts never imply automatic substitution of a complete engine. Groups check every member to prevent cumulative version drift.");
    }

    private ContractEvaluationReport EvaluateContractForUi(
        Contract contract, ContractBoard board, Aircraft aircraft)
    {
        // Outside an active cache every call evaluates afresh. Inside one, results are memoised
        // per contract and aircraft pair until the cache is cleared.
        if (!_contractUiCacheActive) return board.Evaluate(contract, aircraft);
        (Contract Contract, Aircraft Aircraft) key = (contract, aircraft);
        if (!_contractUiEvaluations.TryGetValue(key, out ContractEvaluationReport? report))
        {
            report = board.Evaluate(contract, aircraft);
            _contractUiEvaluations.Add(key, report);
        }

        return report;
    }

    private double ContractUiAirframePartPrice(SavedAircraftDesign saved)
    {
        // Priced from the reference aircraft, so the design's own research does not change the
        // airframe part price.
        if (_contractUiCacheActive && _contractUiAirframePartPrices.TryGetValue(saved, out double cached))
            return cached;
        double result = FleetServiceBalance.AirframePartUnitPrice(BuildReferenceAircraft(saved));
        if (_contractUiCacheActive) _contractUiAirframePartPrices.Add(saved, result);
        return result;
    }

    private (double PartPrice, double ReplacementPrice) ContractUiEnginePrices(SavedEngineDesign saved)
    {
        // Both prices come from one reference engine, which is built without research points.
        if (_contractUiCacheActive && _contractUiEnginePrices.TryGetValue(saved, out var cached)) return cached;
        Engine reference = BuildReferenceEngine(saved);
        (double, double) result = (FleetServiceBalance.EnginePartUnitPrice(reference),
            FleetServiceBalance.ReplacementEngineUnitPrice(reference));
        if (_contractUiCacheActive) _contractUiEnginePrices.Add(saved, result);
        return result;
    }

    private void Awake()
    {
        // Display settings are applied first. An existing music player on the object is reused
        // rather than adding a second one. TryInitialize runs last, after the save system, build
        // manifest and intro texture are loaded.
        ApplySavedDisplaySettings();
        _musicPlaylistPlayer = gameObject.TryGetComponent(out MusicPlaylistPlayer existingPlayer) ? existingPlayer :
                               gameObject.AddComponent<MusicPlaylistPlayer>();
        InitializeSaveSystem();
        LoadBuildManifest();
        LoadIntroBackgroundTexture();
        TryInitialize();
    }

    private System.IDisposable BeginContractUiCache()
    {
        // Snapshot of everything the contract UI results depend on. Only the year and month of the
        // date are used.
        List<object?> inputs =
        [
            _contractBoard, _productionFactory, _researchBoard, _currentDate.Year, _currentDate.Month,
            _headquarters.CompanyQualityLevel, _reputation.PriceMultiplier,
            _aviationFuelMarket.Get(_currentDate, true).DollarsPerKilogram,
            _aviationFuelMarket.Get(_currentDate, false).DollarsPerKilogram
        ];
        foreach (Contract contract in _contractBoard!.OpenContracts)
        {
            inputs.Add(contract);
            inputs.Add(contract.Requirements.EconomicSnapshot);
            inputs.Add(contract.RemainingMonths);
        }

        foreach (SavedAircraftDesign saved in _savedAircraftDesigns)
        {
            inputs.Add(saved);
            inputs.Add(saved.CatalogItem);
            inputs.Add(saved.IsDecommissioned);
            inputs.Add(IsAircraftDesignReadyForProduction(saved));
        }

        foreach (SavedEngineDesign saved in _savedEngines)
        {
            inputs.Add(saved);
            inputs.Add(saved.ApprovedYear ?? 0);
            inputs.Add(saved.FrozenYear ?? 0);
            inputs.Add(saved.FrozenMonth ?? 0);
        }

        // Dictionaries are read in ordinal key order, so the snapshot does not depend on
        // enumeration order.
        foreach (KeyValuePair<string, TypeResearchModifierPoints> modifiers
                 in _researchModifiersByResearchId.OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            inputs.Add(modifiers.Key);
            inputs.Add(modifiers.Value.ReliabilityPoints);
            inputs.Add(modifiers.Value.ProductionOptimizationPoints);
            inputs.Add(modifiers.Value.FastDevelopmentPoints);
        }

        // Inventory changes how many mandatory parts remain; contract loads do
        // not occupy another route unit's stock and therefore are not an input.
        foreach (KeyValuePair<string, int> warehouse in _productionFactory!.WarehouseUnitsByDesign
                     .OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            inputs.Add(warehouse.Key);
            inputs.Add(warehouse.Value);
        }

        // Any difference in value, order or count clears every contract UI cache before the new
        // snapshot is stored. Adding or closing a contract or design changes the count.
        if (!_contractUiInputs.SequenceEqual(inputs))
        {
            ClearContractUiCache();
            _contractUiInputs = inputs.ToArray();
        }

        _contractUiCacheActive = true;
        // The returned scope is meant to be held by the caller for the span of the cached work.
        return new ContractUiCacheScope(this);
    }

    private void ClearContractUiCache()
    {
        _contractUiCacheActive = false;
        // Emptying the stored inputs ensures the next BeginContractUiCache sees a mismatch, since
        // its snapshot always has items.
        _contractUiInputs = [];
        _contractUiAvailability.Clear();
        _contractUiCandidates.Clear();
        _contractUiEvaluations.Clear();
        _contractUiAirframePartPrices.Clear();
        _contractUiEnginePrices.Clear();
    }

    private void OnDestroy()
    {
        _historicalCampaignImageLoader.Dispose();
        // The texture is destroyed explicitly and the field is nulled, so no stale reference is
        // left behind.
        if (_modifierTooltipCircleTexture is not null)
        {
            Destroy(_modifierTooltipCircleTexture);
            _modifierTooltipCircleTexture = null;
        }
    }

    /// <summary>
    /// Runs every frame, so the stored notebook state follows the open window. When the window is
    /// null, the last stored state is kept.
    /// </summary>
    private void Update()
    {
        if (_governmentContractNotebookWindow is not null)
            _governmentContractNotebookState =
                CloneGovernmentContractNotebookState(_governmentContractNotebookWindow.CaptureState());
        CaptureDemandNotebookStates();
    }
}
