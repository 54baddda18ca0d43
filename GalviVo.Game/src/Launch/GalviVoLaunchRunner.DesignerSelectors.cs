/*
 * Draws the immediate-mode GUI selectors and contract displays used by the designer screens. Most
 * selectors first draw a label, many with a modifier tooltip picked by the static
 * Build…TooltipDefinition mappers from the current value. They then find the current value's index
 * in a fixed values array, draw a SelectionGrid or slider, clamp the returned index and hand the
 * chosen value back for the caller to store. Three tooltip GUIStyle fields are built lazily and
 * reused, so the first request must come during OnGUI, when GUI.skin can be read. Contract helpers
 * draw filter grids and list each requirement a contract sets as a text label.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Production;
using GalviVo.Core.Simulation;
using GalviVo.Game.UI;
namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Builds the centred bold question-mark style on first use and returns the cached instance
        /// afterwards. It copies GUI.skin.label, so it keeps whatever skin was active at that first
        /// call.
        /// </summary>
        private GUIStyle GetModifierTooltipQuestionStyle()
        {
            if (_modifierTooltipQuestionStyle != null)
            {
                return _modifierTooltipQuestionStyle;
            }

            _modifierTooltipQuestionStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontStyle = FontStyle.Bold,
                wordWrap = false,
                clipping = TextClipping.Clip,
                fontSize = Mathf.Max(12, GUI.skin.label.fontSize),
                margin = new RectOffset(0, 0, 0, 0),
                padding = new RectOffset(0, 0, 0, 0)
            };
            _modifierTooltipQuestionStyle.normal.textColor = new Color(0.95f, 0.98f, 1f);
            _modifierTooltipQuestionStyle.hover.textColor = new Color(1f, 1f, 1f);
            _modifierTooltipQuestionStyle.active.textColor = new Color(1f, 1f, 1f);
            return _modifierTooltipQuestionStyle;
        }

        /// <summary>
        /// The title has rich text off, so any tags in a title string show as literal text.
        /// </summary>
        private GUIStyle GetModifierTooltipTitleStyle()
        {
            if (_modifierTooltipTitleStyle != null)
            {
                return _modifierTooltipTitleStyle;
            }

            _modifierTooltipTitleStyle = new GUIStyle(GUI.skin.label)
            {
                wordWrap = true,
                richText = false,
                fontStyle = FontStyle.Bold
            };
            _modifierTooltipTitleStyle.normal.textColor = new Color(0.97f, 0.99f, 1f);
            return _modifierTooltipTitleStyle;
        }

        /// <summary>
        /// The body has rich text on, so body strings may carry Unity markup such as bold or colour
        /// tags, unlike the title.
        /// </summary>
        private GUIStyle GetModifierTooltipBodyStyle()
        {
            if (_modifierTooltipBodyStyle != null)
            {
                return _modifierTooltipBodyStyle;
            }

            _modifierTooltipBodyStyle = new GUIStyle(GUI.skin.label)
            {
                wordWrap = true,
                richText = true
            };
            _modifierTooltipBodyStyle.normal.textColor = new Color(0.9f, 0.92f, 0.96f);
            return _modifierTooltipBodyStyle;
        }

        /// <summary>
        /// Maps the boost choice to its static tooltip. The discard arm sends every value not
        /// named, including new enum members, to BoostNoneTooltip.
        /// </summary>
        private static ModifierTooltipDefinition BuildBoostTooltipDefinition(BoostType boostType)
        {
            return boostType switch
            {
                BoostType.Turbo => BoostTurboTooltip,
                BoostType.Supercharger => BoostSuperchargerTooltip,
                _ => BoostNoneTooltip
            };
        }

        /// <summary>
        /// Only DirectInjection has its own tooltip; every other injection value gets
        /// InjectionCarburetorTooltip.
        /// </summary>
        private static ModifierTooltipDefinition BuildInjectionTooltipDefinition(PistonInjectionType injectionType)
        {
            return injectionType switch
            {
                PistonInjectionType.DirectInjection => InjectionDirectTooltip,
                _ => InjectionCarburetorTooltip
            };
        }

        /// <summary>
        /// Takes no argument because the afterburner tooltip does not vary with any setting.
        /// </summary>
        private static ModifierTooltipDefinition BuildAfterburnerTooltipDefinition()
        {
            return AfterburnerTooltip;
        }

        /// <summary>
        /// Only Monocoque is named, so Truss and any other structure value share
        /// StructureTrussTooltip.
        /// </summary>
        private static ModifierTooltipDefinition BuildStructureTooltipDefinition(StructureType structureType)
        {
            return structureType switch
            {
                StructureType.Monocoque => StructureMonocoqueTooltip,
                _ => StructureTrussTooltip
            };
        }

        /// <summary>
        /// Wood/fabric is the fallback, so any value other than Aluminum or Composite shows its
        /// text.
        /// </summary>
        private static ModifierTooltipDefinition BuildMaterialTooltipDefinition(MaterialType materialType)
        {
            return materialType switch
            {
                MaterialType.Aluminum => MaterialAluminumTooltip,
                MaterialType.Composite => MaterialCompositeTooltip,
                _ => MaterialWoodFabricTooltip
            };
        }

        /// <summary>
        /// Low is the fallback arm, so unlisted wing positions show the low-wing tooltip.
        /// </summary>
        private static ModifierTooltipDefinition BuildWingPositionTooltipDefinition(WingPosition wingPosition)
        {
            return wingPosition switch
            {
                WingPosition.High => WingPositionHighTooltip,
                WingPosition.Biplane => WingPositionBiplaneTooltip,
                _ => WingPositionLowTooltip
            };
        }

        /// <summary>
        /// Straight is the fallback arm for every shape except Swept and Delta.
        /// </summary>
        private static ModifierTooltipDefinition BuildWingShapeTooltipDefinition(WingShape wingShape)
        {
            return wingShape switch
            {
                WingShape.Swept => WingShapeSweptTooltip,
                WingShape.Delta => WingShapeDeltaTooltip,
                _ => WingShapeStraightTooltip
            };
        }

        /// <summary>
        /// FlapNoneTooltip covers None and any other value besides Plain and Fowler.
        /// </summary>
        private static ModifierTooltipDefinition BuildFlapTooltipDefinition(FlapType flapType)
        {
            return flapType switch
            {
                FlapType.Plain => FlapPlainTooltip,
                FlapType.Fowler => FlapFowlerTooltip,
                _ => FlapNoneTooltip
            };
        }

        /// <summary>
        /// Returns one fixed definition whatever the aircraft's settings.
        /// </summary>
        private static ModifierTooltipDefinition BuildLeadingEdgeFlapsTooltipDefinition()
        {
            return LeadingEdgeFlapsTooltip;
        }

        /// <summary>
        /// Returns one fixed definition whatever the aircraft's settings.
        /// </summary>
        private static ModifierTooltipDefinition BuildBackupSystemsTooltipDefinition()
        {
            return BackupSystemsTooltip;
        }

        /// <summary>
        /// SemiRetractable is the fallback arm, so unlisted gear values show its tooltip.
        /// </summary>
        private static ModifierTooltipDefinition BuildLandingGearTooltipDefinition(LandingGearType landingGearType)
        {
            return landingGearType switch
            {
                LandingGearType.Fixed => GearFixedTooltip,
                LandingGearType.Retractable => GearRetractableTooltip,
                _ => GearSemiRetractableTooltip
            };
        }

        /// <summary>
        /// Medium is the fallback arm for any runway value other than Short or Long.
        /// </summary>
        private static ModifierTooltipDefinition BuildRunwayTooltipDefinition(RunwayType runwayType)
        {
            return runwayType switch
            {
                RunwayType.Short => RunwayShortTooltip,
                RunwayType.Long => RunwayLongTooltip,
                _ => RunwayMediumTooltip
            };
        }

        /// <summary>
        /// Generic selector covering every member of the enum. A value that matches no member, such
        /// as an integer cast to the enum, highlights the first member and is returned as that
        /// member, so the caller's value changes without a click. The grid uses up to three
        /// columns, so an enum with five members draws two rows.
        /// </summary>
        private TEnum DrawEnum<TEnum>(
            string label,
            TEnum current,
            ModifierTooltipDefinition? tooltip = null) where TEnum : struct, Enum
        {
            if (tooltip.HasValue)
            {
                DrawModifierLabelWithTooltip(label, tooltip.Value);
            }
            else
            {
                GUILayout.Label(label);
            }
            // Enum.GetValues orders members by underlying value rather than by declaration, and
            // the names array below follows that order.
            var values = (TEnum[])Enum.GetValues(typeof(TEnum));
            var names = values.Select(v => v.ToString()).ToArray();
            int index = Array.IndexOf(values, current);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, Math.Min(3, names.Length));
            // Guards the array access in case the grid returns an index outside the values array.
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// Both arguments are passed by ref, so the caller's fields are updated in place. While the
        /// toggle is off, value is left untouched, so turning it back on restores the last choice.
        /// The inner DrawEnum call passes no tooltip.
        /// </summary>
        private void DrawOptionalEnum<TEnum>(string label, ref bool enabled, ref TEnum value)
            where TEnum : struct, Enum
        {
            GUILayout.BeginVertical(GUI.skin.box);
            enabled = GUILayout.Toggle(enabled, $"{label} Enabled");
            if (enabled)
            {
                value = DrawEnum(label, value);
            }
            else
            {
                GUILayout.Label($"{label}: None");
            }
            GUILayout.EndVertical();
        }

        private static ContractDeliverabilityFilter DrawContractDeliverabilityFilter(
            string label,
            ContractDeliverabilityFilter currentFilter)
        {
            GUILayout.Label(label);
            string[] filterNames = { "All", "Can Be Delivered", "Can Profit" };
            // The index is cast straight to and from the enum, so the enum's underlying values 0,
            // 1 and 2 must match these labels in order. A stored value of 7 is clamped to 2 and
            // shown as "Can Profit".
            int selectedIndex = GUILayout.SelectionGrid(Mathf.Clamp((int)currentFilter, 0, filterNames.Length - 1), filterNames, filterNames.Length);
            selectedIndex = Mathf.Clamp(selectedIndex, 0, filterNames.Length - 1);
            return (ContractDeliverabilityFilter)selectedIndex;
        }

        /// <summary>
        /// Follows the same rule as the deliverability filter: the enum values 0 to 4 must line up
        /// with the five labels. The two-column grid gives three rows, with "Specs Insufficient"
        /// alone on the last row.
        /// </summary>
        private static ContractDeliveryStatusFilter DrawContractDeliveryStatusFilter(
            string label,
            ContractDeliveryStatusFilter currentFilter)
        {
            GUILayout.Label(label);
            string[] filterNames =
            {
                "All",
                "Ready",
                "Production Required",
                "No Eligible Type",
                "Specs Insufficient"
            };
            int selectedIndex = GUILayout.SelectionGrid(Mathf.Clamp((int)currentFilter, 0, filterNames.Length - 1), filterNames, 2);
            selectedIndex = Mathf.Clamp(selectedIndex, 0, filterNames.Length - 1);
            return (ContractDeliveryStatusFilter)selectedIndex;
        }

        /// <summary>
        /// Passing an empty array to the category selector removes its filter, so every catalog
        /// category is offered. While the toggle is off, category keeps its last value.
        /// </summary>
        private static void DrawContractRequestedCategoryFilter(
            string label,
            ref bool enabled,
            ref AircraftCategory category)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            enabled = GUILayout.Toggle(enabled, $"{label} Enabled");
            if (enabled)
            {
                category = DrawAircraftCategorySelector(label, category, Array.Empty<AircraftCategory>());
            }
            else
            {
                GUILayout.Label($"{label}: All");
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Collects categories in catalog order into two parallel lists that share indices. Only
        /// categories in availableCategories are kept, but a null or empty list means no filter.
        /// </summary>
        private static AircraftCategory DrawAircraftCategorySelector(
            string label,
            AircraftCategory currentCategory,
            IReadOnlyList<AircraftCategory>? availableCategories)
        {
            GUILayout.Label(label);
            var profiles = AircraftCategoryCatalog.GetAllProfiles();
            var categories = new List<AircraftCategory>(profiles.Count);
            var categoryNames = new List<string>(profiles.Count);
            for (int i = 0; i < profiles.Count; i++)
            {
                AircraftCategoryProfile categoryProfile = profiles[i];
                if (availableCategories is not null
                    && availableCategories.Count > 0
                    && !availableCategories.Contains(categoryProfile.Category))
                {
                    continue;
                }

                categories.Add(categoryProfile.Category);
                categoryNames.Add(categoryProfile.DisplayName);
            }

            // When the filter excludes every profile, only the current category is offered. This
            // keeps the grid non-empty and leaves the returned value unchanged.
            if (categories.Count == 0)
            {
                categories.Add(currentCategory);
                categoryNames.Add(AircraftCategoryCatalog.GetProfile(currentCategory).DisplayName);
            }

            // If the current category is not among those offered, the index stays 0. For example,
            // current Y with offered [A, B] highlights and returns A.
            int selectedIndex = 0;
            for (int i = 0; i < categories.Count; i++)
            {
                if (categories[i] == currentCategory)
                {
                    selectedIndex = i;
                    break;
                }
            }

            // One column gives each category its own row.
            int nextIndex = GUILayout.SelectionGrid(selectedIndex, categoryNames.ToArray(), 1);
            nextIndex = Mathf.Clamp(nextIndex, 0, categories.Count - 1);
            return categories[nextIndex];
        }

        /// <summary>
        /// Prints the lifecycle lines first when asked, then one label for each requirement that
        /// has a value. Null requirements are skipped, so a contract with no limits shows only the
        /// lifecycle lines, or nothing when includeLifecycle is false.
        /// </summary>
        private static void DrawContractRequirements(
            ContractRequirements requirements,
            bool includeLifecycle = true)
        {
            if (includeLifecycle)
            {
                foreach (string line in ContractLifecycleText.Requirements(requirements))
                {
                    GUILayout.Label(line);
                }
            }
            if (requirements.RequiredCategory is AircraftCategory requiredCategory)
            {
                AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfile(requiredCategory);
                GUILayout.Label($"Requested Market: {profile.DisplayName}");
            }
            if (requirements.MinimumReliability is double minimumReliability)
                GUILayout.Label($"Reliability >= {FormatUiNumber(minimumReliability, "0.000")}");
            if (requirements.MaximumTotalWeightKilograms is double maximumWeight)
                GUILayout.Label($"Weight <= {FormatUiNumber(maximumWeight, "0.0")} kg");
            if (requirements.MinimumRangeKilometers is double minimumRange)
                GUILayout.Label($"Range >= {FormatUiNumber(minimumRange, "0.0")} km");
            // Speed is held in metres per second and shown in km/h by multiplying by 3.6. For
            // example, 125 m/s at 3000 m prints "Speed @ 3000m >= 450.0 km/h".
            if (requirements.MinimumSpeed is ContractSpeedRequirement speed)
                GUILayout.Label($"Speed @ {FormatUiNumber(speed.AltitudeMeters, "0")}m >= {FormatUiNumber(speed.MinimumSpeedMetersPerSecond * 3.6, "0.0")} km/h");
            if (requirements.MinimumPayloadKilograms is double minimumPayload)
                GUILayout.Label($"Payload >= {FormatUiNumber(minimumPayload, "0.0")} kg");
            if (requirements.MinimumManeuverability is double minimumManeuverability)
                GUILayout.Label($"Maneuverability >= {FormatUiNumber(minimumManeuverability, "0.0")}");
            if (requirements.MinimumCrew is int minimumCrew)
                GUILayout.Label($"Crew >= {FormatUiInteger(minimumCrew)}");
            if (requirements.MaximumRequiredRunwayLengthMeters is double maximumRunway)
                GUILayout.Label($"Runway <= {FormatUiNumber(maximumRunway, "0.0")} m");
            if (requirements.MaximumFuelConsumptionKilogramsPerHour is double maximumFuel)
                GUILayout.Label($"Fuel burn <= {FormatUiNumber(maximumFuel, "0.0")} kg/h");
        }

        /// <summary>
        /// Divides the fuel mass flow by a density (0.8 for jets, 0.72 otherwise) to get volume per
        /// hour, then divides by output. For example, a piston engine at 72 kg/h with output 100
        /// gives 72/0.72 = 100, then 100/100 = 1.0. The floor of 0.001 on output avoids division by
        /// zero: output 0 gives 100000.
        /// </summary>
        private static double CalculateFuelPerOutputMetric(
            double output,
            double fuelKilogramsPerHour,
            bool isJet)
        {
            double fuelDensityKilogramsPerLiter = isJet ? 0.8 : 0.72;
            return (fuelKilogramsPerHour / Math.Max(fuelDensityKilogramsPerLiter, 0.01))
                   / Math.Max(output, 0.001);
        }

        /// <summary>
        /// Composite is offered only when unlocked. The tooltip is built from the material passed
        /// in, before any downgrade. The grid always uses three columns, so the two locked-state
        /// buttons sit in a single row.
        /// </summary>
        private MaterialType DrawMaterialSelector(
            string label,
            MaterialType currentMaterial,
            bool compositeUnlocked)
        {
            DrawModifierLabelWithTooltip(label, BuildMaterialTooltipDefinition(currentMaterial));
            var materials = compositeUnlocked
                ? new[] { MaterialType.WoodFabric, MaterialType.Aluminum, MaterialType.Composite }
                : new[] { MaterialType.WoodFabric, MaterialType.Aluminum };
            var names = compositeUnlocked
                ? new[] { "Wood", "Aluminum", "Composite" }
                : new[] { "Wood", "Aluminum" };
            // The downgrade happens before the index lookup, so a locked Composite lands on
            // Aluminum instead of falling through to index 0, which is Wood.
            if (!compositeUnlocked && currentMaterial == MaterialType.Composite)
            {
                currentMaterial = MaterialType.Aluminum;
            }

            int index = Array.IndexOf(materials, currentMaterial);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, materials.Length - 1);
            return materials[next];
        }

        /// <summary>
        /// Values and names are paired by position, in the order Low, High, Biplane. An unmatched
        /// value falls back to Low.
        /// </summary>
        private WingPosition DrawWingPositionSelector(string label, WingPosition wingPosition)
        {
            DrawModifierLabelWithTooltip(label, BuildWingPositionTooltipDefinition(wingPosition));
            var values = new[] { WingPosition.Low, WingPosition.High, WingPosition.Biplane };
            var names = new[] { "Low", "High", "Biplane" };
            int index = Array.IndexOf(values, wingPosition);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// Uses the same positional pairing as the wing position selector. An unmatched shape falls
        /// back to Straight.
        /// </summary>
        private WingShape DrawWingShapeSelector(string label, WingShape wingShape)
        {
            DrawModifierLabelWithTooltip(label, BuildWingShapeTooltipDefinition(wingShape));
            var values = new[] { WingShape.Straight, WingShape.Swept, WingShape.Delta };
            var names = new[] { "Straight", "Swept", "Delta" };
            int index = Array.IndexOf(values, wingShape);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        private static AircraftConstructionStandard DrawConstructionStandardSelector(
            string label,
            AircraftConstructionStandard constructionStandard)
        {
            GUILayout.Label(label);
            var values = new[]
            {
                AircraftConstructionStandard.Ultralight,
                AircraftConstructionStandard.Civil,
                AircraftConstructionStandard.ArmyGrade
            };
            // The shown name "Army-grade" stands for ArmyGrade. Values and names are paired by
            // position, so both arrays must stay in the same order.
            var names = new[] { "Ultralight", "Civil", "Army-grade" };
            int index = Array.IndexOf(values, constructionStandard);
            if (index < 0)
            {
                // Unlike the other selectors, an unmatched value falls back to index 1, which is
                // Civil, rather than to the first entry.
                index = 1;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// The tooltip is the same whatever equipment is selected. An unmatched value falls back to
        /// None.
        /// </summary>
        private AircraftNavigationEquipment DrawNavigationEquipmentSelector(
            string label,
            AircraftNavigationEquipment navigationEquipment)
        {
            DrawModifierLabelWithTooltip(label, NavigationEquipmentTooltip);
            var values = new[]
            {
                AircraftNavigationEquipment.None,
                AircraftNavigationEquipment.BasicNavigationSuite,
                AircraftNavigationEquipment.AdvancedNavigationSuite
            };
            var names = new[] { "None (1500 km)", "Basic (4000 km)", "Advanced" };
            int index = Array.IndexOf(values, navigationEquipment);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// Picks the role module with a slider that snaps to five positions instead of a grid, with
        /// a row of tick labels drawn by hand underneath.
        /// </summary>
        private static AircraftRoleModuleSelection DrawRoleModuleSelector(
            string label,
            AircraftRoleModuleSelection selection)
        {
            GUILayout.Label(label);
            var values = new[]
            {
                AircraftRoleModuleSelection.None,
                AircraftRoleModuleSelection.PassengerCabin,
                AircraftRoleModuleSelection.CargoSpace,
                AircraftRoleModuleSelection.SpecialEquipment,
                AircraftRoleModuleSelection.CombatEquipment
            };
            var names = new[] { "None", "Passenger", "Cargo", "Special", "Combat" };
            int index = Array.IndexOf(values, selection);
            if (index < 0)
            {
                index = 0;
            }

            // This style is created again on every call rather than cached like the tooltip
            // styles.
            GUIStyle tickLabelStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false,
                clipping = TextClipping.Clip
            };

            // Reserves a row at least 120 wide that stretches to the available width. Its height
            // is the larger of 20 and 1.2 times the thumb height.
            Rect sliderRect = GUILayoutUtility.GetRect(
                120f,
                Mathf.Max(20f, GalviVoSlider.ThumbHeight * 1.2f),
                GUILayout.ExpandWidth(true));
            float thumbSize = GalviVoSlider.ThumbWidth;
            // Half the wider end label plus 6 px is how far the end labels reach past their ticks.
            // The slider is inset by that amount less half the thumb, so labels centred on the
            // thumb's outermost positions fit in the row. For example, a 60 px end label and a 20
            // px thumb give padding 36 and inset 26 on each side. Max keeps the inset
            // non-negative.
            float labelPadding = Mathf.Max(
                tickLabelStyle.CalcSize(new GUIContent(names[0])).x,
                tickLabelStyle.CalcSize(new GUIContent(names[names.Length - 1])).x) * 0.5f + 6f;
            float sliderInset = Mathf.Max(0f, labelPadding - thumbSize * 0.5f);
            // The 1 px minimum width keeps the rect valid when the row is narrower than twice the
            // inset.
            Rect sliderHorizontalRect = new Rect(
                sliderRect.x + sliderInset,
                sliderRect.y,
                Mathf.Max(1f, sliderRect.width - sliderInset * 2f),
                sliderRect.height);

            // The slider works on a float from 0 to 4, and rounding snaps it to the nearest
            // module. For example, 2.6 rounds to 3, which selects SpecialEquipment.
            index = Mathf.RoundToInt(GalviVoSlider.Horizontal(
                sliderHorizontalRect,
                index,
                0f,
                values.Length - 1,
                0f));
            index = Mathf.Clamp(index, 0, values.Length - 1);
            GUILayout.Label("Selected: " + names[index]);

            // The tick row is reserved after the "Selected" label, so in layout order the tick
            // names appear beneath that label, not directly under the slider.
            Rect tickLabelRect = GUILayoutUtility.GetRect(
                120f,
                20f,
                GUILayout.ExpandWidth(true));

            // The thumb centre travels from the rect's x plus half a thumb to xMax minus half a
            // thumb, so ticks are spread across that span. For five names, t is 0, 0.25, 0.5, 0.75
            // and 1.
            float tickStartX = sliderHorizontalRect.x + thumbSize * 0.5f;
            float tickEndX = sliderHorizontalRect.xMax - thumbSize * 0.5f;
            for (int i = 0; i < names.Length; i++)
            {
                // The single-name case avoids dividing by zero.
                float t = names.Length <= 1 ? 0f : i / (float)(names.Length - 1);
                float tickX = Mathf.Lerp(tickStartX, tickEndX, t);
                float labelWidth = tickLabelStyle.CalcSize(new GUIContent(names[i])).x + 12f;
                // Each label is its text width plus 12 px. The clamp keeps it inside the tick row
                // even when that stops it being centred on its tick.
                float x = Mathf.Clamp(
                    tickX - labelWidth * 0.5f,
                    tickLabelRect.x,
                    tickLabelRect.xMax - labelWidth);
                GUI.Label(new Rect(
                        x,
                        tickLabelRect.y,
                        labelWidth,
                        tickLabelRect.height),
                    names[i],
                    tickLabelStyle);
            }

            return values[index];
        }

        private static WingProfileType NormalizeFamilyWingProfile(WingProfileType wingProfile)
        {
            // SymmetricalAcrobatic is folded into Laminar6SeriesAerodynamic. Every other profile passes through unchanged.
            return wingProfile == WingProfileType.SymmetricalAcrobatic
                ? WingProfileType.Laminar6SeriesAerodynamic
                : wingProfile;
        }

        /// <summary>
        /// Four tail types fit in one row of four columns. This selector shows a plain label with
        /// no tooltip, and an unmatched value falls back to Classic.
        /// </summary>
        private static TailType DrawTailSelector(string label, TailType tailType)
        {
            GUILayout.Label(label);
            var values = new[] { TailType.Classic, TailType.TTail, TailType.VTail, TailType.Twin };
            var names = new[] { "Classic", "T tail", "V tail", "Twin" };
            int index = Array.IndexOf(values, tailType);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 4);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// The tooltip follows the flap type passed in. An unmatched value falls back to None.
        /// </summary>
        private FlapType DrawTrailingFlapSelector(string label, FlapType flapType)
        {
            DrawModifierLabelWithTooltip(label, BuildFlapTooltipDefinition(flapType));
            var values = new[] { FlapType.None, FlapType.Plain, FlapType.Fowler };
            var names = new[] { "None", "Plain", "Fowler" };
            int index = Array.IndexOf(values, flapType);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }

        /// <summary>
        /// The grid order is Fixed, Semi Retractable, Retractable, which differs from the tooltip
        /// mapper's arms. An unmatched value falls back to Fixed.
        /// </summary>
        private LandingGearType DrawLandingGearSelector(string label, LandingGearType gearType)
        {
            DrawModifierLabelWithTooltip(label, BuildLandingGearTooltipDefinition(gearType));
            var values = new[] { LandingGearType.Fixed, LandingGearType.SemiRetractable, LandingGearType.Retractable };
            var names = new[] { "Fixed", "Semi Retractable", "Retractable" };
            int index = Array.IndexOf(values, gearType);
            if (index < 0)
            {
                index = 0;
            }

            int next = GUILayout.SelectionGrid(index, names, 3);
            next = Mathf.Clamp(next, 0, values.Length - 1);
            return values[next];
        }
    }
}
