/*
 * Prices a government contract quote for a requested quantity. After the requirements validate, a
 * request that carries an economic snapshot is priced directly from that snapshot. Otherwise the
 * requirements are mapped to a civil ContractRequirements and the minimum unit production cost is
 * estimated. A fixed margin and a reputation multiplier are then applied, with an extra cap when
 * whole-life cost is preferred. Monetary amounts in the result are rounded to cents.
 */
using System;
using GalviVo.Core.Contracts;

namespace GalviVo.Core.GovernmentContracts;

public sealed class GovernmentContractPricingService : IGovernmentContractPricingService
{
    /// <summary>
    /// Optional source of the reputation multiplier. It is passed unchanged to
    /// LifecycleCostCalculator.ReputationMultiplier on every computed quote, and the snapshot path
    /// ignores it.
    /// </summary>
    private readonly Func<double>? _reputationPriceMultiplierProvider;
    private readonly ContractPricingCalculator _pricingCalculator = new();

    public GovernmentContractPricingService(Func<double>? reputationPriceMultiplierProvider = null) =>
        _reputationPriceMultiplierProvider = reputationPriceMultiplierProvider;

    public GovernmentContractPricingQuote CalculateQuote(GovernmentContractRequirements requirements, int quantityUnits)
    {
        if (requirements is null)
            throw new ArgumentNullException(nameof(requirements));
        if (quantityUnits < 1)
            throw new ArgumentOutOfRangeException(nameof(quantityUnits), "Quantity must be >= 1.");

        // Validate runs before the snapshot is read, so a snapshot whose per-hour operating limit
        // disagrees with the requirements throws here instead of being priced.
        requirements.Validate();
        var economic = requirements.EconomicSnapshot;
        // On the snapshot path the offered price is used as the unit price and the margin is
        // derived from it. For example, an offered price of 150 over a reference cost of 100 gives
        // a margin of 0.5, and 3 units give a total of 450. Only the total is rounded here.
        if (economic is not null)
            return new(
                economic.ReferenceDirectUnitCost,
                economic.OfferedUnitPrice,
                RoundCurrency(economic.OfferedUnitPrice * quantityUnits),
                economic.OfferedUnitPrice / economic.ReferenceDirectUnitCost - 1d);

        // Uses the same field mapping as AsCivilRequirements, except that no economic snapshot is
        // carried, so the calculator prices from the aircraft requirements alone.
        var contract = new ContractRequirements
        {
            RequiredCategory = requirements.RequiredAircraftType,
            LifecycleModelVersion = requirements.LifecycleModelVersion,
            MinimumExpectedLifeHours = requirements.MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = requirements.MaximumServiceIntervalHours,
            MinimumSupportMonths = requirements.MinimumSupportMonths,
            UtilizationHoursPerMonth = requirements.UtilizationHoursPerMonth,
            AverageFlightHours = requirements.AverageFlightHours,
            OperatingProfileId = requirements.OperatingProfileId,
            ProcurementPreference = requirements.ProcurementPreference,
            MaximumOperatingCostPerUnit = requirements.MaximumOperatingCostPerUnit,
            MinimumReliability = requirements.MinimumReliability,
            MinimumRangeKilometers = requirements.MinimumRangeKilometers,
            MinimumSpeed = new ContractSpeedRequirement(
                requirements.SpeedAltitudeBand.ToAltitudeMeters(),
                requirements.MinimumMaximumSpeedMetersPerSecond),
            MinimumPayloadKilograms = requirements.MinimumPayloadKilograms,
            MinimumManeuverability = requirements.MinimumManeuverability,
            MinimumCrew = requirements.MinimumCrewSize,
            MaximumRequiredRunwayLengthMeters = requirements.MaximumRequiredRunwayLengthMeters,
        };
        var minimumDirectCost = _pricingCalculator.EstimateMinimumUnitProductionCost(contract);
        const double governmentMargin = 0.4133250000000003;
        var unitPrice = minimumDirectCost *
                        (1d + governmentMargin) *
                        LifecycleCostCalculator.ReputationMultiplier(_reputationPriceMultiplierProvider);
        // With a lifecycle model and a whole-life-cost preference, the unit price may not exceed
        // what the operating-cost ceiling leaves after reference operation costs. For example, a
        // ceiling of 1000 and operation costs of 700 cap the price at 300, and a negative
        // remainder caps it at 0.
        if (requirements.LifecycleModelVersion > 0 &&
            requirements.ProcurementPreference == ProcurementPreference.WholeLifeCost)
        {
            var minimumLifecycle = LifecycleContractPolicy.ReferenceOperationQuote(
                requirements.RequiredAircraftType,
                minimumDirectCost,
                requirements.MinimumExpectedLifeHours,
                requirements.MaximumServiceIntervalHours,
                requirements.MinimumSupportMonths);
            unitPrice = System.Math.Min(
                unitPrice,
                System.Math.Max(0d, requirements.MaximumOperatingCostPerUnit - minimumLifecycle.OperationCosts));
        }
        // The total uses the unrounded unit price, so it can differ by cents from the rounded unit
        // price times the quantity. The returned margin is the constant alone and does not include
        // the reputation multiplier.
        var totalPrice = unitPrice * quantityUnits;

        return new GovernmentContractPricingQuote(
            RoundCurrency(minimumDirectCost),
            RoundCurrency(unitPrice),
            RoundCurrency(totalPrice),
            governmentMargin);
    }

    /// <summary>
    /// Rounds to two decimals with halves away from zero, so 0.125 becomes 0.13 and -0.125 becomes
    /// -0.13.
    /// </summary>
    private static double RoundCurrency(double value) => System.Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
