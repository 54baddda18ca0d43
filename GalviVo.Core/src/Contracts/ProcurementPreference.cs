/*
 * Procurement preferences: purchase price (0) or whole-life cost (1).
 */
namespace GalviVo.Core.Contracts;

public enum ProcurementPreference
{
    PurchasePrice = 0,
    WholeLifeCost
}
