/*
 * Tracks a government order for a fixed number of aircraft of one design, from its start through
 * partial monthly deliveries to completion or early ending, alongside a monthly progress record
 * and a seedable random source. The constructor trims the ids and stores the terms. When no
 * service offer is supplied and the requirements carry a positive lifecycle model version, it
 * derives one from the aircraft metrics, then validates the amounts. RegisterDeliveredUnits and
 * MarkEnded act only while the status is Active, so the status leaves Active at most once.
 */
using System;
using GalviVo.Core.Contracts;
using GalviVo.Core.Math;
using GalviVo.Core.Simulation;
using GalviVo.Core.Fleet;

namespace GalviVo.Core.GovernmentContracts;

public sealed class GovernmentDeliveryContract
{
    public GovernmentDeliveryContract(
        string deliveryId,
        string governmentContractId,
        string aircraftDesignId,
        SimulationDate startedOn,
        SimulationDate endsOn,
        int totalUnitsRequired,
        double unitPrice,
        double totalContractValue,
        GovernmentContractRequirements? lifecycleRequirements = null,
        GovernmentContractAircraftMetrics? lifecycleAircraftMetrics = null,
        ServiceOfferSnapshot? serviceOffer = null,
        LifecycleCostQuote? lifecycleCostQuote = null)
    {
        if (string.IsNullOrWhiteSpace(deliveryId))
            throw new ArgumentException("Delivery id cannot be empty.", nameof(deliveryId));

        if (string.IsNullOrWhiteSpace(governmentContractId))
            throw new ArgumentException("Government contract id cannot be empty.", nameof(governmentContractId));

        if (string.IsNullOrWhiteSpace(aircraftDesignId))
            throw new ArgumentException("Aircraft design id cannot be empty.", nameof(aircraftDesignId));

        DeliveryId = deliveryId.Trim();
        GovernmentContractId = governmentContractId.Trim();
        AircraftDesignId = aircraftDesignId.Trim();
        StartedOn = startedOn;
        EndsOn = endsOn;
        TotalUnitsRequired = totalUnitsRequired;
        UnitPrice = unitPrice;
        TotalContractValue = totalContractValue;
        LifecycleRequirements = lifecycleRequirements;
        LifecycleAircraftMetrics = lifecycleAircraftMetrics;
        ServiceOffer = serviceOffer;
        LifecycleCostQuote = lifecycleCostQuote;

        // A null requirements object makes the lifted comparison false, so an offer is built only
        // when requirements exist with a positive version and metrics are present. A
        // caller-supplied offer is always kept.
        if (ServiceOffer == null
            && lifecycleRequirements?.LifecycleModelVersion > 0
            && lifecycleAircraftMetrics.HasValue)
        {
            GovernmentContractAircraftMetrics metrics = lifecycleAircraftMetrics.Value;
            ServiceOffer = metrics.CreateServiceOffer();
        }

        // Validate runs after every property is assigned, so bad quantities or prices throw from
        // the constructor before the object can be used.
        Status = GovernmentDeliveryContractStatus.Active;
        Validate();
    }

    public string DeliveryId { get; }

    public string GovernmentContractId { get; }

    public string AircraftDesignId { get; }

    public SimulationDate StartedOn { get; }

    public SimulationDate EndsOn { get; }

    public int TotalUnitsRequired { get; }

    public int DeliveredUnits { get; private set; }

    /// <summary>
    /// Clamped at zero so callers never see a negative count.
    /// </summary>
    public int RemainingUnits => System.Math.Max(TotalUnitsRequired - DeliveredUnits, 0);

    public double UnitPrice { get; }

    public GovernmentContractRequirements? LifecycleRequirements { get; }

    public GovernmentContractAircraftMetrics? LifecycleAircraftMetrics { get; }

    public ServiceOfferSnapshot? ServiceOffer { get; }

    public LifecycleCostQuote? LifecycleCostQuote { get; }

    public double TotalContractValue { get; }

    public GovernmentDeliveryContractStatus Status { get; private set; }

    public SimulationDate? CompletedOn { get; private set; }

    public bool CompletionBonusGranted { get; private set; }

    public void Validate()
    {
        if (TotalUnitsRequired <= 0)
            throw new ArgumentOutOfRangeException(nameof(TotalUnitsRequired), "Total units must be > 0.");

        // The finiteness check comes first because NaN compares false against zero and would slip
        // past the negativity test.
        Numeric.ThrowIfNotFinite(UnitPrice, nameof(UnitPrice));
        if (UnitPrice < 0)
            throw new ArgumentOutOfRangeException(nameof(UnitPrice), "Unit price must be >= 0.");

        Numeric.ThrowIfNotFinite(TotalContractValue, nameof(TotalContractValue));
        if (TotalContractValue < 0)
            throw new ArgumentOutOfRangeException(nameof(TotalContractValue), "Total contract value must be >= 0.");
    }

    /// <summary>
    /// Returns how many units were actually accepted, capped at the remaining count. Example: total
    /// 10, delivered 8, offered 5 gives accepted 2 and delivered 10. The status becomes Completed
    /// with CompletedOn set to the month. Any later call returns 0.
    /// </summary>
    public int RegisterDeliveredUnits(int units, SimulationDate month)
    {
        if (Status != GovernmentDeliveryContractStatus.Active)
            return 0;

        if (units <= 0)
            return 0;

        int accepted = System.Math.Min(units, RemainingUnits);
        if (accepted <= 0)
            return 0;

        DeliveredUnits += accepted;
        if (DeliveredUnits >= TotalUnitsRequired)
        {
            DeliveredUnits = TotalUnitsRequired;
            Status = GovernmentDeliveryContractStatus.Completed;
            CompletedOn = month;
        }

        return accepted;
    }

    /// <summary>
    /// CompletedOn also receives the end month, so it holds the closing month for either outcome
    /// and Status tells them apart.
    /// </summary>
    public void MarkEnded(SimulationDate month)
    {
        if (Status != GovernmentDeliveryContractStatus.Active)
            return;

        Status = GovernmentDeliveryContractStatus.Ended;
        CompletedOn = month;
    }

    /// <summary>
    /// Sets the flag whatever the status, and repeated calls leave it true.
    /// </summary>
    public void MarkCompletionBonusGranted()
    {
        CompletionBonusGranted = true;
    }
}

/// <summary>
/// A per-month summary whose CompletionBonusGranted is a monetary amount, unlike the contract's
/// boolean flag of the same name.
/// </summary>
public sealed record GovernmentDeliveryProgressReport(
    bool HasActiveDeliveryContract,
    int DeliveredUnitsThisMonth,
    int TotalDeliveredUnits,
    int RemainingUnits,
    bool CompletedThisMonth,
    bool EndedThisMonth,
    double CompletionBonusGranted,
    string Message);

public sealed class SystemGovernmentContractRandomProvider : IGovernmentContractRandomProvider
{
    private readonly Random _random;

    /// <summary>
    /// A seed makes the sequence reproducible across runs; without one, Random picks its own seed.
    /// </summary>
    public SystemGovernmentContractRandomProvider(int? seed = null)
    {
        _random = seed.HasValue ? new Random(seed.Value) : new Random();
    }

    public int NextIntInclusive(int minInclusive, int maxInclusive)
    {
        if (maxInclusive < minInclusive)
            throw new ArgumentOutOfRangeException(nameof(maxInclusive), "Maximum inclusive value must be >= minimum inclusive value.");

        // Random.Next treats its upper bound as exclusive, so adding one makes the maximum
        // reachable: (1, 3) becomes Next(1, 4) and yields 1, 2 or 3.
        return _random.Next(minInclusive, maxInclusive + 1);
    }

    public double NextDouble() => _random.NextDouble();

    public double NextDouble(double minInclusive, double maxExclusive)
    {
        if (maxExclusive < minInclusive)
            throw new ArgumentOutOfRangeException(nameof(maxExclusive), "Maximum exclusive value must be >= minimum inclusive value.");

        // Scales a [0, 1) sample into [min, max); equal bounds always return the minimum.
        return minInclusive + (_random.NextDouble() * (maxExclusive - minInclusive));
    }
}
