using System;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Engines;
using GalviVo.Core.Math;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Defines one aircraft type family that is locked to specific engine and airframe definitions.
/// </summary>
public sealed class AircraftFamilyDefinition
{
    /// <summary>
    /// Gets the stable unique family id.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Gets the localization-neutral display name.
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the locked engine definition id.
    /// </summary>
    public string EngineDefinitionId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the locked airframe definition id.
    /// </summary>
    public string AirframeDefinitionId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the locked engine type compatibility enforced against the referenced engine definition.
    /// </summary>
    public EngineType LockedEngineType { get; init; }

    /// <summary>
    /// Gets the engine family policy enforced when the family is created from an engine or runtime snapshot.
    /// </summary>
    public AircraftAllowedEngineFamily AllowedEngineFamily { get; init; }

    /// <summary>
    /// Gets the general construction standard of the family.
    /// </summary>
    public AircraftConstructionStandard ConstructionStandard { get; init; } = AircraftConstructionStandard.Civil;

    /// <summary>
    /// Gets the high-level engine classification enforced against the runtime engine definition.
    /// </summary>
    public AircraftEngineClassification EngineClassification { get; init; }

    /// <summary>
    /// Gets the locked structure type compatibility.
    /// </summary>
    public StructureType LockedStructureType { get; init; }

    /// <summary>
    /// Gets the locked engine install count.
    /// </summary>
    public int LockedEngineCount { get; init; } = 1;

    /// <summary>
    /// Gets the locked material type compatibility.
    /// </summary>
    public MaterialType LockedMaterialType { get; init; }

    /// <summary>
    /// Gets the physical layout of the installed engines.
    /// </summary>
    public EngineLayout EngineLayout { get; init; }

    /// <summary>
    /// Gets the optional reference wing area.
    /// </summary>
    public double? ReferenceWingAreaSquareMeters { get; init; }

    /// <summary>
    /// Gets the family wing aspect ratio class.
    /// </summary>
    public AircraftWingAspectRatio WingAspectRatio { get; init; }

    /// <summary>
    /// Gets the optional locked wing shape.
    /// </summary>
    public WingShape? LockedWingShape { get; init; }

    /// <summary>
    /// Gets the optional locked wing position relative to the fuselage.
    /// </summary>
    public WingPosition? LockedWingPosition { get; init; }

    /// <summary>
    /// Gets the aircraft category assigned to this family.
    /// </summary>
    public AircraftCategory Category { get; init; }

    /// <summary>
    /// Gets the base development cost.
    /// </summary>
    public double BaseDevelopmentCost { get; init; } = 85_000d;

    /// <summary>
    /// Gets the base development man-days.
    /// </summary>
    public double BaseDevelopmentManDays { get; init; } = 230d;

    /// <summary>
    /// Gets the family-wide research modifier rows.
    /// </summary>
    public TypeResearchModifierPoints ResearchModifiers { get; init; } = new();

    /// <summary>
    /// Gets the historical campaign-wide technology modifiers inherited by the installed engine.
    /// </summary>
    public HistoricalCampaignTechnologyModifiers? InstalledEngineTechnologyModifiers { get; init; }

    /// <summary>
    /// Gets the engine-only research modifier rows.
    /// </summary>
    public TypeResearchModifierPoints InstalledEngineResearchModifiers { get; init; } = new();

    /// <summary>
    /// Gets the technology snapshot installed on this type, or null when none is set.
    /// </summary>
    public AirframeTechnologySnapshot TechnologySnapshot { get; init; }

    /// <summary>
    /// Gets the immutable baseline engine parameters for the family.
    /// </summary>
    public EngineParameters BaseEngineParameters { get; init; } = new();

    /// <summary>
    /// Gets the immutable baseline airframe parameters for the family.
    /// </summary>
    public AirframeParameters BaseAirframeParameters { get; init; } = new();

    /// <summary>
    /// Validates identity fields and both embedded base parameter blocks.
    /// </summary>
    public void Validate()
    {
        // Validation stops at the first failing rule, so a definition with several faults reports
        // only the earliest one in this order.
        if (string.IsNullOrWhiteSpace(Id))
        {
            throw new ArgumentException("Family id cannot be empty.", nameof(Id));
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            throw new ArgumentException("Family display name cannot be empty.", nameof(DisplayName));
        }

        if (string.IsNullOrWhiteSpace(EngineDefinitionId))
        {
            throw new ArgumentException("Family engine definition id cannot be empty.", nameof(EngineDefinitionId));
        }

        if (string.IsNullOrWhiteSpace(AirframeDefinitionId))
        {
            throw new ArgumentException("Family airframe definition id cannot be empty.", nameof(AirframeDefinitionId));
        }

        // Six is the hard upper bound on installed engines; zero engines is rejected, so every
        // family is powered.
        if (LockedEngineCount < 1 || LockedEngineCount > 6)
        {
            throw new ArgumentOutOfRangeException(nameof(LockedEngineCount), "Locked engine count must be within [1, 6].");
        }

        // Enum.IsDefined guards against values cast from integers, such as those read from JSON,
        // which would otherwise slip past the switch-based policy checks and fall into their
        // default false branches.
        if (!Enum.IsDefined(typeof(AircraftAllowedEngineFamily), AllowedEngineFamily))
        {
            throw new ArgumentOutOfRangeException(nameof(AllowedEngineFamily), "Allowed engine family must be a defined value.");
        }

        if (!Enum.IsDefined(typeof(AircraftConstructionStandard), ConstructionStandard))
        {
            throw new ArgumentOutOfRangeException(nameof(ConstructionStandard), "Construction standard must be a defined value.");
        }

        if (!Enum.IsDefined(typeof(AircraftEngineClassification), EngineClassification))
        {
            throw new ArgumentOutOfRangeException(nameof(EngineClassification), "Engine classification must be a defined value.");
        }

        if (!Enum.IsDefined(typeof(AircraftWingAspectRatio), WingAspectRatio))
        {
            throw new ArgumentOutOfRangeException(nameof(WingAspectRatio), "Wing aspect ratio must be a defined value.");
        }

        // A null wing area means no reference value and skips the check; a present value must be
        // finite and within 1 to 1000 square meters, so NaN or infinity fail before the range
        // test.
        if (ReferenceWingAreaSquareMeters is not null)
        {
            Numeric.ThrowIfNotFinite(ReferenceWingAreaSquareMeters.Value, nameof(ReferenceWingAreaSquareMeters));

            if (ReferenceWingAreaSquareMeters.Value < 1d || ReferenceWingAreaSquareMeters.Value > 1000d)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(ReferenceWingAreaSquareMeters),
                    "Reference wing area must be within [1, 1000] m2.");
            }
        }

        // Null wing shape or position means unlocked and is accepted; only a present value must be
        // a defined enum member.
        if (LockedWingShape is not null && !Enum.IsDefined(typeof(WingShape), LockedWingShape.Value))
        {
            throw new ArgumentOutOfRangeException(nameof(LockedWingShape), "Locked wing shape must be a defined value.");
        }

        if (LockedWingPosition is not null && !Enum.IsDefined(typeof(WingPosition), LockedWingPosition.Value))
        {
            throw new ArgumentOutOfRangeException(nameof(LockedWingPosition), "Locked wing position must be a defined value.");
        }

        // The profile is fetched only for its side effect of rejecting a category the catalog does
        // not know; the result is discarded.
        _ = AircraftCategoryCatalog.GetProfile(Category);

        // Zero cost and zero man-days are allowed; only negative values are rejected.
        if (BaseDevelopmentCost < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(BaseDevelopmentCost), "Base development cost must be >= 0.");
        }

        if (BaseDevelopmentManDays < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(BaseDevelopmentManDays), "Base development man-days must be >= 0.");
        }

        // The technology snapshot is optional, so it is validated only when set, while both base
        // parameter blocks are always validated.
        BaseEngineParameters.Validate();
        TechnologySnapshot?.Validate();
        BaseAirframeParameters.Validate();
        // The layout is checked against the locked engine type and count together, so changing any
        // of the three can invalidate a definition that passed before.
        PropulsionInstallationCalculator.ValidateLayout(EngineLayout, LockedEngineType, LockedEngineCount);

        // The modifier rows default to empty instances but can still be nulled through an init
        // setter, so they are checked explicitly before their own validation runs.
        if (ResearchModifiers is null)
        {
            throw new ArgumentNullException(nameof(ResearchModifiers));
        }

        if (InstalledEngineResearchModifiers is null)
        {
            throw new ArgumentNullException(nameof(InstalledEngineResearchModifiers));
        }

        ResearchModifiers.Validate();
        InstalledEngineResearchModifiers.Validate();
    }

    /// <summary>
    /// Returns a copy with new installed-engine technology modifiers, keeping both research
    /// modifier rows and the current snapshot. Passing null clears the modifiers.
    /// </summary>
    public AircraftFamilyDefinition WithInstalledEngineTechnologyModifiers(
        HistoricalCampaignTechnologyModifiers? modifiers)
    {
        return CopyWithModifiers(modifiers, ResearchModifiers, InstalledEngineResearchModifiers);
    }

    /// <summary>
    /// replaceSnapshot is needed because a null snapshot argument cannot otherwise be told apart
    /// from keeping the current one; this overload is the only way to clear or replace the
    /// snapshot.
    /// </summary>
    public AircraftFamilyDefinition WithTechnologySnapshot(AirframeTechnologySnapshot snapshot)
    {
        return CopyWithModifiers(
            InstalledEngineTechnologyModifiers,
            ResearchModifiers,
            InstalledEngineResearchModifiers,
            snapshot,
            replaceSnapshot: true);
    }

    /// <summary>
    /// Returns a copy with new family-wide research rows; null becomes an empty row set rather than
    /// null.
    /// </summary>
    public AircraftFamilyDefinition WithResearchModifiers(TypeResearchModifierPoints modifiers)
    {
        return CopyWithModifiers(
            InstalledEngineTechnologyModifiers,
            modifiers,
            InstalledEngineResearchModifiers);
    }

    /// <summary>
    /// Returns a copy with new engine-only research rows; null becomes an empty row set.
    /// </summary>
    public AircraftFamilyDefinition WithInstalledEngineResearchModifiers(TypeResearchModifierPoints modifiers)
    {
        return CopyWithModifiers(
            InstalledEngineTechnologyModifiers,
            ResearchModifiers,
            modifiers);
    }

    /// <summary>
    /// Shared copy routine for the modifier setters. Every mutable block is cloned so that the copy
    /// and this instance share no parameter or modifier objects, while the snapshot reference is
    /// carried over as is. Any property added to the class must also be added here and in
    /// WithInstalledEngine, or copies will silently reset it to its default.
    /// </summary>
    private AircraftFamilyDefinition CopyWithModifiers(
        HistoricalCampaignTechnologyModifiers? modifiers,
        TypeResearchModifierPoints researchModifiers,
        TypeResearchModifierPoints engineResearchModifiers,
        AirframeTechnologySnapshot? snapshot = null,
        bool replaceSnapshot = false)
    {
        // Technology modifiers are passed through Sanitize, so a copy can hold different values
        // from those the caller supplied.
        var copy = new AircraftFamilyDefinition
        {
            Id = Id,
            DisplayName = DisplayName,
            EngineDefinitionId = EngineDefinitionId,
            AirframeDefinitionId = AirframeDefinitionId,
            LockedEngineType = LockedEngineType,
            AllowedEngineFamily = AllowedEngineFamily,
            ConstructionStandard = ConstructionStandard,
            EngineClassification = EngineClassification,
            LockedStructureType = LockedStructureType,
            LockedMaterialType = LockedMaterialType,
            LockedEngineCount = LockedEngineCount,
            EngineLayout = EngineLayout,
            ReferenceWingAreaSquareMeters = ReferenceWingAreaSquareMeters,
            WingAspectRatio = WingAspectRatio,
            LockedWingShape = LockedWingShape,
            LockedWingPosition = LockedWingPosition,
            Category = Category,
            TechnologySnapshot = replaceSnapshot ? snapshot : TechnologySnapshot,
            ResearchModifiers = researchModifiers?.Clone() ?? new(),
            InstalledEngineResearchModifiers = engineResearchModifiers?.Clone() ?? new(),
            InstalledEngineTechnologyModifiers = modifiers is null
                ? null
                : HistoricalCampaignTechnologyModifiers.Sanitize(modifiers.Value),
            BaseEngineParameters = BaseEngineParameters.Clone(),
            BaseAirframeParameters = BaseAirframeParameters.Clone(),
            BaseDevelopmentCost = BaseDevelopmentCost,
            BaseDevelopmentManDays = BaseDevelopmentManDays
        };
        return copy;
    }

    /// <summary>
    /// Swaps the installed engine while keeping the airframe, category and family-wide research.
    /// Engine-only research and engine technology modifiers are not inherited from this instance:
    /// omitted arguments yield empty rows and null modifiers. The result is not validated here.
    /// </summary>
    public AircraftFamilyDefinition WithInstalledEngine(
        string engineDefinitionId,
        EngineType engineType,
        EngineParameters engineParameters,
        HistoricalCampaignTechnologyModifiers? technologyModifiers = null,
        TypeResearchModifierPoints? researchModifiers = null)
    {
        if (string.IsNullOrWhiteSpace(engineDefinitionId))
        {
            throw new ArgumentException("Engine definition id cannot be empty.", nameof(engineDefinitionId));
        }

        if (engineParameters is null)
        {
            throw new ArgumentNullException(nameof(engineParameters));
        }

        // Both the family policy and the classification must accept the engine type; either one
        // alone can reject it. For example, a Piston classification with an Any policy still
        // rejects a Turbofan.
        if (!AircraftEngineFamilyCompatibility.IsEngineTypeAllowed(AllowedEngineFamily, engineType))
        {
            throw new InvalidOperationException($"Engine type '{engineType}' is not allowed for family policy '{AllowedEngineFamily}'.");
        }

        if (!AircraftEngineClassificationCompatibility.IsEngineTypeAllowed(EngineClassification, engineType))
        {
            throw new InvalidOperationException($"Engine type '{engineType}' does not match family classification '{EngineClassification}'.");
        }

        var copy = new AircraftFamilyDefinition
        {
            Id = Id,
            DisplayName = DisplayName,
            EngineDefinitionId = engineDefinitionId,
            AirframeDefinitionId = AirframeDefinitionId,
            LockedEngineType = engineType,
            AllowedEngineFamily = AllowedEngineFamily,
            ConstructionStandard = ConstructionStandard,
            EngineClassification = EngineClassification,
            LockedStructureType = LockedStructureType,
            LockedMaterialType = LockedMaterialType,
            LockedEngineCount = LockedEngineCount,
            EngineLayout = EngineLayout,
            ReferenceWingAreaSquareMeters = ReferenceWingAreaSquareMeters,
            WingAspectRatio = WingAspectRatio,
            LockedWingShape = LockedWingShape,
            LockedWingPosition = LockedWingPosition,
            Category = Category,
            TechnologySnapshot = TechnologySnapshot,
            ResearchModifiers = ResearchModifiers.Clone(),
            InstalledEngineResearchModifiers = researchModifiers?.Clone() ?? new(),
            InstalledEngineTechnologyModifiers = technologyModifiers is null
                ? null
                : HistoricalCampaignTechnologyModifiers.Sanitize(technologyModifiers.Value),
            BaseEngineParameters = engineParameters.Clone(),
            BaseAirframeParameters = BaseAirframeParameters.Clone(),
            BaseDevelopmentCost = BaseDevelopmentCost,
            BaseDevelopmentManDays = BaseDevelopmentManDays
        };
        return copy;
    }
}
