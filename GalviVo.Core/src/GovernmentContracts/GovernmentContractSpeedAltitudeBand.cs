/*
 * Low, medium or high speed-altitude band for a government contract, with values 0 to 2.
 */
namespace GalviVo.Core.GovernmentContracts;

public enum GovernmentContractSpeedAltitudeBand
{
    Low = 0,
    Medium,
    High
}
