using System;
using System.Collections.Generic;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Fleet
{
    public static class LifecycleBalance
    {
        /// <summary>
        /// Scaling coefficients per durability level of the lifecycle model.
        /// </summary>
        public const double StructuralMassPerDurabilityLevel = 0.02;
        public const double StructuralProductionPerDurabilityLevel = 0.035;
        public const double StructuralDragPerDurabilityLevel = 0.008;
        public const double LifetimePerDurabilityLevel = 0.08;

        /// <summary>Design reference life equal to 30,000 flight hours.</summary>
        public const double DesignReferenceLifeHours = 30_000;

        /// <summary>
        /// Design reliability reference at 80 percent.
        /// </summary>
        public const double ReliabilityReference = 0.8;

        /// <summary>
        /// Exponent of the reliability function.
        /// </summary>
        public const double ReliabilityExponent = 1.5;

        /// <summary>
        /// Exponent of the maintenance interval effect.
        /// </summary>
        public const double ServiceExponent = 0.2;

        public static double ReferenceReliability(AircraftCategory category) => category switch
        {
            AircraftCategory.LightSportAndRecreational or AircraftCategory.MilitaryTactical =>
                0.75,
            AircraftCategory.LightMultiRolePiston or AircraftCategory.SpecialCivil or
                AircraftCategory.LightCargo => ReliabilityReference,
            AircraftCategory.TurbopropRegional or AircraftCategory.RegionalJet or
                AircraftCategory.BusinessVipJet => 0.85,
            AircraftCategory.MediumTransportNarrowBody or AircraftCategory.HeavyTransportWideBody or
                AircraftCategory.MilitaryStrategicSupport or AircraftCategory.MediumCargo or
                AircraftCategory.HeavyCargo or AircraftCategory.LongRangeCargo or
                AircraftCategory.Bomber => 0.9,
            _ => throw new ArgumentOutOfRangeException(nameof(category))
        };

        /// <summary>
        /// Reference life in flight hours for each category. Only used to validate the category,
        /// since the calculator's formula uses DesignReferenceLifeHours.
        /// </summary>
        public static double ReferenceLifeHours(AircraftCategory category) => category switch
        {
            AircraftCategory.LightSportAndRecreational => 12_000,
            AircraftCategory.LightMultiRolePiston or AircraftCategory.LightCargo => 18_000,
            AircraftCategory.TurbopropRegional or AircraftCategory.RegionalJet => 40_000,
            AircraftCategory.MediumTransportNarrowBody or AircraftCategory.MediumCargo => 60_000,
            AircraftCategory.HeavyTransportWideBody or AircraftCategory.HeavyCargo or
                AircraftCategory.LongRangeCargo => 80_000,
            AircraftCategory.BusinessVipJet => DesignReferenceLifeHours,
            AircraftCategory.SpecialCivil => 25_000,
            AircraftCategory.MilitaryTactical => 12_000,
            AircraftCategory.MilitaryStrategicSupport or AircraftCategory.Bomber => 30_000,
            _ => throw new ArgumentOutOfRangeException(nameof(category))
        };

        /// <summary>
        /// Product catalog of supported maintenance intervals in flight hours,
        /// immutable so neither UI nor game rules can mutate the catalog globally.
        /// </summary>
        public static IReadOnlyList<int> ServiceIntervalsHours { get; } =
            System.Array.AsReadOnly(new[] { 200, 500, 1_000, 2_000, 4_000 });
    }
}
