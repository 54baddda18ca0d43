/*
 * Reporting periods: month, quarter or year, with values 0 to 2.
 */
namespace GalviVo.Core.Simulation;

public enum ReportingGrain
{
    Month = 0,
    Quarter,
    Year
}
