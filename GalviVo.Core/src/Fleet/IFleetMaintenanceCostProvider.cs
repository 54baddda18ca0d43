/*
 * Exposes the cost recorded for the provider's most recent consumption.
 */
namespace GalviVo.Core.Fleet;

public interface IFleetMaintenanceCostProvider
{
    double LastConsumptionCost { get; }
}
