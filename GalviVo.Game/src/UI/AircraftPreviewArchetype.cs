/*
 * Declares an internal four-member enum, numbered from zero in declared order.
 */
namespace GalviVo.Game.UI
{
    internal enum AircraftPreviewArchetype
    {
        SingleSeat,
        Commuter,
        Regional,
        Transport
    }
}
