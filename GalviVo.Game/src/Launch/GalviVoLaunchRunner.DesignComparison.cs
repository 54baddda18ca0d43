/*
 * Draws the IMGUI comparison panels for the design screens. An engine preview is compared against
 * a selected saved engine or the source of a version in development. An aircraft type preview is
 * compared against its source design, a selected saved type, or a market category profile for the
 * current year. The right-panel methods read shared runner state (preview objects,
 * version-development records, reference indices and the compare target, which
 * DrawTypeCompareControls writes) and pass value pairs to row helpers built on
 * DrawVersionComparisonRow. A separate routine serializes the current save payload into a
 * bankruptcy slot and reports the outcome through _saveActionMessage.
 */
using UnityEngine;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Production;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Save;
using Newtonsoft.Json;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Draws one boxed row with the label in the fixed report column and the value beside it,
        /// with no tooltip. Like every row helper here, it opens and closes its own horizontal
        /// group, so each call must be balanced within a single GUI pass.
        /// </summary>
        private static void DrawParameterValueRow(
            string label,
            string value)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(value);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Tooltip variant of the row above. The flexible space pushes the modifier icon to the
        /// right edge of the row while label and value stay left-aligned.
        /// </summary>
        private void DrawParameterValueRow(
            string label,
            string value,
            ModifierTooltipDefinition tooltip)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(value);
            GUILayout.FlexibleSpace();
            DrawModifierTooltipIcon(tooltip);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws the new value in a fixed 180-pixel column so the optional "Original:" text lines
        /// up across rows. The original value is shown only when hasOriginal is true; when it is
        /// false, originalValue is ignored.
        /// </summary>
        private void DrawInlineComparisonRow(
            string label,
            string newValue,
            bool hasOriginal,
            string originalValue,
            ProductionBreakdown breakdown = null,
            string tooltipId = "",
            string tooltipTitle = "",
            string breakdownFormat = "0.0",
            ModifierTooltipDefinition? metricTooltip = null)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(newValue, GUILayout.Width(180f));
            if (hasOriginal)
            {
                GUILayout.Label($"Original: {originalValue}");
            }

            // Tooltip precedence is as follows. An explicit metricTooltip always wins. Otherwise a
            // non-null breakdown is turned into a tooltip using the given id, title and number
            // format. If neither is given, no icon is drawn.
            var effectiveTooltip = metricTooltip
                ?? (breakdown != null
                    ? (ModifierTooltipDefinition?)BuildProductionBreakdownTooltip(tooltipId, tooltipTitle, breakdown, breakdownFormat)
                    : null);
            // The flexible space is added only when an icon follows, so rows without a tooltip
            // keep their labels packed to the left.
            if (effectiveTooltip.HasValue)
            {
                GUILayout.FlexibleSpace();
                DrawModifierTooltipIcon(effectiveTooltip.Value);
            }

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Writes the current run to a new manual save slot and leaves a status text in
        /// _saveActionMessage for the UI in every outcome. Nothing is thrown to the caller.
        /// </summary>
        private void CreateBankruptcySave()
        {
            // Without a persistence object, nothing can be written, so the method only reports the
            // failure.
            if (_savePersistence == null)
            {
                _saveActionMessage = "Bankruptcy save failed: save system not initialized.";
                return;
            }

            try
            {
                var payloadJson = JsonConvert.SerializeObject(CreateSavePayload(), Formatting.None, _saveJsonSettings);
                var baseName = BuildSaveSlotName();
                // The fixed prefix on the usual slot name keeps the final bankrupt run apart from
                // ordinary saves in the slot list.
                var slotName = "BANKRUPT - " + baseName;
                var entry = _savePersistence.CreateManualSave(slotName, _elapsedMonths, _playerCompanyName, payloadJson);
                _saveActionMessage = "Final run saved: " + entry.SlotName;
                UnityEngine.Debug.Log("[Bankruptcy] Final run save created: " + entry.Id);
            }
            catch (System.Exception ex)
            {
                // Any failure from serialization or persistence ends here. The exception message
                // is shown to the player and the full exception goes to the Unity log.
                _saveActionMessage = "Bankruptcy save failed: " + ex.Message;
                UnityEngine.Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Picks the engine that inline comparison rows measure against. A valid selected saved
        /// engine, rebuilt at the reference date, is tried first; the source engine of the version
        /// in development comes second. When both fail, the method returns false but still leaves
        /// referenceEngine set to _enginePreview with an empty label. Callers that ignore the
        /// return value would therefore compare the preview with itself.
        /// </summary>
        private bool TryGetEngineReferenceForInlineComparison(out Engine referenceEngine, out string referenceLabel)
        {
            referenceEngine = _enginePreview;
            referenceLabel = string.Empty;

            // The range check also rejects a negative index, which is how "no saved engine
            // selected" is represented.
            if (_engineCompareReferenceIndex >= 0 && _engineCompareReferenceIndex < _savedEngines.Count)
            {
                var selected = _savedEngines[_engineCompareReferenceIndex];
                try
                {
                    referenceEngine = BuildSavedEngineAtReferenceDate(selected);
                    referenceLabel = BuildEngineDisplayName(selected.Name, selected.Definition.EngineType, selected.Parameters);
                    return true;
                }
                catch
                {
                }
            }

            if (_engineVersionDevelopment != null
                && TryBuildSavedEngineSnapshot(_engineVersionDevelopment.SourceResearchId, out var sourceEngine))
            {
                referenceEngine = sourceEngine;
                referenceLabel = _engineVersionDevelopment.SourceDisplayName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Can draw two independent sections. The first compares against the version source and
        /// shows parameters only. The second compares against the selected saved engine and shows
        /// parameters followed by performance. Nothing is drawn without a preview.
        /// </summary>
        private void DrawEngineComparisonOnRightPanel()
        {
            if (_enginePreview == null)
            {
                return;
            }

            if (_engineVersionDevelopment != null)
            {
                // The source side uses the locked engine type and stored parameters of the version
                // being developed. No engine is built for this section, so it has no performance
                // rows.
                DrawSection("Compared Version (Source)");
                GUILayout.Label($"Source: {_engineVersionDevelopment.SourceDisplayName}");
                DrawEngineParameterComparisonRows(
                    _engineVersionDevelopment.LockedEngineType,
                    _engineVersionDevelopment.SourceParameters,
                    _enginePreview.Definition.EngineType,
                    _enginePreview.Parameters);
            }

            // With no valid selection, the method stops after the optional source section and
            // shows no error.
            if (_engineCompareReferenceIndex < 0 || _engineCompareReferenceIndex >= _savedEngines.Count)
            {
                return;
            }

            var referenceSavedEngine = _savedEngines[_engineCompareReferenceIndex];
            DrawSection("Compared Version (Selected)");
            GUILayout.Label($"Reference: {BuildEngineDisplayName(referenceSavedEngine.Name, referenceSavedEngine.Definition.EngineType, referenceSavedEngine.Parameters)}");
            DrawEngineParameterComparisonRows(
                referenceSavedEngine.Definition.EngineType,
                referenceSavedEngine.Parameters,
                _enginePreview.Definition.EngineType,
                _enginePreview.Parameters);

            // The parameter rows above are already on screen when this build runs. A failure
            // therefore replaces only the performance rows with an error message.
            try
            {
                var referenceEngine = BuildSavedEngineAtReferenceDate(referenceSavedEngine);
                DrawEnginePerformanceComparisonRows(referenceEngine, _enginePreview);
            }
            catch
            {
                DrawError("Selected engine could not be built for performance comparison.");
            }
        }

        /// <summary>
        /// The source-version section appears whenever a type version is in development and its
        /// source design is found, regardless of the compare toggle. After that,
        /// _typeCompareEnabled and _typeCompareTarget decide between a market category comparison
        /// and a saved type comparison. At most one of these two is drawn.
        /// </summary>
        private void DrawTypeComparisonOnRightPanel()
        {
            if (_aircraftPreview == null)
            {
                return;
            }

            if (_typeVersionDevelopment != null
                && TryGetSavedAircraftDesignByTypeResearchId(_typeVersionDevelopment.SourceTypeResearchId, out var sourceDesign))
            {
                DrawSection("Compared Version (Source)");
                GUILayout.Label($"Source: {_typeVersionDevelopment.SourceDisplayName}");
                DrawTypeParameterComparisonRows(
                    sourceDesign.CatalogItem.Aircraft.Airframe.Parameters,
                    _aircraftPreview.Airframe.Parameters,
                    FormatQualifiedCategorySummary(sourceDesign.CatalogItem.Aircraft),
                    FormatQualifiedCategorySummary(_aircraftPreview),
                    ResolveSavedEngineDisplayNameForAircraftDesign(sourceDesign),
                    BuildEngineDisplayName(_aircraftPreview.Engine.Definition.DisplayName, _aircraftPreview.Engine.Definition.EngineType, _aircraftPreview.Engine.Parameters));
                DrawTypePerformanceComparisonRows(sourceDesign.CatalogItem.Aircraft, _aircraftPreview);
            }

            if (!_typeCompareEnabled)
            {
                return;
            }

            // The market category branch returns early, so a saved-type comparison is never drawn
            // alongside it. The year shown is the current year, which is the same year used to
            // pick the profile.
            if (_typeCompareTarget == TypeCompareTarget.MarketCategory)
            {
                if (!TryGetSelectedTypeCompareCategoryProfile(out var categoryProfile))
                {
                    DrawError("Selected market category is unavailable.");
                    return;
                }

                DrawSection("Compared Market Category");
                GUILayout.Label($"Reference: {categoryProfile.DisplayName} ({FormatUiInteger(_currentDate.Year)})");
                DrawTypeCategoryComparisonRows(categoryProfile, _aircraftPreview);
                return;
            }

            // Unlike the engine panel, an invalid saved-type index here produces a visible error
            // rather than a silent return.
            if (_typeCompareReferenceIndex < 0 || _typeCompareReferenceIndex >= _savedAircraftDesigns.Count)
            {
                DrawError("Selected saved type is unavailable for comparison.");
                return;
            }

            var referenceDesign = _savedAircraftDesigns[_typeCompareReferenceIndex];
            var referenceAircraft = referenceDesign.CatalogItem.Aircraft;
            DrawSection("Compared Saved Type");
            GUILayout.Label($"Reference: {referenceDesign.Name}");
            DrawTypeParameterComparisonRows(
                referenceAircraft.Airframe.Parameters,
                _aircraftPreview.Airframe.Parameters,
                FormatQualifiedCategorySummary(referenceDesign.CatalogItem.Aircraft),
                FormatQualifiedCategorySummary(_aircraftPreview),
                ResolveSavedEngineDisplayNameForAircraftDesign(referenceDesign),
                BuildEngineDisplayName(_aircraftPreview.Engine.Definition.DisplayName, _aircraftPreview.Engine.Definition.EngineType, _aircraftPreview.Engine.Parameters));
            DrawTypePerformanceComparisonRows(referenceAircraft, _aircraftPreview);
        }

        /// <summary>
        /// Resolves the category chosen in the compare controls to its profile for the current
        /// year. The stored index is clamped in place against the currently unlocked list. For
        /// example, with 3 unlocked categories and a stored index of 5, the index becomes 2. An
        /// empty list returns false and a null profile, leaving the index unchanged.
        /// </summary>
        private bool TryGetSelectedTypeCompareCategoryProfile(out AircraftCategoryProfile profile)
        {
            var unlockedCategories = GetUnlockedAircraftCategoriesForCurrentState();
            if (unlockedCategories.Count == 0)
            {
                profile = null;
                return false;
            }

            _typeCompareCategoryIndex = Mathf.Clamp(_typeCompareCategoryIndex, 0, unlockedCategories.Count - 1);
            profile = AircraftCategoryCatalog.GetProfileForYear(
                unlockedCategories[_typeCompareCategoryIndex],
                _currentDate.Year);
            return true;
        }

        /// <summary>
        /// Writes _typeCompareTarget, _typeCompareReferenceIndex and _typeCompareCategoryIndex,
        /// which the type comparison panel reads. The toolbar position is cast straight to
        /// TypeCompareTarget, so the order of the two labels must follow the enum's numeric order.
        /// </summary>
        private void DrawTypeCompareControls()
        {
            DrawSection("Compare Reference");
            var compareTargetLabels = new[] { "Saved Type", "Market Category" };
            _typeCompareTarget = (TypeCompareTarget)GUILayout.Toolbar(
                (int)_typeCompareTarget,
                compareTargetLabels,
                GUILayout.Height(26f));

            if (_typeCompareTarget == TypeCompareTarget.SavedType)
            {
                // Only active saved designs are offered. The selector works on positions within
                // this filtered array, and each position maps back to an index into
                // _savedAircraftDesigns.
                var savedTypeIndices = GetActiveSavedAircraftDesignIndices();
                if (savedTypeIndices.Length == 0)
                {
                    DrawError("No active saved aircraft type is available. Select Market Category instead.");
                    return;
                }

                var savedTypeOptions = savedTypeIndices
                    .Select(index => _savedAircraftDesigns[index])
                    .Select(design => $"{design.Name} | {FormatQualifiedCategorySummary(design.CatalogItem.Aircraft)} | {ResolveSavedEngineDisplayNameForAircraftDesign(design)}")
                    .ToArray();
                // Converts the stored design index into a position in the filtered list. For
                // example, with active indices {1, 4, 7}, a stored index of 4 gives position 1. A
                // stored index of 2, which is not active, gives -1 and falls back to position 0.
                var comparableTypePosition = System.Array.IndexOf(savedTypeIndices, _typeCompareReferenceIndex);
                comparableTypePosition = DrawListSelector(
                    "Reference Type",
                    comparableTypePosition < 0 ? 0 : comparableTypePosition,
                    savedTypeOptions);
                // This assignment runs on every draw. A stored index that points at an inactive
                // design is therefore replaced by the first active design, even without any player
                // input (in the example above, index 1).
                _typeCompareReferenceIndex = savedTypeIndices[comparableTypePosition];
                return;
            }

            // Profiles are rebuilt on each draw from the unlocked categories for the current year.
            // Their order therefore matches the list used by
            // TryGetSelectedTypeCompareCategoryProfile, which keeps the shared index meaningful.
            var profiles = GetUnlockedAircraftCategoriesForCurrentState()
                .Select(category => AircraftCategoryCatalog.GetProfileForYear(category, _currentDate.Year))
                .ToArray();
            if (profiles.Length == 0)
            {
                DrawError("No market category is currently available.");
                return;
            }

            // Clamping before the selector keeps the index valid when the unlocked list has shrunk
            // since the last frame.
            _typeCompareCategoryIndex = Mathf.Clamp(_typeCompareCategoryIndex, 0, profiles.Length - 1);
            _typeCompareCategoryIndex = DrawListSelector(
                "Reference Category",
                _typeCompareCategoryIndex,
                profiles.Select(profile => profile.DisplayName).ToArray());
        }

        /// <summary>
        /// Each parameter row shows the reference value on one side and the new value on the other.
        /// Which fields apply depends on each engine's own family. Cylinder count, displacement and
        /// optimization height show "N/A" for jet-family engines, and turbine diameter shows "N/A"
        /// for the others. The remaining rows are always shown. Turbine diameter is converted from
        /// meters to centimeters, so 0.85 m is displayed as "85".
        /// </summary>
        private static void DrawEngineParameterComparisonRows(
            EngineType originalEngineType,
            EngineParameters originalParameters,
            EngineType newEngineType,
            EngineParameters newParameters)
        {
            DrawVersionComparisonRow("Engine Type", originalEngineType.ToString(), newEngineType.ToString());
            DrawVersionComparisonRow(
                "Cylinder Count",
                IsJetFamily(originalEngineType) ? "N/A" : FormatUiInteger(originalParameters.CylinderCount),
                IsJetFamily(newEngineType) ? "N/A" : FormatUiInteger(newParameters.CylinderCount));
            DrawVersionComparisonRow(
                "Turbine Diameter (cm)",
                IsJetFamily(originalEngineType) ? FormatUiNumber(originalParameters.TurbineDiameterMeters * 100d, "0") : "N/A",
                IsJetFamily(newEngineType) ? FormatUiNumber(newParameters.TurbineDiameterMeters * 100d, "0") : "N/A");
            DrawVersionComparisonRow(
                "Displacement (L)",
                IsJetFamily(originalEngineType) ? "N/A" : FormatUiNumber(originalParameters.DisplacementLiters, "0.0"),
                IsJetFamily(newEngineType) ? "N/A" : FormatUiNumber(newParameters.DisplacementLiters, "0.0"));
            DrawVersionComparisonRow(
                "Optimization Height (m)",
                IsJetFamily(originalEngineType) ? "N/A" : FormatUiNumber(originalParameters.OptimizationAltitudeMeters, "0"),
                IsJetFamily(newEngineType) ? "N/A" : FormatUiNumber(newParameters.OptimizationAltitudeMeters, "0"));
            DrawVersionComparisonRow(
                "Cooling Efficiency",
                FormatUiNumber(originalParameters.CoolingEfficiency, "0.00"),
                FormatUiNumber(newParameters.CoolingEfficiency, "0.00"));
            DrawVersionComparisonRow(
                "Precision Engineering",
                FormatUiInteger(originalParameters.PrecisionEngineeringLevel),
                FormatUiInteger(newParameters.PrecisionEngineeringLevel));
            DrawVersionComparisonRow(
                "Service interval (h)",
                FormatUiInteger(originalParameters.ServiceIntervalHours),
                FormatUiInteger(newParameters.ServiceIntervalHours));
            DrawVersionComparisonRow(
                "Durability",
                FormatUiInteger(originalParameters.DurabilityLevel),
                FormatUiInteger(newParameters.DurabilityLevel));
        }

        /// <summary>
        /// Builds one block of output, fuel and fuel-metric rows for every altitude found in either
        /// engine's map. The combined altitudes are deduplicated and sorted in ascending order. For
        /// example, an original map at {0, 3000} and a new map at {0, 6000} give rows at 0, 3000
        /// and 6000, with the new side showing "N/A" at 3000 and the original side "N/A" at 6000.
        /// </summary>
        private static void DrawEnginePerformanceComparisonRows(Engine originalEngine, Engine newEngine)
        {
            var originalIsJetFamily = IsJetFamily(originalEngine.Definition.EngineType);
            var newIsJetFamily = IsJetFamily(newEngine.Definition.EngineType);
            // The output unit follows each engine's reported output kind. The fuel metric unit
            // below follows the engine family instead, so the two labels are chosen independently.
            var originalOutputLabel = originalEngine.Performance.OutputKind == EngineOutputKind.PowerKilowatts ? "kW" : "N";
            var newOutputLabel = newEngine.Performance.OutputKind == EngineOutputKind.PowerKilowatts ? "kW" : "N";
            var originalMetricLabel = originalIsJetFamily ? "L/N" : "L/kWh";
            var newMetricLabel = newIsJetFamily ? "L/N" : "L/kWh";
            var altitudes = originalEngine.Performance.AltitudePerformance
                .Select(entry => entry.AltitudeMeters)
                .Concat(newEngine.Performance.AltitudePerformance.Select(entry => entry.AltitudeMeters))
                .Distinct()
                .OrderBy(value => value)
                .ToArray();

            foreach (var altitudeMeters in altitudes)
            {
                var altitudeLabel = $"{FormatUiNumber(altitudeMeters, "0")}m";
                // Each side is looked up separately. A missing altitude on one side blanks only
                // that side's three cells.
                var hasOriginalComparison = TryGetEngineAltitudePerformanceValues(
                    originalEngine,
                    altitudeMeters,
                    out var originalOutput,
                    out var originalFuel);
                var hasNewComparison = TryGetEngineAltitudePerformanceValues(
                    newEngine,
                    altitudeMeters,
                    out var newOutput,
                    out var newFuel);

                DrawVersionComparisonRow(
                    $"{altitudeLabel} Output",
                    hasOriginalComparison ? $"{FormatUiNumber(originalOutput, "0.0")} {originalOutputLabel}" : "N/A",
                    hasNewComparison ? $"{FormatUiNumber(newOutput, "0.0")} {newOutputLabel}" : "N/A");
                DrawVersionComparisonRow(
                    $"{altitudeLabel} Fuel (kg/h)",
                    hasOriginalComparison ? FormatUiNumber(originalFuel, "0.0") : "N/A",
                    hasNewComparison ? FormatUiNumber(newFuel, "0.0") : "N/A");
                DrawVersionComparisonRow(
                    $"{altitudeLabel} Fuel Metric",
                    hasOriginalComparison ? $"{FormatUiNumber(CalculateFuelPerOutputMetric(originalOutput, originalFuel, originalIsJetFamily), "0.0000")} {originalMetricLabel}" : "N/A",
                    hasNewComparison ? $"{FormatUiNumber(CalculateFuelPerOutputMetric(newOutput, newFuel, newIsJetFamily), "0.0000")} {newMetricLabel}" : "N/A");
            }

            // These totals are not altitude-dependent, so they follow the altitude blocks once per
            // comparison.
            DrawVersionComparisonRow(
                "Reliability",
                FormatUiNumber(originalEngine.Performance.Reliability, "0.000"),
                FormatUiNumber(newEngine.Performance.Reliability, "0.000"));
            DrawVersionComparisonRow(
                "Weight (kg)",
                FormatUiNumber(originalEngine.Performance.Weight.Kilograms, "0.0"),
                FormatUiNumber(newEngine.Performance.Weight.Kilograms, "0.0"));
            DrawVersionComparisonRow(
                "Cost",
                FormatUiNumber(originalEngine.Performance.CompleteProductionCost, "0"),
                FormatUiNumber(newEngine.Performance.CompleteProductionCost, "0"));
            DrawVersionComparisonRow(
                "Production MD",
                FormatUiNumber(originalEngine.Performance.ProductionManDays, "0.0"),
                FormatUiNumber(newEngine.Performance.ProductionManDays, "0.0"));
        }

        /// <summary>
        /// Scans the altitude map linearly and returns the first entry within 0.1 m of the
        /// requested altitude. For example, a request for 2999.95 matches an entry at 3000. When
        /// nothing matches, both outputs are zero and the result is false.
        /// </summary>
        private static bool TryGetEngineAltitudePerformanceValues(
            Engine engine,
            double altitudeMeters,
            out double output,
            out double fuelBurnKilogramsPerHour)
        {
            var map = engine.Performance.AltitudePerformance;
            for (var index = 0; index < map.Count; index++)
            {
                var entry = map[index];
                if (System.Math.Abs(entry.AltitudeMeters - altitudeMeters) > 0.1)
                {
                    continue;
                }

                output = entry.Output;
                fuelBurnKilogramsPerHour = entry.FuelConsumptionKilogramsPerHour;
                return true;
            }

            output = 0d;
            fuelBurnKilogramsPerHour = 0d;
            return false;
        }

        /// <summary>
        /// Returns the output of the entry at (or within 0.1 m of) altitude zero. Without such an
        /// entry, it uses the first entry in the map, whatever its altitude. For example, a map
        /// starting at 1000 m yields the 1000 m output. A null engine or an empty map yields 0.
        /// </summary>
        private static double ResolveEngineOutputAtSeaLevel(Engine engine)
        {
            if (engine == null)
            {
                return 0d;
            }

            if (TryGetEngineAltitudePerformanceValues(engine, 0d, out var output, out _))
            {
                return output;
            }

            var map = engine.Performance.AltitudePerformance;
            return map.Count > 0 ? map[0].Output : 0d;
        }

        /// <summary>
        /// Expects category and engine labels already formatted by the caller, so this method only
        /// formats airframe fields. A payload limit without a value is shown as "Off" rather than
        /// as a number.
        /// </summary>
        private static void DrawTypeParameterComparisonRows(
            AirframeParameters originalAirframe,
            AirframeParameters newAirframe,
            string originalCategory,
            string newCategory,
            string originalEngineLabel,
            string newEngineLabel)
        {
            DrawVersionComparisonRow("Qualified Categories", originalCategory, newCategory);
            DrawVersionComparisonRow("Assigned Engine", originalEngineLabel, newEngineLabel);
            DrawVersionComparisonRow("Crew Members", FormatUiInteger(originalAirframe.CrewCount), FormatUiInteger(newAirframe.CrewCount));
            DrawVersionComparisonRow("Wing Area (m2)", FormatUiNumber(originalAirframe.WingAreaSquareMeters, "0.0"), FormatUiNumber(newAirframe.WingAreaSquareMeters, "0.0"));
            DrawVersionComparisonRow("Landing Gear", originalAirframe.LandingGearType.ToString(), newAirframe.LandingGearType.ToString());
            DrawVersionComparisonRow("Cowling", FormatUiNumber(originalAirframe.EngineCowling, "0.00"), FormatUiNumber(newAirframe.EngineCowling, "0.00"));
            DrawVersionComparisonRow("Fuel (L)", FormatUiNumber(originalAirframe.FuelAmountLiters, "0"), FormatUiNumber(newAirframe.FuelAmountLiters, "0"));
            DrawVersionComparisonRow("Precision Engineering", FormatUiInteger(originalAirframe.PrecisionEngineeringLevel), FormatUiInteger(newAirframe.PrecisionEngineeringLevel));
            DrawVersionComparisonRow(
                "Payload Limit (kg)",
                originalAirframe.PayloadLimitKilograms.HasValue ? FormatUiNumber(originalAirframe.PayloadLimitKilograms.Value, "0.0") : "Off",
                newAirframe.PayloadLimitKilograms.HasValue ? FormatUiNumber(newAirframe.PayloadLimitKilograms.Value, "0.0") : "Off");
        }
    }
}
