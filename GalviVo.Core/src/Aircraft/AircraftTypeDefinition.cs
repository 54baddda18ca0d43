/*
 * Describes one aircraft type as init-only settings with defaults, plus engine and airframe delta
 * objects and research points, and checks the whole definition through Validate. Validate runs its
 * checks in a fixed order, throws on the first failure, and hands parts of the work to the
 * snapshot, the research points, the propulsion selection check and the lifecycle checks.
 * TypeResearchModifierPoints is the only member type here with mutable setters, so Clone gives an
 * independent copy. AirframeParameterDelta has only data members: numeric deltas default to zero
 * and nullable overrides default to null.
 */
using System;
using GalviVo.Core.Airframes;

namespace GalviVo.Core.Aircraft
{
    /// <summary>
    /// One sparse development direction. Type-specific final bonuses are stored on
    /// this node rather than being added to the more general line state.
    /// </summary>
    public sealed class AircraftTypeDefinition
    {
        /// <summary>
        /// Validate accepts only 1 or 2, and version 2 also requires TechnologySnapshot to be set.
        /// </summary>
        public int TechnologyModelVersion { get; init; } = 1;
        public AirframeTechnologySnapshot? TechnologySnapshot { get; init; }
        public string Id { get; init; } = string.Empty;
        public string FamilyId { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
        public EngineParameterDelta EngineDelta { get; init; } = new();
        public AirframeParameterDelta AirframeDelta { get; init; } = new();
        /// <summary>
        /// The default of three blades is checked together with PropellerPitch by
        /// PropulsionInstallationCalculator.ValidateSelections.
        /// </summary>
        public int PropellerBladeCount { get; init; } = 3;
        public PropellerPitch PropellerPitch { get; init; }
        public AircraftNavigationEquipment NavigationEquipment { get; init; }
        public bool HasPassengerCabin { get; init; }
        public bool HasCargoSpace { get; init; }
        public double WeaponPayloadKilograms { get; init; }
        public bool HasSpecialEquipment { get; init; }
        public bool HasCombatEquipment { get; init; }
        public TypeResearchModifierPoints ResearchModifiers { get; init; } = new();
        public int ConstructionDurabilityLevel { get; init; }
        /// <summary>
        /// Validate passes ServiceIntervalHours to the lifecycle calculator, and requires
        /// GuaranteedSupportMonths to be strictly positive, so a value of zero is rejected.
        /// </summary>
        public int ServiceIntervalHours { get; init; } = 1000;
        public int GuaranteedSupportMonths { get; init; } = 120;

        /// <summary>
        /// Returns nothing when the definition is valid, so callers rely on the exception type and
        /// parameter name to learn which rule failed; the order of checks decides which error is
        /// reported when several rules are broken.
        /// </summary>
        public void Validate()
        {
            if (TechnologyModelVersion != 1 &&
                TechnologyModelVersion != 2)
            {
                throw new ArgumentOutOfRangeException(nameof(TechnologyModelVersion));
            }

            // The snapshot is validated before the version check, so a snapshot that is present
            // but invalid fails even under version 1.
            TechnologySnapshot?.Validate();
            if (TechnologyModelVersion == 2 &&
                TechnologySnapshot == null)
            {
                throw new InvalidOperationException(
                    "Weighted technology requires a frozen type snapshot.");
            }

            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new ArgumentException("Type id cannot be empty.", nameof(Id));
            }

            if (string.IsNullOrWhiteSpace(FamilyId))
            {
                throw new ArgumentException("Type family id cannot be empty.", nameof(FamilyId));
            }

            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                throw new ArgumentException("Type display name cannot be empty.", nameof(DisplayName));
            }

            // Casting an arbitrary integer to the enum compiles, so IsDefined is what rejects
            // values that have no named member.
            if (!Enum.IsDefined(typeof(AircraftNavigationEquipment), NavigationEquipment))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(NavigationEquipment),
                    "Navigation equipment must be a defined value.");
            }

            // NaN compares false with zero and positive infinity is not negative, so the two extra
            // checks are needed to keep the value finite.
            if (WeaponPayloadKilograms < 0d ||
                double.IsNaN(WeaponPayloadKilograms) ||
                double.IsInfinity(WeaponPayloadKilograms))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(WeaponPayloadKilograms),
                    "Weapon payload must be a finite value >= 0.");
            }

            // The property defaults to a new instance, but an object initializer can still set it
            // to null.
            if (ResearchModifiers is null)
            {
                throw new ArgumentNullException(nameof(ResearchModifiers), "Research modifiers cannot be null.");
            }

            ResearchModifiers.Validate();
            // The type has no engine layout of its own, so the blade count and pitch are checked
            // against EngineLayout.Automatic.
            PropulsionInstallationCalculator.ValidateSelections(
                EngineLayout.Automatic,
                PropellerPitch,
                PropellerBladeCount);
            Fleet.LifecycleCalculator.ValidateDurability(ConstructionDurabilityLevel);
            Fleet.LifecycleCalculator.ValidateServiceInterval(ServiceIntervalHours);
            if (GuaranteedSupportMonths <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(GuaranteedSupportMonths));
            }
        }
    }

    /// <summary>
    /// Independent 0-10 receiving points for three command tabs.
    /// </summary>
    public sealed class TypeResearchModifierPoints
    {
        /// <summary>
        /// Shared upper bound for ClampPoints and ThrowIfOutOfRange, so the two always agree on the
        /// valid range of 0 to 10.
        /// </summary>
        public const int MaxPointsPerCategory = 10;

        public int ReliabilityPoints { get; set; }
        public int ProductionOptimizationPoints { get; set; }
        public int FastDevelopmentPoints { get; set; }

        public TypeResearchModifierPoints Clone()
        {
            return new TypeResearchModifierPoints
            {
                ReliabilityPoints = ReliabilityPoints,
                ProductionOptimizationPoints = ProductionOptimizationPoints,
                FastDevelopmentPoints = FastDevelopmentPoints
            };
        }

        public void Validate()
        {
            ThrowIfOutOfRange(ReliabilityPoints, nameof(ReliabilityPoints));
            ThrowIfOutOfRange(ProductionOptimizationPoints, nameof(ProductionOptimizationPoints));
            ThrowIfOutOfRange(FastDevelopmentPoints, nameof(FastDevelopmentPoints));
        }

        /// <summary>
        /// Never throws, unlike Validate: -3 becomes 0, 14 becomes 10, and 7 stays 7.
        /// </summary>
        public static int ClampPoints(int points)
        {
            if (points < 0)
            {
                return 0;
            }

            return points > MaxPointsPerCategory ? MaxPointsPerCategory : points;
        }

        private static void ThrowIfOutOfRange(int points, string name)
        {
            if (points < 0 || points > MaxPointsPerCategory)
            {
                throw new ArgumentOutOfRangeException(
                    name,
                    $"Points must be within [0, {MaxPointsPerCategory}].");
            }
        }
    }

    /// <summary>
    /// An instance created with new() has every override set to null and every delta set to zero.
    /// </summary>
    public sealed class AirframeParameterDelta
    {
        public int? EngineCountOverride { get; init; }
        public double WingAreaSquareMetersDelta { get; init; }
        public double FuelAmountLitersDelta { get; init; }
        public int? PrecisionEngineeringLevelOverride { get; init; }
        public double? PayloadLimitKilogramsOverride { get; init; }
        public int CrewCountDelta { get; init; }
        public WingPosition? WingPositionOverride { get; init; }
        public WingShape? WingShapeOverride { get; init; }
        public WingProfileType? WingProfileOverride { get; init; }
        public TailType? TailTypeOverride { get; init; }
        public FlapType? FlapTypeOverride { get; init; }
        public bool? HasLeadingEdgeFlapsOverride { get; init; }
        public bool? HasBackupSystemsOverride { get; init; }
        public LandingGearType? LandingGearTypeOverride { get; init; }
        public double EngineCowlingDelta { get; init; }
        public double AerodynamicCleanlinessPercentDelta { get; init; }
        public RunwayType? RunwayTypeOverride { get; init; }
    }
}
