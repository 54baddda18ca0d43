/*
 * Pairs the construction standards a category allows with the role equipment it requires.
 */
namespace GalviVo.Core.Balance
{
    public readonly record struct AircraftCategoryRequirementPolicy(
        AircraftConstructionStandardOptions AllowedConstructionStandards,
        AircraftCategoryRoleRequirement RoleRequirement);
}
