/*
 * Returns the fixed weight, drag, reliability, cost and labour additions for installing a
 * navigation suite, one value per suite level, with None as the all-zero baseline.
 */
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Balance;

/// <summary>
/// Fixed navigation suite installation multipliers.
/// </summary>
public static class AircraftNavigationEquipmentBalance
{
    public static AircraftNavigationEquipmentEffects GetEffects(
        AircraftNavigationEquipment navigationEquipment)
    {
        // The advanced suite about triples the basic suite's weight (45 to 140 kg), exactly
        // triples its man-days (8 to 24), and gives a larger reliability gain. Any unlisted value
        // falls back to None, which adds nothing.
        return navigationEquipment switch
        {
            AircraftNavigationEquipment.None => new AircraftNavigationEquipmentEffects(
                ExtraWeightKilograms: 0.0,
                DragCoefficientDelta: 0.0,
                ReliabilityDelta: 0.000,
                ProductionCostAdd: 0.0,
                ProductionManDaysAdd: 0.0),
            AircraftNavigationEquipment.BasicNavigationSuite => new AircraftNavigationEquipmentEffects(
                ExtraWeightKilograms: 45.0,
                DragCoefficientDelta: 0.0004,
                ReliabilityDelta: 0.010,
                ProductionCostAdd: 18000.0,
                ProductionManDaysAdd: 8.0),
            AircraftNavigationEquipment.AdvancedNavigationSuite => new AircraftNavigationEquipmentEffects(
                ExtraWeightKilograms: 140.0,
                DragCoefficientDelta: 0.0010,
                ReliabilityDelta: 0.025,
                ProductionCostAdd: 85000.0,
                ProductionManDaysAdd: 24.0),
            _ => GetEffects(AircraftNavigationEquipment.None),
        };
    }
}

/// <summary>
/// Unlike the construction effects, these fields are absolute amounts in their own units, such as
/// kilograms and a drag-coefficient change, rather than multipliers.
/// </summary>
public readonly record struct AircraftNavigationEquipmentEffects(
    double ExtraWeightKilograms,
    double DragCoefficientDelta,
    double ReliabilityDelta,
    double ProductionCostAdd,
    double ProductionManDaysAdd);
