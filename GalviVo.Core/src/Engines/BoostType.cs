/*
 * Engine boost options: None, Turbo or Supercharger, with values 0 to 2.
 */
namespace GalviVo.Core.Engines;

public enum BoostType
{
    None = 0,
    Turbo,
    Supercharger
}
