/*
 * One evaluation point: an altitude, its air density and that density relative to sea level.
 */
using GalviVo.Core.Units;

namespace GalviVo.Core.Physics
{
    public readonly record struct AtmosphereSample(
        double AltitudeMeters,
        Density AirDensity,
        double DensityRatio);
}
