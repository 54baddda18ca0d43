/*
 * Immutable records capture fleet state: a registry snapshot holds the accident random state,
 * registered delivery ids, cohort snapshots and last processed month. Cohort snapshots override
 * record equality so their engine group array is compared element by element instead of by
 * reference.
 */
using System.Linq;

namespace GalviVo.Core.Fleet;

public sealed record FleetCohortSnapshot(
    string CohortId,
    string DeliveryId,
    string DesignId,
    string DesignName,
    string ContractId,
    int OriginalCount,
    int ActiveCount,
    int AccidentLosses,
    int RetiredCount,
    int DeliveryMonth,
    int SupportEndMonth,
    AircraftLifecycleSpecification Specification,
    OperatingProfile Profile,
    ServiceOfferSnapshot Offer,
    double ContractLifeHours,
    double RetirementHours,
    int EngineCount,
    double FlightHours,
    double Wear,
    int CompletedServiceCycles,
    bool Grounded,
    bool SupportEnabled,
    int LastProcessedMonth,
    int SplitSequence)
{
    public int LifetimePolicyVersion { get; init; }
    public double EngineHoursSinceReplacement { get; init; }
    public int CompletedEngineServiceCycles { get; init; }
    public InstalledEngineGroupState[] EngineGroupStates { get; init; }
        = Array.Empty<InstalledEngineGroupState>();

    /// <summary>
    /// Boxed tuple of every scalar member except EngineGroupStates, shared by Equals and
    /// GetHashCode; a new property must be added here or both will ignore it.
    /// </summary>
    private object ScalarIdentity => (
        CohortId,
        DeliveryId,
        DesignId,
        DesignName,
        ContractId,
        OriginalCount,
        ActiveCount,
        AccidentLosses,
        RetiredCount,
        DeliveryMonth,
        SupportEndMonth,
        Specification,
        Profile,
        Offer,
        ContractLifeHours,
        RetirementHours,
        EngineCount,
        FlightHours,
        Wear,
        CompletedServiceCycles,
        Grounded,
        SupportEnabled,
        LastProcessedMonth,
        SplitSequence,
        LifetimePolicyVersion,
        EngineHoursSinceReplacement,
        CompletedEngineServiceCycles);

    /// <summary>
    /// SequenceEqual makes engine group comparison order-sensitive, so the same states in a
    /// different order are unequal.
    /// </summary>
    public bool Equals(FleetCohortSnapshot? other) =>
        other is not null
        && ScalarIdentity.Equals(other.ScalarIdentity)
        && EngineGroupStates.SequenceEqual(other.EngineGroupStates);

    public override int GetHashCode()
    {
        var hash = ScalarIdentity.GetHashCode();
        // Folds each group hash in order as hash * 31 + next, wrapping on overflow in the default
        // unchecked context; an empty array leaves the scalar hash unchanged.
        foreach (var state in EngineGroupStates)
        {
            hash = hash * 31 + state.GetHashCode();
        }

        return hash;
    }
}

public sealed record FleetRegistrySnapshot(
    ulong AccidentRandomState,
    string[] RegisteredDeliveryIds,
    FleetCohortSnapshot[] Cohorts,
    int LastProcessedMonth);
