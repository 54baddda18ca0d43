using System;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Fleet;

/// <summary>
/// Monthly avgas and jet fuel prices in constant dollars, like every other price in the game. An
/// anchor year holds its annual average for all twelve months; months between anchors are
/// interpolated and dates outside the table keep the nearest anchor, and both are flagged as
/// estimates.
/// </summary>
public sealed class MonthlyAviationFuelMarket
{
    public const double LitersPerUsGallon = 3.785411784;

    /// <summary>The same densities the designer uses for its fuel-per-output figures.</summary>
    public const double AviationGasolineDensityKilogramsPerLiter = 0.72;
    public const double JetFuelDensityKilogramsPerLiter = 0.8;

    /// <summary>Years ascend; the 1974 and 1980 rows carry the two oil shocks, 2008 the price peak.</summary>
    private static readonly (int Year, double AviationGasolineDollarsPerGallon, double JetFuelDollarsPerGallon)[] Anchors =
    {
        (1946, 2.10, 1.40),
        (1960, 1.90, 1.10),
        (1973, 1.80, 0.95),
        (1974, 2.70, 1.80),
        (1980, 3.60, 2.90),
        (1986, 2.50, 1.20),
        (1999, 2.30, 0.85),
        (2008, 4.90, 3.70),
        (2016, 4.80, 1.60),
        (2020, 4.40, 1.20)
    };

    public AviationFuelPrice Get(SimulationDate date, bool usesAviationGasoline)
    {
        int nextIndex = Array.FindIndex(Anchors, anchor => anchor.Year > date.Year);
        var from = Anchors[nextIndex < 0 ? Anchors.Length - 1 : System.Math.Max(nextIndex - 1, 0)];
        double dollarsPerGallon = usesAviationGasoline ? from.AviationGasolineDollarsPerGallon : from.JetFuelDollarsPerGallon;
        string source = $"annual average of anchor year {from.Year}";
        if (from.Year < date.Year && nextIndex > 0)
        {
            // Linear in months from January of the anchor year, e.g. July 1966 sits 6.5/13 of the
            // way from the 1960 to the 1973 price.
            var to = Anchors[nextIndex];
            double fraction = (date.Year - from.Year + (date.Month - 1) / 12.0) / (to.Year - from.Year);
            double toDollarsPerGallon = usesAviationGasoline ? to.AviationGasolineDollarsPerGallon : to.JetFuelDollarsPerGallon;
            dollarsPerGallon += (toDollarsPerGallon - dollarsPerGallon) * fraction;
            source = $"interpolated between anchor years {from.Year} and {to.Year}";
        }
        else if (from.Year != date.Year)
        {
            source = $"held at anchor year {from.Year}";
        }

        double density = usesAviationGasoline ? AviationGasolineDensityKilogramsPerLiter : JetFuelDensityKilogramsPerLiter;
        return new AviationFuelPrice(
            date.Year,
            date.Month,
            dollarsPerGallon,
            dollarsPerGallon / (density * LitersPerUsGallon),
            from.Year != date.Year,
            (usesAviationGasoline ? "Avgas" : "Jet fuel") + " constant-dollar price, " + source);
    }
}
