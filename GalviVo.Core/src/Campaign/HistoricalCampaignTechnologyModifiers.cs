/*
 * Immutable set of six technology multipliers, each clamped at construction into the campaign's
 * multiplier bounds, with NaN or infinity replaced by the neutral value. The four-argument
 * constructor copies engine performance and fuel efficiency into their piston counterparts and
 * delegates to the six-argument one, which Newtonsoft.Json also uses, so deserialized values pass
 * through the same clamping. Neutral is built through the four-argument path. Sanitize rebuilds a
 * value through the six-argument constructor and maps a missing value to Neutral.
 */
using System;
using static GalviVo.Core.Balance.CoreBalance;
using Newtonsoft.Json;

namespace GalviVo.Core.Campaign
{
    public readonly record struct HistoricalCampaignTechnologyModifiers
        : IEquatable<HistoricalCampaignTechnologyModifiers>
    {
        /// <summary>
        /// Assigned only through ClampMultiplier in the six-argument constructor. A
        /// default-initialized struct skips every constructor and holds zeros here.
        /// </summary>
        private readonly double _enginePerformanceMultiplier;
        private readonly double _airframeEfficiencyMultiplier;
        private readonly double _aerodynamicsEfficiencyMultiplier;
        private readonly double _fuelEfficiencyMultiplier;
        private readonly double _pistonEnginePerformanceMultiplier;
        private readonly double _pistonFuelEfficiencyMultiplier;

        /// <summary>
        /// Example: (1.2, 0.9, 1.0, 0.8) yields piston engine performance 1.2 and piston fuel
        /// efficiency 0.8.
        /// </summary>
        public HistoricalCampaignTechnologyModifiers(
            double enginePerformanceMultiplier,
            double airframeEfficiencyMultiplier,
            double aerodynamicsEfficiencyMultiplier,
            double fuelEfficiencyMultiplier)
            : this(
                enginePerformanceMultiplier,
                airframeEfficiencyMultiplier,
                aerodynamicsEfficiencyMultiplier,
                fuelEfficiencyMultiplier,
                enginePerformanceMultiplier,
                fuelEfficiencyMultiplier)
        {
        }

        /// <summary>
        /// The JSON parameter names must match these parameter names for the piston values to be
        /// read from data rather than left at zero before clamping.
        /// </summary>
        [JsonConstructor]
        public HistoricalCampaignTechnologyModifiers(
            double enginePerformanceMultiplier,
            double airframeEfficiencyMultiplier,
            double aerodynamicsEfficiencyMultiplier,
            double fuelEfficiencyMultiplier,
            double pistonEnginePerformanceMultiplier,
            double pistonFuelEfficiencyMultiplier)
        {
            _enginePerformanceMultiplier = ClampMultiplier(enginePerformanceMultiplier);
            _airframeEfficiencyMultiplier = ClampMultiplier(airframeEfficiencyMultiplier);
            _aerodynamicsEfficiencyMultiplier = ClampMultiplier(aerodynamicsEfficiencyMultiplier);
            _fuelEfficiencyMultiplier = ClampMultiplier(fuelEfficiencyMultiplier);
            _pistonEnginePerformanceMultiplier = ClampMultiplier(pistonEnginePerformanceMultiplier);
            _pistonFuelEfficiencyMultiplier = ClampMultiplier(pistonFuelEfficiencyMultiplier);
        }

        public double EnginePerformanceMultiplier => _enginePerformanceMultiplier;

        public double AirframeEfficiencyMultiplier => _airframeEfficiencyMultiplier;

        public double AerodynamicsEfficiencyMultiplier => _aerodynamicsEfficiencyMultiplier;

        public double FuelEfficiencyMultiplier => _fuelEfficiencyMultiplier;

        public double PistonEnginePerformanceMultiplier => _pistonEnginePerformanceMultiplier;

        public double PistonFuelEfficiencyMultiplier => _pistonFuelEfficiencyMultiplier;

        /// <summary>
        /// All six multipliers are 1, since the piston values are copied from the engine and fuel
        /// arguments.
        /// </summary>
        public static HistoricalCampaignTechnologyModifiers Neutral { get; } =
            new HistoricalCampaignTechnologyModifiers(
                HistoricalCampaignTechnology.NeutralMultiplier,
                HistoricalCampaignTechnology.NeutralMultiplier,
                HistoricalCampaignTechnology.NeutralMultiplier,
                HistoricalCampaignTechnology.NeutralMultiplier);

        /// <summary>
        /// Re-runs the clamping on every field. Example:
        /// default(HistoricalCampaignTechnologyModifiers) holds zeros, so Sanitize returns 0.05 for
        /// each multiplier; null returns Neutral.
        /// </summary>
        public static HistoricalCampaignTechnologyModifiers Sanitize(
            HistoricalCampaignTechnologyModifiers? rawModifiers)
        {
            if (!rawModifiers.HasValue)
            {
                return Neutral;
            }

            HistoricalCampaignTechnologyModifiers modifiers = rawModifiers.Value;
            return new HistoricalCampaignTechnologyModifiers(
                modifiers.EnginePerformanceMultiplier,
                modifiers.AirframeEfficiencyMultiplier,
                modifiers.AerodynamicsEfficiencyMultiplier,
                modifiers.FuelEfficiencyMultiplier,
                modifiers.PistonEnginePerformanceMultiplier,
                modifiers.PistonFuelEfficiencyMultiplier);
        }

        /// <summary>
        /// Example: 3.0 becomes 2.5, 0.01 becomes 0.05, 1.3 stays 1.3, and NaN or infinity become
        /// 1.
        /// </summary>
        private static double ClampMultiplier(double value)
        {
            // This check comes first because NaN fails both of the comparisons below and would
            // otherwise pass through unchanged.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return HistoricalCampaignTechnology.NeutralMultiplier;
            }

            if (value < HistoricalCampaignTechnology.MinimumMultiplier)
            {
                return HistoricalCampaignTechnology.MinimumMultiplier;
            }

            if (value > HistoricalCampaignTechnology.MaximumMultiplier)
            {
                return HistoricalCampaignTechnology.MaximumMultiplier;
            }

            return value;
        }
    }
}
