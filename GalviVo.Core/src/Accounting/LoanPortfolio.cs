/*
 * Tracks a company's loans in a month-indexed simulation. It scores creditworthiness from recent
 * accounting history and discounted asset values, turns that score into priced standard,
 * factory-construction and emergency offers, and records accepted offers as LoanState entries.
 * ProcessMonth is the monthly driver: it advances each open loan at most once per month index and
 * returns the interest and principal due. Prepayment quotes and their application change balances
 * between months. The loan list, the ID sequence and the emergency flags are shared state that
 * CreateSnapshot and RestoreSnapshot save and rebuild, and an offer from a Try method becomes a
 * loan only when passed to an Accept method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Presentation;

namespace GalviVo.Core.Accounting
{
    using Math = System.Math;

    public sealed class LoanPortfolio
    {
        /// <summary>
        /// Every loan ever accepted, closed ones included; closed loans stay for history and
        /// snapshots but are filtered out of balances and monthly processing.
        /// </summary>
        private readonly List<LoanState> _loans = new List<LoanState>();
        /// <summary>
        /// Numeric part of the next loan ID; BuildLoanId advances it on each acceptance, and it is
        /// saved and restored with snapshots so IDs issued after a restore continue the sequence.
        /// </summary>
        private int _nextLoanSequence = 1;

        /// <summary>
        /// A read-only wrapper over the live list, so it reflects loans added later; ActiveLoans
        /// instead returns a fresh array filtered at call time.
        /// </summary>
        public IReadOnlyList<LoanState> Loans => _loans.AsReadOnly();

        public IReadOnlyList<LoanState> ActiveLoans => _loans.Where(loan => !loan.IsClosed).ToArray();

        /// <summary>
        /// Set when an emergency loan is accepted and changed otherwise only by RestoreSnapshot,
        /// which limits emergency financing to one per run.
        /// </summary>
        public bool EmergencyLoanUsed { get; private set; }
        /// <summary>
        /// Month index in which the emergency loan was paid off, or -1 if none was; the credit
        /// score penalises a payoff for 24 months afterwards.
        /// </summary>
        public int EmergencyPaidOffMonthIndex { get; private set; } = -1;

        public double OutstandingPrincipal => _loans.Where(loan => !loan.IsClosed).Sum(loan => loan.OutstandingPrincipal);

        public bool HasActiveEmergencyLoan => _loans.Any(loan => !loan.IsClosed && loan.IsEmergency);

        /// <summary>
        /// Scores the company out of 100 from five parts: liquidity up to 25, debt service coverage
        /// up to 30, leverage up to 25, profitability up to 10 and reliability up to 10. The score
        /// then sets the rating, which drives the credit limit, the base rate and whether standard
        /// financing is open.
        /// </summary>
        public LoanCreditAssessment CalculateCreditAssessment(LoanFinancialContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var history = context.AccountingHistory ?? Array.Empty<MonthlyAccountingSnapshot>();
            // Only the most recent 12 months feed the trailing averages; with fewer months all are
            // used, and with none the averages are zero.
            var warmup = history.Count <= 12
                ? history.ToArray()
                : history.Skip(history.Count - 12).ToArray();
            var currentDebt = OutstandingPrincipal;
            var trailingAverageCosts = warmup.Length == 0
                ? 0.0
                : warmup.Average(month => month.Costs.TotalCosts);
            var trailingAverageOperatingProfit = warmup.Length == 0
                ? 0.0
                : warmup.Average(month => month.OperatingProfitLoss);
            // Cash already owed to lenders is not counted as liquid: 80M cash with 30M outstanding
            // principal counts as 50M, and the result never goes below zero.
            var liquidAssets = Math.Max(context.Cash - currentDebt, 0.0);
            // Assets valued as a forced sale: inventory at half, factory at 80 percent, equipment
            // scrap at full value, with any negative input treated as zero.
            var resaleAssets = liquidAssets
                               + (Math.Max(context.InventoryValue, 0.0) * 0.5)
                               + (Math.Max(context.FactoryResaleValue, 0.0) * 0.8)
                               + Math.Max(context.EquipmentScrapValue, 0.0);
            // Full marks need liquid assets covering a year of average costs; 60M liquid against
            // 10M monthly costs is 60/120 = 0.5, giving 12.5. Near-zero costs give full marks.
            var liquidityScore = trailingAverageCosts <= 0.01
                ? 25.0
                : 25.0 * Clamp01(liquidAssets / (12.0 * trailingAverageCosts));
            // Only payments falling due by next month count, so loans still inside a construction
            // deferral do not weigh on coverage.
            var nextDebtService = GetNextScheduledDebtService(context.CurrentMonthIndex + 1);
            // Full marks need average operating profit of at least twice next month's debt
            // service: 1M profit against 1M service gives 1/1/2 = 0.5, so 15 points; losses count
            // as zero profit.
            var serviceCoverageScore = nextDebtService <= 0.01
                ? 30.0
                : 30.0 * Clamp01(Math.Max(trailingAverageOperatingProfit, 0.0) / nextDebtService / 2.0);
            // Debt is measured against resale assets, floored at 1 so the ratio stays finite; debt
            // at or above resale value scores zero.
            var leverageScore = currentDebt <= 0.01
                ? 25.0
                : 25.0 * Clamp01(1.0 - currentDebt / Math.Max(resaleAssets, 1.0));
            // Under six months of history gives a neutral 5; otherwise the share of profitable
            // months scales to 10, so 9 of 12 gives 7.5.
            var profitabilityScore = warmup.Length < 6
                ? 5.0
                : 10.0 * warmup.Count(month => month.OperatingProfitLoss > 0.0) / warmup.Length;
            // Reliability loses 5 while an emergency loan is open, or 3 within 24 months after one
            // was paid off.
            var reliabilityScore = 10.0;
            if (HasActiveEmergencyLoan)
            {
                reliabilityScore -= 5.0;
            }
            else if (EmergencyPaidOffMonthIndex >= 0 && context.CurrentMonthIndex - EmergencyPaidOffMonthIndex < 24)
            {
                reliabilityScore -= 3.0;
            }

            reliabilityScore = Math.Max(reliabilityScore, 0.0);
            var score = liquidityScore + serviceCoverageScore + leverageScore + profitabilityScore + reliabilityScore;
            // An open emergency loan caps the total at 54 whatever the parts add up to.
            if (HasActiveEmergencyLoan)
            {
                score = Math.Min(score, 54.0);
            }

            var rating = LoanBalance.ResolveRating(score);
            // Credit limit base: a fixed 150M plus a quarter of liquid assets, the same discounted
            // asset values as resaleAssets and 18 months of positive average operating profit; the
            // rating multiplier scales it and the result is capped at 2B.
            var monthlyRevenueBaseline = 150000000.0
                                         + liquidAssets * 0.25
                                         + Math.Max(context.InventoryValue, 0.0) * 0.5
                                         + Math.Max(context.FactoryResaleValue, 0.0) * 0.8
                                         + Math.Max(context.EquipmentScrapValue, 0.0)
                                         + Math.Max(trailingAverageOperatingProfit, 0.0) * 18.0;
            var gameCreditLimit = Math.Min(
                2000000000.0,
                Math.Max(0.0, monthlyRevenueBaseline * LoanBalance.GetCreditLimitMultiplier(rating)));
            // Existing debt uses up the limit: a 400M limit with 150M owed leaves 250M.
            var availableCredit = Math.Max(0.0, gameCreditLimit - currentDebt);
            // The 5M floor matches the minimum principal TryBuildStandardOffer accepts.
            var standardFinancingAvailable = rating != CompanyCreditRating.E
                                             && !HasActiveEmergencyLoan
                                             && availableCredit >= 5000000.0;
            // Reasons are checked in order: an open emergency loan is reported before rating E,
            // and insufficient credit only when neither applies.
            var message = standardFinancingAvailable
                ? "Standard financing is available."
                : HasActiveEmergencyLoan
                    ? "Standard financing is unavailable while emergency financing is active."
                    : rating == CompanyCreditRating.E
                        ? "Company rating E is not eligible for standard financing."
                        : "Available credit is below the minimum loan amount.";
            // Rating E gets no rate because it is never offered standard financing.
            var annualInterestRate = rating == CompanyCreditRating.E
                ? 0.0
                : LoanBalance.GetBaseAnnualInterestRate(rating);

            return new LoanCreditAssessment(
                score,
                rating,
                liquidityScore,
                serviceCoverageScore,
                leverageScore,
                profitabilityScore,
                reliabilityScore,
                gameCreditLimit,
                currentDebt,
                availableCredit,
                annualInterestRate,
                standardFinancingAvailable,
                message);
        }

        /// <summary>
        /// Validates a requested loan against an assessment and prices it without changing the
        /// portfolio; on failure the message names the first check that failed and the offer stays
        /// null.
        /// </summary>
        public bool TryBuildStandardOffer(
            double principal,
            int termMonths,
            LoanRepaymentMode repaymentMode,
            LoanCreditAssessment assessment,
            out LoanOffer offer,
            out string message)
        {
            offer = null;
            if (assessment == null)
            {
                throw new ArgumentNullException(nameof(assessment));
            }

            // Availability is read from the assessment passed in, not recomputed from the current
            // portfolio.
            if (!assessment.StandardFinancingAvailable)
            {
                message = assessment.AvailabilityMessage;
                return false;
            }

            if (double.IsNaN(principal) || double.IsInfinity(principal))
            {
                message = "Loan amount must be a finite number.";
                return false;
            }

            // The upper bound allows half a unit of rounding above the available credit.
            if (principal < 5000000.0 || principal > assessment.AvailableCredit + 0.005)
            {
                message = "Loan amount must be between " + FinancialValueFormatter.FormatNumber(5000000.0, "0") + " and "
                          + FinancialValueFormatter.FormatNumber(assessment.AvailableCredit, "0") + ".";
                return false;
            }

            // Principal must be a whole number of millions: 12M passes, 12.5M fails, and the 1e-6
            // tolerance absorbs floating-point error in the division.
            if (Math.Abs(principal / 1000000.0 - Math.Round(principal / 1000000.0)) > 1e-6)
            {
                message = "Loan amount must use increments of " + FinancialValueFormatter.FormatNumber(1000000.0, "0") + ".";
                return false;
            }

            if (!LoanBalance.IsAllowedTerm(termMonths))
            {
                message = "Unsupported loan term.";
                return false;
            }

            if (!Enum.IsDefined(typeof(LoanRepaymentMode), repaymentMode))
            {
                message = "Unsupported repayment mode.";
                return false;
            }

            // The term adjustment shifts the rating's base rate and may lower it; the result is
            // floored at zero.
            var annualRate = Math.Max(0.0, assessment.AnnualInterestRate + LoanBalance.GetTermRateAdjustment(termMonths));
            var monthlyInterest = LoanBalance.RoundMoney(principal * annualRate / 12.0);
            // Amortized loans pay a level payment of interest plus principal; interest-only loans
            // pay just the monthly interest and repay the whole principal as a balloon at the end.
            var monthlyPayment = repaymentMode == LoanRepaymentMode.Amortized
                ? LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(principal, annualRate, termMonths))
                : monthlyInterest;
            var balloonPayment = repaymentMode == LoanRepaymentMode.InterestOnly
                ? principal
                : 0.0;
            // For amortized loans total interest is what the payments exceed principal by: 12
            // payments of 1.1M on 12M gives 1.2M.
            var estimatedTotalInterest = repaymentMode == LoanRepaymentMode.InterestOnly
                ? monthlyInterest * termMonths
                : Math.Max(0.0, monthlyPayment * termMonths - principal);
            // The upfront charge passed to the offer is half a percent of principal, rounded to
            // money precision.
            offer = new LoanOffer(
                principal,
                termMonths,
                repaymentMode,
                annualRate,
                LoanBalance.RoundMoney(principal * 0.005),
                monthlyPayment,
                balloonPayment,
                LoanBalance.RoundMoney(estimatedTotalInterest));
            message = "Loan offer prepared.";
            return true;
        }

        /// <summary>
        /// Builds a 120-month amortized offer through the standard checks, then cuts the rate by
        /// two percentage points, never below zero, and reprices the payment and total interest at
        /// that rate.
        /// </summary>
        public bool TryBuildFactoryConstructionOffer(
            double principal,
            LoanCreditAssessment assessment,
            out LoanOffer offer,
            out string message)
        {
            if (!TryBuildStandardOffer(principal, 120, LoanRepaymentMode.Amortized, assessment, out offer, out message) || offer == null)
            {
                return false;
            }

            var reducedAnnualRate = Math.Max(0.0, offer.AnnualInterestRate - 0.02);
            var reducedPayment = LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(principal, reducedAnnualRate, offer.TermMonths));
            // The offer is copied with changed members; principal, term, mode, upfront charge and
            // balloon carry over from the standard offer.
            offer = offer with
            {
                AnnualInterestRate = reducedAnnualRate,
                ScheduledMonthlyPayment = reducedPayment,
                EstimatedTotalInterest = LoanBalance.RoundMoney(Math.Max(0.0, reducedPayment * offer.TermMonths - principal))
            };
            return true;
        }

        /// <summary>
        /// Records an offer as a new open loan under the next ID; the first payment falls due the
        /// month after acceptance and the loan starts as never processed (-1).
        /// </summary>
        public LoanState AcceptStandardOffer(LoanOffer offer, int currentMonthIndex)
        {
            if (offer == null)
            {
                throw new ArgumentNullException(nameof(offer));
            }

            var loan = new LoanState(
                BuildLoanId(),
                offer.Principal,
                offer.Principal,
                offer.AnnualInterestRate,
                offer.TermMonths,
                offer.TermMonths,
                0,
                currentMonthIndex + 1,
                -1,
                offer.ScheduledMonthlyPayment,
                offer.RepaymentMode);
            _loans.Add(loan);
            return loan;
        }

        /// <summary>
        /// Works like AcceptStandardOffer but defers the first payment to the month construction
        /// ends, so ProcessMonth collects nothing during construction.
        /// </summary>
        public LoanState AcceptFactoryConstructionOffer(
            LoanOffer offer,
            int currentMonthIndex,
            int constructionMonths)
        {
            if (currentMonthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(currentMonthIndex));
            }

            if (constructionMonths < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(constructionMonths));
            }

            // checked throws on int overflow instead of wrapping, and it runs before the loan is
            // added, so an overflow leaves the portfolio unchanged.
            var nextDueMonthIndex = checked(currentMonthIndex + constructionMonths);
            var loan = AcceptStandardOffer(offer, currentMonthIndex);
            loan.NextDueMonthIndex = nextDueMonthIndex;
            return loan;
        }

        /// <summary>
        /// Settles one month for each open loan in ordinal ID order and returns one instruction per
        /// loan that was due; no cash is moved here, and the instructions carry the amounts.
        /// </summary>
        public IReadOnlyList<LoanPaymentInstruction> ProcessMonth(int monthIndex)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex));
            }

            var instructions = new List<LoanPaymentInstruction>();
            foreach (var loan in _loans
                         .Where(loan => !loan.IsClosed)
                         .OrderBy(loan => loan.LoanId, StringComparer.Ordinal))
            {
                // A loan already processed for this or a later month is skipped, so a repeated
                // call for the same month charges nothing twice.
                if (loan.LastProcessedMonthIndex >= monthIndex)
                {
                    continue;
                }

                // Updated before the due check so the 12-month prepayment fee window keeps
                // counting during a deferral.
                loan.MonthsSinceOrigination = Math.Max(0, monthIndex - loan.OriginationMonthIndex);
                // Not yet due, as during construction: the month is marked processed but no
                // instruction is produced and RemainingMonths is not reduced.
                if (monthIndex < loan.NextDueMonthIndex)
                {
                    loan.LastProcessedMonthIndex = monthIndex;
                    continue;
                }

                var interestPayment = loan.MonthlyInterest;
                var principalPayment = 0.0;
                // Emergency loans start with interest-only months: interest is charged and
                // principal left alone until the counter reaches zero, while RemainingMonths still
                // drops each month.
                if (loan.IsEmergency && loan.EmergencyInterestOnlyMonthsRemaining > 0)
                {
                    loan.EmergencyInterestOnlyMonthsRemaining--;
                }
                else if (loan.RepaymentMode == LoanRepaymentMode.InterestOnly)
                {
                    // Interest-only loans repay the whole principal in their last month.
                    if (loan.RemainingMonths <= 1)
                    {
                        principalPayment = loan.OutstandingPrincipal;
                    }
                }
                else
                {
                    // Amortized loans repay the scheduled payment minus interest, capped at the
                    // balance, and clear whatever remains in the last month; a 1.1M payment with
                    // 100K interest repays 1M.
                    principalPayment = loan.RemainingMonths <= 1
                        ? loan.OutstandingPrincipal
                        : Math.Min(loan.OutstandingPrincipal, Math.Max(0.0, loan.ScheduledPayment - interestPayment));
                }

                principalPayment = LoanBalance.RoundMoney(principalPayment);
                loan.OutstandingPrincipal = LoanBalance.RoundMoney(Math.Max(0.0, loan.OutstandingPrincipal - principalPayment));
                loan.TotalInterestPaid = LoanBalance.RoundMoney(loan.TotalInterestPaid + interestPayment);
                loan.TotalPrincipalPaid = LoanBalance.RoundMoney(loan.TotalPrincipalPaid + principalPayment);
                loan.RemainingMonths = Math.Max(0, loan.RemainingMonths - 1);
                loan.LastProcessedMonthIndex = monthIndex;
                // After the first due month payments fall monthly, so a deferred loan runs
                // normally once it starts.
                loan.NextDueMonthIndex = monthIndex + 1;

                // A loan closes when its balance is within half a unit of zero or its term is used
                // up; either way the balance is set to zero, and an emergency payoff records the
                // month for the credit score.
                if (loan.OutstandingPrincipal <= 0.005 || loan.RemainingMonths == 0)
                {
                    loan.OutstandingPrincipal = 0.0;
                    loan.IsClosed = true;
                    if (loan.IsEmergency)
                    {
                        EmergencyPaidOffMonthIndex = monthIndex;
                    }
                }

                instructions.Add(new LoanPaymentInstruction(
                    loan.LoanId,
                    interestPayment,
                    principalPayment,
                    loan.IsClosed,
                    loan.IsEmergency));
            }

            return instructions;
        }

        /// <summary>
        /// Sums the next payment of open loans; with a month index only loans due by then count,
        /// without one every open loan counts.
        /// </summary>
        public double GetNextScheduledDebtService(int? monthIndex = null)
        {
            return _loans
                .Where(loan => !loan.IsClosed && (monthIndex == null || loan.NextDueMonthIndex <= monthIndex.Value))
                .Sum(CalculateNextPayment);
        }

        /// <summary>
        /// Prices an early repayment of an open loan without changing it; ApplyPrepayment carries
        /// it out.
        /// </summary>
        public bool TryBuildPrepaymentQuote(string loanId, double requestedPrincipal, out LoanPrepaymentQuote quote, out string message)
        {
            quote = null;
            var loan = FindActiveLoan(loanId);
            if (loan == null)
            {
                message = "Active loan was not found.";
                return false;
            }

            if (double.IsNaN(requestedPrincipal) || double.IsInfinity(requestedPrincipal))
            {
                message = "Repayment must be a finite number.";
                return false;
            }

            // Partial repayments below 1M are refused, but a smaller amount passes when it pays
            // off the remaining balance.
            if (requestedPrincipal < 1000000.0
                && requestedPrincipal < loan.OutstandingPrincipal - 0.005)
            {
                message = "Partial repayment must be at least " + FinancialValueFormatter.FormatNumber(1000000.0, "0") + ".";
                return false;
            }

            // Requests above the balance are cut to it: 9M against 7.5M owed becomes a 7.5M
            // payoff.
            var principal = LoanBalance.RoundMoney(
                Math.Min(Math.Max(requestedPrincipal, 0.0), loan.OutstandingPrincipal));
            if (principal <= 0.0)
            {
                message = "Repayment must be greater than zero.";
                return false;
            }

            // Repaying within 12 months of origination costs 1 percent: 10M repaid in month 5
            // costs 100K, 10.1M in total.
            var fee = loan.MonthsSinceOrigination < 12
                ? LoanBalance.RoundMoney(principal * 0.01)
                : 0.0;
            // The last argument marks a full payoff, allowing half a unit of rounding.
            quote = new LoanPrepaymentQuote(
                loan.LoanId,
                principal,
                fee,
                LoanBalance.RoundMoney(principal + fee),
                principal >= loan.OutstandingPrincipal - 0.005);
            message = "Repayment quote prepared.";
            return true;
        }

        /// <summary>
        /// Applies a quote's principal to its loan without re-validating the quote; only
        /// PrincipalPayment is subtracted from the balance, and the fee stays in the quote's total.
        /// </summary>
        public bool ApplyPrepayment(
            LoanPrepaymentQuote quote,
            LoanPrepaymentStrategy strategy,
            int currentMonthIndex,
            out string message)
        {
            if (quote == null)
            {
                throw new ArgumentNullException(nameof(quote));
            }

            var loan = FindActiveLoan(quote.LoanId);
            if (loan == null)
            {
                message = "Active loan was not found.";
                return false;
            }

            // Clamped at zero, so a quote larger than the current balance just clears it.
            loan.OutstandingPrincipal = LoanBalance.RoundMoney(Math.Max(0.0, loan.OutstandingPrincipal - quote.PrincipalPayment));
            loan.TotalPrincipalPaid = LoanBalance.RoundMoney(loan.TotalPrincipalPaid + quote.PrincipalPayment);

            // A payoff closes the loan at once and, for an emergency loan, records the month as
            // ProcessMonth does.
            if (loan.OutstandingPrincipal <= 0.005)
            {
                loan.OutstandingPrincipal = 0.0;
                loan.RemainingMonths = 0;
                loan.IsClosed = true;
                if (loan.IsEmergency)
                {
                    EmergencyPaidOffMonthIndex = currentMonthIndex;
                }

                message = "Loan " + loan.LoanId + " paid off.";
                return true;
            }

            // Only amortized loans past any interest-only months are rescheduled; interest-only
            // loans keep their payment and term.
            if (loan.RepaymentMode == LoanRepaymentMode.Amortized && loan.EmergencyInterestOnlyMonthsRemaining == 0)
            {
                // ReducePayment keeps the remaining months and lowers the level payment; any other
                // strategy keeps the payment and shortens the term.
                if (strategy == LoanPrepaymentStrategy.ReducePayment)
                {
                    loan.ScheduledPayment = LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(
                        loan.OutstandingPrincipal,
                        loan.AnnualInterestRate,
                        Math.Max(loan.RemainingMonths, 1)));
                }
                else
                {
                    loan.RemainingMonths = CalculateRemainingMonthsForPayment(
                        loan.OutstandingPrincipal,
                        loan.AnnualInterestRate,
                        loan.ScheduledPayment,
                        loan.RemainingMonths);
                }
            }

            message = "Loan " + loan.LoanId + " principal reduced to " + FinancialValueFormatter.FormatNumber(loan.OutstandingPrincipal, "0") + ".";
            return true;
        }

        /// <summary>
        /// Sizes a single emergency loan covering the cash deficit plus three months of fixed
        /// obligations, rounded up to whole millions, at least 5M and at most 75M; it fails if
        /// emergency financing was used before or one is open.
        /// </summary>
        public bool TryBuildEmergencyOffer(double cashDeficit, double nextMonthlyFixedObligations, out EmergencyLoanOffer offer, out string message)
        {
            offer = null;
            if (double.IsNaN(cashDeficit)
                || double.IsInfinity(cashDeficit)
                || double.IsNaN(nextMonthlyFixedObligations)
                || double.IsInfinity(nextMonthlyFixedObligations))
            {
                message = "Emergency financing inputs must be finite.";
                return false;
            }

            if (EmergencyLoanUsed || HasActiveEmergencyLoan)
            {
                message = "Emergency financing has already been used in this run.";
                return false;
            }

            if (cashDeficit <= 0.0)
            {
                message = "Emergency financing is only available while cash is below zero.";
                return false;
            }

            // A 12.3M deficit with 4M obligations gives 12.3M + 12M = 24.3M, rounded up to 25M.
            var principal = Math.Ceiling((cashDeficit + 3.0 * Math.Max(nextMonthlyFixedObligations, 0.0))
                                         / 1000000.0) * 1000000.0;
            principal = Math.Max(principal, 5000000.0);
            if (principal > 75000000.0)
            {
                message = "Required emergency financing exceeds the " + FinancialValueFormatter.FormatNumber(75000000.0, "0") + " limit.";
                return false;
            }

            // A 5 percent fee joins the balance: 25M gives 1.25M, 26.25M outstanding and an
            // interest-only payment of 26.25M x 0.3 / 12 = 656,250.
            var fee = LoanBalance.RoundMoney(principal * 0.05);
            var outstanding = LoanBalance.RoundMoney(principal + fee);
            // The 24-month term opens with 3 interest-only months, leaving 21 amortizing months
            // for the later payment.
            var amortizingTermMonths = 21;
            offer = new EmergencyLoanOffer(
                principal,
                fee,
                outstanding,
                0.3,
                24,
                3,
                LoanBalance.RoundMoney(outstanding * 0.3 / 12.0),
                LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(
                    outstanding,
                    0.3,
                    amortizingTermMonths)));
            message = "Emergency financing is available.";
            return true;
        }

        /// <summary>
        /// Opens the emergency loan with its interest-only months pending and sets
        /// EmergencyLoanUsed, so no later emergency offer succeeds in this run; throws if one was
        /// already taken, even for an offer built earlier.
        /// </summary>
        public LoanState AcceptEmergencyOffer(EmergencyLoanOffer offer, int currentMonthIndex)
        {
            if (offer == null)
            {
                throw new ArgumentNullException(nameof(offer));
            }

            if (EmergencyLoanUsed || HasActiveEmergencyLoan)
            {
                throw new InvalidOperationException("Emergency financing is no longer available.");
            }

            // The scheduled payment is the later amortized payment; ProcessMonth charges only
            // interest until EmergencyInterestOnlyMonthsRemaining reaches zero.
            var loan = new LoanState(
                BuildLoanId(),
                offer.Principal,
                offer.Principal,
                offer.AnnualInterestRate,
                offer.TermMonths,
                offer.TermMonths,
                0,
                currentMonthIndex + 1,
                -1,
                offer.LaterAmortizedPayment,
                LoanRepaymentMode.Amortized,
                isEmergency: true,
                emergencyInterestOnlyMonthsRemaining: offer.InterestOnlyMonths);
            _loans.Add(loan);
            EmergencyLoanUsed = true;
            return loan;
        }

        /// <summary>
        /// Copies every loan, closed ones included, with the ID sequence and emergency flags into a
        /// plain serializable form; repayment mode is stored as its integer value.
        /// </summary>
        public LoanPortfolioSnapshot CreateSnapshot()
        {
            var snapshot = new LoanPortfolioSnapshot
            {
                NextLoanSequence = _nextLoanSequence,
                EmergencyLoanUsed = EmergencyLoanUsed,
                EmergencyPaidOffMonthIndex = EmergencyPaidOffMonthIndex
            };
            foreach (var loan in _loans)
            {
                snapshot.Loans.Add(new LoanStateSnapshot
                {
                    LoanId = loan.LoanId,
                    OriginalPrincipal = loan.OriginalPrincipal,
                    OutstandingPrincipal = loan.OutstandingPrincipal,
                    AnnualInterestRate = loan.AnnualInterestRate,
                    OriginalTermMonths = loan.OriginalTermMonths,
                    RemainingMonths = loan.RemainingMonths,
                    MonthsSinceOrigination = loan.MonthsSinceOrigination,
                    NextDueMonthIndex = loan.NextDueMonthIndex,
                    OriginationMonthIndex = loan.OriginationMonthIndex,
                    LastProcessedMonthIndex = loan.LastProcessedMonthIndex,
                    ScheduledPayment = loan.ScheduledPayment,
                    RepaymentMode = (int)loan.RepaymentMode,
                    IsEmergency = loan.IsEmergency,
                    EmergencyInterestOnlyMonthsRemaining = loan.EmergencyInterestOnlyMonthsRemaining,
                    TotalInterestPaid = loan.TotalInterestPaid,
                    TotalPrincipalPaid = loan.TotalPrincipalPaid,
                    IsClosed = loan.IsClosed
                });
            }

            return snapshot;
        }

        /// <summary>
        /// Replaces all portfolio state with the snapshot's, repairing bad values rather than
        /// failing: unusable entries are dropped, negatives clamped and unknown repayment modes
        /// become Amortized.
        /// </summary>
        public void RestoreSnapshot(LoanPortfolioSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException(nameof(snapshot));
            }

            _loans.Clear();
            // A sequence below 1 is raised to 1.
            _nextLoanSequence = Math.Max(snapshot.NextLoanSequence, 1);
            EmergencyLoanUsed = snapshot.EmergencyLoanUsed;
            EmergencyPaidOffMonthIndex = snapshot.EmergencyPaidOffMonthIndex;
            if (snapshot.Loans == null)
            {
                return;
            }

            foreach (var loan in snapshot.Loans)
            {
                // Entries with a blank ID or no positive original principal are skipped silently.
                if (loan == null || string.IsNullOrWhiteSpace(loan.LoanId) || loan.OriginalPrincipal <= 0.0)
                {
                    continue;
                }

                var repaymentMode = Enum.IsDefined(typeof(LoanRepaymentMode), loan.RepaymentMode)
                    ? (LoanRepaymentMode)loan.RepaymentMode
                    : LoanRepaymentMode.Amortized;
                // IDs are trimmed, and a balance within half a unit of zero restores as closed
                // whatever the saved flag says. A missing origination month (-1) is inferred as
                // NextDueMonthIndex - MonthsSinceOrigination - 1, floored at 0: 10 - 4 - 1 = 5.
                _loans.Add(new LoanState(
                    loan.LoanId.Trim(),
                    loan.OriginalPrincipal,
                    Math.Max(loan.OutstandingPrincipal, 0.0),
                    Math.Max(loan.AnnualInterestRate, 0.0),
                    Math.Max(loan.OriginalTermMonths, 1),
                    Math.Max(loan.RemainingMonths, 0),
                    Math.Max(loan.MonthsSinceOrigination, 0),
                    Math.Max(loan.NextDueMonthIndex, 0),
                    loan.LastProcessedMonthIndex,
                    Math.Max(loan.ScheduledPayment, 0.0),
                    repaymentMode,
                    loan.IsEmergency,
                    Math.Max(loan.EmergencyInterestOnlyMonthsRemaining, 0),
                    Math.Max(loan.TotalInterestPaid, 0.0),
                    Math.Max(loan.TotalPrincipalPaid, 0.0),
                    loan.IsClosed || loan.OutstandingPrincipal <= 0.005)
                {
                    OriginationMonthIndex = loan.OriginationMonthIndex >= 0
                        ? loan.OriginationMonthIndex
                        : Math.Max(0, loan.NextDueMonthIndex - loan.MonthsSinceOrigination - 1)
                });
            }
        }

        /// <summary>
        /// IDs read like loan.0001; the sequence is padded to four digits and advanced on every
        /// call.
        /// </summary>
        private string BuildLoanId()
        {
            return string.Format("loan.{0:D4}", _nextLoanSequence++);
        }

        /// <summary>
        /// Returns the open loan whose ID matches the trimmed input, or null for a blank ID, a
        /// closed loan or no match.
        /// </summary>
        private LoanState FindActiveLoan(string loanId)
        {
            if (string.IsNullOrWhiteSpace(loanId))
            {
                return null;
            }

            return _loans.FirstOrDefault(loan => !loan.IsClosed
                                                 && string.Equals(loan.LoanId, loanId.Trim(), StringComparison.Ordinal));
        }

        /// <summary>
        /// Predicts the next payment with ProcessMonth's branches: interest alone during emergency
        /// interest-only months, interest plus full principal in a loan's last month, otherwise the
        /// scheduled payment capped at interest plus balance.
        /// </summary>
        private static double CalculateNextPayment(LoanState loan)
        {
            var interest = loan.MonthlyInterest;
            if (loan.IsEmergency && loan.EmergencyInterestOnlyMonthsRemaining > 0)
            {
                return interest;
            }

            if (loan.RepaymentMode == LoanRepaymentMode.InterestOnly)
            {
                return loan.RemainingMonths > 1 ? interest : interest + loan.OutstandingPrincipal;
            }

            return loan.RemainingMonths > 1
                ? Math.Min(loan.ScheduledPayment, interest + loan.OutstandingPrincipal)
                : interest + loan.OutstandingPrincipal;
        }

        /// <summary>
        /// Simulates level payments month by month to find how many clear the balance, at most the
        /// current remaining months; if a payment does not cover interest or the balance is not
        /// cleared in time, the term is kept. 1.2M at 0 percent with 100K payments and 20 months
        /// left gives 12.
        /// </summary>
        private static int CalculateRemainingMonthsForPayment(
            double principal,
            double annualInterestRate,
            double scheduledPayment,
            int currentRemainingMonths)
        {
            var outstanding = principal;
            var monthlyRate = annualInterestRate / 12.0;
            for (var months = 1; months <= Math.Max(currentRemainingMonths, 1); months++)
            {
                var interest = outstanding * monthlyRate;
                var principalPayment = scheduledPayment - interest;
                if (principalPayment <= 0.0)
                {
                    return currentRemainingMonths;
                }

                outstanding -= principalPayment;
                if (outstanding <= 0.005)
                {
                    return months;
                }
            }

            return currentRemainingMonths;
        }

        /// <summary>
        /// Limits a ratio to between 0 and 1 for the score parts.
        /// </summary>
        private static double Clamp01(double value)
        {
            if (value <= 0.0)
            {
                return 0.0;
            }

            return value >= 1.0 ? 1.0 : value;
        }
    }

    /// <summary>
    /// Serializable form of the portfolio's state; its defaults match a new portfolio, with
    /// sequence 1 and no emergency payoff.
    /// </summary>
    public sealed class LoanPortfolioSnapshot
    {
        public int NextLoanSequence { get; set; } = 1;
        public bool EmergencyLoanUsed { get; set; }
        public int EmergencyPaidOffMonthIndex { get; set; } = -1;
        public List<LoanStateSnapshot> Loans { get; set; } = new List<LoanStateSnapshot>();
    }

    /// <summary>
    /// Serializable form of one loan; RepaymentMode holds the enum as an integer and is checked on
    /// restore.
    /// </summary>
    public sealed class LoanStateSnapshot
    {
        public string LoanId { get; set; } = string.Empty;
        public double OriginalPrincipal { get; set; }
        public double OutstandingPrincipal { get; set; }
        public double AnnualInterestRate { get; set; }
        public int OriginalTermMonths { get; set; }
        public int RemainingMonths { get; set; }
        public int MonthsSinceOrigination { get; set; }
        public int NextDueMonthIndex { get; set; }
        /// <summary>
        /// -1 means unknown, and RestoreSnapshot then infers it from the due month and age.
        /// </summary>
        public int OriginationMonthIndex { get; set; } = -1;
        public double ScheduledPayment { get; set; }
        /// <summary>
        /// -1 means never processed, so ProcessMonth handles the first due month.
        /// </summary>
        public int LastProcessedMonthIndex { get; set; } = -1;
        public int RepaymentMode { get; set; }
        public bool IsEmergency { get; set; }
        public int EmergencyInterestOnlyMonthsRemaining { get; set; }
        public double TotalInterestPaid { get; set; }
        public double TotalPrincipalPaid { get; set; }
        public bool IsClosed { get; set; }
    }
}
