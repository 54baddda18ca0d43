/*
 * Holds the frozen terms of a service offer: service interval, support period, per-event price,
 * hourly repair and downtime costs, spare-parts quantity and price, and installed-engine
 * maintenance. Equality and hashing compare the scalar terms together and the engine groups in
 * order. Validate checks each term and requires the per-event price to match quantity times unit
 * price. It also requires the engine groups to line up with the primary engine terms and to add up
 * to EngineCount.
 */
namespace GalviVo.Core.Fleet;

using Math = System.Math;

public sealed record ServiceOfferSnapshot(
    int ServiceIntervalHours,
    int GuaranteedSupportMonths,
    double ServicePricePerEvent,
    double ExpectedRepairCostPerHour,
    double DowntimeCostPerHour)
{
    public int MaintenanceModelVersion { get; init; } = 2;

    public int SparePartsPerService { get; init; }

    public double SparePartUnitPrice { get; init; }

    public string AirframePartsGroupId { get; init; } = string.Empty;

    public EngineMaintenanceSpecification? EngineMaintenance { get; init; }

    public int EngineCount { get; init; } = 1;

    public IReadOnlyList<InstalledEngineGroupOffer> EngineGroups { get; init; } =
        Array.Empty<InstalledEngineGroupOffer>();

    /// <summary>
    /// Packs the scalar terms into one boxed tuple so that Equals and GetHashCode compare them in a
    /// single step, with the last four nested in an inner tuple.
    /// </summary>
    private object ScalarIdentity =>
        (ServiceIntervalHours, GuaranteedSupportMonths, ServicePricePerEvent,
         ExpectedRepairCostPerHour, DowntimeCostPerHour, MaintenanceModelVersion,
         SparePartsPerService, (SparePartUnitPrice, AirframePartsGroupId,
          EngineMaintenance, EngineCount));

    /// <summary>
    /// Replaces the record's generated equality so that EngineGroups is compared element by
    /// element, in order, rather than by list reference.
    /// </summary>
    public bool Equals(ServiceOfferSnapshot? other) =>
        other is not null &&
        ScalarIdentity.Equals(other.ScalarIdentity) &&
        EngineGroups.SequenceEqual(other.EngineGroups);

    public override int GetHashCode()
    {
        var hash = ScalarIdentity.GetHashCode();
        // Folds each group's hash in order with a factor of 31, so the same groups in another
        // order usually hash differently, in keeping with the ordered SequenceEqual.
        foreach (var group in EngineGroups) hash = hash * 31 + group.GetHashCode();

        return hash;
    }

    public void Validate()
    {
        LifecycleCalculator.ValidateServiceInterval(ServiceIntervalHours);

        if (GuaranteedSupportMonths <= 0)
            throw new ArgumentOutOfRangeException(nameof(GuaranteedSupportMonths));

        LifecycleCalculator.RequireFiniteNonNegative(
            ServicePricePerEvent, nameof(ServicePricePerEvent));
        LifecycleCalculator.RequireFiniteNonNegative(
            ExpectedRepairCostPerHour, nameof(ExpectedRepairCostPerHour));
        LifecycleCalculator.RequireFiniteNonNegative(
            DowntimeCostPerHour, nameof(DowntimeCostPerHour));

        if (MaintenanceModelVersion != 2)
        {
            throw new ArgumentOutOfRangeException(
                nameof(MaintenanceModelVersion));
        }

        if (SparePartsPerService is <= 0 or > 11)
            throw new ArgumentOutOfRangeException(nameof(SparePartsPerService));

        LifecycleCalculator.RequireFiniteNonNegative(
            SparePartUnitPrice, nameof(SparePartUnitPrice));
        var expectedServicePrice = SparePartsPerService * SparePartUnitPrice;
        LifecycleCalculator.RequireFiniteNonNegative(
            expectedServicePrice, nameof(SparePartUnitPrice));
        // The tolerance is one part in a billion of the expected price, but never below 1e-9. For
        // example, 4 parts at 250 give 1000 and a tolerance of 1e-6, so a price of 1000.01 is
        // rejected.
        if (Math.Abs(ServicePricePerEvent - expectedServicePrice) >
            Math.Max(1d, expectedServicePrice) *
            1e-9)
        {
            throw new ArgumentException(
                "Service price must equal the frozen spare-parts quantity times unit price.",
                nameof(ServicePricePerEvent));
        }

        if (EngineCount is <= 0 or > 6)
            throw new ArgumentOutOfRangeException(nameof(EngineCount));

        if (string.IsNullOrWhiteSpace(AirframePartsGroupId))
            throw new ArgumentException("An airframe parts group is required.");

        if (EngineMaintenance is null)
            throw new ArgumentException("Frozen installed-engine maintenance terms are required.");

        EngineMaintenance.Validate();

        if (EngineGroups is null)
            throw new ArgumentException("Installed-engine group collection is required.");

        // When no groups are listed, the first-group match and the engine-count checks are
        // skipped.
        if (EngineGroups.Count == 0) return;

        // A null first group also fails here, with this message, before the loop's own null check
        // is reached.
        if (EngineGroups[0]?.Maintenance != EngineMaintenance)
        {
            throw new ArgumentException(
                "Primary engine terms must match the first installed group.");
        }

        var totalEngines = 0;
        var groupIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var group in EngineGroups)
        {
            if (group is null)
                throw new ArgumentException("Missing installed-engine group.");

            group.Validate();
            if (!groupIds.Add(group.GroupId))
                throw new ArgumentException("Duplicate installed-engine group.");
            // An overflow of the running engine total throws instead of wrapping; for example,
            // groups of 2 and 2 must meet an EngineCount of 4.
            totalEngines = checked(totalEngines + group.Count);
        }

        if (totalEngines != EngineCount)
        {
            throw new ArgumentException(
                "Installed-engine groups must cover every motor.");
        }
    }
}
