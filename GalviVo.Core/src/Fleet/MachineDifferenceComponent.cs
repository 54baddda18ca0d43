/*
 * Immutable pairing of a parameter name with its weighted percent difference.
 */
namespace GalviVo.Core.Fleet;

public sealed record MachineDifferenceComponent(string Parameter, double WeightedDifferencePercent);
