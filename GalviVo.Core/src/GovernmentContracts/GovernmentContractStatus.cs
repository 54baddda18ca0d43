/*
 * States of a government contract: available, accepted, evaluated or expired, with values 0 to 3.
 */
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

public enum GovernmentContractStatus
{
    Available = 0,
    Accepted,
    Evaluated,
    Expired
}
