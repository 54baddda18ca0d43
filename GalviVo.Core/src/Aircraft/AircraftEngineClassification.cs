namespace GalviVo.Core.Aircraft;

/// <summary>
/// High-level engine classification of an aircraft family.
/// </summary>
public enum AircraftEngineClassification
{
    Any,
    Piston,
    Jet
}
