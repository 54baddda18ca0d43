/*
 * Gives sea-level air density, density and density ratio at an altitude in metres, and a read-only
 * list of evaluation samples.
 */
using System.Collections.Generic;
using GalviVo.Core.Units;

namespace GalviVo.Core.Physics;

public interface IAtmosphereModel
{
    Density SeaLevelDensity { get; }
    Density GetDensityAtAltitude(double altitudeMeters);
    double GetDensityRatioAtAltitude(double altitudeMeters);
    IReadOnlyList<AtmosphereSample> GetEvaluationSamples();
}
