/*
 * Headquarters facilities. WindTunnel is 1 and EngineTestCell is 2 here, unlike the values 0 and 1
 * they have in DevelopmentFacility.
 */
namespace GalviVo.Core.Headquarters;

public enum HeadquartersFacility
{
    CommercialDepartment = 0,
    WindTunnel,
    EngineTestCell
}
