/*
 * States of a government delivery contract: active, completed or ended.
 */
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

public enum GovernmentDeliveryContractStatus
{
    Active = 0,
    Completed,
    Ended
}
