/*
 * Builds one randomized government procurement contract per call to Generate. It first picks an
 * aircraft category that is eligible for the contract's year. It then draws each performance
 * minimum from the upper part of that category's yearly profile range and adds lifecycle terms and
 * a runway limit. Next it attaches an economic snapshot from the shared ContractPricingCalculator.
 * Finally it formats an id from the prefix, year, month and sequence. Every random value comes
 * from the injected provider, in the order the statements run.
 */
namespace GalviVo.Core.GovernmentContracts;

using System;
using System.Collections.Generic;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

public sealed class GovernmentContractGenerator : IGovernmentContractGenerator
{
    private readonly IGovernmentContractRandomProvider _random;
    private readonly GovernmentContractGeneratorOptions _options;
    private readonly IHistoricalCampaignContractModifierSource? _campaignModifierSource;
    /// <summary>
    /// Built once from the modifier source and the reputation multiplier delegate; the delegate is
    /// passed on to the calculator rather than kept by the generator.
    /// </summary>
    private readonly ContractPricingCalculator _economicPricing;

    public GovernmentContractGenerator(
        IGovernmentContractRandomProvider random,
        GovernmentContractGeneratorOptions? options = null,
        IHistoricalCampaignContractModifierSource? campaignModifierSource = null,
        Func<double>? reputationPriceMultiplierProvider = null)
    {
        _random = random ?? throw new ArgumentNullException(nameof(random));
        _options = options ?? new GovernmentContractGeneratorOptions();
        _campaignModifierSource = campaignModifierSource;
        _economicPricing = new ContractPricingCalculator(campaignModifierSource, reputationPriceMultiplierProvider);
        // Runs after any null options argument has been replaced by defaults, so the defaults are
        // checked too, and bad options make construction throw.
        _options.Validate();
    }

    public GovernmentContract Generate(SimulationDate generatedOn, int contractSequence)
    {
        // The sequence only feeds the id, where it is padded to four digits: 42 becomes 0042, and
        // values above 9999 just print wider.
        if (contractSequence < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(contractSequence), "Contract sequence must be >= 0.");
        }

        int generationYear = generatedOn.Year;
        AircraftCategory aircraftType = NextAircraftType(generatedOn);
        AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfileForYear(aircraftType, generationYear);
        // Draws 0, 1 or 2 and casts it straight to the band enum.
        GovernmentContractSpeedAltitudeBand speedAltitudeBand = (GovernmentContractSpeedAltitudeBand)_random.NextIntInclusive(0, 2);
        // Profile speeds are in km/h and are divided by 3.6 to get m/s, so 720 km/h becomes 200
        // m/s.
        double minSpeedMps = profile.MinRequiredSpeedKilometersPerHour / 3.6;
        double maxSpeedMps = profile.MaxRequiredSpeedKilometersPerHour / 3.6;

        double minimumSpeedMetersPerSecond = Round(SampleTopThird(minSpeedMps, maxSpeedMps), 1);
        double minimumRangeKilometers = Round(SampleTopThird(profile.MinRequiredRangeKilometers, profile.MaxRequiredRangeKilometers), 1);
        double minimumPayloadKilograms = Round(SampleTopThird(profile.MinRequiredPayloadKilograms, profile.MaxRequiredPayloadKilograms), 1);
        double minimumManeuverability = Round(SampleTopThird(profile.MinRequiredManeuverability, profile.MaxRequiredManeuverability), 1);
        // Reliability bounds come from the options rather than the category profile, and both are
        // scaled by the generation year before sampling.
        double effectiveMinReliability = TypeRequirementBalance.ScaleMinimumReliability(
            _options.MinReliability,
            generationYear);
        double effectiveMaxReliability = TypeRequirementBalance.ScaleMaximumReliability(
            _options.MaxReliability,
            generationYear);
        // Kept to three decimals because reliability is a fraction, whereas the other minimums
        // round to one decimal.
        double minimumReliability = Round(SampleTopThird(effectiveMinReliability, effectiveMaxReliability), 3);
        int crewSize = SampleTopThirdInt(profile.MinCrew, profile.MaxCrew);

        double requiredRunwayLengthMeters = ContractBalance.ResolveRequiredRunwayLengthMeters(
            aircraftType,
            _random.NextDouble());

        // Object initializers evaluate in written order, so the random draws here follow a fixed
        // sequence: service interval index, then support option index, then the preference roll.
        // PurchasePrice wins when the roll is below PurchasePriceShare.
        var requirements = new GovernmentContractRequirements
        {
            RequiredAircraftType = aircraftType,
            LifecycleModelVersion = 2,
            MinimumExpectedLifeHours = LifecycleContractPolicy.RequiredLife(aircraftType),
            MaximumServiceIntervalHours = LifecycleBalance.ServiceIntervalsHours[
                _random.NextIntInclusive(0, LifecycleBalance.ServiceIntervalsHours.Count - 1)],
            MinimumSupportMonths = LifecycleContractPolicy.SupportOptionsMonths[
                _random.NextIntInclusive(0, LifecycleContractPolicy.SupportOptionsMonths.Count - 1)],
            OperatingProfileId = LifecycleContractPolicy.Profile(aircraftType).Id,
            UtilizationHoursPerMonth = LifecycleContractPolicy.Profile(aircraftType).UtilizationHoursPerMonth,
            AverageFlightHours = LifecycleContractPolicy.Profile(aircraftType).AverageFlightHours,
            ProcurementPreference = _random.NextDouble() < LifecycleContractPolicy.PurchasePriceShare
                ? ProcurementPreference.PurchasePrice
                : ProcurementPreference.WholeLifeCost,
            MaximumOperatingCostPerUnit = 1d,
            SpeedAltitudeBand = speedAltitudeBand,
            MinimumMaximumSpeedMetersPerSecond = minimumSpeedMetersPerSecond,
            MinimumRangeKilometers = minimumRangeKilometers,
            MinimumPayloadKilograms = minimumPayloadKilograms,
            MinimumReliability = minimumReliability,
            MinimumManeuverability = minimumManeuverability,
            MinimumCrewSize = crewSize,
            MaximumRequiredRunwayLengthMeters = requiredRunwayLengthMeters
        };

        OperationalCostPriority costPriority;
        // With a zero share the && short-circuits, so no random value is consumed and the later
        // draw sequence is the same as without the option.
        if (_options.BalancedPriorityShare > 0d
            && _random.NextDouble() < _options.BalancedPriorityShare)
        {
            costPriority = OperationalCostPriority.Balanced;
        }
        else
        {
            costPriority = ContractPricingBalance.Priority(requirements.ProcurementPreference);
        }

        // WithEconomics returns requirements carrying the snapshot, which is priced from the civil
        // view of the requirements already built above, so it must come after them.
        requirements = requirements.WithEconomics(_economicPricing.CreateEconomicSnapshot(
            requirements.AsCivilRequirements(),
            generatedOn,
            1,
            priority: costPriority));

        // Year is padded to four digits, month to two and sequence to four, separated by dots
        // after the prefix.
        string id = $"{_options.ContractIdPrefix}.{generatedOn.Year:0000}{generatedOn.Month:00}.{contractSequence:0000}";
        return new GovernmentContract(id, generatedOn, requirements);
    }

    /// <summary>
    /// Campaign modifiers are read once per call. Requested types are filtered first. If none pass,
    /// every catalog category is tried under the same test, and if that also yields none the method
    /// throws. The final pick is uniform over whatever list survived.
    /// </summary>
    private AircraftCategory NextAircraftType(SimulationDate generatedOn)
    {
        HistoricalCampaignContractModifiers? modifiers = _campaignModifierSource?.GetCurrentModifiers();
        int generationYear = generatedOn.Year;
        var eligibleCategories = new List<AircraftCategory>(_options.RequestedAircraftTypes.Count);
        for (int i = 0; i < _options.RequestedAircraftTypes.Count; i++)
        {
            AircraftCategory category = _options.RequestedAircraftTypes[i];
            if (IsCategoryEligibleForGeneration(category, generationYear, modifiers))
            {
                eligibleCategories.Add(category);
            }
        }

        if (eligibleCategories.Count == 0)
        {
            IReadOnlyList<AircraftCategoryProfile> allProfiles = AircraftCategoryCatalog.GetAllProfiles();
            for (int i = 0; i < allProfiles.Count; i++)
            {
                AircraftCategory category = allProfiles[i].Category;
                if (IsCategoryEligibleForGeneration(category, generationYear, modifiers))
                {
                    eligibleCategories.Add(category);
                }
            }
        }

        if (eligibleCategories.Count == 0)
        {
            throw new InvalidOperationException($"No government contract categories are available for year {generationYear}.");
        }

        int index = _random.NextIntInclusive(0, eligibleCategories.Count - 1);
        return eligibleCategories[index];
    }

    /// <summary>
    /// A category must be available for the year; null modifiers mean no campaign restriction,
    /// otherwise it must also be unlocked.
    /// </summary>
    private static bool IsCategoryEligibleForGeneration(
        AircraftCategory category,
        int generationYear,
        HistoricalCampaignContractModifiers? modifiers)
    {
        if (!ContractBalance.IsCategoryAvailableForYear(category, generationYear))
        {
            return false;
        }

        return modifiers == null || modifiers.IsCategoryUnlocked(category);
    }

    /// <summary>
    /// The lower bound sits at 66% of the span: min 100 and max 400 give draws between 298 and 400.
    /// An equal or reversed range returns min without drawing, so no random value is consumed.
    /// </summary>
    private double SampleTopThird(double minValue, double maxValue)
    {
        if (maxValue <= minValue)
        {
            return minValue;
        }

        double topThirdMin = minValue + ((maxValue - minValue) * 0.66);
        return _random.NextDouble(topThirdMin, maxValue);
    }

    /// <summary>
    /// For crew 1 to 4 the raw bound is 2.98, ceiling gives 3, and the inclusive draw is 3 or 4;
    /// Max keeps the bound from dropping below minValue.
    /// </summary>
    private int SampleTopThirdInt(int minValue, int maxValue)
    {
        if (maxValue <= minValue)
        {
            return minValue;
        }

        double topThirdMinRaw = minValue + ((maxValue - minValue) * 0.66);
        int topThirdMin = (int)Math.Ceiling(topThirdMinRaw);
        topThirdMin = Math.Max(topThirdMin, minValue);
        return _random.NextIntInclusive(topThirdMin, maxValue);
    }

    /// <summary>
    /// AwayFromZero makes 2.25 at one decimal become 2.3, where the default to-even rounding would
    /// give 2.2.
    /// </summary>
    private static double Round(double value, int decimals)
    {
        return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }
}
