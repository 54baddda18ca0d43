/*
 * Looks up saved engine, family and aircraft type designs by research id and loads a saved type
 * back into the type designer's fields. It also prices engineering quotes and builds the status
 * labels shown for designs. It draws the factory panels for buying production equipment and for
 * managing an installed line, using Unity's immediate-mode GUI. The lookups are ordinal linear
 * scans over _savedEngines, _savedFamilies and _savedAircraftDesigns that return -1 or false on a
 * miss. Preview quotes pass through the research calculator, then the optional version-development
 * adjustment, then the early-research discount. The drawing methods run on each GUI pass and read
 * factory state and accounting cash. Their buttons call into _productionFactory, and each method
 * restores GUI.enabled after the buttons it disables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using CoreAircraft = GalviVo.Core.Aircraft.Aircraft;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Engines map to the engine test cell, and aircraft families and types map to the wind
        /// tunnel. Any other subject returns false. In that case facility is still set to
        /// WindTunnel, only because an out parameter must be assigned, and callers should ignore
        /// it.
        /// </summary>
        private static bool TryGetDevelopmentFacilityForSubject(ResearchSubjectType subjectType, out DevelopmentFacility facility)
        {
            if (subjectType == ResearchSubjectType.Engine)
            {
                facility = DevelopmentFacility.EngineTestCell;
                return true;
            }

            if (subjectType == ResearchSubjectType.AircraftFamily || subjectType == ResearchSubjectType.AircraftType)
            {
                facility = DevelopmentFacility.WindTunnel;
                return true;
            }

            facility = DevelopmentFacility.WindTunnel;
            return false;
        }

        /// <summary>
        /// With no facility requested the quote passes through unchanged. Otherwise the
        /// headquarters' current effects for that facility are handed, together with the subject
        /// type, to DevelopmentFacilityResearchPolicy, which builds the returned quote.
        /// </summary>
        private ResearchQuote ApplyDevelopmentFacilityEffects(
            ResearchSubjectType subjectType,
            DevelopmentFacility? requestedFacility,
            ResearchQuote quote)
        {
            if (!requestedFacility.HasValue)
            {
                return quote;
            }

            DevelopmentFacilityEffects effects = _headquarters.GetDevelopmentFacilityEffects(requestedFacility.Value);
            return DevelopmentFacilityResearchPolicy.Apply(requestedFacility.Value, subjectType, effects, quote);
        }

        /// <summary>
        /// Resolves the engine open in the editor from _editingEngineResearchId. On a miss, index
        /// keeps the -1 from the lookup and savedEngine is null. The bounds check keeps any index
        /// outside the list from being used.
        /// </summary>
        private bool TryGetEditingSavedEngine(out SavedEngineDesign savedEngine, out int index)
        {
            index = FindSavedEngineIndexByResearchId(_editingEngineResearchId);
            if (index >= 0 && index < _savedEngines.Count)
            {
                savedEngine = _savedEngines[index];
                return true;
            }

            savedEngine = null;
            return false;
        }

        /// <summary>
        /// The out index doubles as the loop counter. On a miss it is reset to -1, because the loop
        /// would otherwise leave it equal to _savedFamilies.Count.
        /// </summary>
        private bool TryGetEditingSavedFamily(out SavedFamilyDesign savedFamily, out int index)
        {
            for (index = 0; index < _savedFamilies.Count; index++)
            {
                if (string.Equals(_savedFamilies[index].FamilyId, _editingFamilyResearchId, StringComparison.Ordinal))
                {
                    savedFamily = _savedFamilies[index];
                    return true;
                }
            }

            index = -1;
            savedFamily = null;
            return false;
        }

        /// <summary>
        /// Same pattern as the engine lookup, keyed on _editingTypeResearchId. The first design
        /// with that type research id wins.
        /// </summary>
        private bool TryGetEditingSavedType(out SavedAircraftDesign savedDesign, out int index)
        {
            index = FindSavedAircraftDesignIndexByTypeResearchId(_editingTypeResearchId);
            if (index >= 0 && index < _savedAircraftDesigns.Count)
            {
                savedDesign = _savedAircraftDesigns[index];
                return true;
            }

            savedDesign = null;
            return false;
        }

        /// <summary>
        /// Refuses an out-of-range index or a decommissioned type before any designer field is
        /// touched. After that it copies the family's locks and base parameters, then builds each
        /// type field as the family value plus the type's delta or override. The source engine is
        /// checked last. A false result from that check leaves the fields already written in place
        /// and skips the preview rebuild.
        /// </summary>
        private bool TryLoadSavedAircraftDesignIntoTypeDesigner(
            int designIndex,
            out SavedAircraftDesign savedDesign,
            out string errorMessage)
        {
            if (designIndex < 0 || designIndex >= _savedAircraftDesigns.Count)
            {
                savedDesign = null;
                errorMessage = "Selected type was not found.";
                return false;
            }

            savedDesign = _savedAircraftDesigns[designIndex];
            if (savedDesign.IsDecommissioned)
            {
                errorMessage = "Type '" + savedDesign.Name + "' is decommissioned and cannot be opened in the designer.";
                return false;
            }

            CoreAircraft sourceAircraft = savedDesign.CatalogItem.Aircraft;
            AircraftFamilyDefinition family = sourceAircraft.FamilyDefinition;
            AircraftTypeDefinition type = sourceAircraft.TypeDefinition;
            // The wing-profile normalisation and the writes to _baseAirframeParameters below go to
            // the value returned by Clone, not to family.BaseAirframeParameters itself.
            var familyParameters = family.BaseAirframeParameters.Clone();
            familyParameters.WingProfile = NormalizeFamilyWingProfile(familyParameters.WingProfile);

            _selectedAircraftPictureId = ResolveValidAircraftPictureId(savedDesign.AircraftPictureId);
            // The last save's refusal was about another design, so it is not shown over this one.
            _aircraftSaveError = string.Empty;
            _selectedSavedAircraftDesignIndex = designIndex;
            _familyName = family.Id;
            _lockedEngineCount = family.LockedEngineCount;
            _lockedStructure = family.LockedStructureType;
            _lockedMaterial = family.LockedMaterialType;
            _familyConstructionStandard = family.ConstructionStandard;
            // A family saved without an allowed engine family takes the one that the compatibility
            // table gives for its locked engine type.
            _familyAllowedEngineFamily = family.AllowedEngineFamily == AircraftAllowedEngineFamily.NotSelected
                ? AircraftEngineFamilyCompatibility.GetFamilyForEngineType(family.LockedEngineType)
                : family.AllowedEngineFamily;
            _selectedAircraftCategory = family.Category;
            _baseAirframeParameters = familyParameters;
            // The family's locked engine count, layout, structure and material are written over
            // the cloned parameters, so the designer base always matches the family locks.
            _baseAirframeParameters.EngineCount = family.LockedEngineCount;
            _baseAirframeParameters.EngineLayout = family.EngineLayout;
            _baseAirframeParameters.StructureType = family.LockedStructureType;
            _baseAirframeParameters.MaterialType = family.LockedMaterialType;

            string[] definitionIds = _airframeDefinitions.Select(definition => definition.Id).ToArray();
            _selectedAirframeDefinitionIndex = FindIndexById(definitionIds, family.AirframeDefinitionId);

            // The type airframe is synced from the new base before the type-level fields below are
            // filled in from that base and the type's delta.
            SyncTypeAirframeFromBase();
            AirframeParameterDelta delta = type.AirframeDelta;

            _typeNavigationEquipment = type.NavigationEquipment;
            _typeConstructionDurabilityLevel = type.ConstructionDurabilityLevel;
            _typeServiceIntervalHours = NormalizeServiceInterval(type.ServiceIntervalHours);
            _typePropellerPitch = type.PropellerPitch;
            _typePropellerBladeCount = type.PropellerBladeCount;
            _typeHasPassengerCabin = type.HasPassengerCabin;
            _typeHasCargoSpace = type.HasCargoSpace;
            _typeWeaponPayloadKilograms = type.WeaponPayloadKilograms;
            _typeHasSpecialEquipment = type.HasSpecialEquipment;
            _typeHasCombatEquipment = type.HasCombatEquipment;
            // The four role flags just copied from the type decide the role module selection,
            // which is then applied to the designer.
            _typeRoleModuleSelection = ResolveRoleModuleSelection(
                _typeHasPassengerCabin,
                _typeHasCargoSpace,
                _typeHasSpecialEquipment,
                _typeHasCombatEquipment);
            ApplyRoleModuleSelection(_typeRoleModuleSelection);
            // Crew is the family crew plus the delta, kept within 1 to 20. For example, a crew of
            // 2 with a delta of -3 gives -1, which becomes 1.
            _typeCrewCount = Mathf.Clamp(familyParameters.CrewCount + delta.CrewCountDelta, 1, 20);
            _typeWingAreaSquareMeters = ClampTypeWingArea(familyParameters.WingAreaSquareMeters + delta.WingAreaSquareMetersDelta);
            // Fuel is the only summed value here that is not clamped.
            _typeFuelLiters = familyParameters.FuelAmountLiters + delta.FuelAmountLitersDelta;
            // An override replaces the family's precision level instead of adding to it, and the
            // result is kept within 0 to 10.
            _typePrecisionEngineeringLevel = Mathf.Clamp(delta.PrecisionEngineeringLevelOverride ?? familyParameters.PrecisionEngineeringLevel, 0, 10);
            // The payload limit counts as enabled only when the delta carries an override. Without
            // one the limit is stored as 0.
            _typePayloadLimitEnabled = delta.PayloadLimitKilogramsOverride.HasValue;
            _typePayloadLimitKilograms = _typePayloadLimitEnabled
                ? Math.Clamp(delta.PayloadLimitKilogramsOverride.Value, TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms)
                : 0d;
            // Cowling is kept within 0.1 to 0.9. For example, 0.8 plus a delta of 0.2 gives 1.0,
            // which is stored as 0.9.
            _typeCowling = Math.Clamp(familyParameters.EngineCowling + delta.EngineCowlingDelta, 0.1d, 0.9d);
            // Cleanliness percent is the family value plus the delta, limited to 0 through 20.
            _typeAerodynamicCleanlinessPercent = Math.Clamp(
                familyParameters.AerodynamicCleanlinessPercent + delta.AerodynamicCleanlinessPercentDelta,
                0d,
                20d);
            // Wing shape and profile have no type-level delta and always come from the family.
            _typeWingShape = familyParameters.WingShape;
            _typeWingProfile = familyParameters.WingProfile;
            // Each nullable override wins when set; otherwise the family's value is used.
            _typeTailType = delta.TailTypeOverride ?? familyParameters.TailType;
            _typeFlapType = delta.FlapTypeOverride ?? familyParameters.FlapType;
            _typeHasLeadingEdgeFlaps = delta.HasLeadingEdgeFlapsOverride ?? familyParameters.HasLeadingEdgeFlaps;
            _typeHasBackupSystems = delta.HasBackupSystemsOverride ?? familyParameters.HasBackupSystems;
            _typeLandingGearType = delta.LandingGearTypeOverride ?? familyParameters.LandingGearType;
            _typeRunwayType = delta.RunwayTypeOverride ?? familyParameters.RunwayType;

            // The type's engine must still exist among saved engines, matched by research id, for
            // the load to succeed.
            int engineIndex = FindSavedEngineIndexByResearchId(savedDesign.EngineResearchId);
            if (engineIndex >= 0)
            {
                _selectedSavedEngineIndex = engineIndex;
            }
            else
            {
                errorMessage = "Source engine for '" + savedDesign.Name + "' is missing from saved engines.";
                return false;
            }

            // The preview is rebuilt only once every field has been set, and only on the success
            // path.
            RebuildAircraftPreview();
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Blank or whitespace ids return -1 without scanning. Otherwise the first engine whose
        /// research id matches ordinally wins.
        /// </summary>
        private int FindSavedEngineIndexByResearchId(string researchId)
        {
            if (string.IsNullOrWhiteSpace(researchId))
            {
                return -1;
            }

            for (int index = 0; index < _savedEngines.Count; index++)
            {
                if (string.Equals(_savedEngines[index].ResearchId, researchId, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Thin wrapper over the index lookup. It yields null and false whenever the index is -1.
        /// </summary>
        private bool TryGetSavedEngineDesignByResearchId(string researchId, out SavedEngineDesign savedEngine)
        {
            int savedEngineIndex = FindSavedEngineIndexByResearchId(researchId);
            if (savedEngineIndex >= 0 && savedEngineIndex < _savedEngines.Count)
            {
                savedEngine = _savedEngines[savedEngineIndex];
                return true;
            }

            savedEngine = null;
            return false;
        }

        /// <summary>
        /// Prefers the live saved-engine record for the name, type and parameters. If that engine
        /// is gone, it falls back to the engine embedded in the design's catalog aircraft, so a
        /// label can still be built.
        /// </summary>
        private string ResolveSavedEngineDisplayNameForAircraftDesign(SavedAircraftDesign design)
        {
            if (design == null)
            {
                throw new ArgumentNullException(nameof(design));
            }

            int engineIndex = FindSavedEngineIndexByResearchId(design.EngineResearchId);
            if (engineIndex >= 0 && engineIndex < _savedEngines.Count)
            {
                SavedEngineDesign savedEngine = _savedEngines[engineIndex];
                return BuildEngineDisplayName(savedEngine.Name, savedEngine.Definition.EngineType, savedEngine.Parameters);
            }

            EngineDefinition engineDefinition = design.CatalogItem.Aircraft.Engine.Definition;
            EngineParameters engineParameters = design.CatalogItem.Aircraft.Engine.Parameters;
            return BuildEngineDisplayName(engineDefinition.DisplayName, engineDefinition.EngineType, engineParameters);
        }

        /// <summary>
        /// Returns the first design whose type research id matches ordinally, and -1 for a blank
        /// id.
        /// </summary>
        private int FindSavedAircraftDesignIndexByTypeResearchId(string typeResearchId)
        {
            if (string.IsNullOrWhiteSpace(typeResearchId))
            {
                return -1;
            }

            for (int index = 0; index < _savedAircraftDesigns.Count; index++)
            {
                if (string.Equals(_savedAircraftDesigns[index].TypeResearchId, typeResearchId, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return -1;
        }

        /// <summary>
        /// Resolution order: a saved family record gives the full composed name, then any saved
        /// type of that family gives the family definition's display name, and failing both the raw
        /// id is returned.
        /// </summary>
        private string ResolveFamilyDisplayNameForMyMachines(string familyId)
        {
            for (int index = 0; index < _savedFamilies.Count; index++)
            {
                SavedFamilyDesign family = _savedFamilies[index];
                if (string.Equals(family.FamilyId, familyId, StringComparison.Ordinal))
                {
                    return BuildFamilyDisplayName(
                        family.Name,
                        family.LockedEngineCount,
                        family.LockedMaterialType,
                        family.LockedStructureType,
                        family.AllowedEngineFamily);
                }
            }

            for (int index = 0; index < _savedAircraftDesigns.Count; index++)
            {
                SavedAircraftDesign design = _savedAircraftDesigns[index];
                if (string.Equals(design.FamilyResearchId, familyId, StringComparison.Ordinal))
                {
                    return design.CatalogItem.Aircraft.FamilyDefinition.DisplayName;
                }
            }

            return familyId;
        }

        /// <summary>
        /// Uses the status of the first board project matching both subject type and id, shown as
        /// the enum name. A missing board and a missing project produce different labels.
        /// </summary>
        private string ResolveResearchStatusLabel(ResearchSubjectType subjectType, string subjectId)
        {
            if (_researchBoard == null)
            {
                return "Engineering board unavailable";
            }

            IReadOnlyList<ResearchProject> projects = _researchBoard.GetAllProjects();
            for (int index = 0; index < projects.Count; index++)
            {
                ResearchProject project = projects[index];
                if (project.SubjectType == subjectType
                    && string.Equals(project.SubjectId, subjectId, StringComparison.Ordinal))
                {
                    return project.Status.ToString();
                }
            }

            return "No proposal";
        }

        /// <summary>
        /// Steps back _elapsedMonths from the current date. If AddMonths rejects the result with
        /// ArgumentOutOfRangeException, the fixed campaign start date is used instead.
        /// </summary>
        private SimulationDate ResolveCampaignStartDate()
        {
            try
            {
                return _currentDate.AddMonths(-_elapsedMonths);
            }
            catch (ArgumentOutOfRangeException)
            {
                return SimulationDate.GalviVoStart;
            }
        }

        /// <summary>
        /// The multiplier depends only on the current year. The result is floored at 0 and rounded
        /// to cents away from zero. For example, with a multiplier of 0.75, 1,234.567 gives
        /// 925.92525, which becomes 925.93.
        /// </summary>
        private double ApplyEarlyResearchDiscountToCost(double baseCost)
        {
            double discountMultiplier = ResearchBalance.ResolveEarlyResearchCostMultiplier(
                _currentDate.Year,
                1d,
                0);
            return Math.Round(Math.Max(0d, baseCost * discountMultiplier), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Order matters: the raw calculator quote, then the version adjustment if a baseline year
        /// is given, then the early discount. The time is floored at one month for display.
        /// </summary>
        private int ResolveEngineResearchTimeMonthsForDesignerPreview(Engine previewEngine, int? versionBaselineYear = null)
        {
            ResearchQuote quote = _researchCalculator.CalculateEngineQuote(previewEngine, null);
            if (versionBaselineYear.HasValue)
            {
                quote = ApplyVersionDevelopmentQuoteAdjustments(quote, versionBaselineYear.Value);
            }

            quote = ApplyEarlyResearchDiscountToResearchQuote(quote);

            return Math.Max(quote.ResearchTimeMonths, 1);
        }

        /// <summary>
        /// Type counterpart of the engine preview, with the same adjustment order and one-month
        /// floor.
        /// </summary>
        private int ResolveTypeResearchTimeMonthsForDesignerPreview(Aircraft previewAircraft, int? versionBaselineYear = null)
        {
            ResearchQuote quote = _researchCalculator.CalculateTypeQuote(previewAircraft, null);
            if (versionBaselineYear.HasValue)
            {
                quote = ApplyVersionDevelopmentQuoteAdjustments(quote, versionBaselineYear.Value);
            }

            quote = ApplyEarlyResearchDiscountToResearchQuote(quote);

            return Math.Max(quote.ResearchTimeMonths, 1);
        }

        /// <summary>
        /// Only the cost is discounted. Time and complexity pass through unchanged.
        /// </summary>
        private ResearchQuote ApplyEarlyResearchDiscountToResearchQuote(ResearchQuote quote)
        {
            return new ResearchQuote(
                ApplyEarlyResearchDiscountToCost(quote.ResearchCost),
                quote.ResearchTimeMonths,
                quote.ComplexityNormalized);
        }

        /// <summary>
        /// Cost and time are first scaled by the version-development multipliers. Both are then
        /// divided by 1 plus the weighted technology progress. Cost is rounded to cents and floored
        /// at 0, and time is rounded to whole months and floored at 1. For example, a scaled time
        /// of 11 months with a divisor of 1.1 becomes 10, and a scaled time of 0.4 rounds to 0 and
        /// is raised to 1.
        /// </summary>
        private ResearchQuote ApplyVersionDevelopmentQuoteAdjustments(ResearchQuote baseQuote, int baselineYear)
        {
            double costValue = baseQuote.ResearchCost * VersionDevelopmentResearchCostMultiplier;
            double timeValue = baseQuote.ResearchTimeMonths * VersionDevelopmentResearchTimeMultiplier;
            double technologyProgress = CalculateTechnologyProgressSinceYear(baselineYear);
            double speedMultiplier = Math.Max(0d, technologyProgress * VersionDevelopmentTechnologyProgressWeight);

            // The progress term is never negative, so a baseline with no measurable progress
            // leaves the scaled values undivided.
            if (speedMultiplier > 0d)
            {
                double speedDivisor = 1d + speedMultiplier;
                costValue /= speedDivisor;
                timeValue /= speedDivisor;
            }

            double adjustedCost = Math.Round(Math.Max(0d, costValue), 2, MidpointRounding.AwayFromZero);
            int adjustedTime = Math.Max(1, (int)Math.Round(timeValue, MidpointRounding.AwayFromZero));

            return new ResearchQuote(adjustedCost, adjustedTime, baseQuote.ComplexityNormalized);
        }

        /// <summary>
        /// Subjects without a version-development baseline keep their quote unchanged.
        /// </summary>
        private ResearchQuote ApplyVersionDevelopmentAdjustmentsIfNeeded(
            ResearchSubjectType subjectType,
            string subjectId,
            ResearchQuote baseQuote)
        {
            if (!TryGetVersionDevelopmentBaselineYear(subjectType, subjectId, out int baselineYear))
            {
                return baseQuote;
            }

            return ApplyVersionDevelopmentQuoteAdjustments(baseQuote, baselineYear);
        }

        /// <summary>
        /// For engines, the first saved engine with the id that is marked as a version development
        /// supplies its start year; matching entries not so marked are skipped. For types, a
        /// matching version-development design whose source type research is not completed ends the
        /// search with false. Any other subject type, including families, always gets false.
        /// </summary>
        private bool TryGetVersionDevelopmentBaselineYear(
            ResearchSubjectType subjectType,
            string subjectId,
            out int baselineYear)
        {
            baselineYear = 0;
            if (string.IsNullOrWhiteSpace(subjectId))
            {
                return false;
            }

            if (subjectType == ResearchSubjectType.Engine)
            {
                for (int index = 0; index < _savedEngines.Count; index++)
                {
                    SavedEngineDesign savedEngine = _savedEngines[index];
                    if (!string.Equals(savedEngine.ResearchId, subjectId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (savedEngine.IsVersionDevelopment)
                    {
                        baselineYear = savedEngine.DevelopmentStartedYear;
                        return true;
                    }
                }

                return false;
            }

            if (subjectType == ResearchSubjectType.AircraftType)
            {
                for (int index = 0; index < _savedAircraftDesigns.Count; index++)
                {
                    SavedAircraftDesign design = _savedAircraftDesigns[index];
                    if (!string.Equals(design.TypeResearchId, subjectId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    if (design.IsTypeVersionDevelopment)
                    {
                        if (!IsTypeResearchCompleted(design.SourceTypeResearchId))
                        {
                            return false;
                        }

                        baselineYear = design.DevelopmentStartedYear;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A discount baseline exists only while a type version is being developed and its source
        /// type's engineering is completed. In that case it is the source's development start year.
        /// </summary>
        private int? ResolveActiveTypeVersionDiscountBaselineYear()
        {
            if (_typeVersionDevelopment == null || !IsTypeResearchCompleted(_typeVersionDevelopment.SourceTypeResearchId))
            {
                return null;
            }

            return _typeVersionDevelopment.SourceDevelopmentStartedYear;
        }

        /// <summary>
        /// A null source design or an uncompleted source type both lead to the full-cost message.
        /// </summary>
        private string ResolveTypeVersionDevelopmentPricingMessage(SavedAircraftDesign sourceDesign)
        {
            if (sourceDesign != null && IsTypeResearchCompleted(sourceDesign.TypeResearchId))
            {
                return "Engineering quote uses 90% base discount and 50% of technology progress since baseline.";
            }

            return "Baseline type is not completed yet, so this version uses full type engineering cost and time.";
        }

        /// <summary>
        /// Without a research board, no type counts as completed.
        /// </summary>
        private bool IsTypeResearchCompleted(string typeResearchId)
        {
            return _researchBoard != null
                && _researchBoard.IsCompleted(ResearchSubjectType.AircraftType, typeResearchId);
        }

        /// <summary>
        /// A type is ready once its engineering is completed. Approval metadata counts only where
        /// the board holds no project for the type, as for edit locks.
        /// </summary>
        private bool IsAircraftDesignReadyForProduction(SavedAircraftDesign design)
        {
            return IsTypeResearchCompleted(design.TypeResearchId)
                || (design.ApprovedYear.HasValue && !TryGetResearchStatus(ResearchSubjectType.AircraftType, design.TypeResearchId, out _));
        }

        /// <summary>
        /// Worded for ResolveModernStatusTone: ready reads as success, in progress and pending as
        /// waiting. A decommissioned type reads only as decommissioned, whatever its engineering.
        /// </summary>
        private string GetAircraftDesignResearchStatus(SavedAircraftDesign design)
        {
            if (design.IsDecommissioned)
            {
                return "DECOMMISSIONED";
            }

            if (IsAircraftDesignReadyForProduction(design))
            {
                return "Ready for production";
            }

            if (!TryGetResearchStatus(ResearchSubjectType.AircraftType, design.TypeResearchId, out ResearchStatus status))
            {
                return "No engineering proposal";
            }

            // Any known status other than Ongoing is reported as pending approval.
            return status == ResearchStatus.Ongoing ? "Engineering in progress" : "Pending approval";
        }

        /// <summary>
        /// Averages the proportional gains in engine performance, aerodynamics and fuel efficiency
        /// between the baseline year, floored at 1, and the current date. For example, gains of 1.0
        /// to 1.3, 1.0 to 1.1 and 1.0 to 0.9 give (0.3 + 0.1 + 0) / 3 ≈ 0.133.
        /// </summary>
        private double CalculateTechnologyProgressSinceYear(int baselineYear)
        {
            int normalizedBaselineYear = Math.Max(1, baselineYear);
            HistoricalCampaignTechnologyModifiers baseline = _historicalCampaignTechnologyProgression.ResolveForYear(normalizedBaselineYear);
            HistoricalCampaignTechnologyModifiers current = _historicalCampaignTechnologyProgression.ResolveForDate(_currentDate);

            double enginePerformanceProgress = CalculatePositiveProgressRatio(
                baseline.EnginePerformanceMultiplier,
                current.EnginePerformanceMultiplier);
            double aerodynamicsProgress = CalculatePositiveProgressRatio(
                baseline.AerodynamicsEfficiencyMultiplier,
                current.AerodynamicsEfficiencyMultiplier);
            double fuelProgress = CalculatePositiveProgressRatio(
                baseline.FuelEfficiencyMultiplier,
                current.FuelEfficiencyMultiplier);

            return (enginePerformanceProgress + aerodynamicsProgress + fuelProgress) / 3d;
        }

        /// <summary>
        /// A non-positive baseline or a current value no higher than the baseline counts as no
        /// progress, so the ratio never goes negative or divides by zero.
        /// </summary>
        private static double CalculatePositiveProgressRatio(double baselineMultiplier, double currentMultiplier)
        {
            if (baselineMultiplier <= 0d || currentMultiplier <= baselineMultiplier)
            {
                return 0d;
            }

            return (currentMultiplier / baselineMultiplier) - 1d;
        }

        /// <summary>
        /// Copies the skin's box style on every call, switching on word wrap and top-left alignment
        /// so long status text wraps inside the box.
        /// </summary>
        private static void DrawWrappedFactoryStatus(string message)
        {
            GUIStyle style = new GUIStyle(GUI.skin.box)
            {
                alignment = TextAnchor.UpperLeft,
                stretchWidth = true,
                wordWrap = true
            };
            GUILayout.Label(message, style, GUILayout.ExpandWidth(true));
        }

        /// <summary>
        /// Offers types that are ready for production and either not decommissioned or still flying
        /// in an active fleet cohort. The panel shows tier cost, setup time, output limited by the
        /// building, labor savings and upkeep for the chosen type and tier. The purchase button is
        /// enabled only when there is enough cash and no building expansion is running.
        /// </summary>
        private void DrawFactoryEquipmentPurchase(FactorySiteState factory)
        {
            if (_productionFactory == null)
            {
                return;
            }

            SavedAircraftDesign[] availableDesigns = _savedAircraftDesigns
                .Where(design => (!design.IsDecommissioned
                    || _fleet.Cohorts.Any(cohort => cohort.DesignId == design.CatalogItem.DesignId && cohort.ActiveCount > 0))
                    && IsAircraftDesignReadyForProduction(design))
                .ToArray();
            if (availableDesigns.Length == 0)
            {
                DrawError("No engineered aircraft types are ready for production.");
                return;
            }

            DrawSection("Production & Equipment");
            // The candidate list can change between GUI passes, so the stored index is clamped
            // into range before the choice control and the array access use it.
            _factoryEquipmentDesignIndex = Mathf.Clamp(_factoryEquipmentDesignIndex, 0, availableDesigns.Length - 1);
            _factoryEquipmentDesignIndex = DrawFactoryChoice(
                "aircraft.product",
                "Aircraft Type",
                _factoryEquipmentDesignIndex,
                availableDesigns.Select(item => item.Name).ToArray());
            SavedAircraftDesign selectedDesign = availableDesigns[_factoryEquipmentDesignIndex];
            _factoryAutomationTierSelection = DrawFactoryAutomationChoice("aircraft.automation", _factoryAutomationTierSelection, false);
            // The stored selection is an int that is cast straight to the automation tier enum.
            FactoryAutomationTier tier = (FactoryAutomationTier)_factoryAutomationTierSelection;

            // Hand-built man-days are the baseline for labor cost. The same figure is passed to
            // the purchase call below.
            double manDaysPerAircraft = _productionFactory.GetUnitManDays(selectedDesign.CatalogItem, FactoryAutomationTier.HandBuilt);
            double grossLaborCostPerAircraft = manDaysPerAircraft * ProductionEconomyBalance.LaborCostPerManDay;
            // Equipment price depends on the automation tier and the factory's building size.
            double cost = FactoryBalance.GetEquipmentPurchaseCost(tier, factory.BuildingSize);
            double multiplier = FactoryBalance.GetProductionManDayMultiplier(tier);
            // The divisor is the work production spends per aircraft, at least 1, so a design with
            // zero man-days cannot divide by zero. For example, 1,200 available man-days at 300 ×
            // 0.6 give about 6.7 aircraft per month.
            double displayedOutputAircraft = factory.AvailableManDays / Math.Max(1.0, _productionFactory.GetUnitManDays(selectedDesign.CatalogItem, tier));
            // Saving per aircraft is the hand-built labor cost times the share of labor that the
            // tier removes. For example, a multiplier of 0.6 saves 40% of the hand-built labor
            // cost.
            double grossLaborSavingPerAircraft = grossLaborCostPerAircraft * (1.0 - multiplier);
            // Monthly upkeep is a tier-dependent share of the purchase price.
            double maintenance = cost * FactoryBalance.GetMonthlyActiveEquipmentCostShare(tier);
            GUILayout.Label(
                "Cost " + FormatCurrency(cost)
                + " | setup " + FormatUiInteger(FactoryBalance.GetInitialInstallationMonths(tier))
                + " months | building-limited output ~" + FormatUiNumber(displayedOutputAircraft, "0.0") + "/month",
                Array.Empty<GUILayoutOption>());
            GUILayout.Label(
                "Labor " + FormatUiNumber(multiplier * 100.0, "0") + "% of Hand-built"
                + " | gross saving " + FormatCurrency(grossLaborSavingPerAircraft) + "/aircraft"
                + " | active upkeep " + FormatCurrency(maintenance) + "/month",
                Array.Empty<GUILayoutOption>());
            bool previousEnabled = GUI.enabled;
            // The previous enabled state is combined in, so an outer disabled scope stays
            // disabled.
            GUI.enabled = previousEnabled
                && _accountingSystem != null
                && _accountingSystem.Cash >= cost
                && factory.ExpansionMonthsRemaining == 0;
            // The accounting system is checked again before use, because the button's return value
            // alone does not guarantee it exists.
            if (PlannerPrimaryButton("aircraft.purchase", "Approve and Install Equipment", GUILayout.Height(28f))
                && _accountingSystem != null)
            {
                // Cash is passed in for the factory's own check. Only on success is the purchase
                // booked, using the cost the factory reports, and the planner refresh time reset
                // to 0. The factory's message is shown whether or not the purchase succeeded.
                if (_productionFactory.TryPurchaseAndInstallEquipment(
                        factory.FactoryId,
                        selectedDesign.CatalogItem.DesignId,
                        tier,
                        manDaysPerAircraft,
                        _accountingSystem.Cash,
                        out double purchasedCost,
                        out string message))
                {
                    BookEquipmentPurchase(false, factory.FactoryId, purchasedCost);
                    _factoryPlannerRefreshAt = 0f;
                }

                _factoryActionMessage = message;
            }

            // Restores the enabled state so controls drawn after this panel are not left disabled.
            GUI.enabled = previousEnabled;

            // Shows the shortfall between cost and cash when cash is short, which explains the
            // disabled button.
            if (_accountingSystem != null && _accountingSystem.Cash < cost)
            {
                GUILayout.Label("Additional cash needed: " + FormatCurrency(cost - _accountingSystem.Cash), Array.Empty<GUILayoutOption>());
            }

            // Explains the other reason the purchase button can be disabled.
            if (factory.ExpansionMonthsRemaining > 0)
            {
                GUILayout.Label("Wait for the building expansion to finish before installing equipment.", Array.Empty<GUILayoutOption>());
            }
        }

        /// <summary>
        /// Draws the state of an installed line: a ready or installing badge, capacity or a
        /// decommissioned notice, staff, optional economics, and a button to move the equipment to
        /// the depot. Compact mode hides the location and equipment lines and the explanatory text,
        /// and places the economics behind a per-factory toggle.
        /// </summary>
        private void DrawInstalledFactoryEquipment(FactorySiteState factory, FactoryEquipmentState equipment, bool compact = false)
        {
            if (_productionFactory == null || factory.Line == null)
            {
                return;
            }

            AircraftProductionLineState line = factory.Line;
            DrawSection("Production Line");
            if (!compact)
            {
                GUILayout.Label("Location: " + factory.DisplayName + " / Line 1", Array.Empty<GUILayoutOption>());
                GUILayout.Label(
                    $"Equipment: {equipment.EquipmentId} | {ResolveAircraftDesignName(equipment.DesignId)} | {equipment.AutomationTier}",
                    Array.Empty<GUILayoutOption>());
            }

            if (equipment.IsReady)
            {
                DrawModernBadge("READY", ModernUiTone.Success);
                if (!compact)
                {
                    GUILayout.Label("This line can produce aircraft during the current month.", Array.Empty<GUILayoutOption>());
                }
            }
            else
            {
                DrawModernBadge(
                    $"INSTALLING — {FormatUiInteger(equipment.InstallationMonthsRemaining)} MONTH(S)",
                    ModernUiTone.Warning);
                // Expected first production is one month after the remaining installation months.
                // For example, 2 months remaining gives a date 3 months from now.
                SimulationDate readyDate = _currentDate.AddMonths(equipment.InstallationMonthsRemaining + 1);
                if (!compact)
                {
                    GUILayout.Label(
                        "First expected production: " + FormatSimulationDate(readyDate)
                        + ". Automatic stock replenishment starts after installation is complete.",
                        Array.Empty<GUILayoutOption>());
                }
            }

            // For a decommissioned type, the capacity and total-built lines are replaced by a
            // notice that the equipment can be moved and sold.
            bool typeDecommissioned = IsAircraftDesignDecommissioned(equipment.DesignId);
            if (typeDecommissioned)
            {
                DrawModernBadge("DECOMMISSIONED", ModernUiTone.Warning);
                GUILayout.Label(
                    "Production is disabled for this type. Its equipment may be moved to the depot and sold.",
                    Array.Empty<GUILayoutOption>());
            }
            else
            {
                // Capacity comes from the production factory, evaluated against a freshly built
                // production catalog.
                int maximumMonthlyOutput = _productionFactory.GetMaximumMonthlyOutput(factory.FactoryId, BuildProductionCatalog(false, true));
                GUILayout.Label(
                    "Automatic replenishment · capacity up to " + FormatUiInteger(maximumMonthlyOutput)
                    + " aircraft/month before parts allocation and supply limits.",
                    Array.Empty<GUILayoutOption>());
                GUILayout.Label(
                    "Aircraft and parts share capacity. Stock targets stop production when full; withdrawals restart it.",
                    Array.Empty<GUILayoutOption>());
                GUILayout.Label("Total built: " + FormatUiInteger(line.LifetimeProducedUnits), Array.Empty<GUILayoutOption>());
            }
            GUILayout.Label("Auto-hired staff (last month): " + FormatUiInteger(line.Employees), Array.Empty<GUILayoutOption>());
            // The full view always shows the economics. The compact view shows them only for
            // factories whose id is in the expanded set.
            if (!compact || _expandedFactoryProductionDetails.Contains(factory.FactoryId))
            {
                DrawFactoryLineEconomics(factory, equipment);
            }

            if (compact && PlannerButton(
                "aircraft.details",
                _expandedFactoryProductionDetails.Contains(factory.FactoryId)
                    ? "Hide Production Economics"
                    : "Show Production Economics"))
            {
                // Add returns false when the id is already present, so a second click removes it.
                // This makes the button a toggle.
                if (!_expandedFactoryProductionDetails.Add(factory.FactoryId))
                {
                    _expandedFactoryProductionDetails.Remove(factory.FactoryId);
                }
            }

            bool previousEnabled = GUI.enabled;
            // Equipment can be moved only once installation has finished.
            GUI.enabled = previousEnabled && equipment.IsReady;
            if (PlannerButton("aircraft.store", "Move Equipment to Central Depot (free)", GUILayout.Height(30f)))
            {
                // After the store attempt, inventory is refreshed and the view switches to the
                // inventory tab, whatever the outcome. The outcome is written into
                // _factoryActionMessage.
                _productionFactory.TryStoreInstalledEquipment(factory.FactoryId, ref _factoryActionMessage);
                RefreshAccountingInventory();
                _factoryViewTab = FactoryViewInventory;
            }

            // Restores the enabled state before the explanatory labels are drawn, so they are not
            // greyed out.
            GUI.enabled = previousEnabled;
            // The label explains why the button is disabled during installation, or warns what
            // moving the equipment costs once it is ready.
            if (!equipment.IsReady)
            {
                GUILayout.Label("Equipment cannot be moved while installation is in progress.", Array.Empty<GUILayoutOption>());
            }
            else
            {
                GUILayout.Label("Moving equipment stops production and discards paid unfinished work without refund. Finished stock is kept.", Array.Empty<GUILayoutOption>());
            }
        }
    }
}
