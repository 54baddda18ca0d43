/*
 * Hooks around one service run: it gets the cohort and the service kind before, and the fulfilled
 * aircraft count after.
 */
namespace GalviVo.Core.Fleet;

public interface IFleetServiceObserver
{
    void BeforeService(FleetCohortSnapshot cohort, bool airframe, bool replacement);
    void AfterService(int fulfilledAircraft);
}
