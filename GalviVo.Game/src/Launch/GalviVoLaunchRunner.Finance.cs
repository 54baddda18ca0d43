/*
 * Draws the finance, loan and machine-library panels with Unity's immediate-mode GUI, and passes
 * loan, sale and production events on to the accounting system, loan portfolio, inventory journal
 * and statistics objects held by the runner. The loan panels first build a financial context from
 * cash, the latest snapshot inventory and pledged asset values, then ask the portfolio for a
 * credit assessment, an offer or a prepayment quote. Because these draw methods run on every GUI
 * pass, inputs, toolbar indices and per-loan maps are kept in fields between frames, and button
 * handlers run inside the draw call. Sale and production counts are matched to saved aircraft
 * designs by ordinal design id to find the engine research id before statistics are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Factories;
using GalviVo.Core.Presentation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Commercial Department text is fixed per level, and level 3 or higher shares the top tier
        /// (level 7 gives "every month; 3 000 000 monthly"). Any other facility is described from
        /// the development-facility effects table.
        /// </summary>
        private static string BuildHeadquartersFacilityEffectSummary(
            Core.Headquarters.HeadquartersFacility facility,
            int level)
        {
            if (facility == Core.Headquarters.HeadquartersFacility.CommercialDepartment)
            {
                return level <= 0 ? "No additional sales orders."
                     : level == 1 ? "One additional eligible order every 4 months; 500 000 monthly."
                     : level == 2 ? "One additional eligible order every 2 months; 1 250 000 monthly."
                     : "One additional eligible order every month; 3 000 000 monthly.";
            }

            // Every facility that is not WindTunnel reaches this lookup as EngineTestCell, because
            // CommercialDepartment has already returned above. The lookup runs before the level
            // check below, so it also receives levels of zero or less.
            var effect = Core.Headquarters.HeadquartersBalance.GetDevelopmentFacilityEffects(
                facility == Core.Headquarters.HeadquartersFacility.WindTunnel
                    ? Core.Headquarters.DevelopmentFacility.WindTunnel
                    : Core.Headquarters.DevelopmentFacility.EngineTestCell,
                level);

            // A level of zero or less ignores the effect values. Otherwise the project slots, both
            // multipliers (passed the "0.00" format) and the monthly operating cost are joined
            // into one line.
            return level <= 0
                ? "No development assistance available."
                : FormatUiInteger(effect.ProjectSlots) + " slot(s); cost x"
                    + FormatUiNumber(effect.ResearchCostMultiplier, "0.00") + "; time x"
                    + FormatUiNumber(effect.ResearchTimeMultiplier, "0.00") + "; "
                    + FormatCurrency(effect.MonthlyOperatingCost) + " monthly.";
        }

        private static string FormatHeadquartersFacility(Core.Headquarters.HeadquartersFacility facility)
        {
            // Unlisted enum values fall back to their ToString name.
            return facility == Core.Headquarters.HeadquartersFacility.CommercialDepartment ? "Commercial Department"
                : facility == Core.Headquarters.HeadquartersFacility.WindTunnel ? "Wind Tunnel"
                : facility == Core.Headquarters.HeadquartersFacility.EngineTestCell ? "Engine Test Cell"
                : facility.ToString();
        }

        private void DrawFinanceTab()
        {
            DrawAccrualFinanceHeader();
        }

        private void DrawFinanceReport()
        {
            DrawAccrualFinanceReport();
        }

        /// <summary>
        /// Rows are drawn from the end of the list to the start, so the last entry appears at the
        /// top. An empty list draws only the placeholder label.
        /// </summary>
        private void DrawFinanceTransactionsReport(IReadOnlyList<AccountingTransactionEntry> transactions)
        {
            if (transactions.Count == 0)
            {
                GUILayout.Label("No transactions recorded yet.");
                return;
            }

            for (var index = transactions.Count - 1; index >= 0; index--)
            {
                var entry = transactions[index];
                GUILayout.BeginHorizontal(GUI.skin.box);
                GUILayout.Label(FormatSimulationDate(entry.Date), GUILayout.Width(145f));
                GUILayout.Label(entry.Kind.ToString(), GUILayout.Width(145f));
                GUILayout.Label(entry.Description, GUILayout.Width(300f));
                DrawSignedCurrencyInline("Amount: " + FormatCurrency(entry.Amount), entry.Amount, 210f);
                GUILayout.Label("Cash: " + FormatCurrency(entry.CashAfterTransaction));
                GUILayout.EndHorizontal();
            }
        }

        /// <summary>
        /// Draws nothing without an accounting system. Otherwise the credit assessment and the
        /// offer are rebuilt from current state and the input text on every GUI pass, so they
        /// follow changes in cash or typed amount at once.
        /// </summary>
        private void DrawLoansReport()
        {
            if (_accountingSystem == null)
            {
                return;
            }

            // The same context builder is used again at acceptance, so the displayed assessment
            // and the re-checked one rest on the same inputs.
            var context = BuildLoanFinancialContext();
            var assessment = _loanPortfolio.CalculateCreditAssessment(context);
            DrawSection("Company Credit Health");
            GUILayout.Label(string.Format(
                "Rating {0} | score {1:0.0}/100 | available credit {2}",
                assessment.Rating,
                assessment.HealthScore,
                FormatCurrency(assessment.AvailableCredit)));
            // The component maxima add up to the overall scale: 25 + 30 + 25 + 10 + 10 = 100.
            GUILayout.Label(string.Format(
                "Liquidity {0:0.0}/25 | debt service {1:0.0}/30 | ",
                assessment.LiquidityScore,
                assessment.DebtServiceCoverageScore)
                + string.Format(
                "leverage {0:0.0}/25 | profit record {1:0.0}/10 | payment history {2:0.0}/10",
                assessment.LeverageScore,
                assessment.ProfitConsistencyScore,
                assessment.PaymentHistoryScore));
            GUILayout.Label(assessment.AvailabilityMessage);

            DrawSection("Active Loans");
            var activeLoans = _loanPortfolio.ActiveLoans;
            if (activeLoans.Count == 0)
            {
                GUILayout.Label("No active loans.");
            }

            foreach (var loan in activeLoans)
            {
                DrawActiveLoanCard(loan);
            }

            DrawSection("New Unrestricted Loan");
            GUILayout.Label(
                "Both repayment modes use the same credit limit, APR, origination fee and available terms. Loan proceeds may be used for any purpose.");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Amount", GUILayout.Width(120f));
            _loanAmountInput = DrawFinancialAmountField(
                BuildControlName("finance", "loan-amount"),
                _loanAmountInput,
                GUILayout.Width(190f));
            // These limits are only displayed. The parsed amount goes to the portfolio's offer
            // builder as typed, and any rejection message comes back from there.
            GUILayout.Label(
                "minimum " + FormatCurrency(5e+06)
                + ", increments " + FormatCurrency(1e+06));
            GUILayout.EndHorizontal();

            var terms = LoanBalance.AllowedTermsMonths
                .Select(term => string.Format("{0} months", term))
                .ToArray();
            // Clamping before the toolbar keeps a stored index inside the current term list, and
            // the same index is later used to read AllowedTermsMonths.
            _loanTermIndex = Mathf.Clamp(_loanTermIndex, 0, terms.Length - 1);
            _loanTermIndex = GUILayout.Toolbar(_loanTermIndex, terms, GUILayout.Height(28f));
            // The toolbar index is cast straight to LoanRepaymentMode below, so the button order
            // must match the enum's numeric values: 0 for amortized, 1 for interest only.
            _loanRepaymentModeIndex = GUILayout.Toolbar(
                Mathf.Clamp(_loanRepaymentModeIndex, 0, 1),
                new[] { "Amortized", "Interest Only" },
                GUILayout.Height(28f));

            // This default is shown only when parsing fails. Once TryBuildStandardOffer runs, its
            // out parameters replace both the message and the offer.
            var offerMessage = "Enter a valid loan amount.";
            LoanOffer offer = null;
            if (TryParseDecimalCandidate(_loanAmountInput, out var principal)
                && _loanPortfolio.TryBuildStandardOffer(
                    principal,
                    LoanBalance.AllowedTermsMonths[_loanTermIndex],
                    (LoanRepaymentMode)_loanRepaymentModeIndex,
                    assessment,
                    out offer,
                    out offerMessage)
                && offer != null)
            {
                GUILayout.BeginVertical(GUI.skin.box);
                GUILayout.Label(string.Format(
                    "APR {0:0.00}% | origination fee {1}",
                    offer.AnnualInterestRate * 100d,
                    FormatCurrency(offer.OriginationFee)));
                GUILayout.Label(
                    "Monthly payment " + FormatCurrency(offer.ScheduledMonthlyPayment)
                    + " | estimated total interest " + FormatCurrency(offer.EstimatedTotalInterest));
                if (offer.BalloonPayment > 0d)
                {
                    GUILayout.Label("Final balloon principal payment: "
                        + FormatCurrency(offer.BalloonPayment));
                }

                // The click passes this frame's offer. AcceptStandardLoan rebuilds it before
                // anything is recorded.
                if (GUILayout.Button("Take Loan", GUILayout.Height(32f)))
                {
                    AcceptStandardLoan(offer);
                }
                GUILayout.EndVertical();
            }
            else
            {
                GUILayout.Label(offerMessage);
            }

            // The last action result stays on screen on every frame until a later loan action
            // replaces it.
            if (!string.IsNullOrWhiteSpace(_loanActionMessage))
            {
                GUILayout.Label(_loanActionMessage, GUI.skin.box);
            }
        }

        /// <summary>
        /// The repayment label shows "Emergency" whenever IsEmergency is set, whatever the
        /// repayment mode. A loan whose first due month is more than one month ahead shows a next
        /// payment of zero plus a start-date line.
        /// </summary>
        private void DrawActiveLoanCard(LoanState loan)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label(loan.LoanId + " | "
                + (loan.IsEmergency
                    ? "Emergency"
                    : loan.RepaymentMode == LoanRepaymentMode.Amortized
                        ? "Amortized"
                        : "Interest Only") + " | "
                + string.Format("APR {0:0.00}%", loan.AnnualInterestRate * 100d));
            GUILayout.Label(
                "Outstanding " + FormatCurrency(loan.OutstandingPrincipal) + " / "
                + FormatCurrency(loan.OriginalPrincipal) + " | "
                + string.Format(
                    "{0} months remaining | next payment {1}",
                    loan.RemainingMonths,
                    FormatCurrency(loan.NextDueMonthIndex > _elapsedMonths + 1
                        ? 0d
                        : CalculateDisplayedNextLoanPayment(loan))));
            // Example: with 10 elapsed months and NextDueMonthIndex 13, 13 > 11, so payments start
            // at the current date plus 3 months.
            if (loan.NextDueMonthIndex > _elapsedMonths + 1)
            {
                GUILayout.Label("Payments start: "
                    + FormatSimulationDate(_currentDate.AddMonths(loan.NextDueMonthIndex - _elapsedMonths))
                    + " · construction deferral; no accrued interest.");
            }

            // A loan with no stored text starts at the smaller of 1 000 000 and its outstanding
            // principal. The value is stored under its LoanId just below, so from then on the
            // edited text survives between frames.
            if (!_loanPrepaymentInputs.TryGetValue(loan.LoanId, out var input))
            {
                input = FinancialValueFormatter.FormatInput(Math.Min(
                    1e+06,
                    loan.OutstandingPrincipal));
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Repay principal", GUILayout.Width(120f));
            input = DrawFinancialAmountField(
                BuildControlName("finance", "loan-prepayment:" + loan.LoanId),
                input,
                GUILayout.Width(180f));
            _loanPrepaymentInputs[loan.LoanId] = input;
            // "All" overwrites the stored text with the full outstanding principal after the field
            // has been drawn, so the field shows the new value on the next pass.
            if (GUILayout.Button("All", GUILayout.Width(70f)))
            {
                input = FinancialValueFormatter.FormatInput(loan.OutstandingPrincipal);
                _loanPrepaymentInputs[loan.LoanId] = input;
            }
            GUILayout.EndHorizontal();

            // Strategy index 0 means shorten term and 1 means reduce payment. It is kept per
            // LoanId and later cast to LoanPrepaymentStrategy, so the toolbar order must match
            // that enum's values.
            var strategy = _loanPrepaymentStrategies.TryGetValue(loan.LoanId, out var current)
                ? current
                : 0;
            strategy = GUILayout.Toolbar(
                Mathf.Clamp(strategy, 0, 1),
                new[] { "Shorten Term", "Reduce Payment" },
                GUILayout.Height(26f));
            _loanPrepaymentStrategies[loan.LoanId] = strategy;

            // The quote depends only on the loan and the amount. The chosen strategy is used only
            // when the button is pressed.
            if (TryParseDecimalCandidate(input, out var amount)
                && _loanPortfolio.TryBuildPrepaymentQuote(
                    loan.LoanId,
                    amount,
                    out var quote,
                    out var quoteMessage)
                && quote != null)
            {
                GUILayout.Label("Cash required " + FormatCurrency(quote.TotalCashRequired)
                    + " (fee " + FormatCurrency(quote.Fee) + ")");
                // The button is disabled when cash is below the total required, including the fee.
                // Saving and restoring GUI.enabled keeps any outer disabled state and leaves later
                // controls unaffected.
                var wasEnabled = GUI.enabled;
                GUI.enabled = wasEnabled && _accountingSystem != null
                    && _accountingSystem.Cash >= quote.TotalCashRequired;
                if (GUILayout.Button(
                    quote.PaysOffLoan ? "Pay Off Loan" : "Make Partial Repayment",
                    GUILayout.Height(28f)))
                {
                    ApplyLoanPrepayment(quote, (LoanPrepaymentStrategy)strategy);
                }
                GUI.enabled = wasEnabled;
            }

            GUILayout.EndVertical();
        }

        /// <summary>
        /// Rather than using the offer passed in, a fresh assessment is made and an offer is
        /// rebuilt from the same principal, term and mode. The recorded terms are therefore
        /// whatever the portfolio computes at acceptance. Without an accounting system it returns
        /// quietly and sets no message.
        /// </summary>
        private void AcceptStandardLoan(LoanOffer offer)
        {
            if (_accountingSystem == null)
            {
                return;
            }

            var assessment = _loanPortfolio.CalculateCreditAssessment(BuildLoanFinancialContext());
            if (!_loanPortfolio.TryBuildStandardOffer(
                offer.Principal,
                offer.TermMonths,
                offer.RepaymentMode,
                assessment,
                out var refreshedOffer,
                out var message)
                || refreshedOffer == null)
            {
                _loanActionMessage = message;
                return;
            }

            // The portfolio accepts first because its LoanId tags both ledger entries. Proceeds
            // and fee are booked separately: a 10 000 000 loan with a 150 000 fee books both
            // amounts, and the message reports 9 850 000 net.
            var accepted = _loanPortfolio.AcceptStandardOffer(refreshedOffer, _elapsedMonths);
            _accountingSystem.RegisterLoanDisbursement(
                _elapsedMonths,
                _currentDate,
                refreshedOffer.Principal,
                accepted.LoanId,
                "Loan proceeds.");
            _accountingSystem.RegisterLoanFee(
                _elapsedMonths,
                _currentDate,
                refreshedOffer.OriginationFee,
                accepted.LoanId,
                "Loan origination fee.");
            _loanActionMessage = "Loan " + accepted.LoanId + " accepted. Net cash received: "
                + FormatCurrency(refreshedOffer.Principal - refreshedOffer.OriginationFee) + ".";
        }

        /// <summary>
        /// Cash is checked again here before the portfolio changes. If the portfolio rejects the
        /// prepayment, nothing is written to the accounting system.
        /// </summary>
        private void ApplyLoanPrepayment(LoanPrepaymentQuote quote, LoanPrepaymentStrategy strategy)
        {
            if (_accountingSystem == null || _accountingSystem.Cash < quote.TotalCashRequired)
            {
                _loanActionMessage = "Insufficient cash for this repayment.";
                return;
            }

            if (!_loanPortfolio.ApplyPrepayment(quote, strategy, _elapsedMonths, out var message))
            {
                _loanActionMessage = message;
                return;
            }

            // Prepayment is booked as debt service with zero interest and only the quoted
            // principal. The fee becomes a separate entry, and only when it is positive.
            _accountingSystem.RegisterLoanDebtService(
                _elapsedMonths,
                _currentDate,
                0d,
                quote.PrincipalPayment,
                quote.LoanId);
            if (quote.Fee > 0d)
            {
                _accountingSystem.RegisterLoanFee(
                    _elapsedMonths,
                    _currentDate,
                    quote.Fee,
                    quote.LoanId,
                    "Early repayment fee.");
            }

            _loanActionMessage = message;
        }

        /// <summary>
        /// Without an accounting system the context has zero cash, an empty history and zero
        /// inventory. Inventory comes only from the latest monthly snapshot.
        /// </summary>
        private LoanFinancialContext BuildLoanFinancialContext()
        {
            var history = _accountingSystem?.GetHistory()
                ?? Array.Empty<MonthlyAccountingSnapshot>();
            var currentInventory = history.Count == 0
                ? 0d
                : history[history.Count - 1].InventoryValue;
            // Factory value is the resale value of each production factory plus each engine site's
            // building resale value. Equipment counts at 15% of purchase cost, so 2 000 000 of
            // equipment pledges 300 000.
            var pledgedFactoryValue = _productionFactory?.Factories.Sum(factory =>
                _productionFactory.GetFactoryResaleValue(factory.FactoryId)) ?? 0d;
            var pledgedEquipmentValue = _productionFactory?.Equipment.Sum(equipment =>
                equipment.PurchaseCost * 0.15) ?? 0d;
            // Unlike the production factory, _engineManufacturing is used without a null check, so
            // it must be set before loans are drawn or accepted.
            pledgedFactoryValue += _engineManufacturing.Sites.Sum(site => site.BuildingResaleValue);
            pledgedEquipmentValue += _engineManufacturing.Sites.Sum(
                site => site.EquipmentCost * 0.15);
            pledgedEquipmentValue += _engineManufacturing.StoredEquipment.Sum(
                item => item.PurchaseCost * 0.15);
            return new LoanFinancialContext(
                _accountingSystem?.Cash ?? 0d,
                currentInventory,
                pledgedFactoryValue,
                pledgedEquipmentValue,
                history,
                _elapsedMonths);
        }

        /// <summary>
        /// The condition reads as (emergency and still interest-only) or (interest-only mode with
        /// more than one month left), because &amp;&amp; binds tighter than ||.
        /// </summary>
        private static double CalculateDisplayedNextLoanPayment(LoanState loan)
        {
            var interest = loan.MonthlyInterest;
            if (loan.IsEmergency && loan.EmergencyInterestOnlyMonthsRemaining > 0
                || loan.RepaymentMode == LoanRepaymentMode.InterestOnly
                   && loan.RemainingMonths > 1)
            {
                return interest;
            }

            // In the last month, principal is due in full. An interest-only loan with 5 000 000
            // outstanding and 40 000 interest shows 5 040 000. An emergency loan still in its
            // interest-only months returns interest alone, since the first branch is checked
            // first.
            if (loan.RemainingMonths <= 1)
            {
                return interest + loan.OutstandingPrincipal;
            }

            return loan.ScheduledPayment;
        }

        /// <summary>
        /// A blank design id or a unit count of zero or less does nothing. Negative revenue is
        /// recorded as zero in both machine statistics and the inventory journal.
        /// </summary>
        private void RegisterSoldAircraftUnits(
            string designId,
            int units,
            double salesRevenue,
            string contractId = "")
        {
            if (string.IsNullOrWhiteSpace(designId) || units <= 0)
            {
                return;
            }

            // Machine statistics are skipped when the design is not saved or has no engine
            // research id, but the sale still goes through the journal and run statistics.
            if (TryResolveMachineEngineContext(designId, out var engineResearchId, out var enginesPerAircraft))
            {
                _machineStatistics.RegisterSale(
                    designId,
                    engineResearchId,
                    enginesPerAircraft,
                    units,
                    Math.Max(0d, salesRevenue));
            }

            // The journal must match an earlier warehouse withdrawal under the "aircraft:" +
            // designId key. On failure the exception is thrown after machine statistics have been
            // updated and before the run statistics count the units.
            if (!_inventoryJournal.ConfirmAircraftSale(
                "aircraft:" + designId,
                units,
                Math.Max(0d, salesRevenue),
                new Core.Fleet.InventoryContext
                {
                    DesignId = designId,
                    DesignName = ResolveAircraftDesignName(designId),
                    ContractId = contractId,
                    SourceId = contractId,
                    ServiceKind = "Aircraft sale"
                }))
            {
                throw new InvalidOperationException(
                    "An aircraft sale must refer to its recorded warehouse withdrawal.");
            }
            _companyRunStatistics.RegisterAircraftSold(units);
        }

        /// <summary>
        /// Lines with no output are skipped. A null design id becomes an empty string, which never
        /// matches a saved design, so that line is not recorded.
        /// </summary>
        private void RegisterProducedMachineUnits(FactoryMonthlyProductionReport report)
        {
            for (var index = 0; index < report.LineReports.Count; index++)
            {
                var lineReport = report.LineReports[index];
                if (lineReport.ProducedUnits <= 0)
                {
                    continue;
                }

                if (TryResolveMachineEngineContext(
                    lineReport.AssignedDesignId ?? string.Empty,
                    out var engineResearchId,
                    out var enginesPerAircraft))
                {
                    // The last argument is true only when the report did not use external engine
                    // supply.
                    _machineStatistics.RegisterProduction(
                        lineReport.AssignedDesignId,
                        engineResearchId,
                        enginesPerAircraft,
                        lineReport.ProducedUnits,
                        !report.UsesExternalEngineSupply);
                }
            }
        }

        /// <summary>
        /// Does a linear search of saved designs by ordinal id and returns on the first match. The
        /// engine count is raised to at least 1, so a count of 0 gives 1.
        /// </summary>
        private bool TryResolveMachineEngineContext(
            string designId,
            out string engineResearchId,
            out int enginesPerAircraft)
        {
            for (var index = 0; index < _savedAircraftDesigns.Count; index++)
            {
                var savedDesign = _savedAircraftDesigns[index];
                if (!string.Equals(
                    savedDesign.CatalogItem.DesignId,
                    designId,
                    StringComparison.Ordinal))
                {
                    continue;
                }

                engineResearchId = savedDesign.EngineResearchId;
                enginesPerAircraft = Math.Max(
                    savedDesign.CatalogItem.Aircraft.Airframe.Parameters.EngineCount,
                    1);
                // A match with a blank engine research id still sets both out values but returns
                // false. No match gives an empty id, 0 engines and false.
                return !string.IsNullOrWhiteSpace(engineResearchId);
            }

            engineResearchId = string.Empty;
            enginesPerAircraft = 0;
            return false;
        }

        /// <summary>
        /// Every completed aircraft-type research project is passed on every call. A project with
        /// no saved design whose TypeResearchId matches is registered as not being a version
        /// development.
        /// </summary>
        private void RefreshDevelopedAircraftTypeStatistics()
        {
            if (_researchBoard == null)
            {
                return;
            }

            foreach (var project in _researchBoard.GetProjectsByStatus(
                Core.Research.ResearchStatus.Completed)
                .Where(project => project.SubjectType
                    == Core.Research.ResearchSubjectType.AircraftType))
            {
                var savedDesign = _savedAircraftDesigns.FirstOrDefault(design =>
                    string.Equals(
                        design.TypeResearchId,
                        project.SubjectId,
                        StringComparison.Ordinal));
                _companyRunStatistics.RegisterDevelopedAircraftType(
                    project.SubjectId,
                    savedDesign?.IsTypeVersionDevelopment ?? false);
            }
        }

        /// <summary>
        /// The TYPES figure in the header counts saved aircraft designs. Sub-tab 2 draws the
        /// operating fleet, 0 draws engines, and any other index draws families and types.
        /// </summary>
        private void DrawMyMachinesTab()
        {
            DrawModernPageHeader(
                "My Machines",
                "Browse every saved engine and aircraft as a clear family → type → version hierarchy.",
                FormatUiInteger(_savedEngines.Count) + " ENGINES  •  "
                    + FormatUiInteger(_savedAircraftDesigns.Count) + " TYPES",
                ModernUiTone.Neutral);

            // Clamping keeps a stored index valid if the sub-tab list has changed length.
            _myMachinesSubTab = Mathf.Clamp(_myMachinesSubTab, 0, _myMachinesSubTabs.Length - 1);
            _myMachinesSubTab = GUILayout.Toolbar(
                _myMachinesSubTab,
                _myMachinesSubTabs,
                GUILayout.Height(30f));

            if (_myMachinesSubTab == 2)
            {
                DrawOperatingFleet();
                return;
            }

            if (_myMachinesSubTab == 0)
            {
                DrawMyMachinesEnginesSubTab();
            }
            else
            {
                DrawMyMachinesFamiliesAndTypesSubTab();
            }
        }

        /// <summary>
        /// The side report follows the same sub-tab index as the tab. In the fleet sub-tab with the
        /// inventory journal open, only a section header is drawn here.
        /// </summary>
        private void DrawMyMachinesReport()
        {
            if (_myMachinesSubTab == 2)
            {
                if (_showInventoryJournal)
                {
                    DrawModernSectionHeader(
                        "Inventory evidence",
                        "Select a movement to inspect its source and service terms.");
                    return;
                }

                DrawFleetSupportReport();
                return;
            }

            if (_myMachinesSubTab == 0)
            {
                DrawMyMachinesSelectedEngineReport();
                return;
            }

            DrawMyMachinesSelectedTypeReport();
        }

        private void DrawMyMachinesEnginesSubTab()
        {
            DrawModernSectionHeader(
                "Engine Library",
                "Select an engine to inspect it, reopen it in the designer, or develop a new version.");
            if (_savedEngines.Count == 0)
            {
                GUILayout.Label("No engines saved yet.");
            }
            else
            {
                for (var engineIndex = 0; engineIndex < _savedEngines.Count; engineIndex++)
                {
                    var savedEngine = _savedEngines[engineIndex];
                    var statusLabel = ResolveResearchStatusLabel(
                        Core.Research.ResearchSubjectType.Engine,
                        savedEngine.ResearchId);
                    // The card is highlighted when its index equals the stored selection, so a
                    // Select click shows up on the next pass.
                    BeginModernCard(_selectedSavedEngineIndex == engineIndex);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(
                        BuildEngineDisplayName(
                            savedEngine.Name,
                            savedEngine.Definition.EngineType,
                            savedEngine.Parameters),
                        ModernStyle("WT Card Header"));
                    GUILayout.FlexibleSpace();
                    DrawModernBadge(statusLabel, ResolveModernStatusTone(statusLabel));
                    GUILayout.EndHorizontal();
                    GUILayout.Label(
                        "Approved: " + FormatApprovedYear(savedEngine.ApprovedYear),
                        ModernStyle("WT Muted Label"));

                    // Any exception while building the engine at the reference date or reading its
                    // sea-level output turns into an N/A line, so one failing engine still leaves
                    // the rest of the list drawn.
                    try
                    {
                        var engineAtReferenceDate = BuildSavedEngineAtReferenceDate(savedEngine);
                        var seaLevelOutput = ResolveEngineOutputAtSeaLevel(engineAtReferenceDate);
                        // The caption and unit follow the output kind: kilowatts for power
                        // engines, newtons for every other kind.
                        var outputCaption = engineAtReferenceDate.Performance.OutputKind
                            == Core.Engines.EngineOutputKind.PowerKilowatts
                            ? "Engine Power @0m (kW)"
                            : "Engine Thrust @0m (N)";
                        GUILayout.Label(
                            outputCaption + ": " + FormatUiNumber(seaLevelOutput, "0.0"));
                    }
                    catch
                    {
                        GUILayout.Label("Engine output @0m: N/A");
                    }

                    GUILayout.BeginHorizontal();
                    if (DrawModernPrimaryButton(
                        _selectedSavedEngineIndex == engineIndex ? "Selected" : "Select",
                        GUILayout.Width(100f),
                        GUILayout.Height(30f)))
                    {
                        _selectedSavedEngineIndex = engineIndex;
                    }
                    if (DrawModernSecondaryButton(
                        "Open Designer",
                        GUILayout.Height(30f)))
                    {
                        OpenEngineDesignerForExistingEngine(engineIndex);
                    }
                    if (DrawModernSecondaryButton(
                        "New Version",
                        GUILayout.Height(30f)))
                    {
                        BeginEngineVersionDevelopment(engineIndex);
                    }
                    GUILayout.EndHorizontal();
                    EndModernCard();
                }
            }

        }
    }
}
