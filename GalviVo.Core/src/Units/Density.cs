/*
 * Wraps a non-negative density in kilograms per cubic meter and offers only construction, a zero
 * value and three-decimal formatting, with no arithmetic.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Units;

public readonly record struct Density
{
    public Density(double kilogramsPerCubicMeter)
    {
        Numeric.ThrowIfNegative(kilogramsPerCubicMeter, nameof(kilogramsPerCubicMeter));
        KilogramsPerCubicMeter = kilogramsPerCubicMeter;
    }

    public double KilogramsPerCubicMeter { get; }

    public static Density Zero => new(0.0);

    public static Density FromKilogramsPerCubicMeter(double kilogramsPerCubicMeter) =>
        new(kilogramsPerCubicMeter);

    public override string ToString() => $"{KilogramsPerCubicMeter:0.###} kg/m^3";
}
