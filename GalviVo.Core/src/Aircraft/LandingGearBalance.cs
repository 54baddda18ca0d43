/*
 * Maps each landing gear type to a fixed mass fraction and a cruise drag area. Retractable gear
 * has the largest mass fraction and the smallest cruise area, and an undefined gear value throws
 * ArgumentOutOfRangeException in both lookups.
 */
using System;
using GalviVo.Core.Airframes;
namespace GalviVo.Core.Aircraft
{
    public static class LandingGearBalance
    {
        public const double ReferenceGrossToDryMass = 1.6;

        public static double MassFraction(LandingGearType type) => type switch
        {
            LandingGearType.Fixed => 0.032,
            LandingGearType.SemiRetractable => 0.036,
            LandingGearType.Retractable => 0.042,
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };

        public static double CruiseArea(LandingGearType type) => type switch
        {
            LandingGearType.Fixed => 0.050,
            LandingGearType.SemiRetractable => 0.025,
            LandingGearType.Retractable => 0.004,
            _ => throw new ArgumentOutOfRangeException(nameof(type))
        };
    }
}
