/*
 * Tracks headquarters state as it changes month by month: research funding and accumulated
 * research points, facility levels, at most one upgrade under construction, commercial sales
 * progress, and which research ids occupy development facility slots. AdvanceMonth is the monthly
 * tick. It prices operating cost from the levels held before anything changes, frees the slots of
 * finished research, accrues research points up to the level-20 cap, turns sales progress into
 * whole contracts and counts construction down. All amounts come from HeadquartersBalance.
 * CreateSnapshot and RestoreSnapshot copy the state out and back in, and RestoreSnapshot forces
 * every value back into its valid range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Headquarters
{
    using Math = System.Math;

    public sealed class HeadquartersState
    {
        /// <summary>
        /// Research ids occupying Wind Tunnel slots; the ordinal comparer makes ids case-sensitive
        /// and independent of culture.
        /// </summary>
        private readonly HashSet<string> _windTunnelResearchIds = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Engine Test Cell counterpart. The same id may sit in both sets, and completion or
        /// release removes it from both.
        /// </summary>
        private readonly HashSet<string> _engineTestCellResearchIds = new HashSet<string>(StringComparer.Ordinal);

        public CompanyResearchFundingLevel ResearchFundingLevel { get; private set; }

        /// <summary>
        /// Kept between 0 and the level-20 threshold of 2760 by both AdvanceMonth and
        /// RestoreSnapshot.
        /// </summary>
        public int CompanyResearchPoints { get; private set; }

        /// <summary>
        /// Recomputed from the points on every read instead of being stored, so it cannot fall out
        /// of step with CompanyResearchPoints.
        /// </summary>
        public int CompanyQualityLevel =>
            HeadquartersBalance.GetCompanyQualityLevel(CompanyResearchPoints);

        public int CommercialDepartmentLevel { get; private set; }

        /// <summary>
        /// Fraction of progress toward the next contract, kept below 1 after each AdvanceMonth and
        /// after a restore.
        /// </summary>
        public double CommercialSalesProgress { get; private set; }

        public int CommercialGeneratedSequence { get; private set; }

        public int WindTunnelLevel { get; private set; }

        public int EngineTestCellLevel { get; private set; }

        /// <summary>
        /// Null when nothing is being built; only one upgrade can be under construction at a time.
        /// </summary>
        public HeadquartersConstructionSnapshot ActiveConstruction { get; private set; }

        /// <summary>
        /// Returns the live sets behind a read-only interface, so callers see later changes but
        /// cannot modify the sets.
        /// </summary>
        public IReadOnlyCollection<string> WindTunnelResearchIds =>
            _windTunnelResearchIds;

        public IReadOnlyCollection<string> EngineTestCellResearchIds =>
            _engineTestCellResearchIds;

        /// <summary>
        /// Undefined enum values throw. Once quality level 20 is reached the requested level is
        /// ignored and funding stays Paused, because AdvanceMonth adds no more points at the cap.
        /// </summary>
        public void SetResearchFundingLevel(CompanyResearchFundingLevel level)
        {
            if (!Enum.IsDefined(typeof(CompanyResearchFundingLevel), level))
            {
                throw new ArgumentOutOfRangeException(nameof(level));
            }

            ResearchFundingLevel = CompanyQualityLevel >= 20
                ? CompanyResearchFundingLevel.Paused
                : level;
        }

        /// <summary>
        /// Starts construction only when none is active, the facility is below its maximum level
        /// and availableCash covers the capital cost. Cash is compared here but not deducted. On a
        /// cash failure upgrade still holds the definition that was checked.
        /// </summary>
        public bool TryStartNextUpgrade(
            HeadquartersFacility facility,
            double availableCash,
            out HeadquartersUpgradeDefinition upgrade,
            out string message)
        {
            // Out parameters must be assigned on every path, so the two earliest failures return
            // default.
            upgrade = default;

            if (ActiveConstruction != null)
            {
                message = "Another headquarters upgrade is already under construction.";
                return false;
            }

            int currentLevel = GetFacilityLevel(facility);
            int maximumLevel = HeadquartersBalance.GetMaximumFacilityLevel(facility);
            if (currentLevel >= maximumLevel)
            {
                message = $"{FormatFacilityName(facility)} is already at maximum level.";
                return false;
            }

            // The maximum-level check above ensures GetNextUpgrade finds a table entry instead of
            // throwing.
            upgrade = HeadquartersBalance.GetNextUpgrade(facility, currentLevel);
            if (availableCash < upgrade.CapitalCost)
            {
                message = $"Insufficient cash for {FormatFacilityName(facility)} level {upgrade.TargetLevel}.";
                return false;
            }

            // The facility level itself does not change until AdvanceMonth counts RemainingMonths
            // down to zero.
            ActiveConstruction = new HeadquartersConstructionSnapshot
            {
                Facility = facility,
                TargetLevel = upgrade.TargetLevel,
                RemainingMonths = upgrade.ConstructionMonths
            };

            message = $"Construction started: {FormatFacilityName(facility)} level {upgrade.TargetLevel}.";
            return true;
        }

        public HeadquartersMonthlyUpdate AdvanceMonth(
            IEnumerable<string> completedResearchIds = null)
        {
            // Cost is taken before anything below changes, so a facility that finishes this month
            // is billed at its old level, and a funding pause caused by reaching the cap shows up
            // in next month's cost.
            double operatingCost = GetMonthlyOperatingCost();

            if (completedResearchIds != null)
            {
                // Finished research frees its slot in both facilities; blank ids are skipped.
                foreach (string researchId in completedResearchIds)
                {
                    if (string.IsNullOrWhiteSpace(researchId))
                    {
                        continue;
                    }

                    _windTunnelResearchIds.Remove(researchId);
                    _engineTestCellResearchIds.Remove(researchId);
                }
            }

            // Saved before accrual and compared at the end to report whether the quality level
            // changed this month.
            int qualityLevelBeforeResearch = CompanyQualityLevel;
            if (qualityLevelBeforeResearch < 20)
            {
                // Points are added and then capped at the level-20 threshold. Example: 2758 points
                // with Intensive funding (+3) gives 2761, which is cut to 2760; that reaches level
                // 20 and switches funding to Paused.
                CompanyResearchPoints += HeadquartersBalance.GetResearchPointsPerMonth(ResearchFundingLevel);
                int thresholdAtCap = HeadquartersBalance.GetCompanyQualityPointThreshold(20);
                CompanyResearchPoints = Math.Min(
                    CompanyResearchPoints,
                    thresholdAtCap);

                if (CompanyQualityLevel >= 20)
                {
                    ResearchFundingLevel = CompanyResearchFundingLevel.Paused;
                }
            }

            CommercialSalesProgress += HeadquartersBalance.GetCommercialSalesProgressPerMonth(
                CommercialDepartmentLevel);
            // The tiny epsilon absorbs floating-point drift so that a sum meant to be a whole
            // number is not floored one short. Example: at level 2, progress of 0.5 plus 0.5
            // becomes 1.0, which floors to 1 contract and leaves 0 carried forward.
            int generatedContracts = (int)Math.Floor(CommercialSalesProgress + 0.000000001);
            CommercialSalesProgress -= generatedContracts;

            HeadquartersFacility? completedFacility = null;
            int completedFacilityLevel = 0;
            if (ActiveConstruction != null)
            {
                // Max keeps the counter from going below zero.
                ActiveConstruction.RemainingMonths = Math.Max(0, ActiveConstruction.RemainingMonths - 1);
                if (ActiveConstruction.RemainingMonths == 0)
                {
                    // SetFacilityLevel clamps the target into range. The finished facility and its
                    // level are copied into locals before ActiveConstruction is cleared, so they
                    // can be returned.
                    SetFacilityLevel(
                        ActiveConstruction.Facility,
                        ActiveConstruction.TargetLevel);
                    completedFacility = ActiveConstruction.Facility;
                    completedFacilityLevel = ActiveConstruction.TargetLevel;
                    ActiveConstruction = null;
                }
            }

            // The third argument is true only when this month's accrual changed the quality level.
            return new HeadquartersMonthlyUpdate(
                operatingCost,
                generatedContracts,
                qualityLevelBeforeResearch != CompanyQualityLevel,
                completedFacility,
                completedFacilityLevel);
        }

        /// <summary>
        /// Returns the current value and then increments it, so a fresh state hands out 0 first.
        /// checked makes the counter throw at int.MaxValue instead of wrapping to a negative
        /// number.
        /// </summary>
        public int ConsumeNextCommercialGeneratedSequence()
        {
            int sequence = CommercialGeneratedSequence;
            CommercialGeneratedSequence = checked(CommercialGeneratedSequence + 1);
            return sequence;
        }

        /// <summary>
        /// Sums research funding, the commercial department and the running costs of both
        /// development facilities. Example: Standard funding (1,250,000) plus Commercial level 1
        /// (500,000) plus Wind Tunnel level 1 (150,000) with no test cell gives 1,900,000.
        /// </summary>
        public double GetMonthlyOperatingCost()
        {
            DevelopmentFacilityEffects wtEffects =
                HeadquartersBalance.GetDevelopmentFacilityEffects(
                    DevelopmentFacility.WindTunnel,
                    WindTunnelLevel);
            DevelopmentFacilityEffects tcEffects =
                HeadquartersBalance.GetDevelopmentFacilityEffects(
                    DevelopmentFacility.EngineTestCell,
                    EngineTestCellLevel);

            return HeadquartersBalance.GetResearchFundingMonthlyCost(ResearchFundingLevel)
                   + HeadquartersBalance.GetCommercialMonthlyOperatingCost(CommercialDepartmentLevel)
                   + wtEffects.MonthlyOperatingCost
                   + tcEffects.MonthlyOperatingCost;
        }

        /// <summary>
        /// Any value other than WindTunnel reads the Engine Test Cell level.
        /// </summary>
        public DevelopmentFacilityEffects GetDevelopmentFacilityEffects(DevelopmentFacility facility)
        {
            int level = facility == DevelopmentFacility.WindTunnel
                ? WindTunnelLevel
                : EngineTestCellLevel;
            return HeadquartersBalance.GetDevelopmentFacilityEffects(facility, level);
        }

        /// <summary>
        /// A slot is free when the facility's slot count exceeds its current assignments. If
        /// excludingResearchId is already assigned it is not counted, so re-checking an existing
        /// assignment still succeeds: at level 1, with that id in the only slot, 1 &gt; 0 is true.
        /// An unbuilt facility has 0 slots and always returns false.
        /// </summary>
        public bool CanAssignDevelopmentFacility(DevelopmentFacility facility, string excludingResearchId = null)
        {
            DevelopmentFacilityEffects effects = GetDevelopmentFacilityEffects(facility);
            HashSet<string> assignments = GetAssignments(facility);
            int assignedCount = assignments.Count;
            if (!string.IsNullOrWhiteSpace(excludingResearchId)
                && assignments.Contains(excludingResearchId))
            {
                assignedCount--;
            }

            return effects.ProjectSlots > assignedCount;
        }

        public bool TryAssignDevelopmentFacility(
            DevelopmentFacility facility,
            string researchId,
            out string message)
        {
            // Blank ids throw here, whereas ReleaseDevelopmentFacility and AdvanceMonth skip them
            // silently.
            if (string.IsNullOrWhiteSpace(researchId))
            {
                throw new ArgumentException("Research id cannot be empty.", nameof(researchId));
            }

            string normalizedResearchId = researchId.Trim();
            HashSet<string> assignments = GetAssignments(facility);
            // Research that is already assigned reports success without taking another slot, so
            // repeated calls leave the state unchanged.
            if (assignments.Contains(normalizedResearchId))
            {
                message = "Research is already assigned to this facility.";
                return true;
            }

            // Fails when the facility is unbuilt or all its slots are taken.
            if (!CanAssignDevelopmentFacility(facility))
            {
                message = $"No free {FormatDevelopmentFacilityName(facility)} slot is available.";
                return false;
            }

            assignments.Add(normalizedResearchId);
            message = $"Assigned to {FormatDevelopmentFacilityName(facility)}.";
            return true;
        }

        /// <summary>
        /// Removes the id from both facilities, so no facility argument is needed; blank ids are
        /// ignored.
        /// </summary>
        public void ReleaseDevelopmentFacility(string researchId)
        {
            if (string.IsNullOrWhiteSpace(researchId))
            {
                return;
            }

            _windTunnelResearchIds.Remove(researchId);
            _engineTestCellResearchIds.Remove(researchId);
        }

        /// <summary>
        /// Construction is copied into a new object so that later ticks do not change the snapshot.
        /// Ids are sorted ordinally so that identical states produce identical snapshots.
        /// </summary>
        public HeadquartersSnapshot CreateSnapshot()
        {
            var snapshot = new HeadquartersSnapshot
            {
                ResearchFundingLevel = ResearchFundingLevel,
                CompanyResearchPoints = CompanyResearchPoints,
                CommercialDepartmentLevel = CommercialDepartmentLevel,
                CommercialSalesProgress = CommercialSalesProgress,
                CommercialGeneratedSequence = CommercialGeneratedSequence,
                WindTunnelLevel = WindTunnelLevel,
                EngineTestCellLevel = EngineTestCellLevel,
                ActiveConstruction = ActiveConstruction == null
                    ? null
                    : new HeadquartersConstructionSnapshot
                    {
                        Facility = ActiveConstruction.Facility,
                        TargetLevel = ActiveConstruction.TargetLevel,
                        RemainingMonths = ActiveConstruction.RemainingMonths
                    },
                WindTunnelResearchIds = _windTunnelResearchIds
                    .OrderBy(id => id, StringComparer.Ordinal)
                    .ToList(),
                EngineTestCellResearchIds = _engineTestCellResearchIds
                    .OrderBy(id => id, StringComparer.Ordinal)
                    .ToList()
            };

            return snapshot;
        }

        /// <summary>
        /// Checks every field instead of taking the snapshot as given: unknown funding levels
        /// become Paused, points, levels and the sequence are clamped, non-finite sales progress
        /// resets to 0, and invalid construction is dropped.
        /// </summary>
        public void RestoreSnapshot(HeadquartersSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException(nameof(snapshot));
            }

            ResearchFundingLevel = Enum.IsDefined(
                    typeof(CompanyResearchFundingLevel),
                    snapshot.ResearchFundingLevel)
                ? snapshot.ResearchFundingLevel
                : CompanyResearchFundingLevel.Paused;
            CompanyResearchPoints = Math.Clamp(
                snapshot.CompanyResearchPoints,
                0,
                HeadquartersBalance.GetCompanyQualityPointThreshold(20));
            CommercialDepartmentLevel = Math.Clamp(snapshot.CommercialDepartmentLevel, 0, 3);
            // The 0.999999 upper bound keeps restored progress below one whole contract, the same
            // rule AdvanceMonth keeps after each tick.
            CommercialSalesProgress = double.IsFinite(snapshot.CommercialSalesProgress)
                ? Math.Clamp(snapshot.CommercialSalesProgress, 0.0, 0.999999)
                : 0.0;
            CommercialGeneratedSequence = Math.Max(snapshot.CommercialGeneratedSequence, 0);
            WindTunnelLevel = Math.Clamp(snapshot.WindTunnelLevel, 0, 2);
            EngineTestCellLevel = Math.Clamp(snapshot.EngineTestCellLevel, 0, 2);
            ActiveConstruction = RestoreConstruction(snapshot.ActiveConstruction);

            // Sets are cleared first so that restoring replaces the assignments instead of merging
            // with them.
            _windTunnelResearchIds.Clear();
            RestoreAssignments(snapshot.WindTunnelResearchIds, _windTunnelResearchIds);

            _engineTestCellResearchIds.Clear();
            RestoreAssignments(snapshot.EngineTestCellResearchIds, _engineTestCellResearchIds);

            // Applies the level-20 rule again, overriding the saved funding level with Paused when
            // the restored points are at the cap.
            if (CompanyQualityLevel >= 20)
            {
                ResearchFundingLevel = CompanyResearchFundingLevel.Paused;
            }
        }

        private int GetFacilityLevel(HeadquartersFacility facility)
        {
            return facility switch
            {
                HeadquartersFacility.CommercialDepartment => CommercialDepartmentLevel,
                HeadquartersFacility.WindTunnel => WindTunnelLevel,
                HeadquartersFacility.EngineTestCell => EngineTestCellLevel,
                _ => throw new ArgumentOutOfRangeException(nameof(facility))
            };
        }

        /// <summary>
        /// Levels are clamped to each facility's maximum, the same bounds RestoreSnapshot uses.
        /// </summary>
        private void SetFacilityLevel(HeadquartersFacility facility, int level)
        {
            switch (facility)
            {
                case HeadquartersFacility.CommercialDepartment:
                    CommercialDepartmentLevel = Math.Clamp(level, 0, 3);
                    break;
                case HeadquartersFacility.WindTunnel:
                    WindTunnelLevel = Math.Clamp(
                        level,
                        0,
                        2);
                    break;
                case HeadquartersFacility.EngineTestCell:
                    EngineTestCellLevel = Math.Clamp(
                        level,
                        0,
                        2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(facility));
            }
        }

        /// <summary>
        /// Any value other than WindTunnel maps to the Engine Test Cell set.
        /// </summary>
        private HashSet<string> GetAssignments(DevelopmentFacility facility)
        {
            return facility == DevelopmentFacility.WindTunnel
                ? _windTunnelResearchIds
                : _engineTestCellResearchIds;
        }

        /// <summary>
        /// Returns null, meaning no active construction, for a missing snapshot, an undefined
        /// facility, zero or negative remaining months, or a target level outside 1 to the
        /// facility's maximum. Otherwise it returns a fresh copy, so the caller's object is never
        /// shared with the state.
        /// </summary>
        private static HeadquartersConstructionSnapshot RestoreConstruction(
            HeadquartersConstructionSnapshot snapshot)
        {
            if (snapshot == null
                || !Enum.IsDefined(typeof(HeadquartersFacility), snapshot.Facility)
                || snapshot.RemainingMonths <= 0)
            {
                return null;
            }

            int maximumLevel = HeadquartersBalance.GetMaximumFacilityLevel(snapshot.Facility);
            if (snapshot.TargetLevel < 1 || snapshot.TargetLevel > maximumLevel)
            {
                return null;
            }

            return new HeadquartersConstructionSnapshot
            {
                Facility = snapshot.Facility,
                TargetLevel = snapshot.TargetLevel,
                RemainingMonths = snapshot.RemainingMonths
            };
        }

        /// <summary>
        /// Trims ids and skips blank ones. The set ignores duplicates, including ids that differ
        /// only by surrounding whitespace.
        /// </summary>
        private static void RestoreAssignments(
            IEnumerable<string> source,
            HashSet<string> target)
        {
            if (source == null)
            {
                return;
            }

            foreach (string researchId in source)
            {
                if (!string.IsNullOrWhiteSpace(researchId))
                {
                    target.Add(researchId.Trim());
                }
            }
        }

        /// <summary>
        /// Unknown enum values fall back to their ToString text.
        /// </summary>
        private static string FormatFacilityName(HeadquartersFacility facility)
        {
            return facility switch
            {
                HeadquartersFacility.CommercialDepartment => "Commercial Department",
                HeadquartersFacility.WindTunnel => "Wind Tunnel",
                HeadquartersFacility.EngineTestCell => "Engine Test Cell",
                _ => facility.ToString()
            };
        }

        private static string FormatDevelopmentFacilityName(DevelopmentFacility facility)
        {
            return facility == DevelopmentFacility.WindTunnel
                ? "Wind Tunnel"
                : "Engine Test Cell";
        }
    }
}
