/*
 * Kinds of warehouse item: aircraft, engine or spare parts, with values 0 to 2.
 */
using GalviVo.Core.Factories;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Fleet;

public enum WarehouseItemKind
{
    Aircraft = 0,
    Engine,
    SpareParts
}
