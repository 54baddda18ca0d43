/*
 * Prices fleet service items from a reference manufacturing cost, which is the cost of building
 * the item in a small hand-built factory. That cost is then doubled into a selling price. Airframe
 * and engine costs first undo research production modifiers by dividing by them, then go through
 * ReferenceManufacturingCost and SellingPrice. ApplyCurrentPartsPolicy rewrites a validated
 * service offer so that every service consumes exactly one part.
 */
using System;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Engines;
using GalviVo.Core.Research;

namespace GalviVo.Core.Fleet;

public static class FleetServiceBalance
{
    public const double TargetContributionFraction = 0.50d;
    public const double AirframeSparePartFraction = 0.01d;

    /// <summary>小規模な手作業工場で作った場合の標準製造費用。</summary>
    public static double ReferenceManufacturingCost(double materials, double manDays, bool engineFactory = false)
    {
        LifecycleCalculator.RequireFiniteNonNegative(materials, nameof(materials));
        LifecycleCalculator.RequireFiniteNonNegative(manDays, nameof(manDays));
        // Engine factories carry half the small building's maintenance. Equipment counts only its
        // monthly active share of the purchase price.
        double monthlyMaintenance = FactoryBalance.GetBuildingMonthlyMaintenance(FactoryBuildingSize.Small) * (engineFactory ? 0.5d : 1d);
        double monthlyEquipment = FactoryBalance.GetEquipmentPurchaseCost(FactoryAutomationTier.HandBuilt, FactoryBuildingSize.Small) * FactoryBalance.GetMonthlyActiveEquipmentCostShare(FactoryAutomationTier.HandBuilt);
        // Dividing by capacity spreads the fixed monthly cost over each man-day, so it is charged
        // at the same rate as labour.
        double fixedFactory = (monthlyMaintenance + monthlyEquipment) / FactoryBalance.GetBuildingCapacityManDays(FactoryBuildingSize.Small);
        return materials + manDays * (ProductionEconomyBalance.LaborCostPerManDay + fixedFactory);
    }

    /// <summary>50%売上配分から決まる販売価額。</summary>
    public static double SellingPrice(double referenceManufacturingCost)
    {
        LifecycleCalculator.RequireFiniteNonNegative(referenceManufacturingCost, nameof(referenceManufacturingCost));
        // Dividing by 0.5 doubles the cost, so half of every sale is contribution: a cost of 300
        // sells for 600.
        return referenceManufacturingCost / TargetContributionFraction;
    }

    public static double ReferenceAirframeManufacturingCost(Aircraft.Aircraft aircraft)
    {
        if (aircraft == null) throw new ArgumentNullException(nameof(aircraft));
        var modifiers = TypeResearchModifierCalculator.CalculateCombined(aircraft.FamilyDefinition.ResearchModifiers, aircraft.TypeDefinition.ResearchModifiers);
        double cost = aircraft.Performance.AirframeProductionCost / modifiers.ProductionCostMultiplier;
        double manDays = aircraft.Performance.AirframeProductionManDays / modifiers.ProductionManDaysMultiplier;
        var installation = aircraft.Performance.PropulsionInstallation;
        // The positive check guards the division below.
        if (installation != null && aircraft.Engine.Performance.CompleteProductionCost > 0d)
        {
            var engineModifiers = TypeResearchModifierCalculator.Calculate(aircraft.FamilyDefinition.InstalledEngineResearchModifiers);
            double engineCostBeforeEngineering = ProductionEconomyBalance.CalculateCompleteCost(
                aircraft.Engine.Performance.Cost / engineModifiers.ProductionCostMultiplier,
                aircraft.Engine.Performance.ProductionManDays / engineModifiers.ProductionManDaysMultiplier);
            // This scales the extra installation cost by how far the pre-engineering engine cost
            // departs from the complete cost. With 1200 against 1000 the factor is 0.2, so an
            // extra 500 adds 100. A ratio below 1 lowers the cost.
            double replacedEngineShare = installation.AdditionalMaterialCost * (engineCostBeforeEngineering / aircraft.Engine.Performance.CompleteProductionCost - 1d);
            var precision = PrecisionEngineeringBalance.GetEffects(aircraft.Airframe.Parameters.PrecisionEngineeringLevel);
            cost += replacedEngineShare * precision.ProductionCostMultiplier;
            manDays += installation.AdditionalManDays * (engineCostBeforeEngineering / aircraft.Engine.Performance.CompleteProductionCost - 1d) * precision.ProductionManDaysMultiplier;
        }
        // The engine factory flag is left false, so the full building maintenance applies.
        return ReferenceManufacturingCost(cost, manDays);
    }

    public static double ReferenceEngineManufacturingCost(Engine engine, TypeResearchModifierPoints researchModifiers = null)
    {
        if (engine == null) throw new ArgumentNullException(nameof(engine));
        var modifiers = TypeResearchModifierCalculator.Calculate(researchModifiers);
        // Passing true halves the factory maintenance share.
        return ReferenceManufacturingCost(engine.Performance.Cost / modifiers.ProductionCostMultiplier, engine.Performance.ProductionManDays / modifiers.ProductionManDaysMultiplier, true);
    }

    /// <summary>
    /// A part costs 1% of the reference cost, and the doubling makes that 2%: a reference of 50,000
    /// gives 1,000. Engine parts share the same fraction. Replacement engines sell at the full
    /// doubled cost.
    /// </summary>
    public static double AirframePartUnitPrice(Aircraft.Aircraft aircraft) => SellingPrice(ReferenceAirframeManufacturingCost(aircraft) * AirframeSparePartFraction);
    public static double EnginePartUnitPrice(Engine engine, TypeResearchModifierPoints researchModifiers = null) => SellingPrice(ReferenceEngineManufacturingCost(engine, researchModifiers) * AirframeSparePartFraction);
    public static double ReplacementEngineUnitPrice(Engine engine, TypeResearchModifierPoints researchModifiers = null) => SellingPrice(ReferenceEngineManufacturingCost(engine, researchModifiers));

    /// <summary>部品消費量は1に固定し、価格だけを設計根拠に従って調整する。</summary>
    public static int RequiredSpareParts(double reliability)
    {
        // Reliability is still validated, but it does not change the result of 1.
        LifecycleCalculator.ValidateReliability(reliability);
        return 1;
    }

    public static ServiceOfferSnapshot ApplyCurrentPartsPolicy(ServiceOfferSnapshot offer)
    {
        if (offer == null) throw new ArgumentNullException(nameof(offer));
        // The offer is validated before and after the rewrite, so a bad input is reported before
        // any copy is built.
        offer.Validate();
        // Each engine group is copied with PartsPerService set to 1. The offer passed in keeps its
        // own groups.
        var groups = System.Array.AsReadOnly(offer.EngineGroups.Select(group => group with
        {
            Maintenance = group.Maintenance with { PartsPerService = 1 }
        }).ToArray());
        var updated = offer with
        {
            SparePartsPerService = 1,
            ServicePricePerEvent = offer.SparePartUnitPrice,
            EngineMaintenance = groups.Count > 0 ? groups[0].Maintenance : offer.EngineMaintenance with { PartsPerService = 1 },
            EngineGroups = groups
        };
        updated.Validate();
        return updated;
    }
}
