namespace GalviVo.Core.Factories
{
    /// <summary>
    /// Running state of a factory's production line; <see cref="FactoryLineSnapshot"/> is its saved shape.
    /// </summary>
    public sealed class AircraftProductionLineState
    {
        public string LineId { get; internal set; } = string.Empty;
        public string AssignedDesignId { get; internal set; }
        public int MonthlyProductionTargetUnits { get; internal set; }
        public int TotalProductionTargetUnits { get; internal set; }
        public int LifetimeProducedUnits { get; internal set; }
        public int Employees { get; internal set; }
        public double CarryOverManDays { get; internal set; }
    }
}
