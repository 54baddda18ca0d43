/*
 * Turns an aircraft's price, expected life, fuel burn and spare-parts terms into a per-hour cost
 * quote. Calculate checks the inputs, then counts maintenance events over the life. It spreads the
 * purchase price and the whole-life parts spend across the life hours and adds hourly fuel. It
 * returns the three parts, their sum and the event count as an AircraftOperationCostQuote.
 */
namespace GalviVo.Core.Fleet;

using Math = System.Math;

public sealed record AircraftOperationCostQuote(
    double DepreciationPerHour,
    double SparePartsPerHour,
    double FuelPerHour,
    double TotalPerHour,
    int MaintenanceCycles);

public static class AircraftOperationCostCalculator
{
    /// <summary>
    /// Prices the strategic life of an aircraft, distinct from the parts bundled
    /// with a specific negotiated contract.
    /// </summary>
    public static AircraftOperationCostQuote Calculate(
        double aircraftPrice,
        double expectedLifeHours,
        double fuelBurnKilogramsPerHour,
        double fuelPricePerKilogram,
        int serviceIntervalHours,
        int sparePartsPerCycle,
        double sparePartUnitPrice)
    {
        LifecycleCalculator.RequireFiniteNonNegative(
            aircraftPrice, nameof(aircraftPrice));
        LifecycleCalculator.RequireFiniteNonNegative(
            expectedLifeHours, nameof(expectedLifeHours));
        LifecycleCalculator.RequireFiniteNonNegative(
            fuelBurnKilogramsPerHour, nameof(fuelBurnKilogramsPerHour));
        LifecycleCalculator.RequireFiniteNonNegative(
            fuelPricePerKilogram, nameof(fuelPricePerKilogram));
        LifecycleCalculator.RequireFiniteNonNegative(
            sparePartUnitPrice, nameof(sparePartUnitPrice));
        if (expectedLifeHours <= 0)
            throw new ArgumentOutOfRangeException(nameof(expectedLifeHours));
        LifecycleCalculator.ValidateServiceInterval(serviceIntervalHours);
        if (sparePartsPerCycle < 1)
            throw new ArgumentOutOfRangeException(nameof(sparePartsPerCycle));

        // A service that falls exactly at end of life is not counted. At a 500-hour interval,
        // 10000 life hours gives ceil(20) - 1 = 19 events, 10001 hours gives 20 and 300 hours
        // gives 0, and the count never drops below zero.
        var maintenanceEventsReal = Math.Max(
            0,
            Math.Ceiling(expectedLifeHours / serviceIntervalHours) - 1);
        if (maintenanceEventsReal > int.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(expectedLifeHours));

        var maintenanceEvents = (int)maintenanceEventsReal;
        var depreciation = aircraftPrice / expectedLifeHours;
        // Whole-life parts spend spread per hour: 19 events × 4 parts × 250 = 19000, which over
        // 10000 hours is 1.9 per hour.
        var spareParts = ((double)maintenanceEvents * sparePartsPerCycle *
            sparePartUnitPrice) / expectedLifeHours;
        var fuel = fuelBurnKilogramsPerHour * fuelPricePerKilogram;
        var total = depreciation + spareParts + fuel;
        // The sum is checked again because adding finite parts can still overflow to infinity.
        LifecycleCalculator.RequireFiniteNonNegative(
            total, nameof(aircraftPrice));

        return new AircraftOperationCostQuote(
            depreciation, spareParts, fuel, total, maintenanceEvents);
    }
}
