/*
 * Holds mutable state for factory equipment units and factory sites, with setters limited to the
 * assembly. Equipment derives its location from whether a factory id is set and how many
 * installation months remain. It also accumulates labor and equipment expenses to compute savings.
 * Sites turn building capacity, workforce limit and construction or expansion status into
 * available man-days, then split them into parts and production shares by a user percentage.
 */
using System;
using GalviVo.Core.Balance;

namespace GalviVo.Core.Factories {
    using Math = System.Math;
    public sealed class FactoryEquipmentState {
        /// <summary>
        /// Counters and cumulative expenses are optional and default to zero, so a new unit starts
        /// with no production or expense history.
        /// </summary>
        internal FactoryEquipmentState(
            string equipmentId,
            string designId,
            FactoryAutomationTier automationTier,
            double purchaseCost,
            string? factoryId,
            string? lineId,
            int installationMonthsRemaining,
            int lifetimeProducedUnits = 0,
            double cumulativeBaselineLaborExpenses = 0.0,
            double cumulativeActualLaborExpenses = 0.0,
            double cumulativeActiveEquipmentExpenses = 0.0) {
            EquipmentId = equipmentId;
            DesignId = designId;
            AutomationTier = automationTier;
            PurchaseCost = purchaseCost;
            FactoryId = factoryId;
            LineId = lineId;
            InstallationMonthsRemaining = installationMonthsRemaining;
            LifetimeProducedUnits = lifetimeProducedUnits;
            CumulativeBaselineLaborExpenses = cumulativeBaselineLaborExpenses;
            CumulativeActualLaborExpenses = cumulativeActualLaborExpenses;
            CumulativeActiveEquipmentExpenses = cumulativeActiveEquipmentExpenses;
        }

        public string EquipmentId { get; }
        public string DesignId { get; }
        public FactoryAutomationTier AutomationTier { get; }
        public double PurchaseCost { get; }

        public FactoryBuildingSize BuildingSize { get; internal set; }

        public double BaselineProductionManDays { get; internal set; }
        public string? FactoryId { get; internal set; }
        public string? LineId { get; internal set; }
        public int InstallationMonthsRemaining { get; internal set; }
        public int LifetimeProducedUnits { get; internal set; }
        public double CumulativeBaselineLaborExpenses { get; internal set; }
        public double CumulativeActualLaborExpenses { get; internal set; }
        public double CumulativeActiveEquipmentExpenses { get; internal set; }

        /// <summary>
        /// An empty or whitespace-only factory id counts as not installed, the same as null.
        /// </summary>
        public bool IsInstalled => !string.IsNullOrWhiteSpace(FactoryId);
        /// <summary>
        /// Ready needs the remaining count to equal exactly zero.
        /// </summary>
        public bool IsReady => IsInstalled && InstallationMonthsRemaining == 0;
        /// <summary>
        /// Without a factory id the unit is Stored whatever its remaining months. With one, any
        /// count at or below zero reports Installed.
        /// </summary>
        public FactoryEquipmentLocation Location => IsInstalled
            ? (InstallationMonthsRemaining <= 0 ? FactoryEquipmentLocation.Installed : FactoryEquipmentLocation.Installing)
            : FactoryEquipmentLocation.Stored;
        /// <summary>
        /// Clamped at zero, so a baseline of 100 against actual labor of 130 gives 0 rather than
        /// -30.
        /// </summary>
        public double CumulativeGrossLaborSavings => Math.Max(0.0, CumulativeBaselineLaborExpenses - CumulativeActualLaborExpenses);
        /// <summary>
        /// Equipment expenses are not clamped, so net savings can go negative: gross 50 minus
        /// equipment 80 gives -30.
        /// </summary>
        public double CumulativeNetSavings => CumulativeGrossLaborSavings - CumulativeActiveEquipmentExpenses;
    }

    public sealed class FactorySiteState {
        /// <summary>
        /// Multiplier that converts the workforce employee limit into man-days in AvailableManDays.
        /// </summary>
        private const double EmployeeMd = 21.0;

        /// <summary>User-assigned workforce. <see cref="int.MaxValue"/> means no user limit —
        /// only the building capacity constrains.</summary>
        public int WorkforceEmployeeLimit { get; internal set; } = int.MaxValue;

        /// <summary>User parts allocation percent.</summary>
        public int PartsAllocationPercent { get; internal set; } = 20;

        internal FactorySiteState(string factoryId, string displayName, int constructionMonthsRemaining, int operatingMonths, AircraftProductionLineState? line) {
            FactoryId = factoryId;
            DisplayName = displayName;
            ConstructionMonthsRemaining = constructionMonthsRemaining;
            OperatingMonths = operatingMonths;
            Line = line;
        }

        public string FactoryId { get; }
        public string DisplayName { get; }
        public int ConstructionMonthsRemaining { get; internal set; }
        public int OperatingMonths { get; internal set; }
        public AircraftProductionLineState? Line { get; internal set; }

        public bool IsUnderConstruction => ConstructionMonthsRemaining > 0;
        /// <summary>
        /// Construction must be exactly zero and a line must be attached. A site past construction
        /// without a line is not operational.
        /// </summary>
        public bool IsOperational => ConstructionMonthsRemaining == 0 && Line != null;

        public FactoryBuildingSize BuildingSize { get; internal set; }
        public double LegacyCapacityMd { get; internal set; }
        public bool NeedsLegacyCapacityMigration { get; internal set; }
        public double BaselineAircraftManDays { get; internal set; }
        public int ExpansionMonthsRemaining { get; internal set; }
        /// <summary>
        /// The legacy capacity can only raise the capacity above the size-based value, never lower
        /// it.
        /// </summary>
        public double BuildingCapacityManDays => Math.Max(FactoryBalance.GetBuildingCapacityManDays(BuildingSize), LegacyCapacityMd);
        /// <summary>
        /// Zero while not operational or expanding. Otherwise the smaller of building capacity and
        /// workforce man-days is used: a building of 2000 with a limit of 50 gives min(2000, 50 ×
        /// 21 = 1050) = 1050. With the default int.MaxValue limit the product is computed in
        /// double, so it does not overflow and building capacity wins.
        /// </summary>
        public double AvailableManDays => IsOperational && ExpansionMonthsRemaining == 0
            ? Math.Min(BuildingCapacityManDays, WorkforceEmployeeLimit * EmployeeMd)
            : 0.0;
        /// <summary>
        /// With 1050 available and the default 20 percent, parts get 210 man-days.
        /// </summary>
        public double PartsCapacityManDays => AvailableManDays * PartsAllocationPercent / 100.0;
        /// <summary>
        /// Production gets the remainder, 840 in the same example, so the two shares always sum to
        /// AvailableManDays.
        /// </summary>
        public double ProductionCapacityManDays => AvailableManDays - PartsCapacityManDays;
    }
}
