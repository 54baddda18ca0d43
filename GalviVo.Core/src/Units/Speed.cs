/*
 * Wraps a speed in metres per second, checked through Numeric.ThrowIfNegative at construction and
 * printed with up to three decimals plus the unit.
 */
namespace GalviVo.Core.Units;

using GalviVo.Core.Math;

public readonly record struct Speed
{
    public Speed(double metersPerSecond)
    {
        Numeric.ThrowIfNegative(metersPerSecond, nameof(metersPerSecond));
        MetersPerSecond = metersPerSecond;
    }

    public double MetersPerSecond { get; }

    public static Speed Zero => new(0.0);

    public static Speed FromMetersPerSecond(double metersPerSecond)
    {
        return new Speed(metersPerSecond);
    }

    public override string ToString()
    {
        return $"{MetersPerSecond:0.###} m/s";
    }
}
