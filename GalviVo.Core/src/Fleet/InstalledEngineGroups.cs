using System;

namespace GalviVo.Core.Fleet;

/// <param name="GroupId">Installation group identity within one aircraft offer.</param>
/// <param name="Count">Engines in the group.</param>
/// <param name="Maintenance">Maintenance terms shared by every engine of the group.</param>
/// <param name="ServiceLaborMultiplier">Service labor scale from installation access.</param>
public sealed record InstalledEngineGroupOffer(
    string GroupId,
    int Count,
    EngineMaintenanceSpecification Maintenance,
    double ServiceLaborMultiplier)
{
    /// <summary>
    /// A group carries at least one engine and valid maintenance terms.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(GroupId))
        {
            throw new ArgumentException("Engine group identity is required.");
        }

        if (Count < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(Count));
        }

        (Maintenance ?? throw new ArgumentNullException(nameof(Maintenance))).Validate();
        LifecycleCalculator.RequireFiniteNonNegative(ServiceLaborMultiplier, nameof(ServiceLaborMultiplier));
    }
}

/// <summary>
/// Service progress of one installed engine group in a fleet cohort.
/// </summary>
public sealed record InstalledEngineGroupState(
    string GroupId,
    double HoursSinceReplacement,
    int CompletedServiceCycles);
