/*
 * Draws the immediate-mode GUI selectors for the launch runner's designer screens, and supplies
 * the defaults, normalizers, ID builders and text formatters they rely on. Each Draw...Selector
 * maps an enum onto a fixed option array and shows a GUILayout.SelectionGrid. It returns the
 * chosen enum, or falls back to a fixed default index when the current value is not in the array.
 * Engine choices are filtered by the current simulation year. The availability checks feed both
 * the jet turbine selector and TryResolveEngineDefinitionForType.
 * NormalizeEngineSelectionForCurrentDate then writes the resolved definition into the shared
 * selection fields and resyncs the family and type selectors from it. The static helpers build
 * default parameters, sanitized IDs, display names and engine tooltips.
 */
namespace GalviVo.Game.Launch
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;
    using GalviVo.Core.Aircraft;
    using GalviVo.Core.Airframes;
    using GalviVo.Core.Engines;
    using GalviVo.Core.Simulation;
    using GalviVo.Game.UI;

    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    #region Methods

    {
        /// <summary>
        /// Shows the runway choice as three buttons and returns the picked RunwayType. The tooltip
        /// is built from the incoming value, so it describes the runway selected before this
        /// frame's click.
        /// </summary>
        private RunwayType DrawRunwayTypeSelector(string label, RunwayType runwayType)
        {
            DrawModifierLabelWithTooltip(label, BuildRunwayTooltipDefinition(runwayType));

            var runwayOptions = new[]
            {
                RunwayType.Short,
                RunwayType.Medium,
                RunwayType.Long
            };
            // Labels must stay index-aligned with runwayOptions. Their lengths match
            // GetRunwayLengthMeters: 500, 1000 and 2000 m.
            var runwayLabels = new[] { "Short (500m)", "Medium (1000m)", "Long (2000m)" };
            var selectedIndex = Array.IndexOf(runwayOptions, runwayType);
            // A value outside the three options highlights Medium (index 1), which is also the
            // length GetRunwayLengthMeters falls back to.
            if (selectedIndex < 0) selectedIndex = 1;

            var newIndex = GUILayout.SelectionGrid(selectedIndex, runwayLabels, 3);
            // Clamping keeps the array lookup in range even if the grid reports an index outside
            // the three buttons.
            newIndex = Mathf.Clamp(newIndex, 0, runwayOptions.Length - 1);
            return runwayOptions[newIndex];
        }

        private EngineDesignerFamily DrawEngineFamilySelector(string label, EngineDesignerFamily currentFamily)
        {
            GUILayout.Label(label);
            var familyLabels = new[] { "Piston", "Jet" };
            // Any family other than Jet is shown as Piston (index 0), and the returned value is
            // derived only from the button index.
            var selectedIndex = currentFamily == EngineDesignerFamily.Jet ? 1 : 0;
            var newIndex = GUILayout.SelectionGrid(selectedIndex, familyLabels, 2);
            return newIndex == 1 ? EngineDesignerFamily.Jet : EngineDesignerFamily.Piston;
        }

        private AircraftAllowedEngineFamily DrawFamilyAllowedEngineSelector(string label, AircraftAllowedEngineFamily currentFamily)
        {
            GUILayout.Label(label);
            var familyLabels = new[] { "Propeller", "Jet" };
            // Same two-button mapping as the engine family selector. Every value except Jet,
            // including any wider "any" value, is shown and returned as Propeller.
            var selectedIndex = currentFamily == AircraftAllowedEngineFamily.Jet ? 1 : 0;
            var newIndex = GUILayout.SelectionGrid(selectedIndex, familyLabels, 2);
            return newIndex == 1 ? AircraftAllowedEngineFamily.Jet : AircraftAllowedEngineFamily.Propeller;
        }

        /// <summary>
        /// Only the three piston layouts are offered. A current type outside them, such as a jet
        /// type, highlights Radial (index 2).
        /// </summary>
        private static EngineType DrawPistonArrangementSelector(string label, EngineType currentType)
        {
            GUILayout.Label(label);
            var arrangementOptions = new[] { EngineType.Inline, EngineType.V, EngineType.Radial };
            var arrangementLabels = new[] { "Inline", "V", "Radial" };
            var selectedIndex = Array.IndexOf(arrangementOptions, currentType);
            if (selectedIndex < 0) selectedIndex = 2;

            var newIndex = GUILayout.SelectionGrid(selectedIndex, arrangementLabels, 3);
            newIndex = Mathf.Clamp(newIndex, 0, arrangementOptions.Length - 1);
            return arrangementOptions[newIndex];
        }

        /// <summary>
        /// Offers only the jet turbine types that have at least one definition available in the
        /// current year. When none are, it draws a notice and returns currentType unchanged, so the
        /// caller's selection is not overwritten.
        /// </summary>
        private EngineType DrawJetTurbineTypeSelector(string label, EngineType currentType)
        {
            GUILayout.Label(label);
            var availableTypes = GetAvailableJetTurbineTypesForCurrentDate();
            if (availableTypes.Length == 0)
            {
                GUILayout.Label("No jet turbine definitions are available in the current year.");
                return currentType;
            }

            var jetTypeLabels = new string[availableTypes.Length];
            for (var displayIndex = 0; displayIndex < availableTypes.Length; displayIndex++)
                jetTypeLabels[displayIndex] = availableTypes[displayIndex] == EngineType.Turbofan ? "Turbofan" : "Turbojet";

            var selectedIndex = Array.IndexOf(availableTypes, currentType);
            // If the current type is not available this year, the first available type is
            // highlighted. Returning it on the same frame switches the selection without a click.
            if (selectedIndex < 0) selectedIndex = 0;

            // Column count follows the option count, so a single available type draws one
            // full-width button instead of a half-empty row.
            var newIndex = GUILayout.SelectionGrid(selectedIndex, jetTypeLabels, Mathf.Min(2, availableTypes.Length));
            newIndex = Mathf.Clamp(newIndex, 0, availableTypes.Length - 1);
            return availableTypes[newIndex];
        }

        /// <summary>
        /// Returns Turbojet before Turbofan when both are available, so the selector order is
        /// stable. For example, when only turbofan definitions have reached the current year, the
        /// result is a one-element array holding Turbofan.
        /// </summary>
        private EngineType[] GetAvailableJetTurbineTypesForCurrentDate()
        {
            var hasTurbojet = IsEngineTypeAvailableForCurrentDate(EngineType.Turbojet);
            var hasTurbofan = IsEngineTypeAvailableForCurrentDate(EngineType.Turbofan);
            if (hasTurbojet && hasTurbofan)
                return new[] { EngineType.Turbojet, EngineType.Turbofan };
            if (hasTurbojet)
                return new[] { EngineType.Turbojet };
            if (hasTurbofan)
                return new[] { EngineType.Turbofan };
            return Array.Empty<EngineType>();
        }

        private BoostType DrawPistonBoostSelector(string label, BoostType currentBoost)
        {
            // As with the runway selector, the tooltip reflects the boost value passed in rather
            // than the newly clicked one.
            DrawModifierLabelWithTooltip(label, BuildBoostTooltipDefinition(currentBoost));

            var boostOptions = new[]
            {
                BoostType.None,
                BoostType.Supercharger,
                BoostType.Turbo
            };
            var boostLabels = new[] { "Atmospheric", "Supercharger", "Turbocharger" };
            var selectedIndex = Array.IndexOf(boostOptions, currentBoost);
            // A value not in the list falls back to None, shown as "Atmospheric".
            if (selectedIndex < 0) selectedIndex = 0;

            var newIndex = GUILayout.SelectionGrid(selectedIndex, boostLabels, 3);
            newIndex = Mathf.Clamp(newIndex, 0, boostOptions.Length - 1);
            return boostOptions[newIndex];
        }

        private PistonInjectionType DrawPistonInjectionSelector(string label, PistonInjectionType currentInjectionType)
        {
            DrawModifierLabelWithTooltip(label, BuildInjectionTooltipDefinition(currentInjectionType));

            var injectionOptions = new[]
            {
                PistonInjectionType.Carburetor,
                PistonInjectionType.DirectInjection
            };
            var injectionLabels = new[] { "Carburetor", "Direct Injection" };
            var selectedIndex = Array.IndexOf(injectionOptions, currentInjectionType);
            // An unknown injection type highlights Direct Injection (index 1). This matches the
            // default CreateDefaultEngineParameters gives every non-light-sport engine.
            if (selectedIndex < 0) selectedIndex = 1;

            var newIndex = GUILayout.SelectionGrid(selectedIndex, injectionLabels, 2);
            newIndex = Mathf.Clamp(newIndex, 0, injectionOptions.Length - 1);
            return injectionOptions[newIndex];
        }

        /// <summary>
        /// Picks an engine definition index for the requested type in two passes. The first keeps
        /// date-available definitions of exactly that type. If none match, the second widens to
        /// every date-available definition in the current designer family. The current
        /// _selectedEngineDefinitionIndex is kept when it is among the matches, otherwise the first
        /// match wins.
        /// </summary>
        private bool TryResolveEngineDefinitionForType(EngineType requestedType, out int selectedDefinitionIndex)
        {
            var matchingIndices = new List<int>();
            for (var index = 0; index < _engineDefinitions.Count; index++)
            {
                var definition = _engineDefinitions[index];
                if (definition.EngineType == requestedType && IsEngineDefinitionAvailableForCurrentDate(definition))
                    matchingIndices.Add(index);
            }

            // Fallback pass. For example, a Turbofan request in a year with only turbojet
            // definitions finds nothing in the first pass, then collects the turbojet indices here
            // when the designer family is Jet.
            if (matchingIndices.Count == 0)
            {
                for (var index = 0; index < _engineDefinitions.Count; index++)
                {
                    var definition = _engineDefinitions[index];
                    if (!IsEngineDefinitionAvailableForCurrentDate(definition))
                        continue;

                    var definitionType = definition.EngineType;
                    // The widening follows _engineDesignerFamily, not the family of requestedType.
                    // The two agree when called from NormalizeEngineSelectionForCurrentDate, which
                    // derives requestedType from that same field.
                    if (_engineDesignerFamily == EngineDesignerFamily.Piston && IsPistonFamily(definitionType))
                        matchingIndices.Add(index);
                    else if (_engineDesignerFamily == EngineDesignerFamily.Jet && IsJetFamily(definitionType))
                        matchingIndices.Add(index);
                }
            }

            if (matchingIndices.Count == 0)
            {
                // On failure the out value is 0. Callers must check the return value before using
                // it as a definition index.
                selectedDefinitionIndex = 0;
                return false;
            }

            // Keeping the existing index avoids jumping to another definition of the same type
            // when the user's choice is still valid.
            selectedDefinitionIndex = matchingIndices.Contains(_selectedEngineDefinitionIndex)
                ? _selectedEngineDefinitionIndex
                : matchingIndices[0];
            return true;
        }

        /// <summary>
        /// Re-resolves the selected engine after the simulation date or the designer selectors
        /// change. The requested type is the piston arrangement or the jet turbine type, depending
        /// on the active family.
        /// </summary>
        private void NormalizeEngineSelectionForCurrentDate()
        {
            var requestedType = _engineDesignerFamily == EngineDesignerFamily.Piston
                ? _selectedPistonArrangement
                : _selectedJetTurbineType;
            if (!TryResolveEngineDefinitionForType(requestedType, out var selectedDefinitionIndex))
                return;

            _selectedEngineDefinitionIndex = selectedDefinitionIndex;
            _engineDefinitionId = _engineDefinitions[_selectedEngineDefinitionIndex].Id;
            // The resolved definition may be a fallback of another type within the family.
            // Resyncing from its actual type makes the arrangement or turbine selector show what
            // was really chosen.
            SyncEngineSelectorsFromDefinition(_engineDefinitions[_selectedEngineDefinitionIndex].EngineType);
        }

        /// <summary>
        /// True when at least one definition of the given type is already available in the current
        /// year. It drives which jet turbine buttons are offered.
        /// </summary>
        private bool IsEngineTypeAvailableForCurrentDate(EngineType engineType)
        {
            foreach (var definition in _engineDefinitions)
            {
                if (definition.EngineType == engineType && IsEngineDefinitionAvailableForCurrentDate(definition))
                    return true;
            }

            return false;
        }

        private bool IsEngineDefinitionAvailableForCurrentDate(EngineDefinition definition)
        {
            // A definition becomes available in its AvailableFromYear and stays available
            // afterwards. Only the year is compared, so the month of _currentDate has no effect.
            return definition.AvailableFromYear <= _currentDate.Year;
        }

        /// <summary>
        /// Sets the family and the matching type selector from a definition's engine type. Only the
        /// selector of the active family is updated, and the other keeps its last value for when
        /// the user switches back.
        /// </summary>
        private void SyncEngineSelectorsFromDefinition(EngineType definitionType)
        {
            if (IsJetFamily(definitionType))
            {
                _engineDesignerFamily = EngineDesignerFamily.Jet;
                // IsJetFamily already limits this branch to Turbojet or Turbofan, so the
                // definition's own type is what gets stored.
                _selectedJetTurbineType = definitionType == EngineType.Turbojet || definitionType == EngineType.Turbofan
                    ? definitionType
                    : EngineType.Turbofan;
                return;
            }

            _engineDesignerFamily = EngineDesignerFamily.Piston;
            // Piston types other than the three arrangements, such as the generic Piston type, are
            // shown as Radial. This matches the fallback index of the arrangement selector.
            _selectedPistonArrangement = definitionType switch
            {
                EngineType.Inline => EngineType.Inline,
                EngineType.V => EngineType.V,
                EngineType.Radial => EngineType.Radial,
                _ => EngineType.Radial
            };
        }

        private static bool IsJetFamily(EngineType engineType)
        {
            return engineType == EngineType.Turbojet || engineType == EngineType.Turbofan;
        }

        private static bool IsPistonFamily(EngineType engineType)
        {
            // Everything that is not Turbojet or Turbofan counts as piston, including the generic
            // Piston type and any future non-jet value.
            return !IsJetFamily(engineType);
        }

        private static EnginePreviewKind GetEnginePreviewKind(EngineType engineType, double bypassRatio)
        {
            // The generic Piston type and any unlisted type preview as an inline piston.
            return engineType switch
            {
                EngineType.Inline => EnginePreviewKind.InlinePiston,
                EngineType.V => EnginePreviewKind.VPiston,
                EngineType.Radial => EnginePreviewKind.RadialPiston,
                EngineType.Piston => EnginePreviewKind.InlinePiston,
                EngineType.Turbofan => bypassRatio > 10d ? EnginePreviewKind.HighBypassTurbofan : EnginePreviewKind.LowBypassTurbofan,
                EngineType.Turbojet => EnginePreviewKind.Turbojet,
                _ => EnginePreviewKind.InlinePiston
            };
        }
        /// <summary>
        /// Copies the base airframe's settings into the per-type fields, so the type starts as a
        /// copy of its base before per-type edits. It also writes the normalized wing profile back
        /// into the base parameters, so base and type agree afterwards.
        /// </summary>
        private void SyncTypeAirframeFromBase()
        {
            _typePropellerPitch = _baseAirframeParameters.PropellerPitch;
            _typePropellerBladeCount = _baseAirframeParameters.PropellerBladeCount;
            _typeCrewCount = _baseAirframeParameters.CrewCount;
            _typeTailType = _baseAirframeParameters.TailType;
            _typeWingShape = _baseAirframeParameters.WingShape;
            _baseAirframeParameters.WingProfile = NormalizeFamilyWingProfile(_baseAirframeParameters.WingProfile);
            _typeWingProfile = _baseAirframeParameters.WingProfile;
            _typeWingAreaSquareMeters = _baseAirframeParameters.WingAreaSquareMeters;
            // A LeadingEdge base flap is split for the type: the flap type falls back
            // to Plain and the leading-edge part moves into the separate leading-edge flag on the
            // next assignment, so both values are needed to rebuild the base setting.
            _typeFlapType = _baseAirframeParameters.FlapType == FlapType.LeadingEdge
                ? FlapType.Plain
                : _baseAirframeParameters.FlapType;
            _typeHasLeadingEdgeFlaps = _baseAirframeParameters.HasLeadingEdgeFlaps || _baseAirframeParameters.FlapType == FlapType.LeadingEdge;
            _typeHasBackupSystems = _baseAirframeParameters.HasBackupSystems;
            _typeLandingGearType = _baseAirframeParameters.LandingGearType;
            _typeRunwayType = _baseAirframeParameters.RunwayType;
            _typeCowling = _baseAirframeParameters.EngineCowling;
            _typeAerodynamicCleanlinessPercent = _baseAirframeParameters.AerodynamicCleanlinessPercent;
            _typeFuelLiters = _baseAirframeParameters.FuelAmountLiters;
            _typePrecisionEngineeringLevel = _baseAirframeParameters.PrecisionEngineeringLevel;
            // A null base payload limit means no limit. Enabling is recorded separately from the
            // value, and the value is clamped into 0..TypePayloadLimitMaxKilograms (0 when
            // disabled).
            _typePayloadLimitEnabled = _baseAirframeParameters.PayloadLimitKilograms.HasValue;
            _typePayloadLimitKilograms = _typePayloadLimitEnabled
                ? Math.Clamp(_baseAirframeParameters.PayloadLimitKilograms!.Value, 0d, TypePayloadLimitMaxKilograms)
                : 0d;
            // Runs last so the category defaults are applied on top of the freshly copied type
            // values.
            ApplyCategoryDefaultsToCurrentRoleConfiguration(false);
        }

        /// <summary>
        /// Builds starting parameters for three profiles: jets, the light sport piston matched by
        /// its ID (case-insensitive), and every other piston. Fields that do not apply to the
        /// profile still get fixed values. For example, a piston engine gets a turbine diameter of
        /// 1.0 m and a jet gets a cylinder count of 12.
        /// </summary>
        private static EngineParameters CreateDefaultEngineParameters(EngineDefinition definition)
        {
            var isJet = definition.EngineType == EngineType.Turbojet || definition.EngineType == EngineType.Turbofan;
            var isLightSport = string.Equals(definition.Id, "eng.piston.sport", StringComparison.OrdinalIgnoreCase);
            return new EngineParameters
            {
                DisplacementLiters = isJet ? 6.0 : isLightSport ? 2.4 : 17.0,
                CylinderCount = isJet ? 12 : isLightSport ? 4 : 12,
                CompressionRatio = isJet ? 16.0 : isLightSport ? 7.2 : 8.6,
                BoostType = BoostType.None,
                PistonInjectionType = isLightSport ? PistonInjectionType.Carburetor : PistonInjectionType.DirectInjection,
                OptimizationAltitudeMeters = isJet ? 3600.0 : isLightSport ? 1200.0 : 1800.0,
                TurbineDiameterMeters = isJet ? 1.35 : 1.0,
                BypassRatio = definition.EngineType == EngineType.Turbofan ? 4.2 : 0.0,
                MaximumSpeed = isJet ? 45000.0 : isLightSport ? 1800.0 : 2500.0,
                CoolingEfficiency = isLightSport ? 0.82 : 0.77,
                EfficiencyOptimizationsPercent = 0.0,
                HasAfterburner = false
            };
        }

        /// <summary>
        /// Uses fixed starting values for a new airframe. The engine count is passed through as
        /// given, with no range check in this method.
        /// </summary>
        private static AirframeParameters CreateDefaultAirframeParameters(
            int engineCount)
        {
            return new AirframeParameters
            {
                EngineCount = engineCount,
                StructureType = StructureType.Monocoque,
                MaterialType = MaterialType.WoodFabric,
                WingPosition = WingPosition.Low,
                WingShape = WingShape.Straight,
                WingProfile = WingProfileType.Naca4DigitLight,
                UseModularWingProfile = true,
                WingDesignSpeedKph = 350.0,
                WingPayloadAgility = 0.0,
                WingProfileEfficiency = 50.0,
                WingAreaSquareMeters = 9.8,
                TailType = TailType.Classic,
                FlapType = FlapType.Plain,
                HasLeadingEdgeFlaps = false,
                HasBackupSystems = false,
                LandingGearType = LandingGearType.Fixed,
                RunwayType = RunwayType.Short,
                EngineCowling = 0.9,
                AerodynamicCleanlinessPercent = 20.0,
                FuelAmountLiters = 100.0,
                CrewCount = 1
            };
        }

        /// <summary>
        /// Case-insensitive lookup that returns the first matching position. When there is no
        /// match, including for an empty list, it returns 0, so the first entry acts as the
        /// default.
        /// </summary>
        private static int FindIndexById(IReadOnlyList<string> ids, string preferredId)
        {
            for (var index = 0; index < ids.Count; index++)
            {
                if (string.Equals(ids[index], preferredId, StringComparison.OrdinalIgnoreCase))
                    return index;
            }

            return 0;
        }

        private static int NormalizeEngineCount(int value)
        {
            // Counts outside 1..6 reset to 1 rather than clamping: 0 becomes 1, 7 becomes 1, and 4
            // stays 4.
            return value is < 1 or > 6 ? 1 : value;
        }

        private static int? NormalizeOptionalYear(int? value)
        {
            // Null and values below 1 both become null, because a null int? does not match the >=
            // 1 pattern.
            return value is >= 1 ? value.Value : null;
        }

        /// <summary>
        /// Falls back in order: the value itself, then fallbackYear, then the starting year of
        /// SimulationDate.GalviVoStart. For example, (0, 0) yields the GalviVo start year, while
        /// (0, 1940) yields 1940.
        /// </summary>
        private static int NormalizeRequiredYear(int value, int fallbackYear)
        {
            if (value >= 1)
                return value;

            return fallbackYear >= 1 ? fallbackYear : SimulationDate.GalviVoStart.Year;
        }

        private static int? NormalizeOptionalMonth(int? value)
        {
            return value is >= 1 and <= 12 ? value.Value : null;
        }

        /// <summary>
        /// Succeeds only when the year is at least 1 and the month is in 1..12. A month of 13 or a
        /// missing year returns false with date left at its default.
        /// </summary>
        private static bool TryCreateSimulationDate(int? year, int? month, out SimulationDate date)
        {
            date = default;
            var normalizedYear = NormalizeOptionalYear(year);
            var normalizedMonth = NormalizeOptionalMonth(month);
            if (!normalizedYear.HasValue || !normalizedMonth.HasValue)
                return false;

            date = new SimulationDate(normalizedYear.Value, normalizedMonth.Value);
            return true;
        }

        private string BuildFamilyId()
        {
            return BuildNamedId("fam", _familyName, "player");
        }

        private string BuildTypeId()
        {
            return BuildNamedId("type", _aircraftDesignName, "player");
        }

        /// <summary>
        /// Sanitizes the name, then adds the prefix unless the name already carries it. For
        /// example, "  Sky Hawk " becomes "fam.sky.hawk", "Fam.Sky" stays "fam.sky", and an empty
        /// name becomes "fam.player".
        /// </summary>
        private static string BuildNamedId(string prefix, string name, string fallbackSuffix)
        {
            var sanitized = SanitizeId(name, fallbackSuffix);
            // The check runs after lowercasing, so a typed prefix in any case is recognized and
            // not doubled.
            if (sanitized.StartsWith(prefix + ".", StringComparison.Ordinal))
                return sanitized;

            return $"{prefix}.{sanitized}";
        }

        private static string SanitizeId(string value, string fallback)
        {
            if (string.IsNullOrWhiteSpace(value))
                return fallback;

            // Only space characters become dots, so "a  b" becomes "a..b". Tabs and other inner
            // whitespace are kept as they are.
            return value.Trim().ToLowerInvariant().Replace(' ', '.');
        }

        private static string SanitizeName(string value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }

        private string BuildTypeDisplayName()
        {
            return SanitizeName(_aircraftDesignName, "Player Type");
        }

        private static string GetAllowedEngineFamilyLabel(AircraftAllowedEngineFamily allowedEngineFamily)
        {
            return allowedEngineFamily switch
            {
                AircraftAllowedEngineFamily.Propeller => "Propeller",
                AircraftAllowedEngineFamily.Jet => "Jet",
                _ => "Mixed"
            };
        }

        private static string BuildFamilyDisplayName(string baseName, int engineCount, MaterialType materialType, StructureType structureType, AircraftAllowedEngineFamily allowedEngineFamily = AircraftAllowedEngineFamily.Any)
        {
            // Produces a pipe-separated summary of name, engine family, engine count, material and
            // structure. For example: "Player Family | Mixed | <count> engines | Wood |
            // Monocoque". The structure part uses the raw enum name.
            return $"{SanitizeName(baseName, "Player Family")} | {GetAllowedEngineFamilyLabel(allowedEngineFamily)} | {FormatUiInteger(engineCount)} engines | {GetMaterialDisplayName(materialType)} | {structureType}";
        }

        private static string BuildEngineDisplayName(string baseName, EngineType engineType, EngineParameters parameters)
        {
            return SanitizeName(baseName, "Prototype Engine") + " | " + BuildEngineDescriptor(engineType, parameters);
        }

        private static string BuildEngineDescriptor(EngineType engineType, EngineParameters parameters)
        {
            // Jets are described by turbine diameter converted to centimetres, so the default 1.35
            // m shows as 135 cm. Pistons are described by cylinder count with a "c" suffix, such
            // as "Radial 12c".
            return IsJetFamily(engineType)
                ? $"{engineType} {FormatUiNumber(parameters.TurbineDiameterMeters * 100d, "0")} cm"
                : $"{engineType} {FormatUiInteger(parameters.CylinderCount)}c";
        }

        private static string GetMaterialDisplayName(MaterialType materialType)
        {
            return materialType switch
            {
                MaterialType.WoodFabric => "Wood",
                MaterialType.Aluminum => "Aluminum",
                MaterialType.Composite => "Composite",
                _ => materialType.ToString()
            };
        }

        private static string FormatSimulationDate(SimulationDate date)
        {
            var month = date.Month switch
            {
                1 => "January",
                2 => "February",
                3 => "March",
                4 => "April",
                5 => "May",
                6 => "June",
                7 => "July",
                8 => "August",
                9 => "September",
                10 => "October",
                11 => "November",
                12 => "December",
                _ => date.Month.ToString()
            };

            return $"{month} {date.Year}";
        }

        /// <summary>
        /// Turns a build manifest timestamp into display text. Empty input gives "unknown", and the
        /// "runtime-generated" marker is passed through in lower case. Parseable timestamps are
        /// converted to local time as "yyyy-MM-dd HH:mm", and anything else is shown as given.
        /// </summary>
        private static string FormatBuildManifestTimestamp(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "unknown";

            if (string.Equals(value, "runtime-generated", StringComparison.OrdinalIgnoreCase))
                return "runtime-generated";

            return DateTimeOffset.TryParse(value, out var parsed)
                ? parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm")
                : value;
        }

        private static double GetRunwayLengthMeters(RunwayType runwayType)
        {
            return runwayType switch
            {
                RunwayType.Short => 500d,
                RunwayType.Medium => 1000d,
                RunwayType.Long => 2000d,
                _ => 1000d
            };
        }

        private static void DrawRect(Rect rect, Color color)
        {
            // Drawing happens only during the Repaint event. Layout and input passes of IMGUI
            // would otherwise draw the rectangle more than once or at the wrong time.
            if (Event.current.type != EventType.Repaint)
                return;

            var previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            // The previous GUI.color is restored so that the tint does not leak into controls
            // drawn after this call.
            GUI.color = previous;
        }

        /// <summary>
        /// Builds the explanation tooltip for one direct design input, chosen by the metric key. An
        /// unrecognized key still produces a tooltip under the same ID pattern, only with no lines.
        /// </summary>
        private static ModifierTooltipDefinition BuildEngineDesignInputTooltip(Engine engine, string metric)
        {
            var parameters = engine.Parameters;
            var lines = new List<string>();
            switch (metric)
            {
                case "turbine-diameter":
                    lines.Add("Direct design input: " + FormatUiNumber(parameters.TurbineDiameterMeters * 100d, "0") + " cm.");
                    lines.Add("Thrust uses turbine diameter squared; a larger fan also raises frontal area, weight, parts and production work.");
                    break;
                case "cylinder-count":
                    lines.Add("Direct design input: " + FormatUiInteger(parameters.CylinderCount) + " cylinders.");
                    lines.Add("Displacement: " + FormatUiNumber(parameters.DisplacementLiters, "0.0") + " L; architecture: " + HumanizeUiToken(engine.Definition.EngineType.ToString()) + ".");
                    lines.Add("More cylinders affect output, fuel burn, reliability, weight, parts and production work.");
                    break;
                case "optimization-height":
                    lines.Add("Direct design input: " + FormatUiNumber(parameters.OptimizationAltitudeMeters, "0") + " m.");
                    lines.Add("Boost system: " + HumanizeUiToken(parameters.BoostType.ToString()) + ".");
                    lines.Add("The altitude curve compares this target with each evaluated altitude; it changes piston output and fuel burn away from sea level.");
                    break;
            }

            return BuildTechnicalTooltip("designer.engine.input." + metric, "How This Design Input Is Used", lines);
        }

        private static ModifierTooltipDefinition BuildEngineAltitudeTooltip(Engine engine, EngineAltitudePerformance point, double fuelPerOutput, string fuelMetricLabel)
        {
            var parameters = engine.Parameters;
            // Jet or piston is decided by the engine's computed output kind, not by its engine
            // type. Thrust engines therefore get newton and jet wording, and all others get kW and
            // power wording.
            var isJet = engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons;
            var outputLabel = isJet ? "thrust" : "power";
            var lines = BuildEngineParameterSummary(engine);
            // The altitude line is inserted at the top so it comes before the shared parameter
            // summary.
            lines.Insert(0, "Altitude: " + FormatUiNumber(point.AltitudeMeters, "0") + " m.");
            lines.Add("Calculated " + outputLabel + ": " + FormatUiNumber(point.Output, "0.0") + " " + (isJet ? "N" : "kW") + ".");
            lines.Add("Calculated fuel flow: " + FormatUiNumber(point.FuelConsumptionKilogramsPerHour, "0.0") + " kg/h.");
            // These densities are used here only to spell out the fuel-per-output formula. The
            // fuelPerOutput value itself is supplied by the caller.
            var density = isJet ? 0.8 : 0.72;
            lines.Add(fuelMetricLabel + " = fuel kg/h / " + FormatUiNumber(density, "0.00") + " kg/L / " + outputLabel + " = " + FormatUiNumber(fuelPerOutput, "0.0000") + ".");
            lines.Add(isJet ? "Altitude air density scales thrust; bypass, afterburner and historical technology further shape thrust and fuel burn." : "Air density, the " + FormatUiNumber(parameters.OptimizationAltitudeMeters, "0") + " m optimization target and boost shape the altitude result.");
            // The tooltip ID formats the altitude with the invariant culture and no decimals, so
            // IDs do not change with the player's locale. For example, 3000 m gives
            // "designer.engine.altitude.3000".
            return BuildTechnicalTooltip("designer.engine.altitude." + point.AltitudeMeters.ToString("0", CultureInfo.InvariantCulture), "Engine Performance at " + FormatUiNumber(point.AltitudeMeters, "0") + " m", lines);
        }

        /// <summary>
        /// Appends the reliability drivers and the computed reliability to the shared parameter
        /// summary. The wording allows values above 1, so the figure is not shown as capped.
        /// </summary>
        private static ModifierTooltipDefinition BuildEngineReliabilityTooltip(Engine engine)
        {
            var lines = BuildEngineParameterSummary(engine);
            lines.Add("Cooling and precision engineering improve reliability.");
            lines.Add("Compression, boost, high RPM and extra complexity reduce reliability. Bonuses can raise the effective rating above 100%.");
            lines.Add("Final engine reliability: " + FormatUiNumber(engine.Performance.Reliability, "0.000") + ".");
            return BuildTechnicalTooltip("designer.engine.reliability", "Engine Reliability Influences", lines);
        }

        private static ModifierTooltipDefinition BuildEngineWeightTooltip(Engine engine)
        {
            var parameters = engine.Parameters;
            var lines = BuildEngineParameterSummary(engine);
            // The explanation text is chosen by output kind, the same test the altitude tooltip
            // uses to tell jets from pistons.
            lines.Add(engine.Performance.OutputKind == EngineOutputKind.ThrustNewtons ? "Jet weight combines base mass, diameter-squared hardware, bypass fan/core hardware, compression, RPM, cooling and afterburner." : "Piston weight combines base mass, displacement, cylinders, architecture, boost, RPM, compression, output hardware and cooling.");
            lines.Add("Precision engineering level " + FormatUiInteger(parameters.PrecisionEngineeringLevel) + " applies the final weight multiplier.");
            lines.Add("Final engine weight: " + FormatUiNumber(engine.Performance.Weight.Kilograms, "0.0") + " kg.");
            return BuildTechnicalTooltip("designer.engine.weight", "Engine Weight Influences", lines);
        }
    }
    #endregion
}
