/*
 * How far ahead maintenance is planned: the next 12 months, the remaining guarantee, or the
 * remaining lifetime.
 */
namespace GalviVo.Core.Fleet;

public enum MaintenancePlanningHorizon
{
    Next12Months = 0,
    RemainingGuarantee,
    RemainingLifetime
}
