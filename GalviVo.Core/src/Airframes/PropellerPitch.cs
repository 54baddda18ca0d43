namespace GalviVo.Core.Airframes;

/// <summary>
/// Propeller pitch mechanism.
/// </summary>
public enum PropellerPitch
{
    FixedShortField,
    FixedUniversal,
    FixedCruise,
    TwoPosition,
    ConstantSpeed
}
