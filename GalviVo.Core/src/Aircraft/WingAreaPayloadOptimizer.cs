namespace GalviVo.Core.Aircraft;

/// <summary>
/// Result of evaluating a candidate wing area. The caller owns the actual
/// gross-weight/range simulation; this optimizer only performs the bounded
/// one-dimensional search.
/// </summary>
public sealed record WingAreaPayloadEvaluation(
    bool Success,
    double PayloadKilograms,
    string ErrorMessage = "");

public sealed record WingAreaPayloadOptimizationResult(
    bool Success,
    double WingAreaSquareMeters,
    double PayloadKilograms,
    string ErrorMessage);

/// <summary>
/// Three-stage rounded search. The range/payload function is not guaranteed to
/// be monotonic around stairstep thresholds, so we choose the smallest rounded
/// area after a coarse 5 m² scan, followed by 1 m² and 0.1 m² scans up to the
/// best area found so far.
/// </summary>
public static class WingAreaPayloadOptimizer
{
    public static WingAreaPayloadOptimizationResult FindSmallestMeetingPayload(
        double minimumWingArea,
        double maximumWingArea,
        double targetPayloadKilograms,
        Func<double, WingAreaPayloadEvaluation> evaluate)
    {
        if (double.IsNaN(minimumWingArea) || double.IsInfinity(minimumWingArea) ||
            double.IsNaN(maximumWingArea) || double.IsInfinity(maximumWingArea) ||
            minimumWingArea > maximumWingArea)
        {
            // An invalid maximum, or a minimum above the maximum, is also reported under the
            // minimum's name.
            throw new ArgumentOutOfRangeException(nameof(minimumWingArea));
        }

        if (double.IsNaN(targetPayloadKilograms) || double.IsInfinity(targetPayloadKilograms) || targetPayloadKilograms < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(targetPayloadKilograms));
        }

        if (evaluate is null)
        {
            throw new ArgumentNullException(nameof(evaluate));
        }

        // If nothing qualifies, the result reports maximumWingArea with payload 0 and found false.
        double bestArea = maximumWingArea;
        double bestPayload = 0;
        bool found = false;
        string lastError = string.Empty;

        Scan(minimumWingArea, maximumWingArea, 5, targetPayloadKilograms, evaluate, ref found, ref bestArea, ref bestPayload, ref lastError);
        if (found)
        {
            // The finer scans restart at the minimum but stop one coarse step past the best area.
            // Smaller areas that fell between coarse points can then win; only strictly smaller
            // areas replace the current best.
            Scan(minimumWingArea, System.Math.Min(maximumWingArea, bestArea + 5), 1, targetPayloadKilograms, evaluate, ref found, ref bestArea, ref bestPayload, ref lastError);
            Scan(minimumWingArea, System.Math.Min(maximumWingArea, bestArea + 1), 0.1, targetPayloadKilograms, evaluate, ref found, ref bestArea, ref bestPayload, ref lastError);
        }

        return new WingAreaPayloadOptimizationResult(found, bestArea, bestPayload, lastError);
    }

    private static void Scan(
        double minimumWingArea,
        double maximumWingArea,
        double step,
        double targetPayloadKilograms,
        Func<double, WingAreaPayloadEvaluation> evaluate,
        ref bool found,
        ref double bestArea,
        ref double bestPayload,
        ref string lastError)
    {
        int guard = 0;
        // A point less than one step past the maximum is clamped to it, so the maximum is always
        // evaluated; the 1e-9 slack absorbs accumulated step error. The guard caps a
        // scan at 20000 evaluations, which is 2000 m² at a 0.1 step.
        for (double area = minimumWingArea; area < maximumWingArea + step - 1e-9 && guard < 20000; area += step, guard++)
        {
            // Rounding to 4 decimals removes drift from repeated addition, for example
            // 12.3000000001 becomes 12.3. Clamping keeps the area passed to evaluate within the
            // bounds.
            double rounded = System.Math.Clamp(System.Math.Round(area, 4, MidpointRounding.AwayFromZero), minimumWingArea, maximumWingArea);
            WingAreaPayloadEvaluation evaluation = evaluate(rounded);
            if (evaluation.Success
                && !double.IsNaN(evaluation.PayloadKilograms)
                && !double.IsInfinity(evaluation.PayloadKilograms)
                && evaluation.PayloadKilograms + 1e-6 >= targetPayloadKilograms
                && (!found || rounded < bestArea - 1e-6))
            {
                found = true;
                bestArea = rounded;
                bestPayload = evaluation.PayloadKilograms;
            }
            else if (!evaluation.Success && !string.IsNullOrWhiteSpace(evaluation.ErrorMessage))
            {
                // Only failed evaluations that give a message set lastError. It is kept even when
                // a later area succeeds.
                lastError = evaluation.ErrorMessage;
            }
        }
    }
}
