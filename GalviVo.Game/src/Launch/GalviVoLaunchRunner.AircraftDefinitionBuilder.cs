/*
 * Builds aircraft family and type definitions for the launch runner from the player's saved
 * engines and the designer's current fields, and turns triggered historical campaign events into
 * bonus contract batch requests. Saved engines are filtered by date and by engine family and
 * classification. The chosen engine's saved-list index is kept in _selectedSavedEngineIndex, which
 * is corrected whenever it no longer points at a compatible engine. A family is built from a clone
 * of the base airframe with the locked values applied and costs scaled by the construction
 * standard. Types are built from the _type* fields as deltas against that base airframe, with a
 * second pass that syncs weapon payload to the aircraft's payload capacity. Definition and
 * campaign JSON files are looked up first under StreamingAssets and then under a Data folder
 * beside Application.dataPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Campaign;
using UnityEngine;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Returns indices into _savedEngines rather than the engines, so a UI option position can
        /// be mapped back to the saved list. An engine is kept only if it is available on the
        /// current date and its engine type passes both the family's allowed engine family and the
        /// engine classification check. Example: saved [A, B, C] with B not yet available gives [0,
        /// 2].
        /// </summary>
        private IReadOnlyList<int> GetCompatibleSavedEngineIndices()
        {
            List<int> compatibleIndices = new();
            // With no type version development in progress, the classification check uses
            // AircraftEngineClassification.Any instead of a classification inherited from a source
            // family.
            AircraftEngineClassification familyEngineClassification = _typeVersionDevelopment?.SourceFamilyDefinition.EngineClassification ?? AircraftEngineClassification.Any;
            for (int savedIndex = 0; savedIndex < _savedEngines.Count; savedIndex++)
            {
                SavedEngineDesign saved = _savedEngines[savedIndex];
                // The date check runs first, so engines that are not yet available never reach the
                // type checks.
                if (!IsEngineDefinitionAvailableForCurrentDate(saved.Definition))
                {
                    continue;
                }
                EngineType engineType = saved.Definition.EngineType;
                // Both checks must pass; failing either the allowed engine family or the inherited
                // classification drops the engine.
                if (!AircraftEngineFamilyCompatibility.IsEngineTypeAllowed(_familyAllowedEngineFamily, engineType) ||
                    !AircraftEngineClassificationCompatibility.IsEngineTypeAllowed(familyEngineClassification, engineType))
                {
                    continue;
                }
                compatibleIndices.Add(savedIndex);
            }
            return compatibleIndices;
        }

        /// <summary>
        /// Dropdown label: the engine display name, then " | ", then either "Approved " with the
        /// formatted approval year or "Awaiting approval" when ApprovedYear has no value.
        /// </summary>
        private static string BuildTypeEngineOptionLabel(SavedEngineDesign savedEngine)
        {
            string approvalText = savedEngine.ApprovedYear.HasValue
                ? "Approved " + FormatUiInteger(savedEngine.ApprovedYear.Value)
                : "Awaiting approval";
            return BuildEngineDisplayName(savedEngine.Name, savedEngine.Definition.EngineType, savedEngine.Parameters) + " | " + approvalText;
        }

        /// <summary>
        /// Maps _selectedSavedEngineIndex, which is a saved-list index, to a position in the
        /// compatible option list. For a null or empty list it returns 0 and leaves the selection
        /// unchanged. Example: compatible [0, 2] with selection 2 returns 1; with selection 1 the
        /// selection is moved to 0 and 0 is returned.
        /// </summary>
        private int ResolveSelectedCompatibleEngineOptionIndex(IReadOnlyList<int> compatibleEngineIndices)
        {
            if (compatibleEngineIndices is null || compatibleEngineIndices.Count == 0)
            {
                return 0;
            }

            for (int optionIndex = 0; optionIndex < compatibleEngineIndices.Count; optionIndex++)
            {
                if (compatibleEngineIndices[optionIndex] == _selectedSavedEngineIndex)
                {
                    return optionIndex;
                }
            }

            // Side effect callers rely on: an incompatible selection is replaced by the first
            // compatible engine, so the returned 0 and the stored index agree.
            _selectedSavedEngineIndex = compatibleEngineIndices[0];
            return 0;
        }

        /// <summary>
        /// Recomputes the compatible list on every call, so the result follows the current date and
        /// family settings rather than a cached list. On failure the message names the allowed
        /// engine family in lower case, and saved is null.
        /// </summary>
        private bool TryGetSelectedCompatibleSavedEngine(out SavedEngineDesign? saved, out string errorMessage)
        {
            IReadOnlyList<int> compatibleEngineIndices = GetCompatibleSavedEngineIndices();
            if (compatibleEngineIndices.Count == 0)
            {
                saved = null;
                errorMessage = "No saved " + GetAllowedEngineFamilyLabel(_familyAllowedEngineFamily).ToLowerInvariant() + " engines available for this family.";
                return false;
            }

            int optionIndex = ResolveSelectedCompatibleEngineOptionIndex(compatibleEngineIndices);
            // Writes the saved-list index back, so after a successful call
            // _selectedSavedEngineIndex refers to a compatible engine and indexes _savedEngines
            // directly.
            _selectedSavedEngineIndex = compatibleEngineIndices[optionIndex];
            saved = _savedEngines[_selectedSavedEngineIndex];
            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException when the engine's type is not allowed by
        /// _familyAllowedEngineFamily. The engine classification is not checked here.
        /// </summary>
        private AircraftFamilyDefinition BuildFamily(SavedEngineDesign saved)
        {
            if (!AircraftEngineFamilyCompatibility.IsEngineTypeAllowed(_familyAllowedEngineFamily, saved.Definition.EngineType))
            {
                throw new InvalidOperationException("Selected engine '" + saved.Definition.DisplayName + "' is not allowed for a " + GetAllowedEngineFamilyLabel(_familyAllowedEngineFamily).ToLowerInvariant() + " family.");
            }

            // Works on a clone so that setting locked values does not alter
            // _baseAirframeParameters, which other methods in this file read as the reference
            // airframe.
            AirframeParameters baseAirframe = _baseAirframeParameters.Clone();
            baseAirframe.EngineCount = _lockedEngineCount;
            baseAirframe.StructureType = _lockedStructure;
            baseAirframe.MaterialType = _lockedMaterial;
            baseAirframe.ConstructionStandard = _familyConstructionStandard;
            // Wing shape and position are copied unchanged, while the profile is normalized and
            // the aspect ratio is clamped to the balance minimum and maximum.
            baseAirframe.WingShape = _baseAirframeParameters.WingShape;
            baseAirframe.WingPosition = _baseAirframeParameters.WingPosition;
            baseAirframe.WingProfile = NormalizeFamilyWingProfile(_baseAirframeParameters.WingProfile);
            baseAirframe.WingAspectRatio = ClampWingAspectRatio(_baseAirframeParameters.WingAspectRatio);
            // These effects multiply both development cost and man-days. For cost, the multiplier
            // is applied before the early research discount.
            AircraftConstructionStandardEffects constructionStandardEffects =
                AircraftConstructionStandardBalance.GetEffects(_familyConstructionStandard);

            // The family id comes from a separate BuildFamilyId() call for Id, family research
            // modifiers and the technology snapshot. The airframe id comes from
            // _airframeDefinitions at _selectedAirframeDefinitionIndex, so that index must be
            // valid.
            return new AircraftFamilyDefinition
            {
                Id = BuildFamilyId(),
                DisplayName = BuildFamilyDisplayName(
                    _familyName,
                    _lockedEngineCount,
                    _lockedMaterial,
                    _lockedStructure,
                    _familyAllowedEngineFamily),
                EngineDefinitionId = saved.Definition.Id,
                AirframeDefinitionId = _airframeDefinitions[_selectedAirframeDefinitionIndex].Id,
                LockedEngineType = saved.Definition.EngineType,
                AllowedEngineFamily = _familyAllowedEngineFamily,
                ConstructionStandard = _familyConstructionStandard,
                LockedStructureType = _lockedStructure,
                LockedMaterialType = _lockedMaterial,
                LockedEngineCount = _lockedEngineCount,
                EngineLayout = _baseAirframeParameters.EngineLayout,
                ReferenceWingAreaSquareMeters = _baseAirframeParameters.WingAreaSquareMeters,
                LockedWingShape = _baseAirframeParameters.WingShape,
                LockedWingPosition = _baseAirframeParameters.WingPosition,
                Category = _selectedAircraftCategory,
                BaseDevelopmentCost = ApplyEarlyResearchDiscountToCost(_baseDevelopmentCost * constructionStandardEffects.DevelopmentCostMultiplier),
                BaseDevelopmentManDays = _baseDevelopmentManDays * constructionStandardEffects.DevelopmentManDaysMultiplier,
                InstalledEngineTechnologyModifiers = ResolveInstalledEngineTechnologyModifiers(saved),
                InstalledEngineResearchModifiers = GetResearchModifierPoints(ResearchSubjectType.Engine, saved.ResearchId),
                ResearchModifiers = GetResearchModifierPoints(ResearchSubjectType.AircraftFamily, BuildFamilyId()),
                TechnologySnapshot = ResolveFamilyTechnology(BuildFamilyId()),
                BaseEngineParameters = saved.Parameters.Clone(),
                BaseAirframeParameters = baseAirframe
            };
        }

        /// <summary>
        /// Convenience overload that takes the engine research id and family definition from a
        /// saved aircraft design's catalog entry.
        /// </summary>
        private AircraftFamilyDefinition ResolveFamilyDefinitionWithSavedEngineTechnology(SavedAircraftDesign savedDesign)
        {
            return ResolveFamilyDefinitionWithSavedEngineTechnology(
                savedDesign.EngineResearchId,
                savedDesign.CatalogItem.Aircraft.FamilyDefinition);
        }

        /// <summary>
        /// Rebuilds a stored family definition with a resolved technology snapshot and family
        /// research modifiers. When a saved engine matches engineResearchId, that engine is also
        /// installed with its parameters, frozen-date technology modifiers and engine research
        /// points. A null familyDefinition throws ArgumentNullException.
        /// </summary>
        private AircraftFamilyDefinition ResolveFamilyDefinitionWithSavedEngineTechnology(
            string engineResearchId,
            AircraftFamilyDefinition familyDefinition)
        {
            if (familyDefinition is null)
            {
                throw new ArgumentNullException(nameof(familyDefinition));
            }
            // Snapshot precedence: the saved family's snapshot first, then the definition's own
            // snapshot unless its Origin is exactly "preview" (ordinal), and otherwise a freshly
            // resolved one. Example: no saved family and a "preview" snapshot gives
            // ResolveFamilyTechnology(familyDefinition.Id).
            SavedFamilyDesign? savedFamily = _savedFamilies.FirstOrDefault(item => item.FamilyId == familyDefinition.Id);
            familyDefinition = familyDefinition.WithTechnologySnapshot(
                savedFamily?.TechnologySnapshot ??
                (string.Equals(familyDefinition.TechnologySnapshot?.Origin, "preview", StringComparison.Ordinal)
                    ? null
                    : familyDefinition.TechnologySnapshot) ??
                ResolveFamilyTechnology(familyDefinition.Id));

            // When no saved engine has this research id, only research modifiers are refreshed and
            // the engine data already on the definition is kept.
            if (!TryGetSavedEngineByResearchId(engineResearchId, out SavedEngineDesign? savedEngine))
            {
                return ResolveFamilyResearchModifiers(familyDefinition);
            }

            return ResolveFamilyResearchModifiers(familyDefinition).WithInstalledEngine(
                savedEngine!.Definition.Id,
                savedEngine.Definition.EngineType,
                savedEngine.Parameters,
                ResolveInstalledEngineTechnologyModifiers(savedEngine!),
                GetResearchModifierPoints(ResearchSubjectType.Engine, savedEngine.ResearchId));
        }

        /// <summary>
        /// Engine technology comes from the campaign technology progression at the engine's frozen
        /// date. It is null for a null engine or one without a frozen date, so such engines get no
        /// date-based modifiers.
        /// </summary>
        private HistoricalCampaignTechnologyModifiers? ResolveInstalledEngineTechnologyModifiers(SavedEngineDesign? savedEngine)
        {
            if (savedEngine is null)
            {
                return null;
            }

            return savedEngine.TryGetFrozenDate(out SimulationDate frozenDate)
                ? _historicalCampaignTechnologyProgression.ResolveForDate(frozenDate)
                : null;
        }

        /// <summary>
        /// Linear ordinal search of _savedEngines; with duplicate research ids the first match in
        /// list order wins.
        /// </summary>
        private bool TryGetSavedEngineByResearchId(string researchId, out SavedEngineDesign? savedEngine)
        {
            for (int index = 0; index < _savedEngines.Count; index++)
            {
                SavedEngineDesign candidate = _savedEngines[index];
                if (string.Equals(candidate.ResearchId, researchId, StringComparison.Ordinal))
                {
                    savedEngine = candidate;
                    return true;
                }
            }

            savedEngine = null;
            return false;
        }

        /// <summary>
        /// Two-pass build. The first pass uses zero weapon payload. If the type has combat
        /// equipment, an aircraft is created from it, its payload capacity is clamped to [0,
        /// TypePayloadLimitMaxKilograms], stored in _typeWeaponPayloadKilograms and used for a
        /// second build. Requires _aircraftFactory and throws InvalidOperationException without it.
        /// </summary>
        private AircraftTypeDefinition BuildTypeForAircraft(
            AircraftFamilyDefinition family,
            TypeResearchModifierPoints? researchModifiers = null,
            double? wingAreaSquareMetersOverride = null)
        {
            if (_aircraftFactory is null)
            {
                throw new InvalidOperationException("Aircraft factory is not initialized.");
            }

            // Passing 0d rather than null keeps the previously stored _typeWeaponPayloadKilograms
            // out of the preliminary type.
            AircraftTypeDefinition preliminaryType = BuildType(
                family.Id,
                researchModifiers,
                wingAreaSquareMetersOverride,
                0d);
            // HasCombatEquipment reflects _typeHasCombatEquipment. Without it, the stored payload
            // is reset to 0 so later BuildType calls also use zero.
            if (!preliminaryType.HasCombatEquipment)
            {
                _typeWeaponPayloadKilograms = 0d;
                return preliminaryType;
            }

            // The preliminary aircraft is used only to read its payload capacity in kilograms for
            // the sync.
            Aircraft preliminaryAircraft = _aircraftFactory.CreateAircraft(family, preliminaryType);
            double syncedWeaponPayloadKilograms = Math.Clamp(
                preliminaryAircraft.Performance.PayloadCapacity.Kilograms,
                0d,
                TypePayloadLimitMaxKilograms);
            _typeWeaponPayloadKilograms = syncedWeaponPayloadKilograms;
            return BuildType(
                family.Id,
                researchModifiers,
                wingAreaSquareMetersOverride,
                syncedWeaponPayloadKilograms);
        }

        /// <summary>
        /// Builds a type from the designer's _type* fields. Weapon payload is the override, or else
        /// the stored value, clamped to [0, TypePayloadLimitMaxKilograms], and is forced to 0 when
        /// combat equipment is off. The engine delta is always empty. Research modifiers are cloned
        /// so the definition never shares the caller's instance, and a null argument becomes a
        /// fresh default.
        /// </summary>
        private AircraftTypeDefinition BuildType(
            string familyId,
            TypeResearchModifierPoints? researchModifiers = null,
            double? wingAreaSquareMetersOverride = null,
            double? weaponPayloadKilogramsOverride = null)
        {
            double resolvedWeaponPayloadKilograms = _typeHasCombatEquipment
                ? Math.Clamp(weaponPayloadKilogramsOverride ?? _typeWeaponPayloadKilograms, 0d, TypePayloadLimitMaxKilograms)
                : 0d;

            AircraftTypeDefinition type = new()
            {
                Id = BuildTypeId(),
                FamilyId = familyId,
                DisplayName = BuildTypeDisplayName(),
                EngineDelta = new EngineParameterDelta(),
                AirframeDelta = BuildAirframeDeltaFromType(wingAreaSquareMetersOverride),
                NavigationEquipment = _typeNavigationEquipment,
                HasPassengerCabin = _typeHasPassengerCabin,
                HasCargoSpace = _typeHasCargoSpace,
                WeaponPayloadKilograms = resolvedWeaponPayloadKilograms,
                HasSpecialEquipment = _typeHasSpecialEquipment,
                HasCombatEquipment = _typeHasCombatEquipment,
                PropellerPitch = _typePropellerPitch,
                PropellerBladeCount = _typePropellerBladeCount,
                ConstructionDurabilityLevel = _typeConstructionDurabilityLevel,
                ServiceIntervalHours = _typeServiceIntervalHours,
                ResearchModifiers = (researchModifiers ?? new TypeResearchModifierPoints()).Clone()
            };

            // Draft type technology is applied last, after every field of the type is populated.
            return ApplyDraftTypeTechnology(type, familyId);
        }

        /// <summary>
        /// Resets the role fields to the selected category's defaults, and optionally the family
        /// construction standard. It then collapses the flags to one module and reapplies it, so at
        /// most one module flag stays true and the weapon payload is zeroed unless combat is
        /// selected.
        /// </summary>
        private void ApplyCategoryDefaultsToCurrentRoleConfiguration(bool includeFamilyConstructionStandard = true)
        {
            if (includeFamilyConstructionStandard)
            {
                _familyConstructionStandard = ResolveDefaultConstructionStandard(_selectedAircraftCategory);
            }
            AircraftTypeRoleConfiguration roleConfiguration = ResolveDefaultTypeRoleConfiguration(_selectedAircraftCategory);
            _typeNavigationEquipment = roleConfiguration.NavigationEquipment;
            _typeHasPassengerCabin = roleConfiguration.HasPassengerCabin;
            _typeHasCargoSpace = roleConfiguration.HasCargoSpace;
            _typeWeaponPayloadKilograms = roleConfiguration.WeaponPayloadKilograms;
            _typeHasSpecialEquipment = roleConfiguration.HasSpecialEquipment;
            _typeHasCombatEquipment = roleConfiguration.HasCombatEquipment;
            // Example: defaults with both a passenger cabin and cargo space resolve to CargoSpace,
            // and ApplyRoleModuleSelection then clears the cabin flag.
            _typeRoleModuleSelection = ResolveRoleModuleSelection(
                _typeHasPassengerCabin,
                _typeHasCargoSpace,
                _typeHasSpecialEquipment,
                _typeHasCombatEquipment);
            ApplyRoleModuleSelection(_typeRoleModuleSelection);
        }

        /// <summary>
        /// The four module flags are mutually exclusive, and None clears all of them. Any selection
        /// other than CombatEquipment also clears the stored weapon payload.
        /// </summary>
        private void ApplyRoleModuleSelection(AircraftRoleModuleSelection selection)
        {
            _typeHasPassengerCabin = selection == AircraftRoleModuleSelection.PassengerCabin;
            _typeHasCargoSpace = selection == AircraftRoleModuleSelection.CargoSpace;
            _typeHasSpecialEquipment = selection == AircraftRoleModuleSelection.SpecialEquipment;
            _typeHasCombatEquipment = selection == AircraftRoleModuleSelection.CombatEquipment;
            if (!_typeHasCombatEquipment)
            {
                _typeWeaponPayloadKilograms = 0d;
            }
        }

        /// <summary>
        /// Type wing area may range from 80% to 120% of the base wing area, with each bound clamped
        /// to the global type limits. Example: a base of 20 m² gives 16 to 24 m² when both values
        /// lie within those limits.
        /// </summary>
        private double GetTypeWingAreaMinimumSquareMeters()
        {
            return Math.Clamp(_baseAirframeParameters.WingAreaSquareMeters * 0.8, TypeWingAreaMinSquareMeters, TypeWingAreaMaxSquareMeters);
        }

        private double GetTypeWingAreaMaximumSquareMeters()
        {
            return Math.Clamp(_baseAirframeParameters.WingAreaSquareMeters * 1.2, TypeWingAreaMinSquareMeters, TypeWingAreaMaxSquareMeters);
        }

        /// <summary>
        /// Used by BuildAirframeDeltaFromType, so any override or stored wing area is pulled into
        /// the ±20% band before the delta is taken.
        /// </summary>
        private double ClampTypeWingArea(double wingAreaSquareMeters)
        {
            return Math.Clamp(wingAreaSquareMeters, GetTypeWingAreaMinimumSquareMeters(), GetTypeWingAreaMaximumSquareMeters());
        }

        /// <summary>
        /// A saved wing area is used only if it lies within the global type wing area limits.
        /// Otherwise the default airframe for the normalized locked engine count supplies it.
        /// </summary>
        private static double ResolveSavedFamilyWingArea(SavedFamilyDesignState state)
        {
            return state.WingAreaSquareMeters >= TypeWingAreaMinSquareMeters && state.WingAreaSquareMeters <= TypeWingAreaMaxSquareMeters
                ? state.WingAreaSquareMeters
                : CreateDefaultAirframeParameters(NormalizeEngineCount(state.LockedEngineCount)).WingAreaSquareMeters;
        }

        /// <summary>
        /// Unlike ClampWingAspectRatio, an out-of-range saved aspect ratio is replaced by the
        /// balance default rather than clamped to the nearest limit.
        /// </summary>
        private static double ResolveSavedFamilyWingAspectRatio(SavedFamilyDesignState state)
        {
            return state.WingAspectRatio >= PlaneDesignerBalance.Airframe.WingAspectRatioMin && state.WingAspectRatio <= PlaneDesignerBalance.Airframe.WingAspectRatioMax
                ? state.WingAspectRatio
                : PlaneDesignerBalance.Airframe.WingAspectRatioDefault;
        }

        private static double ClampWingAspectRatio(double wingAspectRatio)
        {
            return Math.Clamp(wingAspectRatio, PlaneDesignerBalance.Airframe.WingAspectRatioMin, PlaneDesignerBalance.Airframe.WingAspectRatioMax);
        }

        /// <summary>
        /// Priority order is combat, then special equipment, then cargo, then passenger cabin, then
        /// None. Example: cargo plus passenger gives CargoSpace, and any combination with combat
        /// gives CombatEquipment.
        /// </summary>
        private static AircraftRoleModuleSelection ResolveRoleModuleSelection(
            bool hasPassengerCabin,
            bool hasCargoSpace,
            bool hasSpecialEquipment,
            bool hasCombatEquipment)
        {
            if (hasCombatEquipment)
            {
                return AircraftRoleModuleSelection.CombatEquipment;
            }

            if (hasSpecialEquipment)
            {
                return AircraftRoleModuleSelection.SpecialEquipment;
            }

            if (hasCargoSpace)
            {
                return AircraftRoleModuleSelection.CargoSpace;
            }

            return hasPassengerCabin
                ? AircraftRoleModuleSelection.PassengerCabin
                : AircraftRoleModuleSelection.None;
        }

        /// <summary>
        /// MilitaryTactical, MilitaryStrategicSupport and Bomber use ArmyGrade. SpecialCivil and
        /// every other category use Civil.
        /// </summary>
        private static AircraftConstructionStandard ResolveDefaultConstructionStandard(AircraftCategory category)
        {
            return category switch
            {
                AircraftCategory.SpecialCivil => AircraftConstructionStandard.Civil,
                AircraftCategory.MilitaryTactical => AircraftConstructionStandard.ArmyGrade,
                AircraftCategory.MilitaryStrategicSupport => AircraftConstructionStandard.ArmyGrade,
                AircraftCategory.Bomber => AircraftConstructionStandard.ArmyGrade,
                _ => AircraftConstructionStandard.Civil
            };
        }

        /// <summary>
        /// Default roles come from the category profile. Navigation follows the maximum required
        /// range, and a cabin is added when the profile requires passenger capacity. Cargo comes
        /// from IsCargoCategory, special equipment only for SpecialCivil, and combat for
        /// MilitaryTactical and Bomber.
        /// </summary>
        private static AircraftTypeRoleConfiguration ResolveDefaultTypeRoleConfiguration(AircraftCategory category)
        {
            AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfile(category);
            return new AircraftTypeRoleConfiguration(
                ResolveDefaultNavigationEquipment(profile),
                profile.HasPassengerCapacityRequirement,
                IsCargoCategory(category),
                ResolveDefaultWeaponPayloadKilograms(profile),
                category == AircraftCategory.SpecialCivil,
                category == AircraftCategory.MilitaryTactical || category == AircraftCategory.Bomber);
        }

        /// <summary>
        /// Thresholds are strict. Above 4000 km gives the advanced suite, above 1500 km gives the
        /// basic suite, and exactly 4000 km or 1500 km falls to the lower tier. Example: 3000 km
        /// gives BasicNavigationSuite.
        /// </summary>
        private static AircraftNavigationEquipment ResolveDefaultNavigationEquipment(AircraftCategoryProfile profile)
        {
            if (profile.MaxRequiredRangeKilometers > 4000d)
            {
                return AircraftNavigationEquipment.AdvancedNavigationSuite;
            }

            if (profile.MaxRequiredRangeKilometers > 1500d)
            {
                return AircraftNavigationEquipment.BasicNavigationSuite;
            }

            return AircraftNavigationEquipment.None;
        }

        private static double ResolveDefaultWeaponPayloadKilograms(AircraftCategoryProfile profile)
        {
            // Only military tactical and bomber categories start with a weapon payload, equal to
            // the category's minimum required payload.
            return profile.Category switch
            {
                AircraftCategory.MilitaryTactical => profile.MinRequiredPayloadKilograms,
                AircraftCategory.Bomber => profile.MinRequiredPayloadKilograms,
                _ => 0d
            };
        }

        /// <summary>
        /// MilitaryStrategicSupport counts as cargo. Since it has neither combat nor special
        /// equipment by default, its default module resolves to CargoSpace.
        /// </summary>
        private static bool IsCargoCategory(AircraftCategory category)
        {
            return category == AircraftCategory.LightCargo ||
                   category == AircraftCategory.MediumCargo ||
                   category == AircraftCategory.HeavyCargo ||
                   category == AircraftCategory.LongRangeCargo ||
                   category == AircraftCategory.MilitaryStrategicSupport;
        }

        /// <summary>
        /// The type keeps absolute values, and this expresses them as deltas against
        /// _baseAirframeParameters. Wing area is clamped to the type band first. Precision
        /// engineering, tail, flaps, leading-edge flaps, backup systems, landing gear and runway
        /// are passed as overrides, not deltas.
        /// </summary>
        private AirframeParameterDelta BuildAirframeDeltaFromType(double? wingAreaSquareMetersOverride = null)
        {
            double resolvedWingAreaSquareMeters = ClampTypeWingArea(wingAreaSquareMetersOverride ?? _typeWingAreaSquareMeters);
            double wingAreaSquareMetersDelta = resolvedWingAreaSquareMeters - _baseAirframeParameters.WingAreaSquareMeters;
            double fuelLitersDelta = _typeFuelLiters - _baseAirframeParameters.FuelAmountLiters;
            double cowlingDelta = _typeCowling - _baseAirframeParameters.EngineCowling;
            double aerodynamicDelta = _typeAerodynamicCleanlinessPercent - _baseAirframeParameters.AerodynamicCleanlinessPercent;
            int crewDelta = _typeCrewCount - _baseAirframeParameters.CrewCount;
            // When enabled, the payload limit is rounded to four decimals away from zero and then
            // clamped to the type payload limits; when disabled it is null. Example: 1234.56789
            // gives 1234.5679.
            double? payloadLimitOverride = _typePayloadLimitEnabled
                ? Math.Clamp(Math.Round(_typePayloadLimitKilograms, 4, MidpointRounding.AwayFromZero), TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms)
                : null;

            return new AirframeParameterDelta
            {
                WingAreaSquareMetersDelta = wingAreaSquareMetersDelta,
                FuelAmountLitersDelta = fuelLitersDelta,
                PrecisionEngineeringLevelOverride = _typePrecisionEngineeringLevel,
                PayloadLimitKilogramsOverride = payloadLimitOverride,
                CrewCountDelta = crewDelta,
                EngineCowlingDelta = cowlingDelta,
                AerodynamicCleanlinessPercentDelta = aerodynamicDelta,
                TailTypeOverride = _typeTailType,
                FlapTypeOverride = _typeFlapType,
                HasLeadingEdgeFlapsOverride = _typeHasLeadingEdgeFlaps,
                HasBackupSystemsOverride = _typeHasBackupSystems,
                LandingGearTypeOverride = _typeLandingGearType,
                RunwayTypeOverride = _typeRunwayType
            };
        }

        /// <summary>
        /// Looks for both JSON files in StreamingAssets/Data/Examples, then in Data/Examples one
        /// level above Application.dataPath. Both files must exist in the same location, so a pair
        /// is never mixed across locations. Throws FileNotFoundException when neither location has
        /// both files.
        /// </summary>
        private (string EnginePath, string AirframePath) ResolveDefinitionPaths()
        {
            string streamingAssetsExamplesPath = Path.Combine(Application.streamingAssetsPath, "Data", "Examples");
            string streamingAssetsEnginePath = Path.Combine(streamingAssetsExamplesPath, "engine-definitions.json");
            string streamingAssetsAirframePath = Path.Combine(streamingAssetsExamplesPath, "airframe-definitions.json");
            if (File.Exists(streamingAssetsEnginePath) && File.Exists(streamingAssetsAirframePath))
            {
                return (streamingAssetsEnginePath, streamingAssetsAirframePath);
            }

            // GetFullPath resolves the ".." so the returned path is absolute.
            string dataExamplesDirectory = Path.GetFullPath(Path.Combine(
                Application.dataPath,
                "..",
                "Data",
                "Examples"));
            string enginePath = Path.Combine(dataExamplesDirectory, "engine-definitions.json");
            string airframePath = Path.Combine(dataExamplesDirectory, "airframe-definitions.json");
            if (File.Exists(enginePath) && File.Exists(airframePath))
            {
                return (enginePath, airframePath);
            }

            throw new FileNotFoundException("Definition JSON files were not found in StreamingAssets or Data/Examples.");
        }

        /// <summary>
        /// Same two-location lookup as ResolveDefinitionPaths, for the single campaign events.json.
        /// It throws FileNotFoundException when neither location has the file.
        /// </summary>
        private static string ResolveHistoricalCampaignPath()
        {
            string streamingAssetsPath = Path.Combine(Application.streamingAssetsPath, "Data", "Campaign", "events.json");
            if (File.Exists(streamingAssetsPath))
            {
                return streamingAssetsPath;
            }

            string dataCampaignPath = Path.GetFullPath(Path.Combine(
                Application.dataPath,
                "..",
                "Data",
                "Campaign",
                "events.json"));
            if (File.Exists(dataCampaignPath))
            {
                return dataCampaignPath;
            }

            throw new FileNotFoundException("Historical campaign JSON file was not found in StreamingAssets or Data/Campaign.");
        }

        /// <summary>
        /// Checks the historical campaign against _currentDate. With no campaign or no triggered
        /// event it returns an empty array. When an event fires, it archives the event, shows the
        /// popup with an image looked up by title, builds bonus batch requests, sets the action
        /// message and logs contract modifiers. The requests are returned for the caller to handle.
        /// </summary>
        private IReadOnlyList<HistoricalCampaignBonusBatchRequest> ProcessHistoricalCampaignForCurrentDate()
        {
            if (_historicalCampaign is null)
            {
                return Array.Empty<HistoricalCampaignBonusBatchRequest>();
            }

            // The campaign state is passed to TryTrigger along with the date, which decides
            // whether an event fires now.
            HistoricalCampaignTriggerResult triggerResult = _historicalCampaign.TryTrigger(_currentDate, _historicalCampaignState);
            if (!triggerResult.HasTriggeredEvent)
            {
                return Array.Empty<HistoricalCampaignBonusBatchRequest>();
            }

            HistoricalCampaignEventDefinition triggeredEvent = triggerResult.TriggeredEvent!;
            AppendHistoricalCampaignArchiveEntry(triggeredEvent);
            // The image may be null, and the popup is shown with whatever was loaded.
            Texture2D? eventImage = _historicalCampaignImageLoader.LoadForTitle(triggeredEvent.Title);
            _historicalCampaignPopupWindow.Show(triggeredEvent, eventImage);
            Debug.Log($"[Campaign] Popup shown: {triggeredEvent.Id}");

            List<HistoricalCampaignBonusBatchRequest> bonusBatchRequests = BuildHistoricalCampaignBonusBatchRequests(triggeredEvent);
            if (bonusBatchRequests.Count > 0)
            {
                // The total is summed only for the log line below and is not stored.
                int totalRequested = 0;
                for (int requestIndex = 0; requestIndex < bonusBatchRequests.Count; requestIndex++)
                {
                    totalRequested += bonusBatchRequests[requestIndex].RequestedContracts;
                }

                Debug.Log(
                    $"[Campaign] Queued {bonusBatchRequests.Count} bonus contract batch(es), " +
                    $"total requested contracts={totalRequested}, event={triggeredEvent.Id}.");
            }

            _campaignActionMessage = "Historical event triggered: " + triggeredEvent.Title + " (" + FormatSimulationDate(triggeredEvent.GetDate()) + ").";
            Debug.Log($"[Campaign] Event fired: {triggeredEvent.Id} | {triggeredEvent.Title} | {triggeredEvent.Year:D4}-{triggeredEvent.Month:D2}");
            LogHistoricalCampaignContractModifiers();
            return bonusBatchRequests;
        }

        /// <summary>
        /// Produces one request per event effect whose type matches the bonus contract batch effect
        /// type (ignoring case) and whose balance key resolves to a min..max range. The count comes
        /// from ResolveDeterministicBonusContractCount with the event id, generation month and
        /// effect index as inputs. Null effects, unknown keys and non-positive counts are skipped.
        /// </summary>
        private List<HistoricalCampaignBonusBatchRequest> BuildHistoricalCampaignBonusBatchRequests(
            HistoricalCampaignEventDefinition triggeredEvent)
        {
            List<HistoricalCampaignBonusBatchRequest> requests = new();
            if (triggeredEvent.Effects is null || triggeredEvent.Effects.Count == 0)
            {
                return requests;
            }

            // Requests target the month after the contract board's current month when a board
            // exists, otherwise _elapsedMonths. Example: a board at month 5 gives 6.
            int generationMonthIndex = _contractBoard is null ? _elapsedMonths : _contractBoard.CurrentMonthIndex + 1;
            // Resolved once per event, so every request from this event carries the same military
            // weight multiplier.
            double militaryWeightMultiplier = ResolveHistoricalCampaignMilitaryWeightMultiplier();
            for (int effectIndex = 0; effectIndex < triggeredEvent.Effects.Count; effectIndex++)
            {
                HistoricalCampaignEffectDefinition effect = triggeredEvent.Effects[effectIndex];
                if (effect is null ||
                    !string.Equals(effect.Type, HistoricalCampaignBonusContractBatchEffectType, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // An unknown balance key produces a warning and skips only that effect, and the
                // other effects of the event are still processed.
                if (!ContractBalance.TryResolveHistoricalCampaignBonusBatchRange(
                        effect.BalanceKey,
                        out int minimum,
                        out int maximum))
                {
                    Debug.LogWarning(
                        $"[Campaign] Bonus contract batch skipped for event '{triggeredEvent.Id}'. " +
                        $"Unknown balance key '{effect.BalanceKey}'.");
                    continue;
                }

                int requestedContracts = ResolveDeterministicBonusContractCount(
                    minimum,
                    maximum,
                    triggeredEvent.Id,
                    generationMonthIndex,
                    effectIndex);
                if (requestedContracts <= 0)
                {
                    continue;
                }

                // The balance key is trimmed, with null becoming an empty string. The effect index
                // is kept so each request can be traced to the effect that produced it.
                requests.Add(new HistoricalCampaignBonusBatchRequest(
                    triggeredEvent.Id,
                    triggeredEvent.Title,
                    effect.BalanceKey?.Trim() ?? string.Empty,
                    effectIndex,
                    generationMonthIndex,
                    requestedContracts,
                    militaryWeightMultiplier));
            }

            return requests;
        }
    }
}
