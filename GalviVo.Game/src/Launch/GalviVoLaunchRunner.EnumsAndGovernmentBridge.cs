/*
 * Declares private enums nested in the launch runner partial class, then connects the government
 * contract board to Unity. The bridge component builds one seeded random provider in Awake and
 * shares it between the contract generator and the board, so a single seed drives both.
 * ProcessMonth, TryAccept and ProcessDelivery forward to the board. The first two also notify the
 * notebook window when the month produces an evaluation result or an acceptance succeeds. The
 * factory gateway adapts AircraftProductionFactory warehouse stock to the inventory interface that
 * the board reads and consumes from during delivery.
 */
using System;
using UnityEngine;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        private enum AircraftRoleModuleSelection
        {
            None,
            PassengerCabin,
            CargoSpace,
            SpecialEquipment,
            CombatEquipment
        }

        private enum ContractDeliverabilityFilter
        {
            All,
            CanBeDeliveredOnly,
            CanProfitOnly
        }

        private enum ContractDeliveryStatus
        {
            Ready,
            ProductionRequired,
            NoEligibleType,
            SpecificationsInsufficient
        }

        private enum ContractDeliveryStatusFilter
        {
            All,
            Ready,
            ProductionRequired,
            NoEligibleType,
            SpecificationsInsufficient
        }

        private enum EngineDesignerFamily
        {
            Piston,
            Jet
        }

        private enum GovernmentPastOrderKind
        {
            Evaluation,
            Uncontested,
            Delivery
        }

        private enum ModernKpiIcon
        {
            None,
            Power,
            Reliability,
            Weight,
            PartsCost,
            CompleteCost,
            SpecificFuel,
            Speed,
            Range,
            Payload,
            Maneuverability
        }

        private enum ModernUiTone
        {
            Accent,
            Success,
            Warning,
            Danger,
            Neutral
        }

        private enum RuntimeScreen
        {
            Intro,
            LoadMenu,
            OptionsMenu,
            Gameplay,
            Bankruptcy
        }

        private enum TypeCompareTarget
        {
            SavedType,
            MarketCategory
        }
    }
}

namespace GalviVo.Game.GovernmentContracts
{
    public sealed class GovernmentContractRuntimeBridgeExample : MonoBehaviour
    {
        [SerializeField]
        private GovernmentContractNotebookWindow _notebookWindow;

        /// <summary>
        /// Serialized so the seed can be set per instance in the Inspector; it is read only once,
        /// when Awake builds the provider.
        /// </summary>
        [SerializeField]
        private int _randomSeed = 900601;

        private GovernmentContractBoard _board;

        /// <summary>
        /// Throws until Awake has created the board, so a call from a component that runs before
        /// this Awake fails loudly instead of returning null.
        /// </summary>
        public GovernmentContractBoard Board =>
            _board ??
            throw new InvalidOperationException(
                "Government contract board is not initialized.");

        private void Awake()
        {
            var randomProvider = new SystemGovernmentContractRandomProvider(
                _randomSeed);

            var generator = new GovernmentContractGenerator(randomProvider);

            _board = new GovernmentContractBoard(
                generator,
                randomProvider);
        }

        public GovernmentContractMonthlyUpdate ProcessMonth(
            SimulationDate currentDate)
        {
            GovernmentContractMonthlyUpdate update =
                Board.ProcessMonth(currentDate);

            if (update.EvaluationResult != null)
            {
                // The null-conditional call lets the bridge run without an assigned notebook
                // window, and the update is returned either way.
                _notebookWindow?.NotifyContractEvaluated();
            }

            return update;
        }

        public GovernmentContractAcceptanceResult TryAccept(
            SimulationDate currentDate,
            GovernmentContractSubmissionCandidate candidate)
        {
            var result = Board.TryAcceptActiveContract(currentDate, candidate);

            if (result.IsAccepted)
            {
                _notebookWindow?.NotifyContractAccepted();
            }

            return result;
        }

        public GovernmentDeliveryProgressReport ProcessDelivery(
            SimulationDate currentDate,
            IGovernmentContractInventoryGateway inventory)
        {
            // Unlike the month and acceptance paths, no notebook notification is sent here; the
            // board's report is returned unchanged.
            return Board.ProcessDeliveryFromInventory(
                currentDate,
                inventory);
        }
    }

    public sealed class FactoryGovernmentContractInventoryGateway
        : IGovernmentContractInventoryGateway
    {
        private readonly AircraftProductionFactory _factory;

        public FactoryGovernmentContractInventoryGateway(
            AircraftProductionFactory factory)
        {
            // Rejecting a null factory at construction lets the two gateway methods use _factory
            // without further checks.
            _factory = factory ??
                throw new ArgumentNullException(nameof(factory));
        }

        public int GetAvailableUnits(string designId)
        {
            return _factory.GetWarehouseUnits(designId);
        }

        public bool TryConsumeUnits(
            string designId,
            int units,
            out string message)
        {
            // The success flag and message come straight from the factory's withdrawal, and this
            // adapter adds no checks on the unit count.
            return _factory.TryWithdrawFromWarehouse(
                designId,
                units,
                out message);
        }
    }
}
