/*
 * Checks the loan portfolio's offers, monthly processing and prepayment. `Assess` builds a credit
 * assessment for a company with no history. `TryBuildStandardOffer`, `AcceptStandardOffer` and
 * then `ProcessMonth` form the order the tests follow, and prepayment adds a quote step before it
 * is applied.
 */
using System;
using GalviVo.Core.Accounting;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class LoanPortfolioTests
    {
        /// <summary>
        /// A new company as the finance screen sees it: starting cash and no history.
        /// </summary>
        private static LoanCreditAssessment Assess(LoanPortfolio loans) =>
            loans.CalculateCreditAssessment(new LoanFinancialContext(
                750000000.0, 0.0, 0.0, 0.0, Array.Empty<MonthlyAccountingSnapshot>(), 0));

        [Fact]
        public void AmortizedLoanRepaysItsPrincipalOverItsTermAndCloses()
        {
            var loans = new LoanPortfolio();
            // The out message becomes the assertion's failure text if the offer is refused.
            Assert.True(loans.TryBuildStandardOffer(12000000.0, 24, LoanRepaymentMode.Amortized, Assess(loans), out var offer, out var message), message);
            var loan = loans.AcceptStandardOffer(offer, 0);

            var principalRepaid = 0.0;
            var interestPaid = 0.0;
            for (var month = 1; month <= 24; month++)
            {
                Assert.False(loan.IsClosed);
                // `Assert.Single` also proves that one open loan yields exactly one payment per
                // month.
                var payment = Assert.Single(loans.ProcessMonth(month));
                // Every month but the last pays the level instalment.
                if (month < 24)
                {
                    // Interest plus principal must equal the level payment to the cent. The last
                    // month is excluded from this check.
                    Assert.Equal(offer.ScheduledMonthlyPayment, payment.Interest + payment.Principal, 2);
                }

                principalRepaid += payment.Principal;
                interestPaid += payment.Interest;
            }

            Assert.True(loan.IsClosed);
            Assert.Equal(0.0, loan.OutstandingPrincipal);
            Assert.Equal(0.0, loans.OutstandingPrincipal);
            Assert.Equal(12000000.0, principalRepaid, 2);
            // Interest is allowed to differ from the offer's estimate by up to 1.0, while the
            // principal above must match to the cent.
            Assert.Equal(offer.EstimatedTotalInterest, interestPaid, 1.0);
            // Once the loan is closed, a later month produces no payments.
            Assert.Empty(loans.ProcessMonth(25));
        }

        [Fact]
        public void PrepaymentShortensTheTermOrLowersThePaymentAsChosen()
        {
            LoanState Prepay(LoanPrepaymentStrategy strategy)
            {
                var loans = new LoanPortfolio();
                Assert.True(loans.TryBuildStandardOffer(12000000.0, 24, LoanRepaymentMode.Amortized, Assess(loans), out var offer, out _));
                var loan = loans.AcceptStandardOffer(offer, 0);
                Assert.True(loans.TryBuildPrepaymentQuote(loan.LoanId, 6000000.0, out var quote, out var message), message);
                // The fee is 60,000 on a 6,000,000 prepayment, which is 1%.
                Assert.Equal(60000.0, quote.Fee);
                Assert.True(loans.ApplyPrepayment(quote, strategy, 0, out message), message);
                // The prepayment is applied at month 0, so half of the 12,000,000 principal
                // remains.
                Assert.Equal(6000000.0, loan.OutstandingPrincipal);
                return loan;
            }

            var shortened = Prepay(LoanPrepaymentStrategy.ShortenTerm);
            var reduced = Prepay(LoanPrepaymentStrategy.ReducePayment);

            // ShortenTerm keeps the payment computed on 12,000,000 over 24 months, so 6,000,000 is
            // cleared in 12 months.
            Assert.Equal(12, shortened.RemainingMonths);
            Assert.Equal(LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(12000000.0, shortened.AnnualInterestRate, 24)), shortened.ScheduledPayment);
            // ReducePayment keeps all 24 months and recomputes the payment on the remaining
            // 6,000,000.
            Assert.Equal(24, reduced.RemainingMonths);
            Assert.Equal(LoanBalance.RoundMoney(LoanBalance.CalculateAmortizedPayment(6000000.0, reduced.AnnualInterestRate, 24)), reduced.ScheduledPayment);
        }

        [Fact]
        public void OfferWithUnknownRepaymentModeIsRefused()
        {
            var loans = new LoanPortfolio();

            // 7 is cast to a value that is not a named member of the enum.
            Assert.False(loans.TryBuildStandardOffer(12000000.0, 24, (LoanRepaymentMode)7, Assess(loans), out var offer, out var message));
            Assert.Null(offer);
            Assert.Equal("Unsupported repayment mode.", message);
        }
    }
}
