/*
 * Advances the simulation by one month and handles saving and loading in the engine, aircraft-type
 * and family designers. The monthly step runs research, headquarters, contracts, government
 * contracts, engine and aircraft production with their costs, and loan payments, in that order. It
 * then publishes the month's completion notices and checks for bankruptcy. If cash is negative it
 * either stores an emergency loan offer for the dialog methods or ends the run. In the designers,
 * the preview rebuild methods fill _enginePreview and _aircraftPreview, and the save methods
 * refuse to save while the matching preview is null. An engine edit also rebuilds the unapproved
 * aircraft designs that use that engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// The order of steps matters because each step feeds a later one. Research completions
        /// feed headquarters. The headquarters update supplies sales contracts to the contract
        /// board and operating cost to accounting. Factory reports feed the monthly cost booking.
        /// </summary>
        private void AdvanceToNextMonth()
        {
            // No month is advanced while the completion batch from an earlier month is still
            // pending, so no state changes on this path.
            if (_monthlyCompletions.HasPending)
            {
                return;
            }

            // This close runs on the old date, before anything is booked for the new month. A
            // second close runs after the new month's factory costs and loan payments are posted.
            CloseAccountingMonth();
            // This list gathers every completion notice for the month: research,
            // headquarters facilities and finished factory construction. Publish sends it out as a
            // single batch.
            var completionNotices = new List<string>();
            // Construction states are captured before the factories run.
            // CollectCompletedFactoryConstruction can then compare them with the states after this
            // month and add notices for construction that finished.
            var factoryConstructionStates = CaptureFactoryConstructionStates();
            // The date and _elapsedMonths move together. The new _elapsedMonths is the month index
            // passed to research, factories, engines, accounting and loans below.
            _currentDate = _currentDate.NextMonth();
            _elapsedMonths += 1;
            _accountingSystem?.SettlePriorYearTax(_elapsedMonths, _currentDate);
            LogHistoricalCampaignTechnologyModifiersIfYearChanged();
            // The bonus requests are consumed only inside the contract-board block, so they are
            // not injected when _contractBoard is null.
            var historicalCampaignBonusRequests = ProcessHistoricalCampaignForCurrentDate();
            var completedResearchIds = new List<string>();
            if (_researchBoard != null)
            {
                // AdvanceMonth returns a count. The ids are taken from every completed project
                // whose CompletedMonthIndex equals the new month index, so projects finished in
                // earlier months are left out.
                var completedResearchCount = _researchBoard.AdvanceMonth(_elapsedMonths);
                if (completedResearchCount > 0)
                {
                    // These ids are passed to the headquarters step below.
                    completedResearchIds.AddRange(
                        _researchBoard
                            .GetProjectsByStatus(ResearchStatus.Completed)
                            .Where(project => project.CompletedMonthIndex == _elapsedMonths)
                            .Select(project => project.ResearchId));
                    foreach (var project in _researchBoard
                        .GetProjectsByStatus(ResearchStatus.Completed)
                        .Where(project => project.CompletedMonthIndex == _elapsedMonths))
                    {
                        // Two projects can yield the same text when their subject label and
                        // display name match. The second one then gets its subject id appended,
                        // for example "… research completed: Jet (E2)", so the notices stay
                        // distinguishable.
                        var message = GetResearchSubjectLabel(project.SubjectType) +
                                      " research completed: " +
                                      ResolveResearchProjectDisplayName(project);
                        if (completionNotices.Contains(message))
                        {
                            message = message + " (" + project.SubjectId + ")";
                        }

                        completionNotices.Add(message);
                    }

                    // A headquarters facility completing later this month overwrites this message.
                    _researchActionMessage = FormatUiInteger(completedResearchCount) +
                                             " research project(s) completed in " +
                                             FormatSimulationDate(_currentDate) + ".";
                }
            }

            RefreshDevelopedAircraftTypeStatistics();
            // The returned update carries the completed facility and level, the generated sales
            // contracts and the operating cost that accounting uses further down.
            var headquartersUpdate = _headquarters.AdvanceMonth(completedResearchIds);
            if (headquartersUpdate.CompletedFacility != null)
            {
                // The facility message replaces any research summary in _researchActionMessage and
                // is also added to the completion notices.
                _researchActionMessage = FormatHeadquartersFacility(headquartersUpdate.CompletedFacility.Value) +
                                         " level " +
                                         FormatUiInteger(headquartersUpdate.CompletedFacilityLevel) +
                                         " construction completed.";
                completionNotices.Add(_researchActionMessage);
            }
            if (_contractBoard != null)
            {
                // The board's canceled list grows during AdvanceMonthAndGenerateContracts, so the
                // count difference is this month's cancellations. For example, 12 before and 15
                // after gives 3.
                var canceledBefore = _contractBoard.CanceledContracts.Count;
                var monthlyContracts = _contractBoard.AdvanceMonthAndGenerateContracts();
                // Bonus and commercial contracts are injected after the regular generation, so
                // they are added to _lastGeneratedContracts after the regular ones.
                var historicalBonusContracts = InjectHistoricalCampaignBonusContractsForCurrentMonth(
                    historicalCampaignBonusRequests);
                var commercialContracts = InjectCommercialDepartmentContractsForCurrentMonth(
                    headquartersUpdate.GeneratedSalesContracts);
                // _lastGeneratedContracts is rebuilt each month and holds regular contracts first,
                // then historical bonus contracts, then commercial ones.
                _lastGeneratedContracts.Clear();
                _lastGeneratedContracts.AddRange(monthlyContracts);
                if (historicalBonusContracts.Count > 0)
                {
                    _lastGeneratedContracts.AddRange(historicalBonusContracts);
                }

                if (commercialContracts.Count > 0)
                {
                    _lastGeneratedContracts.AddRange(commercialContracts);
                }
                var canceledThisMonth = _contractBoard.CanceledContracts.Count - canceledBefore;
                // For example, 5 regular, 1 bonus and 2 commercial give 8. That produces the long
                // form of the message: "Generated 8 contracts (5 regular + 1 historical bonus + 2
                // commercial)".
                var generatedThisMonth = monthlyContracts.Count + historicalBonusContracts.Count + commercialContracts.Count;
                if (historicalBonusContracts.Count > 0 || commercialContracts.Count > 0)
                {
                    _contractActionMessage = "Advanced to " + FormatSimulationDate(_currentDate) +
                                             ". Generated " + FormatUiInteger(generatedThisMonth) +
                                             " contracts (" + FormatUiInteger(monthlyContracts.Count) +
                                             " regular + " + FormatUiInteger(historicalBonusContracts.Count) +
                                             " historical bonus + " + FormatUiInteger(commercialContracts.Count) +
                                             " commercial), canceled " +
                                             FormatUiInteger(canceledThisMonth) + ".";
                }
                else
                {
                    _contractActionMessage = "Advanced to " + FormatSimulationDate(_currentDate) +
                                             ". Generated " + FormatUiInteger(monthlyContracts.Count) +
                                             " contracts, canceled " + FormatUiInteger(canceledThisMonth) + ".";
                }
                LogGeneratedContractMix(_lastGeneratedContracts);
            }

            if (_governmentContractBoard != null)
            {
                // Events are joined with spaces. With no events the previous government message is
                // left as it was.
                var governmentUpdate = _governmentContractBoard.ProcessMonth(_currentDate);
                if (governmentUpdate.Events.Count > 0)
                {
                    _governmentContractActionMessage = string.Join(" ", governmentUpdate.Events);
                }

                // A newly generated contract takes precedence and opens the notebook. An
                // evaluation or expiry closes it. Otherwise the window is refreshed, but only if
                // it is already open.
                if (governmentUpdate.GeneratedContract != null)
                {
                    OpenGovernmentContractNotebookWindow();
                }
                else if (governmentUpdate.EvaluationResult != null || governmentUpdate.ExpiredContract != null)
                {
                    CloseGovernmentContractNotebookWindow();
                }
                else if (_governmentContractNotebookWindow != null)
                {
                    RefreshGovernmentContractNotebookWindowContent();
                }
            }

            // Without a production factory this whole block is skipped, including engine
            // manufacturing, factory cost booking and the fleet month. Loan payments below still
            // run.
            if (_productionFactory != null)
            {
                using (BeginRuntimeCalculationScope())
                {
                    // Aircraft production and its cost calculation use only active developed
                    // types. The support catalog also takes in inactive types and drafts, and it
                    // is used for spare parts and inventory valuation.
                    IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog =
                        BuildProductionCatalog(activeDevelopedOnly: true);
                    IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> supportProductionCatalog =
                        BuildProductionCatalog(activeDevelopedOnly: false,
                            includeDrafts: true);
                    ConfigureAircraftEngineSupply();
                    // The journal's month index is set before any engines or aircraft are
                    // produced, so this month's production is entered under the new index.
                    _inventoryJournal.MonthIndex = _elapsedMonths;
                    // Engines are manufactured first, then support production, then the aircraft
                    // month.
                    _lastEngineManufacturingReport = _engineManufacturing.ProcessMonth(
                        _elapsedMonths,
                        BuildEngineManufacturingCatalog(),
                        BuildEngineManufacturingDemand());
                    foreach (KeyValuePair<string, int> enginePair in _lastEngineManufacturingReport.ProducedEnginesByDesign)
                    {
                        // Only designs with a positive produced count are registered in the
                        // machine statistics.
                        if (enginePair.Value > 0)
                        {
                            _machineStatistics.RegisterEngineProduction(enginePair.Key, enginePair.Value);
                        }
                    }
                    FactorySupportProductionReport productionSupport = _productionFactory.ProduceSupport(
                        _elapsedMonths,
                        supportProductionCatalog,
                        BuildSparePartsProductionRequests());
                    _lastFactoryReport = _productionFactory.SimulateMonth(catalog, _elapsedMonths, _currentDate);
                    RegisterProducedMachineUnits(_lastFactoryReport);
                    _companyRunStatistics.RegisterAircraftProduced(_lastFactoryReport.TotalAircraftProduced);
                    _factoryActionMessage = "Factory network processed month " + FormatUiInteger(_elapsedMonths) +
                                            ": produced " + FormatUiInteger(_lastFactoryReport.TotalAircraftProduced) +
                                            " aircraft.";
                    if (_accountingSystem != null)
                    {
                        // Without a research board the variable research expense is 0.
                        var variableResearchExpenses = _researchBoard?.GetBookedResearchExpenseForMonth(_elapsedMonths) ?? 0d;
                        var monthlyAccountingCosts = _factoryAccountingCalculator.CalculateMonthlyCosts(
                            _lastFactoryReport,
                            catalog,
                            _lastFactoryReport.TotalFactoryMaintenanceExpenses,
                            _lastFactoryReport.TotalActiveEquipmentExpenses);
                        // The with expression copies the cost record and replaces only the listed
                        // fields. Engine manufacturing costs are added to the factory totals. For
                        // example, factory maintenance of 1000 plus engine maintenance of 200
                        // books 1200.
                        monthlyAccountingCosts = monthlyAccountingCosts with
                        {
                            VariableResearchExpenses = variableResearchExpenses,
                            HeadquartersExpenses = headquartersUpdate.OperatingCost,
                            FactoryMaintenanceExpenses =
                                _lastFactoryReport.TotalFactoryMaintenanceExpenses +
                                _lastEngineManufacturingReport.MaintenanceExpenses,
                            ActiveEquipmentExpenses =
                                _lastFactoryReport.TotalActiveEquipmentExpenses +
                                _lastEngineManufacturingReport.EquipmentExpenses,
                            VariableEngineStaffExpenses =
                                monthlyAccountingCosts.VariableEngineStaffExpenses +
                                _lastEngineManufacturingReport.LaborExpenses,
                            VariableEngineBuildExpenses =
                                monthlyAccountingCosts.VariableEngineBuildExpenses +
                                _lastEngineManufacturingReport.MaterialExpenses
                        };
                        // Inventory is valued from the warehouse units together with the support
                        // catalog, so drafts and inactive types that have units are included.
                        var inventoryByDesign = CalculateInventoryWithSupport(
                            _lastFactoryReport.WarehouseUnitsByDesign,
                            supportProductionCatalog);
                        _accountingSystem.RegisterMonthlyFactoryCosts(
                            _elapsedMonths,
                            _currentDate,
                            monthlyAccountingCosts,
                            inventoryByDesign);
                    }
                    // The fleet month receives this month's support production.
                    ProcessFleetMonth(productionSupport);
                    // The factory and the engine network move to their next month only after their
                    // reports have been used for statistics and cost booking.
                    _productionFactory.AdvanceMonth();
                    _engineManufacturing.AdvanceMonth();
                    if (_governmentContractBoard != null)
                    {
                        // The quantity inputs are pruned against the current active delivery
                        // contracts.
                        PruneGovernmentDeliveryQuantityInputs(_governmentContractBoard.ActiveDeliveryContracts);
                    }
                }
            }

            if (_accountingSystem != null)
            {
                // Loans are processed only when accounting exists. Each payment is booked with its
                // interest and principal as separate amounts under its loan id.
                var loanPayments = _loanPortfolio.ProcessMonth(_elapsedMonths);
                foreach (var payment in loanPayments)
                {
                    _accountingSystem.RegisterLoanDebtService(
                        _elapsedMonths,
                        _currentDate,
                        payment.Interest,
                        payment.Principal,
                        payment.LoanId);
                }
            }

            // Closes the new month after its costs and debt service have been posted.
            CloseAccountingMonth();
            // Construction notices are appended after the research and headquarters notices, and
            // the whole list is published as one batch for the new month index.
            CollectCompletedFactoryConstruction(factoryConstructionStates, completionNotices);
            _monthlyCompletions.Publish(_elapsedMonths, completionNotices);
            // This check comes after publishing. The bankruptcy path returns before
            // MaybeCreateAutosave, so no autosave is made here while cash is negative.
            if (_accountingSystem != null && BankruptcyPolicy.IsBankrupt(_accountingSystem.Cash))
            {
                // This sums the month's fixed outgoings: factory maintenance, maintenance plus an
                // equipment share for each operational engine site, active equipment, storage for
                // both networks, headquarters operating cost, and the next month's scheduled debt
                // service. For example, if the share were 0.02, a site with 10000 of equipment
                // would add its maintenance plus 200.
                var minimumManufacturingMaintenance =
                    (_productionFactory?.GetMonthlyFactoryMaintenance() ?? 0d) +
                    _engineManufacturing.Sites
                        .Where(s => s.IsOperational)
                        .Sum(s => EngineManufacturingNetwork.Maintenance(s.BuildingSize) +
                                  s.EquipmentCost *
                                  FactoryBalance.GetMonthlyActiveEquipmentCostShare(s.AutomationTier)) +
                    (_productionFactory?.GetMonthlyActiveEquipmentCost() ?? 0d) +
                    (_productionFactory?.GetMonthlyEquipmentStorageCost() ?? 0d) +
                    _engineManufacturing.MonthlyEquipmentStorageCost +
                    _headquarters.GetMonthlyOperatingCost() +
                    _loanPortfolio.GetNextScheduledDebtService(_elapsedMonths + 1);
                // The shortfall is passed as a positive amount, so cash of -50000 asks for 50000.
                // With no offer, or a null one, the run ends as bankrupt.
                if (_loanPortfolio.TryBuildEmergencyOffer(
                        -_accountingSystem.Cash,
                        minimumManufacturingMaintenance,
                        out var emergencyOffer,
                        out _) &&
                    emergencyOffer != null)
                {
                    // While this field is non-null the emergency dialog is drawn, and the player
                    // must accept the offer or declare bankruptcy.
                    _pendingEmergencyLoanOffer = emergencyOffer;
                }
                else
                {
                    CompleteRunAsBankrupt();
                }
                return;
            }
            MaybeCreateAutosave();
        }

        /// <summary>
        /// Draws nothing when no offer is pending. Otherwise it dims the whole virtual screen and
        /// shows the offer window on top.
        /// </summary>
        private void DrawEmergencyLoanDialog(Vector2 virtualScreenSize)
        {
            if (_pendingEmergencyLoanOffer == null)
            {
                return;
            }

            DrawRect(new Rect(0f, 0f, virtualScreenSize.x, virtualScreenSize.y), new Color(0f, 0f, 0f, 0.72f));
            // The dialog is centred only while both x and y are at or below 0. For example, a
            // width of 620 on a 1920-wide screen gives x = 650. Later positions come from
            // dragging.
            if (_emergencyLoanDialogRect.x <= 0f && _emergencyLoanDialogRect.y <= 0f)
            {
                _emergencyLoanDialogRect.x = (virtualScreenSize.x - _emergencyLoanDialogRect.width) * 0.5f;
                _emergencyLoanDialogRect.y = (virtualScreenSize.y - _emergencyLoanDialogRect.height) * 0.5f;
            }
            ClampPopupWindowRect(
                ref _emergencyLoanDialogRect,
                virtualScreenSize,
                new Vector2(620f, 260f),
                20f);
            // GUI.Window returns the rect after any drag, and storing it back keeps the window
            // where the player moved it.
            _emergencyLoanDialogRect = GUI.Window(
                EmergencyLoanDialogWindowId,
                _emergencyLoanDialogRect,
                DrawEmergencyLoanDialogContents,
                "Emergency Financing");
        }

        /// <summary>
        /// The offer is read again here because it can be cleared between frames. A null offer
        /// draws an empty window.
        /// </summary>
        private void DrawEmergencyLoanDialogContents(int windowId)
        {
            var offer = _pendingEmergencyLoanOffer;
            if (offer == null)
            {
                return;
            }

            // The background is drawn in window-local coordinates, starting at the window's own
            // origin.
            DrawRect(
                new Rect(0f, 0f, _emergencyLoanDialogRect.width, _emergencyLoanDialogRect.height),
                new Color(0.06f, 0.09f, 0.13f, 0.99f));
            // The area is inset 14 on each side and starts at 32, below the 28-high strip that is
            // used for dragging.
            GUILayout.BeginArea(new Rect(14f, 32f, _emergencyLoanDialogRect.width - 28f, _emergencyLoanDialogRect.height - 46f));
            GUILayout.Label("Company cash has fallen below zero. Accept the one-time emergency facility or declare bankruptcy.");
            GUILayout.Space(8f);
            GUILayout.Label("Cash received: " + FormatCurrency(offer.CashProceeds));
            GUILayout.Label("Capitalized fee: " + FormatCurrency(offer.CapitalizedFee) +
                            " | Debt created: " + FormatCurrency(offer.Principal));
            // The rate is stored as a fraction and shown as a percent, so 0.125 displays as
            // "12.5%".
            GUILayout.Label(string.Format("APR: {0:0.0}% | Term: {1} months | first {2} months interest-only",
                offer.AnnualInterestRate * 100d,
                offer.TermMonths,
                offer.InterestOnlyMonths));
            GUILayout.Label("Initial payment: " + FormatCurrency(offer.InterestOnlyMonthlyPayment) +
                            "/month | later: " + FormatCurrency(offer.LaterAmortizedPayment) + "/month");
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Accept Emergency Financing", GUILayout.Height(34f)))
            {
                AcceptPendingEmergencyLoan();
            }

            // The offer is cleared first so the dialog stops drawing. Then the run ends through
            // the same path the monthly check uses.
            if (GUILayout.Button("Declare Bankruptcy", GUILayout.Height(34f)))
            {
                _pendingEmergencyLoanOffer = null;
                CompleteRunAsBankrupt();
            }
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            // Only the top 28 units of the window act as a drag handle, so the buttons below keep
            // their clicks.
            GUI.DragWindow(new Rect(0f, 0f, _emergencyLoanDialogRect.width, 28f));
        }

        /// <summary>
        /// Does nothing unless both an offer and an accounting system exist. After booking, a
        /// second bankruptcy check decides between ending the run and the autosave that
        /// AdvanceToNextMonth skipped.
        /// </summary>
        private void AcceptPendingEmergencyLoan()
        {
            if (_pendingEmergencyLoanOffer == null || _accountingSystem == null)
            {
                return;
            }

            var offer = _pendingEmergencyLoanOffer;
            // The portfolio creates the loan at the current month index, and its LoanId labels
            // both accounting entries below.
            var loan = _loanPortfolio.AcceptEmergencyOffer(offer, _elapsedMonths);
            // The loan is owed at its principal, so the disbursement is booked at the principal and
            // the capitalized fee as its own entry; cash still rises by the proceeds alone.
            _accountingSystem.RegisterLoanDisbursement(
                _elapsedMonths,
                _currentDate,
                offer.Principal,
                loan.LoanId,
                "Emergency loan proceeds.");
            _accountingSystem.RegisterLoanFee(
                _elapsedMonths,
                _currentDate,
                offer.CapitalizedFee,
                loan.LoanId,
                "Emergency loan fee.");
            // Cleared after booking so the dialog closes on the next draw and the same offer
            // cannot be accepted twice.
            _pendingEmergencyLoanOffer = null;
            _loanActionMessage = "Emergency loan " + loan.LoanId + " accepted.";
            // If cash is still in the bankruptcy range after the proceeds, the run ends and no
            // autosave is made.
            if (BankruptcyPolicy.IsBankrupt(_accountingSystem.Cash))
            {
                CompleteRunAsBankrupt();
                return;
            }

            MaybeCreateAutosave();
        }

        /// <summary>
        /// Guarded by _isBankrupt, so a second call from the dialog or the monthly check does not
        /// create a second bankruptcy save or reset the screen again.
        /// </summary>
        private void CompleteRunAsBankrupt()
        {
            if (_isBankrupt)
            {
                return;
            }

            _isBankrupt = true;
            _runtimeScreen = RuntimeScreen.Bankruptcy;
            _showPastOrdersWindow = false;
            _showGovernmentPastOrdersWindow = false;
            _showPendingProposalAdvanceDialog = false;
            _showFirstDesignApprovalDialog = false;
            _historicalCampaignPopupWindow.Close();
            CloseWindowsForBankruptcy();
            CreateBankruptcySave();
        }

        private void CloseWindowsForBankruptcy()
        {
            CloseGovernmentContractNotebookWindow();
            if (_demandNotebookWindow != null)
            {
                // The field is nulled after Destroy so later code that checks it for null does not
                // reach the destroyed window.
                UnityEngine.Object.Destroy(_demandNotebookWindow.gameObject);
                _demandNotebookWindow = null;
            }
        }

        /// <summary>
        /// The preview and error are cleared first, so every early return leaves _enginePreview
        /// null. SaveCurrentEngine then refuses to save. A missing builder, no definitions or an
        /// out-of-range index return with an empty error message.
        /// </summary>
        private void RebuildEnginePreview()
        {
            _enginePreview = null;
            _enginePreviewError = string.Empty;
            // The afterburner year is checked before anything else, so its message takes priority
            // over the unlock-year message.
            if (_engineParameters.HasAfterburner &&
                !EngineDesignerBalance.Engine.IsAfterburnerAvailable(_currentDate.Year))
            {
                _enginePreviewError = "Afterburner is available from 1950.";
                return;
            }

            if (_engineBuilder == null || _engineDefinitions.Count == 0)
            {
                return;
            }

            // Normalisation can change _selectedEngineDefinitionIndex, so the bounds check comes
            // after it.
            NormalizeEngineSelectionForCurrentDate();

            if (_selectedEngineDefinitionIndex < 0 ||
                _selectedEngineDefinitionIndex >= _engineDefinitions.Count)
            {
                return;
            }

            var definition = _engineDefinitions[_selectedEngineDefinitionIndex];
            if (!IsEngineDefinitionAvailableForCurrentDate(definition))
            {
                _enginePreviewError =
                    "Engine '" + definition.DisplayName + "' unlocks in " +
                    definition.AvailableFromYear + ". Current year is " +
                    _currentDate.Year + ".";
                return;
            }

            try
            {
                // A new design gets empty modifier points. An engine being edited uses the points
                // recorded for its research id.
                var modifierPoints = string.IsNullOrWhiteSpace(_editingEngineResearchId)
                    ? new TypeResearchModifierPoints()
                    : GetResearchModifierPoints(ResearchSubjectType.Engine, _editingEngineResearchId!);
                // Any exception from Build becomes the preview error instead of leaving the
                // designer.
                _enginePreview = _engineBuilder.Build(definition, _engineParameters, modifierPoints);
            }
            catch (Exception ex)
            {
                _enginePreviewError = ex.Message;
            }
        }

        /// <summary>
        /// A family is chosen in this order: the source family of a type version in development,
        /// then the family of the type being edited, and only otherwise one built from the
        /// designer's values. The first two also apply the saved engine's technology.
        /// </summary>
        private AircraftFamilyDefinition ResolveFamilyDefinitionForCurrentDesigner(
            SavedEngineDesign savedEngine)
        {
            if (_typeVersionDevelopment != null)
            {
                return ResolveFamilyDefinitionWithSavedEngineTechnology(
                    savedEngine.ResearchId,
                    _typeVersionDevelopment.SourceFamilyDefinition);
            }

            if (TryGetEditingSavedType(out var editingType, out _))
            {
                return ResolveFamilyDefinitionWithSavedEngineTechnology(
                    savedEngine.ResearchId,
                    editingType.CatalogItem.Aircraft.FamilyDefinition);
            }

            return BuildFamily(savedEngine);
        }

        /// <summary>
        /// Clears the preview first, so any failure below, including an incompatible engine or an
        /// exception, leaves it null with a message in _aircraftPreviewError.
        /// </summary>
        private void RebuildAircraftPreview()
        {
            _aircraftPreview = null;
            _aircraftPreviewError = string.Empty;

            if (_savedEngines.Count == 0)
            {
                _aircraftPreviewError = "Save at least one engine first.";
                return;
            }

            if (_aircraftFactory == null)
            {
                _aircraftPreviewError = "Aircraft factory is not initialized.";
                return;
            }

            try
            {
                if (!TryGetSelectedCompatibleSavedEngine(out var selectedEngine, out var blockingReason))
                {
                    _aircraftPreviewError = blockingReason;
                    return;
                }

                var family = ResolveFamilyDefinitionForCurrentDesigner(selectedEngine);
                // Type research modifiers apply only when an existing type is being edited. A new
                // type starts from empty points.
                var typeResearchModifierPoints = TryGetEditingSavedType(
                    out var editingType,
                    out _)
                    ? GetResearchModifierPoints(
                        ResearchSubjectType.AircraftType,
                        editingType.TypeResearchId)
                    : new TypeResearchModifierPoints();
                var type = BuildTypeForAircraft(family, typeResearchModifierPoints);
                _aircraftPreview = _aircraftFactory.CreateAircraft(family, type);
            }
            catch (Exception ex)
            {
                _aircraftPreviewError = ex.Message;
            }
        }

        /// <summary>
        /// The afterburner year is checked again at save time, and a null preview blocks the save
        /// with a generic message.
        /// </summary>
        private void SaveCurrentEngine()
        {
            if (_engineParameters.HasAfterburner &&
                !EngineDesignerBalance.Engine.IsAfterburnerAvailable(_currentDate.Year))
            {
                _enginePreviewError = "Afterburner is available from 1950.";
                return;
            }

            if (_enginePreview == null)
            {
                _enginePreviewError = "Current engine values are invalid.";
                return;
            }

            var versionDevelopment = _engineVersionDevelopment;
            var editing = TryGetEditingSavedEngine(
                out var existingEngine,
                out var editingIndex);
            // An approved engine cannot be edited. Edit mode is cleared so the designer returns to
            // creating a new engine.
            if (editing && !CanEditSavedEngine(existingEngine))
            {
                _enginePreviewError =
                    "This engine has already been approved and can no longer be edited.";
                _editingEngineResearchId = string.Empty;
                return;
            }

            // A blank name gets a numbered default. With 3 saved engines it becomes "Engine-4".
            var name = string.IsNullOrWhiteSpace(_engineDesignName)
                ? $"Engine-{_savedEngines.Count + 1}"
                : _engineDesignName.Trim();
            // An edit keeps the engine's research id so its proposal and dependent designs stay
            // linked. A new engine gets a fresh unique id.
            var researchId = editing
                ? existingEngine.ResearchId
                : CreateUniqueEngineResearchId(name);
            int? approvedYear = editing ? existingEngine.ApprovedYear : null;
            int? frozenYear = editing ? existingEngine.FrozenYear : null;
            int? frozenMonth = editing ? existingEngine.FrozenMonth : null;
            // A version of an existing engine takes the source engine's approval and freeze
            // values, overriding the values from an edit. Nothing changes if the source id is not
            // found.
            if (versionDevelopment != null &&
                !string.IsNullOrWhiteSpace(versionDevelopment.SourceResearchId))
            {
                var versionSourceIndex = FindSavedEngineIndexByResearchId(
                    versionDevelopment.SourceResearchId);
                if (versionSourceIndex >= 0 && versionSourceIndex < _savedEngines.Count)
                {
                    approvedYear = _savedEngines[versionSourceIndex].ApprovedYear;
                    frozenYear = _savedEngines[versionSourceIndex].FrozenYear;
                    frozenMonth = _savedEngines[versionSourceIndex].FrozenMonth;
                }
            }

            // An edit keeps all its years and source id. A new version takes them from its
            // development source. A plain new engine uses the current year, a null baseline year
            // and an empty source id.
            var savedEngine = new SavedEngineDesign(
                name,
                researchId,
                _enginePreview,
                editing
                    ? existingEngine.DevelopmentStartedYear
                    : versionDevelopment?.SourceDevelopmentStartedYear ?? _currentDate.Year,
                editing
                    ? existingEngine.VariantDevelopmentStartedYear
                    : versionDevelopment?.VariantDevelopmentStartedYear ?? _currentDate.Year,
                editing
                    ? existingEngine.VersionDevelopmentBaselineYear
                    : versionDevelopment?.SourceDevelopmentStartedYear,
                editing
                    ? existingEngine.SourceResearchId
                    : versionDevelopment?.SourceResearchId ?? string.Empty,
                approvedYear,
                frozenYear,
                frozenMonth);

            // An edit replaces the design in place, while a new design is appended. In both cases
            // the selection moves to the saved entry.
            if (editing)
            {
                _savedEngines[editingIndex] = savedEngine;
                _selectedSavedEngineIndex = editingIndex;
            }
            else
            {
                _savedEngines.Add(savedEngine);
                _selectedSavedEngineIndex = _savedEngines.Count - 1;
            }

            if (editing)
            {
                try
                {
                    // Only edits rebuild dependent aircraft. All rebuilds are computed before any
                    // design is written, so a failure while building leaves the aircraft list
                    // unchanged. On failure the proposal is not registered and the version state
                    // is kept.
                    RebuildAircraftDesignsUsingEngine(researchId);
                }
                catch (Exception ex)
                {
                    // Restore the previous in-memory design so an invalid engine edit is not kept.
                    _savedEngines[editingIndex] = existingEngine;
                    _enginePreviewError = "Engine update rejected: " + ex.Message;
                    return;
                }

                _editingEngineResearchId = string.Empty;
                _researchActionMessage = "Updated unapproved engine '" + name +
                                         "' and its dependent type previews.";
            }

            // New and edited engines both register or refresh their research proposal with the
            // built preview.
            RegisterEngineResearchProposal(savedEngine, _enginePreview);
            if (versionDevelopment != null)
            {
                // The version state is cleared only after a successful save, so a rejected save
                // keeps it for another try.
                _engineVersionDevelopment = null;
            }
        }

        /// <summary>
        /// Does nothing without an aircraft factory or an engine id. Designs are matched on engine
        /// id without regard to case, and only designs that can still be edited are rebuilt.
        /// </summary>
        private void RebuildAircraftDesignsUsingEngine(string engineResearchId)
        {
            if (_aircraftFactory == null || string.IsNullOrWhiteSpace(engineResearchId))
            {
                return;
            }

            // The first loop only builds results and the second writes them, so a throw in the
            // first loop changes no saved design.
            var updates = new List<(
                int Index,
                SavedAircraftDesign SavedDesign,
                Aircraft Aircraft)>();
            for (var index = 0; index < _savedAircraftDesigns.Count; index++)
            {
                var savedDesign = _savedAircraftDesigns[index];
                if (!string.Equals(
                        savedDesign.EngineResearchId,
                        engineResearchId,
                        StringComparison.OrdinalIgnoreCase) ||
                    !CanEditSavedType(savedDesign))
                {
                    continue;
                }

                var family = ResolveFamilyDefinitionWithSavedEngineTechnology(savedDesign);
                // A frozen design is rebuilt as of its frozen date. Otherwise the factory builds
                // it for the current state.
                var updatedAircraft = savedDesign.TryGetFrozenDate(out var frozenDate)
                    ? BuildAircraftForDate(
                        family,
                        savedDesign.CatalogItem.Aircraft.TypeDefinition,
                        frozenDate)
                    : _aircraftFactory.CreateAircraft(
                        family,
                        savedDesign.CatalogItem.Aircraft.TypeDefinition);
                // The catalog item keeps the design id and display name and swaps in the rebuilt
                // aircraft.
                var catalogItem = new FactoryAircraftTypeCatalogItem(
                    savedDesign.CatalogItem.DesignId,
                    savedDesign.CatalogItem.DisplayName,
                    updatedAircraft);
                var updatedSavedDesign = CopySavedAircraftDesign(
                    savedDesign,
                    catalogItem,
                    engineResearchId);
                updates.Add((index, updatedSavedDesign, updatedAircraft));
            }

            // Each updated design is written back at its original index, and its type proposal is
            // refreshed from the rebuilt aircraft.
            for (var updateIndex = 0; updateIndex < updates.Count; updateIndex++)
            {
                var update = updates[updateIndex];
                _savedAircraftDesigns[update.Index] = update.SavedDesign;
                RegisterTypeResearchProposal(
                    update.SavedDesign.TypeResearchId,
                    update.Aircraft.TypeDefinition.DisplayName,
                    update.Aircraft);
            }
        }

        /// <summary>
        /// Every saved field is carried over except the catalog item, the engine id and, when one
        /// is given, the picture and the name; null keeps the saved picture or name.
        /// </summary>
        private static SavedAircraftDesign CopySavedAircraftDesign(
            SavedAircraftDesign saved,
            FactoryAircraftTypeCatalogItem catalogItem,
            string engineResearchId,
            string aircraftPictureId = null,
            string name = null)
        {
            return new SavedAircraftDesign(
                name ?? saved.Name,
                catalogItem,
                engineResearchId,
                saved.FamilyResearchId,
                saved.TypeResearchId,
                aircraftPictureId ?? saved.AircraftPictureId,
                saved.DevelopmentStartedYear,
                saved.VariantDevelopmentStartedYear,
                saved.TypeVersionDevelopmentBaselineYear,
                saved.SourceTypeResearchId,
                saved.ApprovedYear,
                saved.FrozenYear,
                saved.FrozenMonth,
                saved.IsDecommissioned);
        }

        /// <summary>
        /// Saves the designer's type from the last built preview, as SaveCurrentEngine does. An
        /// edit replaces the unapproved type and keeps its ids; anything else becomes a new type
        /// whose research id is the preview's type id, so two types never share a project. The
        /// family and type proposals go to the board afterwards.
        /// </summary>
        private void SaveCurrentAircraftDesign()
        {
            // Cleared first so an earlier save error does not linger after a successful save.
            _aircraftSaveError = string.Empty;
            if (_aircraftPreview == null)
            {
                _aircraftSaveError = "Current aircraft values are invalid.";
                return;
            }

            var versionDevelopment = _typeVersionDevelopment;
            var editing = TryGetEditingSavedType(out var existingDesign, out var editingIndex);
            // Approved types cannot be changed. Edit mode is cleared, as in the engine save.
            if (editing && !CanEditSavedType(existingDesign))
            {
                _aircraftSaveError = "This type has already been approved and can no longer be edited.";
                _editingTypeResearchId = string.Empty;
                return;
            }

            var typeResearchId = editing ? existingDesign.TypeResearchId : _aircraftPreview.TypeDefinition.Id;
            // Only new types are checked for duplicates, because an edit keeps its own id.
            if (!editing && FindSavedAircraftDesignIndexByTypeResearchId(typeResearchId) >= 0)
            {
                _aircraftSaveError = "A saved type already uses the id '" + typeResearchId + "'. Rename the aircraft before saving.";
                return;
            }

            // RebuildAircraftPreview built the preview around this selection, so it is valid here.
            var engineResearchId = _savedEngines[_selectedSavedEngineIndex].ResearchId;
            var familyResearchId = _aircraftPreview.FamilyDefinition.Id;
            var name = _aircraftPreview.TypeDefinition.DisplayName;
            // An edit keeps its catalog design id and takes the new name and picture. A new type
            // uses its research id as the catalog design id as well, and its years come from a
            // version source when one exists.
            var savedDesign = editing
                ? CopySavedAircraftDesign(
                    existingDesign,
                    new FactoryAircraftTypeCatalogItem(existingDesign.CatalogItem.DesignId, name, _aircraftPreview),
                    engineResearchId,
                    _selectedAircraftPictureId,
                    name)
                : new SavedAircraftDesign(
                    name,
                    new FactoryAircraftTypeCatalogItem(typeResearchId, name, _aircraftPreview),
                    engineResearchId,
                    familyResearchId,
                    typeResearchId,
                    _selectedAircraftPictureId,
                    versionDevelopment?.SourceDevelopmentStartedYear ?? _currentDate.Year,
                    versionDevelopment?.VariantDevelopmentStartedYear ?? _currentDate.Year,
                    versionDevelopment?.SourceDevelopmentStartedYear,
                    versionDevelopment?.SourceTypeResearchId ?? string.Empty);
            if (editing)
            {
                _savedAircraftDesigns[editingIndex] = savedDesign;
                _selectedSavedAircraftDesignIndex = editingIndex;
            }
            else
            {
                _savedAircraftDesigns.Add(savedDesign);
                _selectedSavedAircraftDesignIndex = _savedAircraftDesigns.Count - 1;
            }

            // Edit and version-development state are cleared after every successful save, whether
            // new or edited.
            _editingTypeResearchId = string.Empty;
            _typeVersionDevelopment = null;
            // The family proposal is refreshed before the type proposal, with both quoted from the
            // same preview.
            UpsertResearchProposal(
                ResearchSubjectType.AircraftFamily,
                familyResearchId,
                _aircraftPreview.FamilyDefinition.DisplayName,
                _researchCalculator.CalculateFamilyQuote(_aircraftPreview));
            RegisterTypeResearchProposal(typeResearchId, savedDesign.Name, _aircraftPreview);
            _factoryActionMessage = "Saved aircraft type '" + savedDesign.Name + "'. Approve its engineering in the Research tab.";
        }

        /// <summary>
        /// Saves the family stage as a library family. The current preview is kept as its
        /// research reference, so the family can be quoted before any type uses it. An approved
        /// family is not replaced.
        /// </summary>
        private void SaveCurrentFamily()
        {
            if (_aircraftPreview == null)
            {
                _aircraftPreviewError = "Current family values are invalid.";
                return;
            }

            // When no family is being edited, an existing family with the same ordinal id is found
            // and replaced instead of being duplicated.
            var familyId = BuildFamilyId();
            if (!TryGetEditingSavedFamily(out _, out var index))
            {
                index = _savedFamilies.FindIndex(item => string.Equals(item.FamilyId, familyId, StringComparison.Ordinal));
            }

            // Editing an approved family is refused, with the message going to the factory action
            // line.
            if (index >= 0 && !CanEditSavedFamily(_savedFamilies[index]))
            {
                _factoryActionMessage = "Family '" + _savedFamilies[index].Name + "' is already approved and can no longer be edited.";
                return;
            }

            // A blank or invalid name falls back to "Player Family" through SanitizeName. The
            // engine layout is set after construction because the constructor does not take it.
            var family = new SavedFamilyDesign(
                SanitizeName(_familyName, "Player Family"),
                familyId,
                _lockedEngineCount,
                _lockedStructure,
                _lockedMaterial,
                _baseAirframeParameters.WingAreaSquareMeters,
                _baseAirframeParameters.WingAspectRatio,
                _baseAirframeParameters.WingPosition,
                _baseAirframeParameters.WingShape,
                _baseAirframeParameters.WingProfile,
                _familyAllowedEngineFamily,
                _familyConstructionStandard,
                _baseAirframeParameters.UseModularWingProfile,
                _baseAirframeParameters.WingDesignSpeedKph,
                _baseAirframeParameters.WingPayloadAgility,
                _baseAirframeParameters.WingProfileEfficiency)
            {
                EngineLayout = _baseAirframeParameters.EngineLayout
            };
            family.SetResearchReference(_aircraftPreview);
            // A matched or edited family is replaced in place. Otherwise it is appended, and the
            // index is updated so the selection points to it.
            if (index >= 0)
            {
                _savedFamilies[index] = family;
            }
            else
            {
                _savedFamilies.Add(family);
                index = _savedFamilies.Count - 1;
            }

            _selectedSavedFamilyIndex = index;
            _editingFamilyResearchId = string.Empty;
            UpsertResearchProposal(ResearchSubjectType.AircraftFamily, familyId, family.Name, _researchCalculator.CalculateFamilyQuote(_aircraftPreview));
            _factoryActionMessage = "Saved family '" + family.Name + "'.";
        }

        /// <summary>
        /// Puts a saved family's locked values into the family stage and resyncs the type from
        /// them; other airframe values stay as the designer holds them.
        /// </summary>
        private void LoadSavedFamily(int index)
        {
            // An out-of-range index is ignored and no designer values change.
            if (index < 0 || index >= _savedFamilies.Count)
            {
                return;
            }

            var saved = _savedFamilies[index];
            _familyName = saved.Name;
            _lockedEngineCount = saved.LockedEngineCount;
            _lockedStructure = saved.LockedStructureType;
            _lockedMaterial = saved.LockedMaterialType;
            _familyAllowedEngineFamily = saved.AllowedEngineFamily;
            _familyConstructionStandard = saved.ConstructionStandard;
            // The base airframe takes the same locked engine count, structure and material, so the
            // family stage and the base parameters agree.
            _baseAirframeParameters.EngineCount = saved.LockedEngineCount;
            _baseAirframeParameters.EngineLayout = saved.EngineLayout;
            _baseAirframeParameters.StructureType = saved.LockedStructureType;
            _baseAirframeParameters.MaterialType = saved.LockedMaterialType;
            _baseAirframeParameters.WingAreaSquareMeters = saved.WingAreaSquareMeters;
            _baseAirframeParameters.WingAspectRatio = saved.WingAspectRatio;
            _baseAirframeParameters.WingPosition = saved.WingPosition;
            _baseAirframeParameters.WingShape = saved.WingShape;
            _baseAirframeParameters.WingProfile = saved.WingProfile;
            _baseAirframeParameters.UseModularWingProfile = saved.UseModularWingProfile;
            _baseAirframeParameters.WingDesignSpeedKph = saved.WingDesignSpeedKph;
            _baseAirframeParameters.WingPayloadAgility = saved.WingPayloadAgility;
            _baseAirframeParameters.WingProfileEfficiency = saved.WingProfileEfficiency;
            _selectedSavedFamilyIndex = index;
            // Runs after every base value is loaded, so the type stage is resynced from the
            // complete family.
            SyncTypeAirframeFromBase();
        }

        /// <summary>
        /// Returns the family stage to the default airframe for the default engine count; the
        /// family name and any edit in progress are kept.
        /// </summary>
        private void ResetFamilyConfig()
        {
            // The default count is normalised before it is used to build default parameters.
            // Structure and material are then locked to what those defaults contain.
            _lockedEngineCount = NormalizeEngineCount(_defaultEngineCount);
            _baseAirframeParameters = CreateDefaultAirframeParameters(_lockedEngineCount);
            _lockedStructure = _baseAirframeParameters.StructureType;
            _lockedMaterial = _baseAirframeParameters.MaterialType;
            // The allowed engine family resets to Propeller, and the construction standard follows
            // the selected aircraft category.
            _familyAllowedEngineFamily = AircraftAllowedEngineFamily.Propeller;
            _familyConstructionStandard = ResolveDefaultConstructionStandard(_selectedAircraftCategory);
        }

        private void LoadSavedEngine(int index)
        {
            if (index < 0 || index >= _savedEngines.Count)
            {
                return;
            }

            var saved = _savedEngines[index];
            // An engine that is not yet available for the current year is refused before any
            // designer field is changed.
            if (!IsEngineDefinitionAvailableForCurrentDate(saved.Definition))
            {
                _enginePreviewError =
                    "Engine '" + saved.Definition.DisplayName + "' unlocks in " +
                    saved.Definition.AvailableFromYear + ". Current year is " +
                    _currentDate.Year + ".";
                return;
            }

            _engineDesignName = saved.Name;
            _engineParameters = saved.Parameters.Clone();
            // The definition index is found by id among the current definitions.
            _selectedEngineDefinitionIndex = FindIndexById(
                _engineDefinitions.Select(d => d.Id).ToArray(),
                saved.Definition.Id);
            SyncEngineSelectorsFromDefinition(saved.Definition.EngineType);
            _selectedSavedEngineIndex = index;
            // The preview is rebuilt from the loaded values, so the afterburner and availability
            // checks apply to the loaded engine.
            RebuildEnginePreview();
        }
    }
}
