/*
 * Runs government procurement in two linked stages, with the board as the only owner of their
 * state: a single tender held in ActiveContract, and delivery contracts that successful tenders
 * spawn. ProcessMonth advances both once per simulated month: first it closes deliveries whose
 * window has run out, then it expires or evaluates the tender, and last it issues a January
 * tender. Between monthly calls, the player checks designs with GetSubmissionAssessments, commits
 * one with TryAcceptActiveContract, and pays off orders with DeliverFromInventory or
 * ProcessDeliveryFromInventory. CreateSnapshot and RestoreSnapshot turn the tender, the four
 * history lists and the sequence counter into save objects and back, and restoring rebuilds each
 * contract by replaying its transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

/// <summary>
/// Runs the government contract cycle: one tender at a time is offered, accepted with a design,
/// evaluated when due and, on success, turned into a delivery contract filled from the warehouse.
/// Finished tenders and deliveries are kept for the past-orders view and the save.
/// </summary>
public sealed class GovernmentContractBoard
{
    /// <summary>
    /// Share of the design's development price paid on acceptance; the contracts tab shows the
    /// same 75% as its estimate.
    /// </summary>
    private const double UpfrontFundingShare = 0.75;

    /// <summary>
    /// Share of the total contract value paid with the last unit; the delivery card shows the same
    /// 10%.
    /// </summary>
    private const double CompletionBonusShare = 0.10;

    /// <summary>
    /// An awarded order runs for two years and asks for a batch drawn from this range.
    /// </summary>
    private const int DeliveryWindowMonths = 24;
    /// <summary>
    /// Both bounds are inclusive through NextIntInclusive, so an award asks for 10 to 40 units. For
    /// example, 40 units at a locked 1,000,000 each give a contract value of 40,000,000 and a
    /// completion bonus of 4,000,000.
    /// </summary>
    private const int MinDeliveryUnits = 10;
    private const int MaxDeliveryUnits = 40;

    /// <summary>
    /// Called only from ProcessMonth, in a January with no open tender, and passed the sequence
    /// number that was just incremented.
    /// </summary>
    private readonly IGovernmentContractGenerator _generator;
    /// <summary>
    /// Supplies the evaluation roll and the size of each awarded batch, and is the only randomness
    /// the board uses.
    /// </summary>
    private readonly IGovernmentContractRandomProvider _random;
    /// <summary>
    /// Serves three callers: the assessment list, the acceptance check and the bonus scoring at
    /// evaluation, so all three judge a design by the same rules.
    /// </summary>
    private readonly GovernmentContractComplianceEvaluator _complianceEvaluator;
    /// <summary>
    /// Prices the unit at acceptance, and also prices deliveries whose tender has no locked price.
    /// </summary>
    private readonly IGovernmentContractPricingService _pricingService;

    /// <summary>
    /// Tenders that reached their availability deadline while still Available, kept in expiry
    /// order.
    /// </summary>
    private readonly List<GovernmentContract> _expiredContracts = new();
    /// <summary>
    /// Tenders that were accepted and then scored, whether won or lost.
    /// </summary>
    private readonly List<GovernmentContract> _evaluatedContracts = new();
    /// <summary>
    /// Open deliveries in award order. New awards are appended, so index 0 is always the oldest,
    /// and ActiveDeliveryContract and the automatic delivery rely on that.
    /// </summary>
    private readonly List<GovernmentDeliveryContract> _activeDeliveryContracts = new();
    /// <summary>
    /// Deliveries that were completed or whose window ended. Both paths append here after removing
    /// the delivery from the active list.
    /// </summary>
    private readonly List<GovernmentDeliveryContract> _closedDeliveryContracts = new();
    /// <summary>
    /// Incremented before each generation, so the first tender gets 1. It is saved and restored so
    /// that ids keep counting after a load.
    /// </summary>
    private int _contractSequence;

    public GovernmentContractBoard(
        IGovernmentContractGenerator generator,
        IGovernmentContractRandomProvider random,
        GovernmentContractComplianceEvaluator complianceEvaluator = null,
        IGovernmentContractPricingService pricingService = null)
    {
        // The generator and random provider are required. The two services fall back to defaults,
        // and the pricing default must exist before the evaluator default below is built from it.
        _generator = generator ?? throw new ArgumentNullException(nameof(generator));
        _random = random ?? throw new ArgumentNullException(nameof(random));
        _pricingService = pricingService ?? new GovernmentContractPricingService();
        // The default evaluator prices unlocked quotes with the same service the board locks
        // prices with, so the checked cost and the locked cost agree.
        _complianceEvaluator = complianceEvaluator ?? new GovernmentContractComplianceEvaluator(_pricingService);
    }

    /// <summary>
    /// The tender that is open or awaiting evaluation; null between tenders.
    /// </summary>
    public GovernmentContract ActiveContract { get; private set; }

    /// <summary>
    /// Returns the live list through a read-only interface, so callers see later additions without
    /// asking again.
    /// </summary>
    public IReadOnlyList<GovernmentContract> ExpiredContracts => _expiredContracts;

    public IReadOnlyList<GovernmentContract> EvaluatedContracts => _evaluatedContracts;

    /// <summary>
    /// Same live view as the other lists, in award order.
    /// </summary>
    public IReadOnlyList<GovernmentDeliveryContract> ActiveDeliveryContracts => _activeDeliveryContracts;

    public IReadOnlyList<GovernmentDeliveryContract> ClosedDeliveryContracts => _closedDeliveryContracts;

    /// <summary>
    /// The oldest open delivery, the one the workflow header and the automatic delivery work on.
    /// </summary>
    public GovernmentDeliveryContract ActiveDeliveryContract =>
        _activeDeliveryContracts.Count == 0 ? null : _activeDeliveryContracts[0];

    /// <summary>
    /// Ends deliveries whose window has closed, expires or evaluates the active tender when its
    /// month comes, then issues a new tender in January when none is active.
    /// </summary>
    public GovernmentContractMonthlyUpdate ProcessMonth(SimulationDate currentDate)
    {
        // Each slot stays null unless its step happens this month, so the returned update shows
        // exactly what changed.
        var events = new List<string>();
        GovernmentContract expiredContract = null;
        GovernmentContract evaluatedContract = null;
        GovernmentContractEvaluationResult evaluationResult = null;
        GovernmentDeliveryContract createdDeliveryContract = null;
        GovernmentContract generatedContract = null;

        // Iterates over a copy because EndDelivery removes items from the list, and removing from
        // a List while enumerating it would throw.
        foreach (var delivery in _activeDeliveryContracts.ToArray())
        {
            // Compared by month only. A delivery whose EndsOn is March 1962 is closed by the March
            // 1962 update, so February was its last month to deliver.
            if (MonthIndex(currentDate) >= MonthIndex(delivery.EndsOn))
            {
                // Ends the delivery whatever its progress, so a partly filled order is closed
                // without the completion bonus.
                EndDelivery(delivery, currentDate);
                events.Add(
                    $"Delivery contract {delivery.DeliveryId} ended with {delivery.DeliveredUnits} of {delivery.TotalUnitsRequired} units delivered.");
            }
        }

        // Taken once so that both branches test the same tender. At most one branch runs per
        // month.
        var contract = ActiveContract;
        // An untouched tender lapses in its expiry month or in any later update that first sees
        // it.
        if (contract?.Status == GovernmentContractStatus.Available &&
            MonthIndex(currentDate) >= MonthIndex(contract.AvailabilityExpiresOn))
        {
            // Expire runs before the tender is filed and the slot is cleared, so the saved history
            // holds it with status Expired.
            contract.Expire();
            _expiredContracts.Add(contract);
            ActiveContract = null;
            expiredContract = contract;
            events.Add($"Government contract {contract.ContractId} expired without a submission.");
        }
        else if (contract?.Status == GovernmentContractStatus.Accepted &&
                 MonthIndex(currentDate) >= MonthIndex(contract.EvaluationDueOn.Value))
        {
            // The accepted design's metrics and the locked price are scored; the roll decides
            // against the base chance plus the bonuses.
            var parameterBonuses = _complianceEvaluator.CalculateBonuses(
                contract.Requirements,
                contract.AcceptedSubmission.Metrics,
                contract.LockedUnitPrice,
                contract.LockedLifecycleCostQuote);
            // The bonuses are folded into one probability, and the roll below is compared against
            // it.
            var finalProbability = GovernmentContractProbabilityCalculator.CalculateFinalProbability(parameterBonuses);
            // The roll is saved in the result, together with the probability, so a loaded game
            // shows the same outcome without rolling again.
            var randomRoll = _random.NextDouble();
            evaluationResult = new GovernmentContractEvaluationResult(
                currentDate,
                GovernmentContractProbabilityCalculator.ResolveSuccess(finalProbability, randomRoll),
                finalProbability,
                randomRoll,
                parameterBonuses);
            // The result is attached before the tender is filed, so the evaluated list never holds
            // an unscored tender.
            contract.SetEvaluationResult(evaluationResult);
            _evaluatedContracts.Add(contract);
            // Clearing the slot here lets the January check at the end of this method issue a
            // replacement in the same update.
            ActiveContract = null;
            evaluatedContract = contract;
            events.Add(
                $"Government contract {contract.ContractId} evaluated: {(evaluationResult.IsSuccess ? "won" : "lost")} ({finalProbability:P1} chance).");

            // Only a win produces a delivery order. A loss leaves nothing but the entry in the
            // evaluated list.
            if (evaluationResult.IsSuccess)
            {
                // The delivery window starts from the evaluation date, not from the acceptance
                // date.
                createdDeliveryContract = CreateDeliveryContract(contract, currentDate);
                // Appended at the end so that older awards keep priority for automatic delivery.
                _activeDeliveryContracts.Add(createdDeliveryContract);
                events.Add(
                    $"Delivery contract {createdDeliveryContract.DeliveryId} awarded: {createdDeliveryContract.TotalUnitsRequired} units by {createdDeliveryContract.EndsOn}.");
            }
        }

        // Tenders appear only in January. A tender that expires or is evaluated in January is
        // replaced at once, while one cleared in any other month leaves the board empty until the
        // next January.
        if (ActiveContract is null && currentDate.Month == 1)
        {
            // Incremented before the call, so ids never repeat even when generation is the only
            // step this month.
            _contractSequence++;
            generatedContract = _generator.Generate(currentDate, _contractSequence);
            ActiveContract = generatedContract;
            events.Add($"Government contract {generatedContract.ContractId} issued.");
        }

        // Events are listed in processing order: ended deliveries first, then the tender outcome
        // and any award, and the new tender last.
        return new GovernmentContractMonthlyUpdate(
            generatedContract,
            expiredContract,
            evaluatedContract,
            evaluationResult,
            createdDeliveryContract,
            events);
    }

    /// <summary>
    /// Checks every candidate against the open tender; no tender gives an empty list.
    /// </summary>
    public IReadOnlyList<GovernmentContractSubmissionAssessment> GetSubmissionAssessments(
        IEnumerable<GovernmentContractSubmissionCandidate> candidates)
    {
        // With no tender the candidates are never enumerated.
        var assessments = new List<GovernmentContractSubmissionAssessment>();
        if (ActiveContract is null)
        {
            return assessments;
        }

        // Each candidate is checked against the current tender's requirements, and the result is
        // paired with it so the UI can show why a design is or isn't selectable.
        foreach (var candidate in candidates)
        {
            assessments.Add(new GovernmentContractSubmissionAssessment(
                candidate,
                _complianceEvaluator.Evaluate(ActiveContract.Requirements, candidate)));
        }

        return assessments;
    }

    /// <summary>
    /// Accepts the open tender with a design that meets every requirement, grants the upfront
    /// funding and locks the unit price with the contract's service terms.
    /// </summary>
    public GovernmentContractAcceptanceResult TryAcceptActiveContract(
        SimulationDate currentDate,
        GovernmentContractSubmissionCandidate candidate)
    {
        // A missing tender and a tender that is already accepted are refused the same way, which
        // blocks a second submission against one tender.
        var contract = ActiveContract;
        if (contract?.Status != GovernmentContractStatus.Available)
        {
            return new GovernmentContractAcceptanceResult(
                false,
                "No government contract is open for submissions.",
                0d,
                null);
        }

        // The same compliance check the assessment list uses, so only designs shown as selectable
        // can be accepted.
        var compliance = _complianceEvaluator.Evaluate(contract.Requirements, candidate);
        if (!compliance.IsSelectableInUi)
        {
            // The compliance result is returned even on refusal, so the caller can list what is
            // unmet. The unmet requirements are joined with single spaces.
            return new GovernmentContractAcceptanceResult(
                false,
                $"'{candidate.DisplayName}' does not meet the requirements: {string.Join(" ", compliance.UnmetRequirements)}",
                0d,
                compliance);
        }

        // For example, a development price of 2,000,000 grants 1,500,000 up front.
        var upfrontFunding = candidate.DevelopmentPriceBreakdown.TotalPrice * UpfrontFundingShare;
        // The lock that follows quotes at a quantity of 1, independent of the batch size drawn at
        // award. Only requirements with a lifecycle model version above zero get a service offer;
        // older requirements lock null.
        contract.Accept(currentDate, candidate, upfrontFunding);
        // Locked after acceptance so the service terms and cost quote freeze with the price;
        // support is counted from the contract's minimum, not the design's own horizon.
        contract.LockUnitPrice(
            _pricingService.CalculateQuote(contract.Requirements, 1).UnitPrice,
            contract.Requirements.LifecycleModelVersion > 0
                ? candidate.Metrics.CreateContractServiceOffer(contract.Requirements)
                : null);
        // The board keeps no money of its own. The funding amount is returned for the caller to
        // apply.
        return new GovernmentContractAcceptanceResult(
            true,
            $"'{candidate.DisplayName}' submitted for {contract.ContractId}; evaluation due {contract.EvaluationDueOn}.",
            upfrontFunding,
            compliance);
    }

    /// <summary>
    /// Looks up only open deliveries, with an exact ordinal id match, so closed deliveries are not
    /// found here.
    /// </summary>
    public bool TryGetActiveDeliveryContract(string deliveryId, out GovernmentDeliveryContract delivery)
    {
        delivery = _activeDeliveryContracts.FirstOrDefault(item =>
            string.Equals(item.DeliveryId, deliveryId, StringComparison.Ordinal));
        return delivery is not null;
    }

    /// <summary>
    /// Delivers the requested units, capped at what the contract still needs. A request the
    /// warehouse cannot cover is refused whole; the last unit pays the completion bonus and closes
    /// the contract.
    /// </summary>
    public GovernmentDeliveryProgressReport DeliverFromInventory(
        SimulationDate currentDate,
        string deliveryId,
        IGovernmentContractInventoryGateway inventory,
        int requestedUnits)
    {
        // This and the no-contract case in ProcessDeliveryFromInventory are the only reports with
        // a false first flag. Every later refusal goes through Report and carries true with zero
        // units delivered.
        if (!TryGetActiveDeliveryContract(deliveryId, out var delivery))
        {
            return new GovernmentDeliveryProgressReport(
                false, 0, 0, 0, false, false, 0d, $"Delivery contract '{deliveryId}' is not active.");
        }

        // Closes an out-of-window delivery even when this runs before that month's ProcessMonth,
        // so no units are taken after the deadline.
        if (MonthIndex(currentDate) >= MonthIndex(delivery.EndsOn))
        {
            EndDelivery(delivery, currentDate);
            return Report(delivery, 0, 0d, $"Delivery contract {delivery.DeliveryId} ended on {delivery.EndsOn}.");
        }

        // For example, a request for 15 units against 6 remaining becomes 6.
        var units = System.Math.Min(requestedUnits, delivery.RemainingUnits);
        var availableUnits = inventory.GetAvailableUnits(delivery.AircraftDesignId);
        // A zero or negative request, or a request above stock, is refused whole. With 6 units
        // needed and 4 in stock, nothing is delivered.
        if (units <= 0 || units > availableUnits)
        {
            return Report(
                delivery,
                0,
                0d,
                $"Cannot deliver {units} units: {availableUnits} in the warehouse.");
        }

        // Consumption can still fail after the stock check. The gateway's message is passed
        // through and nothing is registered.
        if (!inventory.TryConsumeUnits(delivery.AircraftDesignId, units, out var message))
        {
            return Report(delivery, 0, 0d, message);
        }

        // The count comes back from the contract itself, and the report uses that value rather
        // than the requested number.
        var deliveredUnits = delivery.RegisterDeliveredUnits(units, currentDate);
        var completionBonus = 0d;
        // Reaching the required total is what completes the contract. The bonus is a share of the
        // whole value, so a 20,000,000 contract pays 2,000,000, and it is paid once because the
        // contract then leaves the active list.
        if (delivery.Status == GovernmentDeliveryContractStatus.Completed)
        {
            completionBonus = delivery.TotalContractValue * CompletionBonusShare;
            delivery.MarkCompletionBonusGranted();
            _activeDeliveryContracts.Remove(delivery);
            _closedDeliveryContracts.Add(delivery);
        }

        // The report reads the totals from the contract after registration, so they already
        // include this delivery.
        return Report(
            delivery,
            deliveredUnits,
            completionBonus,
            $"Delivered {deliveredUnits} units; {delivery.DeliveredUnits} of {delivery.TotalUnitsRequired} done.");
    }

    /// <summary>
    /// Delivers whatever the warehouse holds against the oldest open delivery.
    /// </summary>
    public GovernmentDeliveryProgressReport ProcessDeliveryFromInventory(
        SimulationDate currentDate,
        IGovernmentContractInventoryGateway inventory)
    {
        // Only the oldest open delivery is served. Newer orders wait until it completes or ends.
        var delivery = ActiveDeliveryContract;
        if (delivery is null)
        {
            return new GovernmentDeliveryProgressReport(
                false, 0, 0, 0, false, false, 0d, "No active government delivery contract.");
        }

        // Requests the whole stock of the design. DeliverFromInventory caps this at the remaining
        // units, and an empty warehouse turns into a zero-unit refusal.
        return DeliverFromInventory(
            currentDate,
            delivery.DeliveryId,
            inventory,
            inventory.GetAvailableUnits(delivery.AircraftDesignId));
    }

    /// <summary>
    /// Every list is copied into a new list of snapshot objects, so the saved data does not change
    /// as play goes on.
    /// </summary>
    public GovernmentContractBoardSnapshot CreateSnapshot()
    {
        // The sequence counter is saved along with the contracts so that new ids continue after a
        // load.
        return new GovernmentContractBoardSnapshot
        {
            ActiveContract = ActiveContract is null ? null : CreateSnapshot(ActiveContract),
            ExpiredContracts = _expiredContracts.Select(CreateSnapshot).ToList(),
            EvaluatedContracts = _evaluatedContracts.Select(CreateSnapshot).ToList(),
            ActiveDeliveryContracts = _activeDeliveryContracts.Select(CreateSnapshot).ToList(),
            ClosedDeliveryContracts = _closedDeliveryContracts.Select(CreateSnapshot).ToList(),
            ContractSequence = _contractSequence
        };
    }

    /// <summary>
    /// Rebuilds every contract through its constructor and replays its transitions, so loaded
    /// data passes the same checks as live play.
    /// </summary>
    public void RestoreSnapshot(GovernmentContractBoardSnapshot snapshot)
    {
        // All state is replaced rather than merged, so a restore fully overwrites the current
        // board.
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        // The tender slot is restored through the same replay as the history lists.
        ActiveContract = snapshot.ActiveContract is null ? null : RestoreContract(snapshot.ActiveContract);
        _expiredContracts.Clear();
        _expiredContracts.AddRange(snapshot.ExpiredContracts.Select(RestoreContract));
        _evaluatedContracts.Clear();
        _evaluatedContracts.AddRange(snapshot.EvaluatedContracts.Select(RestoreContract));
        _activeDeliveryContracts.Clear();
        _activeDeliveryContracts.AddRange(snapshot.ActiveDeliveryContracts.Select(RestoreDelivery));
        _closedDeliveryContracts.Clear();
        _closedDeliveryContracts.AddRange(snapshot.ClosedDeliveryContracts.Select(RestoreDelivery));
        // The counter is restored as saved and is not derived from the loaded ids.
        _contractSequence = snapshot.ContractSequence;
    }

    /// <summary>
    /// There is one delivery per tender, identified by the tender id plus ".delivery", and the
    /// window runs 24 months from the award date.
    /// </summary>
    private GovernmentDeliveryContract CreateDeliveryContract(GovernmentContract contract, SimulationDate startedOn)
    {
        // The batch size is drawn before pricing, because the fallback quote depends on quantity.
        var units = _random.NextIntInclusive(MinDeliveryUnits, MaxDeliveryUnits);
        // The price locked at acceptance holds; only a contract saved without one is priced now.
        var unitPrice = contract.LockedUnitPrice ?? _pricingService.CalculateQuote(contract.Requirements, units).UnitPrice;
        // The total value is unit price times units, so 25 units at 1,200,000 give 30,000,000. The
        // service terms and cost quote come from the tender's lock unchanged.
        return new GovernmentDeliveryContract(
            contract.ContractId + ".delivery",
            contract.ContractId,
            contract.AcceptedSubmission.DesignId,
            startedOn,
            startedOn.AddMonths(DeliveryWindowMonths),
            units,
            unitPrice,
            unitPrice * units,
            contract.Requirements,
            contract.AcceptedSubmission.Metrics,
            contract.LockedServiceOffer,
            contract.LockedLifecycleCostQuote);
    }

    /// <summary>
    /// Marks the delivery ended, then moves it from the active list to the closed list. Callers
    /// pass the date of the check that found it due.
    /// </summary>
    private void EndDelivery(GovernmentDeliveryContract delivery, SimulationDate currentDate)
    {
        delivery.MarkEnded(currentDate);
        _activeDeliveryContracts.Remove(delivery);
        _closedDeliveryContracts.Add(delivery);
    }

    /// <summary>
    /// Builds the report for a contract that was found, and reads its totals and status after any
    /// change.
    /// </summary>
    private static GovernmentDeliveryProgressReport Report(
        GovernmentDeliveryContract delivery,
        int deliveredUnits,
        double completionBonus,
        string message)
    {
        // The flags for completed and ended are read from the status, so at most one of them is
        // true.
        return new GovernmentDeliveryProgressReport(
            true,
            deliveredUnits,
            delivery.DeliveredUnits,
            delivery.RemainingUnits,
            delivery.Status == GovernmentDeliveryContractStatus.Completed,
            delivery.Status == GovernmentDeliveryContractStatus.Ended,
            completionBonus,
            message);
    }

    /// <summary>
    /// Month count used for the board's due-date checks; the day plays no part.
    /// </summary>
    private static int MonthIndex(SimulationDate date) => date.Year * 12 + date.Month - 1;

    /// <summary>
    /// A date is built only when both year and month are saved. A missing part gives null, as
    /// happens with tenders that were never accepted and deliveries that are still open.
    /// </summary>
    private static SimulationDate? ToDate(int? year, int? month) =>
        year is null || month is null ? null : new SimulationDate(year.Value, month.Value);

    /// <summary>
    /// Dates are split into year and month, and optional parts become null, so the save stays a
    /// flat shape.
    /// </summary>
    private static GovernmentContractSnapshot CreateSnapshot(GovernmentContract contract)
    {
        var evaluation = contract.EvaluationResult;
        // The evaluation bonuses are copied one by one into snapshot objects, so the saved result
        // doesn't hold live objects.
        return new GovernmentContractSnapshot
        {
            ContractId = contract.ContractId,
            Requirements = CreateSnapshot(contract.Requirements),
            LockedUnitPrice = contract.LockedUnitPrice,
            LockedServiceOffer = contract.LockedServiceOffer,
            LockedLifecycleCostQuote = contract.LockedLifecycleCostQuote,
            GeneratedOnYear = contract.GeneratedOn.Year,
            GeneratedOnMonth = contract.GeneratedOn.Month,
            Status = contract.Status,
            AcceptedOnYear = contract.AcceptedOn?.Year,
            AcceptedOnMonth = contract.AcceptedOn?.Month,
            UpfrontFundingGranted = contract.UpfrontFundingGranted,
            AcceptedSubmission = contract.AcceptedSubmission is null ? null : CreateSnapshot(contract.AcceptedSubmission),
            EvaluationResult = evaluation is null
                ? null
                : new GovernmentContractEvaluationResultSnapshot
                {
                    EvaluatedOnYear = evaluation.EvaluatedOn.Year,
                    EvaluatedOnMonth = evaluation.EvaluatedOn.Month,
                    IsSuccess = evaluation.IsSuccess,
                    FinalProbability = evaluation.FinalProbability,
                    RandomRoll = evaluation.RandomRoll,
                    ParameterBonuses = evaluation.ParameterBonuses
                        .Select(bonus => new GovernmentContractParameterBonusSnapshot
                        {
                            Parameter = bonus.Parameter,
                            RequiredValue = bonus.RequiredValue,
                            ActualValue = bonus.ActualValue,
                            ExcessRatio = bonus.ExcessRatio,
                            BonusValue = bonus.BonusValue
                        })
                        .ToList()
                }
        };
    }

    /// <summary>
    /// Copies every requirement field one to one. RestoreRequirements reads back the same fields.
    /// </summary>
    private static GovernmentContractRequirementsSnapshot CreateSnapshot(GovernmentContractRequirements requirements)
    {
        return new GovernmentContractRequirementsSnapshot
        {
            EconomicSnapshot = requirements.EconomicSnapshot,
            LifecycleModelVersion = requirements.LifecycleModelVersion,
            MinimumExpectedLifeHours = requirements.MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = requirements.MaximumServiceIntervalHours,
            MinimumSupportMonths = requirements.MinimumSupportMonths,
            UtilizationHoursPerMonth = requirements.UtilizationHoursPerMonth,
            AverageFlightHours = requirements.AverageFlightHours,
            OperatingProfileId = requirements.OperatingProfileId,
            ProcurementPreference = requirements.ProcurementPreference,
            MaximumOperatingCostPerUnit = requirements.MaximumOperatingCostPerUnit,
            RequiredAircraftType = requirements.RequiredAircraftType,
            SpeedAltitudeBand = requirements.SpeedAltitudeBand,
            MinimumMaximumSpeedMetersPerSecond = requirements.MinimumMaximumSpeedMetersPerSecond,
            MinimumRangeKilometers = requirements.MinimumRangeKilometers,
            MinimumPayloadKilograms = requirements.MinimumPayloadKilograms,
            MinimumReliability = requirements.MinimumReliability,
            MinimumManeuverability = requirements.MinimumManeuverability,
            MinimumCrewSize = requirements.MinimumCrewSize,
            MaximumRequiredRunwayLengthMeters = requirements.MaximumRequiredRunwayLengthMeters
        };
    }

    /// <summary>
    /// The price breakdown keeps only its three parts. The restored breakdown is rebuilt from those
    /// parts.
    /// </summary>
    private static GovernmentContractSubmissionCandidateSnapshot CreateSnapshot(GovernmentContractSubmissionCandidate candidate)
    {
        return new GovernmentContractSubmissionCandidateSnapshot
        {
            DesignId = candidate.DesignId,
            DisplayName = candidate.DisplayName,
            LifecycleStage = candidate.LifecycleStage,
            Metrics = CreateSnapshot(candidate.Metrics),
            DevelopmentPriceBreakdown = new GovernmentContractDevelopmentPriceBreakdownSnapshot
            {
                EnginePrice = candidate.DevelopmentPriceBreakdown.EnginePrice,
                FamilyPrice = candidate.DevelopmentPriceBreakdown.FamilyPrice,
                TypePrice = candidate.DevelopmentPriceBreakdown.TypePrice
            }
        };
    }

    /// <summary>
    /// Saves written here always carry the qualified list; the flag tells them from older saves
    /// that held only the primary type.
    /// </summary>
    private static GovernmentContractAircraftMetricsSnapshot CreateSnapshot(GovernmentContractAircraftMetrics metrics)
    {
        // Every metric is copied, including the qualified type list as a new list.
        return new GovernmentContractAircraftMetricsSnapshot
        {
            ExpectedLifeHours = metrics.ExpectedLifeHours,
            ServiceIntervalHours = metrics.ServiceIntervalHours,
            GuaranteedSupportMonths = metrics.GuaranteedSupportMonths,
            FuelBurnKilogramsPerHour = metrics.FuelBurnKilogramsPerHour,
            FuelPricePerKilogram = metrics.FuelPricePerKilogram,
            UnitProductionCost = metrics.UnitProductionCost,
            ServicePricePerEvent = metrics.ServicePricePerEvent,
            CombinedServiceOffer = metrics.CombinedServiceOffer,
            MaintenanceModelVersion = metrics.MaintenanceModelVersion,
            AircraftType = metrics.AircraftType,
            UsesDynamicCategoryQualification = true,
            QualifiedAircraftTypes = metrics.QualifiedAircraftTypes.ToList(),
            MaximumSpeedLowAltitudeMetersPerSecond = metrics.MaximumSpeedLowAltitudeMetersPerSecond,
            MaximumSpeedMediumAltitudeMetersPerSecond = metrics.MaximumSpeedMediumAltitudeMetersPerSecond,
            MaximumSpeedHighAltitudeMetersPerSecond = metrics.MaximumSpeedHighAltitudeMetersPerSecond,
            RangeKilometers = metrics.RangeKilometers,
            PayloadKilograms = metrics.PayloadKilograms,
            Reliability = metrics.Reliability,
            Maneuverability = metrics.Maneuverability,
            CrewSize = metrics.CrewSize,
            RequiredRunwayLengthMeters = metrics.RequiredRunwayLengthMeters,
            DevelopmentCost = metrics.DevelopmentCost
        };
    }

    /// <summary>
    /// The lifecycle requirements and metrics are optional on a delivery and are saved only when
    /// present.
    /// </summary>
    private static GovernmentDeliveryContractSnapshot CreateSnapshot(GovernmentDeliveryContract delivery)
    {
        return new GovernmentDeliveryContractSnapshot
        {
            DeliveryId = delivery.DeliveryId,
            GovernmentContractId = delivery.GovernmentContractId,
            AircraftDesignId = delivery.AircraftDesignId,
            ServiceOffer = delivery.ServiceOffer,
            LifecycleCostQuote = delivery.LifecycleCostQuote,
            LifecycleRequirements = delivery.LifecycleRequirements is null ? null : CreateSnapshot(delivery.LifecycleRequirements),
            LifecycleAircraftMetrics = delivery.LifecycleAircraftMetrics is null ? null : CreateSnapshot(delivery.LifecycleAircraftMetrics.Value),
            StartedOnYear = delivery.StartedOn.Year,
            StartedOnMonth = delivery.StartedOn.Month,
            EndsOnYear = delivery.EndsOn.Year,
            EndsOnMonth = delivery.EndsOn.Month,
            TotalUnitsRequired = delivery.TotalUnitsRequired,
            DeliveredUnits = delivery.DeliveredUnits,
            UnitPrice = delivery.UnitPrice,
            TotalContractValue = delivery.TotalContractValue,
            Status = delivery.Status,
            CompletedOnYear = delivery.CompletedOn?.Year,
            CompletedOnMonth = delivery.CompletedOn?.Month,
            CompletionBonusGranted = delivery.CompletionBonusGranted
        };
    }

    /// <summary>
    /// A tender is rebuilt through its constructor, then replayed in the live order: accept, lock,
    /// evaluate, expire. A tender that is still Available gets none of these steps.
    /// </summary>
    private static GovernmentContract RestoreContract(GovernmentContractSnapshot snapshot)
    {
        var contract = new GovernmentContract(
            snapshot.ContractId,
            new SimulationDate(snapshot.GeneratedOnYear, snapshot.GeneratedOnMonth),
            RestoreRequirements(snapshot.Requirements));
        // Acceptance is replayed with the saved funding instead of recomputing 75% of the
        // development price.
        if (snapshot.AcceptedSubmission is not null)
        {
            contract.Accept(
                ToDate(snapshot.AcceptedOnYear, snapshot.AcceptedOnMonth).Value,
                RestoreCandidate(snapshot.AcceptedSubmission),
                snapshot.UpfrontFundingGranted);
        }

        // The saved terms are passed back, so nothing locked is recalculated.
        if (snapshot.LockedUnitPrice is not null)
        {
            contract.LockUnitPrice(
                snapshot.LockedUnitPrice.Value,
                snapshot.LockedServiceOffer,
                snapshot.LockedLifecycleCostQuote);
        }

        // The saved roll and probability are passed back as they were, so the outcome is not
        // rolled again.
        var evaluation = snapshot.EvaluationResult;
        if (evaluation is not null)
        {
            contract.SetEvaluationResult(new GovernmentContractEvaluationResult(
                new SimulationDate(evaluation.EvaluatedOnYear, evaluation.EvaluatedOnMonth),
                evaluation.IsSuccess,
                evaluation.FinalProbability,
                evaluation.RandomRoll,
                evaluation.ParameterBonuses.Select(bonus => new GovernmentContractParameterBonus(
                    bonus.Parameter,
                    bonus.RequiredValue,
                    bonus.ActualValue,
                    bonus.ExcessRatio,
                    bonus.BonusValue))));
        }

        // Expire is the only status set directly here. The other statuses come from the replayed
        // steps.
        if (snapshot.Status == GovernmentContractStatus.Expired)
        {
            contract.Expire();
        }

        return contract;
    }

    /// <summary>
    /// A field-for-field mirror of the requirements snapshot.
    /// </summary>
    private static GovernmentContractRequirements RestoreRequirements(GovernmentContractRequirementsSnapshot snapshot)
    {
        return new GovernmentContractRequirements
        {
            EconomicSnapshot = snapshot.EconomicSnapshot,
            LifecycleModelVersion = snapshot.LifecycleModelVersion,
            MinimumExpectedLifeHours = snapshot.MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = snapshot.MaximumServiceIntervalHours,
            MinimumSupportMonths = snapshot.MinimumSupportMonths,
            UtilizationHoursPerMonth = snapshot.UtilizationHoursPerMonth,
            AverageFlightHours = snapshot.AverageFlightHours,
            OperatingProfileId = snapshot.OperatingProfileId,
            ProcurementPreference = snapshot.ProcurementPreference,
            MaximumOperatingCostPerUnit = snapshot.MaximumOperatingCostPerUnit,
            RequiredAircraftType = snapshot.RequiredAircraftType,
            SpeedAltitudeBand = snapshot.SpeedAltitudeBand,
            MinimumMaximumSpeedMetersPerSecond = snapshot.MinimumMaximumSpeedMetersPerSecond,
            MinimumRangeKilometers = snapshot.MinimumRangeKilometers,
            MinimumPayloadKilograms = snapshot.MinimumPayloadKilograms,
            MinimumReliability = snapshot.MinimumReliability,
            MinimumManeuverability = snapshot.MinimumManeuverability,
            MinimumCrewSize = snapshot.MinimumCrewSize,
            MaximumRequiredRunwayLengthMeters = snapshot.MaximumRequiredRunwayLengthMeters
        };
    }

    /// <summary>
    /// The candidate gets its metrics and price breakdown rebuilt through their constructors.
    /// </summary>
    private static GovernmentContractSubmissionCandidate RestoreCandidate(GovernmentContractSubmissionCandidateSnapshot snapshot)
    {
        return new GovernmentContractSubmissionCandidate(
            snapshot.DesignId,
            snapshot.DisplayName,
            snapshot.LifecycleStage,
            RestoreMetrics(snapshot.Metrics),
            new GovernmentContractDevelopmentPriceBreakdown(
                snapshot.DevelopmentPriceBreakdown.EnginePrice,
                snapshot.DevelopmentPriceBreakdown.FamilyPrice,
                snapshot.DevelopmentPriceBreakdown.TypePrice));
    }

    /// <summary>
    /// An older save without dynamic qualification gets the primary type alone, which is what a
    /// null list means to the metrics.
    /// </summary>
    private static GovernmentContractAircraftMetrics RestoreMetrics(GovernmentContractAircraftMetricsSnapshot snapshot)
    {
        // Arguments are positional, so this order has to match the metrics constructor, and it
        // differs from the field order of the snapshot.
        return new GovernmentContractAircraftMetrics(
            snapshot.AircraftType,
            snapshot.MaximumSpeedLowAltitudeMetersPerSecond,
            snapshot.MaximumSpeedMediumAltitudeMetersPerSecond,
            snapshot.MaximumSpeedHighAltitudeMetersPerSecond,
            snapshot.RangeKilometers,
            snapshot.PayloadKilograms,
            snapshot.Reliability,
            snapshot.Maneuverability,
            snapshot.CrewSize,
            snapshot.RequiredRunwayLengthMeters,
            snapshot.DevelopmentCost,
            snapshot.UsesDynamicCategoryQualification ? snapshot.QualifiedAircraftTypes : null,
            snapshot.ExpectedLifeHours,
            snapshot.ServiceIntervalHours,
            snapshot.GuaranteedSupportMonths,
            snapshot.FuelBurnKilogramsPerHour,
            snapshot.UnitProductionCost,
            snapshot.FuelPricePerKilogram,
            snapshot.ServicePricePerEvent,
            snapshot.MaintenanceModelVersion,
            snapshot.CombinedServiceOffer);
    }

    /// <summary>
    /// Replays the delivered units and the closing step, which restores status, completion month
    /// and bonus flag through the contract's own methods.
    /// </summary>
    private static GovernmentDeliveryContract RestoreDelivery(GovernmentDeliveryContractSnapshot snapshot)
    {
        // Rebuilt with the saved price and value, so nothing is priced again on load.
        var delivery = new GovernmentDeliveryContract(
            snapshot.DeliveryId,
            snapshot.GovernmentContractId,
            snapshot.AircraftDesignId,
            new SimulationDate(snapshot.StartedOnYear, snapshot.StartedOnMonth),
            new SimulationDate(snapshot.EndsOnYear, snapshot.EndsOnMonth),
            snapshot.TotalUnitsRequired,
            snapshot.UnitPrice,
            snapshot.TotalContractValue,
            snapshot.LifecycleRequirements is null ? null : RestoreRequirements(snapshot.LifecycleRequirements),
            snapshot.LifecycleAircraftMetrics is null ? null : RestoreMetrics(snapshot.LifecycleAircraftMetrics),
            snapshot.ServiceOffer,
            snapshot.LifecycleCostQuote);
        // Deliveries saved without a completion month fall back to EndsOn, and that date is then
        // used for both the replayed units and any ending.
        var closedOn = ToDate(snapshot.CompletedOnYear, snapshot.CompletedOnMonth) ?? delivery.EndsOn;
        // All saved units are registered in one call, which keeps the total but not the month of
        // each delivery.
        delivery.RegisterDeliveredUnits(snapshot.DeliveredUnits, closedOn);
        if (snapshot.Status == GovernmentDeliveryContractStatus.Ended)
        {
            // Only an Ended status needs an explicit step. A completed delivery gets its status
            // from the units registered above.
            delivery.MarkEnded(closedOn);
        }

        // The bonus flag is replayed separately so that a completed delivery doesn't pay its bonus
        // a second time after loading.
        if (snapshot.CompletionBonusGranted)
        {
            delivery.MarkCompletionBonusGranted();
        }

        // Placement in the active or closed list follows the snapshot list the delivery came from,
        // not its restored status.
        return delivery;
    }
}
