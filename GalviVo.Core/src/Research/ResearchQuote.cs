/*
 * Cost, duration and normalized complexity of a research proposal. Validate requires a finite,
 * non-negative cost, at least one month, and a complexity from 0 to 1 inclusive.
 */
using System;

namespace GalviVo.Core.Research;

public readonly record struct ResearchQuote(double ResearchCost, int ResearchTimeMonths, double ComplexityNormalized)
{
    public void Validate()
    {
        // NaN is tested explicitly because every comparison with NaN is false, so it would pass
        // the negativity check.
        if (double.IsNaN(ResearchCost) || double.IsInfinity(ResearchCost) || ResearchCost < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(ResearchCost), "Research cost must be finite and >= 0.");
        }

        if (ResearchTimeMonths < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(ResearchTimeMonths), "Research time must be >= 1 month.");
        }

        if (double.IsNaN(ComplexityNormalized)
            || double.IsInfinity(ComplexityNormalized)
            || ComplexityNormalized < 0d
            || ComplexityNormalized > 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(ComplexityNormalized), "Complexity must be in [0, 1].");
        }
    }
}
