using System;

namespace GalviVo.Core.Balance;

/// <summary>
/// Set of construction standards that an aircraft category accepts.
/// </summary>
[Flags]
public enum AircraftConstructionStandardOptions
{
    None = 0,
    Ultralight = 1,
    Civil = 2,
    ArmyGrade = 4,
    Any = Ultralight | Civil | ArmyGrade
}
