/*
 * Holds the fixed base figures of one airframe type, such as weight, wing area, drag and lift
 * coefficients, reliability, cost and production man-days, each with a default used when an
 * initializer leaves it out. The properties are init-only, so a definition is set up once and then
 * only read, and Validate checks it by throwing on the first bad value.
 */
using System;
using GalviVo.Core.Math;
using GalviVo.Core.Production;

namespace GalviVo.Core.Airframes;

public sealed class AirframeDefinition
{
    public string Id { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public double BaseStructuralWeightKilograms { get; init; } = 900.0;

    public double ReferenceWingAreaSquareMeters { get; init; } = 30.0;

    public double BaseDragCoefficient { get; init; } = 0.030;

    public double BaseLiftCoefficient { get; init; } = 1.08;

    public double BaseReliabilityModifier { get; init; } = 1.0;

    public double BaseCost { get; init; } = 52000.0;

    public double BaseProductionManDays { get; init; } = 110.0;

    /// <summary>
    /// Checks run in the order written and stop at the first exception: blank or whitespace-only
    /// text fails before any number is looked at. Each numeric helper call receives its property
    /// name, so the error points at that field.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(Id))
        {
            throw new ArgumentException("Airframe definition id cannot be empty.", nameof(Id));
        }

        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            throw new ArgumentException("Airframe definition display name cannot be empty.", nameof(DisplayName));
        }

        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseStructuralWeightKilograms, nameof(BaseStructuralWeightKilograms));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(ReferenceWingAreaSquareMeters, nameof(ReferenceWingAreaSquareMeters));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseDragCoefficient, nameof(BaseDragCoefficient));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseLiftCoefficient, nameof(BaseLiftCoefficient));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseReliabilityModifier, nameof(BaseReliabilityModifier));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseCost, nameof(BaseCost));
        GalviVo.Core.Math.Numeric.ThrowIfNegative(BaseProductionManDays, nameof(BaseProductionManDays));
    }
}
