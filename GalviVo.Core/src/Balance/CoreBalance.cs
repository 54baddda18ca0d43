/*
 * Shared balance constants: atmosphere values with three evaluation altitudes, plus the campaign
 * year window and multiplier bounds used when clamping technology years and multipliers.
 */
using GalviVo.Core.Balance;

namespace GalviVo.Core.Balance
{
    public static class CoreBalance
    {
        public static class Atmosphere
        {
            public const double SeaLevelDensityKilogramsPerCubicMeter = 1.225;
            public const double DensityGradient = 0.0000225577;
            public const double DensityExponent = 4.256;

            public static readonly double[] EvaluationAltitudesMeters = { 0d, 5000d, 10000d };
        }

        public static class HistoricalCampaignTechnology
        {
            public const int StartYear = 1946;
            public const int EndYear = 2020;
            public const double NeutralMultiplier = 1d;
            /// <summary>
            /// HistoricalCampaignTechnologyModifiers clamps each multiplier into [0.05, 2.5] and
            /// replaces NaN or infinity with NeutralMultiplier.
            /// </summary>
            public const double MinimumMultiplier = 0.05;
            public const double MaximumMultiplier = 2.5;
        }
    }
}
