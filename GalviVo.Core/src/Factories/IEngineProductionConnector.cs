/*
 * Declares an engine supply outside the factory, keyed by aircraft design id, and a variant that
 * also reports the cost of its last consumption.
 */
namespace GalviVo.Core.Factories;

public interface IExternalAircraftEngineSupply
{
    int AvailableEngines(string aircraftDesignId);
    bool TryConsumeEngines(string aircraftDesignId, int units);
}

public interface IValuedExternalAircraftEngineSupply : IExternalAircraftEngineSupply
{
    double LastConsumptionCost { get; }
}
