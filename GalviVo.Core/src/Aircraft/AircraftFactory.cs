/*
 * Builds one immutable Aircraft from a family definition and one of its types. The family and type
 * are validated and matched by id, and the engine lock is checked. The family's base engine and
 * airframe parameters then receive the type's deltas, the family's locked airframe values and the
 * type's propeller settings. The results go through the injected builders and the performance
 * calculator, then research modifiers and the lifecycle calculation. Development cost is computed
 * last by comparing the pre-delta baselines with the final parameters. The injected collaborators
 * are only read; the static helpers share no state.
 */
using System;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Data;
using GalviVo.Core.Engines;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Assembles full aircraft from repository definitions and type variation rules.
/// </summary>
public sealed class AircraftFactory
{
    /// <summary>
    /// All six collaborators are set once by the constructor, which rejects null for each, so
    /// CreateAircraft never needs null checks on them.
    /// </summary>
    private readonly EngineBuilder _engineBuilder;
    private readonly AirframeBuilder _airframeBuilder;
    private readonly AircraftPerformanceCalculator _performanceCalculator;
    private readonly DevelopmentCostCalculator _developmentCostCalculator;
    private readonly IEngineDefinitionRepository _engineRepository;
    private readonly IAirframeDefinitionRepository _airframeRepository;

    /// <summary>
    /// Initializes a new aircraft factory.
    /// </summary>
    public AircraftFactory(
        EngineBuilder engineBuilder,
        AirframeBuilder airframeBuilder,
        AircraftPerformanceCalculator performanceCalculator,
        DevelopmentCostCalculator developmentCostCalculator,
        IEngineDefinitionRepository engineRepository,
        IAirframeDefinitionRepository airframeRepository)
    {
        _engineBuilder = engineBuilder ?? throw new ArgumentNullException(nameof(engineBuilder));
        _airframeBuilder = airframeBuilder ?? throw new ArgumentNullException(nameof(airframeBuilder));
        _performanceCalculator = performanceCalculator ?? throw new ArgumentNullException(nameof(performanceCalculator));
        _developmentCostCalculator = developmentCostCalculator ?? throw new ArgumentNullException(nameof(developmentCostCalculator));
        _engineRepository = engineRepository ?? throw new ArgumentNullException(nameof(engineRepository));
        _airframeRepository = airframeRepository ?? throw new ArgumentNullException(nameof(airframeRepository));
    }

    /// <summary>
    /// Creates a final assembled aircraft from family and type definitions.
    /// </summary>
    public Aircraft CreateAircraft(
        AircraftFamilyDefinition familyDefinition,
        AircraftTypeDefinition typeDefinition)
    {
        if (familyDefinition == null) throw new System.ArgumentNullException(nameof(familyDefinition));
        if (typeDefinition == null) throw new System.ArgumentNullException(nameof(typeDefinition));

        // Both definitions are validated before any of their ids are used for matching or
        // repository lookups.
        familyDefinition.Validate();
        typeDefinition.Validate();

        // The comparison is ordinal, so ids that differ only in letter case are rejected; the
        // exception names typeDefinition as the faulty argument.
        if (!string.Equals(familyDefinition.Id, typeDefinition.FamilyId, StringComparison.Ordinal))
        {
            throw new ArgumentException("Aircraft type family id must match the provided family.", nameof(typeDefinition));
        }

        // The engine definition is checked against the family's locks straight after lookup, so a
        // mismatched engine throws before any parameters are built.
        var engineDefinition = _engineRepository.GetById(familyDefinition.EngineDefinitionId);
        EnforceEngineLock(familyDefinition, engineDefinition);
        var airframeDefinition = _airframeRepository.GetById(familyDefinition.AirframeDefinitionId);

        // baseEngine and baseAirframe stay as the pre-delta baselines: the wing envelope check
        // reads the base wing area, and the development cost calculation compares both against the
        // final parameters.
        EngineParameters baseEngine = familyDefinition.BaseEngineParameters.Clone();
        AirframeParameters baseAirframe = familyDefinition.BaseAirframeParameters.Clone();

        EngineParameters finalEngine = ApplyEngineDelta(baseEngine, typeDefinition.EngineDelta);
        AirframeParameters finalAirframe = ApplyAirframeDelta(baseAirframe, typeDefinition.AirframeDelta);

        // === Structural locks (HARD) ===
        finalAirframe.StructureType = familyDefinition.LockedStructureType;
        // These assignments run after ApplyAirframeDelta, so the family's locked values replace
        // anything the type delta set for the same fields.
        finalAirframe.MaterialType = familyDefinition.LockedMaterialType;
        finalAirframe.ConstructionStandard = familyDefinition.ConstructionStandard;
        finalAirframe.EngineCount = familyDefinition.LockedEngineCount;
        finalAirframe.EngineLayout = familyDefinition.EngineLayout;
        // Propeller pitch and blade count are taken directly from the type definition rather than
        // from the family or the delta.
        finalAirframe.PropellerPitch = typeDefinition.PropellerPitch;
        finalAirframe.PropellerBladeCount = typeDefinition.PropellerBladeCount;
        ValidateTypeWingAreaWithinFamilyEnvelope(familyDefinition, baseAirframe.WingAreaSquareMeters, finalAirframe.WingAreaSquareMeters);

        // Validation runs only after deltas and locks are applied, so it checks the exact values
        // the builders will receive.
        finalEngine.Validate();
        finalAirframe.Validate();

        // The overload that takes technology modifiers is used only when the family has them. The
        // family's research modifiers are passed in both cases.
        Engine engine = familyDefinition.InstalledEngineTechnologyModifiers.HasValue
            ? _engineBuilder.Build(
                engineDefinition,
                finalEngine,
                familyDefinition.InstalledEngineTechnologyModifiers.Value,
                researchModifiers: familyDefinition.InstalledEngineResearchModifiers)
            : _engineBuilder.Build(
                engineDefinition,
                finalEngine,
                researchModifiers: familyDefinition.InstalledEngineResearchModifiers);
        // Only technology model version 2 resolves weighted effects, and it throws if the family
        // has no snapshot. Any other version yields null, which selects the plain airframe build
        // and is passed as null to the performance calculator.
        GalviVo.Core.Airframes.AirframeTechnologyEffects weightedEffects =
            typeDefinition.TechnologyModelVersion == 2
                ? GalviVo.Core.Airframes.AirframeTechnologyEffects.Resolve(
                    familyDefinition.TechnologySnapshot ?? throw new InvalidOperationException("Weighted technology requires a frozen family snapshot."),
                    typeDefinition.TechnologySnapshot)
                : null;
        Airframe airframe = weightedEffects is null
            ? _airframeBuilder.Build(airframeDefinition, finalAirframe)
            : _airframeBuilder.Build(airframeDefinition, finalAirframe, weightedEffects);

        AircraftPerformanceReport performance = _performanceCalculator.Calculate(
            engine,
            airframe,
            familyDefinition.Category,
            typeDefinition.NavigationEquipment,
            ResolveRoleModule(typeDefinition),
            typeDefinition.ConstructionDurabilityLevel,
            typeDefinition.ServiceIntervalHours,
            weightedEffects);

        // Family and type research modifiers are combined into one set of effects before they
        // adjust the performance report.
        var typeResearchModifiers = GalviVo.Core.Research.TypeResearchModifierCalculator.CalculateCombined(
            familyDefinition.ResearchModifiers,
            typeDefinition.ResearchModifiers);
        // The order matters: research effects adjust OverallReliability first, and the
        // expected-life calculation below then reads that adjusted reliability.
        performance = ApplyTypeResearchModifierEffects(performance, typeResearchModifiers);
        performance = performance with
        {
            ExpectedLifeHours = GalviVo.Core.Fleet.LifecycleCalculator.CalculateExpectedLifeHours(
                familyDefinition.Category,
                performance.OverallReliability,
                typeDefinition.ServiceIntervalHours,
                typeDefinition.ConstructionDurabilityLevel)
        };

        DevelopmentCostReport development = _developmentCostCalculator.Calculate(
            familyDefinition,
            baseEngine,
            finalEngine,
            baseAirframe,
            finalAirframe);

        return new Aircraft(
            familyDefinition,
            typeDefinition,
            engine,
            airframe,
            performance,
            development);
    }

    /// <summary>
    /// Returns the first role whose flag is set, in this priority order: passenger cabin, cargo,
    /// special equipment, combat. For example, a type with both a cabin and cargo space resolves to
    /// PassengerCabin. With no flag set, it returns NoRoleModule.
    /// </summary>
    private static GalviVo.Core.Balance.AircraftCategoryRoleRequirement ResolveRoleModule(
        AircraftTypeDefinition typeDefinition)
    {
        if (typeDefinition.HasPassengerCabin)
        {
            return GalviVo.Core.Balance.AircraftCategoryRoleRequirement.PassengerCabin;
        }

        if (typeDefinition.HasCargoSpace)
        {
            return GalviVo.Core.Balance.AircraftCategoryRoleRequirement.CargoSpace;
        }

        if (typeDefinition.HasSpecialEquipment)
        {
            return GalviVo.Core.Balance.AircraftCategoryRoleRequirement.SpecialEquipment;
        }

        if (typeDefinition.HasCombatEquipment)
        {
            return GalviVo.Core.Balance.AircraftCategoryRoleRequirement.CombatEquipment;
        }

        return GalviVo.Core.Balance.AircraftCategoryRoleRequirement.NoRoleModule;
    }

    /// <summary>
    /// Works on its own clone of the baseline. A null delta is replaced by a default-constructed
    /// one. Numeric deltas are added without limits, except cooling efficiency, which is clamped to
    /// [0, 1]; for example, 0.9 plus 0.2 gives 1.0. The boost type changes only when an override is
    /// present.
    /// </summary>
    private static EngineParameters ApplyEngineDelta(EngineParameters baseline, EngineParameterDelta delta)
    {
        if (baseline == null) throw new System.ArgumentNullException(nameof(baseline));
        if (delta == null) delta = new EngineParameterDelta();

        EngineParameters result = baseline.Clone();

        result.DisplacementLiters += delta.DisplacementLitersDelta;
        result.CompressionRatio += delta.CompressionRatioDelta;
        result.OptimizationAltitudeMeters += delta.OptimizationAltitudeMetersDelta;
        result.TurbineDiameterMeters += delta.TurbineDiameterMetersDelta;
        result.BypassRatio += delta.BypassRatioDelta;
        result.CoolingEfficiency = Numeric.Clamp(result.CoolingEfficiency + delta.CoolingEfficiencyDelta, 0.0, 1.0);

        if (delta.BoostTypeOverride != null)
        {
            result.BoostType = delta.BoostTypeOverride.Value;
        }

        return result;
    }

    /// <summary>
    /// Works on its own clone of the baseline, and a null delta becomes a default-constructed one.
    /// Wing area, fuel and crew count are added without limits. Engine cowling is clamped to [0.1,
    /// 0.9]; for example, 0.85 plus 0.1 gives 0.9. Aerodynamic cleanliness is clamped to [0, 20].
    /// Each optional override replaces its field only when it is non-null.
    /// </summary>
    private static AirframeParameters ApplyAirframeDelta(AirframeParameters baseline, AirframeParameterDelta delta)
    {
        if (baseline == null) throw new System.ArgumentNullException(nameof(baseline));
        if (delta == null) delta = new AirframeParameterDelta();

        AirframeParameters result = baseline.Clone();

        result.WingAreaSquareMeters += delta.WingAreaSquareMetersDelta;
        result.FuelAmountLiters += delta.FuelAmountLitersDelta;

        if (delta.PrecisionEngineeringLevelOverride != null)
        {
            result.PrecisionEngineeringLevel = delta.PrecisionEngineeringLevelOverride.Value;
        }

        // Unlike the other overrides, this is assigned unconditionally, so the baseline's payload
        // limit is always replaced by the delta's value.
        result.PayloadLimitKilograms = delta.PayloadLimitKilogramsOverride;
        result.CrewCount += delta.CrewCountDelta;
        result.EngineCowling = Numeric.Clamp(result.EngineCowling + delta.EngineCowlingDelta, 0.1, 0.9);
        result.AerodynamicCleanlinessPercent = Numeric.Clamp(result.AerodynamicCleanlinessPercent + delta.AerodynamicCleanlinessPercentDelta, 0.0, 20.0);

        if (delta.EngineCountOverride != null)
        {
            result.EngineCount = delta.EngineCountOverride.Value;
        }

        if (delta.WingPositionOverride != null)
        {
            result.WingPosition = delta.WingPositionOverride.Value;
        }

        if (delta.WingShapeOverride != null)
        {
            result.WingShape = delta.WingShapeOverride.Value;
        }

        if (delta.WingProfileOverride != null)
        {
            result.WingProfile = delta.WingProfileOverride.Value;
        }

        if (delta.TailTypeOverride != null)
        {
            result.TailType = delta.TailTypeOverride.Value;
        }

        if (delta.FlapTypeOverride != null)
        {
            result.FlapType = delta.FlapTypeOverride.Value;
        }

        if (delta.HasLeadingEdgeFlapsOverride != null)
        {
            result.HasLeadingEdgeFlaps = delta.HasLeadingEdgeFlapsOverride.Value;
        }

        if (delta.HasBackupSystemsOverride != null)
        {
            result.HasBackupSystems = delta.HasBackupSystemsOverride.Value;
        }

        if (delta.LandingGearTypeOverride != null)
        {
            result.LandingGearType = delta.LandingGearTypeOverride.Value;
        }

        if (delta.RunwayTypeOverride != null)
        {
            result.RunwayType = delta.RunwayTypeOverride.Value;
        }

        return result;
    }

    /// <summary>
    /// The allowed range is ±20% of the family's reference wing area, or of the base wing area when
    /// no reference is set. A 1e-9 tolerance lets values sitting on a bound pass despite
    /// floating-point error. For example, a reference of 20 gives [16, 24]: 24 passes and 25
    /// throws.
    /// </summary>
    private static void ValidateTypeWingAreaWithinFamilyEnvelope(
        AircraftFamilyDefinition familyDefinition,
        double baseWingAreaSquareMeters,
        double variantWingAreaSquareMeters)
    {
        double referenceWingAreaSquareMeters = familyDefinition.ReferenceWingAreaSquareMeters ?? baseWingAreaSquareMeters;
        double minimum = referenceWingAreaSquareMeters * 0.8;
        double maximum = referenceWingAreaSquareMeters * 1.2;
        if (variantWingAreaSquareMeters + 0.000000001 < minimum ||
            variantWingAreaSquareMeters - 0.000000001 > maximum)
        {
            throw new System.InvalidOperationException(
                $"Type wing area {variantWingAreaSquareMeters:0.###} m2 is outside the family envelope [{minimum:0.###}, {maximum:0.###}] m2.");
        }
    }

    /// <summary>
    /// Runs three checks in order: an exact match with the locked engine type, then the allowed
    /// engine family policy, then the engine classification. The first failing check throws, and
    /// its message names the engine definition id.
    /// </summary>
    private static void EnforceEngineLock(
        AircraftFamilyDefinition familyDefinition,
        EngineDefinition engineDefinition)
    {
        if (engineDefinition.EngineType != familyDefinition.LockedEngineType)
        {
            throw new InvalidOperationException(
                $"Family lock mismatch. Engine definition '{engineDefinition.Id}' is '{engineDefinition.EngineType}' but family requires '{familyDefinition.LockedEngineType}'.");
        }

        if (!AircraftEngineFamilyCompatibility.IsEngineTypeAllowed(
                familyDefinition.AllowedEngineFamily,
                engineDefinition.EngineType))
        {
            throw new InvalidOperationException(
                $"Family engine policy mismatch. Engine definition '{engineDefinition.Id}' is '{engineDefinition.EngineType}' but family allows '{familyDefinition.AllowedEngineFamily}'.");
        }

        if (!AircraftEngineClassificationCompatibility.IsEngineTypeAllowed(
                familyDefinition.EngineClassification,
                engineDefinition.EngineType))
        {
            throw new InvalidOperationException(
                $"Family engine classification mismatch. Engine definition '{engineDefinition.Id}' is '{engineDefinition.EngineType}' but family requires '{familyDefinition.EngineClassification}'.");
        }
    }

    /// <summary>
    /// Only the airframe share of production cost and man-days is scaled; the engine figures are
    /// carried over and added back into the totals. For example, an airframe cost of 1000 with a
    /// multiplier of 0.9 becomes 900, and the difference of -100 is recorded as a breakdown item.
    /// Reliability gets the delta added with a floor of 0.2 and no upper cap here.
    /// </summary>
    private static AircraftPerformanceReport ApplyTypeResearchModifierEffects(
        AircraftPerformanceReport performance,
        GalviVo.Core.Research.TypeResearchModifierEffects effects)
    {
        double originalAirframeCost = performance.AirframeProductionCost;
        double newAirframeCost = originalAirframeCost * effects.ProductionCostMultiplier;
        double originalAirframeMan = performance.AirframeProductionManDays;
        double newAirframeMan = originalAirframeMan * effects.ProductionManDaysMultiplier;

        double newReliability = System.Math.Max(0.2, performance.OverallReliability + effects.ReliabilityDelta);

        // The breakdown adjustments read performance's old totals, because the with-expression
        // evaluates them against the original record.
        return performance with
        {
            TotalProductionCost = newAirframeCost + performance.EnginesProductionCost,
            TotalProductionManDays = newAirframeMan + performance.EnginesProductionManDays,
            AirframeProductionCost = newAirframeCost,
            AirframeProductionManDays = newAirframeMan,
            CostBreakdown = AddResearchAdjustment(performance.CostBreakdown, performance.TotalProductionCost, newAirframeCost - originalAirframeCost),
            ProductionManDaysBreakdown = AddResearchAdjustment(performance.ProductionManDaysBreakdown, performance.TotalProductionManDays, newAirframeMan - originalAirframeMan),
            OverallReliability = newReliability
        };
    }

    /// <summary>
    /// Copies the existing items and appends one adjustment item. When there is no breakdown, a
    /// single "Aircraft" item holding the old total stands in for the items. For example, a total
    /// of 1500 with an adjustment of -100 gives items summing to 1400, matching the new total.
    /// </summary>
    private static GalviVo.Core.Production.ProductionBreakdown AddResearchAdjustment(
        GalviVo.Core.Production.ProductionBreakdown breakdown,
        double total,
        double adjustment)
    {
        var items = new System.Collections.Generic.List<GalviVo.Core.Production.ProductionBreakdownItem>();
        if (breakdown == null)
        {
            items.Add(new GalviVo.Core.Production.ProductionBreakdownItem("Aircraft", total));
        }
        else
        {
            items.AddRange(breakdown.Items);
        }

        items.Add(new GalviVo.Core.Production.ProductionBreakdownItem("Family + type production optimization (airframe/assembly)", adjustment));
        return new GalviVo.Core.Production.ProductionBreakdown(items);
    }
}
