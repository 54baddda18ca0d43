namespace GalviVo.Core.Accounting
{
    /// <summary>
    /// Component monthly costs for the accounting details window.
    /// </summary>
    public sealed record AccountingCostBreakdown(
        // Fixed component
        double FactoryMaintenanceExpenses,

        // Fixed component
        double ActiveEquipmentExpenses,

        // Engine production
        double VariableEngineStaffExpenses,

        // Engine production
        double VariableEngineBuildExpenses,

        // Plane production
        double VariablePlaneStaffExpenses,

        // Plane production
        double VariablePlaneBuildExpenses,

        // R&D bucket
        double VariableResearchExpenses = 0.0,

        // Headquarters
        double HeadquartersExpenses = 0.0,

        // Fleet service
        double FleetServiceExpenses = 0.0)
    {
        /// <summary>
        /// Only factory maintenance and active equipment count as fixed. Headquarters and fleet
        /// service go into VariableCosts despite lacking the Variable prefix.
        /// </summary>
        public double FixedCosts => FactoryMaintenanceExpenses + ActiveEquipmentExpenses;

        /// <summary>
        /// Sum of the variable components: production, research, headquarters and
        /// fleet service costs.
        /// </summary>
        public double VariableCosts =>
            VariableEngineStaffExpenses +
            VariableEngineBuildExpenses +
            VariablePlaneStaffExpenses +
            VariablePlaneBuildExpenses +
            VariableResearchExpenses +
            HeadquartersExpenses +
            FleetServiceExpenses;

        /// <summary>
        /// Recomputed on every read, so a copy made with a with-expression always has consistent
        /// totals. Example: fixed 100 + 50 and variable 30 give 180.
        /// </summary>
        public double TotalCosts => FixedCosts + VariableCosts;

        /// <summary>
        /// Returns the same instance on every read. Positional record properties are init-only, so
        /// derive changed copies with a with-expression.
        /// </summary>
        public static AccountingCostBreakdown Zero { get; } = new AccountingCostBreakdown(
            FactoryMaintenanceExpenses: 0,
            ActiveEquipmentExpenses: 0,
            VariableEngineStaffExpenses: 0,
            VariableEngineBuildExpenses: 0,
            VariablePlaneStaffExpenses: 0,
            VariablePlaneBuildExpenses: 0,
            VariableResearchExpenses: 0,
            HeadquartersExpenses: 0,
            FleetServiceExpenses: 0);
    }
}
