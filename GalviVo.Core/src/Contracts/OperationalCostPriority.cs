/*
 * Cost emphasis for a buyer: purchase price, balanced, or operational costs, with values 0 to 2.
 */
namespace GalviVo.Core.Contracts;

public enum OperationalCostPriority
{
    PurchasePrice = 0,
    Balanced,
    OperationalCosts
}
