/*
 * Development facilities: wind tunnel (0) and engine test cell (1).
 */
namespace GalviVo.Core.Headquarters;

public enum DevelopmentFacility
{
    WindTunnel = 0,
    EngineTestCell
}
