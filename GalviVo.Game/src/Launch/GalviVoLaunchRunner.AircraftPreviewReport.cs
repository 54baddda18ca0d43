/*
 * Draws the aircraft designer's live preview report with Unity IMGUI: headline KPIs, engine
 * output, picture choice, weight, cost and reliability metrics, and market category qualification
 * for the previewed aircraft. DrawAirframeReport rebuilds the preview on every draw call. It stops
 * early on a preview error or a null preview, and everything after that reads the shared
 * _aircraftPreview. Comparison helpers lay out rows that put two aircraft side by side, or a
 * category profile beside the current aircraft, and they collapse a range to one value when its
 * ends match. Picture options load lazily from Resources into a kept list, and the selected id is
 * normalized to a loaded id before the selector draws.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Production;
using GalviVo.Core.Research;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Emits one version-comparison row per metric in a fixed order: the original aircraft's
        /// value goes in the first value column and the new aircraft's in the second. Speeds are
        /// converted from m/s to km/h. The per-altitude speed rows are generated from both
        /// aircraft's performance curves, so their number varies with the data.
        /// </summary>
        private void DrawTypePerformanceComparisonRows(Aircraft originalAircraft, Aircraft newAircraft)
{
    DrawVersionComparisonRow(
        "Construction Standard",
        originalAircraft.FamilyDefinition.ConstructionStandard.ToString(),
        newAircraft.FamilyDefinition.ConstructionStandard.ToString());
    DrawVersionComparisonRow(
        "Navigation Equipment",
        originalAircraft.TypeDefinition.NavigationEquipment.ToString(),
        newAircraft.TypeDefinition.NavigationEquipment.ToString());
    DrawVersionComparisonRow(
        "Role Module",
        FormatAircraftRoleModule(originalAircraft),
        FormatAircraftRoleModule(newAircraft));

    // Builds the row altitudes as the union of both aircraft's MaxSpeedByAltitude altitudes,
    // deduplicated by exact value and sorted ascending. For example, original points at 0 and 3000
    // and new points at 0 and 5000 give rows for 0m, 3000m and 5000m. The 3000m row then shows N/A
    // for the new aircraft, because it has no point within 0.1 m of 3000.
    foreach (double altitudeMeters in Enumerable.Select(
                 Enumerable.Distinct(
                     Enumerable.Concat(
                         Enumerable.Select(originalAircraft.Performance.MaxSpeedByAltitude, entry => entry.AltitudeMeters),
                         Enumerable.Select(newAircraft.Performance.MaxSpeedByAltitude, entry => entry.AltitudeMeters))),
                 value => value)
             .OrderBy(value => value)
             .ToArray())
    {
        string altitudeLabel = FormatUiNumber(altitudeMeters, "0") + "m";
        // The lookup matches within 0.1 m, while Distinct above is exact. Altitudes of 3000 and
        // 3000.05 therefore make two rows, and each aircraft's matching point shows in both.
        bool hasOriginalSpeed = TryGetAircraftMaxSpeedAtAltitude(originalAircraft, altitudeMeters, out double originalSpeedMetersPerSecond);
        bool hasNewSpeed = TryGetAircraftMaxSpeedAtAltitude(newAircraft, altitudeMeters, out double newSpeedMetersPerSecond);
        // Multiplying by 3.6 converts m/s to km/h; 100 m/s shows as 360.0. A missing point shows
        // N/A instead of 0.
        DrawVersionComparisonRow(
            "Max Speed @ " + altitudeLabel + " (km/h)",
            hasOriginalSpeed ? FormatUiNumber(originalSpeedMetersPerSecond * 3.6d, "0.0") : "N/A",
            hasNewSpeed ? FormatUiNumber(newSpeedMetersPerSecond * 3.6d, "0.0") : "N/A");
    }

    double originalEngineOutputAtSeaLevel = ResolveEngineOutputAtSeaLevel(originalAircraft.Engine);
    double newEngineOutputAtSeaLevel = ResolveEngineOutputAtSeaLevel(newAircraft.Engine);
    // Clamping to at least 1 makes the total row show the single-engine output even for an
    // airframe whose EngineCount is zero or negative, and the row then reads "(1x)".
    int originalEngineCount = Math.Max(originalAircraft.Airframe.Parameters.EngineCount, 1);
    int newEngineCount = Math.Max(newAircraft.Airframe.Parameters.EngineCount, 1);
    // Each side keeps its own unit. Any output kind other than PowerKilowatts is labelled N.
    string originalUnit = originalAircraft.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts ? "kW" : "N";
    string newUnit = newAircraft.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts ? "kW" : "N";
    // The shared row label is "Power" only when both engines report kilowatts and "Thrust" only
    // when both report newtons. A mixed pair falls back to the neutral "Output", and the per-side
    // units still show the difference.
    string outputLabel = originalAircraft.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
        && newAircraft.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts
        ? "Power"
        : originalAircraft.Engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons
            && newAircraft.Engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons
                ? "Thrust"
                : "Output";

    DrawVersionComparisonRow(
        "Engine " + outputLabel + " @0m",
        FormatUiNumber(originalEngineOutputAtSeaLevel, "0.0") + " " + originalUnit,
        FormatUiNumber(newEngineOutputAtSeaLevel, "0.0") + " " + newUnit);
    DrawVersionComparisonRow(
        "Total " + outputLabel + " @0m",
        FormatUiNumber(originalEngineOutputAtSeaLevel * originalEngineCount, "0.0") + " " + originalUnit + " (" + FormatUiInteger(originalEngineCount) + "x)",
        FormatUiNumber(newEngineOutputAtSeaLevel * newEngineCount, "0.0") + " " + newUnit + " (" + FormatUiInteger(newEngineCount) + "x)");
    DrawVersionComparisonRow(
        "Range (km)",
        FormatUiNumber(originalAircraft.Performance.RangeKilometers, "0.0"),
        FormatUiNumber(newAircraft.Performance.RangeKilometers, "0.0"));
    // Certified range comes from AircraftNavigationRangePolicy using the type's navigation
    // equipment and the raw performance range, so it can differ from the "Range (km)" row above.
    DrawVersionComparisonRow(
        "Certified Range (km)",
        FormatUiNumber(AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(originalAircraft.TypeDefinition.NavigationEquipment, originalAircraft.Performance.RangeKilometers), "0.0"),
        FormatUiNumber(AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(newAircraft.TypeDefinition.NavigationEquipment, newAircraft.Performance.RangeKilometers), "0.0"));
    DrawVersionComparisonRow(
        "Optimal Cruise Speed (km/h)",
        FormatUiNumber(originalAircraft.Performance.OptimalCruiseSpeedMetersPerSecond * 3.6d, "0.0"),
        FormatUiNumber(newAircraft.Performance.OptimalCruiseSpeedMetersPerSecond * 3.6d, "0.0"));
    DrawVersionComparisonRow(
        "Cruise Fuel Burn Avg (kg/h)",
        FormatUiNumber(originalAircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour, "0.0"),
        FormatUiNumber(newAircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour, "0.0"));
    DrawVersionComparisonRow(
        "Useful Weight (kg)",
        FormatUiNumber(originalAircraft.Performance.PayloadCapacity.Kilograms, "0.0"),
        FormatUiNumber(newAircraft.Performance.PayloadCapacity.Kilograms, "0.0"));
    DrawVersionComparisonRow(
        "Passengers",
        originalAircraft.TypeDefinition.HasPassengerCabin ? FormatUiInteger(originalAircraft.Performance.PassengerCapacity) : "No passenger cabin",
        newAircraft.TypeDefinition.HasPassengerCabin ? FormatUiInteger(newAircraft.Performance.PassengerCapacity) : "No passenger cabin");
    DrawVersionComparisonRow(
        "Maximum Takeoff Weight (kg)",
        FormatUiNumber(originalAircraft.Performance.MaximumTakeoffWeightKilograms, "0.0"),
        FormatUiNumber(newAircraft.Performance.MaximumTakeoffWeightKilograms, "0.0"));
    DrawVersionComparisonRow(
        "Empty Aircraft Weight (kg)",
        FormatUiNumber(originalAircraft.Performance.EmptyAircraftWeightKilograms, "0.0"),
        FormatUiNumber(newAircraft.Performance.EmptyAircraftWeightKilograms, "0.0"));
    DrawVersionComparisonRow(
        "Aircraft Weight With Fuel (kg)",
        FormatUiNumber(originalAircraft.Performance.AircraftWeightWithFuelKilograms, "0.0"),
        FormatUiNumber(newAircraft.Performance.AircraftWeightWithFuelKilograms, "0.0"));
    // Reliability passes through ResolveEffectiveAircraftReliability before display, the same as
    // in the designer report, so both screens show the same figure.
    DrawVersionComparisonRow(
        "Overall Reliability",
        FormatUiNumber(ResolveEffectiveAircraftReliability(originalAircraft.Performance.OverallReliability), "0.000"),
        FormatUiNumber(ResolveEffectiveAircraftReliability(newAircraft.Performance.OverallReliability), "0.000"));
    DrawVersionComparisonRow(
        "Drag Coefficient (Cd)",
        FormatUiNumber(originalAircraft.Airframe.Performance.DragCoefficient, "0.000"),
        FormatUiNumber(newAircraft.Airframe.Performance.DragCoefficient, "0.000"));
    DrawVersionComparisonRow(
        "Maneuverability",
        FormatUiNumber(originalAircraft.Airframe.Performance.Maneuverability, "0.0"),
        FormatUiNumber(newAircraft.Airframe.Performance.Maneuverability, "0.0"));
    // Runway length is looked up from the airframe's runway type, not stored on the performance
    // report.
    DrawVersionComparisonRow(
        "Runway Length (m)",
        FormatUiNumber(GetRunwayLengthMeters(originalAircraft.Airframe.Parameters.RunwayType), "0"),
        FormatUiNumber(GetRunwayLengthMeters(newAircraft.Airframe.Parameters.RunwayType), "0"));
    DrawVersionComparisonRow(
        "Production Cost",
        FormatUiNumber(originalAircraft.Performance.CompleteProductionCost, "0"),
        FormatUiNumber(newAircraft.Performance.CompleteProductionCost, "0"));
    DrawVersionComparisonRow(
        "Production MD",
        FormatUiNumber(originalAircraft.Performance.TotalProductionManDays, "0.0"),
        FormatUiNumber(newAircraft.Performance.TotalProductionManDays, "0.0"));
}

/// <summary>
/// Derives the role module from the type's four equipment flags (passenger, cargo, special, combat)
/// through ResolveRoleModuleSelection and returns its ToString text for a comparison cell.
/// </summary>
private static string FormatAircraftRoleModule(Aircraft aircraft)
    => ResolveRoleModuleSelection(
            aircraft.TypeDefinition.HasPassengerCabin,
            aircraft.TypeDefinition.HasCargoSpace,
            aircraft.TypeDefinition.HasSpecialEquipment,
            aircraft.TypeDefinition.HasCombatEquipment)
        .ToString();

/// <summary>
/// Shows the category profile's requirement or range beside the current aircraft's value for each
/// category criterion. The Qualification row comes from the compliance evaluator's result, not from
/// the displayed rows, so the rows are informational.
/// </summary>
private void DrawTypeCategoryComparisonRows(AircraftCategoryProfile profile, Aircraft currentAircraft)
{
    // Uses the highest max speed over all altitudes, converted to km/h. An empty curve shows
    // "N/A", because LINQ Max throws on an empty sequence.
    string currentMaximumPerformance = currentAircraft.Performance.MaxSpeedByAltitude.Count > 0
        ? FormatUiNumber(
            currentAircraft.Performance.MaxSpeedByAltitude.Max(point => point.MaxSpeedMetersPerSecond) * 3.6d,
            "0.0") + " km/h"
        : "N/A";
    double currentCertifiedRange = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(
        currentAircraft.TypeDefinition.NavigationEquipment,
        currentAircraft.Performance.RangeKilometers);
    AircraftRoleModuleSelection currentRoleModule = ResolveRoleModuleSelection(
        currentAircraft.TypeDefinition.HasPassengerCabin,
        currentAircraft.TypeDefinition.HasCargoSpace,
        currentAircraft.TypeDefinition.HasSpecialEquipment,
        currentAircraft.TypeDefinition.HasCombatEquipment);
    // The category's permitted runway lengths are listed joined by " / ", for example "800 /
    // 1200". They are not collapsed into a range like the other rows.
    double[] allowedRunways = ContractBalance.ResolveAllowedRunwayLengthMeters(profile.Category);
    // Evaluated once per draw; its IsCompliant flag alone decides QUALIFIES or DOES NOT QUALIFY.
    CategoryComplianceResult complianceResult = _categoryComplianceEvaluator.Evaluate(currentAircraft, profile);

    DrawReferenceComparisonRow("Category", "Requirement", profile.DisplayName, "Current", FormatQualifiedCategorySummary(currentAircraft));
    DrawReferenceComparisonRow("Qualification", "Requirement", "All category requirements", "Current", complianceResult.IsCompliant ? "QUALIFIES" : "DOES NOT QUALIFY");
    DrawReferenceComparisonRow("Construction Standard", "Requirement", AircraftCategoryRequirementBalance.GetConstructionDescription(profile.Category), "Current", currentAircraft.FamilyDefinition.ConstructionStandard.ToString());
    DrawReferenceComparisonRow("Role Module", "Requirement", AircraftCategoryRequirementBalance.GetRoleDescription(profile.Category), "Current", currentRoleModule.ToString());
    DrawReferenceComparisonRow("Crew Members", "Category", FormatComparisonRange(profile.MinCrew, profile.MaxCrew), "Current", FormatUiInteger(currentAircraft.Airframe.Parameters.CrewCount));
    // The current side shows Performance.TotalWeight, not the maximum takeoff weight, against the
    // category's maximum-weight range.
    DrawReferenceComparisonRow("Maximum Weight (kg)", "Category", FormatComparisonRange(profile.MinMaximumWeightKilograms, profile.MaxMaximumWeightKilograms, "0.0"), "Current", FormatUiNumber(currentAircraft.Performance.TotalWeight.Kilograms, "0.0"));
    DrawReferenceComparisonRow("Max Speed (km/h)", "Category", FormatComparisonRange(profile.MinRequiredSpeedKilometersPerHour, profile.MaxRequiredSpeedKilometersPerHour, "0.0"), "Current", currentMaximumPerformance);
    DrawReferenceComparisonRow("Certified Range (km)", "Category", FormatComparisonRange(profile.MinRequiredRangeKilometers, profile.MaxRequiredRangeKilometers, "0.0"), "Current", FormatUiNumber(currentCertifiedRange, "0.0"));
    DrawReferenceComparisonRow("Useful Weight (kg)", "Category", FormatComparisonRange(profile.MinRequiredPayloadKilograms, profile.MaxRequiredPayloadKilograms, "0.0"), "Current", FormatUiNumber(currentAircraft.Performance.PayloadCapacity.Kilograms, "0.0"));
    DrawReferenceComparisonRow("Maneuverability", "Category", FormatComparisonRange(profile.MinRequiredManeuverability, profile.MaxRequiredManeuverability, "0.0"), "Current", FormatUiNumber(currentAircraft.Airframe.Performance.Maneuverability, "0.0"));
    DrawReferenceComparisonRow("Runway Length (m)", "Category", string.Join(" / ", allowedRunways.Select(value => FormatUiNumber(value, "0"))), "Current", FormatUiNumber(GetRunwayLengthMeters(currentAircraft.Airframe.Parameters.RunwayType), "0"));

    // The passenger row appears only for profiles with a passenger requirement. The capacities are
    // obtained with the same 250 kg figure that the designer report shows in its passenger label.
    if (profile.HasPassengerCapacityRequirement)
    {
        DrawReferenceComparisonRow(
            "Passengers",
            "Category",
            FormatComparisonRange(profile.GetMinimumPassengerCapacity(250d), profile.GetMaximumPassengerCapacity(250d)),
            "Current",
            currentAircraft.TypeDefinition.HasPassengerCabin ? FormatUiInteger(currentAircraft.Performance.PassengerCapacity) : "No passenger cabin");
    }
}

/// <summary>
/// Lays out one boxed row of three labels. The first two have fixed widths of 220 and 320 pixels,
/// so rows line up as columns, and the current value takes the remaining width. Begin/EndHorizontal
/// must stay paired, or IMGUI layout breaks for the rest of the frame.
/// </summary>
private static void DrawReferenceComparisonRow(
    string label,
    string referenceLabel,
    string referenceValue,
    string currentLabel,
    string currentValue)
{
    GUILayout.BeginHorizontal(GUI.skin.box);
    GUILayout.Label(label, GUILayout.Width(220f));
    GUILayout.Label(referenceLabel + ": " + referenceValue, GUILayout.Width(320f));
    GUILayout.Label(currentLabel + ": " + currentValue);
    GUILayout.EndHorizontal();
}

/// <summary>
/// Integer ranges collapse when both ends are equal: (2, 2) gives "2" and (1, 3) gives "1 - 3".
/// </summary>
private static string FormatComparisonRange(int minimum, int maximum)
    => minimum == maximum
        ? FormatUiInteger(minimum)
        : FormatUiInteger(minimum) + " - " + FormatUiInteger(maximum);

/// <summary>
/// Double ranges collapse when the ends are within 0.000001, so floating noise does not print a
/// range like "500.0 - 500.0". Both ends use the same format string.
/// </summary>
private static string FormatComparisonRange(double minimum, double maximum, string format)
    => Math.Abs(maximum - minimum) <= 0.000001d
        ? FormatUiNumber(minimum, format)
        : FormatUiNumber(minimum, format) + " - " + FormatUiNumber(maximum, format);

/// <summary>
/// Linear scan that returns the first curve point whose altitude is within 0.1 m of the request.
/// When nothing matches it returns false and sets the speed to 0, so callers must check the result
/// before using the speed.
/// </summary>
private static bool TryGetAircraftMaxSpeedAtAltitude(Aircraft aircraft, double altitudeMeters, out double speedMetersPerSecond)
{
    IReadOnlyList<AircraftPerformancePoint> points = aircraft.Performance.MaxSpeedByAltitude;
    for (int index = 0; index < points.Count; index++)
    {
        AircraftPerformancePoint point = points[index];
        if (Math.Abs(point.AltitudeMeters - altitudeMeters) <= 0.1d)
        {
            speedMetersPerSecond = point.MaxSpeedMetersPerSecond;
            return true;
        }
    }

    speedMetersPerSecond = 0d;
    return false;
}

/// <summary>
/// Starts from a clone of _baseAirframeParameters and overlays the type editor's current field
/// values, so the comparison reflects the in-progress type settings. Fields not assigned here keep
/// the base values.
/// </summary>
private AirframeParameters BuildCurrentTypeAirframeParametersForComparison()
{
    AirframeParameters parameters = _baseAirframeParameters.Clone();
    parameters.CrewCount = _typeCrewCount;
    // Wing area goes through ClampTypeWingArea, so an out-of-range editor value is not passed
    // through unchanged.
    parameters.WingAreaSquareMeters = ClampTypeWingArea(_typeWingAreaSquareMeters);
    parameters.TailType = _typeTailType;
    parameters.FlapType = _typeFlapType;
    parameters.HasLeadingEdgeFlaps = _typeHasLeadingEdgeFlaps;
    parameters.HasBackupSystems = _typeHasBackupSystems;
    parameters.LandingGearType = _typeLandingGearType;
    parameters.RunwayType = _typeRunwayType;
    parameters.EngineCowling = _typeCowling;
    parameters.AerodynamicCleanlinessPercent = _typeAerodynamicCleanlinessPercent;
    parameters.FuelAmountLiters = _typeFuelLiters;
    // When the payload limit is enabled, it is clamped to the Type payload limit bounds. When it
    // is disabled, null is stored, meaning the parameters carry no payload limit.
    parameters.PayloadLimitKilograms = _typePayloadLimitEnabled
        ? Math.Clamp(_typePayloadLimitKilograms, TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms)
        : (double?)null;
    return parameters;
}

        private void DrawAirframeReport()
        {
            // Stage 0 of the designer is labelled as a family preview. Every other stage is
            // labelled as live type performance.
            DrawModernSectionHeader(
                _modernAirframeDesignerStage == 0 ? "Family Preview" : "Live Aircraft Performance",
                _modernAirframeDesignerStage == 0
                    ? "The preview shows how the shared architecture carries into an aircraft type."
                    : "Every type-level change is evaluated immediately.");
            // The preview is rebuilt on every draw so edits show immediately. A non-blank error is
            // drawn, and the method returns before any possibly stale preview data is shown.
            RebuildAircraftPreview();
            if (!string.IsNullOrWhiteSpace(_aircraftPreviewError))
            {
                DrawError(_aircraftPreviewError);
                return;
            }

            if (_aircraftPreview == null)
            {
                GUILayout.Label("No preview available.");
                return;
            }

            AircraftPerformanceReport performance = _aircraftPreview.Performance;
            AirframePerformanceReport airframePerformance = _aircraftPreview.Airframe.Performance;
            // An empty speed curve shows 0 km/h in the KPI tile, whereas the category comparison
            // shows N/A in the same case.
            double maximumSpeedKilometersPerHour = performance.MaxSpeedByAltitude.Count == 0
                ? 0d
                : performance.MaxSpeedByAltitude.Max(point => point.MaxSpeedMetersPerSecond) * 3.6d;
            double certifiedRangeKilometers = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(
                _aircraftPreview.TypeDefinition.NavigationEquipment,
                performance.RangeKilometers);

            // Six KPI tiles are passed to the grid with 3 as its first argument. Reliability is
            // shown as a percentage, so 0.985 becomes "98.5%", while the metric row further down
            // keeps the 0-1 value with three decimals.
            DrawModernKpiGrid(
                3,
                new ModernKpiItem(
                    "MAX SPEED",
                    FormatUiNumber(maximumSpeedKilometersPerHour, "0") + " km/h",
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.Speed),
                new ModernKpiItem(
                    "CERTIFIED RANGE",
                    FormatUiNumber(certifiedRangeKilometers, "0") + " km",
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.Range),
                new ModernKpiItem(
                    "PAYLOAD",
                    FormatUiNumber(performance.PayloadCapacity.Kilograms, "0") + " kg",
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.Payload),
                new ModernKpiItem(
                    "RELIABILITY",
                    FormatUiNumber(ResolveEffectiveAircraftReliability(performance.OverallReliability) * 100d, "0.0") + "%",
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.Reliability),
                new ModernKpiItem(
                    "COMPLETE COST",
                    FormatCurrency(performance.CompleteProductionCost),
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.CompleteCost),
                new ModernKpiItem(
                    "MANEUVERABILITY",
                    FormatUiNumber(airframePerformance.Maneuverability, "0.0"),
                    null,
                    ModernUiTone.Neutral,
                    ModernKpiIcon.Maneuverability));
            GUILayout.Label("Family: " + _aircraftPreview.FamilyDefinition.DisplayName);
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label("Qualified Categories", GUILayout.Width(220f));
            GUILayout.Label(FormatQualifiedCategorySummary(_aircraftPreview));
            // The compare button toggles compare mode. The compare controls are drawn directly
            // under this row only while it is enabled.
            if (DrawModernSecondaryButton(_typeCompareEnabled ? "Stop Compare" : "Compare", GUILayout.Width(150f), GUILayout.Height(28f)))
            {
                ToggleTypeCompareMode();
            }

            GUILayout.EndHorizontal();
            if (_typeCompareEnabled)
            {
                DrawTypeCompareControls();
            }

            GUILayout.Label("Type: " + _aircraftPreview.TypeDefinition.DisplayName);
            GUILayout.Label("Engine: " + _aircraftPreview.Engine.Definition.DisplayName + " x" + FormatUiInteger(_aircraftPreview.Airframe.Parameters.EngineCount));
            double engineOutputAtSeaLevel = ResolveEngineOutputAtSeaLevel(_aircraftPreview.Engine);
            // The total uses the same clamp to at least one engine as the comparison rows. The
            // text shows per-engine/total, for example "300/600 kW" for two engines.
            double totalEngineOutputAtSeaLevel = engineOutputAtSeaLevel * Math.Max(_aircraftPreview.Airframe.Parameters.EngineCount, 1);
            string engineOutputAtSeaLevelText = FormatUiCompactNumber(engineOutputAtSeaLevel, "0");
            string totalEngineOutputAtSeaLevelText = FormatUiCompactNumber(totalEngineOutputAtSeaLevel, "0");
            // Only PowerKilowatts gets the power label. Every other output kind is shown as thrust
            // in newtons.
            if (_aircraftPreview.Engine.Performance.OutputKind == EngineOutputKind.PowerKilowatts)
            {
                DrawParameterValueRow(
                    "Engine Power @0m (kW)",
                    engineOutputAtSeaLevelText + "/" + totalEngineOutputAtSeaLevelText + " kW",
                    BuildAircraftEngineOutputTooltip(
                        _aircraftPreview,
                        engineOutputAtSeaLevel,
                        totalEngineOutputAtSeaLevel));
            }
            else
            {
                DrawParameterValueRow(
                    "Engine Thrust @0m (N)",
                    engineOutputAtSeaLevelText + "/" + totalEngineOutputAtSeaLevelText + " N",
                    BuildAircraftEngineOutputTooltip(
                        _aircraftPreview,
                        engineOutputAtSeaLevel,
                        totalEngineOutputAtSeaLevel));
            }

            DrawModernSectionHeader(
                "Aircraft Picture",
                "Choose the catalogue picture saved with this aircraft.");
            // Loads picture options on first use, then replaces a stale or empty selection with a
            // loaded id, or an empty string when none exist, before anything indexes the list.
            EnsureAircraftPictureOptionsLoaded();
            _selectedAircraftPictureId = ResolveValidAircraftPictureId(_selectedAircraftPictureId);

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(320f));
            GUILayout.Label("Picture For This Aircraft");
            // With no pictures loaded, only the error message is drawn and the selector controls
            // are skipped, so no code indexes the empty list.
            if (_aircraftPictureOptions.Count == 0)
            {
                DrawError("No aircraft pictures found in Resources/WT04/AircraftPictures.");
            }
            else
            {
                TryDrawAircraftPictureById(_selectedAircraftPictureId, 250f, 160f);
                int currentIndex = ResolveAircraftPictureOptionIndex(_selectedAircraftPictureId);
                // The slider is 1-based for display and converted back to a 0-based index, then
                // clamped. With 3 options, a slider value of 2 selects index 1.
                currentIndex = Mathf.Clamp(
                    DrawIntSlider("Picture Number", currentIndex + 1, 1, _aircraftPictureOptions.Count, null, true) - 1,
                    0,
                    _aircraftPictureOptions.Count - 1);
                _selectedAircraftPictureId = _aircraftPictureOptions[currentIndex].Id;
                GUILayout.Label("Selected ID: " + _aircraftPictureOptions[currentIndex].DisplayName);
                GUILayout.BeginHorizontal();
                // Previous is disabled at the first picture and Next at the last. A button press
                // is applied after the slider value, so in that frame the button's change wins.
                GUI.enabled = currentIndex > 0;
                if (GUILayout.Button("Previous", GUILayout.Height(24f)))
                {
                    currentIndex = Mathf.Max(0, currentIndex - 1);
                    _selectedAircraftPictureId = _aircraftPictureOptions[currentIndex].Id;
                }

                GUI.enabled = currentIndex < _aircraftPictureOptions.Count - 1;
                if (GUILayout.Button("Next", GUILayout.Height(24f)))
                {
                    currentIndex = Mathf.Min(_aircraftPictureOptions.Count - 1, currentIndex + 1);
                    _selectedAircraftPictureId = _aircraftPictureOptions[currentIndex].Id;
                }

                // GUI.enabled is global IMGUI state. It must be reset here, or every control drawn
                // later in the frame would stay disabled when the last picture is selected.
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            // Each metric row carries a tooltip built from the preview, explaining how the value
            // was derived.
            DrawParameterValueRow(
                "Speed",
                FormatSpeedByAltitudeSummary(performance.MaxSpeedByAltitude),
                BuildAircraftSpeedTooltip(_aircraftPreview));
            DrawParameterValueRow(
                "Certified Range (km)",
                FormatCertifiedRangeSummary(_aircraftPreview.TypeDefinition.NavigationEquipment, performance.RangeKilometers),
                BuildAircraftCertifiedRangeTooltip(_aircraftPreview));
            DrawMetric(
                "Cruise Fuel Burn Avg (kg/h)",
                performance.AverageCruiseFuelBurnKilogramsPerHour,
                "0.0",
                BuildAircraftCruiseFuelTooltip(_aircraftPreview));

            DrawLifecyclePreview();
            // The payload limit row is shown only when the airframe has a limit set; a null value
            // means no limit.
            if (_aircraftPreview.Airframe.Parameters.PayloadLimitKilograms.HasValue)
            {
                DrawMetric(
                    "Payload Limit (kg)",
                    _aircraftPreview.Airframe.Parameters.PayloadLimitKilograms.Value,
                    "0.0",
                    BuildAircraftPayloadLimitTooltip(_aircraftPreview));
            }
            DrawMetric(
                "Useful Weight (kg)",
                performance.PayloadCapacity.Kilograms,
                "0.0",
                BuildAircraftUsefulWeightTooltip(_aircraftPreview));
            DrawMetric(
                "Maximum Takeoff Weight (kg)",
                performance.MaximumTakeoffWeightKilograms,
                "0.0",
                BuildAircraftMaximumTakeoffWeightTooltip(_aircraftPreview));
            DrawMetric(
                "Aircraft Weight With Fuel (kg)",
                performance.AircraftWeightWithFuelKilograms,
                "0.0",
                BuildAircraftWetWeightTooltip(_aircraftPreview));
            DrawMetric(
                "Empty Aircraft Weight (kg)",
                performance.EmptyAircraftWeightKilograms,
                "0.0",
                BuildAircraftEmptyWeightTooltip(_aircraftPreview));
            if (_aircraftPreview.TypeDefinition.HasPassengerCabin)
            {
                // The label states the 250 kg figure used to derive passenger capacity from
                // payload. The row is omitted for types without a passenger cabin.
                DrawMetric(
                    "Passengers (Payload/" + FormatUiNumber(250d, "0") + "kg)",
                    performance.PassengerCapacity,
                    "0",
                    BuildAircraftPassengerTooltip(_aircraftPreview));
            }
            DrawMetric(
                "Overall Reliability",
                ResolveEffectiveAircraftReliability(performance.OverallReliability),
                "0.000",
                BuildAircraftReliabilityTooltip(_aircraftPreview));
            DrawMetric(
                "Maneuverability",
                airframePerformance.Maneuverability,
                "0.0",
                BuildAircraftManeuverabilityTooltip(_aircraftPreview));
            DrawMetric(
                "Production Parts",
                performance.TotalProductionCost,
                "0",
                BuildAircraftProductionPartsTooltip(_aircraftPreview));
            DrawMetric(
                "Complete Production Cost",
                performance.CompleteProductionCost,
                "0",
                BuildAircraftCompleteCostTooltip(_aircraftPreview));
            DrawMetric(
                "Production MD",
                performance.TotalProductionManDays,
                "0.0",
                BuildAircraftProductionManDaysTooltip(_aircraftPreview));
            // Engineering time depends on the active type version's discount baseline year, so the
            // same preview can show different months for different version contexts. The resulting
            // value feeds both the metric and its tooltip.
            int designerEngineeringTimeMonths = ResolveTypeResearchTimeMonthsForDesignerPreview(
                _aircraftPreview,
                ResolveActiveTypeVersionDiscountBaselineYear());
            DrawMetric(
                "Engineering Time (months)",
                designerEngineeringTimeMonths,
                "0",
                BuildAircraftEngineeringTimeTooltip(_aircraftPreview, designerEngineeringTimeMonths));
            // Wood/fabric airframes get a warning above 15000 kg of total weight. The warning is
            // display-only and does not stop the report or the preview.
            if (_aircraftPreview.Airframe.Parameters.MaterialType == MaterialType.WoodFabric)
            {
                if (performance.TotalWeight.Kilograms > 15000d)
                {
                    DrawError("WARNING: Wood/Fabric aircraft exceeded weight limit (" + FormatUiNumber(performance.TotalWeight.Kilograms, "0.0") + " kg > " + FormatUiNumber(15000d, "0.0") + " kg)");
                }
            }

            DrawSection("Market Category Qualification (M3)");
            GUILayout.Label($"Construction Standard: {_aircraftPreview.FamilyDefinition.ConstructionStandard}");
            GUILayout.Label(
                $"Modules: nav {_aircraftPreview.TypeDefinition.NavigationEquipment}, " +
                $"passenger {FormatBool(_aircraftPreview.TypeDefinition.HasPassengerCabin)}, " +
                $"cargo {FormatBool(_aircraftPreview.TypeDefinition.HasCargoSpace)}, " +
                $"special {FormatBool(_aircraftPreview.TypeDefinition.HasSpecialEquipment)}, " +
                $"combat {FormatBool(_aircraftPreview.TypeDefinition.HasCombatEquipment)}, " +
                $"weapon payload {FormatUiNumber(_aircraftPreview.TypeDefinition.WeaponPayloadKilograms, "0")} kg");
            DrawQualifiedCategorySummary(_aircraftPreview);
            // The right-panel type comparison is drawn last, after all of the preview's own rows.
            DrawTypeComparisonOnRightPanel();
        }

        /// <summary>
        /// Pictures are the numbered textures aircraft_01, aircraft_02, ... under
        /// AircraftPicturesResourcePath, loaded until the first missing number. Once loaded the list
        /// is kept.
        /// </summary>
        private void EnsureAircraftPictureOptionsLoaded()
        {
            // The list is loaded only while it is empty. When no pictures exist, the scan is
            // retried on every call.
            if (_aircraftPictureOptions.Count > 0)
            {
                return;
            }

            // Numbers count up with no upper bound until the first missing texture. A gap stops
            // loading, so if aircraft_03 is missing, aircraft_04 and later are never loaded. The
            // "00" format pads to two digits (1 gives "01"), and 100 gives "100".
            for (int number = 1; ; number++)
            {
                string id = "aircraft_" + number.ToString("00");
                Texture2D texture = Resources.Load<Texture2D>(AircraftPicturesResourcePath + "/" + id);
                if (texture == null)
                {
                    return;
                }

                // The id doubles as the display name, which is why the selector's "Selected ID"
                // label shows the resource name.
                _aircraftPictureOptions.Add(new AircraftPictureOption(id, id, texture));
            }
        }

        /// <summary>
        /// An unknown id gives the first option, so the picture selector always has a position.
        /// </summary>
        private int ResolveAircraftPictureOptionIndex(string pictureId)
        {
            // FindIndex returns -1 for an unknown id, and Math.Max turns that into 0. An empty
            // list also gives 0, so callers must check Count before indexing.
            return Math.Max(0, _aircraftPictureOptions.FindIndex(option => option.Id == pictureId));
        }

        /// <summary>
        /// Keeps a known id; anything else becomes the first picture, or empty when none is loaded.
        /// </summary>
        private string ResolveValidAircraftPictureId(string pictureId)
        {
            // Loading first means a previously saved id is validated against the actual resources,
            // not against an empty list.
            EnsureAircraftPictureOptionsLoaded();
            if (_aircraftPictureOptions.Any(option => option.Id == pictureId))
            {
                return pictureId;
            }

            return _aircraftPictureOptions.Count > 0 ? _aircraftPictureOptions[0].Id : string.Empty;
        }

        /// <summary>
        /// Draws the picture scaled into the given box; an unknown id or a missing texture draws
        /// nothing and returns false.
        /// </summary>
        private bool TryDrawAircraftPictureById(string pictureId, float width, float height)
        {
            Texture2D texture = _aircraftPictureOptions.FirstOrDefault(option => option.Id == pictureId).Texture;
            if (texture == null)
            {
                return false;
            }

            // Reserves a fixed-size layout rectangle. ScaleToFit keeps the texture's aspect ratio
            // inside it, and alpha blending is on.
            Rect rect = GUILayoutUtility.GetRect(width, height, GUILayout.Width(width), GUILayout.Height(height));
            GUI.DrawTexture(rect, texture, ScaleMode.ScaleToFit, true);
            return true;
        }

        private bool TryDrawAircraftPictureByDesignId(string designId, float width, float height)
        {
            // Finds the saved design whose catalog item has the given design id and draws that
            // design's stored picture. The method returns false when no saved design matches, or
            // when the picture cannot be drawn.
            SavedAircraftDesign design = _savedAircraftDesigns.FirstOrDefault(item => item.CatalogItem.DesignId == designId);
            return design != null && TryDrawAircraftPictureById(design.AircraftPictureId, width, height);
        }
    }
}
