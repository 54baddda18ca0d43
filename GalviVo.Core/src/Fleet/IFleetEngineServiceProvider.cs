/*
 * Declares fleet services for a group: airframe services, and engine maintenance or replacement
 * for a given engine count. Each takes requested aircraft and parts counts and returns an int.
 */
namespace GalviVo.Core.Fleet;

public interface IFleetEngineServiceProvider
{
    int CompleteAirframeServices(string groupId, int requestedAircraft, int partsPerAircraft);
    int CompleteEngineMaintenance(
        string engineDesignId,
        string groupId,
        int requestedAircraft,
        int engineCount,
        int partsPerEngine,
        bool replacement);
}
