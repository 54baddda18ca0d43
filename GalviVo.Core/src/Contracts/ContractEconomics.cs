/*
 * Works out pre-contract economics for an aircraft requirement. ReferenceProductionCostEstimator
 * builds a ContractReferenceEstimate from the category profile for the contract year, adjusts it
 * for historical technology progression, raises it to a minimum direct cost and validates it.
 * ContractOperatingBudgetCalculator turns that estimate's fuel burn and synthetic service offer
 * into an operation cost per hour through the lifecycle calculator. ContractEconomicSnapshot keeps
 * the reference together with its pricing multipliers and checks that the stored offered price and
 * allowed operating cost still match them. ContractEvaluationReport holds the unmet requirements
 * that decide whether delivery is possible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Categories;
using GalviVo.Core.Balance;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Contracts
{
    using Math = System.Math;

    /// <summary>
    /// A synthetic aircraft used as the baseline for pricing. Engine figures are per engine and are
    /// multiplied by EngineCount only in DirectUnitCost.
    /// </summary>
    public sealed record ContractReferenceEstimate(double AirframeMaterials, double AirframeManDays, int EngineCount, double EngineMaterialsPerEngine, double EngineManDaysPerEngine, bool UsesAviationGasoline, double FuelBurnKilogramsPerHour, double Reliability)
    {
        public double AirframeDirectCost { get => ProductionEconomyBalance.CalculateCompleteCost(AirframeMaterials, AirframeManDays); }
        public double EngineDirectCost { get => ProductionEconomyBalance.CalculateCompleteCost(EngineMaterialsPerEngine, EngineManDaysPerEngine); }
        /// <summary>
        /// For example, an airframe cost of 60000 with 2 engines at 15000 each gives 90000.
        /// </summary>
        public double DirectUnitCost { get => AirframeDirectCost + EngineCount * EngineDirectCost; }
        /// <summary>
        /// Builds a service offer from reliability alone. Spare part prices are 2% of the airframe
        /// or engine direct cost, because x * 0.01 / 0.5 equals 0.02x.
        /// </summary>
        public ServiceOfferSnapshot ServiceOffer(int interval, int supportMonths)
        {
            var spareParts = FleetServiceBalance.RequiredSpareParts(Reliability);
            var unitPrice = AirframeDirectCost * 0.01 / 0.5;
            // Rounds to the nearest 500, with midpoints rounded up. Reliability 0.8 gives 4000 *
            // 0.9 = 3600, and 3600 / 500 = 7.2 rounds to 7, so the result is 3500. Reliability 1
            // gives 4000.
            var overhaul = (int)(Math.Round(4000.0 * (0.5 + 0.5 * Reliability) / 500.0, MidpointRounding.AwayFromZero) * 500.0);
            return new(interval, supportMonths, spareParts * unitPrice, 0, 0)
            {
                SparePartsPerService = spareParts,
                SparePartUnitPrice = unitPrice,
                AirframePartsGroupId = "reference-airframe",
                EngineCount = EngineCount,
                EngineMaintenance = new("reference-engine", "reference-engine", Reliability, 500, overhaul, spareParts, EngineDirectCost * 0.01 / 0.5, EngineDirectCost * 2.0)
            };
        }
        public void Validate()
        {
            // Rejects any NaN, infinite or negative input before the range checks run.
            foreach (var value in new[] { AirframeMaterials, AirframeManDays, EngineMaterialsPerEngine, EngineManDaysPerEngine, FuelBurnKilogramsPerHour, Reliability }) LifecycleCalculator.RequireFiniteNonNegative(value, nameof(ContractReferenceEstimate));
            // Allows 1 to 6 engines and requires a positive total cost and positive reliability.
            // Zero costs or zero reliability throw here.
            if (EngineCount < 1 || EngineCount > 6 || DirectUnitCost <= 0 || Reliability <= 0) throw new ArgumentOutOfRangeException(nameof(ContractReferenceEstimate));
        }
    }
    /// <summary>Estimates representative non-zero direct production labour/material cost for pre-contract economics.</summary>
    public sealed class ReferenceProductionCostEstimator
    {
        public ContractReferenceEstimate Estimate(ContractRequirements requirements, SimulationDate date)
        {
            // Missing category defaults to MediumTransportNarrowBody. The structural index is interpolated
            // linearly: with a range of 2 to 6 and ratio 0.25 it is 3.
            var profile = AircraftCategoryCatalog.GetProfileForYear(requirements.RequiredCategory ?? AircraftCategory.MediumTransportNarrowBody, date.Year); var ratio = ContractPricingCalculator.CalculateDifficultyNormalized(requirements, profile); var structuralIndexRange = ContractBalance.ResolveReferenceStructuralIndexRange(profile.Category); var structuralIndex = structuralIndexRange.Minimum + (structuralIndexRange.Maximum - structuralIndexRange.Minimum) * ratio;
            // The raw estimate still uses base-era figures. The following lines scale them to the
            // contract date.
            var raw = ContractPricingCalculator.CalculateReferenceEstimate(profile, structuralIndex, ratio);
            var progression = new Campaign.HistoricalCampaignTechnologyProgression().ResolveForDate(date);
            // Fuel burn is divided by the piston multiplier for aviation gasoline and by the
            // general one otherwise, so a multiplier above 1 lowers the reference burn.
            var fuelRange = ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(profile.Category); var referenceFuel = (fuelRange.Minimum + (fuelRange.Maximum - fuelRange.Minimum) * ratio) / (raw.UsesAviationGasoline ? progression.PistonFuelEfficiencyMultiplier : progression.FuelEfficiencyMultiplier);
            // Only the airframe figures are scaled. Fuel burn is capped at the contract maximum
            // when one is set. Reliability is at least 0.8, or the required minimum if that is
            // higher.
            var result = raw with { AirframeMaterials = raw.AirframeMaterials / progression.AirframeEfficiencyMultiplier, AirframeManDays = raw.AirframeManDays / progression.AirframeEfficiencyMultiplier, FuelBurnKilogramsPerHour = Math.Min(requirements.MaximumFuelConsumptionKilogramsPerHour ?? double.MaxValue, referenceFuel), Reliability = Math.Max(0.8, requirements.MinimumReliability ?? 0.8) };
            // Adds the shortfall to airframe materials. A direct cost of 18000, for example, adds
            // 7000.
            if (result.DirectUnitCost < 25000.0) result = result with { AirframeMaterials = result.AirframeMaterials + 25000.0 - result.DirectUnitCost };
            // Throws if the adjusted estimate breaks the ranges in Validate.
            result.Validate(); return result;
        }
    }
    public static class ContractOperatingBudgetCalculator
    {
        /// <summary>
        /// Prices operation over the required minimum life. It uses the minimum service interval
        /// and support months for the offer and the contract utilization per month.
        /// </summary>
        public static double ReferenceCostPerHour(ContractReferenceEstimate reference, double purchasePrice, ContractRequirements requirements, double fuelPricePerKilogram) => LifecycleCostCalculator.Calculate(requirements.MinimumExpectedLifeHours, purchasePrice, reference.FuelBurnKilogramsPerHour, fuelPricePerKilogram, reference.ServiceOffer(requirements.MinimumServiceIntervalHours, requirements.MinimumSupportMonths), requirements.UtilizationHoursPerMonth).OperationCostsPerHour;
    }
    public sealed record ContractEconomicSnapshot(int ModelVersion, SimulationDate GeneratedOn, ContractReferenceEstimate Reference, double OverheadMultiplier, double MarkupMultiplier, double QuantityMultiplier, double ReputationMultiplier, double HistoricalDemandMultiplier, double OfferedUnitPrice, double ReferenceOperationCostPerHour, double AllowedOperationCostPerHour, OperationalCostPriority Priority, double ReferenceFuelPricePerKilogram)
    {
        public double ReferenceDirectUnitCost { get => Reference.DirectUnitCost; }
        public void Validate()
        {
            // Reference is checked for null here, before ReferenceDirectUnitCost is read below.
            if (ModelVersion != 1 || Reference is null) throw new ArgumentOutOfRangeException(nameof(ModelVersion));
            Reference.Validate();
            // Every multiplier and price must be finite and strictly positive. A zero value throws
            // even though the non-negative check passes it.
            foreach (var value in new[] { OverheadMultiplier, MarkupMultiplier, QuantityMultiplier, ReputationMultiplier, HistoricalDemandMultiplier, OfferedUnitPrice, ReferenceOperationCostPerHour, AllowedOperationCostPerHour, ReferenceFuelPricePerKilogram })
            { LifecycleCalculator.RequireFiniteNonNegative(value, nameof(ContractEconomicSnapshot)); if (value <= 0) throw new ArgumentOutOfRangeException(nameof(ContractEconomicSnapshot)); }
            // The offered price must equal the rounded product of the direct cost and all five
            // multipliers within half a cent. For example, 100000 × 1.2 × 1.1 × 1 × 1 × 1 must be
            // stored as 132000. The allowed hourly cost must equal the reference cost times the
            // priority tolerance.
            if (Math.Abs(ContractPricingBalance.RoundCurrency(ReferenceDirectUnitCost * OverheadMultiplier * MarkupMultiplier * QuantityMultiplier * ReputationMultiplier * HistoricalDemandMultiplier) - OfferedUnitPrice) > 0.005 || Math.Abs(AllowedOperationCostPerHour - ReferenceOperationCostPerHour * ContractPricingBalance.OperatingTolerance(Priority)) > 1e-6) throw new ArgumentException("Contract economic snapshot is inconsistent.");
        }
    }
    public sealed class ContractEvaluationReport
    {
        private readonly IReadOnlyList<string> _unmetRequirements;
        /// <summary>
        /// Drops null, empty and whitespace entries and copies the rest into an array, so later
        /// changes to the source sequence do not reach the report.
        /// </summary>
        public ContractEvaluationReport(IEnumerable<string> unmetRequirements) { if (unmetRequirements == null) throw new ArgumentNullException(nameof(unmetRequirements)); _unmetRequirements = unmetRequirements.Where(requirement => !string.IsNullOrWhiteSpace(requirement)).ToArray(); }
        public IReadOnlyList<string> UnmetRequirements => _unmetRequirements;
        /// <summary>
        /// True when no non-blank requirement remains. A list holding only blank strings can
        /// therefore deliver.
        /// </summary>
        public bool CanDeliver => _unmetRequirements.Count == 0;
    }
}
