/*
 * Builds the player-facing text for a contract's lifecycle terms: a bulleted list of requirements,
 * the frozen support term of an accepted offer, and a comparison of an aircraft's quote against
 * the required life. The two public Requirements overloads copy the same seven fields from a
 * commercial or a government contract into one private builder, so both kinds of contract render
 * the same way. All numbers pass through FinancialValueFormatter, and per-hour amounts go through
 * HourlyCurrency.
 */
using System.Collections.Generic;
using GalviVo.Core.Contracts;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Presentation;

namespace GalviVo.Game.Launch
{
    public static class ContractLifecycleText
    {
        /// <summary>
        /// Two decimals are kept because per-hour costs can be small fractions of a dollar.
        /// </summary>
        private static string HourlyCurrency(double value)
            => "$" + FinancialValueFormatter.FormatNumber(value, "0.00");

        public static IReadOnlyList<string> Requirements(ContractRequirements requirements) => Requirements(
            requirements.LifecycleModelVersion, requirements.MinimumExpectedLifeHours, requirements.MinimumServiceIntervalHours,
            requirements.MinimumSupportMonths, requirements.ProcurementPreference, requirements.MaximumOperatingCostPerUnit,
            requirements.EconomicSnapshot);

        public static IReadOnlyList<string> Requirements(GovernmentContractRequirements requirements) => Requirements(
            requirements.LifecycleModelVersion, requirements.MinimumExpectedLifeHours, requirements.MinimumServiceIntervalHours,
            requirements.MinimumSupportMonths, requirements.ProcurementPreference, requirements.MaximumOperatingCostPerUnit,
            requirements.EconomicSnapshot);

        /// <summary>
        /// Returns exactly two lines for archived versions and five lines otherwise. The budget is
        /// a total per aircraft, so it is divided by the expected life to get an hourly cap.
        /// </summary>
        private static IReadOnlyList<string> Requirements(
            int version, double life, int interval, int support,
            ProcurementPreference preference, double budget, ContractEconomicSnapshot economic)
        {
            // Archived/pre-economic snapshots stay explicitly unspecified; never infer modern economics.
            if (version <= 0) return new[] { "- Expected life: unspecified", "- Operational costs: unspecified" };
            // Budget and price trade-offs are only actionable when a current economic snapshot exists or the
            // acquisition path genuinely optimizes operating costs. Historical life/support data stays visible.
            bool economicRequirements = economic != null || preference == ProcurementPreference.WholeLifeCost;
            // A null snapshot makes the priority null, which falls through to the default arm.
            string priority = economic?.Priority switch
            {
                OperationalCostPriority.PurchasePrice => "purchase price",
                OperationalCostPriority.Balanced => "balanced",
                OperationalCostPriority.OperationalCosts => "operational costs",
                // Without a priority value, fall back to the fixed preference.
                _ => preference == ProcurementPreference.WholeLifeCost ? "operational costs" : "purchase price"
            };
            // Worked example: a budget of 900000 and a life of 30000 h give "<= $30.00/h". A life
            // of zero or less shows $0.00/h rather than dividing by zero. Support of 18 months
            // prints "1.5 years/delivery" and 24 months prints "2 years/delivery", because "0.#"
            // drops a trailing zero. Without economic requirements, the same figure is labelled
            // "(reference)" instead of being shown as a cap.
            return new[]
            {
                "- Expected life: >= " + FinancialValueFormatter.FormatNumber(life, "0") + " h",
                "- Service interval: >= " + FinancialValueFormatter.FormatNumber(interval, "0") + " h",
                "- Operational costs" + (economicRequirements ? ": <= " : " (reference): ")
                    + HourlyCurrency(life > 0 ? budget / life : 0) + "/h",
                "- Support: " + FinancialValueFormatter.FormatNumber(support / 12.0, "0.#") + " years/delivery",
                "- Priority: " + priority
            };
        }

        /// <summary>
        /// Converts the offer's guaranteed months to years with at most one decimal, so 30 months
        /// becomes "2.5 years from each delivery".
        /// </summary>
        public static string AgreedSupport(ServiceOfferSnapshot offer)
            => "Agreed Guaranteed Support (Frozen): "
                + FinancialValueFormatter.FormatNumber(offer.GuaranteedSupportMonths / 12.0, "0.#")
                + " years from each delivery";

        /// <summary>
        /// Always returns four fixed lines. The expected and required lives are only formatted side
        /// by side and are never compared, so the caller decides whether the requirement is met.
        /// Contract hours are rounded to whole hours, while the purchase, fuel and maintenance
        /// totals use the formatter's currency format instead of the two-decimal hourly format.
        /// </summary>
        public static IReadOnlyList<string> Comparison(
            double expectedLife, double requiredLife, LifecycleCostQuote quote, int lifecycleModelVersion = LifecycleContractPolicy.CurrentLifecycleModelVersion)
        {
            // The version parameter does not change the lines produced.
            return new[]
            {
                "Aircraft Expected Life: " + FinancialValueFormatter.FormatNumber(expectedLife, "0") + " h | required >= "
                + FinancialValueFormatter.FormatNumber(requiredLife, "0") + " h",
                "Operational Costs (Customer): " + HourlyCurrency(quote.OperationCostsPerHour) + " / flight hour over "
                + FinancialValueFormatter.FormatNumber(quote.ContractHours, "0") + " h",
                "Purchase " + FinancialValueFormatter.FormatCurrency(quote.PurchasePrice) + " | fuel "
                + FinancialValueFormatter.FormatCurrency(quote.FuelCost) + " | scheduled maintenance "
                + FinancialValueFormatter.FormatCurrency(quote.ScheduledServiceCost),
                "Operational costs = purchase amortized over the aircraft's expected life + fuel + airframe/engine "
                + "parts + replacement engines. Downtime and risk are excluded."
            };
        }
    }
}
