/*
 * Requirement parameters a government contract can name, from maximum speed through whole-life
 * cost.
 */
namespace GalviVo.Core.GovernmentContracts;

public enum GovernmentContractParameter
{
    MaximumSpeed = 0,
    Range,
    Payload,
    Reliability,
    CrewSize,
    RunwayLength,
    Maneuverability,
    WholeLifeCost
}
