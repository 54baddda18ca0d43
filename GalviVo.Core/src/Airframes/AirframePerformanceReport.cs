/*
 * Carries the computed results for one airframe: weight, coefficients, maneuverability, cost,
 * man-days, reliability and reference lift and drag forces. Optional size, drag-area and breakdown
 * figures default to zero or null, and landing-gear values are set through init-only properties.
 */
using GalviVo.Core.Balance;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Airframes;

public sealed record AirframePerformanceReport(
    Mass TotalWeight,
    double DragCoefficient,
    double LiftCoefficient,
    double Maneuverability,
    double ProductionCost,
    double ProductionManDays,
    double ReliabilityModifier,
    Force ReferenceLiftAtSeaLevel100Ms,
    Force ReferenceDragAtSeaLevel100Ms,
    double AircraftLengthMeters = 0d,
    double AirframeFrontalAreaSquareMeters = 0d,
    double EffectiveDragAreaSquareMeters = 0d,
    double AerodynamicCleanlinessPercent = 0d,
    ProductionBreakdown? CostBreakdown = null,
    ProductionBreakdown? ProductionManDaysBreakdown = null,
    double WingProfileDragCoefficient = 0d)
{
    public double LandingGearReferenceStructureKilograms { get; init; }

    public double LandingGearSystemsTechnology { get; init; } = 1d;

    public double LandingGearBodyTechnology { get; init; } = 1d;

    public double LandingGearDragAdjustment { get; init; } = 1d;

    /// <summary>
    /// Both totals are recomputed from ProductionEconomyBalance on every read rather than stored. A
    /// with-copy that changes ProductionManDays or ProductionCost therefore also changes them.
    /// </summary>
    public double LaborCost => ProductionEconomyBalance.CalculateLaborCost(ProductionManDays);

    public double CompleteProductionCost => ProductionEconomyBalance.CalculateCompleteCost(ProductionCost, ProductionManDays);
}
