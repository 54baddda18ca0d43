/*
 * Where a piece of factory equipment stands: stored, installing or installed, with values 0 to 2.
 */
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Factories;

public enum FactoryEquipmentLocation
{
    Stored = 0,
    Installing,
    Installed
}
