/*
 * Immutable description of a candidate aircraft's performance and lifecycle economics used to
 * judge it against government contract requirements. The short constructor fills in a single
 * qualified type and leaves the economic fields at their defaults, while the full constructor
 * de-duplicates qualified types. CreateServiceOffer exposes the combined maintenance terms,
 * CreateContractServiceOffer shortens their support horizon to the contract's minimum when a
 * lifecycle model applies, and QuoteForContract feeds that offer into the lifecycle cost
 * calculation. Nothing is checked at construction; Validate must be called to enforce ranges and
 * catalog membership. A default instance has maintenance model version 0, so both
 * CreateServiceOffer and Validate reject it.
 */
using GalviVo.Core.Categories;

namespace GalviVo.Core.GovernmentContracts;

public readonly struct GovernmentContractAircraftMetrics
{
    /// <summary>
    /// Convenience form: the qualified types become just AircraftType, and life hours stay 0 with
    /// no combined offer. Validate then skips the maintenance-terms check, but CreateServiceOffer
    /// will throw.
    /// </summary>
    public GovernmentContractAircraftMetrics(
        AircraftCategory AircraftType,
        double MaximumSpeedLowAltitudeMetersPerSecond,
        double MaximumSpeedMediumAltitudeMetersPerSecond,
        double MaximumSpeedHighAltitudeMetersPerSecond,
        double RangeKilometers,
        double PayloadKilograms,
        double Reliability,
        double Maneuverability,
        int CrewSize,
        double RequiredRunwayLengthMeters,
        double DevelopmentCost)
        : this(
            AircraftType,
            MaximumSpeedLowAltitudeMetersPerSecond,
            MaximumSpeedMediumAltitudeMetersPerSecond,
            MaximumSpeedHighAltitudeMetersPerSecond,
            RangeKilometers,
            PayloadKilograms,
            Reliability,
            Maneuverability,
            CrewSize,
            RequiredRunwayLengthMeters,
            DevelopmentCost,
            new[] { AircraftType })
    {
    }

    /// <summary>
    /// Defaults include maintenance model version 2, a 1000-hour service interval, 120 support
    /// months and a fuel price of 0.65 per kilogram. None of the values are checked here.
    /// </summary>
    public GovernmentContractAircraftMetrics(
        AircraftCategory AircraftType,
        double MaximumSpeedLowAltitudeMetersPerSecond,
        double MaximumSpeedMediumAltitudeMetersPerSecond,
        double MaximumSpeedHighAltitudeMetersPerSecond,
        double RangeKilometers,
        double PayloadKilograms,
        double Reliability,
        double Maneuverability,
        int CrewSize,
        double RequiredRunwayLengthMeters,
        double DevelopmentCost,
        IReadOnlyList<AircraftCategory>? QualifiedAircraftTypes,
        double ExpectedLifeHours = 0,
        int ServiceIntervalHours = 1000,
        int GuaranteedSupportMonths = 120,
        double FuelBurnKilogramsPerHour = 0,
        double UnitProductionCost = 0,
        double FuelPricePerKilogram = 0.65,
        double? ServicePricePerEvent = null,
        int MaintenanceModelVersion = 2,
        GalviVo.Core.Fleet.ServiceOfferSnapshot? CombinedServiceOffer = null)
    {
        this.AircraftType = AircraftType;
        this.ExpectedLifeHours = ExpectedLifeHours;
        this.ServiceIntervalHours = ServiceIntervalHours;
        this.GuaranteedSupportMonths = GuaranteedSupportMonths;
        this.FuelBurnKilogramsPerHour = FuelBurnKilogramsPerHour;
        this.UnitProductionCost = UnitProductionCost;
        this.FuelPricePerKilogram = FuelPricePerKilogram;
        this.ServicePricePerEvent = ServicePricePerEvent;
        this.MaintenanceModelVersion = MaintenanceModelVersion;
        this.CombinedServiceOffer = CombinedServiceOffer;
        this.MaximumSpeedLowAltitudeMetersPerSecond = MaximumSpeedLowAltitudeMetersPerSecond;
        this.MaximumSpeedMediumAltitudeMetersPerSecond = MaximumSpeedMediumAltitudeMetersPerSecond;
        this.MaximumSpeedHighAltitudeMetersPerSecond = MaximumSpeedHighAltitudeMetersPerSecond;
        this.RangeKilometers = RangeKilometers;
        this.PayloadKilograms = PayloadKilograms;
        this.Reliability = Reliability;
        this.Maneuverability = Maneuverability;
        this.CrewSize = CrewSize;
        this.RequiredRunwayLengthMeters = RequiredRunwayLengthMeters;
        this.DevelopmentCost = DevelopmentCost;
        // Null means the aircraft qualifies only as its own type. A supplied list is
        // de-duplicated, so A, A, B becomes A, B. An empty list stays empty, and AircraftType is
        // not added to it.
        this.QualifiedAircraftTypes = QualifiedAircraftTypes is null
            ? new[] { AircraftType }
            : QualifiedAircraftTypes.Distinct().ToArray();
    }

    public AircraftCategory AircraftType { get; }
    public double ExpectedLifeHours { get; }
    public int ServiceIntervalHours { get; }
    public int GuaranteedSupportMonths { get; }
    public double FuelBurnKilogramsPerHour { get; }
    public double UnitProductionCost { get; }
    public double FuelPricePerKilogram { get; }
    public double? ServicePricePerEvent { get; }
    public int MaintenanceModelVersion { get; }
    public GalviVo.Core.Fleet.ServiceOfferSnapshot? CombinedServiceOffer { get; }

    public GalviVo.Core.Fleet.ServiceOfferSnapshot CreateServiceOffer()
    {
        // Version-1 offers assumed the entire pooled airframe group moved
        // together after a check. That rule cannot distinguish airframe and
        // installed-engine histories in multiple simultaneous maintenance
        // facilities, so contract lifecycle economics accepts only v2 terms.
        if (MaintenanceModelVersion != 2)
        {
            // Any version other than 2 throws before the combined offer is consulted, including
            // the 0 of a default instance.
            throw new InvalidOperationException(
                "Only separate airframe and installed-engine maintenance is supported.");
        }

        // Returns the stored snapshot itself; a version-2 metric built without combined terms
        // throws here.
        return CombinedServiceOffer
            ?? throw new InvalidOperationException("Combined engine maintenance terms are missing.");
    }

    public GalviVo.Core.Fleet.ServiceOfferSnapshot CreateContractServiceOffer(
        GovernmentContractRequirements requirements)
    {
        // Without a lifecycle model the offer is returned with its own support horizon unchanged.
        if (requirements.LifecycleModelVersion <= 0)
        {
            return CreateServiceOffer();
        }

        // Contract support starts only when deliveries begin. Keeping the prompt's
        // offer horizon while locking its procurement price would double-count the
        // same production-to-delivery interval in corporate support obligations.
        return CreateServiceOffer() with
        {
            GuaranteedSupportMonths = requirements.MinimumSupportMonths
        };
    }

    public GalviVo.Core.Contracts.LifecycleCostQuote QuoteForContract(
        GovernmentContractRequirements requirements,
        double purchasePrice)
    {
        // Operating life is derived from the contract minimum and this aircraft's expected life
        // hours. The purchase price is priced with this aircraft's fuel burn and fuel price, the
        // contract-adjusted service offer and the contract's monthly utilization.
        return GalviVo.Core.Contracts.LifecycleCostCalculator.Calculate(
            GalviVo.Core.Contracts.LifecycleCostCalculator.ExpectedOperatingLifeHours(
                requirements.MinimumExpectedLifeHours, ExpectedLifeHours),
            purchasePrice,
            FuelBurnKilogramsPerHour,
            FuelPricePerKilogram,
            CreateContractServiceOffer(requirements),
            requirements.UtilizationHoursPerMonth);
    }

    public double MaximumSpeedLowAltitudeMetersPerSecond { get; }
    public double MaximumSpeedMediumAltitudeMetersPerSecond { get; }
    public double MaximumSpeedHighAltitudeMetersPerSecond { get; }
    public double RangeKilometers { get; }
    public double PayloadKilograms { get; }
    public double Reliability { get; }
    public double Maneuverability { get; }
    public int CrewSize { get; }
    public double RequiredRunwayLengthMeters { get; }
    public double DevelopmentCost { get; }
    public IReadOnlyList<AircraftCategory> QualifiedAircraftTypes { get; }

    /// <summary>
    /// Any band value outside Low, Medium and High falls back to the medium-altitude speed.
    /// </summary>
    public double GetMaximumSpeedForBand(GovernmentContractSpeedAltitudeBand band) =>
        band switch
        {
            GovernmentContractSpeedAltitudeBand.Low => MaximumSpeedLowAltitudeMetersPerSecond,
            GovernmentContractSpeedAltitudeBand.Medium => MaximumSpeedMediumAltitudeMetersPerSecond,
            GovernmentContractSpeedAltitudeBand.High => MaximumSpeedHighAltitudeMetersPerSecond,
            _ => MaximumSpeedMediumAltitudeMetersPerSecond,
        };

    public void Validate()
    {
        // Checked first, so a default instance fails here before any other check.
        if (MaintenanceModelVersion != 2)
        {
            throw new ArgumentOutOfRangeException(nameof(MaintenanceModelVersion));
        }

        // Combined terms are mandatory once life hours are positive. Terms supplied with zero life
        // hours are still checked, so they must be version 2 and pass their own validation.
        if (ExpectedLifeHours > 0 || CombinedServiceOffer is not null)
        {
            if (CombinedServiceOffer is null || CombinedServiceOffer.MaintenanceModelVersion != 2)
            {
                throw new ArgumentException("Combined engine maintenance terms are required.");
            }

            CombinedServiceOffer.Validate();
        }

        GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
            ExpectedLifeHours, nameof(ExpectedLifeHours));
        GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
            FuelBurnKilogramsPerHour, nameof(FuelBurnKilogramsPerHour));
        GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
            UnitProductionCost, nameof(UnitProductionCost));
        GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
            FuelPricePerKilogram, nameof(FuelPricePerKilogram));
        // A null service price means no per-event price and is skipped; a supplied one must be
        // finite and non-negative.
        if (ServicePricePerEvent is not null)
        {
            GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
                ServicePricePerEvent.Value, nameof(ServicePricePerEvent));
        }

        // The service interval and the support months only matter for lifecycle costing, so they
        // are checked only when life hours are positive.
        if (ExpectedLifeHours > 0)
        {
            GalviVo.Core.Fleet.LifecycleCalculator.ValidateServiceInterval(ServiceIntervalHours);
            if (GuaranteedSupportMonths <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(GuaranteedSupportMonths));
            }
        }

        // The returned profile is unused; the call checks that AircraftType is known to the
        // catalog.
        AircraftCategoryCatalog.GetProfile(AircraftType);

        // Finiteness is checked before the range checks because NaN fails every comparison below:
        // NaN <= 0.0 is false, so a NaN range would otherwise pass.
        Math.Numeric.ThrowIfNotFinite(
            MaximumSpeedLowAltitudeMetersPerSecond, nameof(MaximumSpeedLowAltitudeMetersPerSecond));
        Math.Numeric.ThrowIfNotFinite(
            MaximumSpeedMediumAltitudeMetersPerSecond, nameof(MaximumSpeedMediumAltitudeMetersPerSecond));
        Math.Numeric.ThrowIfNotFinite(
            MaximumSpeedHighAltitudeMetersPerSecond, nameof(MaximumSpeedHighAltitudeMetersPerSecond));
        Math.Numeric.ThrowIfNotFinite(RangeKilometers, nameof(RangeKilometers));
        Math.Numeric.ThrowIfNotFinite(PayloadKilograms, nameof(PayloadKilograms));
        Math.Numeric.ThrowIfNotFinite(Reliability, nameof(Reliability));
        Math.Numeric.ThrowIfNotFinite(Maneuverability, nameof(Maneuverability));
        Math.Numeric.ThrowIfNotFinite(RequiredRunwayLengthMeters, nameof(RequiredRunwayLengthMeters));
        Math.Numeric.ThrowIfNotFinite(DevelopmentCost, nameof(DevelopmentCost));

        // All three speeds must be strictly positive. The exception always names the low-altitude
        // parameter, even when the medium or high value is the one that failed.
        if (MaximumSpeedLowAltitudeMetersPerSecond <= 0.0 ||
            MaximumSpeedMediumAltitudeMetersPerSecond <= 0.0 ||
            MaximumSpeedHighAltitudeMetersPerSecond <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(MaximumSpeedLowAltitudeMetersPerSecond),
                "All speed samples must be > 0.");
        }

        if (RangeKilometers <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(RangeKilometers), "Range must be > 0.");
        }

        // Zero payload is allowed, unlike range and runway length, which must be strictly
        // positive.
        if (PayloadKilograms < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(PayloadKilograms), "Payload must be >= 0.");
        }

        // Only a lower bound applies here; no upper limit on reliability is enforced.
        if (double.IsNaN(Reliability) || double.IsInfinity(Reliability) || Reliability < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(Reliability),
                "Reliability must be finite and nonnegative.");
        }

        if (Maneuverability < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(Maneuverability),
                "Maneuverability must be >= 0.");
        }

        // At least one crew member is required, so a crew size of 0 is rejected.
        if (CrewSize < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(CrewSize), "Crew size must be >= 1.");
        }

        if (RequiredRunwayLengthMeters <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(RequiredRunwayLengthMeters),
                "Required runway length must be > 0.");
        }

        if (DevelopmentCost < 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(DevelopmentCost),
                "Development cost must be >= 0.");
        }

        // Every qualified type must also be known to the catalog; an empty list passes without any
        // lookup.
        foreach (var qualifiedAircraftType in QualifiedAircraftTypes)
        {
            _ = AircraftCategoryCatalog.GetProfile(qualifiedAircraftType);
        }
    }
}
