/*
 * Holds the bounds, shares and name and category lists that drive contract generation, and checks
 * them as a set before use. Every property is init-only and has a default, so an instance cannot
 * change after construction. Validate has to be called to reject bad combinations, and it throws
 * on the first problem it finds. Paired minimum and maximum values go through two private
 * ValidateRange overloads. Cross-field rules then keep the small and large order ranges inside the
 * global quantity bounds, and keep shares, demand bands and reliability within [0, 1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Math;

namespace GalviVo.Core.Contracts;

public sealed class ContractGeneratorOptions
{
    /// <summary>
    /// Bounds on contracts per month. Equal values pass Validate and give a fixed count.
    /// </summary>
    public int MinContractsPerMonth { get; init; } = 1;
    public int MaxContractsPerMonth { get; init; } = 6;
    /// <summary>
    /// Global quantity bounds. Validate requires both the small and the large order ranges to lie
    /// inside them.
    /// </summary>
    public int MinQuantityUnits { get; init; } = 20;
    public int MaxQuantityUnits { get; init; } = 500;
    /// <summary>
    /// Must be a finite fraction in [0, 1]. Validate checks finiteness before the range, so NaN and
    /// infinities are rejected with their own error.
    /// </summary>
    public double SmallOrderShare { get; init; } = 0.75;
    public int SmallOrderMinQuantityUnits { get; init; } = 20;
    public int SmallOrderMaxQuantityUnits { get; init; } = 99;
    /// <summary>
    /// Large orders must start strictly above SmallOrderMaxQuantityUnits. With the defaults, 20–99
    /// and 100–500 split the global 20–500 span with no gap and no overlap.
    /// </summary>
    public int LargeOrderMinQuantityUnits { get; init; } = 100;
    public int LargeOrderMaxQuantityUnits { get; init; } = 500;
    public int MinDeadlineMonths { get; init; } = 6;
    public int MaxDeadlineMonths { get; init; } = 36;
    public double MinReliability { get; init; } = 0.65;
    public double MaxReliability { get; init; } = 0.9;
    public double MinRangeKilometers { get; init; } = 320;
    public double MaxRangeKilometers { get; init; } = 7000;
    public double MinSpeedMetersPerSecond { get; init; } = 55;
    public double MaxSpeedMetersPerSecond { get; init; } = 220;
    public double MinPayloadKilograms { get; init; } = 250;
    public double MaxPayloadKilograms { get; init; } = 12000;
    public int MinCrew { get; init; } = 1;
    public int MaxCrew { get; init; } = 6;
    /// <summary>
    /// Defaults to 0 and must stay within [0, 1]. Validate tests for NaN explicitly.
    /// </summary>
    public double BalancedPriorityShare { get; init; }
    /// <summary>
    /// With the defaults the low band is [0, 1/3] and the high band is [1/3, 1], so they meet at
    /// 1/3. Validate checks each band against [0, 1] on its own, not the two bands against each
    /// other.
    /// </summary>
    public double LowDemandBandMaxNormalized { get; init; } = 1D / 3D;
    public double HighDemandBandMinNormalized { get; init; } = 1D / 3D;
    public double HighDemandBandMaxNormalized { get; init; } = 1D;
    public double LowDemandBandMinNormalized { get; init; }
    /// <summary>
    /// The four list properties default to the shared ContractBalance lists. An initializer can
    /// replace any of them, but Validate requires each one to be non-null and non-empty.
    /// </summary>
    public IReadOnlyList<double> SpeedRequirementAltitudesMeters { get; init; }
        = ContractBalance.SpeedRequirementAltitudesMeters;

    public IReadOnlyList<string> CompanyPrefixes { get; init; }
        = ContractBalance.CompanyPrefixes;

    public IReadOnlyList<string> CompanySuffixes { get; init; }
        = ContractBalance.CompanySuffixes;

    public IReadOnlyList<AircraftCategory> RequestedCategories { get; init; }
        = ContractBalance.RequestedCategories;

    /// <summary>
    /// Runs the checks in a fixed order: the share, then the min/max pairs, then the cross-field
    /// rules, then the lists and their elements. Because it throws at the first failure, the
    /// exception only reports the earliest broken rule.
    /// </summary>
    public void Validate()
    {
        // Written with an explicit NaN test because NaN makes both comparisons false and would
        // otherwise pass.
        if (double.IsNaN(BalancedPriorityShare) ||
            BalancedPriorityShare < 0 || BalancedPriorityShare > 1)
            throw new ArgumentOutOfRangeException(nameof(BalancedPriorityShare));

        // The integer pairs only need min <= max, so for example MinCrew = MaxCrew = 2 is valid.
        ValidateRange(MinContractsPerMonth, MaxContractsPerMonth, nameof(MinContractsPerMonth), nameof(MaxContractsPerMonth));
        ValidateRange(MinQuantityUnits, MaxQuantityUnits, nameof(MinQuantityUnits), nameof(MaxQuantityUnits));
        ValidateRange(SmallOrderMinQuantityUnits, SmallOrderMaxQuantityUnits,
            nameof(SmallOrderMinQuantityUnits), nameof(SmallOrderMaxQuantityUnits));
        ValidateRange(LargeOrderMinQuantityUnits, LargeOrderMaxQuantityUnits,
            nameof(LargeOrderMinQuantityUnits), nameof(LargeOrderMaxQuantityUnits));
        ValidateRange(MinDeadlineMonths, MaxDeadlineMonths, nameof(MinDeadlineMonths), nameof(MaxDeadlineMonths));
        ValidateRange(MinCrew, MaxCrew, nameof(MinCrew), nameof(MaxCrew));
        // The double pairs also reject non-finite ends through the double overload.
        ValidateRange(MinReliability, MaxReliability, nameof(MinReliability), nameof(MaxReliability));
        ValidateRange(MinRangeKilometers, MaxRangeKilometers, nameof(MinRangeKilometers), nameof(MaxRangeKilometers));
        ValidateRange(MinSpeedMetersPerSecond, MaxSpeedMetersPerSecond, nameof(MinSpeedMetersPerSecond), nameof(MaxSpeedMetersPerSecond));
        ValidateRange(MinPayloadKilograms, MaxPayloadKilograms, nameof(MinPayloadKilograms), nameof(MaxPayloadKilograms));
        ValidateRange(LowDemandBandMinNormalized, LowDemandBandMaxNormalized,
            nameof(LowDemandBandMinNormalized), nameof(LowDemandBandMaxNormalized));
        ValidateRange(HighDemandBandMinNormalized, HighDemandBandMaxNormalized,
            nameof(HighDemandBandMinNormalized), nameof(HighDemandBandMaxNormalized));
        Numeric.ThrowIfNotFinite(SmallOrderShare, nameof(SmallOrderShare));

        if (SmallOrderShare < 0D || SmallOrderShare > 1D)
            throw new ArgumentOutOfRangeException(nameof(SmallOrderShare),
                "Small order share must stay within [0, 1].");

        // Requires a strict gap, so a quantity of 100 cannot belong to both classes. Small max 100
        // with large min 100 would throw here.
        if (SmallOrderMaxQuantityUnits >= LargeOrderMinQuantityUnits)
            throw new ArgumentException("Small order quantity range must stay below the large order minimum.");
        // Together with the pair checks above, this keeps every small order quantity inside
        // [MinQuantityUnits, MaxQuantityUnits].
        if (SmallOrderMinQuantityUnits < MinQuantityUnits || SmallOrderMaxQuantityUnits > MaxQuantityUnits)
            throw new ArgumentException("Small order quantity range must fit within global quantity bounds.");
        if (LargeOrderMinQuantityUnits < MinQuantityUnits || LargeOrderMaxQuantityUnits > MaxQuantityUnits)
            throw new ArgumentException("Large order quantity range must fit within global quantity bounds.");

        // Checking only the lower end of min and the upper end of max is enough, because
        // ValidateRange has already ensured min <= max.
        if (LowDemandBandMinNormalized < 0D || LowDemandBandMaxNormalized > 1D)
            throw new ArgumentOutOfRangeException(nameof(LowDemandBandMinNormalized),
                "Low-demand band must stay within [0, 1].");
        if (HighDemandBandMinNormalized < 0D || HighDemandBandMaxNormalized > 1D)
            throw new ArgumentOutOfRangeException(nameof(HighDemandBandMinNormalized),
                "High-demand band must stay within [0, 1].");

        // Combined with the earlier ordering check, this keeps both reliability ends within [0,
        // 1].
        if (MinReliability < 0D || MaxReliability > 1D)
            throw new ArgumentOutOfRangeException(nameof(MinReliability),
                "Reliability range must stay within [0, 1].");

        // Null and emptiness are checked for all four lists before any element is read, so the
        // loops below can enumerate them without a null guard.
        if (SpeedRequirementAltitudesMeters == null || SpeedRequirementAltitudesMeters.Count == 0)
            throw new ArgumentException("At least one speed requirement altitude is required.",
                nameof(SpeedRequirementAltitudesMeters));

        if (CompanyPrefixes == null || CompanyPrefixes.Count == 0)
            throw new ArgumentException("At least one company prefix is required.", nameof(CompanyPrefixes));
        if (CompanySuffixes == null || CompanySuffixes.Count == 0)
            throw new ArgumentException("At least one company suffix is required.", nameof(CompanySuffixes));
        if (RequestedCategories == null || RequestedCategories.Count == 0)
            throw new ArgumentException("At least one aircraft category is required.", nameof(RequestedCategories));

        // Each altitude is checked to be non-negative.
        foreach (var altitude in SpeedRequirementAltitudesMeters)
            Core.Math.Numeric.ThrowIfNegative(altitude, nameof(SpeedRequirementAltitudesMeters));
        // string.IsNullOrWhiteSpace catches null entries as well as blank or whitespace-only
        // names.
        if (CompanyPrefixes.Any(string.IsNullOrWhiteSpace))
            throw new ArgumentException("Company prefixes cannot contain empty values.", nameof(CompanyPrefixes));
        if (CompanySuffixes.Any(string.IsNullOrWhiteSpace))
            throw new ArgumentException("Company suffixes cannot contain empty values.", nameof(CompanySuffixes));

        // Each requested category is passed to the catalog lookup and the result is discarded, so
        // this loop adds only whatever checks that lookup performs.
        foreach (var category in RequestedCategories)
            Categories.AircraftCategoryCatalog.GetProfile(category);
    }

    private static void ValidateRange(int min, int max, string minName, string maxName)
    {
        if (min > max)
            throw new ArgumentException($"{minName} must be less than or equal to {maxName}.");
    }

    /// <summary>
    /// Tests finiteness before ordering, because a NaN bound makes min &gt; max false and would
    /// slip past the ordering test.
    /// </summary>
    private static void ValidateRange(double min, double max, string minName, string maxName)
    {
        Numeric.ThrowIfNotFinite(min, minName);
        Numeric.ThrowIfNotFinite(max, maxName);
        if (min > max)
            throw new ArgumentException($"{minName} must be less than or equal to {maxName}.");
    }
}
