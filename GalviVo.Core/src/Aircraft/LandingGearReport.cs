/*
 * Holds gear results for the chosen type beside the fixed-gear values; length and cost multipliers
 * default to 1.
 */
namespace GalviVo.Core.Aircraft;

public sealed record LandingGearReport(
    double ReferenceMassKilograms,
    double MassKilograms,
    double FixedMassKilograms,
    double CruiseDragAreaSquareMeters,
    double ExtendedDragAreaSquareMeters)
{
    public double LengthMultiplier { get; init; } = 1;

    public double CostMultiplier { get; init; } = 1;

    /// <summary>
    /// Negative when the chosen gear is lighter than fixed gear.
    /// </summary>
    public double ExtraMassOverFixedKilograms =>
        MassKilograms - FixedMassKilograms;
}
