/*
 * Draws the airframe and type designer tab with Unity's immediate-mode GUILayout, so each call
 * lays out the widgets again and writes every returned value straight back into the runner's
 * fields. `_modernAirframeDesignerStage` picks the page. Stage 0 edits the family architecture
 * stored in `_baseAirframeParameters` and the `_locked*` fields. Stage 1 tunes an aircraft type
 * built on that family and manages saved designs. When a type version is under development or a
 * saved type is being edited, the source family is fixed and shown read-only. After either stage,
 * the preview is rebuilt from the current fields and its market qualification is shown, followed
 * by a reset button whose action depends on the same mode flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        // designer tabs

            private void DrawAirframeTab() {
                // The context is copied into a local so that pressing Cancel below, which nulls
                // the field, does not change the mode halfway through this pass. The rest of this
                // pass still draws version-development controls, and the next pass sees the
                // cleared field.
                var typeDevelopment = _typeVersionDevelopment;
                var isDevelopingTypeVersion = typeDevelopment != null;
                var isEditingSavedType = TryGetEditingSavedType(out var editingSavedType, out _);
                var isEditingSavedFamily = TryGetEditingSavedFamily(out var editingSavedFamily, out _);
                // A type version in development takes precedence over editing a saved type when
                // resolving the fixed family. A null result means neither mode is active and the
                // family controls stay editable.
                var resolvedSourceFamily =
                    isDevelopingTypeVersion ? typeDevelopment.SourceFamilyDefinition :
                    isEditingSavedType ? editingSavedType.CatalogItem.Aircraft.FamilyDefinition :
                    null;
                var sourceFamilyLocked = resolvedSourceFamily != null;
                DrawModernPageHeader("Airframe + Type Designer", "Define the shared family architecture first, then configure and save a market-ready aircraft type.", _modernAirframeDesignerStage == 0 ? "FAMILY STAGE" : "TYPE STAGE", _modernAirframeDesignerStage == 0 ? ModernUiTone.Accent : ModernUiTone.Warning);
                // With no saved engine the method returns here. The preview is not rebuilt,
                // qualification is not drawn and the bottom reset button is not shown until an
                // engine exists.
                if (_savedEngines.Count == 0) {
                    DrawError("No saved engine. Save an engine in the first tab.");
                    if (GUILayout.Button("Go To Engine Tab", GUILayout.Height(30f))) {
                        // Per the message above, tab 0 is the engine tab; the switch takes effect
                        // when tabs are next drawn.
                        _tab = 0;
                    }
                    return;
                }
                var compositeMaterialUnlocked = IsCompositeMaterialUnlockedForCurrentState();
                // A Composite choice made before the unlock condition was lost (or loaded from
                // elsewhere) is downgraded to Aluminum and also written back to the base parameters,
                // so the preview never uses a locked material.
                if (!compositeMaterialUnlocked && _lockedMaterial == MaterialType.Composite) {
                    _lockedMaterial = MaterialType.Aluminum;
                    _baseAirframeParameters.MaterialType = _lockedMaterial;
                }

                // Only one banner is shown. The version-development banner wins over the editing
                // banner, matching the precedence used for resolvedSourceFamily.
                if (isDevelopingTypeVersion) {
                    DrawSection("Developing New Type Version");
                    GUILayout.Label("Base type: " + typeDevelopment.SourceDisplayName + " | family: " + typeDevelopment.SourceFamilyDisplayName + " | development start: " + FormatUiInteger(typeDevelopment.SourceDevelopmentStartedYear) + " | variant start: " + FormatUiInteger(typeDevelopment.VariantDevelopmentStartedYear));
                    GUILayout.Label("Family is fixed; the variant may install any compatible saved engine.");
                    if (GUILayout.Button("Cancel Version Development", GUILayout.Height(24f))) {
                        // Only the field is cleared. The local typeDevelopment stays non-null, so
                        // version UI such as the comparison still draws for the rest of this pass.
                        _typeVersionDevelopment = null;
                    }
                }
                else if (isEditingSavedType) {
                    DrawSection("Editing Saved Aircraft Type");
                    GUILayout.Label("Editing: " + editingSavedType.Name);
                    GUILayout.Label("Family is fixed. Saving replaces this unapproved type instead of creating a copy.");
                    if (GUILayout.Button("Cancel Editing", GUILayout.Height(24f))) {
                        // Editing is cancelled by clearing the research id that identifies the
                        // type being edited. isEditingSavedType keeps its value until the next
                        // pass.
                        _editingTypeResearchId = string.Empty;
                    }
                }

                // Stage 0 and stage 1 are checked with separate ifs. If "Use Family for Type"
                // switches the stage to 1 during this block, the type stage also draws in the same
                // pass.
                if (_modernAirframeDesignerStage == 0) {
                    DrawModernSectionHeader("1 — Family Architecture", "Configure the structure shared by every aircraft type in this family.");
                    DrawTechnologyFreezeSummary();
                    // In a locked family every value is shown as a label, and nothing in
                    // `_baseAirframeParameters` is written from this branch.
                    if (sourceFamilyLocked) {
                    GUILayout.Label("Family Name (locked): " + resolvedSourceFamily.DisplayName);
                    GUILayout.Label("Family ID (locked): " + resolvedSourceFamily.Id);
                    GUILayout.Label(
                        string.Format(
                            "Engines: {0} | Structure: {1} | Material: {2}",
                            FormatUiInteger(_lockedEngineCount),
                            _lockedStructure,
                            _lockedMaterial));
                    GUILayout.Label("Allowed Engine Family: " + GetAllowedEngineFamilyLabel(_familyAllowedEngineFamily));
                    // The installation label is resolved from the source family's stored layout,
                    // whether its locked engine type is a jet, and its locked engine count, not
                    // from the current `_locked*` fields.
                    GUILayout.Label(
                        "Engine Installation (locked): "
                        + PropulsionInstallationCalculator.DisplayName(
                            PropulsionInstallationCalculator.ResolveLayout(
                                resolvedSourceFamily.EngineLayout,
                                IsJetFamily(resolvedSourceFamily.LockedEngineType),
                                resolvedSourceFamily.LockedEngineCount)));
                    }
                else {
                    if (isEditingSavedFamily) {
                        GUILayout.Label("Editing saved family: " + editingSavedFamily.Name);
                    }
                    _familyName = DrawText("Family Name", _familyName);
                    GUILayout.Label("Family ID (auto): " + BuildFamilyId());
                    _familyConstructionStandard = DrawConstructionStandardSelector("Construction Standard", _familyConstructionStandard);
                    // Engine count is limited to 1 through 6 by the slider and copied into the
                    // base parameters further down.
                    _lockedEngineCount = DrawIntSlider("Number Of Engines", _lockedEngineCount, 1, 6);
                    _familyAllowedEngineFamily = DrawFamilyAllowedEngineSelector("Engine Type", _familyAllowedEngineFamily);
                    DrawFamilyPropulsionControls();
                    _lockedStructure = DrawEnum("Structure Type", _lockedStructure, BuildStructureTooltipDefinition(_lockedStructure));
                    // The selector receives the unlock flag, and the check above has already
                    // downgraded a Composite choice, so the selector starts from a permitted
                    // material.
                    _lockedMaterial = DrawMaterialSelector("Material", _lockedMaterial, compositeMaterialUnlocked);
                    if (!compositeMaterialUnlocked) {
                        GUILayout.Label("Composite material unlocks after the Advanced Aerodynamics milestone (" + FormatUiInteger(1982) + ").");
                    }
                    // The type wing area is tied to the family area through a ratio. For example,
                    // with a family area of 100 m2 and a type area of 110 m2 the scale is 1.1. If
                    // the slider then moves the family area to 120 m2, the type area becomes
                    // ClampTypeWingArea(132). Clamping to [1, 850] keeps the divisor at 1 or more.
                    var previousFamilyWingArea = Math.Clamp(_baseAirframeParameters.WingAreaSquareMeters, 1d, 850d);
                    var wingAreaModifierScale = previousFamilyWingArea > 1e-06
                        ? _typeWingAreaSquareMeters / previousFamilyWingArea
                        : 1d;
                    _baseAirframeParameters.WingAreaSquareMeters = DrawFamilyWingAreaSliderWithOptimizationButton(
                        "Family Wing Area (m2)",
                        _baseAirframeParameters.WingAreaSquareMeters,
                        1d,
                        850d,
                        "0.0",
                        wingAreaModifierScale);
                    // The type area is rescaled only when the family area actually moved by more
                    // than the tolerance. Without this check, an untouched slider would still
                    // rewrite and clamp the type area on every pass.
                    if (Math.Abs(_baseAirframeParameters.WingAreaSquareMeters - previousFamilyWingArea) > 1e-06) {
                        _typeWingAreaSquareMeters = ClampTypeWingArea(_baseAirframeParameters.WingAreaSquareMeters * wingAreaModifierScale);
                    }
                    _baseAirframeParameters.WingAspectRatio = DrawSlider(
                        "Family Wing Aspect Ratio",
                        _baseAirframeParameters.WingAspectRatio,
                        1d,
                        50d,
                        "0.0",
                        WingAspectRatioTooltip,
                        true,
                        true);
                    _baseAirframeParameters.WingPosition = DrawWingPositionSelector("Wing Position", _baseAirframeParameters.WingPosition);
                    _baseAirframeParameters.WingShape = DrawWingShapeSelector("Wing Shape", _baseAirframeParameters.WingShape);
                    // The type wing shape always follows the family shape. It is copied again in
                    // stage 1, so a type cannot keep a different shape.
                    _typeWingShape = _baseAirframeParameters.WingShape;
                    DrawModularWingProfileControls();
                    // The locked engine count, structure and material are copied into the base
                    // parameters on every editable pass. This keeps the parameters the preview and
                    // save use in step with the family widgets.
                    _baseAirframeParameters.EngineCount = _lockedEngineCount;
                    _baseAirframeParameters.StructureType = _lockedStructure;
                    _baseAirframeParameters.MaterialType = _lockedMaterial;
                    GUILayout.BeginHorizontal();
                    if (DrawModernPrimaryButton(isEditingSavedFamily ? "Update Family" : "Save Family", GUILayout.Height(32f))) {
                        SaveCurrentFamily();
                    }
                    if (DrawModernSecondaryButton("Reset Family", GUILayout.Height(32f))) {
                        ResetFamilyConfig();
                    }
                    GUILayout.EndHorizontal();
                    DrawModernSectionHeader("Saved Families", "Reuse a family architecture or reopen an unapproved one for editing.");
                    if (_savedFamilies.Count == 0) {
                        GUILayout.Label("None yet. Save one to reuse family setup separately.");
                    }
                    else {
                        // One display entry is built per saved family, in list order, so an option
                        // index equals an index into `_savedFamilies`.
                        var familyNames = _savedFamilies
                            .Select(saved => BuildFamilyDisplayName(
                                saved.Name,
                                saved.LockedEngineCount,
                                saved.LockedMaterialType,
                                saved.LockedStructureType,
                                saved.AllowedEngineFamily))
                            .ToArray();
                        // A negative selection (no selection yet) is shown as the first entry, and
                        // whatever the selector returns becomes the new selection.
                        _selectedSavedFamilyIndex = DrawListSelector("Select Saved Family", _selectedSavedFamilyIndex < 0 ? 0 : _selectedSavedFamilyIndex, familyNames);
                        if (_selectedSavedFamilyIndex >= 0 && _selectedSavedFamilyIndex < _savedFamilies.Count) {
                            GUILayout.BeginHorizontal();
                            // Editing modes are cleared before loading, so the loaded family is
                            // used as a fresh base rather than under a previous edit. The designer
                            // then moves to the type stage.
                            if (DrawModernPrimaryButton("Use Family for Type", GUILayout.Height(30f))) {
                                ClearDesignEditingModes();
                                LoadSavedFamily(_selectedSavedFamilyIndex);
                                _modernAirframeDesignerStage = 1;
                            }
                            if (DrawModernSecondaryButton("Edit", GUILayout.Width(90f), GUILayout.Height(30f))) {
                                OpenFamilyDesignerForExistingFamily(_selectedSavedFamilyIndex);
                            }
                            if (DrawModernDangerButton("Delete Family", GUILayout.Height(30f))) {
                                // If the family being deleted is the one open for editing, the
                                // editing id is cleared so it does not refer to a removed family.
                                if (string.Equals(_savedFamilies[_selectedSavedFamilyIndex].FamilyId, _editingFamilyResearchId, StringComparison.Ordinal)) {
                                    _editingFamilyResearchId = string.Empty;
                                }
                                // After removal the selection is clamped. For example, with 3
                                // families and index 2 deleted, the count becomes 2 and the index
                                // moves to 1. An emptied list sets the index to -1.
                                _savedFamilies.RemoveAt(_selectedSavedFamilyIndex);
                                if (_savedFamilies.Count == 0) {
                                    _selectedSavedFamilyIndex = -1;
                                }
                                else if (_selectedSavedFamilyIndex >= _savedFamilies.Count) {
                                    _selectedSavedFamilyIndex = _savedFamilies.Count - 1;
                                }
                            }
                            GUILayout.EndHorizontal();
                        }
                    }
                }
                }

                // Stage 1 draws the type controls on top of the family values set in stage 0 or
                // loaded from a saved family.
                if (_modernAirframeDesignerStage == 1) {
                    DrawModernSectionHeader("2 — Aircraft Type", "Tune the role, equipment and operating characteristics of this model.");
                    BeginModernCard(false);
                    GUILayout.Label("FAMILY FOUNDATION", ModernStyle("WT Card Header"));
                    // The foundation card uses the locked source family's name when there is one,
                    // otherwise the family name typed in stage 0.
                    GUILayout.Label((sourceFamilyLocked ? resolvedSourceFamily.DisplayName : _familyName) + "  •  " + FormatUiInteger(_lockedEngineCount) + " engines  •  " + HumanizeUiToken(_lockedStructure.ToString()) + "  •  " + HumanizeUiToken(_lockedMaterial.ToString()));
                    EndModernCard();
                    // The category is normalized before the name is built, and the type name is
                    // regenerated from the design on every pass rather than typed by the user.
                    NormalizeSelectedAircraftCategoryForHistoricalCampaign();
                    _typeName = BuildTypeDisplayName();
                    GUILayout.Label("Type Name: " + _typeName);
                    GUILayout.Label("Type ID (auto): " + BuildTypeId());
                    GUILayout.Label("Market categories are evaluated from the aircraft parameters after the type is built.");

                    DrawModernSectionHeader("Role + Crew", "Mission equipment and crew choices determine which categories this type can qualify for.");
                    _typeNavigationEquipment = DrawNavigationEquipmentSelector("Navigation Equipment", _typeNavigationEquipment);
                    _typeRoleModuleSelection = DrawRoleModuleSelector("Role Module", _typeRoleModuleSelection);
                    ApplyRoleModuleSelection(_typeRoleModuleSelection);
                    // The preview is rebuilt only further down, so the weapon payload shown here
                    // comes from the preview built on the previous pass. It can lag one pass
                    // behind a role change.
                    if (_typeHasCombatEquipment && _aircraftPreview != null) {
                        GUILayout.Label($"Weapon Payload: {_aircraftPreview.TypeDefinition.WeaponPayloadKilograms:0.0} kg (from useful weight)");
                    }
                    else {
                        GUILayout.Label("Weapon Payload: 0.0 kg");
                    }
                    _typeCrewCount = DrawIntSlider("Crew Members", _typeCrewCount, 1, 20, null, false);
                    _typeTailType = DrawTailSelector("Tail Type", _typeTailType);
                    // The wing shape and profile are family properties. The type copies them from
                    // the base parameters on every pass instead of offering its own selectors.
                    _typeWingShape = _baseAirframeParameters.WingShape;
                    _typeWingProfile = _baseAirframeParameters.WingProfile;
                    _typePayloadLimitEnabled = GUILayout.Toggle(_typePayloadLimitEnabled, "Use Payload Limit");
                    // When the limit is switched off, the stored kilogram value is kept but not
                    // shown, so switching back on restores it.
                    if (_typePayloadLimitEnabled) {
                        _typePayloadLimitKilograms = DrawSlider(
                            "Payload Limit (kg)",
                            _typePayloadLimitKilograms,
                            TypePayloadLimitMinKilograms,
                            TypePayloadLimitMaxKilograms,
                            "0.0");
                    }
                    else {
                        GUILayout.Label("Payload Limit: Off");
                    }
                    // The type area is clamped to the current bounds before the slider draws. A
                    // family area change or a loaded design can otherwise leave it outside the
                    // range. The label below states that range as +/-20% of the family reference.
                    double typeWingAreaMin = GetTypeWingAreaMinimumSquareMeters();
                    double typeWingAreaMax = GetTypeWingAreaMaximumSquareMeters();
                    _typeWingAreaSquareMeters = Math.Clamp(
                        _typeWingAreaSquareMeters,
                        typeWingAreaMin,
                        typeWingAreaMax);
                    _typeWingAreaSquareMeters = DrawWingAreaSliderWithOptimizationButton(
                        "Type Wing Area (m2)",
                        _typeWingAreaSquareMeters,
                        typeWingAreaMin,
                        typeWingAreaMax,
                        "0.0",
                        _typePayloadLimitEnabled);
                    GUILayout.Label(
                        "Family reference: "
                        + FormatUiNumber(_baseAirframeParameters.WingAreaSquareMeters, "0.0")
                        + " m2 | Type range: +/-20%");

                    DrawModernSectionHeader("Powerplant + Flight Systems", "Install a compatible saved engine, then tune handling, fuel and production quality.");
                    // The returned values are indices into `_savedEngines`, not positions in the
                    // option list built below.
                    var compatibleEngineIndices = GetCompatibleSavedEngineIndices();
                    // With no compatible engine, `_selectedSavedEngineIndex` is left unchanged,
                    // and only the error is shown.
                    if (compatibleEngineIndices.Count == 0) {
                        DrawError("No saved "
                            + GetAllowedEngineFamilyLabel(_familyAllowedEngineFamily).ToLowerInvariant()
                            + " engines available for this family.");
                    }
                    else {
                        var assignedEngineOptions = compatibleEngineIndices
                            .Select(engineIndex => BuildTypeEngineOptionLabel(_savedEngines[engineIndex]))
                            .ToArray();
                        // The stored engine index is translated into a position in the compatible
                        // list for the selector, and the chosen position is mapped back to a real
                        // engine index.
                        var assignedEngineOptionIndex = ResolveSelectedCompatibleEngineOptionIndex(compatibleEngineIndices);
                        assignedEngineOptionIndex = DrawListSelector("Assigned Engine", assignedEngineOptionIndex, assignedEngineOptions);
                        _selectedSavedEngineIndex = compatibleEngineIndices[assignedEngineOptionIndex];
                    }
                    DrawTypePropulsionControls();
                    _typeFlapType = DrawTrailingFlapSelector("Flaps", _typeFlapType);
                    // The technology freeze summary is drawn again here, so the type stage shows
                    // it next to the flap and modifier choices.
                    DrawTechnologyFreezeSummary();
                    _typeHasLeadingEdgeFlaps = DrawModifierToggleWithTooltip(_typeHasLeadingEdgeFlaps, "Leading Edge Flaps", BuildLeadingEdgeFlapsTooltipDefinition());
                    _typeHasBackupSystems = DrawModifierToggleWithTooltip(_typeHasBackupSystems, "Backup Systems (+0.2 reliability, +10% weight, +3% drag)", BuildBackupSystemsTooltipDefinition());
                    _typeLandingGearType = DrawLandingGearSelector("Gear Type", _typeLandingGearType);
                    _typeRunwayType = DrawRunwayTypeSelector("Runway Type", _typeRunwayType);
                    // Cowling is limited to 0.1 through 0.9, cleanliness to 0 through 20 percent,
                    // and fuel to 40 through 500000 litres.
                    _typeCowling = DrawSlider(
                        "Cowling",
                        _typeCowling,
                        0.1,
                        0.9,
                        "0.00");
                    _typeAerodynamicCleanlinessPercent = DrawSlider(
                        "Aerodynamic Cleanliness (%)",
                        _typeAerodynamicCleanlinessPercent,
                        0d,
                        20d,
                        "0.0");
                    _typeFuelLiters = DrawSlider(
                        "Fuel (L)",
                        _typeFuelLiters,
                        40d,
                        500000d,
                        "0",
                        null,
                        false);
                    _typePrecisionEngineeringLevel = DrawIntSlider(
                        "Precision Engineering",
                        _typePrecisionEngineeringLevel,
                        0,
                        10,
                        AircraftPrecisionEngineeringTooltip);
                    DrawPrecisionEngineeringEffects(_typePrecisionEngineeringLevel, false);
                    DrawLifecycleDesignerControls();
                    // The side-by-side comparison only exists while developing a version, because
                    // it needs a source type to compare against.
                    if (isDevelopingTypeVersion) {
                        DrawTypeVersionComparison(typeDevelopment);
                    }
                    GUILayout.BeginHorizontal();
                    // While developing a version, Reset Type reloads the source design. In every
                    // other case, including editing a saved type, it re-derives the type airframe
                    // from the family base.
                    if (DrawModernSecondaryButton("Reset Type", GUILayout.Height(32f))) {
                        var sourceIndex = isDevelopingTypeVersion
                            ? FindSavedAircraftDesignIndexByTypeResearchId(typeDevelopment.SourceTypeResearchId)
                            : -1;
                        if (isDevelopingTypeVersion) {
                            if (sourceIndex >= 0
                                && TryLoadSavedAircraftDesignIntoTypeDesigner(
                                    sourceIndex,
                                    out _,
                                    out _)) {
                                _aircraftPreviewError = string.Empty;
                            }
                            else {
                                // The same message covers both a source type that is no longer in
                                // the saved list and a load that fails.
                                _aircraftPreviewError = "Source type for this version is missing.";
                            }
                        }
                        else {
                            SyncTypeAirframeFromBase();
                        }
                    }
                    GUILayout.EndHorizontal();
                    _aircraftDesignName = DrawText("Saved Aircraft Name", _aircraftDesignName);
                    // The button label follows the mode, but every mode calls the same save
                    // method.
                    if (DrawModernPrimaryButton(
                        isDevelopingTypeVersion
                            ? "Save Type Version"
                            : isEditingSavedType ? "Update Aircraft Type" : "Save Aircraft Design",
                        GUILayout.Height(34f))) {
                        SaveCurrentAircraftDesign();
                    }
                    if (!string.IsNullOrWhiteSpace(_aircraftSaveError)) {
                        DrawError(_aircraftSaveError);
                    }
                    DrawModernSectionHeader("Available Aircraft Designs", "Only active types can be opened, edited or used as a template here.");
                    // Only active designs are listed, so positions in this list differ from
                    // indices into `_savedAircraftDesigns`.
                    var typeSelectorActiveIndices = GetActiveSavedAircraftDesignIndices();
                    if (typeSelectorActiveIndices.Length == 0) {
                        GUILayout.Label("No active saved type is available. Decommissioned types remain listed in My Machines.");
                    }
                    else {
                        var designNames = typeSelectorActiveIndices
                            .Select(index => _savedAircraftDesigns[index])
                            .Select(design =>
                                design.Name
                                + " | " + FormatQualifiedCategorySummary(design.CatalogItem.Aircraft)
                                + " | " + ResolveSavedEngineDisplayNameForAircraftDesign(design)
                                + " x" + FormatUiInteger(design.CatalogItem.Aircraft.Airframe.Parameters.EngineCount)
                                + " | " + GetAircraftDesignResearchStatus(design))
                            .ToArray();
                        // The saved-design index is translated to a position among the active
                        // designs. For example, with active indices [0, 2, 5] a selection of 2 is
                        // option 1. A selection that is not active gives -1, falls back to option
                        // 0, and so becomes design 0.
                        var selectedOptionIndex = Array.IndexOf(typeSelectorActiveIndices, _selectedSavedAircraftDesignIndex);
                        selectedOptionIndex = DrawListSelector(
                            "Select Saved Design",
                            selectedOptionIndex < 0 ? 0 : selectedOptionIndex,
                            designNames);
                        _selectedSavedAircraftDesignIndex = typeSelectorActiveIndices[selectedOptionIndex];
                        if (_selectedSavedAircraftDesignIndex >= 0 && _selectedSavedAircraftDesignIndex < _savedAircraftDesigns.Count) {
                            GUILayout.BeginHorizontal();
                            if (DrawModernPrimaryButton("Load Selected", GUILayout.Height(30f))) {
                                // The second argument separates loading a design as a template
                                // (false) from opening it for editing (true).
                                OpenTypeDesignerForExistingDesign(_selectedSavedAircraftDesignIndex, false);
                            }
                            if (DrawModernSecondaryButton("Edit", GUILayout.Width(90f), GUILayout.Height(30f))) {
                                OpenTypeDesignerForExistingDesign(_selectedSavedAircraftDesignIndex, true);
                            }
                            if (DrawModernDangerButton("Delete Selected Aircraft Design", GUILayout.Height(30f))) {
                                // The index is captured before anything is removed, so the
                                // comparison reference can be adjusted against the deleted
                                // position afterwards.
                                var deletedIndex = _selectedSavedAircraftDesignIndex;
                                var designToDelete = _savedAircraftDesigns[_selectedSavedAircraftDesignIndex];
                                // The editing id is cleared as soon as the button is pressed,
                                // before the checks below decide whether the deletion goes ahead.
                                if (string.Equals(designToDelete.TypeResearchId, _editingTypeResearchId, StringComparison.Ordinal)) {
                                    _editingTypeResearchId = string.Empty;
                                }
                                var warehouseStock = _productionFactory?.GetWarehouseUnits(designToDelete.CatalogItem.DesignId) ?? 0;
                                // Checks run in order: aircraft in service, then spare parts or
                                // support work, then warehouse stock. The first match sets a
                                // message and nothing is removed.
                                var hasServiceData = _fleet.Cohorts.Any(c =>
                                    c.DesignId == designToDelete.CatalogItem.DesignId && c.ActiveCount > 0);
                                if (hasServiceData) {
                                    _factoryActionMessage =
                                        $"Cannot delete '{designToDelete.Name}' while delivered aircraft remain in service. Decommission the type instead to preserve support records.";
                                }
                                else if (IsPartsGroupAnchorInUse(designToDelete.CatalogItem.DesignId, false)
                                    || ((_productionFactory?.GetAirframeSparePartUnits(designToDelete.CatalogItem.DesignId) ?? 0) > 0
                                        || (_productionFactory?.CreateSnapshot().SupportWorkOrders.Any(o => o.DesignId == designToDelete.CatalogItem.DesignId)
                                            ?? false))) {
                                    _factoryActionMessage =
                                        $"Cannot delete '{designToDelete.Name}' while spare-part stock or production remains. Decommission the type to retain these assets.";
                                }
                                else if (warehouseStock > 0) {
                                    _factoryActionMessage =
                                        "Cannot delete '" + designToDelete.Name + "'. Warehouse still has " + FormatUiInteger(warehouseStock) + " units.";
                                }
                                else {
                                    // The design's entries are removed from every per-design map
                                    // and list kept in this class, so no contract, scrap input or
                                    // stock target keeps pointing at it.
                                    _airframeSparePartStockTargets.Remove(designToDelete.CatalogItem.DesignId);
                                    _savedAircraftDesigns.RemoveAt(_selectedSavedAircraftDesignIndex);
                                    // The matching keys are collected into an array before
                                    // removal, because removing from a dictionary while
                                    // enumerating it throws.
                                    var staleContractIds = _selectedWarehouseDesignByContractId
                                        .Where(entry => string.Equals(entry.Value, designToDelete.CatalogItem.DesignId, StringComparison.Ordinal))
                                        .Select(entry => entry.Key)
                                        .ToArray();
                                    for (var staleIndex = 0; staleIndex < staleContractIds.Length; staleIndex++) {
                                        _selectedWarehouseDesignByContractId.Remove(staleContractIds[staleIndex]);
                                    }
                                    // The keys are snapshotted for the same reason. A contract
                                    // whose exclusion set becomes empty is dropped entirely.
                                    foreach (var contractId in _excludedWarehouseDesignByContractId.Keys.ToArray()) {
                                        if (_excludedWarehouseDesignByContractId.TryGetValue(contractId, out var excludedDesigns)) {
                                            excludedDesigns.Remove(designToDelete.CatalogItem.DesignId);
                                            if (excludedDesigns.Count == 0) {
                                                _excludedWarehouseDesignByContractId.Remove(contractId);
                                            }
                                        }
                                    }
                                    _factoryScrapQuantityInputByDesignId.Remove(designToDelete.CatalogItem.DesignId);
                                    // The selection is clamped the same way as for families. An
                                    // emptied list also clears the comparison reference.
                                    if (_savedAircraftDesigns.Count == 0) {
                                        _selectedSavedAircraftDesignIndex = -1;
                                        _typeCompareReferenceIndex = -1;
                                    }
                                    else {
                                        if (_selectedSavedAircraftDesignIndex >= _savedAircraftDesigns.Count) {
                                            _selectedSavedAircraftDesignIndex = _savedAircraftDesigns.Count - 1;
                                        }
                                    }
                                    // The comparison reference is an index into the same list, so
                                    // it follows the removal. For example, with index 2 deleted, a
                                    // reference of 4 becomes 3 and a reference of 2 becomes -1.
                                    if (_typeCompareReferenceIndex == deletedIndex) {
                                        _typeCompareReferenceIndex = -1;
                                    }
                                    else if (_typeCompareReferenceIndex > deletedIndex) {
                                        _typeCompareReferenceIndex--;
                                    }
                                }
                            }
                            GUILayout.EndHorizontal();
                        }
                    }
                }

                // The preview is rebuilt after both stages have written their values, so it
                // reflects this pass's inputs. It is rebuilt even in stage 0, where qualification
                // is also shown.
                RebuildAircraftPreview();
                if (_aircraftPreview != null) {
                    DrawModernSectionHeader("Live Market Qualification", "Qualification updates without changing the underlying category rules.");
                    // Qualification is evaluated for the current in-game year, so the same preview
                    // can qualify differently as the date advances.
                    var qualifiedCategories = new AircraftCategoryQualificationEvaluator(_categoryComplianceEvaluator)
                        .GetQualifiedCategories(_aircraftPreview, _currentDate.Year);
                    if (qualifiedCategories.Count > 0) {
                        DrawParameterValueRow("Qualified Categories", FormatQualifiedCategorySummary(_aircraftPreview));
                    }
                    else {
                        DrawError("Status: no market category currently matches this type.");
                    }
                }
                // In version or editing mode this button reloads the source type, but the family
                // stays fixed. Otherwise it resets the family and then re-derives the type from
                // the reset base; that order matters because the sync reads the base parameters.
                if (DrawModernSecondaryButton((isDevelopingTypeVersion || isEditingSavedType) ? "Reset Type To Source" : "Reset Family + Type Config", GUILayout.Height(32f))) {
                    var sourceIndex = isDevelopingTypeVersion
                        ? FindSavedAircraftDesignIndexByTypeResearchId(typeDevelopment.SourceTypeResearchId)
                        : isEditingSavedType
                            ? FindSavedAircraftDesignIndexByTypeResearchId(editingSavedType.TypeResearchId)
                            : -1;
                    // Loading is attempted only when the source index was found. A missing source
                    // or a failed load falls into the error branch.
                    if ((isDevelopingTypeVersion || isEditingSavedType) && sourceIndex >= 0 &&
                        TryLoadSavedAircraftDesignIntoTypeDesigner(sourceIndex, out _, out _)) {
                        _aircraftPreviewError = string.Empty;
                    }
                    else if (isDevelopingTypeVersion || isEditingSavedType) {
                        _aircraftPreviewError = "Source type for this version is missing.";
                    }
                    else {
                        ResetFamilyConfig();
                        SyncTypeAirframeFromBase();
                    }
                }
            }

            /// <summary>
            /// Compares the source type of a version with the current design: airframe parameters,
            /// qualified categories and engine names. The new engine text defaults to the source's
            /// engine and is replaced only when `_selectedSavedEngineIndex` points at a saved
            /// engine. The categories come from the preview built on the previous pass, or "Preview
            /// unavailable" when there is none.
            /// </summary>
            private void DrawTypeVersionComparison(TypeVersionDevelopmentContext context) {
                if (!TryGetSavedAircraftDesignByTypeResearchId(context.SourceTypeResearchId, out var sourceDesign)) {
                    DrawError("Original type parameters are unavailable for comparison.");
                    return;
                }

                var sourceParameters = sourceDesign.CatalogItem.Aircraft.Airframe.Parameters;
                var sourceCategoryText = FormatQualifiedCategorySummary(sourceDesign.CatalogItem.Aircraft);
                var newCategoryText = _aircraftPreview == null
                    ? "Preview unavailable"
                    : FormatQualifiedCategorySummary(_aircraftPreview);
                var sourceEngineText = ResolveSavedEngineDisplayNameForAircraftDesign(sourceDesign);
                var newEngineText = sourceEngineText;
                if (_selectedSavedEngineIndex >= 0 && _selectedSavedEngineIndex < _savedEngines.Count) {
                    var engineDesign = _savedEngines[_selectedSavedEngineIndex];
                    newEngineText = BuildEngineDisplayName(
                        engineDesign.Name,
                        engineDesign.Definition.EngineType,
                        engineDesign.Parameters);
                }

                DrawSection("Original vs New Type Parameters");
                DrawTypeParameterComparisonRows(
                    sourceParameters,
                    BuildCurrentTypeAirframeParametersForComparison(),
                    sourceCategoryText,
                    newCategoryText,
                    sourceEngineText,
                    newEngineText);
            }

            /// <summary>
            /// Draws one boxed row with fixed widths of 220 and 280 pixels for the label and
            /// reference columns, so rows line up; the current value takes the remaining width.
            /// </summary>
            private static void DrawVersionComparisonRow(string label, string originalValue, string newValue) {
                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(label, GUILayout.Width(220f));
                GUILayout.Label("Reference: " + originalValue, GUILayout.Width(280f));
                GUILayout.Label("Current: " + newValue);
                GUILayout.EndHorizontal();
            }
        // helpers

        private static bool IsAirframeDesignerStageActive(int activeStage, int candidateStage) {
            // Stages are plain integers; in DrawAirframeTab, 0 is the family stage and 1 is the
            // type stage.
            return activeStage == candidateStage;
        }
    }
}
