/*
 * Draws the My Machines tab with Unity IMGUI and handles the actions started from it. The aircraft
 * library groups saved designs under families, shows root types first, and indents each design
 * whose lineage resolves back to that root. Collapse state lives in two id sets that persist
 * across frames. The engine and aircraft reports reset an invalid selection index to the first
 * entry before reading it. The aircraft report can decommission a design, which stops its
 * production and clears any editing, version development or comparison state that pointed at it.
 * The designer entry points reset the shared editing fields before loading a saved engine, family
 * or type, and mark it for in-place editing only when the research-status checks allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Accounting;
using GalviVo.Core.Engines;
using GalviVo.Core.Production;
using GalviVo.Core.Research;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Draws one card per family id. A card is either collapsed to a list of model names or
        /// expanded into root types, each followed by its versions. This runs on every IMGUI pass,
        /// so the id set, the sort and the version source map are rebuilt on each draw.
        /// </summary>
        private void DrawMyMachinesFamiliesAndTypesSubTab()
        {
            DrawModernSectionHeader(
                "Aircraft Library",
                "Families group their root types and indented development versions.");

            // The early exit needs both lists to be empty. A saved family with no designs still
            // gets a card, and so does a design whose family is not saved, through the id union
            // below.
            if (_savedFamilies.Count == 0 && _savedAircraftDesigns.Count == 0)
            {
                GUILayout.Label("No families or types saved yet.");
                return;
            }

            // This is the union of the saved family ids and every design's family id. The set
            // drops duplicates, so a family that has both a saved entry and designs appears once.
            var familyIds = new HashSet<string>(StringComparer.Ordinal);
            for (var i = 0; i < _savedFamilies.Count; i++)
            {
                familyIds.Add(_savedFamilies[i].FamilyId);
            }

            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                familyIds.Add(_savedAircraftDesigns[i].FamilyResearchId);
            }

            // Cards are ordered by display name, ignoring case, so the card order follows what the
            // player reads rather than the raw ids.
            var sortedFamilyIds = familyIds
                .OrderBy(ResolveFamilyDisplayNameForMyMachines, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            // The map is built once per draw and shared by every lineage lookup in the loops
            // below.
            var typeSourceById = BuildTypeVersionSourceMap();

            for (var f = 0; f < sortedFamilyIds.Length; f++)
            {
                var familyId = sortedFamilyIds[f];
                var familyName = ResolveFamilyDisplayNameForMyMachines(familyId);
                BeginModernCard();
                var familyCollapsed = _collapsedMyMachinesFamilyIds.Contains(familyId);
                GUILayout.BeginHorizontal();
                // A click flips both the persistent collapsed set and the local flag, so the new
                // state is drawn in this same pass rather than the next one.
                if (GUILayout.Button(familyCollapsed ? "▶" : "▼", GUILayout.Width(26f), GUILayout.Height(22f)))
                {
                    if (familyCollapsed)
                    {
                        _collapsedMyMachinesFamilyIds.Remove(familyId);
                    }
                    else
                    {
                        _collapsedMyMachinesFamilyIds.Add(familyId);
                    }

                    familyCollapsed = !familyCollapsed;
                }

                GUILayout.Label("Family  •  " + familyName, ModernStyle("WT Card Header"));
                GUILayout.EndHorizontal();
                if (familyCollapsed)
                {
                    // A collapsed card lists every design of the family in list order, versions
                    // and decommissioned designs included, and draws no per-type entries.
                    var collapsedModelNames = _savedAircraftDesigns
                        .Where(item => string.Equals(item.FamilyResearchId, familyId, StringComparison.Ordinal))
                        .Select(item => item.Name)
                        .ToArray();
                    GUILayout.Label(collapsedModelNames.Length == 0 ? "Models: none" : "Models: " + string.Join(", ", collapsedModelNames));
                    EndModernCard();
                    // The card opened above is closed before continuing, so this path also leaves
                    // the layout balanced.
                    continue;
                }

                // A design counts as a root when resolving its own type id through the source map
                // gives back that same id. Designs of other families are skipped.
                var rootTypeIndices = new List<int>();
                for (var d = 0; d < _savedAircraftDesigns.Count; d++)
                {
                    var candidate = _savedAircraftDesigns[d];
                    if (!string.Equals(candidate.FamilyResearchId, familyId, StringComparison.Ordinal)
                        || !string.Equals(
                            ResearchVersionLineage.ResolveRootSubjectId(candidate.TypeResearchId, typeSourceById),
                            candidate.TypeResearchId,
                            StringComparison.Ordinal))
                    {
                        continue;
                    }

                    rootTypeIndices.Add(d);
                }

                // Each root is drawn first. Then every other design of the family whose resolved
                // root equals this root's type id is drawn as a version, in list order. All
                // descendants share one indent level, however long their lineage chain is.
                for (var rootIndex = 0; rootIndex < rootTypeIndices.Count; rootIndex++)
                {
                    var rootDesignIndex = rootTypeIndices[rootIndex];
                    var rootDesign = _savedAircraftDesigns[rootDesignIndex];
                    DrawMyMachinesTypeEntry(rootDesignIndex, isVersion: false);
                    for (var d = 0; d < _savedAircraftDesigns.Count; d++)
                    {
                        // A root resolves to itself, so its own index is skipped to keep it from
                        // also being drawn as its own version.
                        if (d == rootDesignIndex)
                        {
                            continue;
                        }

                        var candidate = _savedAircraftDesigns[d];
                        if (!string.Equals(candidate.FamilyResearchId, familyId, StringComparison.Ordinal)
                            || !string.Equals(
                                ResearchVersionLineage.ResolveRootSubjectId(candidate.TypeResearchId, typeSourceById),
                                rootDesign.TypeResearchId,
                                StringComparison.Ordinal))
                        {
                            continue;
                        }

                        DrawMyMachinesTypeEntry(d, isVersion: true);
                    }
                }

                // This label appears when the family has designs but none of them resolve to
                // themselves, or when the family has no designs at all.
                if (rootTypeIndices.Count == 0)
                {
                    GUILayout.Label("No saved types under this family.");
                }

                EndModernCard();
            }
        }

        /// <summary>
        /// Shows the saved parameters of the selected engine, then its evaluated performance,
        /// maintenance details and production counts.
        /// </summary>
        private void DrawMyMachinesSelectedEngineReport()
        {
            DrawModernSectionHeader(
                "Selected Engine",
                "Key performance and approval information for the selected engine.");

            if (_savedEngines.Count == 0)
            {
                GUILayout.Label("No engines saved.");
                return;
            }

            // An out-of-range selection, for example after the engine list shrinks, is reset to
            // the first engine. The new index is stored, so later draws use it too.
            if (_selectedSavedEngineIndex < 0 || _selectedSavedEngineIndex >= _savedEngines.Count)
            {
                _selectedSavedEngineIndex = 0;
            }

            var savedEngine = _savedEngines[_selectedSavedEngineIndex];
            using (BeginUnifiedMachineReport())
            {
                DrawParameterValueRow("Name", savedEngine.Name);
                DrawParameterValueRow("Approved Year", FormatApprovedYear(savedEngine.ApprovedYear));
                DrawParameterValueRow("Engine Type", FormatMachineEngineConfiguration(savedEngine.Definition.EngineType, savedEngine.Parameters));
                // Jet engines report only turbine diameter, converted from meters to centimeters,
                // so 0.85 m shows as 85. Other engines report displacement, boost, optimization
                // height and efficiency instead.
                if (IsJetFamily(savedEngine.Definition.EngineType))
                {
                    DrawParameterValueRow("Turbine Diameter (cm)", FormatUiNumber(savedEngine.Parameters.TurbineDiameterMeters * 100.0, "0"));
                }
                else
                {
                    DrawParameterValueRow("Displacement (L)", FormatUiNumber(savedEngine.Parameters.DisplacementLiters, "0.0"));
                    DrawParameterValueRow("Boost", HumanizeUiToken(savedEngine.Parameters.BoostType.ToString()));
                    DrawParameterValueRow("Optimization Height (m)", FormatUiNumber(savedEngine.Parameters.OptimizationAltitudeMeters, "0"));
                    DrawParameterValueRow("Efficiency Optimizations (%)", FormatUiNumber(savedEngine.Parameters.EfficiencyOptimizationsPercent, "0.0"));
                }

                // Any exception while building the engine or drawing its rows shows a single error
                // line. Rows drawn before the failure stay in the report.
                try
                {
                    var engine = BuildSavedEngineAtReferenceDate(savedEngine);
                    // The row label follows the evaluated output kind: power in kW or thrust in N
                    // at the three listed altitudes.
                    DrawParameterValueRow(
                        engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
                            ? "Power 0/5000/10000 m (kW)"
                            : "Thrust 0/5000/10000 m (N)",
                        FormatMachineEngineOutput(engine));
                    // The consumption unit is chosen by engine family: per newton for jets and per
                    // kilowatt-hour for everything else.
                    var consumptionUnit = IsJetFamily(engine.Definition.EngineType) ? "L/N" : "L/kWh";
                    DrawParameterValueRow("Specific Fuel Consumption (" + consumptionUnit + ")", FormatUiNumber(ResolveEngineSpecificFuelConsumption(engine), "0.0000"));
                    DrawParameterValueRow("Reliability", FormatUiNumber(engine.Performance.Reliability, "0.000"));
                    DrawParameterValueRow("Weight (kg)", FormatUiNumber(engine.Performance.Weight.Kilograms, "0.0"));
                    DrawParameterValueRow("Parts Cost", FormatUiNumber(engine.Performance.Cost, "0"));
                    DrawParameterValueRow("Complete Production Cost", FormatUiNumber(engine.Performance.CompleteProductionCost, "0"));
                    DrawParameterValueRow("Production MD", FormatUiNumber(engine.Performance.ProductionManDays, "0.0"));
                    DrawEngineMaintenanceParameters(engine, savedEngine.ResearchId);
                    DrawEngineFleetMaintenanceSummary(savedEngine);
                    var producedUnits = _machineStatistics.GetProducedEngineUnits(savedEngine.ResearchId);
                    var soldUnits = _machineStatistics.GetSoldEngineUnits(savedEngine.ResearchId);
                    DrawParameterValueRow(
                        "Units Produced / Sold",
                        FormatUiInteger(producedUnits) + "/" + FormatUiInteger(soldUnits));
                }
                catch
                {
                    DrawError("Selected engine parameters could not be evaluated.");
                }
            }
        }

        /// <summary>
        /// Maps each saved design's type id to the type id it was developed from, for
        /// ResolveRootSubjectId to walk. When two designs share a type id, the later one in the
        /// list overwrites the earlier entry.
        /// </summary>
        private Dictionary<string, string> BuildTypeVersionSourceMap()
        {
            var typeSourceById = new Dictionary<string, string>(StringComparer.Ordinal);
            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var item = _savedAircraftDesigns[i];
                typeSourceById[item.TypeResearchId] = item.SourceTypeResearchId;
            }

            return typeSourceById;
        }

        /// <summary>
        /// Draws one type or version card inside an outer horizontal group. Versions are pushed
        /// right by a 32-pixel space, and the selected design gets the selected card style.
        /// </summary>
        private void DrawMyMachinesTypeEntry(int typeIndex, bool isVersion)
        {
            var savedDesign = _savedAircraftDesigns[typeIndex];
            GUILayout.BeginHorizontal();
            if (isVersion)
            {
                GUILayout.Space(32f);
            }

            GUILayout.BeginVertical(ModernStyle(_selectedSavedAircraftDesignIndex == typeIndex ? "WT Selected Card" : "WT Card"));
            var typeCollapsed = _collapsedMyMachinesTypeIds.Contains(savedDesign.TypeResearchId);
            GUILayout.BeginHorizontal();
            // Uses the same toggle pattern as the family cards, but keyed by type research id, so
            // designs that share a type id collapse and expand together.
            if (GUILayout.Button(typeCollapsed ? "▶" : "▼", GUILayout.Width(26f), GUILayout.Height(22f)))
            {
                if (typeCollapsed)
                {
                    _collapsedMyMachinesTypeIds.Remove(savedDesign.TypeResearchId);
                }
                else
                {
                    _collapsedMyMachinesTypeIds.Add(savedDesign.TypeResearchId);
                }

                typeCollapsed = !typeCollapsed;
            }
            GUILayout.Label((isVersion ? "Version" : "Type") + "  •  " + savedDesign.Name, ModernStyle("WT Card Header"));
            GUILayout.EndHorizontal();
            // Both open groups are closed before returning, so the IMGUI layout stays balanced on
            // the collapsed path.
            if (typeCollapsed)
            {
                GUILayout.EndVertical();
                GUILayout.EndHorizontal();
                return;
            }

            GUILayout.BeginHorizontal();
            TryDrawAircraftPictureById(savedDesign.AircraftPictureId, 96f, 60f);
            var qualifiedCategorySummary = FormatQualifiedCategorySummary(savedDesign.CatalogItem.Aircraft);
            var designStatus = GetAircraftDesignResearchStatus(savedDesign);
            GUILayout.BeginVertical();
            // Decommissioned designs always get the warning tone, whatever status text the badge
            // shows.
            DrawModernBadge(designStatus, savedDesign.IsDecommissioned ? ModernUiTone.Warning : ResolveModernStatusTone(designStatus));
            GUILayout.Label("Approved: " + FormatApprovedYear(savedDesign.ApprovedYear));
            GUILayout.Label("Qualified Categories: " + qualifiedCategorySummary);
            GUILayout.EndVertical();

            if (DrawModernPrimaryButton(_selectedSavedAircraftDesignIndex == typeIndex ? "Selected" : "Select", GUILayout.Width(100f), GUILayout.Height(30f)))
            {
                // Selecting also updates the shared picture id, passed through
                // ResolveValidAircraftPictureId as in the report below.
                _selectedSavedAircraftDesignIndex = typeIndex;
                _selectedAircraftPictureId = ResolveValidAircraftPictureId(savedDesign.AircraftPictureId);
            }

            // The designer and new-version buttons are not drawn for decommissioned designs, so
            // neither action can start from one of them here.
            if (!savedDesign.IsDecommissioned
                && DrawModernSecondaryButton("Open Designer", GUILayout.Width(150f), GUILayout.Height(30f)))
            {
                OpenTypeDesignerForExistingDesign(typeIndex, requestEditing: true);
            }

            if (!savedDesign.IsDecommissioned
                && DrawModernSecondaryButton("New Version", GUILayout.Width(150f), GUILayout.Height(30f)))
            {
                BeginTypeVersionDevelopment(typeIndex);
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Shows the catalogue report for the selected design and, while the design is active, the
        /// button that decommissions it.
        /// </summary>
        private void DrawMyMachinesSelectedTypeReport()
        {
            if (_savedAircraftDesigns.Count == 0)
            {
                GUILayout.Label("No types saved.");
                return;
            }

            // Applies the same reset-and-store rule as the engine report.
            if (_selectedSavedAircraftDesignIndex < 0 || _selectedSavedAircraftDesignIndex >= _savedAircraftDesigns.Count)
            {
                _selectedSavedAircraftDesignIndex = 0;
            }

            var savedDesign = _savedAircraftDesigns[_selectedSavedAircraftDesignIndex];
            // The picture id is refreshed on every draw, so the shared picture follows the
            // reported design even when the selection changed elsewhere.
            _selectedAircraftPictureId = ResolveValidAircraftPictureId(savedDesign.AircraftPictureId);
            var aircraft = savedDesign.CatalogItem.Aircraft;
            var qualifiedCategorySummary = FormatQualifiedCategorySummary(aircraft);

            DrawModernSectionHeader(
                "Selected Aircraft",
                "A readable catalogue card replaces internal IDs and raw enum tokens.");
            TryDrawAircraftPictureById(savedDesign.AircraftPictureId, 320f, 200f);
            using (BeginUnifiedMachineReport())
            {
                DrawParameterValueRow("Name", savedDesign.Name);
                DrawParameterValueRow("Development Start Year", FormatUiInteger(savedDesign.DevelopmentStartedYear));
                DrawParameterValueRow("Qualified Categories", qualifiedCategorySummary);
                DrawParameterValueRow("Engine", ResolveSavedEngineDisplayNameForAircraftDesign(savedDesign));
                DrawParameterValueRow("Crew Members", FormatUiInteger(aircraft.Airframe.Parameters.CrewCount));
                DrawParameterValueRow("Runway Type", HumanizeUiToken(aircraft.Airframe.Parameters.RunwayType.ToString()));
                // The reported range comes from the navigation range policy, which is given the
                // type's navigation equipment as well as the raw performance range.
                var reportedRangeKilometers = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(aircraft.TypeDefinition.NavigationEquipment, aircraft.Performance.RangeKilometers);
                // With no production factory, the warehouse count shows as 0.
                var warehouseUnits = _productionFactory?.GetWarehouseUnits(savedDesign.CatalogItem.DesignId) ?? 0;
                var producedUnits = _machineStatistics.GetProducedAircraftUnits(savedDesign.CatalogItem.DesignId);
                var soldUnits = _machineStatistics.GetSoldAircraftUnits(savedDesign.CatalogItem.DesignId);
                DrawParameterValueRow("Maximum Speed (km/h)", FormatSpeedByAltitudeSummary(aircraft.Performance.MaxSpeedByAltitude));
                DrawParameterValueRow("Certified Range (km)", FormatUiNumber(reportedRangeKilometers, "0.0"));
                DrawParameterValueRow("Payload (kg)", FormatUiNumber(aircraft.Performance.PayloadCapacity.Kilograms, "0.0"));
                DrawParameterValueRow("Warehouse Units", FormatUiInteger(warehouseUnits));
                DrawParameterValueRow("Units Produced / Sold", FormatUiInteger(producedUnits) + "/" + FormatUiInteger(soldUnits));
                DrawParameterValueRow("Overall Reliability", FormatUiNumber(ResolveEffectiveAircraftReliability(aircraft.Performance.OverallReliability), "0.000"));
                DrawParameterValueRow("Production Parts", FormatUiNumber(aircraft.Performance.TotalProductionCost, "0"));
                DrawParameterValueRow("Complete Production Cost", FormatUiNumber(aircraft.Performance.CompleteProductionCost, "0"));
                DrawParameterValueRow("Production MD", FormatUiNumber(aircraft.Performance.TotalProductionManDays, "0.0"));
                DrawAircraftOwnershipMetrics(aircraft);
                DrawParameterValueRow("Cruise Fuel Burn Avg (kg/h)", FormatUiNumber(aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour, "0.0"));
                DrawSelectedPropulsionSummary(aircraft);
                // The maintenance and accounting summaries are keyed by the design id with a
                // "type:" or "aircraft:" prefix.
                DrawMachineFleetMaintenanceSummary("type:" + savedDesign.CatalogItem.DesignId, new[] { savedDesign.CatalogItem.DesignId }, false, null);
                DrawItemAccountingSummary($"aircraft:{savedDesign.CatalogItem.DesignId}", ResolveAllocatedAircraftResearchCost(savedDesign));
                GUILayout.Space(8f);
                // The early return leaves the using block, which still disposes the report scope.
                // As a result, the decommission button is drawn only for active designs.
                if (savedDesign.IsDecommissioned)
                {
                    DrawModernBadge("DECOMMISSIONED", ModernUiTone.Warning);
                    GUILayout.Label("This type remains in My Machines and its completed aircraft remain in the warehouse. It is no longer available for production, new contracts or designer selections.");
                    return;
                }

                if (DrawModernDangerButton("Decommission Aircraft", GUILayout.Height(32f)))
                {
                    DecommissionAircraftDesign(_selectedSavedAircraftDesignIndex);
                }
            }
        }

        /// <summary>
        /// Marks a design decommissioned and detaches it from the production, designer and
        /// comparison state that refers to it. An invalid index or an already decommissioned design
        /// returns without changes, so repeated clicks have no further effect.
        /// </summary>
        private void DecommissionAircraftDesign(int designIndex)
        {
            if (designIndex < 0 || designIndex >= _savedAircraftDesigns.Count)
            {
                return;
            }

            var savedDesign = _savedAircraftDesigns[designIndex];
            if (savedDesign.IsDecommissioned)
            {
                return;
            }

            // Decommission runs before the comparison fallback below, so
            // GetActiveSavedAircraftDesignIndices already excludes this design.
            savedDesign.Decommission();
            // The count of stopped lines only selects the message wording. Without a factory it is
            // 0.
            var stoppedLineCount = _productionFactory?.StopProductionForDesign(savedDesign.CatalogItem.DesignId) ?? 0;

            // Editing mode is cleared only when the designer is editing this exact type. A pending
            // version development sourced from this type is dropped as well, so neither designer
            // mode stays attached to the retired design.
            if (string.Equals(_editingTypeResearchId, savedDesign.TypeResearchId, StringComparison.Ordinal))
            {
                _editingTypeResearchId = string.Empty;
            }

            if (_typeVersionDevelopment is not null
                && string.Equals(_typeVersionDevelopment.SourceTypeResearchId, savedDesign.TypeResearchId, StringComparison.Ordinal))
            {
                _typeVersionDevelopment = null;
            }

            // If this design was the comparison reference, the first remaining active index takes
            // over. With designs A, B, C and B just decommissioned, reference 1 becomes 0. If none
            // remain, the reference becomes -1 and comparison falls back to market categories.
            if (_typeCompareReferenceIndex == designIndex)
            {
                var fallbackCompareReferenceIndices = GetActiveSavedAircraftDesignIndices();
                _typeCompareReferenceIndex = fallbackCompareReferenceIndices.Length > 0
                    ? fallbackCompareReferenceIndices[0]
                    : -1;
                if (_typeCompareReferenceIndex < 0)
                {
                    _typeCompareTarget = TypeCompareTarget.MarketCategory;
                }
            }

            // The number of stopped production lines is mentioned only when at least one was
            // stopped.
            _factoryActionMessage = stoppedLineCount > 0
                ? "'" + savedDesign.Name + "' was decommissioned. Production targets were cleared on " + FormatUiInteger(stoppedLineCount) + " line(s); equipment and warehouse stock were preserved."
                : "'" + savedDesign.Name + "' was decommissioned. Equipment and warehouse stock were preserved.";
            _governmentContractActionMessage = "'" + savedDesign.Name + "' is no longer available for new government bids.";
            // The contract notebook is refreshed so its window shows the updated state after the
            // design is withdrawn from new bids.
            RefreshGovernmentContractNotebookWindowContent();
        }

        /// <summary>
        /// Asks the factory to stop production for every decommissioned design in the list, whether
        /// or not it was stopped before. It does nothing when no factory exists.
        /// </summary>
        private void StopProductionForDecommissionedDesigns()
        {
            if (_productionFactory is null)
            {
                return;
            }

            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var savedDesign = _savedAircraftDesigns[i];
                if (savedDesign.IsDecommissioned)
                {
                    _productionFactory.StopProductionForDesign(savedDesign.CatalogItem.DesignId);
                }
            }
        }

        /// <summary>
        /// Returns the indices of designs that are not decommissioned, in ascending list order.
        /// Callers take element 0 as their fallback.
        /// </summary>
        private int[] GetActiveSavedAircraftDesignIndices()
        {
            return Enumerable.Range(0, _savedAircraftDesigns.Count)
                .Where(index => !_savedAircraftDesigns[index].IsDecommissioned)
                .ToArray();
        }

        /// <summary>
        /// Returns true only when a decommissioned design carries this design id. An unknown id
        /// returns false.
        /// </summary>
        private bool IsAircraftDesignDecommissioned(string designId)
        {
            return _savedAircraftDesigns.Any(design =>
                design.IsDecommissioned
                && string.Equals(design.CatalogItem.DesignId, designId, StringComparison.Ordinal));
        }

        /// <summary>
        /// Engine comparison has no separate flag: a reference index of 0 or more means on, and -1
        /// means off. Turning it on uses the selected engine when that index is valid, otherwise
        /// the first engine. It stays off when there are no engines.
        /// </summary>
        private void ToggleEngineCompareMode()
        {
            if (_engineCompareReferenceIndex >= 0)
            {
                _engineCompareReferenceIndex = -1;
                return;
            }

            if (_savedEngines.Count == 0)
            {
                _engineCompareReferenceIndex = -1;
                return;
            }

            _engineCompareReferenceIndex = _selectedSavedEngineIndex >= 0 && _selectedSavedEngineIndex < _savedEngines.Count
                ? _selectedSavedEngineIndex
                : 0;
        }

        /// <summary>
        /// Type comparison keeps a separate enabled flag, and turning it off leaves the reference
        /// index untouched. Turning it on picks the selected design if it is active, otherwise the
        /// first active one. With no active designs, the reference is -1 and the target becomes
        /// market categories.
        /// </summary>
        private void ToggleTypeCompareMode()
        {
            if (_typeCompareEnabled)
            {
                _typeCompareEnabled = false;
                return;
            }

            _typeCompareEnabled = true;
            var activeReferenceIndices = GetActiveSavedAircraftDesignIndices();
            if (activeReferenceIndices.Length == 0)
            {
                _typeCompareReferenceIndex = -1;
                _typeCompareTarget = TypeCompareTarget.MarketCategory;
                return;
            }

            _typeCompareReferenceIndex = activeReferenceIndices.Contains(_selectedSavedAircraftDesignIndex)
                ? _selectedSavedAircraftDesignIndex
                : activeReferenceIndices[0];
        }

        /// <summary>
        /// Loads a saved engine into the engine designer as the starting point of a new version.
        /// The engine's definition must be available in the current year; otherwise only the
        /// preview error is set and no other state changes.
        /// </summary>
        private void BeginEngineVersionDevelopment(int engineIndex)
        {
            if (engineIndex < 0 || engineIndex >= _savedEngines.Count)
            {
                return;
            }

            var savedEngine = _savedEngines[engineIndex];
            if (!IsEngineDefinitionAvailableForCurrentDate(savedEngine.Definition))
            {
                _enginePreviewError = string.Format(
                    "Engine '{0}' unlocks in {1}. Current year is {2}.",
                    savedEngine.Definition.DisplayName,
                    savedEngine.Definition.AvailableFromYear,
                    _currentDate.Year);
                return;
            }

            // The suggested name is the source name with " v2" appended, so "Mk1" becomes "Mk1
            // v2".
            _engineDesignName = savedEngine.Name + " v2";
            _engineParameters = savedEngine.Parameters.Clone();
            _selectedEngineDefinitionIndex = FindIndexById(_engineDefinitions.Select(d => d.Id).ToArray(), savedEngine.Definition.Id);
            SyncEngineSelectorsFromDefinition(savedEngine.Definition.EngineType);
            _selectedSavedEngineIndex = engineIndex;
            // The context holds the fixed engine type and cylinder count, a parameter snapshot
            // from its own Clone call, and both the source development start year and the current
            // year.
            _engineVersionDevelopment = new EngineVersionDevelopmentContext(
                savedEngine.ResearchId,
                savedEngine.Name,
                savedEngine.Definition.EngineType,
                savedEngine.Parameters.CylinderCount,
                savedEngine.Parameters.Clone(),
                savedEngine.DevelopmentStartedYear,
                _currentDate.Year);
            // The other design modes are reset one by one here, not through
            // ClearDesignEditingModes, because that method would also clear the engine context
            // just created.
            _typeVersionDevelopment = null;
            _editingEngineResearchId = string.Empty;
            _editingFamilyResearchId = string.Empty;
            _editingTypeResearchId = string.Empty;
            RebuildEnginePreview();
            // Switches to tab 0, the same tab OpenEngineDesignerForExistingEngine opens.
            _tab = 0;
            _researchActionMessage = "Developing engine version from '" + savedEngine.Name + "'. Fixed: engine family/type and cylinder count. Engineering quote uses 90% base discount and 50% of technology progress since baseline.";
        }

        /// <summary>
        /// Loads a saved engine into the designer and enters in-place editing only when
        /// CanEditSavedEngine allows it. Otherwise the engine acts as a template, and
        /// _editingEngineResearchId stays empty after the clear below.
        /// </summary>
        private void OpenEngineDesignerForExistingEngine(int engineIndex)
        {
            if (engineIndex < 0 || engineIndex >= _savedEngines.Count)
            {
                return;
            }

            // Clearing first ensures that no earlier edit or version context carries over into
            // this load.
            ClearDesignEditingModes();
            LoadSavedEngine(engineIndex);
            var savedEngine = _savedEngines[engineIndex];
            if (CanEditSavedEngine(savedEngine))
            {
                _editingEngineResearchId = savedEngine.ResearchId;
                RebuildEnginePreview();
                _researchActionMessage = "Editing unapproved engine '" + savedEngine.Name + "'. Saving will replace it.";
            }
            else
            {
                _researchActionMessage = "Engine '" + savedEngine.Name + "' or one of its dependent types is already approved. Loaded as a template; saving creates a new engine.";
            }

            _tab = 0;
        }

        /// <summary>
        /// Opens the family at the first airframe designer stage on tab 1, in editing mode only
        /// when CanEditSavedFamily allows it.
        /// </summary>
        private void OpenFamilyDesignerForExistingFamily(int familyIndex)
        {
            if (familyIndex < 0 || familyIndex >= _savedFamilies.Count)
            {
                return;
            }

            ClearDesignEditingModes();
            LoadSavedFamily(familyIndex);
            _modernAirframeDesignerStage = 0;
            var savedFamily = _savedFamilies[familyIndex];
            if (CanEditSavedFamily(savedFamily))
            {
                _editingFamilyResearchId = savedFamily.FamilyId;
                _factoryActionMessage = "Editing unapproved family '" + savedFamily.Name + "'. Saving will replace it.";
            }
            else
            {
                _factoryActionMessage = "Family '" + savedFamily.Name + "' is already approved or used by an approved type. Loaded as a template.";
            }

            _tab = 1;
        }

        /// <summary>
        /// Loads a design into the type designer at stage 1. Editing is entered only when it is
        /// both requested and allowed; otherwise the message says whether the type was locked or
        /// simply loaded as a template. If the load fails, only the loader's message is shown after
        /// the modes are cleared.
        /// </summary>
        private void OpenTypeDesignerForExistingDesign(int designIndex, bool requestEditing = false)
        {
            ClearDesignEditingModes();
            if (!TryLoadSavedAircraftDesignIntoTypeDesigner(designIndex, out var savedDesign, out var loadMessage))
            {
                _factoryActionMessage = loadMessage;
                return;
            }

            _aircraftDesignName = savedDesign.Name;
            _modernAirframeDesignerStage = 1;
            _tab = 1;
            if (requestEditing && CanEditSavedType(savedDesign))
            {
                _editingTypeResearchId = savedDesign.TypeResearchId;
                _factoryActionMessage = "Editing unapproved type '" + savedDesign.Name + "'. Saving will replace it.";
            }
            else if (requestEditing)
            {
                _factoryActionMessage = "Type '" + savedDesign.Name + "' is already approved. Loaded as a template; saving creates a new type.";
            }
            else
            {
                _factoryActionMessage = "Loaded type '" + savedDesign.Name + "' as a template. Saving creates a new type.";
            }
        }

        /// <summary>
        /// Starts a new type version from a saved design. The index is checked by
        /// TryLoadSavedAircraftDesignIntoTypeDesigner, whose failure message is shown instead. The
        /// modes are cleared first, so only the new type context is left set.
        /// </summary>
        private void BeginTypeVersionDevelopment(int designIndex)
        {
            ClearDesignEditingModes();
            if (!TryLoadSavedAircraftDesignIntoTypeDesigner(designIndex, out var savedDesign, out var loadMessage))
            {
                _factoryActionMessage = loadMessage;
                return;
            }

            var sourceAircraft = savedDesign.CatalogItem.Aircraft;

            _aircraftDesignName = savedDesign.Name + " v2";
            // The context keeps the source type, family and engine ids, the family definition, and
            // both the source development start year and the current year.
            _typeVersionDevelopment = new TypeVersionDevelopmentContext(
                savedDesign.TypeResearchId,
                savedDesign.Name,
                savedDesign.FamilyResearchId,
                sourceAircraft.FamilyDefinition.DisplayName,
                savedDesign.EngineResearchId,
                sourceAircraft.FamilyDefinition,
                savedDesign.DevelopmentStartedYear,
                _currentDate.Year);
            _engineVersionDevelopment = null;
            _modernAirframeDesignerStage = 1;
            _tab = 1;
            _factoryActionMessage = "Developing new type version from '" + savedDesign.Name + "'. "
                + ResolveTypeVersionDevelopmentPricingMessage(savedDesign);
        }

        /// <summary>
        /// An empty research id means no in-place edit for that kind of subject. Both version
        /// development contexts are dropped as well.
        /// </summary>
        private void ClearDesignEditingModes()
        {
            _engineVersionDevelopment = null;
            _typeVersionDevelopment = null;
            _editingEngineResearchId = string.Empty;
            _editingFamilyResearchId = string.Empty;
            _editingTypeResearchId = string.Empty;
        }

        /// <summary>
        /// An engine is editable only when its own project passes ResearchEditPolicy and every
        /// saved type using it is also editable, so one locked dependent type locks the engine. An
        /// engine with no project is passed as a null status.
        /// </summary>
        private bool CanEditSavedEngine(SavedEngineDesign savedEngine)
        {
            var engineStatus = TryGetResearchStatus(ResearchSubjectType.Engine, savedEngine.ResearchId, out var status)
                ? status
                : (ResearchStatus?)null;
            if (!ResearchEditPolicy.CanEdit(engineStatus, savedEngine.ApprovedYear is not null))
            {
                return false;
            }

            // Dependent types are matched by engine research id across all saved designs,
            // decommissioned ones included.
            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var savedDesign = _savedAircraftDesigns[i];
                if (string.Equals(savedDesign.EngineResearchId, savedEngine.ResearchId, StringComparison.Ordinal)
                    && !CanEditSavedType(savedDesign))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike types and engines, a family becomes locked as soon as its research project has
        /// any status other than Proposed. A family with no project counts as editable as far as
        /// this check goes.
        /// </summary>
        private bool CanEditSavedFamily(SavedFamilyDesign savedFamily)
        {
            if (TryGetResearchStatus(ResearchSubjectType.AircraftFamily, savedFamily.FamilyId, out var status)
                && status != ResearchStatus.Proposed)
            {
                return false;
            }

            // Follows the same dependency rule as engines: any type of this family that can no
            // longer be edited locks the family.
            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var savedDesign = _savedAircraftDesigns[i];
                if (string.Equals(savedDesign.FamilyResearchId, savedFamily.FamilyId, StringComparison.Ordinal)
                    && !CanEditSavedType(savedDesign))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes a null status when the type has no research project, together with whether an
        /// approved year is recorded.
        /// </summary>
        private bool CanEditSavedType(SavedAircraftDesign savedDesign)
        {
            return ResearchEditPolicy.CanEdit(
                TryGetResearchStatus(ResearchSubjectType.AircraftType, savedDesign.TypeResearchId, out var status) ? status : (ResearchStatus?)null,
                savedDesign.ApprovedYear is not null);
        }

        /// <summary>
        /// Returns the status of the first matching project and ignores any later ones. False is
        /// returned with Proposed for a missing board, a blank id, or no match; callers turn that
        /// into a null status.
        /// </summary>
        private bool TryGetResearchStatus(ResearchSubjectType subjectType, string subjectId, out ResearchStatus status)
        {
            status = ResearchStatus.Proposed;
            if (_researchBoard is null || string.IsNullOrWhiteSpace(subjectId))
            {
                return false;
            }

            // Scans every project on each call, so the editability checks above repeat a full scan
            // for each design they test.
            var projects = _researchBoard.GetAllProjects();
            for (var i = 0; i < projects.Count; i++)
            {
                var project = projects[i];
                if (project.SubjectType == subjectType
                    && string.Equals(project.SubjectId, subjectId, StringComparison.Ordinal))
                {
                    status = project.Status;
                    return true;
                }
            }

            return false;
        }
    }
}
