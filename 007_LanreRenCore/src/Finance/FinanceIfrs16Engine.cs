/*
 * Builds a monthly lessee schedule: the level payment discounted at the monthly rate gives the
 * opening liability and right-of-use asset, each period splits the payment into interest and
 * principal and depreciates the asset straight-line, and the last period clears both balances.
 */
namespace LanreRen.Core.Finance;

/// <summary>IFRS 16 / KBN 43 style lease liability and right-of-use amortization (deterministic).</summary>
public static class FinanceIfrs16Engine
{
    public sealed record Line(
        int Sequence,
        DateOnly PeriodEnd,
        decimal LeasePayment,
        decimal Interest,
        decimal Principal,
        decimal LiabilityBalance,
        decimal RouDepreciation,
        decimal RouNetBookValue);

    public static IReadOnlyList<Line> BuildLesseeSchedule(
        decimal leasePayment,
        decimal annualDiscountRatePercent,
        int termMonths,
        DateOnly commencementDate,
        decimal initialDirectCosts = 0m)
    {
        // A zero or negative term or payment yields an empty schedule; the rate is not checked.
        if (termMonths <= 0 || leasePayment <= 0) return Array.Empty<Line>();

        var periodRate = annualDiscountRatePercent / 100m / 12m;
        // At 12% a year over 12 months, periodRate is 0.01 and the factor is about 11.2551, so a
        // payment of 100 gives a liability of 1125.51 and first interest of 11.26.
        var annuityFactor = periodRate == 0m
            ? termMonths
            : (1m - (decimal)Math.Pow((double)(1m + periodRate), -termMonths)) / periodRate;
        // The present value is computed through double Math.Pow and then rounded to cents. Initial
        // direct costs raise only the right-of-use asset.
        var initialLiability = Math.Round(leasePayment * annuityFactor, 2);
        var initialRou = initialLiability + initialDirectCosts;

        var lines = new List<Line>(termMonths);
        var liability = initialLiability;
        var rou = initialRou;
        // This is a rounded straight-line charge, e.g. 1125.51 / 12 = 93.79; the final period
        // instead takes all remaining ROU, absorbing the rounding.
        var depreciation = Math.Round(initialRou / termMonths, 2);

        for (var i = 1; i <= termMonths; i++)
        {
            var interest = Math.Round(liability * periodRate, 2);
            var principal = Math.Round(leasePayment - interest, 2);
            // The last period repays the exact remaining liability, so its payment can differ from
            // the level amount by the accumulated rounding; overwriting leasePayment affects only
            // this final line.
            if (i == termMonths)
            {
                principal = liability;
                leasePayment = principal + interest;
            }

            liability = Math.Max(0m, liability - principal);
            var depr = i == termMonths ? rou : depreciation;
            rou = Math.Max(0m, rou - depr);
            lines.Add(new Line(i, commencementDate.AddMonths(i), leasePayment, interest, principal, liability, depr, rou));
        }

        return lines;
    }
}
