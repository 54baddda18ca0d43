/*
 * A contract's three states, with fixed values: open, delivered or canceled.
 */
namespace GalviVo.Core.Contracts;

public enum ContractStatus
{
    Open = 0,
    Delivered = 1,
    Canceled = 2
}
