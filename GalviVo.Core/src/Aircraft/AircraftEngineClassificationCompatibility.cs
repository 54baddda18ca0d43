using GalviVo.Core.Engines;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Validates aircraft high-level engine classification against runtime engine type.
/// </summary>
public static class AircraftEngineClassificationCompatibility
{
    /// <summary>
    /// Determines whether an engine type satisfies an aircraft engine classification.
    /// </summary>
    public static bool IsEngineTypeAllowed(
        AircraftEngineClassification classification,
        EngineType engineType)
    {
        // Undefined classification values fall to false, so no engine type passes.
        return classification switch
        {
            AircraftEngineClassification.Any => true,
            AircraftEngineClassification.Piston => IsPistonEngine(engineType),
            AircraftEngineClassification.Jet => IsJetEngine(engineType),
            _ => false
        };
    }

    /// <summary>
    /// This mirrors the propeller set in AircraftEngineFamilyCompatibility; the two lists must be
    /// kept in step for the two checks to agree.
    /// </summary>
    private static bool IsPistonEngine(EngineType engineType)
    {
        return engineType is EngineType.Piston
            or EngineType.Inline
            or EngineType.V
            or EngineType.Radial;
    }

    private static bool IsJetEngine(EngineType engineType)
    {
        return engineType is EngineType.Turbojet
            or EngineType.Turbofan;
    }
}
