/*
 * Approximates air density at an altitude with a power-law fit scaled from a sea-level density of
 * 1.225 kg/m³. Samples at the altitudes listed in CoreBalance.Atmosphere are computed once in the
 * constructor, and GetEvaluationSamples returns that same read-only list on every call.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Math;
using GalviVo.Core.Units;

namespace GalviVo.Core.Physics
{
    public sealed class IsaAtmosphereModel : IAtmosphereModel
    {
        private readonly IReadOnlyList<AtmosphereSample> _evaluationSamples;

        public IsaAtmosphereModel()
        {
            // SeaLevelDensity has to be set before the samples are built, because both
            // GetDensityAtAltitude and the ratio calculation read it.
            SeaLevelDensity = Density.FromKilogramsPerCubicMeter(1.225);
            _evaluationSamples = BuildEvaluationSamples();
        }

        public Density SeaLevelDensity { get; }

        public Density GetDensityAtAltitude(double altitudeMeters)
        {
            Numeric.ThrowIfNotFinite(altitudeMeters, nameof(altitudeMeters));
            // Altitudes below sea level are treated as sea level. The pressure term is floored at
            // zero, which happens above about 44,330 m, so Pow gets a zero base instead of a
            // negative one and the density there is zero.
            var positiveAltitude = System.Math.Max(0.0, altitudeMeters);
            var pressureTerm = System.Math.Max(
                0.0,
                1.0 - 2.25577e-05 *
                    positiveAltitude);
            var ratio = System.Math.Pow(
                pressureTerm,
                4.256);
            return Density.FromKilogramsPerCubicMeter(SeaLevelDensity.KilogramsPerCubicMeter * ratio);
        }

        public double GetDensityRatioAtAltitude(double altitudeMeters)
        {
            var density = GetDensityAtAltitude(altitudeMeters);
            return density.KilogramsPerCubicMeter / SeaLevelDensity.KilogramsPerCubicMeter;
        }

        public IReadOnlyList<AtmosphereSample> GetEvaluationSamples() => _evaluationSamples;

        private IReadOnlyList<AtmosphereSample> BuildEvaluationSamples()
        {
            var altitudes = CoreBalance.Atmosphere.EvaluationAltitudesMeters;
            var samples = new AtmosphereSample[altitudes.Length];
            for (var i = 0; i < altitudes.Length; i++)
            {
                var altitude = altitudes[i];
                var density = GetDensityAtAltitude(altitude);
                var ratio = density.KilogramsPerCubicMeter / SeaLevelDensity.KilogramsPerCubicMeter;
                samples[i] = new AtmosphereSample(altitude, density, ratio);
            }
            // Array.AsReadOnly wraps the array so callers cannot replace its entries.
            return Array.AsReadOnly(samples);
        }
    }
}
