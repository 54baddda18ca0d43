/*
 * Sets which factory output goes first: guaranteed support, aircraft, or all support.
 */
namespace GalviVo.Core.Factories;

public enum FactoryProductionPriority
{
    GuaranteedSupportFirst = 0,
    AircraftFirst,
    AllSupportFirst
}
