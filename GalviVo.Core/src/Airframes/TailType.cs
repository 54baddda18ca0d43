namespace GalviVo.Core.Airframes;

/// <summary>
/// Tail arrangement of an airframe.
/// </summary>
public enum TailType
{
    Classic,
    TTail,
    VTail,
    Twin
}
