namespace GalviVo.Core.Aircraft;

/// <summary>
/// Wing aspect ratio class of an aircraft family.
/// </summary>
public enum AircraftWingAspectRatio
{
    Standard
}
