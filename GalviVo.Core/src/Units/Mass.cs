/*
 * Wraps a non-negative mass in kilograms under the same rules as Area. A subtraction that would go
 * below zero throws, as 5 kg − 7 kg does, and scaling rejects a negative factor even for a zero
 * mass.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Units;

public readonly record struct Mass
{
    public Mass(double kilograms)
    {
        Numeric.ThrowIfNegative(kilograms, nameof(kilograms));
        Kilograms = kilograms;
    }

    public double Kilograms { get; }

    public static Mass Zero => new(0.0);

    public static Mass FromKilograms(double kilograms) => new(kilograms);

    public static Mass operator +(Mass left, Mass right) =>
        new(left.Kilograms + right.Kilograms);

    public static Mass operator -(Mass left, Mass right)
    {
        var result = left.Kilograms - right.Kilograms;
        Numeric.ThrowIfNegative(result, nameof(result));

        return new Mass(result);
    }

    public static Mass operator *(Mass mass, double scalar)
    {
        Numeric.ThrowIfNegative(scalar, nameof(scalar));

        return new Mass(mass.Kilograms * scalar);
    }

    /// <summary>
    /// Lets the factor come first, as in 2 * mass, by reusing the checked operator above.
    /// </summary>
    public static Mass operator *(double scalar, Mass mass) => mass * scalar;

    public override string ToString() => $"{Kilograms:0.###} kg";
}
