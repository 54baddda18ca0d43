/*
 * Wraps a non-negative area in square meters. Every result goes back through the constructor's
 * non-negative check, so 2 m² − 3 m² throws instead of giving −1.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Units;

public readonly record struct Area
{
    public Area(double squareMeters)
    {
        Numeric.ThrowIfNegative(squareMeters, nameof(squareMeters));
        SquareMeters = squareMeters;
    }

    public double SquareMeters { get; }

    public static Area Zero => new(0.0);

    public static Area FromSquareMeters(double squareMeters) =>
        new(squareMeters);

    public static Area operator +(Area left, Area right) =>
        new(left.SquareMeters + right.SquareMeters);

    public static Area operator -(Area left, Area right)
    {
        var result = left.SquareMeters - right.SquareMeters;
        Numeric.ThrowIfNegative(result, nameof(result));

        return new Area(result);
    }

    public static Area operator *(Area area, double scalar)
    {
        // The scalar is checked separately, so a negative factor fails even when the area is zero.
        Numeric.ThrowIfNegative(scalar, nameof(scalar));

        return new Area(area.SquareMeters * scalar);
    }

    public static Area operator *(double scalar, Area area) =>
        area * scalar;

    /// <summary>
    /// Formats to at most three decimals, so 1.23456 becomes "1.235 m^2".
    /// </summary>
    public override string ToString() => $"{SquareMeters:0.###} m^2";
}
