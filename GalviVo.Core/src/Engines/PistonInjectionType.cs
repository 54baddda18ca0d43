/*
 * Piston engine fuel delivery: carburetor (0) or direct injection (1).
 */
namespace GalviVo.Core.Engines;

public enum PistonInjectionType
{
    Carburetor = 0,
    DirectInjection
}
