/*
 * Holds init-only settings for the government contract generator and checks them. The defaults are
 * the requested categories from ContractBalance, reliability bounds 0.65 to 0.90, the prefix "gov"
 * and a zero balanced-priority share. The generator constructor calls Validate, which throws on
 * the first bad setting it finds.
 */
namespace GalviVo.Core.GovernmentContracts;

using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Balance;
using GalviVo.Core.Categories;
using GalviVo.Core.Math;

public sealed class GovernmentContractGeneratorOptions
{
    /// <summary>
    /// ToArray gives each options instance its own array, copied from ContractBalance when the
    /// instance is created.
    /// </summary>
    public IReadOnlyList<AircraftCategory> RequestedAircraftTypes { init; get; } =
        ContractBalance.RequestedCategories.ToArray();

    public double MinReliability { init; get; } = 0.65d;
    public double MaxReliability { init; get; } = 0.90d;
    public string ContractIdPrefix { init; get; } = "gov";

    /// <summary>
    /// Fraction of generated contracts that use the balanced operational cost priority
    /// instead of the preference-derived priority.
    /// <para>
    /// <b>Default: 0</b> (disabled).
    /// </para>
    /// </summary>
    public double BalancedPriorityShare { init; get; } = 0d;

    public void Validate()
    {
        // NaN is tested explicitly because every comparison with NaN is false and would otherwise
        // let it through the range checks.
        if (double.IsNaN(BalancedPriorityShare) || BalancedPriorityShare < 0d || BalancedPriorityShare > 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(BalancedPriorityShare));
        }

        if (RequestedAircraftTypes == null || RequestedAircraftTypes.Count == 0)
        {
            throw new InvalidOperationException("At least one requested aircraft type must be configured.");
        }

        // The returned profile is discarded; the loop exists only for whatever checking GetProfile
        // performs on each requested type.
        for (int i = 0; i < RequestedAircraftTypes.Count; i++)
        {
            _ = AircraftCategoryCatalog.GetProfile(RequestedAircraftTypes[i]);
        }

        if (string.IsNullOrWhiteSpace(ContractIdPrefix))
        {
            throw new ArgumentException("Contract id prefix cannot be empty.", nameof(ContractIdPrefix));
        }

        // Finiteness is checked before the range tests, which NaN would otherwise pass.
        Numeric.ThrowIfNotFinite(MinReliability, nameof(MinReliability));
        Numeric.ThrowIfNotFinite(MaxReliability, nameof(MaxReliability));
        if (MinReliability < 0d || MinReliability > 1d)
        {
            throw new ArgumentOutOfRangeException(nameof(MinReliability), "Minimum reliability must be within [0, 1].");
        }

        // Equal minimum and maximum are accepted; only a maximum below the minimum is rejected.
        if (MaxReliability < 0d || MaxReliability > 1d || MaxReliability < MinReliability)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxReliability), "Maximum reliability must be >= minimum reliability and within [0, 1].");
        }
    }
}
