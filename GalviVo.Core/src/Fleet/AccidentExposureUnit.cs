/*
 * Base for accident exposure: per 100,000 flight hours or per 1,000,000 flights.
 */
namespace GalviVo.Core.Fleet;

public enum AccidentExposureUnit
{
    FlightHours100000 = 0,
    Flights1000000
}
