/*
 * Immutable record for an engine group: its count, performance multipliers, mount mass and cost
 * shares, and wing placement.
 */
namespace GalviVo.Core.Aircraft;

public sealed record InstalledEngineGroup(
    string Id,
    int Count,
    double ReliabilityMultiplier,
    double PowerMultiplier,
    double ServiceLaborMultiplier,
    double DragMultiplier,
    double MountMassShare,
    double MountCostShare,
    bool InsideWing = false);
