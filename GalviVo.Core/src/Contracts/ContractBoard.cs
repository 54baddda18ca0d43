/*
 * Keeps a month-based contract board whose contracts are split into open, delivered and canceled
 * lists, and moves each contract between the lists as its status changes. Each month advance first
 * ages the open contracts, moving those whose deadline expired to the canceled list. It then asks
 * the generator for the new month's contracts and adds them as open. Delivery finds an open
 * contract by id, asks the evaluator whether the aircraft qualifies, and on success marks the
 * contract delivered at the current month. Snapshots copy every contract into plain settable
 * objects, and restore rebuilds real contracts from them by replaying each monthly countdown.
 */
using System;
using System.Collections.Generic;
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Contracts;

public sealed class ContractBoard
{
    private readonly IContractGenerator _generator;
    private readonly IContractEvaluator _evaluator;

    /// <summary>
    /// The board keeps each list matching its contracts' status by moving a contract whenever it
    /// changes that status.
    /// </summary>
    private readonly List<Contract> _openContracts = new();
    private readonly List<Contract> _deliveredContracts = new();
    private readonly List<Contract> _canceledContracts = new();

    public ContractBoard(IContractGenerator generator, IContractEvaluator evaluator)
    {
        _generator = generator ?? throw new ArgumentNullException(nameof(generator));
        _evaluator = evaluator ?? throw new ArgumentNullException(nameof(evaluator));
    }

    /// <summary>
    /// Starts at zero and grows by one per advance. It is also the creation month that injected
    /// contracts must carry.
    /// </summary>
    public int CurrentMonthIndex { get; private set; }
    public IReadOnlyList<Contract> OpenContracts => _openContracts;
    public IReadOnlyList<Contract> DeliveredContracts => _deliveredContracts;
    public IReadOnlyList<Contract> CanceledContracts => _canceledContracts;

    /// <summary>
    /// Same as AdvanceMonthAndGenerateContracts: it also advances the clock, not just generates.
    /// </summary>
    public IReadOnlyList<Contract> GenerateContractsForNextMonth()
    {
        return AdvanceMonthAndGenerateContracts();
    }

    public IReadOnlyList<Contract> AdvanceMonthAndGenerateContracts()
    {
        // The month moves forward before aging, so contracts from the previous month get their
        // first tick now. The contracts generated below are not aged in their own creation month.
        CurrentMonthIndex++;
        AgeAndCancelExpiredContracts(CurrentMonthIndex);

        IReadOnlyList<Contract> generated = _generator.GenerateMonthlyContracts(CurrentMonthIndex);

        // Every generated contract is checked before any is added, so a null or invalid one throws
        // with none of the batch on the board. The month increment and aging above have already
        // happened by then. Unlike injection, this path checks neither the creation month nor id
        // uniqueness.
        foreach (Contract contract in generated)
        {
            if (contract is null)
            {
                throw new InvalidOperationException("Generator produced a null contract.");
            }

            contract.Validate();
        }

        _openContracts.AddRange(generated);
        return generated;
    }

    /// <summary>
    /// Injects contracts that were already generated outside the board.
    /// </summary>
    /// <returns>Number of accepted contracts.</returns>
    public int InjectGeneratedContractsForCurrentMonth(
        IReadOnlyList<Contract> contracts)
    {
        if (contracts is null)
        {
            throw new ArgumentNullException(nameof(contracts));
        }

        // Contracts are added one at a time as they pass, so a failure part-way leaves the earlier
        // ones on the board. Each accepted contract is added before the next is checked, so a
        // duplicate id within the same batch is also caught.
        int accepted = 0;
        for (int index = 0; index < contracts.Count; index++)
        {
            Contract contract = contracts[index];
            if (contract is null)
            {
                throw new InvalidOperationException(
                    "Injected contract cannot be null.");
            }

            contract.Validate();
            if (contract.CreatedMonthIndex != CurrentMonthIndex)
            {
                throw new InvalidOperationException(
                    $"Injected contract '{contract.Id}' has creation month " +
                    $"{contract.CreatedMonthIndex}, expected {CurrentMonthIndex}.");
            }
            if (contract.Status != ContractStatus.Open)
            {
                throw new InvalidOperationException(
                    $"Injected contract '{contract.Id}' must be open.");
            }
            // Ids are compared across the open, delivered and canceled lists, so an id cannot be
            // reused even after its earlier contract has closed.
            if (ContainsContractId(contract.Id))
            {
                throw new InvalidOperationException(
                    $"Injected contract id '{contract.Id}' already exists.");
            }

            _openContracts.Add(contract);
            accepted++;
        }

        return accepted;
    }

    /// <summary>
    /// Passes straight to the evaluator with no lookup, so the contract need not be on the board or
    /// open.
    /// </summary>
    public ContractEvaluationReport Evaluate(Contract contract, Aircraft.Aircraft aircraft)
    {
        return _evaluator.Evaluate(contract, aircraft);
    }

    /// <summary>
    /// Bad arguments throw, but a missing contract or a failed evaluation returns an unsuccessful
    /// result instead. Only a passing evaluation changes any state.
    /// </summary>
    public ContractDeliveryResult TryDeliver(string contractId, Aircraft.Aircraft aircraft)
    {
        if (string.IsNullOrWhiteSpace(contractId))
        {
            throw new ArgumentException("Contract id cannot be empty.", nameof(contractId));
        }

        if (aircraft is null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        Contract? contract = FindOpenContractById(contractId);
        if (contract is null)
        {
            // No evaluation runs for a missing id; the result carries a report built from an empty
            // list.
            ContractEvaluationReport missingContractReport = new(Array.Empty<string>());
            return new ContractDeliveryResult(
                contractId,
                false,
                missingContractReport,
                $"Contract '{contractId}' was not found in open contracts.");
        }

        ContractEvaluationReport evaluation = _evaluator.Evaluate(contract, aircraft);
        if (!evaluation.CanDeliver)
        {
            return new ContractDeliveryResult(
                contract.Id,
                false,
                evaluation,
                $"Contract '{contract.Id}' is not deliverable with current aircraft.");
        }

        // The contract is marked before the list move, so if MarkDelivered throws, the contract
        // stays in the open list.
        contract.MarkDelivered(CurrentMonthIndex);
        _openContracts.Remove(contract);
        _deliveredContracts.Add(contract);

        return new ContractDeliveryResult(
            contract.Id,
            true,
            evaluation,
            $"Delivered {contract.QuantityUnits} units to {contract.CompanyName}.");
    }

    public ContractBoardSnapshot CreateSnapshot()
    {
        ContractBoardSnapshot snapshot = new()
        {
            CurrentMonthIndex = CurrentMonthIndex
        };

        for (int i = 0; i < _openContracts.Count; i++)
        {
            snapshot.OpenContracts.Add(CreateSnapshot(_openContracts[i]));
        }

        for (int i = 0; i < _deliveredContracts.Count; i++)
        {
            snapshot.DeliveredContracts.Add(CreateSnapshot(_deliveredContracts[i]));
        }

        for (int i = 0; i < _canceledContracts.Count; i++)
        {
            snapshot.CanceledContracts.Add(CreateSnapshot(_canceledContracts[i]));
        }

        return snapshot;
    }

    /// <summary>
    /// The month index is validated first, then all lists are cleared and refilled, and
    /// CurrentMonthIndex is assigned last. An exception from a bad contract snapshot leaves the
    /// lists cleared or partly filled while the month index keeps its earlier value.
    /// </summary>
    public void RestoreSnapshot(ContractBoardSnapshot snapshot)
    {
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        if (snapshot.CurrentMonthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(snapshot.CurrentMonthIndex), "Current month index must be >= 0.");
        }

        _openContracts.Clear();
        _deliveredContracts.Clear();
        _canceledContracts.Clear();

        // The list a snapshot sits in decides its restored status; the Status stored inside each
        // contract snapshot is not read.
        RestoreContracts(snapshot.OpenContracts, _openContracts, ContractStatus.Open);
        RestoreContracts(snapshot.DeliveredContracts, _deliveredContracts, ContractStatus.Delivered);
        RestoreContracts(snapshot.CanceledContracts, _canceledContracts, ContractStatus.Canceled);

        CurrentMonthIndex = snapshot.CurrentMonthIndex;
    }

    private static void RestoreContracts(
        IReadOnlyList<ContractSnapshot>? snapshots,
        List<Contract> target,
        ContractStatus expectedStatus)
    {
        // A null list is treated as empty, since the snapshot's list setters accept null.
        if (snapshots is null)
        {
            return;
        }

        for (int i = 0; i < snapshots.Count; i++)
        {
            Contract contract = RestoreContract(snapshots[i], expectedStatus);
            target.Add(contract);
        }
    }

    /// <summary>
    /// Captures both the fixed terms and the changing lifecycle fields. RestoreContract uses
    /// RemainingMonths to replay aging rather than setting it directly.
    /// </summary>
    private static ContractSnapshot CreateSnapshot(Contract contract)
    {
        return new ContractSnapshot
        {
            Id = contract.Id,
            CompanyName = contract.CompanyName,
            QuantityUnits = contract.QuantityUnits,
            DeadlineMonths = contract.DeadlineMonths,
            CreatedMonthIndex = contract.CreatedMonthIndex,
            UnitPrice = contract.UnitPrice,
            EstimatedMinimumUnitCost = contract.EstimatedMinimumUnitCost,
            AppliedMarkup = contract.AppliedMarkup,
            Status = contract.Status,
            RemainingMonths = contract.RemainingMonths,
            DeliveredMonthIndex = contract.DeliveredMonthIndex,
            CanceledMonthIndex = contract.CanceledMonthIndex,
            CancellationReason = contract.CancellationReason,
            Requirements = CreateSnapshot(contract.Requirements)
        };
    }

    /// <summary>
    /// The optional speed requirement is flattened into two nullable numbers, and both are null
    /// when no minimum speed is set.
    /// </summary>
    private static ContractRequirementsSnapshot CreateSnapshot(ContractRequirements requirements)
    {
        return new ContractRequirementsSnapshot
        {
            EconomicSnapshot = requirements.EconomicSnapshot,
            RequiredCategory = requirements.RequiredCategory,
            LifecycleModelVersion = requirements.LifecycleModelVersion,
            MaintenanceModelVersion = requirements.MaintenanceModelVersion,
            MinimumExpectedLifeHours = requirements.MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = requirements.MaximumServiceIntervalHours,
            MinimumSupportMonths = requirements.MinimumSupportMonths,
            UtilizationHoursPerMonth = requirements.UtilizationHoursPerMonth,
            AverageFlightHours = requirements.AverageFlightHours,
            OperatingProfileId = requirements.OperatingProfileId,
            ProcurementPreference = requirements.ProcurementPreference,
            MaximumOperatingCostPerUnit = requirements.MaximumOperatingCostPerUnit,
            MinimumReliability = requirements.MinimumReliability,
            MaximumTotalWeightKilograms = requirements.MaximumTotalWeightKilograms,
            MinimumRangeKilometers = requirements.MinimumRangeKilometers,
            MinimumSpeedAltitudeMeters = requirements.MinimumSpeed?.AltitudeMeters,
            MinimumSpeedMetersPerSecond = requirements.MinimumSpeed?.MinimumSpeedMetersPerSecond,
            MinimumPayloadKilograms = requirements.MinimumPayloadKilograms,
            MinimumManeuverability = requirements.MinimumManeuverability,
            MinimumCrew = requirements.MinimumCrew,
            MaximumFuelConsumptionKilogramsPerHour = requirements.MaximumFuelConsumptionKilogramsPerHour,
            MaximumRequiredRunwayLengthMeters = requirements.MaximumRequiredRunwayLengthMeters
        };
    }

    /// <summary>
    /// The contract is rebuilt through its public constructor, so every validation rule runs again
    /// on load and can throw, including the price check against the economic snapshot.
    /// </summary>
    private static Contract RestoreContract(ContractSnapshot snapshot, ContractStatus expectedStatus)
    {
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        ContractRequirements requirements = RestoreRequirements(snapshot.Requirements);

        Contract contract = new(
            snapshot.Id,
            snapshot.CompanyName,
            snapshot.QuantityUnits,
            snapshot.DeadlineMonths,
            requirements,
            snapshot.CreatedMonthIndex,
            snapshot.UnitPrice,
            snapshot.EstimatedMinimumUnitCost,
            snapshot.AppliedMarkup);

        // Rebuild remaining months from deterministic state.
        int consumedMonths = snapshot.DeadlineMonths - snapshot.RemainingMonths;
        // A stored remaining count above the deadline gives a negative count, which is clamped to
        // zero so no aging is replayed.
        if (consumedMonths < 0)
        {
            consumedMonths = 0;
        }

        // Aging is replayed one month at a time from creation. For example, a 12-month deadline
        // with 9 remaining replays months created+1 to created+3 and ends with 9 remaining. A
        // stored value of -1 replays deadline+1 ticks, which cancels the contract for expiry
        // inside the loop and stops it.
        int currentMonth = snapshot.CreatedMonthIndex;
        for (int i = 0; i < consumedMonths; i++)
        {
            if (contract.Status != ContractStatus.Open)
            {
                break;
            }

            currentMonth++;
            contract.AdvanceMonth(currentMonth);
        }

        // These branches run only when replay left the contract Open. A contract already canceled
        // by replay keeps the replayed month and the reason "Deadline expired." instead of the
        // stored ones. A missing stored month falls back to the last replayed month.
        if (expectedStatus == ContractStatus.Delivered && contract.Status == ContractStatus.Open)
        {
            int deliveredMonth = snapshot.DeliveredMonthIndex ?? currentMonth;
            contract.MarkDelivered(deliveredMonth);
        }
        else if (expectedStatus == ContractStatus.Canceled && contract.Status == ContractStatus.Open)
        {
            int canceledMonth = snapshot.CanceledMonthIndex ?? currentMonth;
            // A blank stored reason is replaced because MarkCanceled rejects blank reasons.
            string reason = string.IsNullOrWhiteSpace(snapshot.CancellationReason)
                ? "Canceled after load restore."
                : snapshot.CancellationReason;
            contract.MarkCanceled(canceledMonth, reason);
        }

        return contract;
    }

    /// <summary>
    /// Builds requirements from the flat fields and validates them at once, so an invalid
    /// requirements snapshot throws before the contract constructor runs.
    /// </summary>
    private static ContractRequirements RestoreRequirements(ContractRequirementsSnapshot snapshot)
    {
        if (snapshot is null)
        {
            throw new ArgumentNullException(nameof(snapshot));
        }

        ContractSpeedRequirement? minimumSpeed = null;
        // Speed is restored only when both parts are present; if exactly one is set, the speed
        // requirement is dropped.
        if (snapshot.MinimumSpeedAltitudeMeters is not null && snapshot.MinimumSpeedMetersPerSecond is not null)
        {
            minimumSpeed = new ContractSpeedRequirement(
                snapshot.MinimumSpeedAltitudeMeters.Value,
                snapshot.MinimumSpeedMetersPerSecond.Value);
        }

        ContractRequirements requirements = new()
        {
            RequiredCategory = snapshot.RequiredCategory,
            EconomicSnapshot = snapshot.EconomicSnapshot,
            LifecycleModelVersion = snapshot.LifecycleModelVersion,
            MaintenanceModelVersion = snapshot.MaintenanceModelVersion,
            MinimumExpectedLifeHours = snapshot.MinimumExpectedLifeHours,
            MaximumServiceIntervalHours = snapshot.MaximumServiceIntervalHours,
            MinimumSupportMonths = snapshot.MinimumSupportMonths,
            UtilizationHoursPerMonth = snapshot.UtilizationHoursPerMonth,
            AverageFlightHours = snapshot.AverageFlightHours,
            OperatingProfileId = snapshot.OperatingProfileId,
            ProcurementPreference = snapshot.ProcurementPreference,
            MaximumOperatingCostPerUnit = snapshot.MaximumOperatingCostPerUnit,
            MinimumReliability = snapshot.MinimumReliability,
            MaximumTotalWeightKilograms = snapshot.MaximumTotalWeightKilograms,
            MinimumRangeKilometers = snapshot.MinimumRangeKilometers,
            MinimumSpeed = minimumSpeed,
            MinimumPayloadKilograms = snapshot.MinimumPayloadKilograms,
            MinimumManeuverability = snapshot.MinimumManeuverability,
            MinimumCrew = snapshot.MinimumCrew,
            MaximumFuelConsumptionKilogramsPerHour = snapshot.MaximumFuelConsumptionKilogramsPerHour,
            MaximumRequiredRunwayLengthMeters = snapshot.MaximumRequiredRunwayLengthMeters
        };

        requirements.Validate();
        return requirements;
    }

    /// <summary>
    /// Uses an ordinal, case-sensitive match and returns the first open contract with the id.
    /// Delivered or canceled contracts are never found here.
    /// </summary>
    private Contract? FindOpenContractById(string contractId)
    {
        for (int i = 0; i < _openContracts.Count; i++)
        {
            Contract contract = _openContracts[i];
            if (string.Equals(contract.Id, contractId, StringComparison.Ordinal))
            {
                return contract;
            }
        }

        return null;
    }

    private bool ContainsContractId(string contractId)
    {
        for (int index = 0; index < _openContracts.Count; index++)
        {
            if (string.Equals(
                _openContracts[index].Id,
                contractId,
                StringComparison.Ordinal))
            {
                return true;
            }
        }

        for (int index = 0; index < _deliveredContracts.Count; index++)
        {
            if (string.Equals(
                _deliveredContracts[index].Id,
                contractId,
                StringComparison.Ordinal))
            {
                return true;
            }
        }

        for (int index = 0; index < _canceledContracts.Count; index++)
        {
            if (string.Equals(
                _canceledContracts[index].Id,
                contractId,
                StringComparison.Ordinal))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift contracts not yet visited. As a result, contracts
    /// expiring in the same month are appended to the canceled list in reverse of their open order.
    /// </summary>
    private void AgeAndCancelExpiredContracts(int monthIndex)
    {
        for (int i = _openContracts.Count - 1; i >= 0; i--)
        {
            Contract contract = _openContracts[i];
            bool expired = contract.AdvanceMonth(monthIndex);
            if (expired)
            {
                _openContracts.RemoveAt(i);
                _canceledContracts.Add(contract);
            }
        }
    }
}

/// <summary>
/// Plain settable mirror of the board that CreateSnapshot fills and RestoreSnapshot reads. The
/// lists start empty rather than null, but the setters allow null, which restore treats as empty.
/// </summary>
public sealed class ContractBoardSnapshot
{
    public int CurrentMonthIndex { get; set; }
    public List<ContractSnapshot> OpenContracts { get; set; } = new();
    public List<ContractSnapshot> DeliveredContracts { get; set; } = new();
    public List<ContractSnapshot> CanceledContracts { get; set; } = new();
}

/// <summary>
/// Status is written by CreateSnapshot but ignored on restore, where the containing list decides
/// it.
/// </summary>
public sealed class ContractSnapshot
{
    public string Id { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public int QuantityUnits { get; set; }
    public int DeadlineMonths { get; set; }
    public ContractRequirementsSnapshot Requirements { get; set; } = new();
    public int CreatedMonthIndex { get; set; }
    public double UnitPrice { get; set; }
    public double EstimatedMinimumUnitCost { get; set; }
    public double AppliedMarkup { get; set; }
    public ContractStatus Status { get; set; }
    public int RemainingMonths { get; set; }
    public int? DeliveredMonthIndex { get; set; }
    public int? CanceledMonthIndex { get; set; }
    public string? CancellationReason { get; set; }
}

public sealed class ContractRequirementsSnapshot
{
    public ContractEconomicSnapshot? EconomicSnapshot { get; set; }
    public int LifecycleModelVersion { get; set; }
    /// <summary>
    /// These initializers apply only to an instance created without setting these fields;
    /// CreateSnapshot always overwrites every field.
    /// </summary>
    public int MaintenanceModelVersion { get; set; } = 2;
    public double MinimumExpectedLifeHours { get; set; }
    public int MaximumServiceIntervalHours { get; set; } = 1000;
    public int MinimumSupportMonths { get; set; } = 120;
    public double UtilizationHoursPerMonth { get; set; } = 100d;
    public double AverageFlightHours { get; set; } = 2d;
    public string OperatingProfileId { get; set; } = "civil";
    public ProcurementPreference ProcurementPreference { get; set; }
    public double MaximumOperatingCostPerUnit { get; set; }
    public GalviVo.Core.Categories.AircraftCategory? RequiredCategory { get; set; }
    public double? MinimumReliability { get; set; }
    public double? MaximumTotalWeightKilograms { get; set; }
    public double? MinimumRangeKilometers { get; set; }
    /// <summary>
    /// Restore needs both speed fields to rebuild the minimum speed requirement.
    /// </summary>
    public double? MinimumSpeedAltitudeMeters { get; set; }
    public double? MinimumSpeedMetersPerSecond { get; set; }
    public double? MinimumPayloadKilograms { get; set; }
    public double? MinimumManeuverability { get; set; }
    public int? MinimumCrew { get; set; }
    public double? MaximumFuelConsumptionKilogramsPerHour { get; set; }
    public double? MaximumRequiredRunwayLengthMeters { get; set; }
}
