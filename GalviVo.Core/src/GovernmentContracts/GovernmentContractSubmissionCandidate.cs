/*
 * Builds the aircraft entries a company submits against government contracts. The factory takes
 * either a catalog item or a concrete aircraft and determines its qualified categories. It then
 * condenses the aircraft into a GovernmentContractAircraftMetrics record, covering maximum speed
 * at the three band altitudes, certified range, bonus-adjusted reliability, runway length,
 * expected life hours and service costs. The candidate constructor normalizes the identifiers,
 * fills in a default development price breakdown and validates before returning.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Units;

namespace GalviVo.Core.GovernmentContracts;

/// <summary>
/// Pairs a candidate with the compliance report produced for it.
/// </summary>
public sealed record GovernmentContractSubmissionAssessment(
    GovernmentContractSubmissionCandidate Candidate,
    GovernmentContractComplianceReport Compliance);

public sealed class GovernmentContractSubmissionCandidate
{
    public GovernmentContractSubmissionCandidate(
        string designId,
        string displayName,
        AircraftLifecycleStage lifecycleStage,
        GovernmentContractAircraftMetrics metrics,
        GovernmentContractDevelopmentPriceBreakdown? developmentPriceBreakdown = null)
    {
        // Names are trimmed before storage, so " A1 " and "A1" give the same DesignId. Empty or
        // whitespace-only input throws.
        DesignId = string.IsNullOrWhiteSpace(designId)
            ? throw new ArgumentException("Design id cannot be empty.", nameof(designId))
            : designId.Trim();
        DisplayName = string.IsNullOrWhiteSpace(displayName)
            ? throw new ArgumentException("Display name cannot be empty.", nameof(displayName))
            : displayName.Trim();
        LifecycleStage = lifecycleStage;
        Metrics = metrics;
        // Without an explicit breakdown, one is built from the metrics' total development cost.
        DevelopmentPriceBreakdown = developmentPriceBreakdown
                                    ?? GovernmentContractDevelopmentPriceBreakdown.FromTotal(metrics.DevelopmentCost);

        // Runs last so that both the metrics and any defaulted breakdown are checked before the
        // constructor returns.
        Validate();
    }

    public string DesignId { get; }
    public string DisplayName { get; }
    public AircraftLifecycleStage LifecycleStage { get; }
    public GovernmentContractAircraftMetrics Metrics { get; }
    public GovernmentContractDevelopmentPriceBreakdown DevelopmentPriceBreakdown { get; }

    public void Validate()
    {
        Metrics.Validate();
        DevelopmentPriceBreakdown.Validate();
    }
}

public static class GovernmentContractSubmissionCandidateFactory
{
    /// <summary>
    /// Reuses the categories stored on the catalog item, or its year-specific list when a year is
    /// given. No service offer or fuel price override is passed, so BuildMetrics computes both.
    /// </summary>
    public static GovernmentContractSubmissionCandidate FromFactoryCatalogItem(
        FactoryAircraftTypeCatalogItem catalogItem,
        AircraftLifecycleStage lifecycleStage,
        GovernmentContractDevelopmentPriceBreakdown? developmentPriceBreakdown = null,
        int? qualificationYear = null,
        int companyQualityLevel = 0)
    {
        if (catalogItem is null)
            throw new ArgumentNullException(nameof(catalogItem));

        var aircraft = catalogItem.Aircraft;
        var categories = qualificationYear is null
            ? catalogItem.QualifiedCategories
            : catalogItem.GetQualifiedCategoriesForYear(qualificationYear.Value);
        var metrics = BuildMetrics(aircraft, categories, companyQualityLevel);

        return new GovernmentContractSubmissionCandidate(
            catalogItem.DesignId,
            catalogItem.DisplayName,
            lifecycleStage,
            metrics,
            developmentPriceBreakdown);
    }

    public static GovernmentContractSubmissionCandidate FromAircraft(
        string designId,
        string displayName,
        AircraftLifecycleStage lifecycleStage,
        Aircraft.Aircraft aircraft,
        GovernmentContractDevelopmentPriceBreakdown? developmentPriceBreakdown = null,
        int? qualificationYear = null,
        int companyQualityLevel = 0,
        ServiceOfferSnapshot? combinedServiceOffer = null,
        double? fuelPricePerKilogram = null)
    {
        if (aircraft is null)
            throw new ArgumentNullException(nameof(aircraft));

        // Categories are evaluated from the aircraft itself instead of being read from a catalog.
        var qualificationEvaluator = new AircraftCategoryQualificationEvaluator();
        var categories = qualificationYear is null
            ? qualificationEvaluator.GetQualifiedCategories(aircraft)
            : qualificationEvaluator.GetQualifiedCategories(aircraft, qualificationYear.Value);
        var metrics = BuildMetrics(
            aircraft,
            categories,
            companyQualityLevel,
            combinedServiceOffer,
            fuelPricePerKilogram);

        return new GovernmentContractSubmissionCandidate(
            designId,
            displayName,
            lifecycleStage,
            metrics,
            developmentPriceBreakdown);
    }

    /// <summary>
    /// The company reliability bonus is applied to the raw reliability in three places: the
    /// reported reliability, the default service offer and the expected life hours. All three
    /// therefore use the same adjusted value.
    /// </summary>
    private static GovernmentContractAircraftMetrics BuildMetrics(
        Aircraft.Aircraft aircraft,
        IReadOnlyList<AircraftCategory> qualifiedCategories,
        int companyQualityLevel,
        ServiceOfferSnapshot? combinedServiceOffer = null,
        double? fuelPricePerKilogram = null)
    {
        // These altitudes match the values returned by ToAltitudeMeters, so each band requirement
        // lines up with one sampled speed.
        var lowAltitudeSpeed = GetSpeedAtAltitude(aircraft.Performance, 0);
        var mediumAltitudeSpeed = GetSpeedAtAltitude(aircraft.Performance, 5000);
        var highAltitudeSpeed = GetSpeedAtAltitude(aircraft.Performance, 10000);
        var runwayLengthMeters = ResolveRunwayLengthMeters(aircraft.Airframe.Parameters.RunwayType);

        var certifiedRangeKilometers = AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(
            aircraft.TypeDefinition.NavigationEquipment,
            aircraft.Performance.RangeKilometers);
        // Keeps the family category when it is qualified; otherwise takes the first qualified
        // category.
        var aircraftType = ResolveLegacyAircraftType(
            aircraft.FamilyDefinition.Category,
            qualifiedCategories);
        // A supplied combined service offer replaces the engine lifecycle offer, and the per-event
        // price of whichever offer is used feeds ServicePricePerEvent.
        var serviceOffer = combinedServiceOffer ?? LifecycleCostCalculator.
            CreateEngineLifecycleServiceOffer(
                aircraft,
                HeadquartersBalance.ApplyCompanyReliabilityBonus(
                    aircraft.Performance.OverallReliability,
                    companyQualityLevel));
        return new GovernmentContractAircraftMetrics(
            AircraftType: aircraftType,
            MaximumSpeedLowAltitudeMetersPerSecond: lowAltitudeSpeed,
            MaximumSpeedMediumAltitudeMetersPerSecond: mediumAltitudeSpeed,
            MaximumSpeedHighAltitudeMetersPerSecond: highAltitudeSpeed,
            RangeKilometers: certifiedRangeKilometers,
            PayloadKilograms: aircraft.Performance.PayloadCapacity.Kilograms,
            Reliability: HeadquartersBalance.ApplyCompanyReliabilityBonus(
                aircraft.Performance.OverallReliability,
                companyQualityLevel),
            Maneuverability: aircraft.Airframe.Performance.Maneuverability,
            CrewSize: aircraft.Airframe.Parameters.CrewCount,
            RequiredRunwayLengthMeters: runwayLengthMeters,
            DevelopmentCost: aircraft.Development.DevelopmentCost,
            QualifiedAircraftTypes: qualifiedCategories,
            ExpectedLifeHours: LifecycleCalculator.CalculateExpectedLifeHours(
                aircraft.FamilyDefinition.Category,
                HeadquartersBalance.ApplyCompanyReliabilityBonus(
                    aircraft.Performance.OverallReliability,
                    companyQualityLevel),
                aircraft.TypeDefinition.ServiceIntervalHours,
                aircraft.TypeDefinition.ConstructionDurabilityLevel),
            ServiceIntervalHours: aircraft.TypeDefinition.ServiceIntervalHours,
            GuaranteedSupportMonths: aircraft.TypeDefinition.GuaranteedSupportMonths,
            FuelBurnKilogramsPerHour: aircraft.Performance.AverageCruiseFuelBurnKilogramsPerHour,
            UnitProductionCost: aircraft.Performance.CompleteProductionCost,
            FuelPricePerKilogram: fuelPricePerKilogram ??
                                  LifecycleCostCalculator.FuelPricePerKilogram(aircraft),
            ServicePricePerEvent: serviceOffer.ServicePricePerEvent,
            CombinedServiceOffer: serviceOffer);
    }

    /// <summary>
    /// Reads the maximum speed at an altitude from the performance curve. An exact point wins,
    /// altitudes outside the curve take the nearest end point, and anything between two points is
    /// interpolated linearly. A missing or empty curve gives 0.
    /// </summary>
    private static double GetSpeedAtAltitude(
        AircraftPerformanceReport performance,
        double altitudeMeters)
    {
        if (performance.MaxSpeedByAltitude is null || performance.MaxSpeedByAltitude.Count == 0)
            return 0d;

        // Sort a copy: the caller's list cannot be reordered in place.
        var points = new AircraftPerformancePoint[performance.MaxSpeedByAltitude.Count];
        for (var i = 0; i < points.Length; i++)
            points[i] = performance.MaxSpeedByAltitude[i];
        Array.Sort(points, (left, right) => left.AltitudeMeters.CompareTo(right.AltitudeMeters));
        // Altitudes within 1e-6 m of the requested one count as exact matches.
        for (var i = 0; i < points.Length; i++)
            if (System.Math.Abs(points[i].AltitudeMeters - altitudeMeters) <= 1e-6)
                return points[i].MaxSpeedMetersPerSecond;

        if (altitudeMeters <= points[0].AltitudeMeters)
            return points[0].MaxSpeedMetersPerSecond;
        if (altitudeMeters >= points[^1].AltitudeMeters)
            return points[^1].MaxSpeedMetersPerSecond;

        // For example, points at (0 m, 200 m/s) and (10000 m, 300 m/s) give t = 0.5 at 5000 m, so
        // the speed is 250 m/s.
        for (var i = 1; i < points.Length; i++)
        {
            var lower = points[i - 1];
            var upper = points[i];
            if (altitudeMeters < lower.AltitudeMeters || altitudeMeters > upper.AltitudeMeters)
                continue;

            var delta = upper.AltitudeMeters - lower.AltitudeMeters;
            // Zero-width segments from repeated altitudes are skipped to avoid dividing by zero.
            if (delta <= 1e-9)
                continue;

            var t = (altitudeMeters - lower.AltitudeMeters) / delta;
            return lower.MaxSpeedMetersPerSecond +
                   (upper.MaxSpeedMetersPerSecond - lower.MaxSpeedMetersPerSecond) * t;
        }

        return points[^1].MaxSpeedMetersPerSecond;
    }

    /// <summary>
    /// Maps a runway class to a length: Short is 500 m, Medium 1000 m, Long 2000 m, and any other
    /// value 1000 m.
    /// </summary>
    private static double ResolveRunwayLengthMeters(RunwayType runwayType) =>
        runwayType switch
        {
            RunwayType.Short => 500d,
            RunwayType.Medium => 1000d,
            RunwayType.Long => 2000d,
            _ => 1000d,
        };

    /// <summary>
    /// For example, family category A with qualified categories [B, A] gives A, and with [B, C]
    /// gives B. A null or empty list gives A.
    /// </summary>
    private static AircraftCategory ResolveLegacyAircraftType(
        AircraftCategory fallbackCategory,
        IReadOnlyList<AircraftCategory> qualifiedCategories)
    {
        if (qualifiedCategories is null || qualifiedCategories.Count == 0)
            return fallbackCategory;

        for (var i = 0; i < qualifiedCategories.Count; i++)
        {
            if (qualifiedCategories[i] == fallbackCategory)
                return fallbackCategory;
        }

        return qualifiedCategories[0];
    }
}
