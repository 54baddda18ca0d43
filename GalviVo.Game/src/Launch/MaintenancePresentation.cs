/*
 * Sums the active fleet of the selected designs into one maintenance summary. It covers aircraft
 * and engine counts split by grounded state, the distinct service intervals and prices, and the
 * support contracts still running in the current month. Cohorts with no active aircraft or an
 * unselected design are dropped before any total is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Fleet;
namespace GalviVo.Game.Launch
{
    public sealed class MaintenanceFleetSummary
    {
        /// <summary>
        /// Keeps the given arrays by reference rather than copying them.
        /// </summary>
        public MaintenanceFleetSummary(int activeAircraft, int groundedAircraft, int flyingEngines, int groundedEngines, int[] serviceIntervalsHours, double[] servicePrices, int latestSupportEndMonth, int nextSupportEndMonth, int guaranteedAircraft, int guaranteedContracts)
        { ActiveAircraft=activeAircraft; GroundedAircraft=groundedAircraft; FlyingEngines=flyingEngines; GroundedEngines=groundedEngines; ServiceIntervalsHours=serviceIntervalsHours; ServicePrices=servicePrices; LatestSupportEndMonth=latestSupportEndMonth; NextSupportEndMonth=nextSupportEndMonth; GuaranteedAircraft=guaranteedAircraft; GuaranteedContracts=guaranteedContracts; }
        public int ActiveAircraft{get;} public int GroundedAircraft{get;} public int FlyingEngines{get;} public int GroundedEngines{get;} public int[] ServiceIntervalsHours{get;} public double[] ServicePrices{get;} public int LatestSupportEndMonth{get;} public int NextSupportEndMonth{get;} public int GuaranteedAircraft{get;} public int GuaranteedContracts{get;}
    }
    public static class MaintenancePresentation
    {
        public static MaintenanceFleetSummary Summarize(IEnumerable<FleetCohortSnapshot> cohorts, IEnumerable<string> designIds, int currentMonth)
        {
            if(cohorts==null)throw new ArgumentNullException(nameof(cohorts));if(designIds==null)throw new ArgumentNullException(nameof(designIds));
            var selected=new HashSet<string>(designIds,StringComparer.Ordinal);
            var active=cohorts.Where(cohort=>cohort.ActiveCount>0&&selected.Contains(cohort.DesignId)).ToArray();
            // Support counts as guaranteed through its end month inclusive, so a cohort ending
            // this month is still included.
            var guaranteed=active.Where(cohort=>cohort.SupportEndMonth>=currentMonth).ToArray();
            return new MaintenanceFleetSummary(
                active.Sum(cohort=>cohort.ActiveCount),
                active.Where(cohort=>cohort.Grounded).Sum(cohort=>cohort.ActiveCount),
                active.Where(cohort=>!cohort.Grounded).Sum(cohort=>checked(cohort.ActiveCount*cohort.EngineCount)),
                active.Where(cohort=>cohort.Grounded).Sum(cohort=>checked(cohort.ActiveCount*cohort.EngineCount)),
                active.Select(cohort=>cohort.Offer.ServiceIntervalHours).Distinct().OrderBy(value=>value).ToArray(),
                active.Select(cohort=>cohort.Offer.ServicePricePerEvent).Distinct().OrderBy(value=>value).ToArray(),
                guaranteed.Length==0?-1:guaranteed.Max(cohort=>cohort.SupportEndMonth),
                guaranteed.Length==0?-1:guaranteed.Min(cohort=>cohort.SupportEndMonth),
                guaranteed.Sum(cohort=>cohort.ActiveCount),
                guaranteed.Select(cohort=>cohort.ContractId).Distinct(StringComparer.Ordinal).Count());
        }
    }
}
