namespace GalviVo.Game.Launch
{
    /// <summary>Deterministic plan-only allocation (Core supplies measured data; Unity only draws it).</summary>
    public sealed record FactoryPlannerAllocation(
        bool Measured, double NormalizedProductionFraction, double SupportFraction, double FreeFraction);
}
