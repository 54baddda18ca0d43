/*
 * Supplies per-category reference values for lifecycle contracts and combines them into a
 * reference lifecycle cost quote. The values are required life, fuel price, operating profile and
 * a two-engine reference service offer, and the quote is computed by LifecycleCostCalculator.
 * ReferenceOperationQuote fills each omitted argument from these category defaults, and
 * OperatingBudget keeps only the quote's operation costs. PurchasePriceShare is static state
 * shared by all callers, and its setter checks every new value.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.Contracts;

using Math = System.Math;

public static class LifecycleContractPolicy
{
    public const int CurrentLifecycleModelVersion = 2;
    public static IReadOnlyList<int> ServiceIntervalsHours => LifecycleBalance.ServiceIntervalsHours;
    /// <summary>
    /// Twenty years is the longest option, reached in 60-month steps from five years.
    /// </summary>
    public static IReadOnlyList<int> SupportOptionsMonths { get; } = Array.AsReadOnly([60, 120, 180, 240]);

    /// <summary>
    /// A new calculator is built on every call, and the estimate asks for the given category with a
    /// reliability floor of 0.50.
    /// </summary>
    public static double ReferenceUnitProductionCost(AircraftCategory category)
        => new ContractPricingCalculator().EstimateMinimumUnitProductionCost(
            new ContractRequirements { RequiredCategory = category, MinimumReliability = 0.50 });

    private static double _purchasePriceShare = 0.25;
    public static double PurchasePriceShare
    {
        get => _purchasePriceShare;
        set
        {
            // A value must be finite, non-negative and at most 1.0, so 0 and 1.0 are accepted
            // while 1.2 throws.
            LifecycleCalculator.RequireFiniteNonNegative(value, nameof(value));
            if (value > 1.0) throw new ArgumentOutOfRangeException(nameof(value));
            _purchasePriceShare = value;
        }
    }

    /// <summary>
    /// For example, a reference life of 20000 hours gives a required life of 12000 hours.
    /// </summary>
    public static double RequiredLife(AircraftCategory category)
        => LifecycleBalance.ReferenceLifeHours(category) * 0.6;

    /// <summary>
    /// The four light or special civil categories get the higher price, and every other category
    /// gets 0.65.
    /// </summary>
    public static double ReferenceFuelPrice(AircraftCategory category)
        => category is AircraftCategory.LightSportAndRecreational or AircraftCategory.LightMultiRolePiston
            or AircraftCategory.LightCargo or AircraftCategory.SpecialCivil ? 0.90 : 0.65;

    /// <summary>
    /// Categories not named in the switch fall through to general aviation with 100 hours of use
    /// per month.
    /// </summary>
    public static OperatingProfile Profile(AircraftCategory category) => category switch
    {
        AircraftCategory.LightSportAndRecreational => new("general-aviation", 30, 1.0),
        AircraftCategory.MilitaryTactical or AircraftCategory.MilitaryStrategicSupport
            or AircraftCategory.Bomber => new("military", 80, 1.5),
        AircraftCategory.TurbopropRegional or AircraftCategory.RegionalJet => new("airline", 220, 1.5),
        AircraftCategory.MediumTransportNarrowBody or AircraftCategory.HeavyTransportWideBody
            or AircraftCategory.LongRangeCargo => new("airline", 300, 4.0),
        _ => new("general-aviation", 100, 2.0),
    };

    public static double OperatingBudget(AircraftCategory category, double unitCost)
        => ReferenceOperationQuote(category, unitCost).OperationCosts;

    public static LifecycleCostQuote ReferenceOperationQuote(
        AircraftCategory category,
        double unitCost,
        double? lifeHours = null,
        int serviceIntervalHours = 1000,
        int supportMonths = 120,
        double? purchasePrice = null,
        double? fuelBurnKilogramsPerHour = null)
    {
        // The unit cost is checked here because the purchase price default below is derived from
        // it.
        LifecycleCalculator.RequireFiniteNonNegative(unitCost, nameof(unitCost));
        var fuelRequirement = ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(category);
        var service = ReferenceServiceOffer(unitCost, serviceIntervalHours, supportMonths);
        // Life defaults to the category's required life, the purchase price to twice the unit cost
        // and the fuel burn to the top of the category's range.
        return LifecycleCostCalculator.Calculate(
            lifeHours ?? RequiredLife(category),
            purchasePrice ?? unitCost * 2.0,
            fuelBurnKilogramsPerHour ?? fuelRequirement.Maximum,
            ReferenceFuelPrice(category),
            service,
            Profile(category).UtilizationHoursPerMonth);
    }

    public static ServiceOfferSnapshot ReferenceServiceOffer(
        double unitCost,
        int serviceIntervalHours = 1000,
        int supportMonths = 120)
    {
        LifecycleCalculator.RequireFiniteNonNegative(unitCost, nameof(unitCost));
        // For a unit cost of 100, the airframe is valued at 70 and each of the two engines at 15.
        var airframeValue = unitCost * 0.7;
        var singleEngineValue = unitCost * 0.3 / 2.0;
        // Rounding 7.2 gives 7, so the engine service time is 3500 hours.
        var referenceServiceHours = (int)(Math.Round(7.2, MidpointRounding.AwayFromZero) * 500.0);
        // The part price is 1% of the engine value divided by 0.5, that is 2%, so an engine worth
        // 15 gives 0.3, and the last argument is 30.
        var engine = new EngineMaintenanceSpecification(
            "reference-engine",
            "reference-engine",
            0.80,
            500,
            referenceServiceHours,
            FleetServiceBalance.RequiredSpareParts(0.80),
            singleEngineValue * 0.01 / 0.5,
            singleEngineValue * 2.0);
        var requiredSpareParts = FleetServiceBalance.RequiredSpareParts(0.80);
        var sparePartUnitPrice = airframeValue * 0.01 / 0.5;
        var offer = new ServiceOfferSnapshot(serviceIntervalHours, supportMonths, requiredSpareParts * sparePartUnitPrice, 0, 0)
        {
            SparePartsPerService = requiredSpareParts,
            SparePartUnitPrice = sparePartUnitPrice,
            AirframePartsGroupId = "reference-airframe",
            EngineCount = 2,
            EngineMaintenance = engine,
        };
        // The offer is validated before it is returned, so an invalid offer throws here.
        offer.Validate();
        return offer;
    }

    public static void Validate(double life, int interval, int support, double utilization, double flight, string profile, double budget)
    {
        // The finite and non-negative checks run first, so a NaN or negative value fails before
        // the positivity test below.
        LifecycleCalculator.RequireFiniteNonNegative(life, nameof(life));
        LifecycleCalculator.RequireFiniteNonNegative(budget, nameof(budget));
        LifecycleCalculator.ValidateServiceInterval(interval);
        new OperatingProfile(profile, utilization, flight).Validate();
        // A life, support, utilization or budget that is zero or negative throws here.
        if (life <= 0 || support <= 0 || utilization <= 0 || budget <= 0)
            throw new ArgumentOutOfRangeException(nameof(life));
    }
}
