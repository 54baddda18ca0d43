/*
 * Holds the fixed data and small helpers for the launch runner's design screens. Static tooltip
 * definitions describe each engine, airframe and aircraft modifier choice, and a parallel table
 * maps wing aspect ratios to range labels. One-line helpers pull saved designs, engine names and
 * factory values from runner state and format them as labels, metric rows, value ranges and
 * modifier-index lines. Nested immutable types carry contract availability, delivery candidates
 * and allocations, role choices, tooltip anchors and version-development sources between the
 * drawing code and the calculations. A saved engine design record fills in missing years from
 * fallbacks and keeps its approval and frozen date changeable only through its own setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Aspect ratio guide points, read together with the label array below by index: ratio 8
        /// pairs with "1 500 km" and ratio 15 with "3 000 km". Both arrays must keep the same
        /// length and order.
        /// </summary>
        static readonly double[] WingAspectRatioRangeGuideValues = { 8, 15, 22, 26 };
        /// <summary>
        /// Range labels for the guide ratios above. Each label uses a space as its thousands
        /// separator and is shown as written, not formatted through the UI number culture.
        /// </summary>
        static readonly string[] WingAspectRatioRangeGuideLabels = { "1 500 km", "3 000 km", "4 500 km", "6 000 km" };
        /// <summary>
        /// Static and not readonly, so one value is shared by every runner instance and carries
        /// over from one GUI pass to the next.
        /// </summary>
        static string s_dragSelectTextFieldControlName = string.Empty;
        /// <summary>
        /// Alternatives of one choice share an Id. The three boost tooltips all use
        /// "modifier.engine.boost", so only the title and line lists tell them apart. A null
        /// argument becomes an empty list in the constructor.
        /// </summary>
        static readonly ModifierTooltipDefinition BoostNoneTooltip = new ModifierTooltipDefinition("modifier.engine.boost", "Boost: None", new[] { "Simple, reliable" }, new[] { "Less power at altitude" }, null);
        static readonly ModifierTooltipDefinition BoostSuperchargerTooltip = new ModifierTooltipDefinition("modifier.engine.boost", "Boost: Supercharger", new[] { "More power, good mid-altitude" }, new[] { "8% higher specific fuel consumption", "Higher weight, reliability penalty" }, null);
        static readonly ModifierTooltipDefinition BoostTurboTooltip = new ModifierTooltipDefinition("modifier.engine.boost", "Boost: Turbo", new[] { "Strong all-altitude power", "2% lower specific fuel consumption" }, new[] { "Higher frontal area, weight, reliability penalty" }, null);
        static readonly ModifierTooltipDefinition InjectionCarburetorTooltip = new ModifierTooltipDefinition("modifier.engine.injection", "Injection: Carburetor", new[] { "Cheap, short research" }, new[] { "Lower power" }, null);
        static readonly ModifierTooltipDefinition InjectionDirectTooltip = new ModifierTooltipDefinition("modifier.engine.injection", "Injection: Direct Injection", new[] { "Better power output", "10% lower specific fuel consumption" }, new[] { "Higher cost and production time" }, null);
        /// <summary>
        /// Piston and jet compression have the same title and text but separate ids, so the two
        /// engine kinds keep distinct tooltip identities.
        /// </summary>
        static readonly ModifierTooltipDefinition PistonCompressionTooltip = new ModifierTooltipDefinition("modifier.engine.compression.piston", "Compression (Piston Engine)", new[] { "Higher power, better fuel economy" }, new[] { "Higher cost, higher weight, lower reliability" }, null);
        static readonly ModifierTooltipDefinition JetCompressionTooltip = new ModifierTooltipDefinition("modifier.engine.compression.jet", "Compression (Jet Engine)", new[] { "Higher power, better fuel economy" }, new[] { "Higher cost, higher weight, lower reliability" }, null);
        /// <summary>
        /// The only definition here with a neutral line. It carries the availability note in
        /// addition to its positive and negative lines.
        /// </summary>
        static readonly ModifierTooltipDefinition AfterburnerTooltip = new ModifierTooltipDefinition("modifier.engine.afterburner", "Jet Afterburner", new[] { "Much higher thrust" }, new[] { "More weight, cost, reliability penalty" }, new[] { "Available from 1950." });
        static readonly ModifierTooltipDefinition StructureTrussTooltip = new ModifierTooltipDefinition("modifier.family.structure", "Structure: Truss", new[] { "Cheap, early, simple, best for small planes" }, new[] { "Heavier, less advanced" }, null);
        static readonly ModifierTooltipDefinition StructureMonocoqueTooltip = new ModifierTooltipDefinition("modifier.family.structure", "Structure: Monocoque", new[] { "Cleaner, stronger design" }, new[] { "Higher complexity" }, null);
        static readonly ModifierTooltipDefinition MaterialWoodFabricTooltip = new ModifierTooltipDefinition("modifier.family.material", "Material: Wood/Fabric", new[] { "Cheap and light for early planes" }, new[] { "Weak for advanced, heavy designs" }, null);
        /// <summary>
        /// Aluminum has no negative lines. The null passed here becomes an empty list, so the
        /// tooltip shows advantages only.
        /// </summary>
        static readonly ModifierTooltipDefinition MaterialAluminumTooltip = new ModifierTooltipDefinition("modifier.family.material", "Material: Aluminum", new[] { "Good all-round structure" }, null, null);
        static readonly ModifierTooltipDefinition MaterialCompositeTooltip = new ModifierTooltipDefinition("modifier.family.material", "Material: Composite", new[] { "Advanced, light, efficient" }, new[] { "Late unlock, expensive, complex" }, null);
        static readonly ModifierTooltipDefinition WingPositionLowTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.position", "Wing Position: Low", new[] { "Lower drag, faster" }, new[] { "Less lift, maneuverability" }, null);
        static readonly ModifierTooltipDefinition WingPositionHighTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.position", "Wing Position: High", new[] { "Better lift, lighter" }, new[] { "More drag" }, null);
        static readonly ModifierTooltipDefinition WingPositionBiplaneTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.position", "Wing Position: Biplane", new[] { "Very high lift, light" }, new[] { "Slow, high drag" }, null);
        static readonly ModifierTooltipDefinition WingShapeStraightTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.shape", "Wing Shape: Straight", new[] { "Stable, simple" }, new[] { "Lower high-speed potential" }, null);
        static readonly ModifierTooltipDefinition WingShapeSweptTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.shape", "Wing Shape: Swept", new[] { "Better at higher speed, lower drag" }, new[] { "More complex, less low-speed performance" }, null);
        static readonly ModifierTooltipDefinition WingShapeDeltaTooltip = new ModifierTooltipDefinition("modifier.airframe.wing.shape", "Wing Shape: Delta", new[] { "Strong high-speed layout" }, new[] { "Lower lift" }, null);
        static readonly ModifierTooltipDefinition FlapNoneTooltip = new ModifierTooltipDefinition("modifier.airframe.flaps", "Flaps: None", new[] { "Light, simple" }, new[] { "Poor low-speed handling" }, null);
        static readonly ModifierTooltipDefinition FlapPlainTooltip = new ModifierTooltipDefinition("modifier.airframe.flaps", "Flaps: Plain", new[] { "Better takeoff, landing" }, new[] { "Adds drag, complexity" }, null);
        static readonly ModifierTooltipDefinition FlapFowlerTooltip = new ModifierTooltipDefinition("modifier.airframe.flaps", "Flaps: Fowler", new[] { "Strong lift improvement" }, new[] { "Heavier, more expensive" }, null);
        static readonly ModifierTooltipDefinition LeadingEdgeFlapsTooltip = new ModifierTooltipDefinition("modifier.airframe.leading.edge.flaps", "Leading Edge Flaps", new[] { "Better lift and maneuverability" }, new[] { "More cost, weight, reliability penalty" }, null);
        static readonly ModifierTooltipDefinition BackupSystemsTooltip = new ModifierTooltipDefinition("modifier.airframe.backup.systems", "Backup Systems", new[] { "Much better reliability" }, new[] { "More weight and drag" }, null);
        static readonly ModifierTooltipDefinition GearFixedTooltip = new ModifierTooltipDefinition("modifier.airframe.gear", "Gear: Fixed", new[] { "Lowest gear mass, cheap, reliable" }, new[] { "High drag" }, null);
        static readonly ModifierTooltipDefinition GearSemiRetractableTooltip = new ModifierTooltipDefinition("modifier.airframe.gear", "Gear: Semi Retractable", new[] { "Balanced drag, reliability" }, new[] { "More gear mass, cost and complexity" }, null);
        static readonly ModifierTooltipDefinition GearRetractableTooltip = new ModifierTooltipDefinition("modifier.airframe.gear", "Gear: Retractable", new[] { "Lowest drag, faster" }, new[] { "Highest gear mass, costly, less reliable" }, null);
        static readonly ModifierTooltipDefinition RunwayShortTooltip = new ModifierTooltipDefinition("modifier.airframe.runway", "Runway: Short", new[] { "More contract flexibility" }, new[] { "Lower performance" }, null);
        static readonly ModifierTooltipDefinition RunwayMediumTooltip = new ModifierTooltipDefinition("modifier.airframe.runway", "Runway: Medium", new[] { "Balanced operations" }, new[] { "Less flexible than short" }, null);
        static readonly ModifierTooltipDefinition RunwayLongTooltip = new ModifierTooltipDefinition("modifier.airframe.runway", "Runway: Long", new[] { "Good for heavy aircraft" }, new[] { "Needs longer runways" }, null);
        /// <summary>
        /// This and the aircraft definition on the next line share the title "Precision
        /// Engineering". Only their ids and positive lines differ: engine power here, drag there.
        /// </summary>
        static readonly ModifierTooltipDefinition EnginePrecisionEngineeringTooltip = new ModifierTooltipDefinition("modifier.engine.precision.engineering", "Precision Engineering", new[] { "Higher power", "Lower weight" }, new[] { "Higher price and production/development complexity", "Lower reliability" }, null);
        static readonly ModifierTooltipDefinition AircraftPrecisionEngineeringTooltip = new ModifierTooltipDefinition("modifier.aircraft.precision.engineering", "Precision Engineering", new[] { "Lower drag", "Lower weight" }, new[] { "Higher price and production/development complexity", "Lower reliability" }, null);
        static readonly ModifierTooltipDefinition WingAspectRatioTooltip = new ModifierTooltipDefinition("modifier.aircraft.wing.aspect.ratio", "Aspect Ratio", new[] { "Lower wing drag" }, new[] { "Higher weight", "Higher price" }, null);
        /// <summary>
        /// Both positive and negative lists are null, so this tooltip shows only its neutral note
        /// about range thresholds.
        /// </summary>
        static readonly ModifierTooltipDefinition NavigationEquipmentTooltip = new ModifierTooltipDefinition("modifier.aircraft.navigation.equipment", "Navigation Equipment", null, null, new[] { "For a range longer than 1,500 / 4,000 km, better navigation equipment is required." });
        /// <summary>
        /// Built once, when the type is initialised, and shared by every number formatted for the
        /// UI.
        /// </summary>
        static readonly CultureInfo UiNumberCulture = CreateUiNumberCulture();
        /// <summary>
        /// Light blue accent. Unity's three-argument Color constructor sets alpha to 1, so the
        /// colour is fully opaque.
        /// </summary>
        static readonly Color InstallationAccent = new Color(0.28f, 0.74f, 1f);

        /// <summary>
        /// Uses a non-destructive `with` copy. The returned cohort differs from the input only in
        /// its repriced Offer, and the cohort passed in keeps its old offer.
        /// </summary>
        private FleetCohortSnapshot RepriceCohortMaintenanceOffer(FleetCohortSnapshot cohort) { return cohort with { Offer = RepriceMaintenanceOffer(cohort.Offer) }; }
        /// <summary>
        /// Indexes _savedEngines directly, so engineIndex must be a valid index into that list or
        /// the lookup throws.
        /// </summary>
        private string BuildTypeEngineOptionLabelAt(int engineIndex) { return BuildTypeEngineOptionLabel(_savedEngines[engineIndex]); }
        private SavedAircraftDesign SavedAircraftDesignAt(int index) { return _savedAircraftDesigns[index]; }
        /// <summary>
        /// Joins four parts with " | ": the design name, category summary, engine name followed by
        /// " x" and the engine count, then the research status. A two-engine design reads "Name |
        /// category | engine x2 | status".
        /// </summary>
        private string BuildAircraftDesignOptionLabel(SavedAircraftDesign design) { return design.Name + " | " + FormatQualifiedCategorySummary(design.CatalogItem.Aircraft) + " | " + ResolveSavedEngineDisplayNameForAircraftDesign(design) + " x" + FormatUiInteger(design.CatalogItem.Aircraft.Airframe.Parameters.EngineCount) + " | " + GetAircraftDesignResearchStatus(design); }
        /// <summary>
        /// Defers entirely to the production factory, keyed by the factory's id.
        /// </summary>
        private double FactoryResaleValue(FactorySiteState factory) { return _productionFactory.GetFactoryResaleValue(factory.FactoryId); }
        /// <summary>
        /// Takes the first saved engine whose ResearchId matches the catalog item. If several
        /// match, the earliest in the list wins. If none match, the raw engine design id is shown
        /// instead.
        /// </summary>
        private string EngineCatalogItemDisplayName(EngineManufacturingCatalogItem item) { return _savedEngines.FirstOrDefault(s => s.ResearchId == item.EngineDesignId)?.Name ?? item.EngineDesignId; }
        /// <summary>
        /// Changes the shared style's normal text colour, so the colour from the last row stays on
        /// that style for later users. Warning rows are amber and others pale grey-blue. Each label
        /// is 19 px tall and y grows by 20, so consecutive calls stack rows with a 1 px gap.
        /// </summary>
        private static void DrawMetricRow(string label, string value, GUIStyle bodyStyle, float metricsX, float metricsWidth, ref float y, bool warning = false) { bodyStyle.normal.textColor = warning ? new Color(1f, 0.73f, 0.3f) : new Color(0.78f, 0.85f, 0.9f); GUI.Label(new Rect(metricsX, y, metricsWidth, 19f), label + "  " + value, bodyStyle); y += 20f; }
        /// <summary>
        /// Count-weighted mean over the engine groups, divided by the caller's total rather than a
        /// recomputed count. Groups of 2 engines at 1000 and 1 at 1300 with total 3 give (2000 +
        /// 1300) / 3 = 1100. A total of zero gives NaN or infinity under double arithmetic.
        /// </summary>
        private static double WeightedEngineAverage(Func<InstalledEngineGroup, double> value, IEnumerable<InstalledEngineGroup> groups, double total) { return groups.Sum(g => g.Count * value(g)) / total; }
        /// <summary>
        /// Shows one number when every value is equal, otherwise "min–max" with an en dash. For
        /// values {3, 5} with format "0" the result is "3–5". An empty array makes LINQ Min throw.
        /// </summary>
        private static string FormatValueRange(double[] values, string format) { return values.Min() == values.Max() ? FormatUiNumber(values.Min(), format) : FormatUiNumber(values.Min(), format) + "–" + FormatUiNumber(values.Max(), format); }
        /// <summary>
        /// Lays choices out on a grid. Columns are columnWidth + 10 apart and rows 50 px apart, and
        /// buttons are 44 px tall, leaving a 6 px gap. With width 120, column 1 starts 130 px right
        /// of choices.x. The selected pitch gets a bullet prefix. Rects are stored only on Repaint
        /// events, keyed "propulsion.pitch:" plus the enum name, so later lookups see the drawn
        /// positions.
        /// </summary>
        private void DrawPropellerPitchChoice(PropellerPitch pitch, int column, int row, Rect choices, float columnWidth) { var rect = new Rect(choices.x + column * (columnWidth + 10f), choices.y + row * 50f, columnWidth, 44f); if (GUI.Button(rect, (_typePropellerPitch == pitch ? "● " : "") + PropulsionInstallationCalculator.DisplayName(pitch))) { _typePropellerPitch = pitch; } if (Event.current.type == EventType.Repaint) { _propulsionControlRects["propulsion.pitch:" + pitch.ToString()] = rect; } }
        /// <summary>
        /// A null snapshot means nothing is frozen. Otherwise the month is padded to two digits
        /// (month 3 shows as "03") before "/year". The approval-preview suffix is added only when
        /// Origin is exactly "preview".
        /// </summary>
        private static string FormatFrozenTechnologyDate(AirframeTechnologySnapshot snapshot) { if (snapshot == null) { return "Not frozen"; } return string.Format("{0:00}/{1}", snapshot.Month, snapshot.Year) + (snapshot.Origin == "preview" ? " (approval preview)" : ""); }
        /// <summary>
        /// The family share is the given weight and the type share is 1 − weight, both as whole
        /// percents. The effect is result − 1 when multiplying, else 1/result − 1. For result 1.25
        /// that is "+25.0%" when multiplying and "-20.0%" otherwise. The custom format sections
        /// pick the sign and give "0.0%" for exactly zero.
        /// </summary>
        private static void AppendModifierIndexLine(StringBuilder tooltip, string label, double weight, double familyMultiplier, double typeMultiplier, double result, bool multiply = false) { tooltip.AppendLine(string.Format("{0}: family {1:P0} / type {2:P0}; F {3:0.000}; T {4:0.000}; index {5:0.000}; effect {6:+0.0%;-0.0%;0.0%}", label, weight, 1d - weight, familyMultiplier, typeMultiplier, result, multiply ? result - 1d : 1d / result - 1d)); }

        /// <summary>
        /// The constructor leaves _contractUiCacheActive alone, so whoever opens the scope must
        /// raise the flag. Dispose only clears it, and a using block clears it even when drawing
        /// throws.
        /// </summary>
        private sealed class ContractUiCacheScope : IDisposable { private readonly GalviVoLaunchRunner _owner; public ContractUiCacheScope(GalviVoLaunchRunner owner) { _owner = owner; } public void Dispose() { _owner._contractUiCacheActive = false; } }
        /// <summary>
        /// Immutable bundle of one aircraft type's role settings: navigation level, cabin, cargo,
        /// weapon payload in kilograms, and special and combat equipment flags.
        /// </summary>
        private readonly struct AircraftTypeRoleConfiguration { public AircraftTypeRoleConfiguration(AircraftNavigationEquipment navigationEquipment, bool hasPassengerCabin, bool hasCargoSpace, double weaponPayloadKilograms, bool hasSpecialEquipment, bool hasCombatEquipment) { NavigationEquipment = navigationEquipment; HasPassengerCabin = hasPassengerCabin; HasCargoSpace = hasCargoSpace; WeaponPayloadKilograms = weaponPayloadKilograms; HasSpecialEquipment = hasSpecialEquipment; HasCombatEquipment = hasCombatEquipment; } public AircraftNavigationEquipment NavigationEquipment { get; } public bool HasPassengerCabin { get; } public bool HasCargoSpace { get; } public double WeaponPayloadKilograms { get; } public bool HasSpecialEquipment { get; } public bool HasCombatEquipment { get; } }
        /// <summary>
        /// Either Contract or Delivery may be null. SortId falls back from the contract id to the
        /// delivery id, then to an empty string, so sorting never meets a null key.
        /// </summary>
        private sealed class GovernmentPastOrderEntry { public GovernmentPastOrderEntry(GovernmentContract contract, GovernmentDeliveryContract delivery, GovernmentPastOrderKind kind, int closedMonthIndex) { Contract = contract; Delivery = delivery; Kind = kind; ClosedMonthIndex = closedMonthIndex; } public GovernmentContract Contract { get; } public GovernmentDeliveryContract Delivery { get; } public GovernmentPastOrderKind Kind { get; } public int ClosedMonthIndex { get; } public string SortId { get { return Contract?.ContractId ?? Delivery?.DeliveryId ?? string.Empty; } } }
        /// <summary>
        /// Per-contract result the contract list draws from. CanProfit needs both immediate
        /// deliverability and a strictly positive expected result, so a break-even contract at
        /// exactly 0 does not count as profitable.
        /// </summary>
        private readonly struct ContractAvailabilitySnapshot { public ContractAvailabilitySnapshot(Contract contract, bool canBeDeliveredNow, bool hasMatchingPlaneBySpecification, double expectedProfitLoss, ContractDeliveryStatus deliveryStatus, int qualifyingStockUnits, IReadOnlyList<string> qualifyingTypeNames, string closestTypeName, IReadOnlyList<string> closestUnmetRequirements, int savedTypeCount) { Contract = contract; CanBeDeliveredNow = canBeDeliveredNow; HasMatchingPlaneBySpecification = hasMatchingPlaneBySpecification; ExpectedProfitLoss = expectedProfitLoss; DeliveryStatus = deliveryStatus; QualifyingStockUnits = qualifyingStockUnits; QualifyingTypeNames = qualifyingTypeNames; ClosestTypeName = closestTypeName; ClosestUnmetRequirements = closestUnmetRequirements; SavedTypeCount = savedTypeCount; } public Contract Contract { get; } public bool CanBeDeliveredNow { get; } public bool CanProfit { get { return CanBeDeliveredNow && ExpectedProfitLoss > 0; } } public double ExpectedProfitLoss { get; } public bool HasMatchingPlaneBySpecification { get; } public ContractDeliveryStatus DeliveryStatus { get; } public int QualifyingStockUnits { get; } public IReadOnlyList<string> QualifyingTypeNames { get; } public string ClosestTypeName { get; } public IReadOnlyList<string> ClosestUnmetRequirements { get; } public int SavedTypeCount { get; } }
        /// <summary>
        /// One stocked design that could fill a contract. A null designId is stored as an empty
        /// string, and the unit fulfillment cost is kept per aircraft.
        /// </summary>
        private readonly struct ContractDeliveryCandidate { public ContractDeliveryCandidate(string designId, FactoryAircraftTypeCatalogItem catalogItem, int stockUnits, double unitFulfillmentCost) { DesignId = designId ?? string.Empty; CatalogItem = catalogItem; StockUnits = stockUnits; UnitFulfillmentCost = unitFulfillmentCost; } public string DesignId { get; } public FactoryAircraftTypeCatalogItem CatalogItem { get; } public int StockUnits { get; } public double UnitFulfillmentCost { get; } }
        /// <summary>
        /// Pairs a delivery candidate with the number of its units assigned to a contract.
        /// </summary>
        private readonly struct ContractDeliveryAllocation { public ContractDeliveryAllocation(ContractDeliveryCandidate candidate, int unitsToDeliver) { Candidate = candidate; UnitsToDeliver = unitsToDeliver; } public ContractDeliveryCandidate Candidate { get; } public int UnitsToDeliver { get; } }
        /// <summary>
        /// Null id and display name become empty strings. The texture is stored as given and may be
        /// null.
        /// </summary>
        private readonly struct AircraftPictureOption { public AircraftPictureOption(string id, string displayName, Texture2D texture) { Id = id ?? string.Empty; DisplayName = displayName ?? string.Empty; Texture = texture; } public string Id { get; } public string DisplayName { get; } public Texture2D Texture { get; } }
        /// <summary>
        /// Null line lists become empty ones, so the tooltip body can count and read every list.
        /// </summary>
        private readonly partial struct ModifierTooltipDefinition { public ModifierTooltipDefinition(string id, string title, IReadOnlyList<string> positiveLines, IReadOnlyList<string> negativeLines, IReadOnlyList<string> neutralLines) { Id = id; Title = title; PositiveLines = positiveLines ?? Array.Empty<string>(); NegativeLines = negativeLines ?? Array.Empty<string>(); NeutralLines = neutralLines ?? Array.Empty<string>(); } public string Id { get; } public string Title { get; } public IReadOnlyList<string> PositiveLines { get; } public IReadOnlyList<string> NegativeLines { get; } public IReadOnlyList<string> NeutralLines { get; } }
        /// <summary>
        /// Pairs a tooltip definition with the screen point it is anchored to.
        /// </summary>
        private readonly struct ModifierTooltipFrameEntry { public ModifierTooltipFrameEntry(ModifierTooltipDefinition definition, Vector2 anchorScreen) { Definition = definition; AnchorScreen = anchorScreen; } public ModifierTooltipDefinition Definition { get; } public Vector2 AnchorScreen { get; } }
        /// <summary>
        /// Source for a new engine version. The engine type and cylinder count are locked from the
        /// source, and null parameters become a fresh EngineParameters. The source year falls back
        /// to the simulation start year, and the variant year falls back to the source year.
        /// InitialResearchYear returns the source year, not the variant year.
        /// </summary>
        private sealed class EngineVersionDevelopmentContext { public EngineVersionDevelopmentContext(string sourceResearchId, string sourceDisplayName, EngineType lockedEngineType, int lockedCylinderCount, EngineParameters sourceParameters, int sourceDevelopmentStartedYear, int variantDevelopmentStartedYear) { SourceResearchId = sourceResearchId ?? string.Empty; SourceDisplayName = sourceDisplayName ?? string.Empty; LockedEngineType = lockedEngineType; LockedCylinderCount = lockedCylinderCount; SourceParameters = sourceParameters?.Clone() ?? new EngineParameters(); SourceDevelopmentStartedYear = NormalizeRequiredYear(sourceDevelopmentStartedYear, SimulationDate.GalviVoStart.Year); VariantDevelopmentStartedYear = NormalizeRequiredYear(variantDevelopmentStartedYear, SourceDevelopmentStartedYear); } public string SourceResearchId { get; } public string SourceDisplayName { get; } public EngineType LockedEngineType { get; } public int LockedCylinderCount { get; } public EngineParameters SourceParameters { get; } public int SourceDevelopmentStartedYear { get; } public int VariantDevelopmentStartedYear { get; } public int InitialResearchYear { get { return SourceDevelopmentStartedYear; } } }
        /// <summary>
        /// Source for a new aircraft type version. Null strings become empty, but a null family
        /// definition throws. Years fall back as in the engine context: source to the simulation
        /// start year, variant to source. InitialResearchYear is the source year.
        /// </summary>
        private sealed class TypeVersionDevelopmentContext { public TypeVersionDevelopmentContext(string sourceTypeResearchId, string sourceDisplayName, string sourceFamilyId, string sourceFamilyDisplayName, string sourceEngineResearchId, AircraftFamilyDefinition sourceFamilyDefinition, int sourceDevelopmentStartedYear, int variantDevelopmentStartedYear) { SourceTypeResearchId = sourceTypeResearchId ?? string.Empty; SourceDisplayName = sourceDisplayName ?? string.Empty; SourceFamilyId = sourceFamilyId ?? string.Empty; SourceFamilyDisplayName = sourceFamilyDisplayName ?? string.Empty; SourceEngineResearchId = sourceEngineResearchId ?? string.Empty; SourceFamilyDefinition = sourceFamilyDefinition ?? throw new ArgumentNullException(nameof(sourceFamilyDefinition)); SourceDevelopmentStartedYear = NormalizeRequiredYear(sourceDevelopmentStartedYear, SimulationDate.GalviVoStart.Year); VariantDevelopmentStartedYear = NormalizeRequiredYear(variantDevelopmentStartedYear, SourceDevelopmentStartedYear); } public string SourceTypeResearchId { get; } public string SourceDisplayName { get; } public string SourceFamilyId { get; } public string SourceFamilyDisplayName { get; } public string SourceEngineResearchId { get; } public AircraftFamilyDefinition SourceFamilyDefinition { get; } public int SourceDevelopmentStartedYear { get; } public int VariantDevelopmentStartedYear { get; } public int InitialResearchYear { get { return SourceDevelopmentStartedYear; } } }
        /// <summary>
        /// A saved engine design with its research identity and dates. Approval and frozen date can
        /// change after construction, but only through the methods below.
        /// </summary>
        private sealed class SavedEngineDesign
        {
            /// <summary>
            /// Unpacks the engine's definition and parameters and forwards them, with every
            /// optional argument, to the main constructor.
            /// </summary>
            public SavedEngineDesign(string name, string researchId, Engine engine, int developmentStartedYear, int variantDevelopmentStartedYear, int? versionDevelopmentBaselineYear = null, string sourceResearchId = "", int? approvedYear = null, int? frozenYear = null, int? frozenMonth = null) : this(name, researchId, engine.Definition, engine.Parameters, developmentStartedYear, variantDevelopmentStartedYear, versionDevelopmentBaselineYear, sourceResearchId, approvedYear, frozenYear, frozenMonth) { }
            /// <summary>
            /// Assignment order matters. DevelopmentStartedYear falls back to the normalised
            /// baseline year, then to the simulation start year, and both
            /// VariantDevelopmentStartedYear and the baseline default rely on it being set first. A
            /// null definition or null parameters throws, and the stored parameters come from
            /// Clone. The frozen date is applied last through SetFrozenDate, so an invalid pair
            /// leaves both parts empty.
            /// </summary>
            public SavedEngineDesign(string name, string researchId, EngineDefinition definition, EngineParameters parameters, int developmentStartedYear, int variantDevelopmentStartedYear, int? versionDevelopmentBaselineYear = null, string sourceResearchId = "", int? approvedYear = null, int? frozenYear = null, int? frozenMonth = null) { Name = name; ResearchId = researchId; Definition = definition ?? throw new ArgumentNullException(nameof(definition)); Parameters = parameters?.Clone() ?? throw new ArgumentNullException(nameof(parameters)); DevelopmentStartedYear = NormalizeRequiredYear(developmentStartedYear, NormalizeOptionalYear(versionDevelopmentBaselineYear) ?? SimulationDate.GalviVoStart.Year); VariantDevelopmentStartedYear = NormalizeRequiredYear(variantDevelopmentStartedYear, DevelopmentStartedYear); VersionDevelopmentBaselineYear = NormalizeOptionalYear(versionDevelopmentBaselineYear) ?? DevelopmentStartedYear; SourceResearchId = sourceResearchId ?? string.Empty; ApprovedYear = NormalizeOptionalYear(approvedYear); SetFrozenDate(frozenYear, frozenMonth); }
            public string Name { get; }
            public string ResearchId { get; }
            public EngineDefinition Definition { get; }
            public EngineParameters Parameters { get; }
            public int DevelopmentStartedYear { get; }
            public int VariantDevelopmentStartedYear { get; }
            public int? VersionDevelopmentBaselineYear { get; }
            public string SourceResearchId { get; }
            /// <summary>
            /// Changed only through SetApprovedYear, which passes the value through
            /// NormalizeOptionalYear.
            /// </summary>
            public int? ApprovedYear { get; private set; }
            public int? FrozenYear { get; private set; }
            public int? FrozenMonth { get; private set; }
            /// <summary>
            /// A frozen date counts only when both year and month are present.
            /// </summary>
            public bool HasFrozenDate { get { return FrozenYear.HasValue && FrozenMonth.HasValue; } }
            /// <summary>
            /// A source id that is null, empty or whitespace marks a fresh design rather than a
            /// version of another engine.
            /// </summary>
            public bool IsVersionDevelopment { get { return !string.IsNullOrWhiteSpace(SourceResearchId); } }
            public void SetApprovedYear(int? approvedYear) { ApprovedYear = NormalizeOptionalYear(approvedYear); }
            /// <summary>
            /// Null clears both parts. Otherwise the year and month are each normalised on their
            /// own and stored.
            /// </summary>
            public void SetFrozenDate(SimulationDate? date) { if (!date.HasValue) { FrozenYear = null; FrozenMonth = null; return; } FrozenYear = NormalizeOptionalYear(date.Value.Year); FrozenMonth = NormalizeOptionalMonth(date.Value.Month); }
            /// <summary>
            /// Stores the date only when the pair forms a valid simulation date. Any other pair
            /// clears both parts, so no half date is ever kept.
            /// </summary>
            public void SetFrozenDate(int? year, int? month) { if (TryCreateSimulationDate(year, month, out SimulationDate date)) { SetFrozenDate(date); return; } FrozenYear = null; FrozenMonth = null; }
            /// <summary>
            /// Rebuilds the date from the stored parts. It returns false when either part is
            /// missing or the pair is not accepted.
            /// </summary>
            public bool TryGetFrozenDate(out SimulationDate date) { return TryCreateSimulationDate(FrozenYear, FrozenMonth, out date); }
        }
    }
}
