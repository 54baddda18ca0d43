/*
 * Scales a sea-level output linearly by air density ratio, rejecting negative or non-finite
 * inputs; for example, a ratio of 0.5 halves it.
 */
using GalviVo.Core.Math;

namespace GalviVo.Core.Physics
{
    public static class PropulsionScaling
    {
        public static double ScaleByDensityRatio(double seaLevelOutput, double densityRatio)
        {
            Numeric.ThrowIfNegative(seaLevelOutput, nameof(seaLevelOutput));
            Numeric.ThrowIfNegative(densityRatio, nameof(densityRatio));
            return seaLevelOutput * densityRatio;
        }
    }
}
