/*
 * Immutable record holding the outcome of evaluating an engine installation: efficiencies,
 * multipliers on gear and wing values, and added mass, cost and labor. Unset multipliers default
 * to the neutral 1.0, and additions default to 0. Two computed averages summarize the engine
 * groups, weighting each group by its engine count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Aircraft
{
    /// <summary>
    /// Result of evaluating a proposed engine/installation.
    /// </summary>
    public sealed record PropulsionInstallationReport
    {
        public EngineLayout Layout { get; init; }
        public IReadOnlyList<InstalledEngineGroup> Groups { get; init; } = Array.Empty<InstalledEngineGroup>();
        /// <summary>
        /// Both efficiencies default to 0.82, not to the neutral 1.0 the multipliers use.
        /// </summary>
        public double TakeoffEfficiency { get; init; } = 0.82;
        public double CruiseEfficiency { get; init; } = 0.82;
        public double GearLengthMultiplier { get; init; } = 1.0;
        public double GearCostMultiplier { get; init; } = 1.0;
        public double GearMassMultiplier { get; init; } = 1.0;
        public double GearDragMultiplier { get; init; } = 1.0;
        public double WingLiftMultiplier { get; init; } = 1.0;
        public double WingProfileDragMultiplier { get; init; } = 1.0;
        public double AdditionalMassKilograms { get; init; } = 0.0;
        public double AdditionalMaterialCost { get; init; } = 0.0;
        public double AdditionalManDays { get; init; } = 0.0;
        public double OverallReliabilityBonus { get; init; } = 0.0;
        public double PropellerServiceLaborMultiplier { get; init; } = 1.0;

        /// <summary>
        /// Count-weighted mean, e.g. groups of 2 engines at 0.9 and 1 at 1.2 give (1.8 + 1.2) / 3 =
        /// 1.0; an empty list yields 1.0.
        /// </summary>
        public double AverageReliabilityMultiplier =>
            Groups.Count == 0
                ? 1.0
                : Groups.Sum(g => g.Count * g.ReliabilityMultiplier) / Groups.Sum(g => g.Count);

        /// <summary>
        /// Uses the same count weighting as the reliability average, applied to each group's power
        /// multiplier.
        /// </summary>
        public double AveragePowerMultiplier =>
            Groups.Count == 0
                ? 1.0
                : Groups.Sum(g => g.Count * g.PowerMultiplier) / Groups.Sum(g => g.Count);
    }
}
