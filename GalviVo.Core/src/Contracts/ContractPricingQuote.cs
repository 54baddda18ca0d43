/*
 * Immutable quote pairing the estimated minimum unit cost with the unit price, total price and
 * applied markup.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Contracts;

public readonly record struct ContractPricingQuote(
    double EstimatedMinimumUnitCost,
    double UnitPrice,
    double TotalPrice,
    double AppliedMarkup);
