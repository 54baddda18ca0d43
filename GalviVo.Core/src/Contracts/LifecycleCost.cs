/*
 * Prices the ownership of an aircraft over a contract as a LifecycleCostQuote. A
 * ServiceOfferSnapshot is built from the aircraft's reliability, spare parts and installed engine
 * groups, then passed with life hours, purchase price, fuel burn and fuel price to Calculate.
 * Calculate turns those hours into fuel, scheduled service, repair and downtime totals.
 * QuoteForContract blends the contract's requested life with the aircraft's design life, while
 * Quote takes the life as given. ReputationMultiplier stands apart and only clamps the value an
 * optional provider returns.
 */
using System;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Engines;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.Contracts;

using Math = System.Math;

/// <summary>
/// Calculate always sets SupportRiskCost to 0 and fills ContractHours with the same hours it
/// multiplies every rate by.
/// </summary>
public sealed record LifecycleCostQuote(
    double PurchasePrice,
    double FuelCost,
    double ScheduledServiceCost,
    double RepairCost,
    double DowntimeCost,
    double SupportRiskCost,
    double ContractHours)
{
    /// <summary>
    /// OperatingCost leaves out the purchase price, and TotalCost adds it back.
    /// </summary>
    public double OperatingCost => FuelCost + ScheduledServiceCost + RepairCost + DowntimeCost + SupportRiskCost;
    public double TotalCost => PurchasePrice + OperatingCost;
    /// <summary>
    /// This differs from OperatingCost. It includes the purchase price but excludes repair,
    /// downtime and support risk.
    /// </summary>
    public double OperationCosts => PurchasePrice + FuelCost + ScheduledServiceCost;
    /// <summary>
    /// Zero contract hours give a per-hour cost of 0 instead of a division by zero.
    /// </summary>
    public double OperationCostsPerHour => ContractHours > 0 ? OperationCosts / ContractHours : 0;
    public double OperatingCostPerHour => ContractHours > 0 ? OperatingCost / ContractHours : 0;
}

public static class LifecycleCostCalculator
{
    public const double DefaultFuelPricePerKilogram = 0.65;
    public const double AviationGasolinePricePerKilogram = 0.90;

    /// <summary>
    /// Turbojet and turbofan engines get the 0.65 price per kilogram, and every other engine type
    /// gets 0.90.
    /// </summary>
    public static double FuelPricePerKilogram(Aircraft.Aircraft aircraft)
        => aircraft.Engine.Definition.EngineType is EngineType.Turbojet or EngineType.Turbofan
            ? DefaultFuelPricePerKilogram
            : AviationGasolinePricePerKilogram;

    public static ServiceOfferSnapshot CreateServiceOffer(Aircraft.Aircraft aircraft, double? reliability = null)
        => CreateEngineLifecycleServiceOffer(aircraft, reliability);

    /// <summary>
    /// When LifecycleModelVersion is above 0, the contract's minimum support months replace the
    /// type's own guarantee. At 0 or below, the type's value is kept.
    /// </summary>
    public static ServiceOfferSnapshot CreateContractServiceOffer(
        Aircraft.Aircraft aircraft,
        ContractRequirements requirements,
        double? reliability = null)
        => CreateEngineLifecycleServiceOffer(aircraft, reliability) with
        {
            GuaranteedSupportMonths = requirements.LifecycleModelVersion > 0
                ? requirements.MinimumSupportMonths
                : aircraft.TypeDefinition.GuaranteedSupportMonths,
        };

    public static ServiceOfferSnapshot CreateEngineLifecycleServiceOffer(
        Aircraft.Aircraft aircraft,
        double? reliability = null,
        string? engineDesignId = null,
        string? airframeGroupId = null,
        string? engineGroupId = null)
    {
        // A supplied reliability overrides the aircraft's overall reliability everywhere below:
        // spare part count, downtime rate and nothing else.
        var engineReliability = reliability ?? aircraft.Performance.OverallReliability;
        var engineTypeId = engineDesignId ?? aircraft.Engine.Definition.Id;
        var requiredSpareParts = FleetServiceBalance.RequiredSpareParts(engineReliability);
        var singleAirframePartValue = FleetServiceBalance.AirframePartUnitPrice(aircraft);
        // Each installed engine group keeps its count but has its part and replacement prices
        // recomputed with the family's installed engine research modifiers.
        var engineGroups = EngineMaintenancePolicy.CreateInstalledGroups(
            aircraft, engineTypeId, engineGroupId ?? engineTypeId)
            .Select(group => group with
            {
                Maintenance = group.Maintenance with
                {
                    PartUnitPrice = FleetServiceBalance.EnginePartUnitPrice(
                        aircraft.Engine, aircraft.FamilyDefinition.InstalledEngineResearchModifiers),
                    ReplacementUnitPrice = FleetServiceBalance.ReplacementEngineUnitPrice(
                        aircraft.Engine, aircraft.FamilyDefinition.InstalledEngineResearchModifiers),
                },
            })
            .ToArray();
        // The last rate scales with unreliability. A production cost of 2,000,000 at reliability
        // 0.9 gives 2,000,000 * 0.1 / 20,000 = 10 per hour. Math.Max turns a reliability above 1
        // into a rate of 0 instead of a negative one.
        var offer = new ServiceOfferSnapshot(
            aircraft.TypeDefinition.ServiceIntervalHours,
            aircraft.TypeDefinition.GuaranteedSupportMonths,
            requiredSpareParts * singleAirframePartValue,
            0,
            aircraft.Performance.CompleteProductionCost * Math.Max(0, 1 - engineReliability) / 20_000)
        {
            MaintenanceModelVersion = 2,
            SparePartsPerService = requiredSpareParts,
            SparePartUnitPrice = singleAirframePartValue,
            AirframePartsGroupId = airframeGroupId ?? aircraft.TypeDefinition.Id,
            EngineCount = aircraft.Airframe.Parameters.EngineCount,
            EngineGroups = engineGroups,
            EngineMaintenance = engineGroups[0].Maintenance,
        };
        offer.Validate();
        return offer;
    }

    public static double ExpectedOperatingLifeHours(double requestedLifeHours, double designLifeHours)
    {
        LifecycleCalculator.RequireFiniteNonNegative(requestedLifeHours, nameof(requestedLifeHours));
        LifecycleCalculator.RequireFiniteNonNegative(designLifeHours, nameof(designLifeHours));
        if (designLifeHours <= 0) throw new ArgumentOutOfRangeException(nameof(designLifeHours));
        // A requested life of 100,000 hours and a design life of 60,000 average to 80,000. A
        // requested life of 0 falls back to the design life.
        return requestedLifeHours <= 0 ? designLifeHours : requestedLifeHours * 0.5 + designLifeHours * 0.5;
    }

    /// <summary>
    /// The reliability override reaches both the expected life estimate and the contract service
    /// offer, so the two stay consistent.
    /// </summary>
    public static LifecycleCostQuote QuoteForContract(
        Aircraft.Aircraft aircraft,
        ContractRequirements requirements,
        double purchasePrice,
        double? reliability = null)
        => Calculate(
            ExpectedOperatingLifeHours(
                requirements.MinimumExpectedLifeHours,
                LifecycleCalculator.CalculateExpectedLifeHours(
                    aircraft.FamilyDefinition.Category,
                    reliability ?? aircraft.Performance.OverallReliability,
                    aircraft.TypeDefinition.ServiceIntervalHours,
                    aircraft.TypeDefinition.ConstructionDurabilityLevel)),
            purchasePrice,
            aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
            FuelPricePerKilogram(aircraft),
            CreateContractServiceOffer(aircraft, requirements, reliability),
            requirements.UtilizationHoursPerMonth);

    /// <summary>
    /// Unlike QuoteForContract, the life is used exactly as passed, and the service offer keeps the
    /// type's own support months.
    /// </summary>
    public static LifecycleCostQuote Quote(
        Aircraft.Aircraft aircraft,
        double requiredLifeHours,
        double purchasePrice,
        double utilizationHoursPerMonth = 100.0)
        => Calculate(
            requiredLifeHours,
            purchasePrice,
            aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
            FuelPricePerKilogram(aircraft),
            CreateServiceOffer(aircraft),
            utilizationHoursPerMonth);

    public static LifecycleCostQuote Calculate(
        double hours,
        double purchasePrice,
        double fuelBurnKilogramsPerHour,
        double fuelPricePerKilogram,
        ServiceOfferSnapshot service,
        double utilizationHoursPerMonth = 100.0)
    {
        // Every value is reported under the name value, so the exception does not say which
        // argument failed.
        foreach (var value in new[] { hours, purchasePrice, fuelBurnKilogramsPerHour, fuelPricePerKilogram, utilizationHoursPerMonth })
            LifecycleCalculator.RequireFiniteNonNegative(value, nameof(value));
        // The earlier check accepts 0, so zero utilization has to be rejected separately here.
        if (utilizationHoursPerMonth <= 0) throw new ArgumentOutOfRangeException(nameof(utilizationHoursPerMonth));
        service.Validate();
        // When engine groups are present they replace the single EngineMaintenance entry, so
        // engine upkeep is never counted twice.
        var engineMaintenance = service.EngineGroups.Count > 0
            ? service.EngineGroups.Sum(group => EngineOwnershipCostCalculator.Calculate(
                hours, group.Maintenance, group.Count).TotalCost)
            : EngineOwnershipCostCalculator.Calculate(
                hours, service.EngineMaintenance, service.EngineCount).TotalCost;
        // Scheduled events are ceil(hours / interval) - 1. For 3,500 hours at a 1,000 hour
        // interval that gives ceil(3.5) - 1 = 3 events, and 3,000 hours gives 2. Math.Max stops 0
        // hours from giving -1 events. Fuel is hours * burn * price, so 1,000 hours at 200 kg/h
        // and 0.65 gives 130,000.
        return new LifecycleCostQuote(
            purchasePrice,
            hours * fuelBurnKilogramsPerHour * fuelPricePerKilogram,
            Math.Max(0, Math.Ceiling(hours / service.ServiceIntervalHours) - 1) * service.ServicePricePerEvent
                + engineMaintenance,
            hours * service.ExpectedRepairCostPerHour,
            hours * service.DowntimeCostPerHour,
            0,
            hours);
    }

    public static double ReputationMultiplier(Func<double>? provider)
    {
        // A null provider is never invoked and yields 1. A provider's value must still be finite
        // and non-negative before it is clamped.
        var value = provider?.Invoke() ?? 1;
        LifecycleCalculator.RequireFiniteNonNegative(value, nameof(provider));
        // The multiplier is clamped to the range [0.85, 1.15]. A missing provider, or one that
        // returns null, gives 1.
        return Math.Max(.85, Math.Min(1.15, value));
    }
}
