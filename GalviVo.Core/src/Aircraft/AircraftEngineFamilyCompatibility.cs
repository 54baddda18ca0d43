using GalviVo.Core.Engines;

namespace GalviVo.Core.Aircraft;

/// <summary>
/// Validates family-level engine policy against concrete runtime engine definitions.
/// </summary>
public static class AircraftEngineFamilyCompatibility
{
    /// <summary>
    /// Determines whether an engine type is permitted by a family policy.
    /// </summary>
    public static bool IsEngineTypeAllowed(
        AircraftAllowedEngineFamily allowedFamily,
        EngineType engineType)
    {
        // Undefined policy values fall to false, so an unvalidated family rejects every engine
        // type.
        return allowedFamily switch
        {
            AircraftAllowedEngineFamily.Any => true,
            AircraftAllowedEngineFamily.Propeller => IsPropellerEngine(engineType),
            AircraftAllowedEngineFamily.Jet => IsJetEngine(engineType),
            _ => false
        };
    }

    /// <summary>
    /// Classifies a runtime engine type into its matching family policy.
    /// </summary>
    public static AircraftAllowedEngineFamily GetFamilyForEngineType(EngineType engineType)
    {
        // Every engine type that is not a jet maps to Propeller, including types that
        // IsPropellerEngine does not list, so this mapping does not always round-trip through
        // IsEngineTypeAllowed.
        return IsJetEngine(engineType)
            ? AircraftAllowedEngineFamily.Jet
            : AircraftAllowedEngineFamily.Propeller;
    }

    /// <summary>
    /// Inline, V and Radial count as propeller engines alongside plain Piston.
    /// </summary>
    private static bool IsPropellerEngine(EngineType engineType)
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
