/*
 * Holds the delivery result record and the pricing constants and helpers. PurchasePrice multiplies
 * direct cost by fixed overhead and markup factors, a quantity discount and two optional scaling
 * factors, then rounds to cents.
 */
using System;

namespace GalviVo.Core.Contracts;

using Math = System.Math;

public sealed record ContractDeliveryResult(
    string ContractId,
    bool IsSuccess,
    ContractEvaluationReport Evaluation,
    string Message);

public static class ContractPricingBalance
{
    public const double OverheadMultiplier = 1.15d;
    public const double MarginReductionMultiplier = 0.90d;
    public const double MarkupMultiplier = 1.225d;

    /// <summary>
    /// Bands are half-open: below 50 units pays full price, 50 to 149 gets 0.97, and 150 or more
    /// gets 0.94.
    /// </summary>
    public static double QuantityMultiplier(int quantity)
    {
        if (quantity < 50)
        {
            return 1.00d;
        }

        return quantity < 150 ? 0.97d : 0.94d;
    }

    /// <summary>
    /// Enum values other than the three listed throw.
    /// </summary>
    public static double OperatingTolerance(OperationalCostPriority priority)
        => priority switch
        {
            OperationalCostPriority.PurchasePrice => 1.35d,
            OperationalCostPriority.Balanced => 1.20d,
            OperationalCostPriority.OperationalCosts => 1.10d,
            _ => throw new ArgumentOutOfRangeException(nameof(priority))
        };

    /// <summary>
    /// Only PurchasePrice maps to its namesake; every other preference maps to OperationalCosts, so
    /// this mapping never yields Balanced.
    /// </summary>
    public static OperationalCostPriority Priority(
        ProcurementPreference preference)
        => preference == ProcurementPreference.PurchasePrice
            ? OperationalCostPriority.PurchasePrice
            : OperationalCostPriority.OperationalCosts;

    public static double RoundCurrency(double value)
    {
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }

    public static double PurchasePrice(
        double directCost,
        int quantity,
        double reputation = 1.0d,
        double historicalDemand = 1.0d)
    {
        // Besides the helper check, each factor must be strictly above zero, so a zero factor
        // throws here.
        foreach (double factor in new[] { directCost, reputation, historicalDemand })
        {
            GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
                factor,
                nameof(PurchasePrice));

            if (factor <= 0.0d)
            {
                throw new ArgumentOutOfRangeException(nameof(PurchasePrice));
            }
        }

        if (quantity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(quantity));
        }

        // For a direct cost of 1000, 10 units and default factors, the price is 1000 × 1.15 ×
        // 1.225 × 1.00 = 1408.75.
        return RoundCurrency(
            directCost
            * OverheadMultiplier
            * MarkupMultiplier
            * QuantityMultiplier(quantity)
            * reputation
            * historicalDemand);
    }
}
