/*
 * Turns research approvals into aircraft technology and draws the related panels. Saved engine,
 * family and type designs get frozen technology snapshots by month, and those snapshots feed the
 * rebuilt aircraft stored in _savedAircraftDesigns. When a research subject changes, every design
 * that references it is rebuilt, the forecast cache keys are reset and each proposed quote is
 * refreshed. Loading goes through ValidateTechnologySaveData and the research-board backfills,
 * which fill in missing years and snapshots without replacing existing ones. The same part also
 * draws the approval-time row, the technology freeze summary and the warehouse history window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Factories;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Core.Campaign;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Draws one boxed row: the label on the left and the remaining months on the right in
        /// large bold type. The months are computed from the quote with _elapsedMonths + 1, the
        /// month after the current elapsed month.
        /// </summary>
        void DrawResearchApprovalTimeRow(int quotedMonths, string label = "Engineering Time (months)")
        {
            int remainingMonths = CalculateResearchApprovalMonths(quotedMonths, _elapsedMonths + 1);
            GUIStyle labelStyle = GUI.skin.label;
            // The base size falls back step by step: the label style's own size, then its font's
            // size, then the skin font's size, then 14. A style fontSize of 0 means "use the
            // default", so only a positive value counts.
            int baseFontSize = labelStyle.fontSize > 0
                ? labelStyle.fontSize
                : labelStyle.font != null
                    ? labelStyle.font.fontSize
                    : GUI.skin.font != null
                        ? GUI.skin.font.fontSize
                        : 14;
            // The value text is at least 24 points, because the base is raised to 12 before it is
            // doubled. For example, a base of 14 gives 28 and a base of 10 gives 24.
            GUIStyle valueStyle = new GUIStyle(labelStyle)
            {
                fontSize = Math.Max(12, baseFontSize) * 2,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft,
                wordWrap = false
            };
            GUIStyle tooltipLabelStyle = new GUIStyle(labelStyle)
            {
                alignment = TextAnchor.MiddleLeft
            };
            // The standard height is measured with the default caption rather than the label
            // passed in, so every approval row gets the same height whatever its label says. The
            // box's vertical padding is added on top.
            float standardRowHeight = labelStyle.CalcHeight(new GUIContent("Engineering Time (months)"), ReportLabelColumnWidth) + GUI.skin.box.padding.vertical;
            float rowHeight = CalculateResearchApprovalRowHeight(standardRowHeight);
            GUILayout.BeginHorizontal(GUI.skin.box, GUILayout.MinHeight(rowHeight));
            // Both inner labels take the row height minus the box padding, so their content fits
            // inside the box's minimum height.
            GUILayout.Label(label, tooltipLabelStyle, GUILayout.Width(ReportLabelColumnWidth), GUILayout.MinHeight(rowHeight - GUI.skin.box.padding.vertical));
            GUILayout.Label(FormatUiInteger(remainingMonths), valueStyle, GUILayout.MinHeight(rowHeight - GUI.skin.box.padding.vertical));
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Doubles the standard row height after raising it to at least 1. For example, 22 gives
        /// 44, and 0 or a negative value gives 2.
        /// </summary>
        private static float CalculateResearchApprovalRowHeight(float standardRowHeight)
        {
            return Math.Max(1f, standardRowHeight) * 2f;
        }

        /// <summary>
        /// Looks up family modifiers under the id built for the AircraftFamily subject. When
        /// nothing is stored for that id, the input family is returned unchanged.
        /// </summary>
        AircraftFamilyDefinition ResolveFamilyResearchModifiers(AircraftFamilyDefinition family)
        {
            string researchId = BuildResearchModifierId(ResearchSubjectType.AircraftFamily, family.Id);
            if (!_researchModifiersByResearchId.TryGetValue(researchId, out TypeResearchModifierPoints modifiers))
            {
                return family;
            }

            return family.WithResearchModifiers(modifiers);
        }

        /// <summary>
        /// Rebuilds the type field by field, keeping its technology snapshot and model version.
        /// ResearchModifiers is set to a Clone of points instead of points itself.
        /// </summary>
        static AircraftTypeDefinition WithTypeResearchModifiers(AircraftTypeDefinition source, TypeResearchModifierPoints points)
        {
            return new AircraftTypeDefinition
            {
                Id = source.Id,
                FamilyId = source.FamilyId,
                DisplayName = source.DisplayName,
                TechnologySnapshot = source.TechnologySnapshot,
                TechnologyModelVersion = source.TechnologyModelVersion,
                EngineDelta = source.EngineDelta,
                AirframeDelta = source.AirframeDelta,
                NavigationEquipment = source.NavigationEquipment,
                HasPassengerCabin = source.HasPassengerCabin,
                HasCargoSpace = source.HasCargoSpace,
                WeaponPayloadKilograms = source.WeaponPayloadKilograms,
                HasSpecialEquipment = source.HasSpecialEquipment,
                HasCombatEquipment = source.HasCombatEquipment,
                PropellerPitch = source.PropellerPitch,
                PropellerBladeCount = source.PropellerBladeCount,
                ConstructionDurabilityLevel = source.ConstructionDurabilityLevel,
                ServiceIntervalHours = source.ServiceIntervalHours,
                GuaranteedSupportMonths = source.GuaranteedSupportMonths,
                ResearchModifiers = points.Clone()
            };
        }

        /// <summary>
        /// Builds the aircraft for a saved design and throws if the factory is missing. The family
        /// comes with its saved engine technology and the type with its resolved technology. A
        /// non-null override replaces the research modifiers on that side only. Designs with a
        /// frozen date are built for that date through BuildAircraftForDate, and all others go
        /// straight to the factory.
        /// </summary>
        Aircraft BuildResearchAircraft(
            SavedAircraftDesign saved,
            TypeResearchModifierPoints familyOverride = null,
            TypeResearchModifierPoints typeOverride = null)
        {
            if (_aircraftFactory == null)
            {
                throw new InvalidOperationException("Aircraft factory is not initialized.");
            }

            AircraftFamilyDefinition family = ResolveFamilyDefinitionWithSavedEngineTechnology(saved);
            if (familyOverride != null)
            {
                family = family.WithResearchModifiers(familyOverride);
            }

            AircraftTypeDefinition type = ResolveSavedTypeTechnology(saved);
            if (typeOverride != null)
            {
                type = WithTypeResearchModifiers(type, typeOverride);
            }

            if (!saved.TryGetFrozenDate(out SimulationDate frozenDate))
            {
                return _aircraftFactory.CreateAircraft(family, type);
            }

            return BuildAircraftForDate(family, type, frozenDate);
        }

        /// <summary>
        /// Rebuilds each saved design whose engine, family or type research id equals id for the
        /// given subject. Only the type's current modifier points are passed as an override. When
        /// the factory is missing, nothing is rebuilt and the caches and quotes are left as they
        /// are.
        /// </summary>
        void RebuildResearchDependentCatalogs(ResearchSubjectType subject, string id)
        {
            if (_aircraftFactory == null)
            {
                return;
            }

            // An index loop is used so each matching entry can be replaced in the list while it is
            // iterated.
            for (int i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                SavedAircraftDesign saved = _savedAircraftDesigns[i];
                // Each subject type is compared only with its own research id on the design. A
                // subject type other than these three matches no design.
                bool affects = (subject == ResearchSubjectType.Engine && saved.EngineResearchId == id)
                    || (subject == ResearchSubjectType.AircraftFamily && saved.FamilyResearchId == id)
                    || (subject == ResearchSubjectType.AircraftType && saved.TypeResearchId == id);
                if (!affects)
                {
                    continue;
                }

                TypeResearchModifierPoints typeModifiers =
                    GetResearchModifierPoints(ResearchSubjectType.AircraftType, saved.TypeResearchId);
                Aircraft aircraft = BuildResearchAircraft(saved, typeOverride: typeModifiers);
                var item = new FactoryAircraftTypeCatalogItem(
                    saved.CatalogItem.DesignId,
                    saved.CatalogItem.DisplayName,
                    aircraft);

                // The rebuilt catalog item keeps the design id, display name and engine research
                // id of the old entry.
                _savedAircraftDesigns[i] = CopySavedAircraftDesign(
                    saved,
                    item,
                    saved.EngineResearchId,
                    null);
            }

            // Both forecast cache keys are reset after the designs change. Every proposed project
            // then has its quote refreshed. The result of each refresh attempt is ignored.
            _forecastCacheKey = string.Empty;
            _factoryForecastCacheKey = string.Empty;
            if (_researchBoard != null)
            {
                foreach (ResearchProject draftProject in _researchBoard.GetProjectsByStatus(ResearchStatus.Proposed))
                {
                    TryRefreshResearchProposalQuote(draftProject, null);
                }
            }
        }

        /// <summary>
        /// Stamps a snapshot with the date's year and month and with the progression modifiers
        /// resolved for that date. The origin string is a label: "approval" by default, and
        /// "preview" or "research-board-migration" from other callers.
        /// </summary>
        AirframeTechnologySnapshot CreateTechnologySnapshot(
            SimulationDate date,
            string origin = "approval")
        {
            return AirframeTechnologySnapshot.FromModifiers(
                date.Year,
                date.Month,
                _historicalCampaignTechnologyProgression.ResolveForDate(date),
                origin);
        }

        /// <summary>
        /// A saved family that already has a snapshot returns it. An unknown family id, or one with
        /// a proposed family project on the board, gets a preview snapshot for next month. A saved
        /// family with no snapshot and no proposed project gives null, and callers treat null as a
        /// family with no weighted technology.
        /// </summary>
        AirframeTechnologySnapshot ResolveFamilyTechnology(string familyId)
        {
            SavedFamilyDesign family = _savedFamilies.FirstOrDefault(item => item.FamilyId == familyId);
            if (family?.TechnologySnapshot != null)
            {
                return family.TechnologySnapshot;
            }

            if (family == null || (_researchBoard != null && _researchBoard.GetAllProjects().Any(
                project => project.SubjectType == ResearchSubjectType.AircraftFamily
                    && project.SubjectId == familyId
                    && project.Status == ResearchStatus.Proposed)))
            {
                return CreateTechnologySnapshot(_currentDate.NextMonth(), "preview");
            }

            return null;
        }

        /// <summary>
        /// Sets a snapshot only when the family exists and has none yet, so an already frozen
        /// family keeps its first date.
        /// </summary>
        void FreezeFamilyTechnology(string familyId, SimulationDate date)
        {
            SavedFamilyDesign family = _savedFamilies.FirstOrDefault(item => item.FamilyId == familyId);
            if (family != null && family.TechnologySnapshot == null)
            {
                family.SetTechnologySnapshot(CreateTechnologySnapshot(date));
            }
        }

        /// <summary>
        /// Builds a preview aircraft for a saved family on its own. It throws unless the factory
        /// and both saved reference definitions exist. The family keeps its saved snapshot if it
        /// has one, or else gets a next-month preview, and its research modifiers are reset to
        /// fresh empty points. The type always gets a next-month preview snapshot at model version
        /// 2, and the aircraft is built for next month.
        /// </summary>
        Aircraft BuildStandaloneFamilyResearchAircraft(SavedFamilyDesign saved)
        {
            if (_aircraftFactory == null
                || saved.ReferenceFamilyDefinition == null
                || saved.ReferenceTypeDefinition == null)
            {
                throw new InvalidOperationException(
                    "Standalone family research requires its saved reference configuration.");
            }

            SimulationDate approvalDate = _currentDate.NextMonth();
            AircraftFamilyDefinition family = saved.ReferenceFamilyDefinition
                .WithTechnologySnapshot(
                    saved.TechnologySnapshot ?? CreateTechnologySnapshot(approvalDate, "preview"))
                .WithResearchModifiers(new TypeResearchModifierPoints());
            AircraftTypeDefinition type = WithTypeTechnology(
                saved.ReferenceTypeDefinition,
                CreateTechnologySnapshot(approvalDate, "preview"),
                2);
            return BuildAircraftForDate(family, type, approvalDate);
        }

        /// <summary>
        /// Gives each family that lacks a snapshot one dated at its board approval month. Families
        /// the board has no start month for stay without a snapshot.
        /// </summary>
        void BackfillFamilyTechnologySnapshots()
        {
            foreach (SavedFamilyDesign family in _savedFamilies)
            {
                if (family.TechnologySnapshot == null
                    && TryResolveApprovedDateFromResearchBoard(
                        ResearchSubjectType.AircraftFamily,
                        family.FamilyId,
                        out SimulationDate approvalDate))
                {
                    family.SetTechnologySnapshot(
                        CreateTechnologySnapshot(approvalDate, "research-board-migration"));
                }
            }
        }

        /// <summary>
        /// The approval date is the month the board booked the project in, counted from the
        /// campaign start; a project never approved, or no project, gives false.
        /// </summary>
        bool TryResolveApprovedDateFromResearchBoard(
            ResearchSubjectType subjectType,
            string subjectId,
            out SimulationDate approvalDate)
        {
            // The out value is set before any early return, so callers get default on false.
            approvalDate = default;
            string researchId = ResearchBoard.BuildResearchId(subjectType, subjectId);
            ResearchProject project = _researchBoard?.GetAllProjects().FirstOrDefault(item => item.ResearchId == researchId);
            // Returns false when there is no board, no project with this research id, or no
            // StartedMonthIndex. For example, an index of 14 lands fourteen months after the
            // campaign start date.
            if (project?.StartedMonthIndex is not int startedMonthIndex)
            {
                return false;
            }

            approvalDate = ResolveCampaignStartDate().AddMonths(startedMonthIndex);
            return true;
        }

        /// <summary>
        /// Engines and types whose approval the board records but whose saved record has no
        /// approved year get the board's year; existing years are never replaced. Families get
        /// their snapshot the same way.
        /// </summary>
        void BackfillApprovedYearsFromResearchBoard()
        {
            // Only engines with no approved year are considered. Each one is looked up on the
            // board under the Engine subject by its own research id.
            foreach (SavedEngineDesign engine in _savedEngines.Where(item => !item.ApprovedYear.HasValue))
            {
                if (TryResolveApprovedDateFromResearchBoard(ResearchSubjectType.Engine, engine.ResearchId, out SimulationDate date))
                {
                    engine.SetApprovedYear(date.Year);
                }
            }

            // Aircraft designs are matched through the AircraftType subject using their type
            // research id.
            foreach (SavedAircraftDesign design in _savedAircraftDesigns.Where(item => !item.ApprovedYear.HasValue))
            {
                if (TryResolveApprovedDateFromResearchBoard(ResearchSubjectType.AircraftType, design.TypeResearchId, out SimulationDate date))
                {
                    design.SetApprovedYear(date.Year);
                }
            }

            // Families are handled last, through their snapshot rather than a year.
            BackfillFamilyTechnologySnapshots();
        }

        /// <summary>
        /// Projects whose engine, family or type is no longer saved stay on the board but are
        /// hidden, since nothing is left to approve or build from them.
        /// </summary>
        IReadOnlyList<ResearchProject> GetVisibleResearchProjectsByStatus(ResearchStatus status)
        {
            // Without a board there is nothing to show, so an empty array is returned instead of
            // null.
            if (_researchBoard == null)
            {
                return Array.Empty<ResearchProject>();
            }

            // A family project stays visible if a saved family has that id or any design names it
            // as its family research id. The default arm covers AircraftType and any other subject
            // type by the design's type research id.
            return _researchBoard.GetProjectsByStatus(status).Where(project => project.SubjectType switch
            {
                ResearchSubjectType.Engine => _savedEngines.Any(item => item.ResearchId == project.SubjectId),
                ResearchSubjectType.AircraftFamily => _savedFamilies.Any(item => item.FamilyId == project.SubjectId)
                    || _savedAircraftDesigns.Any(item => item.FamilyResearchId == project.SubjectId),
                _ => _savedAircraftDesigns.Any(item => item.TypeResearchId == project.SubjectId)
            }).ToArray();
        }

        /// <summary>
        /// Copies the type while replacing its snapshot and model version and cloning its research
        /// modifiers. Version 1 is the unweighted model, which may have no snapshot. Version 2 is
        /// the weighted model, which validation allows only when both the type and the family have
        /// snapshots.
        /// </summary>
        static AircraftTypeDefinition WithTypeTechnology(
            AircraftTypeDefinition source,
            AirframeTechnologySnapshot snapshot,
            int version)
        {
            return new AircraftTypeDefinition
            {
                Id = source.Id,
                FamilyId = source.FamilyId,
                DisplayName = source.DisplayName,
                EngineDelta = source.EngineDelta,
                AirframeDelta = source.AirframeDelta,
                NavigationEquipment = source.NavigationEquipment,
                HasPassengerCabin = source.HasPassengerCabin,
                HasCargoSpace = source.HasCargoSpace,
                WeaponPayloadKilograms = source.WeaponPayloadKilograms,
                HasSpecialEquipment = source.HasSpecialEquipment,
                HasCombatEquipment = source.HasCombatEquipment,
                PropellerPitch = source.PropellerPitch,
                PropellerBladeCount = source.PropellerBladeCount,
                ConstructionDurabilityLevel = source.ConstructionDurabilityLevel,
                ServiceIntervalHours = source.ServiceIntervalHours,
                GuaranteedSupportMonths = source.GuaranteedSupportMonths,
                ResearchModifiers = source.ResearchModifiers.Clone(),
                TechnologySnapshot = snapshot,
                TechnologyModelVersion = version
            };
        }

        /// <summary>
        /// Resolves type technology in order. A version development takes the snapshot and version
        /// of the design it came from, if that design is still saved. Otherwise, a frozen or
        /// approved design keeps its stored type. Otherwise, a family with technology gives a
        /// next-month preview at version 2. Anything else gets no snapshot at version 1. A version
        /// development whose source is gone falls through to the later checks.
        /// </summary>
        AircraftTypeDefinition ResolveSavedTypeTechnology(SavedAircraftDesign saved)
        {
            AircraftTypeDefinition type = saved.CatalogItem.Aircraft.TypeDefinition;
            if (saved.IsTypeVersionDevelopment)
            {
                SavedAircraftDesign inherited = _savedAircraftDesigns.FirstOrDefault(
                    item => item.TypeResearchId == saved.SourceTypeResearchId);
                if (inherited != null)
                {
                    return WithTypeTechnology(
                        type,
                        inherited.CatalogItem.Aircraft.TypeDefinition.TechnologySnapshot,
                        inherited.CatalogItem.Aircraft.TypeDefinition.TechnologyModelVersion);
                }
            }

            if (saved.HasFrozenDate || saved.ApprovedYear.HasValue)
            {
                return type;
            }

            if (ResolveFamilyTechnology(saved.FamilyResearchId) != null)
            {
                return WithTypeTechnology(
                    type,
                    CreateTechnologySnapshot(_currentDate.NextMonth(), "preview"),
                    2);
            }

            return WithTypeTechnology(type, null, 1);
        }

        /// <summary>
        /// Freezes a saved design's type at the given date and rebuilds its aircraft for that date.
        /// It does nothing when the family has no snapshot, so a design never gets a version-2 type
        /// without a family snapshot.
        /// </summary>
        void FreezeTypeTechnology(int index, SimulationDate date)
        {
            SavedAircraftDesign saved = _savedAircraftDesigns[index];
            AircraftFamilyDefinition family =
                ResolveFamilyDefinitionWithSavedEngineTechnology(saved);
            if (family.TechnologySnapshot == null) { return; }

            AircraftTypeDefinition type = WithTypeTechnology(
                saved.CatalogItem.Aircraft.TypeDefinition,
                CreateTechnologySnapshot(date),
                2);
            Aircraft aircraft = BuildAircraftForDate(family, type, date);
            _savedAircraftDesigns[index] = CopySavedAircraftDesign(
                saved,
                new FactoryAircraftTypeCatalogItem(
                    saved.CatalogItem.DesignId,
                    saved.CatalogItem.DisplayName,
                    aircraft),
                saved.EngineResearchId,
                null);
        }

        /// <summary>
        /// Chooses the technology for a type being drafted. If a reference design is frozen,
        /// approved or a version development, its resolved snapshot and version are copied onto the
        /// draft. Otherwise the draft gets a next-month preview when the family has technology, or
        /// is returned unchanged.
        /// </summary>
        AircraftTypeDefinition ApplyDraftTypeTechnology(
            AircraftTypeDefinition type,
            string familyId)
        {
            SavedAircraftDesign saved = null;
            if (TryGetEditingSavedType(out SavedAircraftDesign edited, out _))
            {
                saved = edited;
            }
            // A running type version development takes priority over the edited type: its source
            // design becomes the reference even if an edited design was found.
            if (_typeVersionDevelopment != null)
            {
                saved = _savedAircraftDesigns.FirstOrDefault(
                    item => item.TypeResearchId == _typeVersionDevelopment.SourceTypeResearchId);
            }

            if (saved != null && (saved.HasFrozenDate
                    || saved.ApprovedYear.HasValue
                    || saved.IsTypeVersionDevelopment))
            {
                AircraftTypeDefinition resolved = ResolveSavedTypeTechnology(saved);
                return WithTypeTechnology(type, resolved.TechnologySnapshot, resolved.TechnologyModelVersion);
            }

            return ResolveFamilyTechnology(familyId) != null
                ? WithTypeTechnology(
                    type,
                    CreateTechnologySnapshot(_currentDate.NextMonth(), "preview"),
                    2)
                : type;
        }

        /// <summary>
        /// Checks the technology data on load and throws InvalidOperationException on the first
        /// rule broken. Family snapshots, including those on both reference definitions, must
        /// validate. Each design's type must be model version 1 or 2, and version 2 needs both the
        /// type and the family snapshot. Null families, null designs and designs with no type
        /// definition are skipped.
        /// </summary>
        static void ValidateTechnologySaveData(RunnerGameSavePayload data)
        {
            if (data.SavedFamilies != null)
            {
                foreach (SavedFamilyDesignState family in data.SavedFamilies)
                {
                    family?.TechnologySnapshot?.Validate();
                    family?.ReferenceFamilyDefinition?.TechnologySnapshot?.Validate();
                    family?.ReferenceTypeDefinition?.TechnologySnapshot?.Validate();
                }
            }
            if (data.SavedAircraftDesigns == null) { return; }

            foreach (SavedAircraftDesignState saved in data.SavedAircraftDesigns)
            {
                if (saved?.TypeDefinition == null) { continue; }

                AircraftTypeDefinition type = saved.TypeDefinition;
                if (type.TechnologyModelVersion != 1 && type.TechnologyModelVersion != 2)
                {
                    throw new InvalidOperationException("Unsupported aircraft technology model.");
                }
                type.TechnologySnapshot?.Validate();
                saved.FamilyDefinition?.TechnologySnapshot?.Validate();
                if (type.TechnologyModelVersion == 2
                    && (type.TechnologySnapshot == null
                        || saved.FamilyDefinition?.TechnologySnapshot == null))
                {
                    throw new InvalidOperationException(
                        "Weighted aircraft technology requires both frozen snapshots.");
                }
                // The date check runs only when the type has a snapshot and the design has a
                // frozen year. For example, a design frozen in month 5 whose type snapshot says
                // month 6 is rejected.
                if (type.TechnologySnapshot != null
                    && saved.FrozenYear.HasValue
                    && (type.TechnologySnapshot.Year != saved.FrozenYear
                        || type.TechnologySnapshot.Month != saved.FrozenMonth))
                {
                    throw new InvalidOperationException(
                        "Type technology date disagrees with its frozen approval date.");
                }
            }
        }

        /// <summary>
        /// Draws the family and type freeze dates for the current preview and does nothing without
        /// a preview. Anything that is not version 2 with both snapshots is shown as legacy
        /// technology. Otherwise it resolves the combined effects and lists one line per effect in
        /// the tooltip.
        /// </summary>
        void DrawTechnologyFreezeSummary()
        {
            if (_aircraftPreview == null) { return; }

            AirframeTechnologySnapshot family = _aircraftPreview.FamilyDefinition.TechnologySnapshot;
            AircraftTypeDefinition type = _aircraftPreview.TypeDefinition;
            string summary = "Family technology: " + FormatFrozenTechnologyDate(family)
                + " | Type technology: " + FormatFrozenTechnologyDate(type.TechnologySnapshot);
            if (type.TechnologyModelVersion != 2 || family == null || type.TechnologySnapshot == null)
            {
                DrawModifierLabelWithTooltip(summary + " | Legacy technology", new ModifierTooltipDefinition(
                    "technology.freeze.legacy",
                    "Legacy technology",
                    null,
                    null,
                    new[]
                    {
                        "Original technology model; no family/type weighting.",
                        "A missing historical family approval date is not invented."
                    }));
                return;
            }

            AirframeTechnologyEffects effects = AirframeTechnologyEffects.Resolve(
                family,
                type.TechnologySnapshot);
            // Mass, materials and work lines use the airframe indices, and the drag and lift lines
            // use the aerodynamics indices. Each line passes its own fixed constant, and only Lift
            // passes true.
            var tooltip = new System.Text.StringBuilder("Technology indices (not percentage savings):\n");
            double familyAirframeIndex = family.AirframeEfficiencyMultiplier;
            double typeAirframeIndex = type.TechnologySnapshot.AirframeEfficiencyMultiplier;
            double familyAerodynamicsIndex = family.AerodynamicsEfficiencyMultiplier;
            double typeAerodynamicsIndex = type.TechnologySnapshot.AerodynamicsEfficiencyMultiplier;
            AppendModifierIndexLine(tooltip, "Fuselage mass", 0.7, familyAirframeIndex, typeAirframeIndex, effects.FuselageMass, false);
            AppendModifierIndexLine(tooltip, "Wing mass", 0.6, familyAirframeIndex, typeAirframeIndex, effects.WingMass, false);
            AppendModifierIndexLine(tooltip, "Systems mass", 0.2, familyAirframeIndex, typeAirframeIndex, effects.SystemsMass, false);
            AppendModifierIndexLine(tooltip, "Body drag", 0.5, familyAerodynamicsIndex, typeAerodynamicsIndex, effects.BodyDrag, false);
            AppendModifierIndexLine(tooltip, "Profile drag", 0.75, familyAerodynamicsIndex, typeAerodynamicsIndex, effects.ProfileDrag, false);
            AppendModifierIndexLine(tooltip, "Lift", 0.6, familyAerodynamicsIndex, typeAerodynamicsIndex, effects.Lift, true);
            AppendModifierIndexLine(tooltip, "Materials", 0.6, familyAirframeIndex, typeAirframeIndex, effects.Materials, false);
            AppendModifierIndexLine(tooltip, "Work", 0.5, familyAirframeIndex, typeAirframeIndex, effects.Work, false);
            // The built text is split on newlines so each appended line becomes its own tooltip
            // line.
            DrawModifierLabelWithTooltip(summary, new ModifierTooltipDefinition(
                "technology.freeze",
                "Frozen family / type technology",
                null,
                null,
                tooltip.ToString().Split('\n')));
        }

        /// <summary>
        /// Opens the history window for one item with a fresh view: no selected month, first page,
        /// scroll at the top. The default range is the last twelve months, clamped at month 0. For
        /// example, elapsed 20 gives months 9 to 20, and elapsed 5 gives 0 to 5.
        /// </summary>
        void OpenWarehouseHistory(string itemId, string title)
        {
            _warehouseHistoryItem = itemId;
            _warehouseHistoryTitle = title;
            _warehouseHistorySelectedMonth = -1;
            _warehouseHistoryPage = 0;
            _warehouseHistoryScroll = Vector2.zero;
            _warehouseHistoryFrom = FormatWarehouseInputMonth(Math.Max(0, _elapsedMonths - 11));
            _warehouseHistoryTo = FormatWarehouseInputMonth(_elapsedMonths);
            _showWarehouseHistory = true;
        }

        /// <summary>
        /// Draws only while the window is open and an item id is set. The constant window id lets
        /// Unity match this window from one frame to the next.
        /// </summary>
        void DrawWarehouseHistoryWindow(Vector2 virtualScreenSize)
        {
            if (!_showWarehouseHistory || string.IsNullOrEmpty(_warehouseHistoryItem))
            {
                return;
            }

            Vector2 minimumSize = new Vector2(680f, 460f);
            ClampPopupWindowRect(
                ref _warehouseHistoryRect,
                virtualScreenSize,
                minimumSize,
                10f);
            _warehouseHistoryRect = GUI.Window(
                247107,
                _warehouseHistoryRect,
                DrawWarehouseHistoryContents,
                "Warehouse history · " + _warehouseHistoryTitle);
            // GUI.Window returns the rect after any move made during this frame, so it is clamped
            // again to keep the window on screen and at its minimum size.
            ClampPopupWindowRect(
                ref _warehouseHistoryRect,
                virtualScreenSize,
                minimumSize,
                10f);
        }
    }
}
