/*
 * A price quote: estimated minimum unit cost, unit price, total contract value and the applied
 * margin.
 */
namespace GalviVo.Core.GovernmentContracts;

public readonly record struct GovernmentContractPricingQuote(
    double EstimatedMinimumUnitCost,
    double UnitPrice,
    double TotalContractValue,
    double AppliedMargin);
