/*
 * Builds each month's batch of aircraft contracts from one seeded Random, so the sequence of draws
 * fixes every generated value for a given seed. GenerateMonthlyContracts rebuilds a shuffled
 * category rotation for the month, then for each contract picks a demand band, a category, a
 * quantity and a random subset of requirements, fills unpicked performance minimums from the
 * category profile, and prices the result through ContractPricingCalculator. The sequence number,
 * the band counters and the rotation persist between calls, so ids and the small-order share carry
 * across months. Optional campaign modifiers decide which categories can appear, how often, and
 * whether a fuel-consumption requirement can be drawn.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Campaign;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Fleet;
using GalviVo.Core.Math;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Contracts
{
    public sealed class ContractGenerator : IContractGenerator
    {
        /// <summary>
        /// Base pool of seven requirement types; each contract shuffles a copy and keeps a
        /// random-length prefix, so it gets a non-empty subset of distinct types.
        /// </summary>
        private static readonly RequirementType[] RequirementTypesTemplate =
        {
            RequirementType.Reliability,
            RequirementType.MaximumWeight,
            RequirementType.Range,
            RequirementType.Speed,
            RequirementType.Payload,
            RequirementType.Maneuverability,
            RequirementType.Crew
        };

        // Used when the campaign has unlocked the fuel consumption contract parameter.
        private static readonly RequirementType[] RequirementTypesWithFuelConsumptionTemplate =
        {
            RequirementType.Reliability,
            RequirementType.MaximumWeight,
            RequirementType.Range,
            RequirementType.Speed,
            RequirementType.Payload,
            RequirementType.Maneuverability,
            RequirementType.Crew,
            RequirementType.FuelConsumption
        };

        /// <summary>
        /// Every random choice in this class draws from this one instance, so adding, removing or
        /// reordering a draw shifts every value that follows it for the same seed.
        /// </summary>
        private readonly Random _random;
        private readonly ContractGeneratorOptions _options;
        private readonly IHistoricalCampaignContractModifierSource _campaignModifierSource;
        /// <summary>
        /// When set, this supplies both the contract date and the generation year, and the month
        /// index passed in is then ignored for both.
        /// </summary>
        private readonly Func<SimulationDate> _currentDateProvider;
        private readonly ContractPricingCalculator _pricingCalculator;
        /// <summary>
        /// Holds each eligible category once per pool copy in shuffled order; NextCategory consumes
        /// it front to back and rebuilds it when it runs out.
        /// </summary>
        private readonly List<AircraftCategory> _categoryRotation = new List<AircraftCategory>();
        /// <summary>
        /// Never reset, so contract ids keep counting across months; after twelve contracts, the
        /// first one in month 3 is "ctr.0003.0012".
        /// </summary>
        private int _sequence;
        private int _categoryRotationIndex;
        /// <summary>
        /// Together with _smallOrderCount, this drives NextDemandBand's proportional pick; neither
        /// is reset per month, so the small-order share holds over the whole run.
        /// </summary>
        private int _generatedOrderCount;
        private int _smallOrderCount;
        /// <summary>
        /// GenerateRequirements and NextCategory read the year from this field rather than from a
        /// parameter, so it must be set before they run.
        /// </summary>
        private int _lastGeneratedMonthIndex;

        /// <summary>
        /// Without arguments the generator uses the fixed default seed and default options, so two
        /// such instances produce identical contract sequences.
        /// </summary>
        public ContractGenerator(
            int seed = 6003901,
            ContractGeneratorOptions options = null,
            IHistoricalCampaignContractModifierSource campaignModifierSource = null,
            Func<SimulationDate> currentDateProvider = null,
            Func<double> reputationPriceMultiplierProvider = null)
        {
            _random = new Random(seed);
            _options = options ?? new ContractGeneratorOptions();
            _campaignModifierSource = campaignModifierSource;
            _currentDateProvider = currentDateProvider;
            // The calculator receives the same modifier source, so campaign modifiers affect
            // pricing as well as category and requirement selection.
            _pricingCalculator = new ContractPricingCalculator(_campaignModifierSource, reputationPriceMultiplierProvider);

            // Options are validated only after any null has been replaced by defaults, and before
            // the first rotation build reads them.
            _options.Validate();
            _lastGeneratedMonthIndex = 0;
            // Can throw InvalidOperationException at construction if no category is eligible in
            // the starting year.
            ResetCategoryRotation(_lastGeneratedMonthIndex);
        }

        /// <summary>
        /// Returns between MinContractsPerMonth and MaxContractsPerMonth contracts, both bounds
        /// included, stamped with monthIndex; each contract advances _sequence and the demand-band
        /// counters.
        /// </summary>
        public IReadOnlyList<Contract> GenerateMonthlyContracts(int monthIndex)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be greater than or equal to zero.");
            }

            // Stored first because ResetCategoryRotation, NextCategory and GenerateRequirements
            // all derive the year from this field.
            _lastGeneratedMonthIndex = monthIndex;

            // Rebuilding at the start of every month drops any unused tail of the previous
            // rotation and re-checks eligibility against the new year and the current modifiers.
            ResetCategoryRotation(monthIndex);

            int count = NextInclusive(
                _options.MinContractsPerMonth,
                _options.MaxContractsPerMonth);

            var contracts = new List<Contract>(count);

            for (int i = 0; i < count; i++)
            {
                // Draws happen in a fixed order: band, category, quantity, then requirements, so
                // the band influences both the quantity and every sampled requirement value.
                OrderDemandBand band = NextDemandBand();
                AircraftCategory category = NextCategory();
                int quantityUnits = GenerateQuantityUnits(band);
                ContractRequirements requirements = GenerateRequirements(category, band);
                SimulationDate currentDate = _currentDateProvider == null
                    ? SimulationDate.GalviVoStart.AddMonths(monthIndex)
                    : _currentDateProvider();
                // When BalancedPriorityShare is zero or less, the short-circuit skips the
                // NextDouble call entirely, so the share setting also changes which random values
                // later contracts receive.
                OperationalCostPriority generatedPriority = _options.BalancedPriorityShare > 0d &&
                                                            _random.NextDouble() < _options.BalancedPriorityShare
                    ? OperationalCostPriority.Balanced
                    : ContractPricingBalance.Priority(requirements.ProcurementPreference);
                // The economic snapshot is attached before quoting, so CalculateQuote receives
                // requirements that already carry it.
                requirements = requirements.WithEconomics(_pricingCalculator.CreateEconomicSnapshot(
                    requirements,
                    currentDate,
                    quantityUnits,
                    generatedPriority));
                ContractPricingQuote quote = _pricingCalculator.CalculateQuote(requirements, quantityUnits);

                // Arguments are evaluated left to right, so the company-name draws come before the
                // deadline draw; "0000" pads to four digits but prints longer numbers in full.
                var contract = new Contract(
                    id: string.Format("ctr.{0:0000}.{1:0000}", monthIndex, _sequence),
                    companyName: GenerateCompanyName(),
                    quantityUnits: quantityUnits,
                    deadlineMonths: NextInclusive(
                        _options.MinDeadlineMonths,
                        _options.MaxDeadlineMonths),
                    requirements: requirements,
                    createdMonthIndex: monthIndex,
                    unitPrice: quote.UnitPrice,
                    estimatedMinimumUnitCost: quote.EstimatedMinimumUnitCost,
                    appliedMarkup: quote.AppliedMarkup);

                contracts.Add(contract);
                _sequence++;
            }

            return contracts;
        }

        private ContractRequirements GenerateRequirements(AircraftCategory category, OrderDemandBand demandBand)
        {
            // The year is read from _lastGeneratedMonthIndex, so this method relies on
            // GenerateMonthlyContracts having set it first.
            int generationYear = ResolveGenerationYear(_lastGeneratedMonthIndex);
            AircraftCategoryProfile categoryProfile = AircraftCategoryCatalog.GetProfileForYear(
                category,
                generationYear,
                playerYearOffset: 0);

            // A fresh copy is shuffled on every call, and the fuel-consumption unlock is
            // re-checked each time, so a modifier change takes effect from the next contract.
            RequirementType[] requirementTypes = CreateRequirementTypePool(IsFuelConsumptionRequirementUnlocked());
            Shuffle(requirementTypes);

            // Taking the first count entries of the shuffled pool gives between one and all types;
            // with seven types and count 3, three distinct requirements are set and the rest stay
            // null.
            int count = NextInclusive(1, requirementTypes.Length);

            double? minimumReliability = null;
            double? maximumTotalWeightKilograms = null;
            double? minimumRangeKilometers = null;
            ContractSpeedRequirement? minimumSpeed = null;
            double? minimumPayloadKilograms = null;
            double? minimumManeuverability = null;
            int? minimumCrew = null;
            // The runway limit is drawn for every contract, before the loop, whichever requirement
            // types end up selected.
            double? maximumRequiredRunwayLengthMeters = ContractBalance.ResolveRequiredRunwayLengthMeters(
                category,
                _random.NextDouble());
            double? maximumFuelConsumptionKilogramsPerHour = null;

            for (int i = 0; i < count; i++)
            {
                switch (requirementTypes[i])
                {
                    case RequirementType.Reliability:
                    {
                        // Reliability bounds come from the options, scaled by generation year, not
                        // from the category profile.
                        double minReliability = TypeRequirementBalance.ScaleMinimumReliability(
                            _options.MinReliability,
                            generationYear,
                            0);
                        double maxReliability = TypeRequirementBalance.ScaleMaximumReliability(
                            _options.MaxReliability,
                            generationYear,
                            0);
                        double reliabilityValue = SampleBandValue(minReliability, maxReliability, demandBand);
                        minimumReliability = Round(reliabilityValue, 3);
                        break;
                    }
                    case RequirementType.MaximumWeight:
                    {
                        double weightValue = SampleBandValue(
                            categoryProfile.MinMaximumWeightKilograms,
                            categoryProfile.MaxMaximumWeightKilograms,
                            demandBand);
                        maximumTotalWeightKilograms = Round(weightValue, 1);
                        break;
                    }
                    case RequirementType.Range:
                    {
                        (double minValue, double maxValue) = ResolveBoundedRange(
                            categoryProfile.MinRequiredRangeKilometers,
                            categoryProfile.MaxRequiredRangeKilometers,
                            _options.MinRangeKilometers,
                            _options.MaxRangeKilometers);
                        double rangeValue = SampleBandValue(minValue, maxValue, demandBand);
                        // Flooring at 1.0 before rounding keeps the stored range at least 1.0 km
                        // even if the profile or options allow zero or less.
                        minimumRangeKilometers = Round(System.Math.Max(1.0, rangeValue), 1);
                        break;
                    }
                    case RequirementType.Speed:
                    {
                        // The altitude is chosen before speed is sampled, so the options list must
                        // be non-empty; speed options are in m/s and are multiplied by 3.6 to
                        // compare with the profile's km/h bounds.
                        double minAltitude = _options.SpeedRequirementAltitudesMeters[
                            _random.Next(_options.SpeedRequirementAltitudesMeters.Count)];
                        (double minValueKilometersPerHour, double maxValueKilometersPerHour) = ResolveBoundedRange(
                            categoryProfile.MinRequiredSpeedKilometersPerHour,
                            categoryProfile.MaxRequiredSpeedKilometersPerHour,
                            _options.MinSpeedMetersPerSecond * 3.6,
                            _options.MaxSpeedMetersPerSecond * 3.6);
                        double speedKilometersPerHour = SampleBandValue(
                            minValueKilometersPerHour,
                            maxValueKilometersPerHour,
                            demandBand);
                        // Converted back to m/s for storage; for example, profile bounds of
                        // 300–600 km/h inside options of 180–720 km/h give 300–600, and a sample
                        // of 450 km/h becomes 125.0 m/s.
                        double speedMetersPerSecond = Round(speedKilometersPerHour / 3.6, 1);
                        minimumSpeed = new ContractSpeedRequirement(
                            minAltitude,
                            speedMetersPerSecond);
                        break;
                    }
                    case RequirementType.Payload:
                    {
                        (double minValue, double maxValue) = ResolveBoundedRange(
                            categoryProfile.MinRequiredPayloadKilograms,
                            categoryProfile.MaxRequiredPayloadKilograms,
                            _options.MinPayloadKilograms,
                            _options.MaxPayloadKilograms);
                        double payloadValue = SampleBandValue(minValue, maxValue, demandBand);
                        // Negative payload samples are raised to zero before rounding.
                        minimumPayloadKilograms = Round(System.Math.Max(0.0, payloadValue), 1);
                        break;
                    }
                    case RequirementType.Maneuverability:
                    {
                        double maneuverabilityValue = SampleBandValue(
                            categoryProfile.MinRequiredManeuverability,
                            categoryProfile.MaxRequiredManeuverability,
                            demandBand);
                        // Maneuverability is held on a 0–100 scale regardless of the profile
                        // bounds.
                        minimumManeuverability = Round(
                            Numeric.Clamp(maneuverabilityValue, 0.0, 100.0),
                            1);
                        break;
                    }
                    case RequirementType.Crew:
                    {
                        (int minValue, int maxValue) = ResolveBoundedRange(
                            categoryProfile.MinCrew,
                            categoryProfile.MaxCrew,
                            _options.MinCrew,
                            _options.MaxCrew);
                        // Crew is sampled as a whole number within the profile range narrowed by
                        // the options.
                        minimumCrew = SampleBandInt(minValue, maxValue, demandBand);
                        break;
                    }
                    case RequirementType.FuelConsumption:
                    {
                        (double minValue, double maxValue) = ContractBalance.ResolveFuelConsumptionRequirementRangeKilogramsPerHour(category);
                        // The fuel-consumption range comes from the balance table per category and
                        // is not narrowed by any option.
                        maximumFuelConsumptionKilogramsPerHour = Round(SampleBandValue(minValue, maxValue, demandBand), 1);
                        break;
                    }
                    default:
                        // Both templates have a case for every value, so this fires only if a type
                        // is added to a template without a matching case.
                        throw new InvalidOperationException(string.Format("Unsupported requirement type '{0}'.", requirementTypes[i]));
                }
            }

            // Initializer expressions run in order, so the service-interval, support-months and
            // procurement-preference draws happen in that sequence after the requirement loop.
            ContractRequirements requirements = new ContractRequirements
            {
                RequiredCategory = category,
                LifecycleModelVersion = 2,
                MaintenanceModelVersion = 2,
                MinimumExpectedLifeHours = LifecycleContractPolicy.RequiredLife(category),
                MaximumServiceIntervalHours = LifecycleBalance.ServiceIntervalsHours[_random.Next(
                    LifecycleBalance.ServiceIntervalsHours.Count)],
                MinimumSupportMonths = LifecycleContractPolicy.SupportOptionsMonths[_random.Next(
                    LifecycleContractPolicy.SupportOptionsMonths.Count)],
                OperatingProfileId = LifecycleContractPolicy.Profile(category).Id,
                UtilizationHoursPerMonth = LifecycleContractPolicy.Profile(category).UtilizationHoursPerMonth,
                AverageFlightHours = LifecycleContractPolicy.Profile(category).AverageFlightHours,
                ProcurementPreference = _random.NextDouble() < LifecycleContractPolicy.PurchasePriceShare
                    ? ProcurementPreference.PurchasePrice
                    : ProcurementPreference.WholeLifeCost,
                MaximumOperatingCostPerUnit = 1.0,
                MinimumReliability = minimumReliability,
                MaximumTotalWeightKilograms = maximumTotalWeightKilograms,
                MinimumRangeKilometers = minimumRangeKilometers,
                MinimumSpeed = minimumSpeed,
                MinimumPayloadKilograms = minimumPayloadKilograms,
                MinimumManeuverability = minimumManeuverability,
                MinimumCrew = minimumCrew,
                MaximumRequiredRunwayLengthMeters = maximumRequiredRunwayLengthMeters,
                MaximumFuelConsumptionKilogramsPerHour = maximumFuelConsumptionKilogramsPerHour
            };

            // Performance limits left null by the subset draw are filled here with the category's
            // minimums, so only reliability, weight and fuel consumption can stay unset.
            return ApplyCategoryMinimumFallbacks(requirements, categoryProfile);
        }

        /// <summary>
        /// Builds a new instance that copies every field and substitutes profile minimums for null
        /// range, speed, payload, maneuverability and crew; a property added to
        /// ContractRequirements but not listed here would be dropped. Fallback values are taken as
        /// they are, without rounding or option bounds.
        /// </summary>
        private static ContractRequirements ApplyCategoryMinimumFallbacks(
            ContractRequirements requirements,
            AircraftCategoryProfile categoryProfile)
        {
            return new ContractRequirements
            {
                EconomicSnapshot = requirements.EconomicSnapshot,
                RequiredCategory = requirements.RequiredCategory,
                LifecycleModelVersion = requirements.LifecycleModelVersion,
                MaintenanceModelVersion = requirements.MaintenanceModelVersion,
                MinimumExpectedLifeHours = requirements.MinimumExpectedLifeHours,
                MaximumServiceIntervalHours = requirements.MaximumServiceIntervalHours,
                MinimumSupportMonths = requirements.MinimumSupportMonths,
                UtilizationHoursPerMonth = requirements.UtilizationHoursPerMonth,
                AverageFlightHours = requirements.AverageFlightHours,
                OperatingProfileId = requirements.OperatingProfileId,
                ProcurementPreference = requirements.ProcurementPreference,
                MaximumOperatingCostPerUnit = requirements.MaximumOperatingCostPerUnit,
                MinimumReliability = requirements.MinimumReliability,
                MaximumTotalWeightKilograms = requirements.MaximumTotalWeightKilograms,
                MinimumRangeKilometers = requirements.MinimumRangeKilometers ?? categoryProfile.MinRequiredRangeKilometers,
                MinimumSpeed = requirements.MinimumSpeed ?? new ContractSpeedRequirement(
                    0.0,
                    categoryProfile.MinRequiredSpeedMetersPerSecond),
                MinimumPayloadKilograms = requirements.MinimumPayloadKilograms ?? categoryProfile.MinRequiredPayloadKilograms,
                MinimumManeuverability = requirements.MinimumManeuverability ?? categoryProfile.MinRequiredManeuverability,
                MinimumCrew = requirements.MinimumCrew ?? categoryProfile.MinCrew,
                MaximumRequiredRunwayLengthMeters = requirements.MaximumRequiredRunwayLengthMeters,
                MaximumFuelConsumptionKilogramsPerHour = requirements.MaximumFuelConsumptionKilogramsPerHour
            };
        }

        private AircraftCategory NextCategory()
        {
            // Triggers when one month asks for more contracts than the rotation holds; the rebuild
            // uses the same month's year and reshuffles, so a category can repeat before others
            // appear again.
            if (_categoryRotationIndex >= _categoryRotation.Count)
            {
                ResetCategoryRotation(_lastGeneratedMonthIndex);
            }

            return _categoryRotation[_categoryRotationIndex++];
        }

        private void ResetCategoryRotation(int monthIndex)
        {
            _categoryRotation.Clear();
            int generationYear = ResolveGenerationYear(monthIndex);

            // Modifiers are fetched once per rebuild and reused for every eligibility check and
            // weight in this pass.
            HistoricalCampaignContractModifiers modifiers = _campaignModifierSource?.GetCurrentModifiers();
            for (int i = 0; i < _options.RequestedCategories.Count; i++)
            {
                AircraftCategory category = _options.RequestedCategories[i];
                if (!IsCategoryEligibleForGeneration(category, generationYear, modifiers))
                {
                    continue;
                }

                // With a category-mix adjustment, the weight multiplier becomes a copy count; a
                // category added three times is drawn three times as often per pass, and a count
                // of zero or less leaves it out.
                int poolCopies = 1;
                if (modifiers != null && modifiers.HasCategoryMixAdjustment)
                {
                    poolCopies = ContractBalance.ResolveHistoricalCampaignCategoryPoolCopies(
                        modifiers.ResolveCategoryWeightMultiplier(category));
                }

                for (int copyIndex = 0; copyIndex < poolCopies; copyIndex++)
                {
                    _categoryRotation.Add(category);
                }
            }

            // If none of the requested categories qualifies, every catalog category that is
            // eligible for the year is used instead, with one copy each and no weighting.
            if (_categoryRotation.Count == 0)
            {
                IReadOnlyList<AircraftCategoryProfile> categoryProfiles = AircraftCategoryCatalog.GetAllProfiles();
                for (int i = 0; i < categoryProfiles.Count; i++)
                {
                    AircraftCategory category = categoryProfiles[i].Category;
                    if (IsCategoryEligibleForGeneration(category, generationYear, modifiers))
                    {
                        _categoryRotation.Add(category);
                    }
                }
            }

            if (_categoryRotation.Count == 0)
            {
                throw new InvalidOperationException(string.Format("No contract categories are available for year {0}.", generationYear));
            }

            // Shuffling and resetting the index together means each rebuild starts a fresh pass
            // through the new order.
            Shuffle(_categoryRotation);
            _categoryRotationIndex = 0;
        }

        /// <summary>
        /// A category qualifies only if it is available in the generation year and, when modifiers
        /// exist, also unlocked by them; with no modifier source, the year is the only test.
        /// </summary>
        private bool IsCategoryEligibleForGeneration(
            AircraftCategory category,
            int generationYear,
            HistoricalCampaignContractModifiers modifiers)
        {
            if (!ContractBalance.IsCategoryAvailableForYear(category, generationYear))
            {
                return false;
            }

            return modifiers == null || modifiers.IsCategoryUnlocked(category);
        }

        /// <summary>
        /// Without a date provider, the year advances every twelve months from 1946; month 30 gives
        /// 1946 + 2 = 1948, and any index of zero or less gives 1946.
        /// </summary>
        private int ResolveGenerationYear(int monthIndex)
        {
            if (_currentDateProvider != null)
            {
                return _currentDateProvider().Year;
            }

            const int galviVoStartYear = 1946;
            if (monthIndex <= 0)
            {
                return galviVoStartYear;
            }

            return galviVoStartYear + (monthIndex / 12);
        }

        /// <summary>
        /// Chooses Low whenever the small orders so far fall below share × (orders including this
        /// one). With a share of 0.25 the sequence runs Low, High, High, High, Low, because the
        /// targets are 0.25, 0.5, 0.75, 1.0, 1.25. Shares of zero or less, or of one or more, skip
        /// the arithmetic and always return one band.
        /// </summary>
        private OrderDemandBand NextDemandBand()
        {
            if (_options.SmallOrderShare <= 0.0)
            {
                _generatedOrderCount++;
                return OrderDemandBand.High;
            }

            if (_options.SmallOrderShare >= 1.0)
            {
                _generatedOrderCount++;
                _smallOrderCount++;
                return OrderDemandBand.Low;
            }

            double targetSmallOrders = (double)(_generatedOrderCount + 1) * _options.SmallOrderShare;
            bool useLowBand = (double)_smallOrderCount < targetSmallOrders;

            _generatedOrderCount++;
            if (useLowBand)
            {
                _smallOrderCount++;
                return OrderDemandBand.Low;
            }

            return OrderDemandBand.High;
        }

        /// <summary>
        /// Low-band contracts take the small-order quantity range and High-band contracts the
        /// large-order range, both bounds included.
        /// </summary>
        private int GenerateQuantityUnits(OrderDemandBand demandBand)
        {
            (int minimum, int maximum) = demandBand == OrderDemandBand.Low
                ? (_options.SmallOrderMinQuantityUnits, _options.SmallOrderMaxQuantityUnits)
                : (_options.LargeOrderMinQuantityUnits, _options.LargeOrderMaxQuantityUnits);

            return NextInclusive(minimum, maximum);
        }

        /// <summary>
        /// Maps the band's normalized fractions onto [minValue, maxValue] and keeps only whole
        /// numbers inside; for 2–6 with band 0.0–0.5 that is 2–4. For 2–3 with band 0.2–0.4 no
        /// integer fits (3 &gt; 2), so the whole range 2–3 is used. A degenerate range returns
        /// minValue without a random draw.
        /// </summary>
        private int SampleBandInt(int minValue, int maxValue, OrderDemandBand demandBand)
        {
            if (minValue >= maxValue)
            {
                return minValue;
            }

            (double startNormalized, double endNormalized) = GetBandRange(demandBand);

            int range = maxValue - minValue;
            double bandMin = minValue + (range * startNormalized);
            double bandMax = minValue + (range * endNormalized);

            int candidateMin = (int)System.Math.Ceiling(bandMin);
            int candidateMax = (int)System.Math.Floor(bandMax);

            if (candidateMin > candidateMax)
            {
                candidateMin = minValue;
                candidateMax = maxValue;
            }

            return NextInclusive(candidateMin, candidateMax);
        }

        /// <summary>
        /// Same mapping for doubles: for 100–200 with band 0.6–1.0 the sample falls in [160, 200).
        /// The bounds are swapped if the band's start fraction exceeds its end, and a degenerate
        /// range returns minValue without consuming a draw.
        /// </summary>
        private double SampleBandValue(double minValue, double maxValue, OrderDemandBand demandBand)
        {
            if (maxValue <= minValue)
            {
                return minValue;
            }

            (double startNormalized, double endNormalized) = GetBandRange(demandBand);

            double range = maxValue - minValue;
            double bandMin = minValue + (range * startNormalized);
            double bandMax = minValue + (range * endNormalized);

            if (bandMin > bandMax)
            {
                (bandMin, bandMax) = (bandMax, bandMin);
            }

            return NextDouble(bandMin, bandMax);
        }

        /// <summary>
        /// Returns the configured normalized start and end fractions of the full range for the
        /// given band.
        /// </summary>
        private (double Start, double End) GetBandRange(OrderDemandBand demandBand)
        {
            return demandBand == OrderDemandBand.Low
                ? (_options.LowDemandBandMinNormalized, _options.LowDemandBandMaxNormalized)
                : (_options.HighDemandBandMinNormalized, _options.HighDemandBandMaxNormalized);
        }

        /// <summary>
        /// Uses two draws per contract, one for the prefix and one for the suffix, joined by a
        /// single space.
        /// </summary>
        private string GenerateCompanyName()
        {
            string prefix = _options.CompanyPrefixes[_random.Next(_options.CompanyPrefixes.Count)];
            string suffix = _options.CompanySuffixes[_random.Next(_options.CompanySuffixes.Count)];

            return prefix + " " + suffix;
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so adding one makes maxValue reachable; maxValue
        /// must not be below minValue.
        /// </summary>
        private int NextInclusive(int minValue, int maxValue)
        {
            return _random.Next(minValue, maxValue + 1);
        }

        /// <summary>
        /// The result lies in [minValue, maxValue), because NextDouble never returns 1.0.
        /// </summary>
        private double NextDouble(double minValue, double maxValue)
        {
            return minValue + (_random.NextDouble() * (maxValue - minValue));
        }

        /// <summary>
        /// Away-from-zero rounding turns 2.25 at one decimal into 2.3, where the default to-even
        /// rounding would give 2.2.
        /// </summary>
        private static double Round(double value, int decimals)
        {
            return System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        private void Shuffle<T>(IList<T> values)
        {
            // Fisher-Yates shuffle.
            for (int i = values.Count - 1; i > 0; i--)
            {
                // The upper bound i + 1 lets an element stay in place, which is required for every
                // ordering to be equally likely.
                int swapIndex = _random.Next(0, i + 1);

                T temp = values[swapIndex];
                values[swapIndex] = values[i];
                values[i] = temp;
            }
        }

        /// <summary>
        /// Looked up on each call, so the result follows the modifiers current at that moment; with
        /// no modifier source, fuel consumption is never offered.
        /// </summary>
        private bool IsFuelConsumptionRequirementUnlocked()
        {
            HistoricalCampaignContractModifiers modifiers = _campaignModifierSource?.GetCurrentModifiers();
            return modifiers != null && modifiers.IsContractParameterUnlocked("fuel_consumption");
        }

        /// <summary>
        /// Chooses the eight-type template when fuel consumption is unlocked and the seven-type
        /// template otherwise.
        /// </summary>
        private static RequirementType[] CreateRequirementTypePool(bool includeFuelConsumptionRequirement)
        {
            RequirementType[] template = includeFuelConsumptionRequirement
                ? RequirementTypesWithFuelConsumptionTemplate
                : RequirementTypesTemplate;

            // Copy so Shuffle never touches the immutable template arrays.
            var pool = new RequirementType[template.Length];
            Array.Copy(template, pool, template.Length);
            return pool;
        }

        /// <summary>
        /// Intersects the profile range with the option range; profile 800–2000 with options
        /// 1000–5000 gives 1000–2000. If they do not overlap, as with options 3000–5000, the
        /// profile range 800–2000 is returned unchanged.
        /// </summary>
        private static (double Min, double Max) ResolveBoundedRange(double profileMin, double profileMax, double optionMin, double optionMax)
        {
            double resolvedMin = System.Math.Max(profileMin, optionMin);
            double resolvedMax = System.Math.Min(profileMax, optionMax);

            if (resolvedMin > resolvedMax)
            {
                resolvedMin = profileMin;
                resolvedMax = profileMax;
            }

            return (resolvedMin, resolvedMax);
        }

        /// <summary>
        /// Integer overload with the same rule: intersect the two ranges, or fall back to the
        /// profile range when they are disjoint.
        /// </summary>
        private static (int Min, int Max) ResolveBoundedRange(int profileMin, int profileMax, int optionMin, int optionMax)
        {
            int resolvedMin = System.Math.Max(profileMin, optionMin);
            int resolvedMax = System.Math.Min(profileMax, optionMax);

            if (resolvedMin > resolvedMax)
            {
                resolvedMin = profileMin;
                resolvedMax = profileMax;
            }

            return (resolvedMin, resolvedMax);
        }

        /// <summary>
        /// Selects quantity range and normalized sampling band; Low is chosen in the proportion set
        /// by SmallOrderShare.
        /// </summary>
        private enum OrderDemandBand
        {
            Low,
            High
        }

        /// <summary>
        /// The declared order has no effect on selection, because the pool is shuffled before a
        /// prefix is taken.
        /// </summary>
        private enum RequirementType
        {
            Reliability,
            MaximumWeight,
            Range,
            Speed,
            Payload,
            Maneuverability,
            Crew,
            FuelConsumption
        }
    }
}
