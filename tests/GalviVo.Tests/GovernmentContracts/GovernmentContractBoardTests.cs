/*
 * These tests drive a government contract board month by month: a January tender is issued,
 * submissions are assessed and accepted, the accepted tender is evaluated into a delivery
 * contract, units are delivered from a stub inventory, and the state is round-tripped through
 * JSON. Each test builds a fresh board from the same seeded random provider, so generated tenders
 * and outcomes repeat from run to run. The helpers chain together: AwardedBoard calls CreateBoard,
 * processes January, accepts the strong candidate and then advances months until an evaluation
 * result appears.
 */
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Categories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Simulation;
using Newtonsoft.Json;
using Xunit;

namespace GalviVo.Tests.GovernmentContracts;

public sealed class GovernmentContractBoardTests
{
    /// <summary>
    /// Every scenario starts here, and AdvanceUntilEvaluated also counts forward from this month.
    /// </summary>
    private static readonly SimulationDate January = new(1946, 1);

    [Fact]
    public void JanuaryIssuesOneTenderAndSubmissionsAreAssessedAgainstIt()
    {
        var board = CreateBoard();

        var update = board.ProcessMonth(January);
        Assert.NotNull(update.GeneratedContract);
        Assert.Same(update.GeneratedContract, board.ActiveContract);
        Assert.Equal(GovernmentContractStatus.Available, board.ActiveContract.Status);
        // The second month yields no new tender while the January one is still active.
        Assert.Null(board.ProcessMonth(January.AddMonths(1)).GeneratedContract);

        // Assessments come back in the order the candidates were passed, so index 0 is the strong
        // design and index 1 the weak one.
        var assessments = board.GetSubmissionAssessments(new[] { Candidate("strong", 10_000d), Candidate("weak", 1d) });
        Assert.True(assessments[0].Compliance.IsSelectableInUi);
        Assert.False(assessments[1].Compliance.IsSelectableInUi);
        Assert.NotEmpty(assessments[1].Compliance.UnmetRequirements);

        // A refused acceptance does not change the tender, which stays Available.
        var refused = board.TryAcceptActiveContract(January.AddMonths(1), Candidate("weak", 1d));
        Assert.False(refused.IsAccepted);
        Assert.Equal(GovernmentContractStatus.Available, board.ActiveContract.Status);
    }

    [Fact]
    public void AcceptedTenderIsEvaluatedAndBecomesADeliveryContract()
    {
        var board = CreateBoard();
        board.ProcessMonth(January);

        var acceptance = board.TryAcceptActiveContract(January, Candidate("strong", 10_000d));
        Assert.True(acceptance.IsAccepted);
        Assert.Equal(750_000d, acceptance.UpfrontFundingGranted);

        var contract = board.ActiveContract;
        // Evaluation comes some months after acceptance, so the helper steps forward until an
        // update carries the result.
        var update = AdvanceUntilEvaluated(board);
        Assert.Same(contract, update.EvaluatedContract);
        Assert.True(update.EvaluationResult.IsSuccess);
        Assert.Null(board.ActiveContract);
        Assert.Contains(contract, board.EvaluatedContracts);
        Assert.Same(update.CreatedDeliveryContract, board.ActiveDeliveryContract);
        Assert.Equal("strong", update.CreatedDeliveryContract.AircraftDesignId);
        // The delivery contract keeps the unit price that was locked on the tender.
        Assert.Equal(contract.LockedUnitPrice, update.CreatedDeliveryContract.UnitPrice);
    }

    [Fact]
    public void DeliveryBeyondStockIsRefusedAndAFullDeliveryClosesTheContract()
    {
        var board = AwardedBoard(out var date);
        var delivery = board.ActiveDeliveryContract;
        var inventory = new Inventory { Units = 1 };

        // Asking for 2 units with 1 in stock delivers nothing rather than a partial amount, and
        // both the stock and the delivered count stay unchanged.
        var refused = board.DeliverFromInventory(date, delivery.DeliveryId, inventory, 2);
        Assert.Equal(0, refused.DeliveredUnitsThisMonth);
        Assert.Equal(1, inventory.Units);
        Assert.Equal(0, delivery.DeliveredUnits);

        inventory.Units = delivery.TotalUnitsRequired + 5;
        // An oversized request is capped at the units still required: with 10 required, stock and
        // request are both 15, 10 are delivered and 5 remain.
        var completed = board.DeliverFromInventory(date, delivery.DeliveryId, inventory, delivery.TotalUnitsRequired + 5);
        Assert.Equal(delivery.TotalUnitsRequired, completed.DeliveredUnitsThisMonth);
        Assert.Equal(5, inventory.Units);
        Assert.True(completed.CompletedThisMonth);
        // The completion bonus is checked as 10% of the total contract value, to 6 decimal places.
        Assert.Equal(delivery.TotalContractValue * 0.10, completed.CompletionBonusGranted, 6);
        Assert.Empty(board.ActiveDeliveryContracts);
        Assert.Contains(delivery, board.ClosedDeliveryContracts);
        Assert.False(board.TryGetActiveDeliveryContract(delivery.DeliveryId, out _));
    }

    [Fact]
    public void SnapshotThenRestoreGivesTheSameBoard()
    {
        var board = AwardedBoard(out var date);
        board.ProcessDeliveryFromInventory(date, new Inventory { Units = 3 });
        // Moving to the next January issues a new tender, so the snapshot holds both an active
        // tender and a partly delivered contract.
        board.ProcessMonth(new SimulationDate(date.Year + 1, 1));
        var saved = JsonConvert.SerializeObject(board.CreateSnapshot());

        var restored = CreateBoard();
        restored.RestoreSnapshot(JsonConvert.DeserializeObject<GovernmentContractBoardSnapshot>(saved));

        // Comparing the serialized JSON checks the whole restored state in one assertion.
        Assert.Equal(saved, JsonConvert.SerializeObject(restored.CreateSnapshot()));
        Assert.Equal(3, restored.ActiveDeliveryContract.DeliveredUnits);
        Assert.NotNull(restored.ActiveContract);
    }

    private static GovernmentContractBoard CreateBoard()
    {
        // One provider instance is shared by the generator and the board, so both draw from a
        // single seeded sequence.
        var random = new SystemGovernmentContractRandomProvider(900601);
        return new GovernmentContractBoard(
            new GovernmentContractGenerator(random),
            random,
            null,
            new GovernmentContractPricingService());
    }

    private static GovernmentContractBoard AwardedBoard(out SimulationDate date)
    {
        var board = CreateBoard();
        board.ProcessMonth(January);
        board.TryAcceptActiveContract(January, Candidate("strong", 10_000d));
        // This relies on the evaluation arriving by December; later deliveries are dated on the
        // evaluation date.
        date = AdvanceUntilEvaluated(board).EvaluationResult.EvaluatedOn;
        return board;
    }

    private static GovernmentContractMonthlyUpdate AdvanceUntilEvaluated(GovernmentContractBoard board)
    {
        var date = January;
        GovernmentContractMonthlyUpdate update;
        do
        {
            date = date.NextMonth();
            update = board.ProcessMonth(date);
        }
        while (update.EvaluationResult is null && date.Month < 12);

        return update;
    }

    /// <summary>
    /// The strong design beats every requirement by far more than half, so its evaluation is
    /// certain; the weak one is too slow for any tender.
    /// </summary>
    private static GovernmentContractSubmissionCandidate Candidate(string designId, double speed)
    {
        // The service offer is identical for every candidate, so only the speed argument separates
        // the strong design from the weak one.
        var serviceOffer = new ServiceOfferSnapshot(8000, 120, 0d, 0d, 0d)
        {
            SparePartsPerService = 1,
            AirframePartsGroupId = "airframe.parts",
            EngineMaintenance = new EngineMaintenanceSpecification("engine", "engine.parts", 0.9, 8000, 16000, 1, 0d, 0d)
        };
        // The speed value fills three consecutive metric slots. The category list includes every
        // profile's category, so the candidate's category never rules it out.
        var metrics = new GovernmentContractAircraftMetrics(
            AircraftCategory.LightSportAndRecreational,
            speed,
            speed,
            speed,
            1_000_000d,
            10_000_000d,
            10d,
            1000d,
            100,
            1d,
            1_000_000d,
            AircraftCategoryCatalog.GetAllProfiles().Select(profile => profile.Category).ToArray(),
            ExpectedLifeHours: 10_000_000d,
            ServiceIntervalHours: 8000,
            CombinedServiceOffer: serviceOffer);
        return new GovernmentContractSubmissionCandidate(designId, designId, AircraftLifecycleStage.Completed, metrics);
    }

    /// <summary>
    /// The stub reports one shared count for every design, and TryConsumeUnits subtracts and
    /// succeeds without checking. Because stock stayed at 1 in the refused delivery, the board must
    /// have refused before consuming any units.
    /// </summary>
    private sealed class Inventory : IGovernmentContractInventoryGateway
    {
        public int Units { get; set; }

        public int GetAvailableUnits(string designId) => Units;

        public bool TryConsumeUnits(string designId, int units, out string message)
        {
            Units -= units;
            message = string.Empty;
            return true;
        }
    }
}
