/*
 * Checks one aircraft against a contract's requirements and returns a report that lists every
 * unmet requirement as a readable message. Evaluate validates the contract, then runs one check
 * for each requirement that has a value. Each failing check appends a message, so the report has
 * no reasons when every check passes. Optional injected providers supply the qualification year,
 * company quality level, maintenance offer and fuel price; when a provider is null, a static
 * default is used instead. Messages format numbers with one shared culture, and speeds at an
 * altitude are read from, or interpolated between, the performance samples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Math;

namespace GalviVo.Core.Contracts
{
    public sealed class ContractEvaluator : IContractEvaluator
    {
        /// <summary>
        /// Built once and shared by both format helpers, so every message uses the same separators
        /// whatever the thread culture is.
        /// </summary>
        private static readonly CultureInfo UiNumberCulture = CreateUiNumberCulture();
        private readonly Func<int> _qualificationYearProvider;
        private readonly Func<int> _companyQualityLevelProvider;
        private readonly Func<Aircraft.Aircraft, double> _fuelPriceProvider;
        private readonly Func<Aircraft.Aircraft, ContractRequirements, double, ServiceOfferSnapshot> _maintenanceOfferProvider;

        /// <summary>
        /// Every provider may be null, and a null provider means the static default is used.
        /// Providers are called during each Evaluate, not here, so their values are read fresh on
        /// every evaluation.
        /// </summary>
        public ContractEvaluator(
            Func<int> qualificationYearProvider = null,
            Func<int> companyQualityLevelProvider = null,
            Func<Aircraft.Aircraft, ContractRequirements, double, ServiceOfferSnapshot> maintenanceOfferProvider = null,
            Func<Aircraft.Aircraft, double> fuelPriceProvider = null)
        {
            _qualificationYearProvider = qualificationYearProvider;
            _companyQualityLevelProvider = companyQualityLevelProvider;
            _maintenanceOfferProvider = maintenanceOfferProvider;
            _fuelPriceProvider = fuelPriceProvider;
        }

        public ContractEvaluationReport Evaluate(Contract contract, Aircraft.Aircraft aircraft)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));
            if (aircraft == null)
                throw new ArgumentNullException(nameof(aircraft));

            // Validate runs before any requirement is read.
            contract.Validate();
            var requirements = contract.Requirements;
            var unmetReasons = new List<string>();

            if (requirements.RequiredCategory.HasValue)
            {
                var category = requirements.RequiredCategory.Value;
                // Without a year provider the plain category profile is used; with one, the
                // profile for that year is looked up instead.
                var profile = _qualificationYearProvider == null
                    ? AircraftCategoryCatalog.GetProfile(category)
                    : AircraftCategoryCatalog.GetProfileForYear(category, _qualificationYearProvider(), 0);
                var compliance = new CategoryComplianceEvaluator().Evaluate(aircraft, profile);
                // A failed category check adds one summary line, then one "Category:" line for
                // each unmet item the compliance evaluator returned.
                if (!compliance.IsCompliant)
                {
                    unmetReasons.Add($"Aircraft does not qualify for requested category '{profile.DisplayName}'.");
                    for (var i = 0; i < compliance.UnmetRequirements.Count; i++)
                    {
                        unmetReasons.Add($"Category: {compliance.UnmetRequirements[i]}");
                    }
                }
            }

            if (requirements.MinimumReliability.HasValue)
            {
                var minReliability = requirements.MinimumReliability.Value;
                // Reliability is compared after the company bonus is applied, with quality level 0
                // when no provider is set.
                var evaluatedReliability = HeadquartersBalance.ApplyCompanyReliabilityBonus(
                    aircraft.Performance.OverallReliability,
                    _companyQualityLevelProvider?.Invoke() ?? 0);
                // Minimum checks add 1e-9 before comparing, so a value just under the limit
                // through rounding still passes. For example, 0.8999999999995 against 0.9 becomes
                // 0.9000000000005 and is not reported.
                if (evaluatedReliability + 1e-9d < minReliability)
                    unmetReasons.Add($"Reliability {FormatUiNumber(evaluatedReliability, "0.000")} < {FormatUiNumber(minReliability, "0.000")}");
            }

            if (requirements.MaximumTotalWeightKilograms.HasValue)
            {
                var maxWeight = requirements.MaximumTotalWeightKilograms.Value;
                var actualWeight = aircraft.Performance.TotalWeight.Kilograms;
                // Maximum checks subtract the same tolerance, so a weight over the limit by less
                // than 1e-9 kg passes.
                if (actualWeight - 1e-9d > maxWeight)
                    unmetReasons.Add($"Weight {FormatUiNumber(actualWeight, "0.0")} kg > {FormatUiNumber(maxWeight, "0.0")} kg");
            }

            if (requirements.MinimumRangeKilometers.HasValue)
            {
                var minRange = requirements.MinimumRangeKilometers.Value;
                // The certified range from the navigation equipment policy is compared, not the
                // raw performance range.
                var certifiedRange = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(
                    aircraft.TypeDefinition.NavigationEquipment,
                    aircraft.Performance.RangeKilometers);
                if (certifiedRange + 1e-9d < minRange)
                    unmetReasons.Add($"Range {FormatUiNumber(certifiedRange, "0.0")} km < {FormatUiNumber(minRange, "0.0")} km");
            }

            if (requirements.MinimumSpeed.HasValue)
            {
                var speedRequirement = requirements.MinimumSpeed.Value;
                // A missing sample at the required altitude is reported as its own failure rather
                // than treated as speed 0.
                if (!TryGetSpeedAtAltitude(aircraft.Performance, speedRequirement.AltitudeMeters, out var actualSpeed))
                {
                    unmetReasons.Add($"No speed sample available at {FormatUiNumber(speedRequirement.AltitudeMeters, "0")} m.");
                }
                else if (actualSpeed + 1e-9d < speedRequirement.MinimumSpeedMetersPerSecond)
                {
                    // Speeds are stored in m/s and shown in km/h by multiplying by 3.6, so 50 m/s
                    // prints as "180,0 km/h".
                    unmetReasons.Add(
                        $"Speed @{FormatUiNumber(speedRequirement.AltitudeMeters, "0")}m {FormatUiNumber(actualSpeed * 3.6, "0.0")} km/h < {FormatUiNumber(speedRequirement.MinimumSpeedMetersPerSecond * 3.6, "0.0")} km/h");
                }
            }

            if (requirements.MinimumPayloadKilograms.HasValue)
            {
                var minPayload = requirements.MinimumPayloadKilograms.Value;
                var actualPayload = aircraft.Performance.PayloadCapacity.Kilograms;
                if (actualPayload + 1e-9d < minPayload)
                    unmetReasons.Add($"Payload {FormatUiNumber(actualPayload, "0.0")} kg < {FormatUiNumber(minPayload, "0.0")} kg");
            }

            if (requirements.MinimumManeuverability.HasValue)
            {
                var minManeuverability = requirements.MinimumManeuverability.Value;
                var actualManeuverability = aircraft.Airframe.Performance.Maneuverability;
                if (actualManeuverability + 1e-9d < minManeuverability)
                    unmetReasons.Add($"Maneuverability {FormatUiNumber(actualManeuverability, "0.0")} < {FormatUiNumber(minManeuverability, "0.0")}");
            }

            if (requirements.MinimumCrew.HasValue)
            {
                var minCrew = requirements.MinimumCrew.Value;
                var actualCrew = aircraft.Airframe.Parameters.CrewCount;
                // Crew counts are integers, so they are compared directly with no tolerance.
                if (actualCrew < minCrew)
                    unmetReasons.Add($"Crew {FormatUiInteger(actualCrew)} < {FormatUiInteger(minCrew)}");
            }

            if (requirements.MaximumRequiredRunwayLengthMeters.HasValue)
            {
                var maxRunwayLength = requirements.MaximumRequiredRunwayLengthMeters.Value;
                // The runway length comes from the airframe's runway type through a fixed table,
                // not from a measured length.
                var actualRunwayLength = ResolveRunwayLengthMeters(aircraft.Airframe.Parameters.RunwayType);
                if (actualRunwayLength - 1e-9d > maxRunwayLength)
                    unmetReasons.Add($"Runway {FormatUiNumber(actualRunwayLength, "0.0")} m > {FormatUiNumber(maxRunwayLength, "0.0")} m");
            }

            if (requirements.MaximumFuelConsumptionKilogramsPerHour.HasValue)
            {
                var maxFuelBurn = requirements.MaximumFuelConsumptionKilogramsPerHour.Value;
                var actualFuelBurn = aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour;
                if (actualFuelBurn - 1e-9d > maxFuelBurn)
                    unmetReasons.Add($"Fuel burn {FormatUiNumber(actualFuelBurn, "0.0")} kg/h > {FormatUiNumber(maxFuelBurn, "0.0")} kg/h");
            }

            // The lifecycle and cost checks run only when the requirements set a lifecycle model
            // version above 0. Reliability is recomputed here the same way as above, which calls
            // the quality provider again.
            if (requirements.LifecycleModelVersion > 0)
            {
                var evaluatedReliability = HeadquartersBalance.ApplyCompanyReliabilityBonus(
                    aircraft.Performance.OverallReliability,
                    _companyQualityLevelProvider?.Invoke() ?? 0);
                var expectedLifeHours = LifecycleCalculator.CalculateExpectedLifeHours(
                    aircraft.FamilyDefinition.Category,
                    evaluatedReliability,
                    aircraft.TypeDefinition.ServiceIntervalHours,
                    aircraft.TypeDefinition.ConstructionDurabilityLevel);
                if (expectedLifeHours + 1e-9d < requirements.MinimumExpectedLifeHours)
                    unmetReasons.Add("Expected life is below contractual minimum.");
                // The service interval is compared exactly, with no tolerance.
                if (aircraft.TypeDefinition.ServiceIntervalHours < requirements.MinimumServiceIntervalHours)
                    unmetReasons.Add("Service interval is below contractual minimum.");

                // An injected maintenance offer is used when the provider returns one; otherwise
                // the calculator's default contract offer is built from the same inputs.
                var maintenanceOffer = _maintenanceOfferProvider?.Invoke(
                        aircraft,
                        requirements,
                        evaluatedReliability)
                    ?? LifecycleCostCalculator.CreateContractServiceOffer(
                        aircraft,
                        requirements,
                        evaluatedReliability);
                // The hours used for the quote combine the contractual minimum life and the
                // computed expected life through ExpectedOperatingLifeHours.
                var quote = LifecycleCostCalculator.Calculate(
                    LifecycleCostCalculator.ExpectedOperatingLifeHours(
                        requirements.MinimumExpectedLifeHours,
                        expectedLifeHours),
                    contract.UnitPrice,
                    aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
                    _fuelPriceProvider?.Invoke(aircraft) ?? LifecycleCostCalculator.FuelPricePerKilogram(aircraft),
                    maintenanceOffer,
                    requirements.UtilizationHoursPerMonth);
                // The budget check applies only under a pricing model version above 0 or a
                // whole-life-cost procurement preference. In every other case, operating cost
                // never adds a reason.
                if ((requirements.PricingModelVersion > 0
                     || requirements.ProcurementPreference == ProcurementPreference.WholeLifeCost)
                    && quote.OperationCostsPerHour > requirements.MaximumOperationCostPerHour + 1e-9d)
                {
                    unmetReasons.Add("Operational costs exceed customer budget.");
                }
            }

            // Reasons keep the order of the checks above.
            return new ContractEvaluationReport(unmetReasons);
        }

        private static CultureInfo CreateUiNumberCulture()
        {
            // InvariantCulture is read-only, so it is cloned before its number format is changed.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSizes = new[] { 3 };
            return culture;
        }

        private static string FormatUiNumber(double value, string format)
        {
            // Prefixing "#,##" adds digit grouping to the given format. For example, "0.0" becomes
            // "#,##0.0", and 12345.67 prints as "12 345,7".
            return value.ToString($"#,##{format}", UiNumberCulture);
        }

        private static string FormatUiInteger(int value)
        {
            // The integer form of the same pattern prints 1500 as "1 500".
            return value.ToString("#,##0", UiNumberCulture);
        }

        private static bool TryGetSpeedAtAltitude(
            AircraftPerformanceReport performance,
            double altitudeMeters,
            out double speedMetersPerSecond)
        {
            // Samples are sorted by altitude, so the first and last bound the covered range and
            // each adjacent pair brackets one interval.
            var points = performance.MaxSpeedByAltitude
                .OrderBy(point => point.AltitudeMeters)
                .ToArray();
            if (points.Length == 0)
            {
                speedMetersPerSecond = 0;
                return false;
            }

            for (var i = 0; i < points.Length; i++)
            {
                var point = points[i];
                // An altitude within 0.001 m of a sample returns that sample's speed without
                // interpolation.
                if (Numeric.AlmostEqual(point.AltitudeMeters, altitudeMeters, 0.001d))
                {
                    speedMetersPerSecond = point.MaxSpeedMetersPerSecond;
                    return true;
                }
            }

            // Outside the sampled range there is no extrapolation, and the caller reports that no
            // sample is available.
            if (altitudeMeters < points[0].AltitudeMeters || altitudeMeters > points[points.Length - 1].AltitudeMeters)
            {
                speedMetersPerSecond = 0;
                return false;
            }

            for (var i = 1; i < points.Length; i++)
            {
                var lower = points[i - 1];
                var upper = points[i];
                if (altitudeMeters < lower.AltitudeMeters || altitudeMeters > upper.AltitudeMeters)
                    continue;

                var delta = upper.AltitudeMeters - lower.AltitudeMeters;
                // A pair with equal altitudes is skipped, because the interpolation would divide
                // by zero.
                if (delta <= 1e-9d)
                    continue;

                // This is linear interpolation between the bracketing samples. With 100 m/s at
                // 1000 m and 140 m/s at 3000 m, an altitude of 2000 m gives a factor of 0.5 and a
                // speed of 120 m/s.
                var factor = (altitudeMeters - lower.AltitudeMeters) / delta;
                speedMetersPerSecond = lower.MaxSpeedMetersPerSecond
                    + (upper.MaxSpeedMetersPerSecond - lower.MaxSpeedMetersPerSecond) * factor;
                return true;
            }

            // Reached only when no pair produced an interpolated speed, and handled like a missing
            // sample.
            speedMetersPerSecond = 0;
            return false;
        }

        private static double ResolveRunwayLengthMeters(RunwayType runwayType)
        {
            switch (runwayType)
            {
                case RunwayType.Short:
                    return 500;
                case RunwayType.Medium:
                    return 1000;
                case RunwayType.Long:
                    return 2000;
                // Runway types not listed here get the medium length of 1000 m.
                default:
                    return 1000;
            }
        }
    }
}
