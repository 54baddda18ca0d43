/*
 * An immutable record that holds the computed performance, weight, cruise, fuel and production
 * figures for one aircraft design. The constructor sets the speed table, range, payload,
 * production totals, reliability and total weight, plus a set of optional weight, geometry, cruise
 * and cost values that default to zero or null. The other cruise, engine, landing gear and life
 * properties can only be set through init, in an object initializer or a with-expression. Complete
 * cost, labor cost and passenger capacity are not stored. They are recomputed on every read from
 * the stored fields, using ProductionEconomyBalance for the cost figures.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Production;
using GalviVo.Core.Units;

namespace GalviVo.Core.Aircraft
{
    using Math = System.Math;

    /// <summary>
    /// Record equality compares each backing field with that field's own Equals. For the list and
    /// breakdown references this usually means identity, so two reports with equal-content but
    /// separate lists compare unequal.
    /// </summary>
    public sealed record AircraftPerformanceReport
    {
        /// <summary>
        /// Computed on each read, not stored, so a with-expression that changes
        /// AirframeProductionCost or AirframeProductionManDays also changes this value.
        /// </summary>
        public double AirframeCompleteProductionCost => Balance.ProductionEconomyBalance.CalculateCompleteCost(AirframeProductionCost, AirframeProductionManDays);
        public double AirframeProductionCost { get; init; }
        public double AirframeProductionManDays { get; init; }
        public double AircraftFrontalAreaSquareMeters { get; init; }
        public double AircraftLengthMeters { get; init; }
        public double AircraftWeightWithFuelKilograms { get; init; }
        public double AverageCruiseFuelBurnKilogramsPerHour { get; init; }
        /// <summary>
        /// Built the same way as the airframe figure, but from the whole-aircraft totals that the
        /// constructor always sets.
        /// </summary>
        public double CompleteProductionCost => Balance.ProductionEconomyBalance.CalculateCompleteCost(TotalProductionCost, TotalProductionManDays);
        public ProductionBreakdown CostBreakdown { get; init; }
        public double CruiseAvailableThrustNewtons { get; init; }
        public double CruiseBaselineFuelBurnKilogramsPerHour { get; init; }
        public double CruiseFullLoadFuelBurnKilogramsPerHour { get; init; }
        public double CruiseLoadFraction { get; init; }
        public double CruisePropulsiveEfficiency { get; init; }
        public double CruiseRequiredShaftPowerKilowatts { get; init; }
        public double CruiseRequiredThrustNewtons { get; init; }
        public double CruiseWorkingFuelBurnKilogramsPerHour { get; init; }
        public EngineInstallationDragReport EngineInstallationDrag { get; init; }
        public double EnginesProductionCost { get; init; }
        public double EnginesProductionManDays { get; init; }
        public double EmptyAircraftWeightKilograms { get; init; }
        public double EmptyFuelCruiseBurnKilogramsPerHour { get; init; }
        public double ExpectedLifeHours { get; init; }
        public double FullFuelCruiseBurnKilogramsPerHour { get; init; }
        public LandingGearReport LandingGear { get; init; }
        public double MaximumTakeoffWeightKilograms { get; init; }
        /// <summary>
        /// The constructor stores the caller's list reference as is, so a later change to that list
        /// shows up through this report.
        /// </summary>
        public IReadOnlyList<AircraftPerformancePoint> MaxSpeedByAltitude { get; init; }
        public double OptimalCruiseAltitudeMeters { get; init; }
        public double OptimalCruiseSpeedMetersPerSecond { get; init; }
        public double OverallReliability { get; init; }
        public PropulsionInstallationReport PropulsionInstallation { get; init; }
        /// <summary>
        /// GetPassengerCapacity reads this in kilograms, so it drives PassengerCapacity.
        /// </summary>
        public Mass PayloadCapacity { get; init; }
        /// <summary>
        /// Uses a fixed 250 kg per passenger. For example, a payload of 2,100 kg gives 8.4, which
        /// floors to 8 passengers.
        /// </summary>
        public int PassengerCapacity => GetPassengerCapacity(250);
        public ProductionBreakdown ProductionManDaysBreakdown { get; init; }
        public double RangeKilometers { get; init; }
        public double TotalDragAreaSquareMeters { get; init; }
        /// <summary>
        /// Derived from man-days alone, so it does not depend on TotalProductionCost.
        /// </summary>
        public double TotalLaborCost => Balance.ProductionEconomyBalance.CalculateLaborCost(TotalProductionManDays);
        public double TotalProductionCost { get; init; }
        public double TotalProductionManDays { get; init; }
        public Mass TotalWeight { get; init; }

        /// <summary>
        /// Parameters are named like the properties they fill. Trailing optional values default to
        /// 0 or null. Init-only properties not listed here, such as the cruise thrust, fuel-burn
        /// split, engine drag, landing gear and life hours, stay at their defaults unless an
        /// initializer sets them.
        /// </summary>
        public AircraftPerformanceReport(IReadOnlyList<AircraftPerformancePoint> MaxSpeedByAltitude, double RangeKilometers, Mass PayloadCapacity, double TotalProductionCost, double TotalProductionManDays, double OverallReliability, Mass TotalWeight, double MaximumTakeoffWeightKilograms = 0, double AircraftWeightWithFuelKilograms = 0, double EmptyAircraftWeightKilograms = 0, double AircraftLengthMeters = 0, double AircraftFrontalAreaSquareMeters = 0, double TotalDragAreaSquareMeters = 0, double OptimalCruiseSpeedMetersPerSecond = 0, double OptimalCruiseAltitudeMeters = 0, double AverageCruiseFuelBurnKilogramsPerHour = 0, double FullFuelCruiseBurnKilogramsPerHour = 0, double EmptyFuelCruiseBurnKilogramsPerHour = 0, ProductionBreakdown CostBreakdown = null, ProductionBreakdown ProductionManDaysBreakdown = null, double AirframeProductionCost = 0, double AirframeProductionManDays = 0, double EnginesProductionCost = 0, double EnginesProductionManDays = 0)
        {
            this.MaxSpeedByAltitude = MaxSpeedByAltitude;
            this.RangeKilometers = RangeKilometers;
            this.PayloadCapacity = PayloadCapacity;
            this.TotalProductionCost = TotalProductionCost;
            this.TotalProductionManDays = TotalProductionManDays;
            this.OverallReliability = OverallReliability;
            this.TotalWeight = TotalWeight;
            // A default of zero is stored as is, so a reader cannot tell an omitted optional value
            // from a real zero.
            this.MaximumTakeoffWeightKilograms = MaximumTakeoffWeightKilograms;
            this.AircraftWeightWithFuelKilograms = AircraftWeightWithFuelKilograms;
            this.EmptyAircraftWeightKilograms = EmptyAircraftWeightKilograms;
            this.AircraftLengthMeters = AircraftLengthMeters;
            this.AircraftFrontalAreaSquareMeters = AircraftFrontalAreaSquareMeters;
            this.TotalDragAreaSquareMeters = TotalDragAreaSquareMeters;
            this.OptimalCruiseSpeedMetersPerSecond = OptimalCruiseSpeedMetersPerSecond;
            this.OptimalCruiseAltitudeMeters = OptimalCruiseAltitudeMeters;
            this.AverageCruiseFuelBurnKilogramsPerHour = AverageCruiseFuelBurnKilogramsPerHour;
            this.FullFuelCruiseBurnKilogramsPerHour = FullFuelCruiseBurnKilogramsPerHour;
            this.EmptyFuelCruiseBurnKilogramsPerHour = EmptyFuelCruiseBurnKilogramsPerHour;
            // Both breakdowns are null when the caller omits them, so code that reads them must
            // handle null.
            this.CostBreakdown = CostBreakdown;
            this.ProductionManDaysBreakdown = ProductionManDaysBreakdown;
            this.AirframeProductionCost = AirframeProductionCost;
            this.AirframeProductionManDays = AirframeProductionManDays;
            this.EnginesProductionCost = EnginesProductionCost;
            this.EnginesProductionManDays = EnginesProductionManDays;
        }

        public int GetPassengerCapacity(double kilogramsPerPassenger)
        {
            // Rejects NaN, infinity, zero and negative inputs before the division below. Without
            // this check, zero would divide to infinity or NaN before the integer cast.
            if (double.IsNaN(kilogramsPerPassenger) || double.IsInfinity(kilogramsPerPassenger) || kilogramsPerPassenger <= 0) { throw new ArgumentOutOfRangeException(nameof(kilogramsPerPassenger), "Kilograms per passenger must be finite and greater than zero."); }
            // Negative payload is clamped to zero, so the result is never negative, and Floor
            // drops any partial passenger. For example, 1,990 kg at 80 kg each gives 24.875, which
            // becomes 24.
            return (int)Math.Floor(Math.Max(0, PayloadCapacity.Kilograms) / kilogramsPerPassenger);
        }

        /// <summary>
        /// Returns the same 24 values in the same order as the constructor, so positional
        /// deconstruction needs all 24 targets. Computed properties and init-only extras are not
        /// returned.
        /// </summary>
        public void Deconstruct(out IReadOnlyList<AircraftPerformancePoint> MaxSpeedByAltitude, out double RangeKilometers, out Mass PayloadCapacity, out double TotalProductionCost, out double TotalProductionManDays, out double OverallReliability, out Mass TotalWeight, out double MaximumTakeoffWeightKilograms, out double AircraftWeightWithFuelKilograms, out double EmptyAircraftWeightKilograms, out double AircraftLengthMeters, out double AircraftFrontalAreaSquareMeters, out double TotalDragAreaSquareMeters, out double OptimalCruiseSpeedMetersPerSecond, out double OptimalCruiseAltitudeMeters, out double AverageCruiseFuelBurnKilogramsPerHour, out double FullFuelCruiseBurnKilogramsPerHour, out double EmptyFuelCruiseBurnKilogramsPerHour, out ProductionBreakdown CostBreakdown, out ProductionBreakdown ProductionManDaysBreakdown, out double AirframeProductionCost, out double AirframeProductionManDays, out double EnginesProductionCost, out double EnginesProductionManDays)
        {
            MaxSpeedByAltitude = this.MaxSpeedByAltitude;
            RangeKilometers = this.RangeKilometers;
            PayloadCapacity = this.PayloadCapacity;
            TotalProductionCost = this.TotalProductionCost;
            TotalProductionManDays = this.TotalProductionManDays;
            OverallReliability = this.OverallReliability;
            TotalWeight = this.TotalWeight;
            MaximumTakeoffWeightKilograms = this.MaximumTakeoffWeightKilograms;
            AircraftWeightWithFuelKilograms = this.AircraftWeightWithFuelKilograms;
            EmptyAircraftWeightKilograms = this.EmptyAircraftWeightKilograms;
            AircraftLengthMeters = this.AircraftLengthMeters;
            AircraftFrontalAreaSquareMeters = this.AircraftFrontalAreaSquareMeters;
            TotalDragAreaSquareMeters = this.TotalDragAreaSquareMeters;
            OptimalCruiseSpeedMetersPerSecond = this.OptimalCruiseSpeedMetersPerSecond;
            OptimalCruiseAltitudeMeters = this.OptimalCruiseAltitudeMeters;
            AverageCruiseFuelBurnKilogramsPerHour = this.AverageCruiseFuelBurnKilogramsPerHour;
            FullFuelCruiseBurnKilogramsPerHour = this.FullFuelCruiseBurnKilogramsPerHour;
            EmptyFuelCruiseBurnKilogramsPerHour = this.EmptyFuelCruiseBurnKilogramsPerHour;
            // These are the stored references, so a caller that receives them shares the same
            // breakdown objects as the report.
            CostBreakdown = this.CostBreakdown;
            ProductionManDaysBreakdown = this.ProductionManDaysBreakdown;
            AirframeProductionCost = this.AirframeProductionCost;
            AirframeProductionManDays = this.AirframeProductionManDays;
            EnginesProductionCost = this.EnginesProductionCost;
            EnginesProductionManDays = this.EnginesProductionManDays;
        }
    }
}
