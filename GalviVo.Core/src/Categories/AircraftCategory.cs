/*
 * Lists aircraft categories with fixed values from 0 to 14, covering light civil, transport,
 * business, military, cargo and bomber types.
 */
namespace GalviVo.Core.Categories;

public enum AircraftCategory
{
    LightSportAndRecreational = 0,
    LightMultiRolePiston = 1,
    TurbopropRegional = 2,
    RegionalJet = 3,
    MediumTransportNarrowBody = 4,
    HeavyTransportWideBody = 5,
    SpecialCivil = 6,
    BusinessVipJet = 7,
    MilitaryTactical = 8,
    MilitaryStrategicSupport = 9,
    LightCargo = 10,
    MediumCargo = 11,
    HeavyCargo = 12,
    LongRangeCargo = 13,
    Bomber = 14
}
