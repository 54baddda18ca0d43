/*
 * Immutable value records: one upgrade step's price and build time, and a development facility's
 * per-level slots, research multipliers and monthly cost.
 */
namespace GalviVo.Core.Headquarters
{
    public readonly record struct HeadquartersUpgradeDefinition(
        HeadquartersFacility Facility,
        int TargetLevel,
        double CapitalCost,
        int ConstructionMonths);

    public readonly record struct DevelopmentFacilityEffects(
        int Level,
        int ProjectSlots,
        double ResearchCostMultiplier,
        double ResearchTimeMultiplier,
        double MonthlyOperatingCost);
}
