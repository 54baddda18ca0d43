/*
 * Works out unit and total purchase prices for contract requirements from a reference production
 * cost. CalculateQuote returns the figures stored in an economic snapshot when one is attached.
 * Otherwise it calls EstimateMinimumUnitProductionCost, which scores requirement difficulty
 * against a category profile. It maps that score onto a structural index and builds airframe and
 * engine parts and man-day figures, whose direct unit cost becomes the reference cost. A
 * quantity-based margin, campaign price modifiers, a reputation multiplier and, for
 * whole-life-cost procurement, an operating-cost cap then shape the offered price.
 * CreateEconomicSnapshot takes a separate path through the balance and estimator types and fixes
 * the figures at a given date.
 */
using System;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Math;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Contracts;

public sealed class ContractPricingCalculator
{
    /// <summary>
    /// Optional. When it is null, or returns no modifiers, ResolvePriceMultiplier uses 1.
    /// </summary>
    private readonly IHistoricalCampaignContractModifierSource _campaignModifierSource;
    /// <summary>
    /// Optional provider, passed as given to LifecycleCostCalculator.ReputationMultiplier in both
    /// the quote and snapshot paths.
    /// </summary>
    private readonly Func<double> _reputationPriceMultiplierProvider;

    public ContractPricingCalculator(
        IHistoricalCampaignContractModifierSource campaignModifierSource = null,
        Func<double> reputationPriceMultiplierProvider = null)
    {
        _campaignModifierSource = campaignModifierSource;
        _reputationPriceMultiplierProvider = reputationPriceMultiplierProvider;
    }

    /// <summary>
    /// Returns the reference unit cost, offered unit price, total price and margin rate, with the
    /// currency figures rounded to cents by RoundCurrency.
    /// </summary>
    public ContractPricingQuote CalculateQuote(ContractRequirements requirements, int quantityUnits)
    {
        if (requirements == null) throw new ArgumentNullException(nameof(requirements));
        // The quantity bounds here are literals and do not read ContractGeneratorOptions. They
        // equal its default MinQuantityUnits and MaxQuantityUnits.
        if (quantityUnits < 20 || quantityUnits > 500)
            throw new ArgumentOutOfRangeException(nameof(quantityUnits),
                $"Quantity must be within [{20}, {500}].");

        requirements.Validate();
        var snapshot = requirements.EconomicSnapshot;
        // A stored snapshot replaces the whole calculation below. Its margin is derived as offered
        // / reference - 1, so a reference of 100000 and an offered price of 125000 give 0.25. Only
        // the total is rounded in this branch.
        if (snapshot != null)
            return new ContractPricingQuote(snapshot.ReferenceDirectUnitCost,
                snapshot.OfferedUnitPrice, RoundCurrency(snapshot.OfferedUnitPrice * quantityUnits),
                snapshot.OfferedUnitPrice / snapshot.ReferenceDirectUnitCost - 1D);
        double referenceUnitProductionCost = EstimateMinimumUnitProductionCost(requirements);

        const double baseMarginRate = 0.25;
        const double largeOrderDiscountRate = 0.18;
        const double baseTurnkeyPriceMultiplier = 1.05;

        // The cutoff of 100 matches the default LargeOrderMinQuantityUnits. Orders of 100 units or
        // more use the lower 0.18 rate, smaller orders use 0.25.
        double orderDiscountRate = quantityUnits >= 100 ? largeOrderDiscountRate : baseMarginRate;
        double priceMultiplier = ResolvePriceMultiplier(requirements.RequiredCategory);
        // With a neutral price multiplier of 1, a 150-unit order gives 1.18 × 1.05 = 1.239, so the
        // margin is 0.239. A 50-unit order gives 1.25 × 1.05 = 1.3125, so the margin is 0.3125.
        double sharedMultiplier = (1D + orderDiscountRate) * priceMultiplier * baseTurnkeyPriceMultiplier;
        double marginRate = sharedMultiplier - 1D;
        // The floor applies when campaign modifiers push the multiplier low. For example, 1.25 ×
        // 0.75 × 1.05 = 0.984375 would give a margin of -0.015625, so it is raised to 0.02.
        if (marginRate < 0.02D)
            marginRate = 0.02D;
        // Scales the margin after the floor, so the effective floor is 0.0198. The 150-unit
        // example ends at 0.239 × 0.99 = 0.23661.
        marginRate *= 0.9900000000000001D;

        // The reputation factor multiplies the price but is not part of the returned marginRate,
        // so the margin reported can differ from the actual markup over reference cost.
        double offeredUnitPrice = referenceUnitProductionCost * (1D + marginRate)
            * LifecycleCostCalculator.ReputationMultiplier(_reputationPriceMultiplierProvider);
        // Only when the lifecycle model version is positive and the preference is WholeLifeCost,
        // the unit price is capped. The cap is MaximumOperatingCostPerUnit minus the reference
        // operation costs, and it never goes below 0. A missing category falls back to the enum
        // default, and a missing fuel limit falls back to the top of that category's fuel range.
        if (requirements.LifecycleModelVersion > 0 &&
            requirements.ProcurementPreference == ProcurementPreference.WholeLifeCost)
        {
            var fuelRange = ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(
                requirements.RequiredCategory ?? default);
            var referenceLife = LifecycleContractPolicy.ReferenceOperationQuote(
                requirements.RequiredCategory ?? default, referenceUnitProductionCost,
                requirements.MinimumExpectedLifeHours,
                requirements.MaximumServiceIntervalHours, requirements.MinimumSupportMonths, 0,
                requirements.MaximumFuelConsumptionKilogramsPerHour ?? fuelRange.Maximum);
            offeredUnitPrice = System.Math.Min(offeredUnitPrice,
                System.Math.Max(0,
                    requirements.MaximumOperatingCostPerUnit - referenceLife.OperationCosts));
        }
        // The total uses the unrounded unit price and is rounded separately, so it can differ by
        // cents from the rounded unit price times the quantity.
        double totalPrice = offeredUnitPrice * quantityUnits;

        return new ContractPricingQuote(
            RoundCurrency(referenceUnitProductionCost),
            RoundCurrency(offeredUnitPrice),
            RoundCurrency(totalPrice),
            marginRate);
    }

    /// <summary>
    /// With a required category, a single profile decides the cost. Without one, the result is the
    /// plain average over every catalog profile, or 25000 if the catalog is empty. Each profile
    /// estimate is already floored at 25000, so the average never falls below that.
    /// </summary>
    public double EstimateMinimumUnitProductionCost(ContractRequirements requirements)
    {
        if (requirements == null) throw new ArgumentNullException(nameof(requirements));
        requirements.Validate();

        if (requirements.RequiredCategory.HasValue)
        {
            var profile = AircraftCategoryCatalog.GetProfile(requirements.RequiredCategory.Value);
            return EstimateByProfile(requirements, profile);
        }

        var profiles = AircraftCategoryCatalog.GetAllProfiles();
        if (profiles.Count == 0) return 25000D;

        double totalCost = 0D;
        for (var index = 0; index < profiles.Count; index++)
            totalCost += EstimateByProfile(requirements, profiles[index]);
        return totalCost / profiles.Count;
    }

    /// <summary>
    /// Difficulty d maps linearly into the category's structural index range. For a range of 100 to
    /// 300 and d = 0.25, the index is 100 + 200 × 0.25 = 150. The direct cost then gets the same
    /// 25000 floor.
    /// </summary>
    private static double EstimateByProfile(ContractRequirements requirements, AircraftCategoryProfile profile)
    {
        double difficulty = CalculateDifficultyNormalized(requirements, profile);
        var structuralRange = ContractBalance.ResolveReferenceStructuralIndexRange(profile.Category);
        double structuralIndex = structuralRange.Minimum +
            (structuralRange.Maximum - structuralRange.Minimum) * difficulty;
        double referenceCompleteCost = CalculateReferenceCompleteProductionCost(profile, structuralIndex, difficulty);
        return System.Math.Max(25000D, referenceCompleteCost);
    }

    private static double CalculateReferenceCompleteProductionCost(
        AircraftCategoryProfile profile, double structuralIndex, double difficulty)
    {
        return CalculateReferenceEstimate(profile, structuralIndex, difficulty).DirectUnitCost;
    }

    /// <summary>
    /// Starts from airframe parts and man-days for the structural index, then applies construction
    /// standard effects, role rates and a range surcharge. The engine count comes from a weight
    /// interpolated with the same difficulty, and engine costs come from
    /// CalculateReferenceEngineCost.
    /// </summary>
    internal static ContractReferenceEstimate CalculateReferenceEstimate(
        AircraftCategoryProfile profile, double structuralIndex, double difficulty)
    {
        var category = profile.Category;
        double parts = ProductionEconomyBalance.CalculateAirframeBaseParts(structuralIndex);
        double manDays = ProductionEconomyBalance.CalculateAirframeBaseManDays(structuralIndex);
        var policy = Balance.AircraftCategoryRequirementBalance.GetPolicy(category);
        // Light sport aircraft always use the Ultralight standard effects, plus extra factors of
        // 0.595 on parts and 0.765 on man-days.
        if (category == AircraftCategory.LightSportAndRecreational)
        {
            var ultralightStandard = Balance.AircraftConstructionStandardBalance.GetEffects(
                Core.Aircraft.AircraftConstructionStandard.Ultralight);
            parts *= 0.595D *
                ultralightStandard.ProductionCostMultiplier;
            manDays *= 0.765D *
                ultralightStandard.ProductionManDaysMultiplier;
        }
        else
        {
            // Masks the category policy's allowed-standard flags. A zero result means that option
            // is not allowed.
            var tacticalOption = policy.AllowedConstructionStandards & Balance.AircraftConstructionStandardOptions.ArmyGrade;
            var civilOption = policy.AllowedConstructionStandards & Balance.AircraftConstructionStandardOptions.Civil;
            // ArmyGrade is chosen only when ArmyGrade is allowed and Civil is not. Every other
            // combination falls back to Civil.
            var standard = tacticalOption != 0 && civilOption == 0
                ? Core.Aircraft.AircraftConstructionStandard.ArmyGrade
                : Core.Aircraft.AircraftConstructionStandard.Civil;
            var standardEffects = Balance.AircraftConstructionStandardBalance.GetEffects(standard);
            parts *= standardEffects.ProductionCostMultiplier;
            manDays *= standardEffects.ProductionManDaysMultiplier;
        }
        // Role rates add a fraction. A rate of 0.1 multiplies the value by 1.1.
        parts *= 1D + ProductionEconomyBalance.GetRolePartsRate(policy.RoleRequirement);
        manDays *= 1D + ProductionEconomyBalance.GetRoleManDaysRate(policy.RoleRequirement);

        double rangeKilometers = profile.MinRequiredRangeKilometers +
            (profile.MaxRequiredRangeKilometers - profile.MinRequiredRangeKilometers) * difficulty;
        // The range comes from the same difficulty. Above 4000 km, parts gain the larger of 15000
        // and 5%: 400000 parts gain 20000, while 100000 parts gain 15000. Above 1500 km the floor
        // is 4000 parts or 2%. At or below 1500 km nothing is added.
        if (rangeKilometers > 4000D)
        {
            parts += System.Math.Max(15000D, parts * 0.05D);
            manDays += System.Math.Max(60D, manDays * 0.05D);
        }
        else if (rangeKilometers > 1500D)
        {
            parts += System.Math.Max(4000D, parts * 0.02D);
            manDays += System.Math.Max(20D, manDays * 0.02D);
        }

        // Weight is interpolated between the profile's minimum and maximum weight by the same
        // difficulty used for range.
        int engineCount = EstimateEngineCount(category,
            profile.MinMaximumWeightKilograms + (profile.MaxMaximumWeightKilograms - profile.MinMaximumWeightKilograms) * difficulty);
        var engineCost = CalculateReferenceEngineCost(category, structuralIndex);
        return new ContractReferenceEstimate(parts, manDays, engineCount,
            engineCost.Parts, engineCost.ManDays, !IsJetCategory(category), 0, 0.80);
    }

    /// <summary>
    /// Jet categories scale a reference engine by thrust and pressure ratio. The remaining
    /// categories are modeled as piston engines sized from the structural index.
    /// </summary>
    private static (double Parts, double ManDays) CalculateReferenceEngineCost(AircraftCategory category,
        double structuralIndex)
    {
        if (IsJetCategory(category))
        {
            // At a structural index of 180 the ratio is exactly 1.2, so the thrust factor below is
            // 1. The clamp keeps the ratio between 0.8 and 3.
            double structuralPowerToWeight = Numeric.Clamp(
                1.2D * System.Math.Pow(structuralIndex / 180D, 0.25D),
                0.8D,
                3D);
            // Only MilitaryTactical and Bomber use the military reference. The other jet
            // categories, including MilitaryStrategicSupport, take the civil figures and the extra
            // civil factors below.
            bool military = category == AircraftCategory.MilitaryTactical ||
                category == AircraftCategory.Bomber;
            double engineReferenceParts = military ? 30000D : 55000D;
            double engineReferenceManDays = military ? 200D : 340D;
            double thrustFactor = System.Math.Pow(structuralPowerToWeight / 1.2D, 2.1D);
            double overallPressureRatio = military ? 20D : 30D;
            double engineParts = engineReferenceParts * thrustFactor *
                ProductionEconomyBalance.GetJetCompressionPartsMultiplier(overallPressureRatio);
            double engineManDays = engineReferenceManDays * thrustFactor *
                ProductionEconomyBalance.GetJetCompressionManDaysMultiplier(overallPressureRatio);
            // Non-military jets cost 15% more in parts and 21% more in man-days than the
            // reference.
            if (!military)
            {
                engineParts *= 1.15D;
                engineManDays *= 1.21D;
            }
            return (engineParts, engineManDays);
        }

        // At index 15.6 the value is 2.4, and any lower index stays at 2.4 because of the clamp.
        // The value is capped at 100.
        double structuralHorsepower = Numeric.Clamp(
            2.4D * System.Math.Pow(structuralIndex / 15.6D, 0.65D),
            2.4D,
            100D);
        // Rises from 4 cylinders at index 0 to 14 at index 375 and above. For example, an index of
        // 187.5 gives 4 + 5 = 9. The inner clamp already keeps the value between 4 and 14.
        int cylinders = (int)Numeric.Clamp(System.Math.Round(
            4D + 10D * Numeric.Clamp(structuralIndex / 375D, 0D, 1D)),
            4D, 18D);
        // The power ratio is 1 when each cylinder carries 0.6. For example, 2.4 spread over 4
        // cylinders gives 0.6, so the ratio is 1.
        double horsepowerPerCylinder = structuralHorsepower / cylinders;
        double powerRatio = horsepowerPerCylinder / 0.6D;
        double enginePartsBase = 200D +
            cylinders * 115D * System.Math.Pow(powerRatio, 0.55D) +
            structuralHorsepower * 140D;
        double engineManDaysBase = 14D +
            cylinders * 5.5D * System.Math.Pow(powerRatio, 0.45D) +
            structuralHorsepower * 5.83D;
        // Both compression multipliers are taken at a fixed ratio of 8, so the piston cost does
        // not vary with compression.
        const double referenceCompressionRatio = 8D;
        return (enginePartsBase * ProductionEconomyBalance.GetPistonCompressionPartsMultiplier(referenceCompressionRatio),
            engineManDaysBase * ProductionEconomyBalance.GetPistonCompressionManDaysMultiplier(referenceCompressionRatio));
    }

    /// <summary>
    /// Eight categories count as jets, and every other category takes the piston path. The result
    /// also feeds the non-jet flag passed to ContractReferenceEstimate.
    /// </summary>
    private static bool IsJetCategory(AircraftCategory category)
    {
        return category == AircraftCategory.RegionalJet
            || category == AircraftCategory.MediumTransportNarrowBody
            || category == AircraftCategory.HeavyTransportWideBody
            || category == AircraftCategory.BusinessVipJet
            || category == AircraftCategory.MilitaryTactical
            || category == AircraftCategory.MilitaryStrategicSupport
            || category == AircraftCategory.LongRangeCargo
            || category == AircraftCategory.Bomber;
    }

    private static double CalculateReferenceUnitHardwareCost(
        double maxWeightKilograms,
        double rangeKilometers,
        double speedKilometersPerHour,
        double payloadKilograms,
        int crew)
    {
        return 50000D
            + maxWeightKilograms * 6D
            + rangeKilometers * 30D
            + speedKilometersPerHour * 220D
            + payloadKilograms * 12D
            + crew * 10000D;
    }

    private static double CalculateReferenceUnitManDayLaborCost(
        AircraftCategory category,
        double maxWeightKilograms,
        double rangeKilometers,
        double speedKilometersPerHour,
        double payloadKilograms,
        int crew)
    {
        double airframeManDays = CalculateEstimatedAirframeProductionManDays(
            maxWeightKilograms, rangeKilometers, speedKilometersPerHour, payloadKilograms, crew);
        int engineCount = EstimateEngineCount(category, maxWeightKilograms);
        double engineUnitManDays = CalculateEstimatedEngineProductionManDaysPerEngine(
            maxWeightKilograms, speedKilometersPerHour, payloadKilograms, crew);
        double engineManDaysTotal = engineUnitManDays * engineCount;
        double airframeHourlyRate = 1680D /
            System.Math.Max(21D, 1e-9D);
        double engineHourlyRate = 1680D /
            System.Math.Max(21D, 1e-9D);
        return airframeManDays * airframeHourlyRate + engineManDaysTotal * engineHourlyRate;
    }

    private static double CalculateEstimatedAirframeProductionManDays(
        double maxWeightKilograms,
        double rangeKilometers,
        double speedKilometersPerHour,
        double payloadKilograms,
        int crew)
    {
        return System.Math.Max(
            60D
            + maxWeightKilograms * 0.0035D
            + rangeKilometers * 0.02D
            + speedKilometersPerHour * 0.12D
            + payloadKilograms * 0.0025D
            + crew * 12D,
            15D);
    }

    private static double CalculateEstimatedEngineProductionManDaysPerEngine(
        double maxWeightKilograms,
        double speedKilometersPerHour,
        double payloadKilograms,
        int crew)
    {
        return System.Math.Max(
            35D
            + maxWeightKilograms * 0.0008D
            + speedKilometersPerHour * 0.08D
            + payloadKilograms * 0.001D
            + crew * 3D,
            8D);
    }

    /// <summary>
    /// The weight tiers are: up to 7000 kg gives 1 engine, up to 80000 kg gives 2, up to 180000 kg
    /// gives 3, and above that 4. HeavyTransportWideBody and MilitaryStrategicSupport get at least
    /// 2, so a 5000 kg wide body gives 2. LightSportAndRecreational always gets 1.
    /// </summary>
    private static int EstimateEngineCount(AircraftCategory category, double maxWeightKilograms)
    {
        int engineCount = maxWeightKilograms <= 7000D
            ? 1
            : maxWeightKilograms <= 80000D
                ? 2
                : maxWeightKilograms <= 180000D
                    ? 3
                    : 4;
        if (category == AircraftCategory.HeavyTransportWideBody ||
            category == AircraftCategory.MilitaryStrategicSupport)
            engineCount = System.Math.Max(engineCount, 2);
        if (category == AircraftCategory.LightSportAndRecreational)
            engineCount = 1;

        return (int)Numeric.Clamp(engineCount, 1, 4);
    }

    /// <summary>
    /// Averages the normalized scores of whichever requirements are set, and returns 0.5 when none
    /// are set. For example, a reliability of 0.775 scores 0.5 and a range at the profile maximum
    /// scores 1, giving 0.75. Reliability uses fixed 0.65–0.9 bounds, which equal the option
    /// defaults.
    /// </summary>
    internal static double CalculateDifficultyNormalized(ContractRequirements requirements, AircraftCategoryProfile profile)
    {
        double sum = 0D;
        int count = 0;

        if (requirements.MinimumReliability.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MinimumReliability.Value, 0.65D, 0.9D, invert: false));
        }

        if (requirements.MaximumTotalWeightKilograms.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MaximumTotalWeightKilograms.Value,
                    profile.MinMaximumWeightKilograms, profile.MaxMaximumWeightKilograms, invert: false));
        }

        if (requirements.MinimumRangeKilometers.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MinimumRangeKilometers.Value,
                    profile.MinRequiredRangeKilometers, profile.MaxRequiredRangeKilometers, invert: false));
        }

        if (requirements.MinimumSpeed.HasValue)
        {
            // Converts metres per second to kilometres per hour so the speed matches the profile's
            // units.
            double speedKilometersPerHour = requirements.MinimumSpeed.Value.MinimumSpeedMetersPerSecond * 3.6D;
            AddMetric(ref sum, ref count,
                Normalize(speedKilometersPerHour,
                    profile.MinRequiredSpeedKilometersPerHour, profile.MaxRequiredSpeedKilometersPerHour,
                    invert: false));
        }

        if (requirements.MinimumPayloadKilograms.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MinimumPayloadKilograms.Value,
                    profile.MinRequiredPayloadKilograms, profile.MaxRequiredPayloadKilograms, invert: false));
        }

        if (requirements.MinimumManeuverability.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MinimumManeuverability.Value,
                    profile.MinRequiredManeuverability, profile.MaxRequiredManeuverability, invert: false));
        }

        if (requirements.MinimumCrew.HasValue)
        {
            AddMetric(ref sum, ref count,
                Normalize(requirements.MinimumCrew.Value, profile.MinCrew, profile.MaxCrew, invert: false));
        }

        // The fuel limit is inverted because a lower allowed consumption is the harder
        // requirement. A limit at the top of the range scores 0.
        if (requirements.MaximumFuelConsumptionKilogramsPerHour.HasValue)
        {
            var fuelRange = Balance.ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(
                profile.Category);
            AddMetric(ref sum, ref count,
                Normalize(requirements.MaximumFuelConsumptionKilogramsPerHour.Value,
                    fuelRange.Minimum, fuelRange.Maximum, invert: true));
        }

        if (count == 0) return 0.5D;
        return Numeric.Clamp(sum / count, 0D, 1D);
    }

    /// <summary>
    /// A range narrower than 1e-9 returns the midpoint score 0.5, which avoids dividing by zero.
    /// Values outside the range are clamped to 0 or 1 before any inversion.
    /// </summary>
    private static double Normalize(double value, double minValue, double maxValue, bool invert)
    {
        if (maxValue - minValue <= 1e-9D) return 0.5D;
        double normalized = Numeric.Clamp((value - minValue) / (maxValue - minValue), 0D, 1D);
        return invert ? 1D - normalized : normalized;
    }

    private static void AddMetric(ref double sum, ref int count, double value)
    {
        sum += value;
        count++;
    }

    /// <summary>
    /// Campaign modifiers are read on every call, so a quote reflects the modifiers current at that
    /// moment.
    /// </summary>
    private double ResolvePriceMultiplier(AircraftCategory? category)
    {
        var modifiers = _campaignModifierSource?.GetCurrentModifiers();
        if (modifiers == null) return 1D;

        return modifiers.ResolvePriceMultiplier(category);
    }

    /// <summary>Создает неизменяемый bounded-экономический snapshot в момент генерации контракта.</summary>
    public ContractEconomicSnapshot CreateEconomicSnapshot(ContractRequirements requirements,
        SimulationDate date, int quantity, OperationalCostPriority? priority = null)
    {
        // Estimates cost for the given date, prices the purchase from it, and looks up the fuel
        // price for that date and the estimate's fuel type. It then derives an hourly reference
        // operating cost. The budget ceiling is that cost times the tolerance for the priority,
        // which is the given priority or one derived from the procurement preference. The snapshot
        // is validated before it is returned, so an invalid one throws instead of being handed
        // out.
        var estimate = new ReferenceProductionCostEstimator().Estimate(requirements, date);
        double reputationMultiplier = LifecycleCostCalculator.ReputationMultiplier(_reputationPriceMultiplierProvider);
        double priceMultiplier = ResolvePriceMultiplier(requirements.RequiredCategory);
        double price = ContractPricingBalance.PurchasePrice(
            estimate.DirectUnitCost, quantity, reputationMultiplier, priceMultiplier);
        var fuelMarket = new MonthlyAviationFuelMarket().Get(date, estimate.UsesAviationGasoline).DollarsPerKilogram;
        double cost = ContractOperatingBudgetCalculator.ReferenceCostPerHour(
            estimate, price, requirements, fuelMarket);
        var resolvedPriority = priority
            ?? ContractPricingBalance.Priority(requirements.ProcurementPreference);
        var snapshot = new ContractEconomicSnapshot(1, date, estimate,
            1.15D, 1.225D,
            ContractPricingBalance.QuantityMultiplier(quantity),
            reputationMultiplier, priceMultiplier,
            price, cost, cost * ContractPricingBalance.OperatingTolerance(resolvedPriority),
            resolvedPriority, fuelMarket);
        snapshot.Validate();
        return snapshot;
    }

    /// <summary>
    /// Rounds to cents with ties away from zero, so 10.125 becomes 10.13 rather than 10.12.
    /// </summary>
    private static double RoundCurrency(double value)
    {
        return System.Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }
}
