/*
 * Defines plain settable snapshot types that mirror a government contract board, with its
 * contracts, requirements, submitted aircraft metrics, evaluation outcomes and delivery contracts,
 * alongside the runtime evaluator that checks one candidate aircraft against one set of
 * requirements. Evaluate validates both inputs, compares each hard requirement with a small
 * floating-point tolerance and collects a readable message for every miss rather than stopping at
 * the first. When lifecycle rules are active it also obtains a lifecycle cost quote, preferring a
 * locked quote, otherwise pricing through the injected pricing service, and reuses that same quote
 * when it builds the per-parameter bonuses. The compliance report and evaluation result then copy
 * those messages and bonuses into read-only arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Fleet;
using GalviVo.Core.Math;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

/// <summary>
/// At most one contract can be active here because ActiveContract is a single nullable reference,
/// while the expired, evaluated and delivery collections are lists that start empty rather than
/// null.
/// </summary>
public sealed class GovernmentContractBoardSnapshot
{
    public GovernmentContractSnapshot? ActiveContract { get; set; }

    public List<GovernmentContractSnapshot> ExpiredContracts { get; set; } = [];

    public List<GovernmentContractSnapshot> EvaluatedContracts { get; set; } = [];

    public List<GovernmentDeliveryContractSnapshot> ActiveDeliveryContracts { get; set; } = [];

    public List<GovernmentDeliveryContractSnapshot> ClosedDeliveryContracts { get; set; } = [];

    public int ContractSequence { get; set; }
}

public sealed class GovernmentContractSnapshot
{
    public string ContractId { get; set; } = string.Empty;

    public GovernmentContractRequirementsSnapshot Requirements { get; set; } = new();

    /// <summary>
    /// Null means no unit price is locked; the evaluator's lockedUnitPrice parameter treats null by
    /// asking the pricing service for a price instead.
    /// </summary>
    public double? LockedUnitPrice { get; set; }

    public ServiceOfferSnapshot? LockedServiceOffer { get; set; }

    public LifecycleCostQuote? LockedLifecycleCostQuote { get; set; }

    public int GeneratedOnYear { get; set; }

    public int GeneratedOnMonth { get; set; }

    public GovernmentContractStatus Status { get; set; }

    /// <summary>
    /// Accepted year and month are nullable as a pair, so both stay null until a contract has an
    /// acceptance date.
    /// </summary>
    public int? AcceptedOnYear { get; set; }

    public int? AcceptedOnMonth { get; set; }

    public double UpfrontFundingGranted { get; set; }

    public GovernmentContractSubmissionCandidateSnapshot? AcceptedSubmission { get; set; }

    public GovernmentContractEvaluationResultSnapshot? EvaluationResult { get; set; }
}

public sealed class GovernmentContractRequirementsSnapshot
{
    public ContractEconomicSnapshot? EconomicSnapshot { get; set; }

    public int LifecycleModelVersion { get; set; }

    public double MinimumExpectedLifeHours { get; set; }

    /// <summary>
    /// These defaults of 1000 hours, 120 months, 100 hours per month, 2 hours per flight and the
    /// "civil" profile apply whenever a snapshot is constructed without explicit values.
    /// </summary>
    public int MaximumServiceIntervalHours { get; set; } = 1000;

    public int MinimumSupportMonths { get; set; } = 120;

    public double UtilizationHoursPerMonth { get; set; } = 100d;

    public double AverageFlightHours { get; set; } = 2d;

    public string OperatingProfileId { get; set; } = "civil";

    public ProcurementPreference ProcurementPreference { get; set; }

    public double MaximumOperatingCostPerUnit { get; set; }

    public AircraftCategory RequiredAircraftType { get; set; }

    public GovernmentContractSpeedAltitudeBand SpeedAltitudeBand { get; set; }

    public double MinimumMaximumSpeedMetersPerSecond { get; set; }

    public double MinimumRangeKilometers { get; set; }

    public double MinimumPayloadKilograms { get; set; }

    public double MinimumReliability { get; set; }

    public double MinimumManeuverability { get; set; }

    public int MinimumCrewSize { get; set; }

    public double MaximumRequiredRunwayLengthMeters { get; set; }
}

public sealed class GovernmentContractSubmissionCandidateSnapshot
{
    public string DesignId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public AircraftLifecycleStage LifecycleStage { get; set; }

    public GovernmentContractAircraftMetricsSnapshot Metrics { get; set; } = new();

    public GovernmentContractDevelopmentPriceBreakdownSnapshot DevelopmentPriceBreakdown { get; set; } = new();
}

public sealed class GovernmentContractAircraftMetricsSnapshot
{
    public double ExpectedLifeHours { get; set; }

    /// <summary>
    /// Defaults here, including the fuel price per kilogram, apply whenever a metrics snapshot is
    /// created without explicit values.
    /// </summary>
    public int ServiceIntervalHours { get; set; } = 1000;

    public int GuaranteedSupportMonths { get; set; } = 120;

    public double FuelBurnKilogramsPerHour { get; set; }

    public double FuelPricePerKilogram { get; set; } = 0.65d;

    public double UnitProductionCost { get; set; }

    public double? ServicePricePerEvent { get; set; }

    public ServiceOfferSnapshot? CombinedServiceOffer { get; set; }

    public int MaintenanceModelVersion { get; set; } = 2;

    public AircraftCategory AircraftType { get; set; }

    public bool UsesDynamicCategoryQualification { get; set; }

    /// <summary>
    /// The runtime metrics list of this name is what Evaluate scans for the required category, so
    /// an empty list fails the category check.
    /// </summary>
    public List<AircraftCategory> QualifiedAircraftTypes { get; set; } = [];

    /// <summary>
    /// One top speed is stored per altitude band; the evaluator picks the band named in the
    /// requirements through GetMaximumSpeedForBand, so the other two bands do not affect that
    /// check.
    /// </summary>
    public double MaximumSpeedLowAltitudeMetersPerSecond { get; set; }

    public double MaximumSpeedMediumAltitudeMetersPerSecond { get; set; }

    public double MaximumSpeedHighAltitudeMetersPerSecond { get; set; }

    public double RangeKilometers { get; set; }

    public double PayloadKilograms { get; set; }

    public double Reliability { get; set; }

    public double Maneuverability { get; set; }

    public int CrewSize { get; set; }

    public double RequiredRunwayLengthMeters { get; set; }

    public double DevelopmentCost { get; set; }
}

/// <summary>
/// Mirrors the development price record struct, whose total is the plain sum of these three
/// components.
/// </summary>
public sealed class GovernmentContractDevelopmentPriceBreakdownSnapshot
{
    public double EnginePrice { get; set; }

    public double FamilyPrice { get; set; }

    public double TypePrice { get; set; }
}

/// <summary>
/// Stores one probabilistic award outcome: the final probability, the random roll taken against it,
/// and the per-parameter bonuses that produced it.
/// </summary>
public sealed class GovernmentContractEvaluationResultSnapshot
{
    public int EvaluatedOnYear { get; set; }

    public int EvaluatedOnMonth { get; set; }

    public bool IsSuccess { get; set; }

    public double FinalProbability { get; set; }

    public double RandomRoll { get; set; }

    public List<GovernmentContractParameterBonusSnapshot> ParameterBonuses { get; set; } = [];
}

public sealed class GovernmentContractParameterBonusSnapshot
{
    public GovernmentContractParameter Parameter { get; set; }

    /// <summary>
    /// For each parameter the required value, the actual value, the excess ratio and the bonus are
    /// stored side by side, so the bonus can be shown next to the numbers behind it.
    /// </summary>
    public double RequiredValue { get; set; }

    public double ActualValue { get; set; }

    public double ExcessRatio { get; set; }

    public double BonusValue { get; set; }
}

/// <summary>
/// Progress is tracked as DeliveredUnits out of TotalUnitsRequired; TotalContractValue is stored
/// separately from UnitPrice and nothing in this type recomputes it.
/// </summary>
public sealed class GovernmentDeliveryContractSnapshot
{
    public string DeliveryId { get; set; } = string.Empty;

    public string GovernmentContractId { get; set; } = string.Empty;

    public string AircraftDesignId { get; set; } = string.Empty;

    public ServiceOfferSnapshot? ServiceOffer { get; set; }

    public LifecycleCostQuote? LifecycleCostQuote { get; set; }

    /// <summary>
    /// Nullable copies of the requirements and metrics let a delivery keep the lifecycle inputs it
    /// was quoted with, independent of later changes to the source contract.
    /// </summary>
    public GovernmentContractRequirementsSnapshot? LifecycleRequirements { get; set; }

    public GovernmentContractAircraftMetricsSnapshot? LifecycleAircraftMetrics { get; set; }

    public int StartedOnYear { get; set; }

    public int StartedOnMonth { get; set; }

    public int EndsOnYear { get; set; }

    public int EndsOnMonth { get; set; }

    public int TotalUnitsRequired { get; set; }

    public int DeliveredUnits { get; set; }

    public double UnitPrice { get; set; }

    public double TotalContractValue { get; set; }

    public GovernmentDeliveryContractStatus Status { get; set; }

    public int? CompletedOnYear { get; set; }

    public int? CompletedOnMonth { get; set; }

    /// <summary>
    /// Set once a completion bonus has been paid for this delivery, so the same completion is not
    /// rewarded twice.
    /// </summary>
    public bool CompletionBonusGranted { get; set; }
}

public sealed class GovernmentContractComplianceEvaluator
{
    /// <summary>
    /// Lower-bound checks pass when actual plus 1e-9 reaches the minimum, so a range of
    /// 499.9999999999 km still meets 500 km; the runway check subtracts it instead because runway
    /// length is an upper limit.
    /// </summary>
    private const double Tolerance = 1e-9;

    private readonly IGovernmentContractPricingService _pricingService;

    public GovernmentContractComplianceEvaluator(
        IGovernmentContractPricingService? pricingService = null)
    {
        // Without an injected service, a GovernmentContractPricingService built with a null
        // argument supplies the fallback unit price.
        _pricingService = pricingService ?? new GovernmentContractPricingService(null);
    }

    /// <summary>
    /// Once both arguments pass the null and Validate checks, every requirement is tested and every
    /// miss appended, so one report lists all failures; serviceIntervalAlreadyAccepted skips only
    /// the service interval check.
    /// </summary>
    public GovernmentContractComplianceReport Evaluate(
        GovernmentContractRequirements requirements,
        GovernmentContractSubmissionCandidate candidate,
        double? lockedUnitPrice = null,
        LifecycleCostQuote? lockedLifecycleCostQuote = null,
        bool serviceIntervalAlreadyAccepted = false)
    {
        if (requirements is null)
        {
            throw new ArgumentNullException(nameof(requirements));
        }

        if (candidate is null)
        {
            throw new ArgumentNullException(nameof(candidate));
        }

        // Both Validate calls run before any comparison, so malformed input surfaces as an
        // exception rather than as an unmet requirement.
        requirements.Validate();
        candidate.Validate();

        var unmetRequirements = new List<string>();
        // Only InDevelopment and Completed stages are accepted; any other stage sets the report
        // flag to false and also adds a message, so MeetsAllRequirements becomes false as well.
        var isLifecycleStageAllowed =
            candidate.LifecycleStage == AircraftLifecycleStage.InDevelopment ||
            candidate.LifecycleStage == AircraftLifecycleStage.Completed;

        if (!isLifecycleStageAllowed)
        {
            unmetRequirements.Add("Aircraft in Concept stage cannot be submitted.");
        }

        var metrics = candidate.Metrics;
        // Starts as the locked quote; if it is null and the cost check runs, the quote computed
        // there is kept and passed on to CalculateBonuses so pricing is not repeated.
        var lifecycleCostQuote = lockedLifecycleCostQuote;
        var qualifies = false;
        // Linear scan for an exact match of the required category; the loop breaks on the first
        // hit.
        for (var index = 0; index < metrics.QualifiedAircraftTypes.Count; index++)
        {
            if (metrics.QualifiedAircraftTypes[index] == requirements.RequiredAircraftType)
            {
                qualifies = true;
                break;
            }
        }

        if (!qualifies)
        {
            unmetRequirements.Add(
                $"Aircraft does not qualify for requested category '{requirements.RequiredAircraftType}'.");
        }

        // Speed is compared for the requirement's altitude band only, for example the medium-band
        // speed when the band is medium.
        var actualMaximumSpeed = metrics.GetMaximumSpeedForBand(requirements.SpeedAltitudeBand);
        if (actualMaximumSpeed + Tolerance < requirements.MinimumMaximumSpeedMetersPerSecond)
        {
            unmetRequirements.Add(
                $"Max speed at {requirements.SpeedAltitudeBand} altitude ({actualMaximumSpeed:0.0} m/s) is below required {requirements.MinimumMaximumSpeedMetersPerSecond:0.0} m/s.");
        }

        if (metrics.RangeKilometers + Tolerance < requirements.MinimumRangeKilometers)
        {
            unmetRequirements.Add(
                $"Range {metrics.RangeKilometers:0.0} km is below required {requirements.MinimumRangeKilometers:0.0} km.");
        }

        if (metrics.PayloadKilograms + Tolerance < requirements.MinimumPayloadKilograms)
        {
            unmetRequirements.Add(
                $"Payload {metrics.PayloadKilograms:0.0} kg is below required {requirements.MinimumPayloadKilograms:0.0} kg.");
        }

        if (metrics.Reliability + Tolerance < requirements.MinimumReliability)
        {
            unmetRequirements.Add(
                $"Reliability {metrics.Reliability:0.000} is below required {requirements.MinimumReliability:0.000}.");
        }

        if (metrics.Maneuverability + Tolerance < requirements.MinimumManeuverability)
        {
            unmetRequirements.Add(
                $"Maneuverability {metrics.Maneuverability:0.0} is below required {requirements.MinimumManeuverability:0.0}.");
        }

        // Crew size is an integer, so it is compared exactly without the tolerance.
        if (metrics.CrewSize < requirements.MinimumCrewSize)
        {
            unmetRequirements.Add(
                $"Crew size {metrics.CrewSize} is below required {requirements.MinimumCrewSize}.");
        }

        // Runway length is an upper limit, so the tolerance is subtracted: 1500.0000000005 m
        // against a 1500 m maximum still passes.
        if (metrics.RequiredRunwayLengthMeters - Tolerance > requirements.MaximumRequiredRunwayLengthMeters)
        {
            unmetRequirements.Add(
                $"Required runway length {metrics.RequiredRunwayLengthMeters:0.0} m exceeds allowed {requirements.MaximumRequiredRunwayLengthMeters:0.0} m.");
        }

        // A lifecycle model version of zero skips the expected life, service interval and
        // operating cost checks together.
        if (requirements.LifecycleModelVersion > 0)
        {
            if (metrics.ExpectedLifeHours + Tolerance < requirements.MinimumExpectedLifeHours)
            {
                unmetRequirements.Add("Expected life is below contractual minimum.");
            }

            if (!serviceIntervalAlreadyAccepted &&
                metrics.ServiceIntervalHours < requirements.MinimumServiceIntervalHours)
            {
                unmetRequirements.Add("Service interval is below contractual minimum.");
            }

            // The cost check runs if either the pricing model version is positive or whole-life
            // cost is preferred, so a WholeLifeCost contract with pricing version zero is still
            // cost checked.
            if (requirements.PricingModelVersion > 0 ||
                requirements.ProcurementPreference == ProcurementPreference.WholeLifeCost)
            {
                // The quote is computed only when no locked quote was given; a locked quote is
                // used unchanged.
                lifecycleCostQuote ??= Quote(requirements, metrics, lockedUnitPrice);

                var economicCost = EconomicCost(requirements, lifecycleCostQuote);
                var economicLimit = EconomicLimit(requirements);
                // Costs are compared per hour: the quote's operating cost per hour against the
                // requirement's maximum per hour, with the tolerance added to the limit.
                if (economicCost > economicLimit + Tolerance)
                {
                    unmetRequirements.Add("Operational costs exceed customer budget.");
                }
            }
        }

        // Bonuses are built even when requirements are unmet, so a failing candidate still reports
        // how far each parameter is from its threshold.
        var parameterBonuses = CalculateBonuses(
            requirements,
            metrics,
            lockedUnitPrice,
            lifecycleCostQuote);

        return new GovernmentContractComplianceReport(
            isLifecycleStageAllowed,
            unmetRequirements,
            parameterBonuses);
    }

    /// <summary>
    /// Returns seven bonuses in a fixed order, plus an eighth whole-life cost bonus only when the
    /// lifecycle model version is positive and whole-life cost is the preference, a narrower
    /// condition than Evaluate's cost check.
    /// </summary>
    public IReadOnlyList<GovernmentContractParameterBonus> CalculateBonuses(
        GovernmentContractRequirements requirements,
        GovernmentContractAircraftMetrics metrics,
        double? lockedUnitPrice = null,
        LifecycleCostQuote? lockedLifecycleCostQuote = null)
    {
        if (requirements is null)
        {
            throw new ArgumentNullException(nameof(requirements));
        }

        requirements.Validate();
        metrics.Validate();

        // Six parameters reward exceeding a minimum and runway length rewards staying under a
        // maximum, matching the direction of the checks in Evaluate.
        var bonuses = new List<GovernmentContractParameterBonus>(7)
        {
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.MaximumSpeed,
                requirements.MinimumMaximumSpeedMetersPerSecond,
                metrics.GetMaximumSpeedForBand(requirements.SpeedAltitudeBand)),
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.Range,
                requirements.MinimumRangeKilometers,
                metrics.RangeKilometers),
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.Payload,
                requirements.MinimumPayloadKilograms,
                metrics.PayloadKilograms),
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.Reliability,
                requirements.MinimumReliability,
                metrics.Reliability),
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.Maneuverability,
                requirements.MinimumManeuverability,
                metrics.Maneuverability),
            GovernmentContractProbabilityCalculator.CreateHigherIsBetterBonus(
                GovernmentContractParameter.CrewSize,
                requirements.MinimumCrewSize,
                metrics.CrewSize),
            GovernmentContractProbabilityCalculator.CreateLowerIsBetterBonus(
                GovernmentContractParameter.RunwayLength,
                requirements.MaximumRequiredRunwayLengthMeters,
                metrics.RequiredRunwayLengthMeters)
        };

        if (requirements.LifecycleModelVersion > 0 &&
            requirements.ProcurementPreference == ProcurementPreference.WholeLifeCost)
        {
            bonuses.Add(
                GovernmentContractProbabilityCalculator.CreateLowerIsBetterBonus(
                    GovernmentContractParameter.WholeLifeCost,
                    EconomicLimit(requirements),
                    EconomicCost(requirements, lockedLifecycleCostQuote ?? Quote(requirements, metrics, lockedUnitPrice))));
        }

        return bonuses;
    }

    /// <summary>
    /// The economic cost is the quote's operating cost per hour.
    /// </summary>
    private static double EconomicCost(
        GovernmentContractRequirements requirements,
        LifecycleCostQuote quote)
    {
        return quote.OperationCostsPerHour;
    }

    /// <summary>
    /// The limit is the requirement's maximum operating cost per hour, the same unit as
    /// EconomicCost.
    /// </summary>
    private static double EconomicLimit(GovernmentContractRequirements requirements)
    {
        return requirements.MaximumOperationCostPerHour;
    }

    /// <summary>
    /// A locked unit price is used as is; otherwise the unit price comes from the pricing service's
    /// quote for these requirements with an argument of 1, and the metrics turn that price into a
    /// lifecycle quote.
    /// </summary>
    private LifecycleCostQuote Quote(
        GovernmentContractRequirements requirements,
        GovernmentContractAircraftMetrics metrics,
        double? lockedUnitPrice)
    {
        return metrics.QuoteForContract(
            requirements,
            lockedUnitPrice ?? _pricingService.CalculateQuote(requirements, 1).UnitPrice);
    }
}

/// <summary>
/// Holds copies of the messages and bonuses, so changing the source lists after construction does
/// not change the report.
/// </summary>
public sealed class GovernmentContractComplianceReport
{
    private readonly IReadOnlyList<string> _unmetRequirements;
    private readonly IReadOnlyList<GovernmentContractParameterBonus> _parameterBonuses;

    public GovernmentContractComplianceReport(
        bool isLifecycleStageAllowed,
        IEnumerable<string> unmetRequirements,
        IEnumerable<GovernmentContractParameterBonus> parameterBonuses)
    {
        if (unmetRequirements is null)
        {
            throw new ArgumentNullException(nameof(unmetRequirements));
        }

        if (parameterBonuses is null)
        {
            throw new ArgumentNullException(nameof(parameterBonuses));
        }

        IsLifecycleStageAllowed = isLifecycleStageAllowed;
        // Blank or whitespace messages are dropped, so only non-blank entries make
        // MeetsAllRequirements false.
        _unmetRequirements = unmetRequirements
            .Where(static item => !string.IsNullOrWhiteSpace(item))
            .ToArray();
        _parameterBonuses = parameterBonuses.ToArray();
    }

    public bool IsLifecycleStageAllowed { get; }

    public bool MeetsAllRequirements => _unmetRequirements.Count == 0;

    /// <summary>
    /// For reports from Evaluate this matches MeetsAllRequirements, since a disallowed stage also
    /// adds a message; a report built directly can have the flag false with no messages.
    /// </summary>
    public bool IsSelectableInUi => IsLifecycleStageAllowed && MeetsAllRequirements;

    public IReadOnlyList<string> UnmetRequirements => _unmetRequirements;

    public IReadOnlyList<GovernmentContractParameterBonus> ParameterBonuses => _parameterBonuses;
}

public readonly record struct GovernmentContractDevelopmentPriceBreakdown(
    double EnginePrice,
    double FamilyPrice,
    double TypePrice)
{
    public double TotalPrice => EnginePrice + FamilyPrice + TypePrice;

    /// <summary>
    /// The whole amount goes into TypePrice and negatives become zero: 1200 gives (0, 0, 1200) and
    /// -50 gives (0, 0, 0).
    /// </summary>
    public static GovernmentContractDevelopmentPriceBreakdown FromTotal(double totalPrice)
    {
        return new GovernmentContractDevelopmentPriceBreakdown(
            0d,
            0d,
            System.Math.Max(0d, totalPrice));
    }

    /// <summary>
    /// Each component is checked for finiteness first, then for being non-negative, in the order
    /// engine, family, type; the first failure throws.
    /// </summary>
    public void Validate()
    {
        Numeric.ThrowIfNotFinite(EnginePrice, nameof(EnginePrice));
        Numeric.ThrowIfNotFinite(FamilyPrice, nameof(FamilyPrice));
        Numeric.ThrowIfNotFinite(TypePrice, nameof(TypePrice));

        if (EnginePrice < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(EnginePrice), "Engine price must be >= 0.");
        }

        if (FamilyPrice < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(FamilyPrice), "Family price must be >= 0.");
        }

        if (TypePrice < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(TypePrice), "Type price must be >= 0.");
        }
    }
}

public sealed class GovernmentContractEvaluationResult
{
    private readonly IReadOnlyList<GovernmentContractParameterBonus> _parameterBonuses;

    public GovernmentContractEvaluationResult(
        SimulationDate evaluatedOn,
        bool isSuccess,
        double finalProbability,
        double randomRoll,
        IEnumerable<GovernmentContractParameterBonus> parameterBonuses)
    {
        if (parameterBonuses is null)
        {
            throw new ArgumentNullException(nameof(parameterBonuses));
        }

        EvaluatedOn = evaluatedOn;
        IsSuccess = isSuccess;
        FinalProbability = finalProbability;
        RandomRoll = randomRoll;
        // Bonuses are copied into an array so the result does not change with the caller's
        // collection.
        _parameterBonuses = parameterBonuses.ToArray();
    }

    public SimulationDate EvaluatedOn { get; }

    public bool IsSuccess { get; }

    public double FinalProbability { get; }

    /// <summary>
    /// A fixed 0.5 is subtracted with no clamping, so a final probability of 0.72 gives 0.22 and
    /// 0.35 gives -0.15.
    /// </summary>
    public double BonusProbability => FinalProbability - 0.5d;

    public double RandomRoll { get; }

    public IReadOnlyList<GovernmentContractParameterBonus> ParameterBonuses => _parameterBonuses;
}
