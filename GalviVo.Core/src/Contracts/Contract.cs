/*
 * Models one contract's lifecycle. A contract is created Open, with its full deadline as the
 * remaining months, and is validated at once. It leaves Open exactly once, through MarkDelivered
 * or through MarkCanceled, which AdvanceMonth calls itself when the deadline runs out. The agreed
 * terms are read-only after construction. Only the status, the remaining months and the delivery
 * or cancellation details change, and each transition method refuses to run unless the contract is
 * still Open.
 */
using System;

namespace GalviVo.Core.Contracts;

using Math = System.Math;

public sealed class Contract
{
    /// <summary>
    /// A null id, company name or requirements throws before any range check. Every other field is
    /// checked by Validate at the end, so an out-of-range value still makes the constructor throw.
    /// </summary>
    public Contract(
        string id,
        string companyName,
        int quantityUnits,
        int deadlineMonths,
        ContractRequirements requirements,
        int createdMonthIndex,
        double unitPrice = 0d,
        double estimatedMinimumUnitCost = 0d,
        double appliedMarkup = 0d)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        CompanyName = companyName ?? throw new ArgumentNullException(nameof(companyName));
        QuantityUnits = quantityUnits;
        DeadlineMonths = deadlineMonths;
        Requirements = requirements ?? throw new ArgumentNullException(nameof(requirements));
        CreatedMonthIndex = createdMonthIndex;
        UnitPrice = unitPrice;
        EstimatedMinimumUnitCost = estimatedMinimumUnitCost;
        AppliedMarkup = appliedMarkup;
        Status = ContractStatus.Open;
        // The countdown starts at the full deadline, and AdvanceMonth decrements it once per call.
        RemainingMonths = deadlineMonths;

        Validate();
    }

    public string Id { get; }
    public string CompanyName { get; }
    public int QuantityUnits { get; }
    public int DeadlineMonths { get; }
    public ContractRequirements Requirements { get; }
    public int CreatedMonthIndex { get; }
    public double UnitPrice { get; }
    /// <summary>
    /// Computed on every read with no rounding; for example, 25 units at 1200.50 give 30012.5.
    /// </summary>
    public double TotalPrice => UnitPrice * QuantityUnits;
    public double EstimatedMinimumUnitCost { get; }
    public double AppliedMarkup { get; }

    public ContractStatus Status { get; private set; }
    public int? DeliveredMonthIndex { get; private set; }
    public int RemainingMonths { get; private set; }
    public int? CanceledMonthIndex { get; private set; }
    public string? CancellationReason { get; private set; }

    /// <summary>
    /// Checks run in a fixed order and the first failure throws, so a contract with several bad
    /// fields reports only the first one.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(Id))
        {
            throw new ArgumentException("Contract id cannot be empty.", nameof(Id));
        }

        if (string.IsNullOrWhiteSpace(CompanyName))
        {
            throw new ArgumentException("Company name cannot be empty.", nameof(CompanyName));
        }

        // Both bounds are inclusive: 5 and 500 pass, while 4 and 501 throw.
        if (QuantityUnits is < 5 or > 500)
        {
            throw new ArgumentOutOfRangeException(nameof(QuantityUnits), "Quantity must be within [5, 500] units.");
        }

        if (DeadlineMonths is < 6 or > 36)
        {
            throw new ArgumentOutOfRangeException(nameof(DeadlineMonths), "Deadline must be within [6, 36] months.");
        }

        if (CreatedMonthIndex < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(CreatedMonthIndex), "Created month index must be greater than or equal to zero.");
        }
        if (UnitPrice < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(UnitPrice), "Unit price must be greater than or equal to zero.");
        }
        if (EstimatedMinimumUnitCost < 0d)
        {
            throw new ArgumentOutOfRangeException(
                nameof(EstimatedMinimumUnitCost),
                "Estimated minimum unit cost must be greater than or equal to zero.");
        }
        if (AppliedMarkup < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(AppliedMarkup), "Applied markup must be greater than or equal to zero.");
        }

        // Requirements are validated before the price comparison, and the price is compared only
        // when an economic snapshot is present.
        Requirements.Validate();
        ContractEconomicSnapshot? snapshot = Requirements.EconomicSnapshot;
        // The tolerance is half a cent: a unit price of 100.004 against an offered 100.00 passes,
        // while 100.01 throws.
        if (snapshot is not null
            && Math.Abs(UnitPrice - snapshot.OfferedUnitPrice) > 0.005d)
        {
            throw new InvalidOperationException(
                "Contract price differs from its economic snapshot.");
        }
    }

    /// <summary>
    /// Works only on an Open contract, so delivering twice or after cancellation throws. No
    /// deadline is checked here; expiry is handled by AdvanceMonth canceling the contract.
    /// </summary>
    public void MarkDelivered(int deliveredMonthIndex)
    {
        if (Status != ContractStatus.Open)
        {
            throw new InvalidOperationException($"Contract '{Id}' is already in status '{Status}'.");
        }

        if (deliveredMonthIndex < CreatedMonthIndex)
        {
            throw new ArgumentOutOfRangeException(nameof(deliveredMonthIndex), "Delivered month index cannot be earlier than contract creation month.");
        }

        Status = ContractStatus.Delivered;
        DeliveredMonthIndex = deliveredMonthIndex;
    }

    /// <summary>
    /// Returns true only in the call that cancels the contract for expiry; later calls on a closed
    /// contract return false and change nothing. The month index is only range-checked and
    /// recorded, so each call decrements once whatever value is passed.
    /// </summary>
    public bool AdvanceMonth(int monthIndex)
    {
        if (Status != ContractStatus.Open)
        {
            return false;
        }

        if (monthIndex < CreatedMonthIndex)
        {
            throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index cannot be before contract creation month.");
        }

        RemainingMonths--;
        // Expiry fires when the counter drops below zero, not at zero: with a 6-month deadline,
        // six calls leave 0 and the seventh cancels the contract.
        if (RemainingMonths < 0)
        {
            MarkCanceled(monthIndex, "Deadline expired.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// The status check runs first, so a closed contract throws even with a valid reason. A
    /// whitespace-only reason throws, and a valid reason is stored trimmed.
    /// </summary>
    public void MarkCanceled(int canceledMonthIndex, string reason)
    {
        if (Status != ContractStatus.Open)
        {
            throw new InvalidOperationException($"Contract '{Id}' is already in status '{Status}'.");
        }

        if (canceledMonthIndex < CreatedMonthIndex)
        {
            throw new ArgumentOutOfRangeException(nameof(canceledMonthIndex), "Canceled month index cannot be earlier than creation month.");
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new ArgumentException("Cancellation reason cannot be empty.", nameof(reason));
        }

        Status = ContractStatus.Canceled;
        CanceledMonthIndex = canceledMonthIndex;
        CancellationReason = reason.Trim();
    }
}
