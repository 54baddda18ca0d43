/*
 * Builds aircraft against a fixed simulation date, re-prices research proposals for saved engines,
 * aircraft families and aircraft types, and draws the headquarters page with its facility
 * upgrades. Saved designs live in three lists (`_savedEngines`, `_savedFamilies`,
 * `_savedAircraftDesigns`), and they are matched to research subjects by ordinal id comparison,
 * with the first match winning. A research quote starts from the research calculator's price for
 * an unresearched build of the subject. Version adjustments are then applied (engines and types
 * only), then development facility effects, then the early research discount. Per-subject modifier
 * points are held in `_researchModifiersByResearchId`, keyed by `ResearchBoard.BuildResearchId`.
 * Headquarters upgrades are started on `_headquarters` first and only then booked as a plant asset
 * purchase in the accounting system; `_researchActionMessage` reports both quote failures and
 * upgrade results.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Campaign;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Company;
using GalviVo.Core.Data;
using GalviVo.Core.Factories;
using GalviVo.Core.Physics;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        #region Private Methods

        /// <summary>
        /// Makes a new factory on every call and pins its technology source to the given date. The
        /// engine and airframe builders therefore both see technology as of that date, whatever the
        /// campaign's current date is. Exceptions from `CreateAircraft` are not caught here; every
        /// caller in this file wraps the call in try/catch.
        /// </summary>
        private Aircraft BuildAircraftForDate(
            AircraftFamilyDefinition familyDefinition,
            AircraftTypeDefinition typeDefinition,
            SimulationDate date)
        {
            // Checked before any builder is created, so a missing repository is reported as one
            // clear exception instead of failing inside the factory.
            if (_engineRepo == null || _airframeRepo == null)
            {
                throw new InvalidOperationException("Repositories are not initialized.");
            }

            // The lambda captures the `date` parameter, so every date query during this build
            // returns the same fixed value.
            var technologyModifierSource = new HistoricalCampaignRuntimeTechnologyModifierSource(
                _historicalCampaignTechnologyProgression,
                () => date);
            var engineBuilder = new EngineBuilder(
                new EngineCalculator(),
                _atmosphereModel,
                technologyModifierSource);
            var airframeBuilder = new AirframeBuilder(
                new AirframeCalculator(_aerodynamicsCalculator, _atmosphereModel),
                technologyModifierSource);
            // The engine builder and the airframe builder share one technology source, so the
            // engine and the airframe resolve technology for the same date.
            var factory = new AircraftFactory(
                engineBuilder,
                airframeBuilder,
                new AircraftPerformanceCalculator(_atmosphereModel, _aerodynamicsCalculator),
                new DevelopmentCostCalculator(),
                _engineRepo,
                _airframeRepo);

            return factory.CreateAircraft(familyDefinition, typeDefinition);
        }

        /// <summary>
        /// Rebuilds a saved design at `date` and replaces its list entry. The design id, display
        /// name and every other saved field stay the same; only the aircraft inside the catalog
        /// item changes. It returns false with a message when the index is invalid or the build
        /// throws. The list is written only after a successful build, so a failure leaves the old
        /// entry in place.
        /// </summary>
        private bool TryRebuildSavedAircraftCatalogItemAtDate(
            int savedDesignIndex,
            SimulationDate date,
            out string errorMessage)
        {
            // Starts out empty so that a successful call hands back an empty message rather than
            // an unassigned one.
            errorMessage = string.Empty;
            // Valid indexes run from 0 to Count - 1. With 3 saved designs, indexes 0, 1 and 2
            // pass, and -1 or 3 return false.
            if (savedDesignIndex < 0 || savedDesignIndex >= _savedAircraftDesigns.Count)
            {
                errorMessage = "Saved aircraft design index is out of range.";
                return false;
            }

            var savedDesign = _savedAircraftDesigns[savedDesignIndex];
            try
            {
                var aircraft = BuildAircraftForDate(
                    ResolveFamilyDefinitionWithSavedEngineTechnology(savedDesign),
                    savedDesign.CatalogItem.Aircraft.TypeDefinition,
                    date);
                var catalogItem = new FactoryAircraftTypeCatalogItem(
                    savedDesign.CatalogItem.DesignId,
                    savedDesign.CatalogItem.DisplayName,
                    aircraft);
                // Every field except the catalog item is passed through from the old entry in
                // constructor order, including the frozen year and month and the decommissioned
                // flag.
                _savedAircraftDesigns[savedDesignIndex] = new SavedAircraftDesign(
                    savedDesign.Name,
                    catalogItem,
                    savedDesign.EngineResearchId,
                    savedDesign.FamilyResearchId,
                    savedDesign.TypeResearchId,
                    savedDesign.AircraftPictureId,
                    savedDesign.DevelopmentStartedYear,
                    savedDesign.VariantDevelopmentStartedYear,
                    savedDesign.TypeVersionDevelopmentBaselineYear,
                    savedDesign.SourceTypeResearchId,
                    savedDesign.ApprovedYear,
                    savedDesign.FrozenYear,
                    savedDesign.FrozenMonth,
                    savedDesign.IsDecommissioned);
                return true;
            }
            catch (Exception ex)
            {
                // This also covers the `InvalidOperationException` thrown by
                // `BuildAircraftForDate` when the repositories are missing.
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Scans linearly with a case-sensitive ordinal comparison and returns the first match, so
        /// later designs with the same family id are never found. A null id matches a design whose
        /// `FamilyResearchId` is also null, because `string.Equals(null, null)` is true.
        /// </summary>
        private bool TryGetSavedAircraftDesignByFamilyResearchId(
            string familyResearchId,
            out SavedAircraftDesign savedDesign)
        {
            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var candidate = _savedAircraftDesigns[i];
                if (string.Equals(candidate.FamilyResearchId, familyResearchId, StringComparison.Ordinal))
                {
                    savedDesign = candidate;
                    return true;
                }
            }

            savedDesign = null;
            return false;
        }

        /// <summary>
        /// Works the same way as the family lookup but on `TypeResearchId`: ordinal, first match
        /// wins, and null matches null.
        /// </summary>
        private bool TryGetSavedAircraftDesignByTypeResearchId(
            string typeResearchId,
            out SavedAircraftDesign savedDesign)
        {
            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var candidate = _savedAircraftDesigns[i];
                if (string.Equals(candidate.TypeResearchId, typeResearchId, StringComparison.Ordinal))
                {
                    savedDesign = candidate;
                    return true;
                }
            }

            savedDesign = null;
            return false;
        }

        /// <summary>
        /// Produces the type's aircraft with its research modifiers stripped, as a baseline without
        /// research effects. It returns false only when no saved design has this type research id;
        /// in every other case it returns true, falling back to the stored catalog aircraft when no
        /// factory exists or the build throws.
        /// </summary>
        private bool TryBuildBaseAircraftForTypeResearch(
            string typeResearchId,
            out Aircraft aircraft)
        {
            aircraft = null;
            if (!TryGetSavedAircraftDesignByTypeResearchId(typeResearchId, out var savedDesign))
            {
                return false;
            }

            // Without a shared factory the stored aircraft is returned as saved, so it still
            // carries whatever research modifiers its type definition holds.
            if (_aircraftFactory == null)
            {
                aircraft = savedDesign.CatalogItem.Aircraft;
                return true;
            }

            var typeDefinition = savedDesign.CatalogItem.Aircraft.TypeDefinition;
            // Copies the saved type definition field by field, except for `ResearchModifiers`,
            // which gets a new empty set of points. A field added to `AircraftTypeDefinition` but
            // not listed here would silently take its default value in the baseline aircraft.
            var researchFreeTypeDefinition = new AircraftTypeDefinition
            {
                Id = typeDefinition.Id,
                FamilyId = typeDefinition.FamilyId,
                DisplayName = typeDefinition.DisplayName,
                EngineDelta = typeDefinition.EngineDelta,
                AirframeDelta = typeDefinition.AirframeDelta,
                NavigationEquipment = typeDefinition.NavigationEquipment,
                HasPassengerCabin = typeDefinition.HasPassengerCabin,
                HasCargoSpace = typeDefinition.HasCargoSpace,
                WeaponPayloadKilograms = typeDefinition.WeaponPayloadKilograms,
                HasSpecialEquipment = typeDefinition.HasSpecialEquipment,
                HasCombatEquipment = typeDefinition.HasCombatEquipment,
                PropellerPitch = typeDefinition.PropellerPitch,
                PropellerBladeCount = typeDefinition.PropellerBladeCount,
                ConstructionDurabilityLevel = typeDefinition.ConstructionDurabilityLevel,
                ServiceIntervalHours = typeDefinition.ServiceIntervalHours,
                GuaranteedSupportMonths = typeDefinition.GuaranteedSupportMonths,
                ResearchModifiers = new TypeResearchModifierPoints(),
                TechnologySnapshot = typeDefinition.TechnologySnapshot,
                TechnologyModelVersion = typeDefinition.TechnologyModelVersion
            };

            try
            {
                // A design with a frozen date is rebuilt at that date through a date-pinned
                // factory. Otherwise the shared `_aircraftFactory` builds it. The family
                // definition comes from `ResolveFamilyDefinitionWithSavedEngineTechnology` in both
                // cases.
                aircraft = savedDesign.TryGetFrozenDate(out var savedDate)
                    ? BuildAircraftForDate(
                        ResolveFamilyDefinitionWithSavedEngineTechnology(savedDesign),
                        researchFreeTypeDefinition,
                        savedDate)
                    : _aircraftFactory.CreateAircraft(
                        ResolveFamilyDefinitionWithSavedEngineTechnology(savedDesign),
                        researchFreeTypeDefinition);
                return true;
            }
            catch
            {
                // Any build failure falls back to the stored aircraft and still returns true. A
                // caller therefore cannot tell a research-free rebuild apart from the saved
                // aircraft.
                aircraft = savedDesign.CatalogItem.Aircraft;
                return true;
            }
        }

        /// <summary>
        /// Draws one label in the form "label [+delta = result]", where the delta is signed by
        /// `FormatSignedModifierDelta`. The delta and the result use separate format strings.
        /// </summary>
        private static void DrawModifierValuePreview(string label, double deltaValue, string deltaFormat, double resultValue, string resultFormat)
        {
            GUILayout.Label(
                label + " [" + FormatSignedModifierDelta(deltaValue, deltaFormat) + " = " + FormatUiNumber(resultValue, resultFormat) + "]");
        }

        /// <summary>
        /// Works like the value preview, but the delta is always formatted with "0.0" and suffixed
        /// with "%". A delta of 12.34 is shown as "+12.3%" before the formatted result.
        /// </summary>
        private static void DrawModifierPercentagePreview(string label, double deltaPercent, double resultValue, string resultFormat)
        {
            GUILayout.Label(
                label + " [" + FormatSignedModifierDelta(deltaPercent, "0.0", "%") + " = " + FormatUiNumber(resultValue, resultFormat) + "]");
        }

        private static string FormatSignedModifierDelta(double value, string format, string suffix = "")
        {
            // Only non-negative values get an explicit "+", so zero shows as "+0". Negative values
            // get no prefix and rely on the formatted number's own minus sign.
            return (value >= 0d ? "+" : string.Empty) + FormatUiNumber(value, format) + suffix;
        }

        /// <summary>
        /// Returns the relative change in percent. For base 200 and result 230: (230 / 200 - 1) *
        /// 100 = 15. For a result of 170 the same steps give -15.
        /// </summary>
        private static double CalculatePercentageDelta(double baseValue, double resultValue)
        {
            // A base within 0.000001 of zero returns 0 instead of dividing by nearly zero, which
            // would give an infinite or meaningless percentage.
            if (Math.Abs(baseValue) <= 0.000001d)
            {
                return 0d;
            }

            return ((resultValue / baseValue) - 1d) * 100d;
        }

        /// <summary>
        /// Applies the company-wide reliability bonus for the current headquarters quality level to
        /// a base reliability value.
        /// </summary>
        private double ResolveEffectiveAircraftReliability(double baseReliability)
        {
            return HeadquartersBalance.ApplyCompanyReliabilityBonus(
                baseReliability,
                _headquarters.CompanyQualityLevel);
        }


        /// <summary>
        /// Re-prices one project and writes the result back to the board. It returns false when
        /// there is no board, the project is null, or no quote can be built. When no override is
        /// given, it uses `GetResearchModifierPoints`, which returns a clone of the stored points
        /// or a new empty set. No development facility is passed to the quote builder.
        /// </summary>
        private bool TryRefreshResearchProposalQuote(ResearchProject project, TypeResearchModifierPoints overridePoints = null)
        {
            if (_researchBoard == null || project == null)
            {
                return false;
            }

            var modifierPoints = overridePoints ?? GetResearchModifierPoints(project.SubjectType, project.SubjectId);

            if (!TryBuildResearchQuote(project, modifierPoints, null, out var refreshedDisplayName, out var refreshedQuote))
            {
                return false;
            }

            // Replaces the board's name and quote for this subject with the refreshed values; the
            // project returned by `UpsertProposal` is not needed here.
            _researchBoard.UpsertProposal(
                project.SubjectType,
                project.SubjectId,
                refreshedDisplayName,
                refreshedQuote);
            return true;
        }

        /// <summary>
        /// The base engine quote is computed without modifier points and is then immediately
        /// re-priced by `UpsertResearchProposal`.
        /// </summary>
        private void RegisterEngineResearchProposal(SavedEngineDesign savedEngine, Engine engine)
        {
            UpsertResearchProposal(ResearchSubjectType.Engine, savedEngine.ResearchId, savedEngine.Name, _researchCalculator.CalculateEngineQuote(engine));
        }

        private void RegisterTypeResearchProposal(string typeResearchId, string displayName, Aircraft aircraft)
        {
            // The base type quote is computed from the given aircraft without modifier points, and
            // the upsert then replaces it with a refreshed price.
            UpsertResearchProposal(ResearchSubjectType.AircraftType, typeResearchId, displayName, _researchCalculator.CalculateTypeQuote(aircraft));
        }

        /// <summary>
        /// The design's own quote opens or updates the proposal; the refresh then reprices it the
        /// way every later refresh does (stored points, version and early research discounts), so
        /// the board never shows two prices for one design. Approved projects keep their booking.
        /// </summary>
        private void UpsertResearchProposal(ResearchSubjectType subjectType, string subjectId, string displayName, ResearchQuote quote)
        {
            // Without a board nothing is registered and no quote is computed.
            if (_researchBoard == null)
            {
                return;
            }

            // The project returned by the upsert goes straight into the refresh. If the refresh
            // fails (for example, no saved subject matches), the board keeps the quote passed in
            // here, and the boolean result is discarded.
            TryRefreshResearchProposalQuote(_researchBoard.UpsertProposal(subjectType, subjectId, displayName, quote));
        }

        /// <summary>
        /// Dispatches on the subject type. Each branch builds the subject with empty research
        /// points and passes `modifierPoints` only to the calculator, then runs the quote through
        /// the adjustment steps in a fixed order. The display name is resolved before any check, so
        /// a failed build still returns a usable name, or an empty string when the project is null.
        /// Only the engine branch catches exceptions; failures in the family and type branches
        /// propagate to the caller.
        /// </summary>
        private bool TryBuildResearchQuote(
            ResearchProject project,
            TypeResearchModifierPoints modifierPoints,
            GalviVo.Core.Headquarters.DevelopmentFacility? developmentFacility,
            out string displayName,
            out ResearchQuote quote)
        {
            displayName = ResolveResearchProjectDisplayName(project);
            // `default` is what every failure path hands back as the quote.
            quote = default;

            if (project == null)
            {
                return false;
            }

            // Only the first saved engine with a matching research id is priced. When none
            // matches, the method returns false without setting `_researchActionMessage`.
            if (project.SubjectType == ResearchSubjectType.Engine)
            {
                for (var i = 0; i < _savedEngines.Count; i++)
                {
                    var candidate = _savedEngines[i];
                    if (!string.Equals(candidate.ResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    try
                    {
                        // The engine is built with empty research points, so the quote's baseline
                        // is the unresearched engine and the player's points enter only through
                        // `CalculateEngineQuote`.
                        var engine = BuildSavedEngineWithResearch(candidate, new TypeResearchModifierPoints());
                        displayName = candidate.Name;
                        quote = _researchCalculator.CalculateEngineQuote(engine, modifierPoints);
                        // Version adjustments come first, then facility effects, then the early
                        // research discount. Reordering these steps can change the final price
                        // whenever the adjustments do not commute.
                        quote = ApplyVersionDevelopmentAdjustmentsIfNeeded(ResearchSubjectType.Engine, project.SubjectId, quote);
                        quote = ApplyDevelopmentFacilityEffects(ResearchSubjectType.Engine, developmentFacility, quote);
                        quote = ApplyEarlyResearchDiscountToResearchQuote(quote);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The failure is reported through the shared status message that the
                        // headquarters report also displays.
                        _researchActionMessage = "Failed to refresh engine quote for '" + candidate.Name + "': " + ex.Message;
                        return false;
                    }
                }

                return false;
            }

            // Families are looked up first among approved aircraft designs by `FamilyResearchId`,
            // and then among the standalone saved families.
            if (project.SubjectType == ResearchSubjectType.AircraftFamily)
            {
                for (var i = 0; i < _savedAircraftDesigns.Count; i++)
                {
                    var candidate = _savedAircraftDesigns[i];
                    if (!string.Equals(candidate.FamilyResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    displayName = candidate.CatalogItem.Aircraft.FamilyDefinition.DisplayName;
                    // The family and type branches pass the empty research points in opposite
                    // argument positions of `BuildResearchAircraft`: here second with a null
                    // third, and in the type branch third with a null second.
                    var aircraft = BuildResearchAircraft(candidate, new TypeResearchModifierPoints(), null);
                    quote = _researchCalculator.CalculateFamilyQuote(aircraft, modifierPoints);
                    // Family quotes skip the version development adjustment that the engine and
                    // type branches apply.
                    quote = ApplyDevelopmentFacilityEffects(ResearchSubjectType.AircraftFamily, developmentFacility, quote);
                    quote = ApplyEarlyResearchDiscountToResearchQuote(quote);
                    return true;
                }

                // Standalone Library families are retained as future research roots even when
                // older saves do not contain an approved derivative aircraft.
                var savedFamily = _savedFamilies.FirstOrDefault(item => item.FamilyId == project.SubjectId);
                // A missing saved family also reaches this message, because `savedFamily?.` yields
                // null when `FirstOrDefault` finds nothing.
                if (savedFamily?.ReferenceFamilyDefinition == null
                    || savedFamily.ReferenceTypeDefinition == null)
                {
                    _researchActionMessage =
                        "This legacy family has no saved reference configuration. Open and re-save its unapproved family design to refresh the quote.";
                    return false;
                }

                displayName = savedFamily.Name;
                // The standalone family is priced from an aircraft built from its saved reference
                // family and type definitions.
                var builtFamilyAircraft = BuildStandaloneFamilyResearchAircraft(savedFamily);
                quote = _researchCalculator.CalculateFamilyQuote(builtFamilyAircraft, modifierPoints);
                quote = ApplyDevelopmentFacilityEffects(ResearchSubjectType.AircraftFamily, developmentFacility, quote);
                quote = ApplyEarlyResearchDiscountToResearchQuote(quote);
                return true;
            }

            if (project.SubjectType == ResearchSubjectType.AircraftType)
            {
                for (var i = 0; i < _savedAircraftDesigns.Count; i++)
                {
                    var candidate = _savedAircraftDesigns[i];
                    if (!string.Equals(candidate.TypeResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    displayName = candidate.CatalogItem.Aircraft.TypeDefinition.DisplayName;
                    var aircraft = BuildResearchAircraft(candidate, null, new TypeResearchModifierPoints());
                    // The type's name comes from its type definition here, but
                    // `ResolveResearchProjectDisplayName` uses the saved design's `Name` for
                    // types. The name returned therefore depends on which branch succeeded.
                    quote = _researchCalculator.CalculateTypeQuote(aircraft, modifierPoints);
                    quote = ApplyVersionDevelopmentAdjustmentsIfNeeded(ResearchSubjectType.AircraftType, project.SubjectId, quote);
                    quote = ApplyDevelopmentFacilityEffects(ResearchSubjectType.AircraftType, developmentFacility, quote);
                    quote = ApplyEarlyResearchDiscountToResearchQuote(quote);
                    return true;
                }

                return false;
            }

            // Any subject type other than engine, family or aircraft type cannot be priced.
            return false;
        }

        /// <summary>
        /// Delegates to the board's id builder so that dictionary keys match the ids the research
        /// board itself uses.
        /// </summary>
        private static string BuildResearchModifierId(ResearchSubjectType subjectType, string subjectId)
        {
            return ResearchBoard.BuildResearchId(subjectType, subjectId);
        }

        /// <summary>
        /// Read-only lookup: returns `Clone()` of the stored points rather than the stored
        /// instance, or a new empty set when there is no entry. The dictionary is never modified
        /// here.
        /// </summary>
        private TypeResearchModifierPoints GetResearchModifierPoints(ResearchSubjectType subjectType, string subjectId)
        {
            var researchId = BuildResearchModifierId(subjectType, subjectId);
            if (_researchModifiersByResearchId.TryGetValue(researchId, out var points))
            {
                return points.Clone();
            }

            return new TypeResearchModifierPoints();
        }

        /// <summary>
        /// Unlike `GetResearchModifierPoints`, this returns the stored instance itself, creating
        /// and storing an empty one on first use. Changes made to the result therefore change the
        /// stored entry. For a null project, an unstored empty instance is returned, so edits to it
        /// are kept nowhere.
        /// </summary>
        private TypeResearchModifierPoints GetOrCreateResearchModifierPoints(ResearchProject project)
        {
            if (project == null)
            {
                return new TypeResearchModifierPoints();
            }

            var researchId = BuildResearchModifierId(project.SubjectType, project.SubjectId);
            if (_researchModifiersByResearchId.TryGetValue(researchId, out var existingPoints))
            {
                return existingPoints;
            }

            var points = new TypeResearchModifierPoints();
            _researchModifiersByResearchId[researchId] = points;
            return points;
        }

        /// <summary>
        /// Adds an empty entry for every saved engine, saved family, and each design's family and
        /// type id that has none yet. Existing entries are never overwritten, so the method can be
        /// called repeatedly. When a family id appears in both `_savedFamilies` and a design, the
        /// `ContainsKey` check adds it only once.
        /// </summary>
        private void EnsureResearchModifierEntriesForSavedDesigns()
        {
            for (var i = 0; i < _savedEngines.Count; i++)
            {
                var savedEngine = _savedEngines[i];
                var engineId = BuildResearchModifierId(ResearchSubjectType.Engine, savedEngine.ResearchId);
                if (!_researchModifiersByResearchId.ContainsKey(engineId))
                {
                    _researchModifiersByResearchId[engineId] = new TypeResearchModifierPoints();
                }
            }

            for (var i = 0; i < _savedFamilies.Count; i++)
            {
                var savedFamily = _savedFamilies[i];
                var familyId = BuildResearchModifierId(ResearchSubjectType.AircraftFamily, savedFamily.FamilyId);
                if (!_researchModifiersByResearchId.ContainsKey(familyId))
                {
                    _researchModifiersByResearchId[familyId] = new TypeResearchModifierPoints();
                }
            }

            for (var i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                var savedDesign = _savedAircraftDesigns[i];

                var familyId = BuildResearchModifierId(ResearchSubjectType.AircraftFamily, savedDesign.FamilyResearchId);
                if (!_researchModifiersByResearchId.ContainsKey(familyId))
                {
                    _researchModifiersByResearchId[familyId] = new TypeResearchModifierPoints();
                }

                var typeId = BuildResearchModifierId(ResearchSubjectType.AircraftType, savedDesign.TypeResearchId);
                if (!_researchModifiersByResearchId.ContainsKey(typeId))
                {
                    // A new type entry is seeded from a clone of the points stored in the design's
                    // type definition, falling back to empty points when they are null. This way,
                    // points carried by the saved type are kept rather than reset.
                    _researchModifiersByResearchId[typeId] = savedDesign.CatalogItem.Aircraft.TypeDefinition.ResearchModifiers?.Clone()
                        ?? new TypeResearchModifierPoints();
                }
            }
        }

        /// <summary>
        /// Looks for a name in the saved data before falling back to the board's stored
        /// `project.DisplayName`. Engines search saved engines, then aircraft designs by
        /// `EngineResearchId`, using the installed engine's display name. Families search saved
        /// families, then designs. Types use the saved design's `Name`.
        /// </summary>
        private string ResolveResearchProjectDisplayName(ResearchProject project)
        {
            if (project == null)
            {
                return string.Empty;
            }

            if (project.SubjectType == ResearchSubjectType.Engine)
            {
                for (var i = 0; i < _savedEngines.Count; i++)
                {
                    var candidate = _savedEngines[i];
                    if (string.Equals(candidate.ResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        return candidate.Name;
                    }
                }

                for (var i = 0; i < _savedAircraftDesigns.Count; i++)
                {
                    var candidate = _savedAircraftDesigns[i];
                    if (string.Equals(candidate.EngineResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        // An engine that is no longer in `_savedEngines` but is still used by an
                        // aircraft design takes its name from that aircraft's engine definition.
                        return candidate.CatalogItem.Aircraft.Engine.Definition.DisplayName;
                    }
                }
            }
            else if (project.SubjectType == ResearchSubjectType.AircraftFamily)
            {
                for (var i = 0; i < _savedFamilies.Count; i++)
                {
                    var candidate = _savedFamilies[i];
                    if (string.Equals(candidate.FamilyId, project.SubjectId, StringComparison.Ordinal))
                    {
                        return candidate.Name;
                    }
                }

                for (var i = 0; i < _savedAircraftDesigns.Count; i++)
                {
                    var candidate = _savedAircraftDesigns[i];
                    if (string.Equals(candidate.FamilyResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        return candidate.CatalogItem.Aircraft.FamilyDefinition.DisplayName;
                    }
                }
            }
            else if (project.SubjectType == ResearchSubjectType.AircraftType)
            {
                for (var i = 0; i < _savedAircraftDesigns.Count; i++)
                {
                    var candidate = _savedAircraftDesigns[i];
                    if (string.Equals(candidate.TypeResearchId, project.SubjectId, StringComparison.Ordinal))
                    {
                        return candidate.Name;
                    }
                }
            }

            // This is reached when nothing matches, and also for subject types without a branch.
            return project.DisplayName;
        }

        /// <summary>
        /// Gives the label for a research name field; unknown subject types get the plain label
        /// "Name".
        /// </summary>
        private static string GetResearchNameFieldLabel(ResearchSubjectType subjectType)
        {
            switch (subjectType)
            {
                case ResearchSubjectType.Engine:
                    return "Engine Name";
                case ResearchSubjectType.AircraftFamily:
                    return "Family Name";
                case ResearchSubjectType.AircraftType:
                    return "Type Name";
                default:
                    return "Name";
            }
        }

        /// <summary>
        /// Unknown subject types fall back to the enum member's own name.
        /// </summary>
        private static string GetResearchSubjectLabel(ResearchSubjectType subjectType)
        {
            switch (subjectType)
            {
                case ResearchSubjectType.Engine:
                    return "Engine";
                case ResearchSubjectType.AircraftFamily:
                    return "Family";
                case ResearchSubjectType.AircraftType:
                    return "Type";
                default:
                    return subjectType.ToString();
            }
        }

        #endregion Private Methods

        /// <summary>
        /// The price multiplier is shown as a percentage: a multiplier of 1.05 is displayed as
        /// "105.0%".
        /// </summary>
        private void DrawHeadquartersPage()
        {
            DrawModernPageHeader(
                "Headquarters",
                "Manage corporate research, company quality and development facilities.",
                "HEADQUARTERS",
                ModernUiTone.Neutral);
            GUILayout.Label(
                "Reputation: " + FormatUiNumber(_reputation.Score, "0.0") + "/100"
                + " | willingness to pay " + FormatUiNumber(_reputation.PriceMultiplier * 100d, "0.0") + "%");
            DrawHeadquartersTab();
        }

        /// <summary>
        /// Draws the research funding controls and the company quality progress, one control per
        /// headquarters facility, and any construction in progress.
        /// </summary>
        private void DrawHeadquartersTab()
        {
            DrawSection("Corporate Research Program");
            DrawMetric("Research Points", _headquarters.CompanyResearchPoints, "0");
            DrawMetric(
                "Aircraft Reliability Bonus",
                HeadquartersBalance.GetCompanyReliabilityBonus(_headquarters.CompanyQualityLevel) * 100d,
                "0.0'%'");

            var fundingLabels = new[] { "Paused", "Conservative", "Standard", "Intensive" };
            // The toolbar index and the enum value are cast into each other, so the four labels
            // must be in the same order as the `CompanyResearchFundingLevel` values, starting at
            // 0.
            var selected = (CompanyResearchFundingLevel)GUILayout.Toolbar(
                (int)_headquarters.ResearchFundingLevel,
                fundingLabels,
                GUILayout.Height(28f));
            // The setter is called only when the selection actually changes, not on every GUI
            // pass.
            if (selected != _headquarters.ResearchFundingLevel)
            {
                _headquarters.SetResearchFundingLevel(selected);
            }

            GUILayout.Label(
                "Monthly funding: " + FormatCurrency(HeadquartersBalance.GetResearchFundingMonthlyCost(_headquarters.ResearchFundingLevel))
                + " | Progress: +" + FormatUiInteger(HeadquartersBalance.GetResearchPointsPerMonth(_headquarters.ResearchFundingLevel)) + " RP/month");
            // Quality levels below 20 show the point threshold of the next level; level 7, for
            // example, shows the threshold for level 8. At 20 or above, the completion text is
            // shown instead.
            if (_headquarters.CompanyQualityLevel < 20)
            {
                var nextQuality = _headquarters.CompanyQualityLevel + 1;
                GUILayout.Label(
                    "Next quality level: "
                    + FormatUiInteger(HeadquartersBalance.GetCompanyQualityPointThreshold(nextQuality))
                    + " RP");
            }
            else
            {
                GUILayout.Label("Corporate research is complete. Funding is paused automatically.");
            }

            DrawSection("Facilities");
            DrawHeadquartersFacilityControl(
                HeadquartersFacility.CommercialDepartment,
                _headquarters.CommercialDepartmentLevel);
            DrawHeadquartersFacilityControl(
                HeadquartersFacility.WindTunnel,
                _headquarters.WindTunnelLevel);
            DrawHeadquartersFacilityControl(
                HeadquartersFacility.EngineTestCell,
                _headquarters.EngineTestCellLevel);

            // The construction summary appears only while a construction is active, and the page
            // shows at most one.
            if (_headquarters.ActiveConstruction != null)
            {
                DrawSection("Construction In Progress");
                GUILayout.Label(
                    FormatHeadquartersFacility(_headquarters.ActiveConstruction.Facility)
                    + " level " + FormatUiInteger(_headquarters.ActiveConstruction.TargetLevel)
                    + " | " + FormatUiInteger(_headquarters.ActiveConstruction.RemainingMonths)
                    + " month(s) remaining");
            }
        }

        /// <summary>
        /// Draws one facility box with its level, its effect summary, and either an upgrade button
        /// or a maximum-level note.
        /// </summary>
        private void DrawHeadquartersFacilityControl(HeadquartersFacility facility, int currentLevel)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label(FormatHeadquartersFacility(facility) + " | Level " + FormatUiInteger(currentLevel));
            GUILayout.Label(BuildHeadquartersFacilityEffectSummary(facility, currentLevel));

            if (currentLevel < HeadquartersBalance.GetMaximumFacilityLevel(facility))
            {
                var upgrade = HeadquartersBalance.GetNextUpgrade(facility, currentLevel);
                // The button is enabled only when the surrounding GUI is enabled and no other
                // construction is running, so only one upgrade can be in progress at a time.
                var canStart = GUI.enabled && _headquarters.ActiveConstruction == null;
                var previousEnabled = GUI.enabled;
                GUI.enabled = canStart;
                if (GUILayout.Button(
                    "Build Level " + FormatUiInteger(upgrade.TargetLevel)
                    + " | " + FormatCurrency(upgrade.CapitalCost)
                    + " | " + FormatUiInteger(upgrade.ConstructionMonths) + " months",
                    GUILayout.Height(26f)))
                {
                    TryStartHeadquartersUpgrade(facility);
                }

                // The previous `GUI.enabled` value is restored so that the disabled state does not
                // spill over to the controls drawn after this box.
                GUI.enabled = previousEnabled;
            }
            else
            {
                GUILayout.Label("Maximum level reached.");
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Starts the next upgrade of a facility and books its cost. The headquarters must accept
        /// the upgrade first, given the current cash; only then is the purchase recorded. A refused
        /// upgrade therefore registers no asset. The message from the headquarters is shown whether
        /// the upgrade succeeds or fails.
        /// </summary>
        private void TryStartHeadquartersUpgrade(HeadquartersFacility facility)
        {
            if (_accountingSystem == null)
            {
                _researchActionMessage = "Accounting system is not initialized.";
                return;
            }

            HeadquartersUpgradeDefinition upgrade;
            string message;
            if (!_headquarters.TryStartNextUpgrade(facility, _accountingSystem.Cash, out upgrade, out message))
            {
                _researchActionMessage = message;
                return;
            }

            // The asset key has the form "headquarters:{facility}:{level}", for example
            // "headquarters:WindTunnel:2". The last argument is the month at which construction
            // ends: at elapsed month 30 with a 6-month build, it is 36.
            _accountingSystem.RegisterAssetPurchase(
                _elapsedMonths,
                _currentDate,
                string.Format("headquarters:{0}:{1}", facility, upgrade.TargetLevel),
                string.Format(
                    "Headquarters construction - {0} level {1}",
                    FormatHeadquartersFacility(facility),
                    upgrade.TargetLevel),
                upgrade.CapitalCost,
                FixedAssetKind.Plant,
                _elapsedMonths + upgrade.ConstructionMonths);
            _researchActionMessage = message;
        }

        /// <summary>
        /// Shows headquarters costs, the commercial department and both development facilities.
        /// `_researchActionMessage` is shown here only when it is not blank, and it may hold either
        /// an upgrade result or a quote failure.
        /// </summary>
        private void DrawHeadquartersReport()
        {
            DrawSection("Headquarters Overview");
            DrawMetric("Monthly Headquarters Cost", _headquarters.GetMonthlyOperatingCost(), "0.00");
            DrawMetric(
                "Global Aircraft Reliability Bonus",
                HeadquartersBalance.GetCompanyReliabilityBonus(_headquarters.CompanyQualityLevel) * 100d,
                "0.0'%'");

            DrawSection("Commercial Department");
            DrawMetric("Level", _headquarters.CommercialDepartmentLevel, "0");
            DrawMetric("Sales Progress", _headquarters.CommercialSalesProgress, "0.00");
            GUILayout.Label(
                "Sales orders use the standard algorithm, but only categories covered by a completed player aircraft type are eligible.");

            DrawDevelopmentFacilityReport(
                DevelopmentFacility.WindTunnel,
                _headquarters.WindTunnelLevel);
            DrawDevelopmentFacilityReport(
                DevelopmentFacility.EngineTestCell,
                _headquarters.EngineTestCellLevel);

            if (!string.IsNullOrWhiteSpace(_researchActionMessage))
            {
                DrawSection("Headquarters Status");
                GUILayout.Label(_researchActionMessage);
            }
        }

        /// <summary>
        /// Any facility other than the wind tunnel is shown with the engine test cell's title and
        /// project list. Multipliers are shown as whole percentages: a cost multiplier of 0.85
        /// reads "85%".
        /// </summary>
        private void DrawDevelopmentFacilityReport(DevelopmentFacility facility, int level)
        {
            var effects = _headquarters.GetDevelopmentFacilityEffects(facility);
            var assignedProjects = facility == DevelopmentFacility.WindTunnel
                ? _headquarters.WindTunnelResearchIds
                : _headquarters.EngineTestCellResearchIds;
            DrawSection(facility == DevelopmentFacility.WindTunnel ? "Wind Tunnel" : "Engine Test Cell");
            DrawMetric("Level", level, "0");
            GUILayout.Label("Slots: " + FormatUiInteger(assignedProjects.Count) + "/" + FormatUiInteger(effects.ProjectSlots));
            GUILayout.Label(
                "Development cost: " + FormatUiNumber(effects.ResearchCostMultiplier * 100d, "0") + "%"
                + " | time: " + FormatUiNumber(effects.ResearchTimeMultiplier * 100d, "0") + "%"
                + " | monthly: " + FormatCurrency(effects.MonthlyOperatingCost));
        }
    }
}
