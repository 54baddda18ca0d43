/*
 * Draws the engine designer tab and its live performance report with Unity's immediate-mode
 * GUILayout, so every control both draws and returns its new value on each GUI pass. DrawEngineTab
 * reads and writes the shared _engineParameters, definition selection and saved-engine list, then
 * calls RebuildEnginePreview. DrawEngineReport reads the resulting _enginePreview and
 * _enginePreviewError and can show a saved reference engine next to it. Two modes can lock the
 * architecture: version development, which takes precedence, and editing a saved engine. The
 * saved-engine list below the designer handles load, edit and deferred delete while keeping the
 * selection and compare indices in range.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Engines;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.UI;
using Newtonsoft.Json;
using CoreEngine = GalviVo.Core.Engines.Engine;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
#region Game Tab

        /// <summary>
        /// Runs the designer in a fixed order: mode banner, family and arrangement, definition
        /// lookup, family-specific sliders, shared advanced settings, preview rebuild, then the
        /// action buttons and saved-engine list. A missing definition or an empty saved list
        /// returns early, so later sections are skipped for that pass.
        /// </summary>
        private void DrawEngineTab()
        {
            DrawModernPageHeader(
                "Engine Designer",
                "Choose an engine family, tune its architecture and performance, then review every tradeoff live.",
                badgeTone: ModernUiTone.Accent);

            // Version development is active whenever this field is non-null, and the Cancel button
            // below switches it off by nulling it.
            var versionDevelopment = _engineVersionDevelopment;
            var versionDevelopmentActive = versionDevelopment != null;
            // Editing mode is tested even during version development, but the else-if below only
            // shows its banner when no version development is active.
            var editingSavedEngine = TryGetEditingSavedEngine(out var editingEngine, out var editingEngineIndex);

            if (versionDevelopmentActive)
            {
                DrawModernSectionHeader("Version Development", "The source architecture remains locked while tunable parameters create a new variant.");
                GUILayout.Label(
                    $"Base engine: {versionDevelopment.SourceDisplayName} | development start: {FormatUiInteger(versionDevelopment.SourceDevelopmentStartedYear)} | variant start: {FormatUiInteger(versionDevelopment.VariantDevelopmentStartedYear)}");
                GUILayout.Label("Fixed parameters: engine family/type and cylinder count.");
                if (DrawModernDangerButton("Cancel Version Development", GUILayout.Height(30)))
                    _engineVersionDevelopment = null;
            }
            else if (editingSavedEngine)
            {
                DrawModernSectionHeader("Editing Saved Engine", "Saving replaces this unapproved design and refreshes dependent previews.");
                GUILayout.Label(
                    $"Editing: {BuildEngineDisplayName(editingEngine.Name, editingEngine.Definition.EngineType, editingEngine.Parameters)}");
                GUILayout.Label("Saving replaces this unapproved engine and updates dependent unapproved aircraft types.");

                if (DrawModernDangerButton("Cancel Editing", GUILayout.Height(30)))
                    _editingEngineResearchId = string.Empty;
            }

            DrawModernSectionHeader("1 — Design Setup", "Identity and engine family are chosen before detailed tuning.");

            _engineDesignName = DrawText("Design Name", _engineDesignName);
            EngineType selectedArrangement;

            // In either locked mode the engine type comes from the source (the version-development
            // lock first, then the edited engine's definition) instead of the family and
            // arrangement selectors.
            if (versionDevelopmentActive || editingSavedEngine)
            {
                var lockedType = versionDevelopmentActive
                    ? versionDevelopment.LockedEngineType
                    : editingEngine.Definition.EngineType;
                // Syncing the selectors first makes the family test and the locked label below
                // show the locked type, not a stale user choice.
                SyncEngineSelectorsFromDefinition(lockedType);
                selectedArrangement = lockedType;

                if (_engineDesignerFamily == EngineDesignerFamily.Piston)
                    GUILayout.Label($"Cylinder Arrangement (Locked): {_selectedPistonArrangement}");
                else
                    GUILayout.Label($"Turbine Type (Locked): {_selectedJetTurbineType}");
            }
            else
            {
                // The arrangement selector depends on the family chosen on this same pass, so
                // changing the family switches the selector immediately.
                _engineDesignerFamily = DrawEngineFamilySelector("Engine Type", _engineDesignerFamily);
                selectedArrangement = _engineDesignerFamily == EngineDesignerFamily.Piston
                    ? DrawPistonArrangementSelector("Cylinder Arrangement", _selectedPistonArrangement)
                    : DrawJetTurbineTypeSelector("Turbine Type", _selectedJetTurbineType);

                // Each family keeps its own last choice, so switching from piston to jet and back
                // restores the earlier cylinder arrangement.
                if (_engineDesignerFamily == EngineDesignerFamily.Piston)
                    _selectedPistonArrangement = selectedArrangement;
                else
                    _selectedJetTurbineType = selectedArrangement;
            }

            // When no definition resolves, the tab stops before any sliders, the preview rebuild
            // or the saved list are drawn, so the stored definition index is left unchanged.
            if (!TryResolveEngineDefinitionForType(selectedArrangement, out var selectedDefinitionIndex))
            {
                DrawError($"No engine definitions found for {selectedArrangement} in {_currentDate.Year}. Add one in engine-definitions.json.");
                return;
            }

            // Both the index and the definition id are refreshed on every pass, so they follow the
            // current arrangement whenever it changes.
            _selectedEngineDefinitionIndex = selectedDefinitionIndex;
            _engineDefinitionId = _engineDefinitions[_selectedEngineDefinitionIndex].Id;
            DrawModernInfoRow("Definition", _engineDefinitions[_selectedEngineDefinitionIndex].DisplayName);

            if (_engineDesignerFamily == EngineDesignerFamily.Piston)
            {
                DrawModernSectionHeader("2 — Architecture", "Core geometry establishes the engine's basic output, mass and complexity.");
                // Inline designs are capped at 8 cylinders, as Core caps them, every other piston
                // arrangement at 48; the lower bound of 2 applies to both.
                var maximumPistonCylinders = selectedArrangement == EngineType.Inline ? EngineDesignerBalance.Engine.InlineCylinderMax : EngineDesignerBalance.Engine.PistonCylinderMax;
                // Clamp before the slider so a value carried over from another arrangement cannot
                // sit outside the new range, e.g. 24 cylinders becomes 8 after switching to
                // inline.
                _engineParameters.CylinderCount = Mathf.Clamp(
                    _engineParameters.CylinderCount,
                    EngineDesignerBalance.Engine.PistonCylinderMin,
                    maximumPistonCylinders);

                // Version development replaces the user's count with the locked source count,
                // clamped to the same range. For example, a locked count of 12 on an inline
                // arrangement shows as 8.
                if (versionDevelopmentActive)
                {
                    _engineParameters.CylinderCount = Mathf.Clamp(
                        versionDevelopment.LockedCylinderCount,
                        EngineDesignerBalance.Engine.PistonCylinderMin,
                        maximumPistonCylinders);
                    GUILayout.Label(
                        $"Number Of Cylinders: {FormatUiInteger(_engineParameters.CylinderCount)} (Locked)");
                }
                else
                    _engineParameters.CylinderCount =
                        DrawIntSlider("Number Of Cylinders", _engineParameters.CylinderCount, EngineDesignerBalance.Engine.PistonCylinderMin, maximumPistonCylinders);
                // Piston and jet compression share one parameter but use separate ranges, so the
                // value is carried between families and re-ranged by each slider.
                _engineParameters.CompressionRatio = DrawSlider(
                    "Compression Ratio",
                    _engineParameters.CompressionRatio,
                    EngineDesignerBalance.Engine.PistonCompressionMin,
                    EngineDesignerBalance.Engine.PistonCompressionMax,
                    "0.00",
                    PistonCompressionTooltip,
                    false,
                    false,
                    0);


                DrawModernSectionHeader("3 — Induction", "Tune altitude behavior, boost and fuel delivery.");
                _engineParameters.OptimizationAltitudeMeters = DrawSlider(
                    "Running Optimization Height (m)",
                    _engineParameters.OptimizationAltitudeMeters,
                    EngineDesignerBalance.Engine.PistonOptimizationMin,
                    EngineDesignerBalance.Engine.PistonOptimizationMax,
                    "0");
                _engineParameters.BoostType = DrawPistonBoostSelector("Boost", _engineParameters.BoostType);
                _engineParameters.PistonInjectionType = DrawPistonInjectionSelector("Injection Type", _engineParameters.PistonInjectionType);

                DrawModernSectionHeader("4 — Performance Tuning", "Balance peak output against durability, weight and production cost.");
                _engineParameters.MaximumSpeed = DrawSlider("Maximum Speed (RPM)", _engineParameters.MaximumSpeed, EngineDesignerBalance.Engine.PistonSpeedMinRpm, EngineDesignerBalance.Engine.PistonSpeedMaxRpm, "0");
                // The displacement range of 1 to 80 litres is written inline here rather than
                // taken from EngineDesignerBalance.
                _engineParameters.DisplacementLiters = DrawSlider("Displacement (L)", _engineParameters.DisplacementLiters, 1, 80, "0.0");
                _engineParameters.EfficiencyOptimizationsPercent = DrawSlider(
                    "Efficiency Optimizations (%)",
                    _engineParameters.EfficiencyOptimizationsPercent,
                    EngineDesignerBalance.Engine.EfficiencyOptimizationMinPercent,
                    EngineDesignerBalance.Engine.EfficiencyOptimizationMaxPercent,
                    "0.0",
                    null);
                // Piston designs never carry an afterburner, and this is reset on every pass in
                // case the parameters came from a jet design.
                _engineParameters.HasAfterburner = false;
            }
            else
            {
                DrawModernSectionHeader("2 — Architecture", "Core turbine geometry establishes the engine's basic output and mass.");
                // The parameter is stored in metres but edited in centimetres. For example, 0.85 m
                // shows as 85 cm, and dragging to 120 stores 1.2 m.
                var turbineDiameterCentimeters = _engineParameters.TurbineDiameterMeters * 100;
                turbineDiameterCentimeters = DrawSlider(
                    "Turbine Diameter (cm)",
                    turbineDiameterCentimeters,
                    5,
                    400,
                    "0");
                _engineParameters.TurbineDiameterMeters = turbineDiameterCentimeters / 100;

                // Only turbofans expose bypass ratio. Forcing 0 for other jet types on each pass
                // keeps a ratio left over from a turbofan out of a turbojet preview.
                if (selectedArrangement == EngineType.Turbofan)
                {
                    _engineParameters.BypassRatio = DrawSlider(
                        "Bypass Ratio",
                        _engineParameters.BypassRatio,
                        EngineDesignerBalance.Engine.JetBypassRatioMin,
                        EngineDesignerBalance.Engine.JetBypassRatioMax,
                        "0.00");
                }
                else
                {
                    _engineParameters.BypassRatio = 0;
                    GUILayout.Label("Bypass Ratio: 0.00 (Fixed for Turbojet)");
                }

                _engineParameters.CompressionRatio = DrawSlider(
                    "Compression Ratio",
                    _engineParameters.CompressionRatio,
                    EngineDesignerBalance.Engine.JetCompressionMin,
                    EngineDesignerBalance.Engine.JetCompressionMax,
                    "0.0",
                    JetCompressionTooltip);

                DrawModernSectionHeader("3 — Performance Tuning", "Tune rotational speed and optional reheat while watching live tradeoffs.");
                _engineParameters.MaximumSpeed = DrawSlider("Maximum Speed (RPM)", _engineParameters.MaximumSpeed, EngineDesignerBalance.Engine.JetSpeedMinRpm, EngineDesignerBalance.Engine.JetSpeedMaxRpm, "0");

                var canUseAfterburner = EngineDesignerBalance.Engine.IsAfterburnerAvailable(_currentDate.Year);

                // An afterburner carried over from loaded or reset parameters is cleared before
                // the toggle draws, so an unavailable year cannot keep it enabled.
                if (!canUseAfterburner)
                    _engineParameters.HasAfterburner = false;

                // The previous GUI.enabled value is saved and restored so that only this toggle is
                // disabled, and an outer disabled state is still honoured through the && with
                // wasEnabled.
                var wasEnabled = GUI.enabled;
                GUI.enabled = wasEnabled && canUseAfterburner;
                _engineParameters.HasAfterburner = DrawModifierToggleWithTooltip(
                    _engineParameters.HasAfterburner,
                    canUseAfterburner ? "Afterburner" : "Afterburner (available from 1950)",
                    BuildAfterburnerTooltipDefinition());
                GUI.enabled = wasEnabled;
                // Jet designs have no piston boost or efficiency optimisations, so both are zeroed
                // on every jet pass.
                _engineParameters.BoostType = BoostType.None;
                _engineParameters.EfficiencyOptimizationsPercent = 0;
            }

            // These settings are drawn for both families, after the family-specific sections.
            DrawModernSectionHeader("5 — Advanced Settings", "Cooling and precision improve the design at additional engineering and production cost.");
            _engineParameters.CoolingEfficiency = DrawSlider("Cooling Efficiency", _engineParameters.CoolingEfficiency, 0, 1, "0.00");
            _engineParameters.PrecisionEngineeringLevel = DrawIntSlider(
                "Precision Engineering",
                _engineParameters.PrecisionEngineeringLevel,
                0,
                10,
                EnginePrecisionEngineeringTooltip);
            DrawPrecisionEngineeringEffects(_engineParameters.PrecisionEngineeringLevel, true);
            DrawEngineMaintenanceDesignControls();
            DrawEngineReverseControl();

            // The preview is rebuilt after all parameter edits for this pass, so the report and
            // the save action below see the current values.
            RebuildEnginePreview();
            GUILayout.BeginHorizontal();

            // The button label follows the same precedence as the mode banners: version
            // development first, then editing, then a plain save.
            if (DrawModernPrimaryButton(versionDevelopmentActive
                ? "Save New Engine Version"
                : editingSavedEngine
                    ? "Update Engine"
                    : "Save Engine", GUILayout.Height(34)))
                SaveCurrentEngine();

            if (DrawModernSecondaryButton("Reset Parameters", GUILayout.Height(34)))
            {
                // Reset restores parameters from the version-development source, the engine under
                // edit, or the selected definition's defaults, in that priority. It also clears
                // any preview error before rebuilding.
                _engineParameters = versionDevelopmentActive
                    ? versionDevelopment.SourceParameters.Clone()
                    : editingSavedEngine
                        ? editingEngine.Parameters.Clone()
                        : CreateDefaultEngineParameters(
                            _engineDefinitions[_selectedEngineDefinitionIndex]);
                _enginePreviewError = string.Empty;
                RebuildEnginePreview();
            }

            // A compare reference index of -1 means compare mode is off. Any non-negative value
            // turns it on and names the saved engine to compare against.
            if (DrawModernSecondaryButton(_engineCompareReferenceIndex >= 0 ? "Stop Compare" : "Compare Version", GUILayout.Height(34)))
                ToggleEngineCompareMode();

            GUILayout.EndHorizontal();

            if (_engineCompareReferenceIndex >= 0)
            {
                // Compare mode cannot stay on without saved engines, so it is switched off here
                // instead of drawing a selector over an empty list.
                if (_savedEngines.Count == 0)
                {
                    _engineCompareReferenceIndex = -1;
                }
                else
                {
                    DrawModernSectionHeader("Compare Version", "Choose a saved engine to reveal live KPI and altitude-curve deltas.");
                    var engineNames = _savedEngines
                        .Select(saved => BuildEngineDisplayName(saved.Name, saved.Definition.EngineType, saved.Parameters))
                        .ToArray();
                    _engineCompareReferenceIndex = DrawListSelector("Reference Engine", _engineCompareReferenceIndex, engineNames);
                }
            }

            DrawModernSectionHeader("Saved Engines", "Select, reopen or remove existing engine designs.");
            if (_savedEngines.Count == 0)
            {
                GUILayout.Label("None yet. Save one to use in the airframe tab.");
                return;
            }

            // Deletion is deferred until after the loop, so the list is not shortened while its
            // rows are still being drawn, and at most one engine is removed per pass.
            var toDelete = -1;

            for (var i = 0; i < _savedEngines.Count; i++)
            {
                GUILayout.BeginHorizontal(GUI.skin.box);
                if (GUILayout.Toggle(_selectedSavedEngineIndex == i, string.Empty, GUILayout.Width(22)))
                    _selectedSavedEngineIndex = i;

                GUILayout.Label(BuildEngineDisplayName(_savedEngines[i].Name, _savedEngines[i].Definition.EngineType, _savedEngines[i].Parameters));

                if (GUILayout.Button("Load", GUILayout.Width(60)))
                {
                    // Load clears any editing or version-development mode before loading, so the
                    // loaded parameters are not locked to an earlier source.
                    ClearDesignEditingModes();
                    LoadSavedEngine(i);
                }

                if (GUILayout.Button("Edit", GUILayout.Width(60)))
                    OpenEngineDesignerForExistingEngine(i);

                if (GUILayout.Button("Delete", GUILayout.Width(60)))
                    toDelete = i;

                GUILayout.EndHorizontal();
            }

            // The bounds check guards the deferred index against the list having changed before
            // removal.
            if (toDelete >= 0 && toDelete < _savedEngines.Count)
            {
                var engine = _savedEngines[toDelete];

                // An engine cannot be deleted while a parts-group anchor, another saved engine
                // derived from it (matched by SourceResearchId) or any saved aircraft design still
                // refers to its research id.
                if (IsPartsGroupAnchorInUse(engine.ResearchId, true) ||
                    _savedEngines.Any(saved => saved.SourceResearchId == engine.ResearchId) ||
                    _savedAircraftDesigns.Any(design => string.Equals(
                        design.EngineResearchId,
                        engine.ResearchId,
                        StringComparison.Ordinal)))
                {
                    _factoryActionMessage = "Cannot delete an engine used by a saved aircraft type. Keep it to preserve design and fleet service records.";
                    // On a blocked delete the message is set and the method returns, so nothing is
                    // removed and no indices are adjusted.
                    return;
                }

                // If the engine being deleted is also the one under edit, editing mode is ended so
                // it does not point at a removed engine.
                if (string.Equals(engine.ResearchId, _editingEngineResearchId, StringComparison.Ordinal))
                    _editingEngineResearchId = string.Empty;
                _savedEngines.RemoveAt(toDelete);
                if (_savedEngines.Count == 0)
                {
                    _selectedSavedEngineIndex = -1;
                    _engineCompareReferenceIndex = -1;
                }
                else if (_selectedSavedEngineIndex >= _savedEngines.Count)
                {
                    _selectedSavedEngineIndex = _savedEngines.Count - 1;
                }

                // The compare reference is cleared if it was the deleted engine, and shifted down
                // if it came after it. For example, a reference at 3 becomes 2 after index 1 is
                // deleted.
                if (_engineCompareReferenceIndex == toDelete)
                    _engineCompareReferenceIndex = -1;
                else if (_engineCompareReferenceIndex > toDelete)
                    _engineCompareReferenceIndex--;
            }
        }

        /// <summary>
        /// Shows the state that the designer's last RebuildEnginePreview produced. A preview error
        /// wins over any preview, and a missing preview shows a placeholder, so both cases return
        /// before the visual, KPIs or tables are drawn.
        /// </summary>
        private void DrawEngineReport()
        {
            DrawModernSectionHeader("Live Performance", "Every designer change is evaluated immediately.");

            if (!string.IsNullOrWhiteSpace(_enginePreviewError))
            {
                DrawError(_enginePreviewError);
                return;
            }

            if (_enginePreview == null)
            {
                GUILayout.Label("No preview available.");
                return;
            }

            var performance = _enginePreview.Performance;
            var outputHeader = performance.OutputKind == EngineOutputKind.PowerKilowatts
                ? "Power (kW)"
                : "Thrust (N)";
            // Jet-family engines report fuel per newton of thrust, while others report litres per
            // kilowatt-hour, matching the output kind shown in each row.
            var showJetFuelPerOutputEfficiency = IsJetFamily(_enginePreview.Definition.EngineType);
            var previewKind = GetEnginePreviewKind(
                _enginePreview.Definition.EngineType,
                _enginePreview.Parameters.BypassRatio);
            var fuelPerOutputUnit = showJetFuelPerOutputEfficiency
                ? "L/N"
                : "L/kWh";
            // The reference engine and its name come from the compare selection. Its units are
            // resolved separately because the reference can belong to a different engine family
            // than the current design.
            var hasReferenceComparison = TryGetEngineReferenceForInlineComparison(out var referenceEngine, out var referenceName);
            var referencePerformance = referenceEngine.Performance;
            var showReferenceJetFuelPerOutputEfficiency = hasReferenceComparison && IsJetFamily(referenceEngine.Definition.EngineType);
            var referenceOutputHeader = referencePerformance.OutputKind == EngineOutputKind.PowerKilowatts
                ? "Power (kW)"
                : "Thrust (N)";
            var referenceFuelPerOutputUnit = showReferenceJetFuelPerOutputEfficiency
                ? "L/N"
                : "L/kWh";

            DrawModernSectionHeader("Engine Visual");
            EnginePreviewPainter.Draw(GUILayoutUtility.GetRect(110, 230, GUILayout.ExpandWidth(true)), previewKind);
            GUILayout.Label($"Visual Type: {EnginePreviewPainter.GetLabel(previewKind)}");
            GUILayout.Label($"Definition: {_enginePreview.Definition.DisplayName} ({_enginePreview.Definition.EngineType})");
            if (hasReferenceComparison)
                GUILayout.Label($"Original Reference: {referenceName}");

            DrawModernEngineKpis(_enginePreview, referenceEngine, hasReferenceComparison);
            DrawModernEnginePowerChart(performance.AltitudePerformance, hasReferenceComparison ? referencePerformance.AltitudePerformance : null, _engineDesignName, referenceName);
            // The turbine diameter row appears only for jet-family designs. When the reference is
            // not a jet engine, its value shows as N/A.
            if (showJetFuelPerOutputEfficiency)
                DrawInlineComparisonRow(
                    "Turbine Diameter (cm)",
                    FormatUiNumber(_enginePreview.Parameters.TurbineDiameterMeters * 100, "0"),
                    hasReferenceComparison,
                    showReferenceJetFuelPerOutputEfficiency
                        ? FormatUiNumber(referenceEngine.Parameters.TurbineDiameterMeters * 100, "0")
                        : "N/A",
                    metricTooltip: BuildEngineDesignInputTooltip(_enginePreview, "turbine-diameter"));

            // One row is drawn for each altitude sample of the current design. The fuel-per-output
            // value is derived from that sample's output and hourly fuel burn.
            foreach (var altitude in performance.AltitudePerformance)
            {
                var fuelPerOutputEfficiency = CalculateFuelPerOutputMetric(
                    altitude.Output,
                    altitude.FuelConsumptionKilogramsPerHour,
                    showJetFuelPerOutputEfficiency);

                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label($"{FormatUiNumber(altitude.AltitudeMeters, "0")}m", GUILayout.Width(70));
                GUILayout.Label($"{outputHeader}: {FormatUiNumber(altitude.Output, "0.0")}", GUILayout.Width(170));
                GUILayout.Label($"Fuel: {FormatUiNumber(altitude.FuelConsumptionKilogramsPerHour, "0.0")} kg/h", GUILayout.Width(160));
                GUILayout.Label($"{fuelPerOutputUnit}: {FormatUiNumber(fuelPerOutputEfficiency, "0.0000")}", GUILayout.Width(190));
                // The reference is matched by the same altitude value. When it has no sample at
                // that altitude, the row shows only the current design.
                if (hasReferenceComparison
                    && TryGetEngineAltitudePerformanceValues(referenceEngine, altitude.AltitudeMeters,
                        out var referenceOutput,
                        out var referenceFuelKilogramsPerHour))
                {
                    var referenceFuelPerOutputEfficiency = CalculateFuelPerOutputMetric(
                        referenceOutput,
                        referenceFuelKilogramsPerHour,
                        showReferenceJetFuelPerOutputEfficiency);
                    GUILayout.Label(
                        $"Original -> {referenceOutputHeader}: {FormatUiNumber(referenceOutput, "0.0")} | Fuel: {FormatUiNumber(referenceFuelKilogramsPerHour, "0.0")} kg/h | {referenceFuelPerOutputUnit}: {FormatUiNumber(referenceFuelPerOutputEfficiency, "0.0000")}");
                }

                GUILayout.FlexibleSpace();
                DrawModifierTooltipIcon(BuildEngineAltitudeTooltip(_enginePreview, altitude, fuelPerOutputEfficiency, fuelPerOutputUnit));
                GUILayout.EndHorizontal();
            }


            DrawInlineComparisonRow(
                "Reliability",
                FormatUiNumber(performance.Reliability, "0.000"),
                hasReferenceComparison,
                FormatUiNumber(referencePerformance.Reliability, "0.000"),
                metricTooltip: BuildEngineReliabilityTooltip(_enginePreview));
            DrawInlineComparisonRow(
                "Weight (kg)",
                FormatUiNumber(performance.Weight.Kilograms, "0.0"),
                hasReferenceComparison,
                FormatUiNumber(referencePerformance.Weight.Kilograms, "0.0"),
                metricTooltip: BuildEngineWeightTooltip(_enginePreview));
            DrawInlineComparisonRow(
                "Cost",
                FormatUiNumber(performance.Cost, "0"),
                hasReferenceComparison,
                FormatUiNumber(referencePerformance.Cost, "0"),
                performance.CostBreakdown, "breakdown.engine.cost", "Engine Production Cost Breakdown", "0");
            DrawInlineComparisonRow(
                "Complete Production Cost",
                FormatUiNumber(performance.CompleteProductionCost, "0"),
                hasReferenceComparison,
                FormatUiNumber(referencePerformance.CompleteProductionCost, "0"),
                metricTooltip: BuildEngineCompleteCostTooltip(_enginePreview));
            DrawInlineComparisonRow(
                "Production MD",
                FormatUiNumber(performance.ProductionManDays, "0.0"),
                hasReferenceComparison,
                FormatUiNumber(referencePerformance.ProductionManDays, "0.0"),
                performance.ProductionManDaysBreakdown, "breakdown.engine.md", "Engine Production MD Breakdown");
            // While version development is active, the source engine's development start year is
            // passed in. Otherwise null is passed.
            var engineResearchTimeMonths = ResolveEngineResearchTimeMonthsForDesignerPreview(
                _enginePreview,
                _engineVersionDevelopment?.SourceDevelopmentStartedYear);
            // Without a reference, the reference column simply repeats the current design's
            // engineering time.
            var referenceEngineResearchTimeMonths = hasReferenceComparison
                ? ResolveEngineResearchTimeMonthsForDesignerPreview(referenceEngine)
                : engineResearchTimeMonths;
            DrawInlineComparisonRow(
                "Engineering Time (months)",
                FormatUiInteger(engineResearchTimeMonths),
                hasReferenceComparison,
                FormatUiInteger(referenceEngineResearchTimeMonths),
                metricTooltip: BuildEngineEngineeringTimeTooltip(
                    _enginePreview,
                    engineResearchTimeMonths));

            DrawEngineMaintenanceParameters(_enginePreview, null);

            // Similarity is measured against the engine under edit when there is one, otherwise
            // against the version-development source, or null when neither mode is active.
            DrawEngineSimilarity(
                _enginePreview,
                string.IsNullOrWhiteSpace(_editingEngineResearchId)
                    ? _engineVersionDevelopment?.SourceResearchId
                    : _editingEngineResearchId);

            DrawSection("Effect Summary");
            GUILayout.Label("Higher compression/boost gives more output but higher fuel burn and lower reliability.");
            GUILayout.Label("Turbine diameter and bypass ratio strongly affect jet-family engines.");
            GUILayout.Label("Higher cooling improves durability but increases mass and trims peak output.");
            DrawEngineComparisonOnRightPanel();
        }
#endregion
    }
}
