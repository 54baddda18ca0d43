namespace GalviVo.Core.Aircraft;

/// <summary>
/// Where the engines of an aircraft are installed.
/// </summary>
public enum EngineLayout
{
    Automatic,
    NoseTractor,
    WingTractors,
    NoseAndWingTractors,
    CenterlineTandem,
    WingTandemPairs,
    NoseAndWingTandemPairs,
    WingTandemsAndSingles,
    CenterAndWingTandems,
    JetFuselageInternal,
    JetWingRoots,
    JetUnderwing,
    JetRear,
    JetUnderwingAndTail,
    JetRearAndTail,
    JetPairedUnderwing,
    JetMixedUnderwing
}
