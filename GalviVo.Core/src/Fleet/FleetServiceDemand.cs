/*
 * A design's airframe spare-part demand, with a guaranteed flag and parts group.
 */
namespace GalviVo.Core.Fleet;

public sealed record FleetServiceDemand(
    string DesignId,
    int AirframeSpareParts,
    bool Guaranteed)
{
    public string AirframePartsGroupId { get; init; } = string.Empty;
}
