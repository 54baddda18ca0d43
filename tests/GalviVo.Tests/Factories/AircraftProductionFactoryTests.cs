/*
 * Drives `AircraftProductionFactory` through construction, equipment, monthly production,
 * warehouse withdrawals, journaling and snapshot round trips. `ReadyFactory` advances a small
 * factory until construction is done and installs hand-built equipment for one design. `Catalog`
 * supplies that design with a fixed 100 man-day airframe and 20 man-day engine work. With
 * automatic replenishment on, each `SimulateMonth` builds up to the stock target set for the
 * design. `AdvanceMonth` is what moves construction forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;
using GalviVo.Core.Units;
using Newtonsoft.Json;
using Xunit;

namespace GalviVo.Tests.Factories;

public sealed class AircraftProductionFactoryTests
{
    /// <summary>
    /// This one id keys the catalog, the stock targets, the warehouse and the journal item id.
    /// </summary>
    private const string DesignId = "air.test";
    private static readonly SimulationDate s_date = SimulationDate.GalviVoStart;

    [Fact]
    public void FactoryUnderConstructionProducesNothingUntilItsMonthsPass()
    {
        // Automatic replenishment makes the stock target decide how many aircraft each month
        // builds.
        var factory = new AircraftProductionFactory { AutomaticStockReplenishment = true };
        factory.SetAircraftStockTarget(DesignId, 5);
        // The 1e12 funds are far more than any cost, so money never limits these tests.
        Assert.True(factory.TryStartFactoryConstruction(FactoryBuildingSize.Small, 1e12, out _, out _));
        string id = factory.Factories.Single().FactoryId;
        int months = FactoryBalance.GetConstructionMonths(FactoryBuildingSize.Small);
        for (int month = 0; month < months; month++)
        {
            // Installing equipment is refused while the factory is still under construction.
            Assert.False(factory.TryPurchaseAndInstallEquipment(id, DesignId, FactoryAutomationTier.HandBuilt, 120, 1e12, out _, out _));
            Assert.Equal(0, factory.SimulateMonth(Catalog(), month, s_date).TotalAircraftProduced);
            // Each call moves construction forward one month. After the construction-month count
            // of calls the site is complete.
            factory.AdvanceMonth();
        }

        Assert.True(factory.TryPurchaseAndInstallEquipment(id, DesignId, FactoryAutomationTier.HandBuilt, 120, 1e12, out _, out _));
        // Exactly 5 are built, which matches the stock target rather than the line's capacity.
        Assert.Equal(5, factory.SimulateMonth(Catalog(), months, s_date).TotalAircraftProduced);
    }

    [Fact]
    public void ProductionFillsTheStockTargetAndJournalsIt_AndOverdrawnWithdrawalChangesNothing()
    {
        var journal = new InventoryJournal();
        // `month` comes back as the small factory's construction-month count, which is the first
        // month it can produce.
        var factory = ReadyFactory(out int month);
        // The journal is attached before the first simulated month so that the production movement
        // is recorded.
        factory.InventoryJournal = journal;
        factory.SetAircraftStockTarget(DesignId, 3);

        Assert.Equal(3, factory.SimulateMonth(Catalog(), month, s_date).TotalAircraftProduced);
        // The warehouse already holds the target of 3, so the next month builds nothing.
        Assert.Equal(0, factory.SimulateMonth(Catalog(), month + 1, s_date).TotalAircraftProduced);
        Assert.Equal(3, factory.GetWarehouseUnits(DesignId));
        var production = Assert.Single(journal.Movements, movement => movement.Reason == "production");
        // The journal item id is "aircraft:" followed by the design id, and the change is the
        // number built.
        Assert.Equal(("aircraft:" + DesignId, 3), (production.ItemId, production.Change));
        Assert.True(production.Cost > 0);

        int movements = journal.Movements.Count;
        // Withdrawing 4 when 3 are held fails. The warehouse count and the journal both stay
        // unchanged.
        Assert.False(factory.TryWithdrawFromWarehouse(DesignId, 4, out _));
        Assert.Equal(3, factory.WarehouseUnitsByDesign[DesignId]);
        Assert.Equal(movements, journal.Movements.Count);
        // The journal's running balances must equal the 3 units actually held.
        journal.ValidateBalances(new Dictionary<string, int> { ["aircraft:" + DesignId] = 3 });
    }

    [Fact]
    public void SnapshotThenRestoreGivesTheSameWarehouseFactoriesAndTargets()
    {
        var factory = ReadyFactory(out int month);
        factory.SetAircraftStockTarget(DesignId, 4);
        factory.SimulateMonth(Catalog(), month, s_date);
        // Adds a medium site that is still under construction, so the snapshot carries a non-zero
        // months-remaining value.
        factory.TryStartFactoryConstruction(FactoryBuildingSize.Medium, 1e12, out _, out _);
        // A JSON round trip checks that the snapshot survives serialization, not just an in-memory
        // copy.
        string saved = JsonConvert.SerializeObject(factory.CreateSnapshot());

        var restored = new AircraftProductionFactory();
        restored.RestoreSnapshot(JsonConvert.DeserializeObject<FactoryStateSnapshot>(saved));

        Assert.Equal(4, restored.GetWarehouseUnits(DesignId));
        Assert.Equal(4, restored.GetAircraftStockTarget(DesignId));
        Assert.Equal(factory.Factories.Select(site => (site.FactoryId, site.BuildingSize, site.ConstructionMonthsRemaining)), restored.Factories.Select(site => (site.FactoryId, site.BuildingSize, site.ConstructionMonthsRemaining)));
        Assert.Equal(DesignId, restored.GetEquipmentForFactory(factory.Factories[0].FactoryId).DesignId);
        // Serializing the restored state again must give the same JSON text.
        Assert.Equal(saved, JsonConvert.SerializeObject(restored.CreateSnapshot()));
    }

    [Fact]
    public void CapacityIsWhatTheLineBuildsInAMonth_WhenEnginesComeFromOutside()
    {
        var factory = ReadyFactory(out int month);
        // With engines from outside, a unit's labour is only the 100 man-day airframe. 840 / 100
        // gives 8 units.
        factory.ExternalEngineSupply = new EngineStock();
        string id = factory.Factories[0].FactoryId;
        // 40 employees give 840 MD: eight 100 MD airframes, or seven with the 20 MD engine work.
        factory.SetWorkforceEmployeeLimit(id, 40);

        int capacity = factory.GetMaximumMonthlyOutput(id, Catalog());
        var line = factory.SimulateMonth(Catalog(), month, s_date).LineReports.Single();

        // The planned capacity, the line's staffed capacity and the actual output all agree at 8.
        Assert.Equal((8, 8, 8), (capacity, line.CapacityUnitsAtCurrentStaff, line.ProducedUnits));
    }

    /// <summary>
    /// A small factory, built and equipped with hand-built equipment, which installs at once.
    /// </summary>
    private static AircraftProductionFactory ReadyFactory(out int month)
    {
        var factory = new AircraftProductionFactory { AutomaticStockReplenishment = true };
        factory.TryStartFactoryConstruction(FactoryBuildingSize.Small, 1e12, out _, out _);
        // The loop writes the out parameter directly, so it ends equal to the construction-month
        // count.
        for (month = 0; month < FactoryBalance.GetConstructionMonths(FactoryBuildingSize.Small); month++) factory.AdvanceMonth();
        factory.TryPurchaseAndInstallEquipment(factory.Factories[0].FactoryId, DesignId, FactoryAutomationTier.HandBuilt, 120, 1e12, out _, out _);
        return factory;
    }

    /// <summary>
    /// One design whose airframe takes 100 man-days and engines 20, so a small factory could build
    /// far more than the targets used here.
    /// </summary>
    private static IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> Catalog()
    {
        // Airframe cost 50,000 over 100 man-days and engine cost 10,000 over 20 man-days are the
        // figures the capacity test relies on.
        var performance = new AircraftPerformanceReport(Array.Empty<AircraftPerformancePoint>(), 0, Mass.Zero, 60_000, 120, 1, Mass.Zero,
            AirframeProductionCost: 50_000, AirframeProductionManDays: 100, EnginesProductionCost: 10_000, EnginesProductionManDays: 20);
        // The engine and airframe reports repeat the same cost and man-day figures given in the
        // aircraft report.
        var engine = new Engine(new EngineDefinition(), new EngineParameters(), new EnginePerformanceReport(EngineOutputKind.PowerKilowatts, Array.Empty<EngineAltitudePerformance>(), 1, Mass.Zero, 10_000, 20));
        var airframe = new Airframe(new AirframeDefinition(), new AirframeParameters(), new AirframePerformanceReport(Mass.Zero, 0, 0, 0, 50_000, 100, 0, default, default));
        var aircraft = new Aircraft(new AircraftFamilyDefinition(), new AircraftTypeDefinition(), engine, airframe, performance, new DevelopmentCostReport(0, 0, 0, 0));
        return new Dictionary<string, FactoryAircraftTypeCatalogItem> { [DesignId] = new FactoryAircraftTypeCatalogItem(DesignId, "Test aircraft", aircraft) };
    }

    /// <summary>
    /// An engine factory that always has engines, free of charge.
    /// </summary>
    private sealed class EngineStock : IValuedExternalAircraftEngineSupply
    {
        /// <summary>
        /// `AvailableEngines` returns `int.MaxValue`, `TryConsumeEngines` returns true and the
        /// consumption cost is 0, so engines never limit output or add cost.
        /// </summary>
        public double LastConsumptionCost => 0;
        public int AvailableEngines(string aircraftDesignId) => int.MaxValue;
        public bool TryConsumeEngines(string aircraftDesignId, int units) => true;
    }
}
