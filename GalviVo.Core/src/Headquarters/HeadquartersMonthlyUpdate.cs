/*
 * Holds one month's headquarters outcome: cost, new contracts, whether the quality level changed,
 * and any completed facility with its level.
 */
namespace GalviVo.Core.Headquarters
{
    public sealed record HeadquartersMonthlyUpdate(
        double OperatingCost,
        int GeneratedSalesContracts,
        bool CompanyQualityLevelChanged,
        HeadquartersFacility? CompletedFacility,
        int CompletedFacilityLevel);
}
