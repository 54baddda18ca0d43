/*
 * Maps a speed band to the altitude at which its speed is checked: Low is 0 m, Medium 5000 m, High
 * 10000 m, and any other value 5000 m.
 */
namespace GalviVo.Core.GovernmentContracts;

public static class GovernmentContractSpeedAltitudeBandExtensions
{
    public static double ToAltitudeMeters(this GovernmentContractSpeedAltitudeBand band) =>
        band switch
        {
            GovernmentContractSpeedAltitudeBand.Low => 0d,
            GovernmentContractSpeedAltitudeBand.Medium => 5000d,
            GovernmentContractSpeedAltitudeBand.High => 10000d,
            _ => 5000d,
        };
}
