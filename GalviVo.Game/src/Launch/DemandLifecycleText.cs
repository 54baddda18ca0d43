/*
 * Builds Demand-screen text for one aircraft category: a two-year availability line from
 * ContractBalance's per-year check, plus required-life and fuel-burn range lines read from
 * LifecycleContractPolicy and ContractBalance, with every number formatted through
 * FinancialValueFormatter.
 */
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Presentation;

namespace GalviVo.Game.Launch
{
    /// <summary>Lifecycle and availability copy for Demand screens; rates stay in policies.</summary>
    public static class DemandLifecycleText
    {
        /// <summary>
        /// Checks year and forecastYear separately, giving text shaped like "Y: available by year |
        /// F: not yet available; campaign unlocks also apply".
        /// </summary>
        public static string Availability(AircraftCategory category, int year, int forecastYear)
            => string.Format("{0}: {1} | {2}: {3}; campaign unlocks also apply", year,
                ContractBalance.IsCategoryAvailableForYear(category, year) ? "available by year" : "not yet available",
                forecastYear,
                ContractBalance.IsCategoryAvailableForYear(category, forecastYear) ? "available by year" : "not yet available");

        public static IReadOnlyList<string> ForCategory(AircraftCategory category)
        {
            double req = LifecycleContractPolicy.RequiredLife(category);
            var flow = ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(category);
            // The fuel-burn range shows Item1 first and Item2 second, joined by an en dash.
            return new[]
            {
                "Required Expected Life: >= " + FormatValue(req) + " flight hours (current contract policy; unchanged in +3y forecast)",
                "Civil Maximum Fuel-burn Requirement Range: " + FormatValue(flow.Item1, "0.0") + "–" + FormatValue(flow.Item2, "0.0") + " kg/h"
            };
        }
        /// <summary>
        /// The default "0" rounds to a whole number, while the fuel range passes "0.0" for one
        /// decimal.
        /// </summary>
        internal static string FormatValue(double value, string format = "0") => FinancialValueFormatter.FormatNumber(value, format);
    }
}
