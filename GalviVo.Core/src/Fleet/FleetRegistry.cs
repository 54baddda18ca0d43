/*
 * Tracks delivered aircraft as aggregate cohorts rather than one object per aircraft, and advances
 * them month by month with a seeded random stream, so the same seed and calls reproduce the same
 * fleet. RegisterDelivery splits each delivery into up to 20 cohorts with staggered retirement
 * hours. ProcessMonth flies each cohort in segments that stop at the next airframe or engine
 * service, asks the service provider to fulfil due work, splits unserved aircraft into grounded
 * cohorts and samples accident losses. Demand and forecast queries read the same cohort state and
 * are cached until any mutation clears every cache and bumps Revision.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Fleet
{
    using Math = System.Math;

    /// <summary>Deterministic aggregate-cohort fleet used instead of one in-memory object per aircraft.</summary>
    public sealed class FleetRegistry
    {
        /// <summary>
        /// Per-cache entry cap; StoreCached drops the whole cache once it reaches this size, which
        /// keeps memory bounded without per-entry eviction.
        /// </summary>
        private const int QueryCacheLimit = 64;
        /// <summary>
        /// State of the accident random stream; it must never be zero, because the xorshift steps
        /// in NextRandom would then return zero forever.
        /// </summary>
        private ulong randomState;
        /// <summary>
        /// Authoritative cohort list in processing order; because Binomial draws from one shared
        /// stream, this order decides which cohort gets which random numbers.
        /// </summary>
        private readonly List<FleetCohortSnapshot> cohorts = new List<FleetCohortSnapshot>();
        /// <summary>
        /// Per-design index over cohorts; it holds record instances, so it must be rebuilt whenever
        /// a cohort record is replaced, not only when one is added.
        /// </summary>
        private readonly Dictionary<string, List<FleetCohortSnapshot>> cohortsByDesign = new Dictionary<string, List<FleetCohortSnapshot>>(StringComparer.Ordinal);
        /// <summary>
        /// Each query cache is keyed by every argument that changes its result, including a null
        /// design or engine ID meaning the whole fleet.
        /// </summary>
        private readonly Dictionary<(string DesignId, int First, int Months), IReadOnlyList<SupportForecastPoint>> supportForecastCache = new Dictionary<(string, int, int), IReadOnlyList<SupportForecastPoint>>();
        private readonly Dictionary<(int Month, string DesignId), IReadOnlyList<EngineFleetDemand>> engineDemandCache = new Dictionary<(int, string), IReadOnlyList<EngineFleetDemand>>();
        private readonly Dictionary<int, IReadOnlyList<FleetServiceDemand>> serviceDemandCache = new Dictionary<int, IReadOnlyList<FleetServiceDemand>>();
        private readonly Dictionary<(string DesignId, int Month), GuaranteeMaintenanceDemand> guaranteeDemandCache = new Dictionary<(string, int), GuaranteeMaintenanceDemand>();
        private readonly Dictionary<(int Month, MaintenancePlanningHorizon Horizon, string DesignId, string EngineId), GuaranteeMaintenanceDemand> planningDemandCache = new Dictionary<(int, MaintenancePlanningHorizon, string, string), GuaranteeMaintenanceDemand>();
        /// <summary>
        /// Delivery IDs already registered; this makes RegisterDelivery idempotent per ID, and
        /// RestoreSnapshot requires every cohort to belong to one of them.
        /// </summary>
        private readonly HashSet<string> deliveryIds = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Last month passed to ProcessMonth; -1 lets the first call accept month 0 or later.
        /// Forecasts also start no earlier than the month after this one.
        /// </summary>
        private int lastProcessedMonth = -1;

        /// <summary>Monotonic invalidation marker for cached company income-statement fleet reads.</summary>
        public long Revision { get; private set; }

        /// <summary>Current immutable cohort projections in deterministic processing order.</summary>
        public IReadOnlyList<FleetCohortSnapshot> Cohorts { get { return cohorts.AsReadOnly(); } }

        /// <summary>Total active aircraft represented by all active cohorts.</summary>
        public int ActiveUnits { get { return cohorts.Sum(c => c.ActiveCount); } }
        /// <summary>
        /// A zero seed is replaced with 1 because a zero xorshift state never changes.
        /// </summary>
        public FleetRegistry(ulong seed = 24581065331920718UL) { randomState = seed == 0 ? 1UL : seed; }
        /// <summary>
        /// Adds one or more equally dated delivered aircraft as aggregated upkeep cohorts.
        /// Split deliveries use separate client-supplied IDs; identical IDs are ignored.
        /// </summary>
        public bool RegisterDelivery(string deliveryId, string designId, string designName, string contractId,
            int count, SimulationDate deliveryDate, AircraftLifecycleSpecification specification,
            OperatingProfile profile, ServiceOfferSnapshot offer, double contractLifeHours, int engineCount = 1)
        {
            // IDs are checked before the duplicate test, so a blank ID throws rather than
            // returning false.
            if (string.IsNullOrWhiteSpace(deliveryId) || string.IsNullOrWhiteSpace(designId)) throw new ArgumentException("Stable delivery and design IDs are required.");
            // A repeated delivery ID returns false and changes nothing, including Revision.
            if (deliveryIds.Contains(deliveryId)) return false;
            if (count <= 0 || engineCount <= 0) throw new ArgumentOutOfRangeException("count");
            // The frozen offer must agree with the installed engines and the specification's
            // service interval, or later airframe and engine schedules would disagree.
            specification.Validate(); profile.Validate(); offer.Validate();
            if (offer.EngineCount != engineCount) throw new ArgumentException("Frozen maintenance engine count must match installed engines.", "engineCount");
            if (offer.ServiceIntervalHours != specification.ServiceIntervalHours) throw new ArgumentException("Freeze the specification for the agreed interval.");
            // The NaN test is needed because every comparison with NaN is false and would let it
            // pass. Contract life must lie in (0, ExpectedLifeHours].
            if (double.IsNaN(contractLifeHours) || contractLifeHours <= 0 || contractLifeHours > specification.ExpectedLifeHours) throw new ArgumentOutOfRangeException("contractLifeHours");
            int deliveryMonth = SimulationMonthId.FromDate(deliveryDate).Value;
            // At most 20 cohorts per delivery. Example: count 45 gives 20 cohorts, where the first
            // 5 hold 3 aircraft and the other 15 hold 2 (5*3 + 15*2 = 45); count 7 gives 7 cohorts
            // of 1.
            int cohortCount = Math.Min(20, count);
            // Remembers where the new cohorts start so that only they are added to the design
            // index.
            int firstNew = cohorts.Count;
            // Rotation comes from a process-stable hash of the delivery ID, so which cohort index
            // gets which retirement slot varies per delivery but is the same on every run.
            int rotation = (int)(StableHash(deliveryId) % (uint)cohortCount);
            for (int i = 0; i < cohortCount; i++)
            {
                // Spreads the remainder over the first cohorts; count % cohortCount of them get
                // one extra aircraft.
                int groupCount = count / cohortCount + (i < count % cohortCount ? 1 : 0);
                // Retirement is centred on the midpoint of contract and expected life, scaled by a
                // factor from 0.905 to 1.095 in 20 even steps. Example: contract 40000 and
                // expected 60000 give midpoint 50000, so cohorts retire between 45250 and 54750
                // hours.
                double retirementHours = (contractLifeHours + specification.ExpectedLifeHours) * 0.5 * (0.9 + 0.2 * (((i + rotation) % cohortCount) + 0.5) / cohortCount);
                // Guaranteed support runs through deliveryMonth + GuaranteedSupportMonths - 1
                // inclusive; for example, delivery month 100 with 24 months ends at 123. Engine
                // group states start at zero hours and zero cycles.
                cohorts.Add(new FleetCohortSnapshot(
                    deliveryId + "/" + i, deliveryId, designId, designName, contractId, groupCount, groupCount,
                    0, 0, deliveryMonth, checked(deliveryMonth + offer.GuaranteedSupportMonths - 1), specification, profile,
                    offer, contractLifeHours, retirementHours, engineCount, 0, 0, 0, false, true, deliveryMonth, 0)
                { LifetimePolicyVersion = 1, EngineGroupStates = offer.EngineGroups.Select(g => new InstalledEngineGroupState(g.GroupId, 0, 0)).ToArray() });
            }
            // The ID is recorded only after all cohorts have been built.
            deliveryIds.Add(deliveryId);
            for (int ix = firstNew; ix < cohorts.Count; ix++) IndexCohort(cohorts[ix]);
            // Every mutation ends here, so cached query results never outlive the state they were
            // computed from.
            InvalidateQueries();
            return true;
        }
        /// <summary>Returns aircraft spare-part demand for service events due within the target month.</summary>
        public IReadOnlyList<FleetServiceDemand> GetServiceDemand(SimulationDate date)
        {
            // Reports only events that the next ProcessMonth for this month would see as due. That
            // is why cohorts delivered in or after this month are skipped, just as ProcessMonth
            // skips them.
            int month = SimulationMonthId.FromDate(date).Value;
            IReadOnlyList<FleetServiceDemand> cachedDemand;
            if (serviceDemandCache.TryGetValue(month, out cachedDemand)) return cachedDemand;
            List<FleetServiceDemand> demands = new List<FleetServiceDemand>();
            foreach (FleetCohortSnapshot c in cohorts.Where(c => c.ActiveCount > 0 && c.SupportEnabled && c.DeliveryMonth < month))
            {
                // End of this month's flying, capped just below retirement so that the retirement
                // point itself does not count as a service.
                double segment = Math.Min(c.RetirementHours - 1e-6, c.FlightHours + c.Profile.UtilizationHoursPerMonth);
                // Example: 980 flown hours, 50 hours per month, 500-hour interval and 1 completed
                // cycle give segment 1030, target 2 and one event.
                int target = (int)Math.Floor(Math.Max(c.FlightHours, segment) / c.Offer.ServiceIntervalHours);
                int events = Math.Max(0, target - c.CompletedServiceCycles);
                // Demand is flagged guaranteed while the month is within the cohort's support
                // period. checked makes oversized part counts throw instead of wrapping.
                if (events > 0) demands.Add(new FleetServiceDemand(c.DesignId, checked(events * c.ActiveCount * c.Offer.SparePartsPerService), month <= c.SupportEndMonth) { AirframePartsGroupId = c.Offer.AirframePartsGroupId });
            }
            // Merges cohort rows that share design, guarantee flag and parts group, so callers get
            // one row per combination.
            ReadOnlyCollection<FleetServiceDemand> result = Array.AsReadOnly(demands
                .GroupBy(d => new { d.DesignId, d.Guaranteed, d.AirframePartsGroupId })
                .Select(g => new FleetServiceDemand(g.Key.DesignId, g.Sum(d => d.AirframeSpareParts), g.Key.Guaranteed) { AirframePartsGroupId = g.Key.AirframePartsGroupId }).ToArray());
            StoreCached(serviceDemandCache, month, result);
            return result;
        }

        /// <summary>Returns engine overhaul/replacement demand due within the target month.</summary>
        public IReadOnlyList<EngineFleetDemand> GetEngineServiceDemand(SimulationDate date, string designId = null)
        {
            int month = SimulationMonthId.FromDate(date).Value;
            // A null design ID is a separate cache key that means every cohort.
            var cacheKey = (month, designId);
            IReadOnlyList<EngineFleetDemand> cached;
            if (engineDemandCache.TryGetValue(cacheKey, out cached)) return cached;
            List<EngineFleetDemand> demands = new List<EngineFleetDemand>();
            IEnumerable<FleetCohortSnapshot> source = designId == null ? cohorts : CohortsFor(designId);
            foreach (FleetCohortSnapshot c in source.Where(c => c.ActiveCount > 0 && c.SupportEnabled && c.DeliveryMonth < month))
            {
                // Hours the cohort can still fly this month before retirement, never negative; the
                // engine forecast walks these hours from each group's current phase.
                double remaining = Math.Max(0, Math.Min(c.Profile.UtilizationHoursPerMonth, c.RetirementHours - c.FlightHours - 1e-6));
                foreach (var events in ForecastInstalledEngineEvents(c, remaining))
                {
                    EngineMaintenanceSpecification m = events.Group.Maintenance;
                    // Groups with no events this month add no row.
                    if (events.Overhauls + events.Replacements == 0) continue;
                    // Overhaul parts scale by aircraft, engines in the group and parts per
                    // service; replacements count whole engines. checked guards the products.
                    demands.Add(checked(new EngineFleetDemand(m.EngineDesignId, m.PartsGroupId, events.Overhauls * c.ActiveCount * events.Group.Count * m.PartsPerService,
                        events.Replacements * c.ActiveCount * events.Group.Count, month <= c.SupportEndMonth)));
                }
            }
            // Sums rows per engine design, parts group and guarantee flag.
            ReadOnlyCollection<EngineFleetDemand> result = Array.AsReadOnly(demands.GroupBy(d => new { d.EngineDesignId, d.PartsGroupId, d.Guaranteed })
                .Select(g => new EngineFleetDemand(g.Key.EngineDesignId, g.Key.PartsGroupId, g.Sum(d => d.EngineParts), g.Sum(d => d.ReplacementEngines), g.Key.Guaranteed)).ToArray());
            StoreCached(engineDemandCache, cacheKey, result);
            return result;
        }
        /// <summary>Consumes spare parts on 20-cohort airframe/engine granularity and schedules notice-free retirement.</summary>
        public FleetMonthReport ProcessMonth(SimulationDate date, IFleetEngineServiceProvider provider)
        {
            // Months must strictly increase; re-running or going back a month throws before any
            // state changes.
            if (provider == null) throw new ArgumentNullException("provider");
            int month = SimulationMonthId.FromDate(date).Value;
            if (month <= lastProcessedMonth) throw new InvalidOperationException("Fleet month already processed or out of order.");
            double hours = 0, revenue = 0, production = 0, labor = 0;
            double accidentExpectation = 0;
            int requested = 0, completed = 0, overdue = 0, shortfall = 0, technicalLosses = 0, operationalLosses = 0, retirements = 0;
            int activeAtStart = 0, warrantyAircraft = 0, warrantyServiced = 0, warrantyMissed = 0;
            List<FleetCohortSnapshot> next = new List<FleetCohortSnapshot>();
            FleetMaintenanceLedger maintenanceRevenue = new FleetMaintenanceLedger();
            foreach (FleetCohortSnapshot initial in cohorts)
            {
                // Empty cohorts and cohorts not yet in service pass through unchanged, keeping
                // their place in the order.
                if (initial.ActiveCount == 0 || initial.DeliveryMonth >= month) { next.Add(initial); continue; }
                // The helper appends the updated cohort, plus any grounded split-off cohorts, to
                // next; totals are summed from its partial report.
                FleetMonthReport partial = ProcessEngineCohort(initial, date, month, provider, next);
                hours += partial.AircraftHours;
                requested += partial.RequestedServices; completed += partial.CompletedServices; overdue += partial.OverdueServices;
                shortfall += partial.GuaranteedShortfall; technicalLosses += partial.TechnicalLosses;
                operationalLosses += partial.OperationalLosses; retirements += partial.Retirements;
                revenue += partial.Revenue;
                production += partial.ProductionCost; labor += partial.ServiceLaborCost;
                accidentExpectation += partial.ExpectedAccidentLosses;
                activeAtStart += partial.ActiveAircraftAtStart; warrantyAircraft += partial.WarrantyAircraft;
                warrantyServiced += partial.WarrantyServicedAircraft; warrantyMissed += partial.WarrantyMissedAircraft;
                // Per-design maintenance totals are kept only for cohorts that completed at least
                // one service this month.
                if (partial.CompletedServices > 0)
                {
                    // r stays null for a design's first entry, and the null-coalescing reads treat
                    // that as zero.
                    FleetMaintenanceResult r; maintenanceRevenue.TryGetValue(initial.DesignId, out r);
                    maintenanceRevenue[initial.DesignId] = new FleetMaintenanceResult((r?.Revenue ?? 0) + partial.Revenue, (r?.ProductionCost ?? 0) + partial.ProductionCost) { ServiceLaborCost = (r?.ServiceLaborCost ?? 0) + partial.ServiceLaborCost };
                }
            }
            // The whole cohort list is replaced because processing creates new records and split
            // cohorts. The design index is then rebuilt and every cache cleared.
            cohorts.Clear(); cohorts.AddRange(next); lastProcessedMonth = month; RebuildDesignIndex(); InvalidateQueries();
            // The grounded count is taken from the new list, so it includes aircraft split off as
            // grounded this month.
            return new FleetMonthReport(month, hours, requested, completed, overdue, shortfall,
                technicalLosses, operationalLosses, retirements, cohorts.Where(c => c.Grounded).Sum(c => c.ActiveCount), revenue)
            { ActiveAircraftAtStart = activeAtStart, WarrantyAircraft = warrantyAircraft, WarrantyServicedAircraft = warrantyServiced, WarrantyMissedAircraft = warrantyMissed, ExpectedAccidentLosses = accidentExpectation, ProductionCost = production, ServiceLaborCost = labor, MaintenanceByDesign = maintenanceRevenue };
        }
        /// <summary>
        /// True while at least one active cohort of the design still has support enabled.
        /// </summary>
        public bool IsSupported(string designId) { return CohortsFor(designId).Any(c => c.ActiveCount > 0 && c.SupportEnabled); }
        /// <summary>Disables support for every cohort of the design and reports the units still inside guaranteed support.</summary>
        public bool TryEndSupport(string designId, SimulationDate date, bool allowBreach, out int affectedUnits)
        {
            int month = SimulationMonthId.FromDate(date).Value;
            // Only enabled cohorts still inside their guarantee count as affected; with
            // allowBreach false, any such aircraft refuses the change and nothing is modified.
            affectedUnits = CohortsFor(designId).Where(c => c.SupportEnabled && c.SupportEndMonth >= month).Sum(c => c.ActiveCount);
            if (!allowBreach && affectedUnits > 0) return false;
            bool changed = false;
            for (int ix = 0; ix < cohorts.Count; ix++)
                if (cohorts[ix].DesignId == designId && cohorts[ix].SupportEnabled)
                {
                    // Records are immutable, so each changed cohort is replaced in place, which is
                    // why the design index must be rebuilt afterwards.
                    cohorts[ix] = cohorts[ix] with { SupportEnabled = false };
                    changed = true;
                }
            if (changed) { RebuildDesignIndex(); InvalidateQueries(); }
            // Returns true even when no cohort needed changing.
            return true;
        }
        /// <summary>
        /// Re-enables support on every cohort of the design; guarantee end months are not changed.
        /// </summary>
        public void ResumeSupport(string designId)
        {
            bool changed = false;
            for (int ix = 0; ix < cohorts.Count; ix++)
                if (cohorts[ix].DesignId == designId && !cohorts[ix].SupportEnabled)
                {
                    cohorts[ix] = cohorts[ix] with { SupportEnabled = true };
                    changed = true;
                }
            if (changed) { RebuildDesignIndex(); InvalidateQueries(); }
        }
        /// <summary>Projects spare-part demand month-by-month from current cohort age forward.</summary>
        public IReadOnlyList<SupportForecastPoint> GetSupportForecast(string designId, SimulationDate start, int months)
        {
            // Horizon is limited to 0..2400 months; zero returns an empty list.
            if (months < 0 || months > 2400) throw new ArgumentOutOfRangeException("months");
            int first = SimulationMonthId.FromDate(start).Value;
            var key = (designId, first, months);
            IReadOnlyList<SupportForecastPoint> cachedForecast;
            if (supportForecastCache.TryGetValue(key, out cachedForecast)) return cachedForecast;
            IReadOnlyList<FleetCohortSnapshot> designCohorts = CohortsFor(designId);
            ReadOnlyCollection<SupportForecastPoint> result = Array.AsReadOnly(Enumerable.Range(0, months).Select(offset =>
            {
                // Aircraft counted as flying at an offset are those in active cohorts whose
                // projected hours at that month are still below retirement; losses are not
                // projected.
                FleetCohortSnapshot[] flying = designCohorts.Where(c => c.ActiveCount > 0 && c.FlightHours + offset * c.Profile.UtilizationHoursPerMonth < c.RetirementHours).ToArray();
                // Guaranteed units count cohorts whose support end month is not yet passed,
                // whether or not support is currently enabled.
                int guaranteed = designCohorts.Where(c => c.SupportEndMonth >= first + offset).Sum(c => c.ActiveCount);
                // Spare parts are summed only over active cohorts with support enabled.
                return new SupportForecastPoint(first + offset, guaranteed, flying.Sum(c => c.ActiveCount), designCohorts.Where(c => c.ActiveCount > 0 && c.SupportEnabled).Sum(c => ForecastSpareParts(c, first, offset)));
            }).ToArray());
            StoreCached(supportForecastCache, key, result);
            return result;
        }
        private FleetMonthReport ProcessEngineCohort(FleetCohortSnapshot initial, SimulationDate date, int month, IFleetEngineServiceProvider provider, List<FleetCohortSnapshot> output)
        {
            // Grounding is cleared at the start so a grounded cohort asks for service again each
            // month.
            FleetCohortSnapshot c = initial with { Grounded = false };
            double remainingMonth = c.Profile.UtilizationHoursPerMonth;
            IReadOnlyList<InstalledEngineGroupOffer> groups = EngineGroups(c);
            InstalledEngineGroupState[] states = EngineStates(c, groups);
            // guaranteed is fixed for the whole month. firstGuaranteed turns true after the first
            // service attempt; from then on, losses, retirements and end-of-month survivors count
            // as warranty-serviced aircraft.
            bool guaranteed = month <= c.SupportEndMonth; bool firstGuaranteed = false;
            int supportedDuringGuarantee = 0, warrantyMissed = 0;
            double flown = 0, revenue = 0, accidentExpectation = 0, production = 0, labor = 0;
            int requested = 0, completed = 0, overdue = 0, shortfall = 0, technical = 0, operational = 0, retired = 0;
            while (c.ActiveCount > 0)
            {
                // Retirement is checked first, so a cohort at its retirement hours retires whole,
                // without further service or flight.
                if (c.FlightHours >= c.RetirementHours - 1e-7)
                {
                    if (guaranteed && firstGuaranteed) supportedDuringGuarantee += c.ActiveCount;
                    retired += c.ActiveCount;
                    c = c with { RetiredCount = c.RetiredCount + c.ActiveCount, ActiveCount = 0, Grounded = false };
                    break;
                }
                // The next airframe service falls at the next whole multiple of the airframe
                // interval.
                double dueHours = (c.CompletedServiceCycles + 1) * c.Offer.ServiceIntervalHours;
                int dueEngineGroup = -1; double dueEngineHours = double.MaxValue;
                for (int g = 0; g < groups.Count; g++)
                {
                    // Each group's next event is its next overhaul point or its replacement life,
                    // whichever comes first. The earliest already-due group is chosen, and the
                    // smallest remaining gap caps the next flight segment.
                    double due = Math.Min((states[g].CompletedServiceCycles + 1) * groups[g].Maintenance.ServiceIntervalHours,
                        groups[g].Maintenance.ReplacementLifeHours) - states[g].HoursSinceReplacement;
                    if (due <= 1e-7 && dueEngineGroup < 0) dueEngineGroup = g;
                    dueEngineHours = Math.Min(dueEngineHours, due);
                }
                bool dueAirframe = c.FlightHours >= dueHours - 1e-7;
                bool dueEngine = dueEngineGroup >= 0;
                // Airframe service wins when both are due. The engine group then stays due and is
                // handled on the next pass of the loop, since continue re-checks.
                InstalledEngineGroupOffer group = groups[dueEngine ? dueEngineGroup : 0]; EngineMaintenanceSpecification terms = group.Maintenance;
                // A due engine at or past replacement life is replaced rather than overhauled,
                // matching the order used in ForecastEngineEvents.
                bool replacement = dueEngine && states[dueEngineGroup].HoursSinceReplacement >= terms.ReplacementLifeHours - 1e-7;
                if (dueAirframe || dueEngine)
                {
                    requested += c.ActiveCount;
                    var observer = provider as IFleetServiceObserver;
                    // For engine work the observer sees a cohort view narrowed to the due group:
                    // its engine count, age, cycles and terms.
                    FleetCohortSnapshot serviceCohort = dueAirframe ? c : c with { EngineCount = group.Count, EngineHoursSinceReplacement = states[dueEngineGroup].HoursSinceReplacement, CompletedEngineServiceCycles = states[dueEngineGroup].CompletedServiceCycles, Offer = c.Offer with { EngineCount = group.Count, EngineMaintenance = terms, EngineGroups = c.Offer.EngineGroups.Count > 0 ? new[] { group } : Array.Empty<InstalledEngineGroupOffer>() } };
                    if (observer != null) observer.BeforeService(serviceCohort, dueAirframe, !dueAirframe && replacement);
                    // A cohort with support disabled gets no fulfilment, so all of its aircraft
                    // miss the service.
                    int fulfilled = !c.SupportEnabled ? 0 : dueAirframe ? provider.CompleteAirframeServices(
                        c.Offer.AirframePartsGroupId, c.ActiveCount, c.Offer.SparePartsPerService)
                        : provider.CompleteEngineMaintenance(terms.EngineDesignId, terms.PartsGroupId,
                            c.ActiveCount, group.Count, replacement ? 0 : terms.PartsPerService, replacement);
                    // The provider's answer must lie in 0..ActiveCount; anything else throws.
                    if (fulfilled < 0 || fulfilled > c.ActiveCount) throw new InvalidOperationException("Engine service provider returned invalid aircraft fulfillment.");
                    if (observer != null) observer.AfterService(fulfilled);
                    int missed = c.ActiveCount - fulfilled;
                    if (missed > 0)
                    {
                        overdue += missed;
                        if (guaranteed) { shortfall += missed; warrantyMissed += missed; }
                        // If nothing was fulfilled, the whole cohort is grounded and does not fly
                        // for the rest of this month.
                        if (fulfilled == 0) { c = c with { Grounded = true }; break; }
                        // A partial shortfall splits the missed aircraft into a new grounded
                        // cohort with an "/g" suffix ID and fresh loss counts. Both cohorts keep
                        // OriginalCount = Active + AccidentLosses + Retired, which RestoreSnapshot
                        // checks.
                        output.Add(c with { CohortId = c.CohortId + "/g" + (c.SplitSequence + 1), OriginalCount = missed, ActiveCount = missed, AccidentLosses = 0, RetiredCount = 0, Grounded = true, LastProcessedMonth = month, SplitSequence = c.SplitSequence + 1 });
                        c = c with { OriginalCount = c.OriginalCount - missed, ActiveCount = fulfilled, SplitSequence = c.SplitSequence + 1 };
                    }
                    // completed counts aircraft served; firstGuaranteed is set after every service
                    // attempt.
                    completed += fulfilled; firstGuaranteed = true;
                    var costPort = provider as IFleetMaintenanceCostProvider;
                    // Cost is read from the provider after each service call. For engine work on
                    // cohorts with explicit groups, labor adds 10% of that cost times the group's
                    // labor multiplier.
                    if (costPort != null) { LifecycleCalculator.RequireFiniteNonNegative(costPort.LastConsumptionCost, "LastConsumptionCost"); production += costPort.LastConsumptionCost;
                        if (!dueAirframe && c.Offer.EngineGroups.Count > 0) labor += costPort.LastConsumptionCost * 0.1 * group.ServiceLaborMultiplier; }
                    // Revenue is per served aircraft. Example overhaul: 3 aircraft, 2 engines per
                    // group, 4 parts each at 100 gives 3*2*4*100 = 2400.
                    if (dueAirframe) { revenue += fulfilled * (double)c.Offer.SparePartsPerService * c.Offer.SparePartUnitPrice; c = c with { CompletedServiceCycles = c.CompletedServiceCycles + 1 }; }
                    else if (replacement) { revenue += fulfilled * (double)group.Count * terms.ReplacementUnitPrice; states = states.ToArray(); states[dueEngineGroup] = states[dueEngineGroup] with { HoursSinceReplacement = 0, CompletedServiceCycles = 0 }; c = WithEngineStates(c, states); }
                    else { revenue += fulfilled * (double)group.Count * terms.PartsPerService * terms.PartUnitPrice; states = states.ToArray(); states[dueEngineGroup] = states[dueEngineGroup] with { CompletedServiceCycles = states[dueEngineGroup].CompletedServiceCycles + 1 }; c = WithEngineStates(c, states); }
                    // Back to the top without flying, so several events due at the same hour are
                    // all handled before the next segment.
                    continue;
                }
                // The loop leaves once this month's utilization hours are used up.
                if (remainingMonth <= 1e-7) break;
                // Each segment ends at the first of month end, retirement, airframe due or engine
                // due. Example: 50 hours left, airframe due in 20 and engine due in 35 give a
                // 20-hour segment, a service, then 15 hours, and so on.
                double segment = Math.Min(remainingMonth, Math.Min(c.RetirementHours - c.FlightHours, Math.Min(dueHours - c.FlightHours, dueEngineHours)));
                flown += c.ActiveCount * segment;
                double nextHours = c.FlightHours + segment;
                // Wear grows by the fraction of expected life flown.
                double nextWear = c.Wear + segment / c.Specification.ExpectedLifeHours;
                AccidentRate rate = FleetAccidentCatalog.Get(date, c.Specification.Category, c.Profile.Id);
                // The baseline expectation is only reported, while the losses actually removed
                // come from the two intensities below.
                accidentExpectation += c.ActiveCount * FleetAccidentCatalog.BaselineLossProbability(rate, segment, c.Profile.AverageFlightHours);
                // Technical intensity uses mid-segment wear and age relative to contract plus
                // expected life; operational intensity uses end-of-segment wear and age relative
                // to their midpoint.
                double technicalIntensity = FleetAccidentCatalog.LossIntensity(rate, segment, c.Profile.AverageFlightHours, c.Specification.Reliability, (nextWear + c.Wear) * 0.5, (nextHours + c.FlightHours) / (c.ContractLifeHours + c.Specification.ExpectedLifeHours), true);
                double operationalIntensity = FleetAccidentCatalog.LossIntensity(rate, segment, c.Profile.AverageFlightHours, c.Specification.Reliability, nextWear, nextHours / ((c.ContractLifeHours + c.Specification.ExpectedLifeHours) * 0.5), false);
                double averageIntensity = technicalIntensity + operationalIntensity;
                // Each aircraft is lost independently with probability 1 - exp(-total intensity).
                int lost = Binomial(c.ActiveCount, 1 - Math.Exp(-averageIntensity));
                // Losses are split into technical and operational by each intensity's share.
                int lostTechnical = lost == 0 ? 0 : Binomial(lost, technicalIntensity / (technicalIntensity + operationalIntensity));
                technical += lostTechnical; operational += lost - lostTechnical;
                if (guaranteed && firstGuaranteed) supportedDuringGuarantee += lost;
                // Every engine group ages by the segment hours.
                states = states.Select(state => state with { HoursSinceReplacement = state.HoursSinceReplacement + segment }).ToArray();
                c = WithEngineStates(c with { FlightHours = nextHours, Wear = nextWear, ActiveCount = c.ActiveCount - lost, AccidentLosses = c.AccidentLosses + lost }, states);
                remainingMonth -= segment;
            }
            // Survivors count as warranty-serviced only if a service was attempted this month and
            // the cohort did not end grounded.
            if (guaranteed && firstGuaranteed && !c.Grounded) supportedDuringGuarantee += c.ActiveCount;
            // The updated cohort is appended after any split cohorts created during the loop.
            output.Add(c with { LastProcessedMonth = month });
            return new FleetMonthReport(month, flown, requested, completed, overdue, shortfall, technical, operational, retired, c.Grounded ? c.ActiveCount : 0, revenue)
            { ActiveAircraftAtStart = initial.ActiveCount, WarrantyAircraft = guaranteed ? initial.ActiveCount : 0, WarrantyServicedAircraft = supportedDuringGuarantee, WarrantyMissedAircraft = warrantyMissed, ExpectedAccidentLosses = accidentExpectation, ProductionCost = production, ServiceLaborCost = labor };
        }
        private static IReadOnlyList<InstalledEngineGroupOffer> EngineGroups(FleetCohortSnapshot c)
        {
            // Cohorts without explicit engine groups are treated as one "legacy" group using the
            // cohort's engine count and the offer's primary engine terms.
            return c.Offer.EngineGroups.Count > 0 ? c.Offer.EngineGroups : new[] { new InstalledEngineGroupOffer("legacy", c.EngineCount, c.Offer.EngineMaintenance, 0) };
        }
        private static InstalledEngineGroupState[] EngineStates(FleetCohortSnapshot c, IReadOnlyList<InstalledEngineGroupOffer> groups)
        {
            // Returns a copy of the group states, or one legacy state built from the cohort's
            // scalar engine fields.
            return c.Offer.EngineGroups.Count > 0 ? c.EngineGroupStates.ToArray() : new[] { new InstalledEngineGroupState("legacy", c.EngineHoursSinceReplacement, c.CompletedEngineServiceCycles) };
        }
        private static FleetCohortSnapshot WithEngineStates(FleetCohortSnapshot c, InstalledEngineGroupState[] states)
        {
            // Group states are stored only for cohorts with explicit groups. The first group is
            // always mirrored into the scalar engine fields, which RestoreSnapshot requires.
            return c with { EngineGroupStates = c.Offer.EngineGroups.Count > 0 ? states : Array.Empty<InstalledEngineGroupState>(), EngineHoursSinceReplacement = states[0].HoursSinceReplacement, CompletedEngineServiceCycles = states[0].CompletedServiceCycles };
        }
        /// <summary>Parts due but not yet used during the remaining structural warranty period.</summary>
        public GuaranteeMaintenanceDemand GetGuaranteeMaintenanceDemand(string designId, SimulationDate date)
        {
            int month = SimulationMonthId.FromDate(date).Value;
            var key = (designId, month);
            GuaranteeMaintenanceDemand cached;
            if (guaranteeDemandCache.TryGetValue(key, out cached)) return cached;
            long airframeParts = 0, engineParts = 0, replacements = 0;
            foreach (FleetCohortSnapshot c in CohortsFor(designId)
                .Where(c => c.ActiveCount > 0 && c.SupportEndMonth >= month))
            {
                // Months left run from the latest of the query month, the month after the last
                // processed month and the month after delivery, through support end inclusive.
                // Example: month 50, last processed 52, delivery 10 and support end 60 give months
                // 53..60, so 8.
                long months = Math.Max(0,
                    (long)c.SupportEndMonth - Math.Max(Math.Max(month, lastProcessedMonth + 1), c.DeliveryMonth + 1) + 1);
                double remaining = Math.Max(0, Math.Min(months * c.Profile.UtilizationHoursPerMonth,
                    c.RetirementHours - c.FlightHours - 1e-6));
                // Retired cohorts and cohorts with no guarantee months left add nothing.
                if (c.FlightHours >= c.RetirementHours - 1e-7 || months == 0) continue;
                // Airframe events are the interval crossings between completed cycles and the
                // projected hours.
                long events = Math.Max(0, (long)Math.Floor((c.FlightHours + remaining) / c.Offer.ServiceIntervalHours) - c.CompletedServiceCycles);
                // Totals are long and checked, so large fleets throw rather than wrap.
                airframeParts = checked(airframeParts + events * c.ActiveCount * c.Offer.SparePartsPerService);
                foreach (var forecast in ForecastInstalledEngineEvents(c, remaining))
                {
                    engineParts = checked(engineParts + (long)forecast.Overhauls * c.ActiveCount * forecast.Group.Count * forecast.Group.Maintenance.PartsPerService);
                    replacements = checked(replacements + (long)forecast.Replacements * c.ActiveCount * forecast.Group.Count);
                }
            }
            GuaranteeMaintenanceDemand result = new GuaranteeMaintenanceDemand(airframeParts, engineParts, replacements);
            StoreCached(guaranteeDemandCache, key, result);
            return result;
        }

        /// <summary>Guaranteed and uncapped active-fleet maintenance parts and engine replacements for planning horizons.</summary>
        public GuaranteeMaintenanceDemand GetMaintenancePlanningDemand(SimulationDate date,
            MaintenancePlanningHorizon horizon, string designId = null, string engineId = null)
        {
            // Undefined enum values are rejected because the horizon selects the month window
            // below.
            if (!Enum.IsDefined(typeof(MaintenancePlanningHorizon), horizon)) throw new ArgumentOutOfRangeException("horizon");
            int month = SimulationMonthId.FromDate(date).Value;
            var key = (month, horizon, designId, engineId);
            GuaranteeMaintenanceDemand cached;
            if (planningDemandCache.TryGetValue(key, out cached)) return cached;
            long airframeParts = 0, engineParts = 0, replacements = 0;
            // engineId matches only the offer's primary engine design, not other installed groups.
            foreach (FleetCohortSnapshot c in (designId == null ? cohorts : CohortsFor(designId) as IReadOnlyList<FleetCohortSnapshot>)
                .Where(c => c.ActiveCount > 0 && (engineId == null || c.Offer.EngineMaintenance.EngineDesignId == engineId)))
            {
                // Planning starts after both the query month and the last processed month, and
                // never before the month after delivery.
                long first = Math.Max(Math.Max(month + 1, lastProcessedMonth + 1), c.DeliveryMonth + 1);
                // Example: Next12Months at month 100 with processing up to 99 covers months
                // 101..112, so 12 months of utilization.
                long last = horizon == MaintenancePlanningHorizon.RemainingGuarantee ? c.SupportEndMonth
                    : horizon == MaintenancePlanningHorizon.Next12Months ? month + 12 : long.MaxValue;
                if (last < first || c.FlightHours >= c.RetirementHours - 1e-7) continue;
                double remainingLife = Math.Max(0, c.RetirementHours - c.FlightHours - 1e-6);
                // RemainingLifetime ignores the month window and uses all hours left before
                // retirement.
                double remaining = horizon == MaintenancePlanningHorizon.RemainingLifetime
                    ? remainingLife : Math.Min(remainingLife, (last - first + 1) * c.Profile.UtilizationHoursPerMonth);
                long events = Math.Max(0, (long)Math.Floor((c.FlightHours + remaining) / c.Offer.ServiceIntervalHours) - c.CompletedServiceCycles);
                airframeParts = checked(airframeParts + events * c.ActiveCount * c.Offer.SparePartsPerService);
                foreach (var forecast in ForecastInstalledEngineEvents(c, remaining))
                {
                    engineParts = checked(engineParts + (long)forecast.Overhauls * c.ActiveCount * forecast.Group.Count * forecast.Group.Maintenance.PartsPerService);
                    replacements = checked(replacements + (long)forecast.Replacements * c.ActiveCount * forecast.Group.Count);
                }
            }
            GuaranteeMaintenanceDemand result = new GuaranteeMaintenanceDemand(airframeParts, engineParts, replacements);
            StoreCached(planningDemandCache, key, result);
            return result;
        }

        /// <summary>
        /// Runs the engine forecast for each group from its own current age and cycle phase, over
        /// the same flight hours.
        /// </summary>
        private static IEnumerable<(InstalledEngineGroupOffer Group, int Overhauls, int Replacements)> ForecastInstalledEngineEvents(FleetCohortSnapshot cohort, double hours)
        {
            IReadOnlyList<InstalledEngineGroupOffer> groups = EngineGroups(cohort);
            InstalledEngineGroupState[] states = EngineStates(cohort, groups);
            for (int group = 0; group < groups.Count; group++)
            {
                var events = ForecastEngineEvents(cohort, hours, groups[group].Maintenance, states[group]);
                yield return (groups[group], events.Overhauls, events.Replacements);
            }
        }

        private static (int Overhauls, int Replacements) ForecastEngineEvents(FleetCohortSnapshot cohort, double remaining,
            EngineMaintenanceSpecification terms, InstalledEngineGroupState state)
        {
            // A retired cohort forecasts no engine events.
            if (cohort.FlightHours >= cohort.RetirementHours - 1e-7) return (0, 0);
            double hours = state.HoursSinceReplacement; int completed = state.CompletedServiceCycles;
            int overhauls = 0, replacements = 0;
            while (true)
            {
                // Replacement is checked first, so reaching replacement life counts as a
                // replacement even when an overhaul point falls at the same hour; it resets hours
                // and cycles.
                if (hours >= terms.ReplacementLifeHours - 1e-7) { replacements = checked(replacements + 1); hours = 0; completed = 0; continue; }
                double due = (completed + 1) * terms.ServiceIntervalHours;
                if (hours >= due - 1e-7) { overhauls = checked(overhauls + 1); completed++; continue; }
                if (remaining <= 1e-7) return (overhauls, replacements);
                // Steps to the next overhaul or replacement point. Example: interval 1000, life
                // 3000, 2500 hours, 2 cycles and 1200 hours to fly give a step to 3000, one
                // replacement, then 700 more hours: (0, 1).
                double step = Math.Min(remaining, Math.Min(due, terms.ReplacementLifeHours) - hours);
                hours += step; remaining -= step;
            }
        }
        private static int ForecastSpareParts(FleetCohortSnapshot cohort, int firstMonth, int offset)
        {
            // Cohorts not yet delivered by the forecast month contribute nothing.
            if (cohort.DeliveryMonth >= firstMonth + offset) return 0;
            // Months of flying before this forecast month, counted from the later of the first
            // month and the month after delivery.
            int months = Math.Max(0, firstMonth + offset - Math.Max(firstMonth, cohort.DeliveryMonth + 1));
            double hours = cohort.FlightHours + months * cohort.Profile.UtilizationHoursPerMonth;
            double segment = Math.Min(cohort.RetirementHours - 1e-6, hours + cohort.Profile.UtilizationHoursPerMonth);
            // After the first month the forecast assumes every earlier event was serviced, so the
            // completed count becomes floor(hours / interval). Example: 900 hours, 50 per month,
            // interval 500, 1 completed: offset 1 gives 950..1000 and one event; offset 3 gives
            // 1050..1100 and none.
            int lastCompleted = months == 0 ? cohort.CompletedServiceCycles : (int)Math.Floor(hours / cohort.Offer.ServiceIntervalHours);
            return checked(Math.Max(0, unchecked((int)Math.Floor(segment / cohort.Offer.ServiceIntervalHours) - lastCompleted))
                * cohort.ActiveCount * cohort.Offer.SparePartsPerService);
        }
        /// <summary>Captures deterministic fleet, schedule, and random-stream state without live game services.</summary>
        public FleetRegistrySnapshot CreateSnapshot()
        {
            // Delivery IDs are sorted so the same state always produces the same snapshot. Engine
            // state arrays are copied so the snapshot does not share arrays with live cohorts.
            return new FleetRegistrySnapshot(randomState, deliveryIds.OrderBy(x => x, StringComparer.Ordinal).ToArray(),
                cohorts.Select(c => c with { EngineGroupStates = c.EngineGroupStates.ToArray() }).ToArray(), lastProcessedMonth);
        }

        /// <summary>Replaces fleet state with a validated snapshot for rollback or saved-game restore.</summary>
        public void RestoreSnapshot(FleetRegistrySnapshot snapshot)
        {
            // A zero random state is rejected because the xorshift stream would stay zero.
            if (snapshot == null || snapshot.AccidentRandomState == 0 || snapshot.Cohorts == null || snapshot.RegisteredDeliveryIds == null)
                throw new ArgumentException("Invalid fleet snapshot.");
            // Every check below runs on local copies, so a throw leaves the current registry
            // untouched.
            HashSet<string> cohortIds = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> registeredDeliveries = new HashSet<string>(snapshot.RegisteredDeliveryIds, StringComparer.Ordinal);
            // Duplicate or blank delivery IDs make the set size differ or fail the blank test.
            if (registeredDeliveries.Count != snapshot.RegisteredDeliveryIds.Length || registeredDeliveries.Any(string.IsNullOrWhiteSpace))
                throw new ArgumentException("Invalid registered delivery IDs.");
            List<FleetCohortSnapshot> restoredCohorts = new List<FleetCohortSnapshot>();
            foreach (FleetCohortSnapshot cohort in snapshot.Cohorts)
            {
                FleetCohortSnapshot normalized = cohort;
                // Version 0 retirement lay in [contract, 1.2 * contract]. Its relative position is
                // mapped onto the current midpoint rule. Example: contract 40000 and retirement
                // 44000 give point 0.5 and factor 1.0, so 50000 with expected life 60000.
                if (normalized.LifetimePolicyVersion == 0)
                {
                    if (normalized.ContractLifeHours <= 0 || normalized.RetirementHours < normalized.ContractLifeHours
                        || normalized.RetirementHours > normalized.ContractLifeHours * 1.2)
                        throw new ArgumentException("Invalid previous retirement policy.");
                    double normalizedPoint = (normalized.RetirementHours / normalized.ContractLifeHours - 1) / 0.2;
                    normalized = normalized with { RetirementHours = (normalized.ContractLifeHours + normalized.Specification.ExpectedLifeHours) * 0.5
                        * (0.9 + 0.2 * normalizedPoint), LifetimePolicyVersion = 1 };
                }
                normalized.Specification.Validate(); normalized.Profile.Validate(); normalized.Offer.Validate();
                if (normalized.EngineGroupStates == null)
                    throw new ArgumentException("Installed-engine state collection is required.");
                if (normalized.Offer.EngineCount != normalized.EngineCount)
                    throw new ArgumentException("Frozen maintenance engine count does not match the saved installed engines.");
                LifecycleCalculator.RequireFiniteNonNegative(normalized.FlightHours, "FlightHours");
                LifecycleCalculator.RequireFiniteNonNegative(normalized.Wear, "Wear");
                LifecycleCalculator.RequireFiniteNonNegative(normalized.ContractLifeHours, "ContractLifeHours");
                LifecycleCalculator.RequireFiniteNonNegative(normalized.RetirementHours, "RetirementHours");
                LifecycleCalculator.RequireFiniteNonNegative(normalized.EngineHoursSinceReplacement, "EngineHoursSinceReplacement");
                if (normalized.Offer.EngineGroups.Count > 0)
                {
                    if (normalized.EngineGroupStates == null || normalized.EngineGroupStates.Length
                        != normalized.Offer.EngineGroups.Count) throw new ArgumentException("Installed-engine group state is incomplete.");
                    for (int index = 0; index < normalized.Offer.EngineGroups.Count; index++)
                    {
                        InstalledEngineGroupOffer group = normalized.Offer.EngineGroups[index];
                        InstalledEngineGroupState state = normalized.EngineGroupStates[index];
                        if (state == null || state.GroupId != group.GroupId || state.CompletedServiceCycles < 0)
                            throw new ArgumentException("Invalid installed-engine group phase.");
                        LifecycleCalculator.RequireFiniteNonNegative(state.HoursSinceReplacement, "HoursSinceReplacement");
                        // A group may not be older than its replacement life, or have more
                        // completed cycles than the interval crossings its hours allow.
                        if (state.HoursSinceReplacement > group.Maintenance.ReplacementLifeHours + 1e-7
                            || state.CompletedServiceCycles > Math.Floor((state.HoursSinceReplacement + 1e-7)
                                / group.Maintenance.ServiceIntervalHours)) throw new ArgumentException("Invalid installed-engine group age.");
                    }
                    normalized = normalized with { EngineGroupStates = normalized.EngineGroupStates.ToArray() };
                    // The first group must match the scalar engine fields, as WithEngineStates
                    // keeps them.
                    if (normalized.EngineHoursSinceReplacement != normalized.EngineGroupStates[0].HoursSinceReplacement
                        || normalized.CompletedEngineServiceCycles != normalized.EngineGroupStates[0].CompletedServiceCycles)
                        throw new ArgumentException("Primary installed-engine state disagrees with its first group.");
                }
                // The same age and cycle limits apply to the scalar engine fields against the
                // primary engine terms.
                if (normalized.CompletedEngineServiceCycles < 0 || normalized.EngineHoursSinceReplacement > normalized.Offer.EngineMaintenance.ReplacementLifeHours + 1e-7
                    || normalized.CompletedEngineServiceCycles > Math.Floor((normalized.EngineHoursSinceReplacement + 1e-7) / normalized.Offer.EngineMaintenance.ServiceIntervalHours))
                    throw new ArgumentException("Invalid installed-engine age or service phase.");
                // Cohort IDs must be unique and non-blank, and each must belong to a registered
                // delivery. Counts must balance, and retirement must lie within 0.45..0.55 of
                // contract plus expected life, which is 0.9..1.1 of the midpoint.
                if (!cohortIds.Add(normalized.CohortId) || string.IsNullOrWhiteSpace(normalized.CohortId)
                    || string.IsNullOrWhiteSpace(normalized.DesignId) || !registeredDeliveries.Contains(normalized.DeliveryId)
                    || normalized.OriginalCount != normalized.ActiveCount + normalized.AccidentLosses + normalized.RetiredCount
                    || normalized.ActiveCount < 0 || normalized.AccidentLosses < 0 || normalized.RetiredCount < 0
                    || normalized.EngineCount <= 0 || normalized.ContractLifeHours <= 0 || normalized.LifetimePolicyVersion != 1
                    || normalized.RetirementHours < (normalized.ContractLifeHours + normalized.Specification.ExpectedLifeHours) * 0.45 - 1e-7
                    || normalized.RetirementHours > (normalized.ContractLifeHours + normalized.Specification.ExpectedLifeHours) * 0.55 + 1e-7 || normalized.CompletedServiceCycles < 0 || normalized.SplitSequence < 0
                    || normalized.SupportEndMonth < normalized.DeliveryMonth || normalized.LastProcessedMonth < normalized.DeliveryMonth)
                    throw new ArgumentException("Invalid fleet cohort.");
                restoredCohorts.Add(normalized);
            }
            // State is replaced only after every cohort has passed; the index is rebuilt and
            // caches cleared.
            cohorts.Clear(); cohorts.AddRange(restoredCohorts);
            deliveryIds.Clear(); foreach (string deliveryId in snapshot.RegisteredDeliveryIds) deliveryIds.Add(deliveryId);
            randomState = snapshot.AccidentRandomState; lastProcessedMonth = snapshot.LastProcessedMonth; RebuildDesignIndex(); InvalidateQueries();
        }
        /// <summary>
        /// A null or unknown design gives an empty list. Otherwise the live index list is returned,
        /// so callers must not hold it across mutations.
        /// </summary>
        private IReadOnlyList<FleetCohortSnapshot> CohortsFor(string designId)
        {
            List<FleetCohortSnapshot> value;
            return designId != null && cohortsByDesign.TryGetValue(designId, out value) ? value : Array.Empty<FleetCohortSnapshot>();
        }
        /// <summary>
        /// Appends to the design's list, creating it on first use.
        /// </summary>
        private void IndexCohort(FleetCohortSnapshot cohort)
        {
            List<FleetCohortSnapshot> list;
            if (!cohortsByDesign.TryGetValue(cohort.DesignId, out list)) cohortsByDesign.Add(cohort.DesignId, list = new List<FleetCohortSnapshot>());
            list.Add(cohort);
        }
        private void RebuildDesignIndex() { cohortsByDesign.Clear(); foreach (FleetCohortSnapshot cohort in cohorts) IndexCohort(cohort); }
        private void InvalidateQueries()
        {
            // Revision rises on every mutation so outside readers can tell fleet data changed.
            Revision++;
            supportForecastCache.Clear(); engineDemandCache.Clear(); serviceDemandCache.Clear();
            guaranteeDemandCache.Clear(); planningDemandCache.Clear();
        }

        /// <summary>
        /// Once the limit is reached the whole cache is cleared before the new entry is stored.
        /// </summary>
        private static void StoreCached<TKey, TValue>(Dictionary<TKey, TValue> cache, TKey key, TValue value)
        {
            if (cache.Count >= QueryCacheLimit) cache.Clear();
            cache[key] = value;
        }
        /// <summary>
        /// xorshift step followed by a multiply; the top 53 bits are scaled by 2^-53 into [0, 1).
        /// Each call advances the shared state, so call order decides results.
        /// </summary>
        private double NextRandom()
        {
            randomState ^= randomState >> 12;
            randomState ^= randomState << 25;
            randomState ^= randomState >> 27;
            return ((randomState * 0x2545F4914F6CDD1DUL) >> 11) * (1.0 / 9007199254740992.0);
        }
        /// <summary>Exact independent-Bernoulli sample via geometric gaps; no continuous approximation.</summary>
        private int Binomial(int count, double probability)
        {
            // Probabilities at or beyond 0 or 1 return at once without drawing random numbers.
            if (probability <= 0) return 0; if (probability >= 1) return count;
            int events = 0; long position = -1; double logDenominator = Math.Log(1 - probability);
            while (true)
            {
                // Inverse-transform geometric draw gives the number of trials up to the next
                // success; the 1e-16 floor avoids log(0). Example: p 0.2 and U 0.5 give
                // floor(-0.693 / -0.223) + 1 = 4.
                double gap = Math.Floor(Math.Log(Math.Max(NextRandom(), 1e-16)) / logDenominator) + 1;
                // Stops once the next success would fall past the last trial, so the result never
                // exceeds count.
                if (position + gap >= count) return events;
                position += (long)gap; events++;
            }
        }

        /// <summary>
        /// FNV-1a hash over UTF-16 chars. Unlike string.GetHashCode, which is randomized per
        /// process in .NET Core, it gives the same value on every run, so cohort rotation is
        /// reproducible.
        /// </summary>
        private static uint StableHash(string value)
        {
            unchecked { uint hash = 2166136261U; foreach (char c in value) hash = (hash ^ c) * 16777619U; return hash; }
        }
    }
}
