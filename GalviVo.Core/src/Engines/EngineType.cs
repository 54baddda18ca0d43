/*
 * Engine types. Turbojet is pinned to 5, so Turbofan takes 6, and no member has the value 4.
 */
namespace GalviVo.Core.Engines;

public enum EngineType
{
    Piston = 0,
    Inline,
    V,
    Radial,
    Turbojet = 5,
    Turbofan
}
