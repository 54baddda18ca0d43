using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Categories;

namespace GalviVo.Core.Balance;

/// <summary>
/// Contract generation tuning: which categories are requested, when they open, the requirement
/// bands derived from the category profiles, and the balance keys the historical campaign JSON
/// refers to.
/// </summary>
public static class ContractBalance
{
    /// <summary>
    /// The altitudes the performance model samples, so a contract speed is always checked at a
    /// height the aircraft has a figure for.
    /// </summary>
    public static IReadOnlyList<double> SpeedRequirementAltitudesMeters { get; } =
        Array.AsReadOnly(CoreBalance.Atmosphere.EvaluationAltitudesMeters);

    public static IReadOnlyList<string> CompanyPrefixes { get; } = Array.AsReadOnly(new[]
    {
        "Atlantic", "Pacific", "Northern", "Southern", "Continental", "Coastal", "Capital",
        "Frontier", "Horizon", "Meridian", "Summit", "Pioneer"
    });

    public static IReadOnlyList<string> CompanySuffixes { get; } = Array.AsReadOnly(new[]
    {
        "Airways", "Air Lines", "Aviation", "Air Transport", "Air Cargo", "Air Services",
        "Airlift", "Air Charter"
    });

    /// <summary>Every category, in enum order, so the default rotation covers the whole catalog.</summary>
    public static IReadOnlyList<AircraftCategory> RequestedCategories { get; } =
        Array.AsReadOnly(Enum.GetValues<AircraftCategory>());

    public static IReadOnlyList<AircraftCategory> CivilRequestedCategories { get; } =
        Array.AsReadOnly(RequestedCategories.Where(IsCivilContractCategory).ToArray());

    /// <summary>
    /// The campaign keeps every category that opens after its start year locked until an
    /// unlock_category event fires, instead of letting the calendar open it.
    /// </summary>
    public static IReadOnlyList<AircraftCategory> HistoricalCampaignInitiallyLockedCategories { get; } =
        Array.AsReadOnly(RequestedCategories
            .Where(category => FirstContractYear(category) > CoreBalance.HistoricalCampaignTechnology.StartYear)
            .ToArray());

    /// <summary>
    /// Fuel burn per kilogram of required payload, e.g. 10,000 kg of payload gives 1,200 kg/h
    /// before the category's fuel multiplier.
    /// </summary>
    public const double FuelBurnKilogramsPerHourPerPayloadKilogram = 0.12;

    /// <summary>Assumed wing loading used to turn a category's weight band into wing area.</summary>
    public const double ReferenceWingLoadingKilogramsPerSquareMeter = 200.0;

    /// <summary>
    /// A runway length is offered to a category only when its lightest aircraft stays below the
    /// weight limit, so a heavy category never gets a short-runway contract. Long has no limit.
    /// </summary>
    private static readonly (double LengthMeters, double WeightLimitKilograms)[] RunwayWeightLimits =
    {
        (PlaneDesignerBalance.Airframe.RunwayShortLengthMeters, 5_000.0),
        (PlaneDesignerBalance.Airframe.RunwayMediumLengthMeters, 20_000.0),
        (PlaneDesignerBalance.Airframe.RunwayLongLengthMeters, double.MaxValue)
    };

    /// <summary>Pool copies per unit of campaign mix weight, so a weight of 0.5 still halves a share.</summary>
    public const int CategoryPoolCopiesPerUnitWeight = 4;

    private static readonly IReadOnlyDictionary<string, double> HistoricalCampaignMixWeightMultipliers =
        new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["minor_decrease"] = 0.75,
            ["major_decrease"] = 0.5,
            ["minor_increase"] = 1.25,
            ["major_increase"] = 2.0
        };

    private static readonly IReadOnlyDictionary<string, double> HistoricalCampaignPriceMultipliers =
        new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["minor_decrease"] = 0.9,
            ["major_decrease"] = 0.75,
            ["minor_increase"] = 1.1,
            ["major_increase"] = 1.3
        };

    private static readonly IReadOnlyDictionary<string, (int Minimum, int Maximum)> HistoricalCampaignBonusBatchRanges =
        new Dictionary<string, (int Minimum, int Maximum)>(StringComparer.OrdinalIgnoreCase)
        {
            ["small"] = (2, 4),
            ["medium"] = (4, 8),
            ["large"] = (8, 12)
        };

    /// <summary>The contract parameters a campaign event may unlock, in their normalised spelling.</summary>
    private static readonly string[] HistoricalCampaignContractParameters = { "fuel_consumption" };

    /// <summary>
    /// Military contracts are the categories that accept army-grade construction only, the same
    /// rule the pricing uses to pick army-grade construction.
    /// </summary>
    public static bool IsMilitaryContractCategory(AircraftCategory category)
        => AircraftCategoryRequirementBalance.GetPolicy(category).AllowedConstructionStandards
            == AircraftConstructionStandardOptions.ArmyGrade;

    public static bool IsCivilContractCategory(AircraftCategory category) => !IsMilitaryContractCategory(category);

    public static bool IsCategoryAvailableForYear(AircraftCategory category, int year) => year >= FirstContractYear(category);

    /// <summary>
    /// The year a category's first type flew in service; contracts are not offered before it.
    /// Categories not listed here are open from the 1946 start.
    /// </summary>
    private static int FirstContractYear(AircraftCategory category) => category switch
    {
        AircraftCategory.TurbopropRegional => 1953,
        AircraftCategory.MediumTransportNarrowBody => 1958,
        AircraftCategory.BusinessVipJet => 1964,
        AircraftCategory.RegionalJet => 1965,
        AircraftCategory.HeavyCargo => 1965,
        AircraftCategory.HeavyTransportWideBody => 1970,
        AircraftCategory.LongRangeCargo => 1972,
        _ => CoreBalance.HistoricalCampaignTechnology.StartYear
    };

    /// <summary>
    /// Maximum fuel-burn requirement band from the category's payload band and fuel multiplier.
    /// The low end is the hard requirement.
    /// </summary>
    public static (double Minimum, double Maximum) ResolveFuelConsumptionRequirementRangeKilogramsPerHour(AircraftCategory category)
    {
        AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfile(category);
        double rate = FuelBurnKilogramsPerHourPerPayloadKilogram * profile.FuelConsumptionMultiplier;
        return (profile.MinRequiredPayloadKilograms * rate, profile.MaxRequiredPayloadKilograms * rate);
    }

    /// <summary>
    /// Structural index of the category's smallest and largest reference aircraft: wing area from
    /// the weight band at the reference wing loading plus the payload band. Fuel is left out.
    /// </summary>
    public static (double Minimum, double Maximum) ResolveReferenceStructuralIndexRange(AircraftCategory category)
    {
        AircraftCategoryProfile profile = AircraftCategoryCatalog.GetProfile(category);
        return (
            ProductionEconomyBalance.CalculateStructuralIndex(
                profile.MinMaximumWeightKilograms / ReferenceWingLoadingKilogramsPerSquareMeter,
                profile.MinRequiredPayloadKilograms,
                0),
            ProductionEconomyBalance.CalculateStructuralIndex(
                profile.MaxMaximumWeightKilograms / ReferenceWingLoadingKilogramsPerSquareMeter,
                profile.MaxRequiredPayloadKilograms,
                0));
    }

    public static double[] ResolveAllowedRunwayLengthMeters(AircraftCategory category)
    {
        double lightestWeight = AircraftCategoryCatalog.GetProfile(category).MinMaximumWeightKilograms;
        return RunwayWeightLimits
            .Where(limit => lightestWeight < limit.WeightLimitKilograms)
            .Select(limit => limit.LengthMeters)
            .ToArray();
    }

    /// <summary>Picks one allowed runway length with a uniform draw in [0, 1).</summary>
    public static double ResolveRequiredRunwayLengthMeters(AircraftCategory category, double draw)
    {
        double[] allowed = ResolveAllowedRunwayLengthMeters(category);
        return allowed[System.Math.Min((int)(draw * allowed.Length), allowed.Length - 1)];
    }

    /// <summary>
    /// At least one copy, so a low weight thins a category out of the rotation without removing it.
    /// </summary>
    public static int ResolveHistoricalCampaignCategoryPoolCopies(double weightMultiplier)
        => System.Math.Max(1, (int)System.Math.Round(weightMultiplier * CategoryPoolCopiesPerUnitWeight));

    /// <summary>
    /// Every requested category, with military ones weighted by the batch's military multiplier
    /// and civil ones at the neutral weight.
    /// </summary>
    public static AircraftCategory[] BuildBonusBatchRequestedCategories(double militaryWeightMultiplier)
        => RequestedCategories
            .SelectMany(category => Enumerable.Repeat(category, ResolveHistoricalCampaignCategoryPoolCopies(
                IsMilitaryContractCategory(category) ? militaryWeightMultiplier : 1.0)))
            .ToArray();

    public static bool TryResolveHistoricalCampaignMixWeightMultiplier(string balanceKey, out double multiplier)
        => HistoricalCampaignMixWeightMultipliers.TryGetValue(balanceKey?.Trim() ?? string.Empty, out multiplier);

    public static bool TryResolveHistoricalCampaignPriceMultiplier(string balanceKey, out double multiplier)
        => HistoricalCampaignPriceMultipliers.TryGetValue(balanceKey?.Trim() ?? string.Empty, out multiplier);

    public static bool TryResolveHistoricalCampaignBonusBatchRange(string balanceKey, out int minimum, out int maximum)
    {
        bool found = HistoricalCampaignBonusBatchRanges.TryGetValue(balanceKey?.Trim() ?? string.Empty, out var range);
        (minimum, maximum) = range;
        return found;
    }

    /// <summary>
    /// Case, spaces, hyphens and underscores are ignored, so "Fuel Consumption" and
    /// "fuel-consumption" both normalise to "fuel_consumption".
    /// </summary>
    public static bool TryNormalizeHistoricalCampaignContractParameter(string parameterId, out string normalized)
    {
        string letters = new string((parameterId ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        normalized = HistoricalCampaignContractParameters.FirstOrDefault(
            parameter => parameter.Replace("_", string.Empty) == letters);
        return normalized != null;
    }
}
