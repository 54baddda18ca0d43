/*
 * Models one government contract's lifecycle. It starts Available for six months from generation.
 * From there, Accept moves it to Accepted and Expire moves it to Expired; after acceptance,
 * SetEvaluationResult moves it to Evaluated. Accept records the submission and the funding, and
 * sets an evaluation date six months later. LockUnitPrice fixes the price once. When the
 * requirements use a lifecycle model and a submission is already accepted, it also locks a service
 * offer and a lifecycle cost quote, so it should run after Accept for those to be filled.
 */
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

public sealed class GovernmentContract
{
    public GovernmentContract(
        string contractId,
        SimulationDate generatedOn,
        GovernmentContractRequirements requirements)
    {
        // Whitespace-only ids are rejected; valid ids are stored trimmed, so " C1 " becomes "C1".
        if (string.IsNullOrWhiteSpace(contractId))
        {
            throw new ArgumentException("Contract id cannot be empty.", nameof(contractId));
        }

        ContractId = contractId.Trim();
        GeneratedOn = generatedOn;
        Requirements = requirements ?? throw new ArgumentNullException(nameof(requirements));
        // Month-granular window: a contract generated in month 3 expires in month 9, and
        // IsOnOrAfter makes acceptance in month 9 itself fail.
        AvailabilityExpiresOn = generatedOn.AddMonths(6);
        Status = GovernmentContractStatus.Available;
        // Runs after every field is set, so a validation failure aborts construction and no
        // half-checked contract escapes.
        Requirements.Validate();
    }

    public string ContractId { get; }
    public SimulationDate GeneratedOn { get; }
    public SimulationDate AvailabilityExpiresOn { get; }
    public GovernmentContractRequirements Requirements { get; }
    public GovernmentContractStatus Status { get; private set; }
    public SimulationDate? AcceptedOn { get; private set; }
    public SimulationDate? EvaluationDueOn { get; private set; }
    public GovernmentContractSubmissionCandidate? AcceptedSubmission { get; private set; }
    public double UpfrontFundingGranted { get; private set; }

    public double? LockedUnitPrice { get; private set; }
    public GalviVo.Core.Fleet.ServiceOfferSnapshot? LockedServiceOffer { get; private set; }
    public GalviVo.Core.Contracts.LifecycleCostQuote? LockedLifecycleCostQuote { get; private set; }

    public void LockUnitPrice(
        double unitPrice,
        GalviVo.Core.Fleet.ServiceOfferSnapshot? serviceOffer = null,
        GalviVo.Core.Contracts.LifecycleCostQuote? lifecycleCostQuote = null)
    {
        var economicSnapshot = Requirements.EconomicSnapshot;
        // Tolerance is half a cent: a snapshot price of 1000.00 accepts 1000.004 but rejects
        // 1000.01. A NaN price passes this comparison and is caught by the finiteness check below
        // instead.
        if (economicSnapshot is not null &&
            System.Math.Abs(unitPrice - economicSnapshot.OfferedUnitPrice) > 0.005)
        {
            throw new InvalidOperationException(
                "Government price differs from its economic snapshot.");
        }

        GalviVo.Core.Fleet.LifecycleCalculator.RequireFiniteNonNegative(
            unitPrice, nameof(unitPrice));
        // The lock is one-shot, so the derived offer and quote below are computed at most once.
        if (LockedUnitPrice is not null)
        {
            throw new InvalidOperationException("Price is already locked.");
        }

        LockedUnitPrice = unitPrice;
        // If the lifecycle model version is 0 or no submission has been accepted yet, the offer
        // and quote stay null, and because the price cannot be relocked they stay null afterwards.
        if (Requirements.LifecycleModelVersion > 0 && AcceptedSubmission is not null)
        {
            var metrics = AcceptedSubmission.Metrics;
            // A caller-supplied offer wins. Otherwise the submission's offer is used, which throws
            // unless its maintenance model is version 2 with combined terms.
            LockedServiceOffer = serviceOffer ?? metrics.CreateServiceOffer();
            // Operating life comes from the requirement minimum and the aircraft's own life hours,
            // then is priced with fuel, service terms and monthly utilization.
            LockedLifecycleCostQuote = lifecycleCostQuote ??
                GalviVo.Core.Contracts.LifecycleCostCalculator.Calculate(
                    GalviVo.Core.Contracts.LifecycleCostCalculator
                        .ExpectedOperatingLifeHours(
                            Requirements.MinimumExpectedLifeHours,
                            metrics.ExpectedLifeHours),
                    unitPrice,
                    metrics.FuelBurnKilogramsPerHour,
                    metrics.FuelPricePerKilogram,
                    LockedServiceOffer,
                    Requirements.UtilizationHoursPerMonth);
        }
    }

    public GovernmentContractEvaluationResult? EvaluationResult { get; private set; }

    public void Accept(
        SimulationDate acceptedOn,
        GovernmentContractSubmissionCandidate submission,
        double upfrontFundingGranted)
    {
        // Only Available contracts can be accepted; Expired, Accepted and Evaluated ones all
        // throw.
        if (Status != GovernmentContractStatus.Available)
        {
            throw new InvalidOperationException(
                $"Contract '{ContractId}' is in status '{Status}' and cannot be accepted.");
        }

        if (IsOnOrAfter(acceptedOn, AvailabilityExpiresOn))
        {
            throw new InvalidOperationException(
                $"Contract '{ContractId}' is no longer available.");
        }

        submission.Validate();
        // Funding must be finite and at least zero; zero funding is allowed.
        Math.Numeric.ThrowIfNotFinite(upfrontFundingGranted, nameof(upfrontFundingGranted));
        if (upfrontFundingGranted < 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(upfrontFundingGranted),
                "Upfront funding must be >= 0.");
        }

        Status = GovernmentContractStatus.Accepted;
        AcceptedOn = acceptedOn;
        // Evaluation falls due six months after acceptance, independent of the availability
        // window.
        EvaluationDueOn = acceptedOn.AddMonths(6);
        AcceptedSubmission = submission;
        UpfrontFundingGranted = upfrontFundingGranted;
    }

    public void Expire()
    {
        // Expire is a no-op for anything not Available, so it can be called repeatedly and never
        // undoes an acceptance. It checks no date; the caller decides when to expire.
        if (Status != GovernmentContractStatus.Available)
        {
            return;
        }

        Status = GovernmentContractStatus.Expired;
    }

    public void SetEvaluationResult(GovernmentContractEvaluationResult evaluationResult)
    {
        // Only Accepted contracts can be evaluated, so a result can be set once and an evaluated
        // contract cannot be evaluated again.
        if (Status != GovernmentContractStatus.Accepted)
        {
            throw new InvalidOperationException(
                $"Contract '{ContractId}' is in status '{Status}' and cannot be evaluated.");
        }

        EvaluationResult = evaluationResult ?? throw new ArgumentNullException(nameof(evaluationResult));
        Status = GovernmentContractStatus.Evaluated;
    }

    private static bool IsOnOrAfter(SimulationDate left, SimulationDate right)
    {
        // Converts year and month to a running month count: year 5 month 12 gives 4*12+11 = 59 and
        // year 6 month 1 gives 60, so the later date compares greater.
        var leftAbsolute = (left.Year - 1) * 12 + (left.Month - 1);
        var rightAbsolute = (right.Year - 1) * 12 + (right.Month - 1);
        return leftAbsolute >= rightAbsolute;
    }
}
