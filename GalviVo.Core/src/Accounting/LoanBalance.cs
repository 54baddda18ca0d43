/*
 * Holds loan term and pricing constants and pure helpers for rating, interest and repayment.
 * ResolveRating maps a score to a rating from A to E. The rating sets the base annual rate and the
 * credit-limit multiplier, and the term contributes its own rate adjustment. Rating E throws for a
 * base rate but gets a zero multiplier.
 */
using System;

namespace GalviVo.Core.Accounting;

using Math = System.Math;

public static class LoanBalance
{
    /// <summary>
    /// IsAllowedTerm checks membership in this array, and GetTermRateAdjustment handles exactly
    /// these four terms and throws on any other.
    /// </summary>
    public static readonly int[] AllowedTermsMonths = { 24, 36, 60, 120 };
    public const double MinimumPrincipal = 5_000_000d;
    public const double PrincipalIncrement = 1_000_000d;
    public const double BaseUnsecuredCredit = 150_000_000d;
    public const double MaximumCreditLimit = 2_000_000_000d;
    public const double OriginationFeeShare = 0.005d;
    public const int FactoryConstructionTermMonths = 120;
    public const double FactoryConstructionRateDiscount = 0.02d;
    public const double EarlyPrepaymentFeeShare = 0.01d;
    public const int EarlyPrepaymentFeeMonths = 12;
    public const double MinimumPrepayment = 1_000_000d;
    public const double EmergencyMaximumProceeds = 75_000_000d;
    public const double EmergencyAnnualInterestRate = 0.30d;
    public const double EmergencyCapitalizedFeeShare = 0.05d;
    public const int EmergencyTermMonths = 24;
    public const int EmergencyInterestOnlyMonths = 3;
    public const int EmergencyRecoveryPenaltyMonths = 24;

    public static bool IsAllowedTerm(int termMonths) => Array.IndexOf(AllowedTermsMonths, termMonths) >= 0;

    /// <summary>
    /// For example, rating B gives 0.09, and a 24-month term adjusts by −0.005.
    /// </summary>
    public static double GetBaseAnnualInterestRate(CompanyCreditRating rating) => rating switch
    {
        CompanyCreditRating.A => 0.06d,
        CompanyCreditRating.B => 0.09d,
        CompanyCreditRating.C => 0.13d,
        CompanyCreditRating.D => 0.18d,
        _ => throw new InvalidOperationException("Rating E is not eligible for standard financing.")
    };

    public static double GetTermRateAdjustment(int termMonths) => termMonths switch
    {
        24 => -0.005d,
        36 => 0d,
        60 => 0d,
        120 => 0.015d,
        _ => throw new ArgumentOutOfRangeException(nameof(termMonths))
    };

    public static double GetCreditLimitMultiplier(CompanyCreditRating rating) => rating switch
    {
        CompanyCreditRating.A => 1d,
        CompanyCreditRating.B => 0.8,
        CompanyCreditRating.C => 0.55,
        CompanyCreditRating.D => 0.25d,
        _ => 0d
    };

    /// <summary>
    /// Thresholds are inclusive, so 85 gives A and 84.99 gives B; a NaN score fails every
    /// comparison and gives E.
    /// </summary>
    public static CompanyCreditRating ResolveRating(double score)
    {
        if (score >= 85d) return CompanyCreditRating.A;
        if (score >= 70d) return CompanyCreditRating.B;
        if (score >= 55d) return CompanyCreditRating.C;
        if (score >= 40d) return CompanyCreditRating.D;
        return CompanyCreditRating.E;
    }

    public static double CalculateAmortizedPayment(double principal, double annualInterestRate, int termMonths)
    {
        if (principal <= 0d) throw new ArgumentOutOfRangeException(nameof(principal));
        if (annualInterestRate < 0d || double.IsNaN(annualInterestRate) || double.IsInfinity(annualInterestRate))
        {
            throw new ArgumentOutOfRangeException(nameof(annualInterestRate));
        }

        if (termMonths <= 0) throw new ArgumentOutOfRangeException(nameof(termMonths));

        double monthlyRate = annualInterestRate / 12d;
        // At zero interest, repayment is straight-line; for example, 1,200,000 over 24 months
        // gives 50,000.
        if (monthlyRate <= 0d)
        {
            return principal / termMonths;
        }

        // This is the annuity formula; for example, 12,000,000 at 12% yearly over 24 months uses a
        // 0.01 monthly rate and gives about 564,882.
        return principal * monthlyRate / (1d - Math.Pow(1d + monthlyRate, -termMonths));
    }

    /// <summary>
    /// Midpoint values round away from zero, so 0.125 gives 0.13 and −0.125 gives −0.13.
    /// </summary>
    public static double RoundMoney(double value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}
