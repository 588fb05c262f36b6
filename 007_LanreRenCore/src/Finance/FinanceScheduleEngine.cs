/*
 * Produces monthly loan installments with principal, interest and a flat fee, either as a plain
 * annuity or with interest-only grace months and a balloon left for the last installment. Both
 * builders round each period's interest and principal to cents and let the last line take the
 * exact remaining balance. Each then checks that the principal column sums to the loan amount. The
 * options overload falls back to the plain builder when grace covers the whole term.
 */
namespace LanreRen.Core.Finance;

/// <summary>Deterministic installment schedule engine (no ABP, no compound interest API).</summary>
public static class FinanceScheduleEngine
{
    /// <summary>Equal-payment amortization (annuity) with exact principal final roll.</summary>
    public sealed record Line(
        int Sequence,
        DateOnly DueDate,
        decimal Principal,
        decimal Interest,
        decimal Fee);

    public static IReadOnlyList<Line> BuildEqualPaymentSchedule(
        decimal principal,
        decimal annualRatePercent,
        int termMonths,
        DateOnly startDate,
        decimal feePerInstallment = 0m)
    {
        if (termMonths <= 0 || principal <= 0) return Array.Empty<Line>();

        var monthlyRate = annualRatePercent / 100m / 12m;
        // At 1000 and 12% over 12 months, the monthly rate is 0.01 and the payment is 88.85; at a
        // zero rate the split is even, e.g. 1000 over 3 gives 333.33, with the last line taking
        // 333.34.
        var payment = monthlyRate == 0m
            ? Math.Round(principal / termMonths, 2)
            : Math.Round(principal * monthlyRate / (1m - (decimal)Math.Pow((double)(1m + monthlyRate), -termMonths)), 2);

        var lines = new List<Line>(termMonths);
        var balance = principal;

        for (var i = 1; i <= termMonths; i++)
        {
            var interest = Math.Round(balance * monthlyRate, 2);
            var principalPart = Math.Round(payment - interest, 2);
            if (i == termMonths)
            {
                // The final installment repays the exact balance, so its total payment can differ
                // from the level amount; its interest is not adjusted.
                principalPart = balance;
            }

            balance = Math.Max(0m, balance - principalPart);
            var due = startDate.AddMonths(i);
            lines.Add(new Line(i, due, principalPart, interest, feePerInstallment));
        }

        var sum = lines.Sum(l => l.Principal);
        // Because the last line takes the remaining balance, a gap remains only if the floor at
        // zero cut off an earlier principal that exceeded the balance; that difference then goes
        // into the last line.
        if (sum != principal && lines.Count > 0)
        {
            var adjust = principal - sum;
            var last = lines[^1];
            lines[^1] = last with { Principal = last.Principal + adjust };
        }

        return lines;
    }

    /// <summary>Balloon / grace schedule; last installment absorbs rounding drift.</summary>
    public sealed record ScheduleOptions(int GraceMonths = 0, decimal BalloonPercentAtEnd = 0m);

    public static IReadOnlyList<Line> BuildEqualPaymentSchedule(
        decimal principal,
        decimal annualRatePercent,
        int termMonths,
        DateOnly startDate,
        ScheduleOptions options,
        decimal feePerInstallment = 0m)
    {
        if (termMonths <= 0 || principal <= 0) return Array.Empty<Line>();

        // Negative grace is treated as none; when grace fills the whole term, the plain schedule
        // is returned and the balloon is ignored.
        var graceMonths = Math.Max(0, options.GraceMonths);
        var amortMonths = termMonths - graceMonths;
        if (amortMonths <= 0)
        {
            return BuildEqualPaymentSchedule(principal, annualRatePercent, termMonths, startDate, feePerInstallment);
        }

        // Not rounded: a 20% balloon on 10000 leaves about 2000 outstanding through the amortizing
        // phase, repaid in the last installment together with any leftover.
        var balloonAmount = Math.Clamp(options.BalloonPercentAtEnd, 0m, 100m) / 100m * principal;
        var amortizablePrincipal = principal - balloonAmount;
        var monthlyRate = annualRatePercent / 100m / 12m;
        var lines = new List<Line>(termMonths);
        var balance = principal;

        // Grace period: interest-only payments, no principal reduction
        for (var i = 1; i <= graceMonths; i++)
        {
            // Grace interest is on the full principal because nothing has been repaid yet.
            var interest = Math.Round(balance * monthlyRate, 2);
            lines.Add(new Line(i, startDate.AddMonths(i), 0m, interest, feePerInstallment));
        }

        // Amortizing phase on amortizable principal
        var amortPayment = monthlyRate == 0m
            ? Math.Round(amortizablePrincipal / amortMonths, 2)
            : Math.Round(amortizablePrincipal * monthlyRate / (1m - (decimal)Math.Pow((double)(1m + monthlyRate), -amortMonths)), 2);

        for (var i = graceMonths + 1; i <= termMonths; i++)
        {
            var interest = Math.Round(balance * monthlyRate, 2);
            // Interest is charged on the whole balance, but the principal part is sized from the
            // annuity on the portion above the balloon and capped at that portion before rounding.
            var principalPart = i == termMonths
                ? balance
                : Math.Round(Math.Min(amortPayment - Math.Round((balance - balloonAmount) * monthlyRate, 2), balance - balloonAmount), 2);
            // This floor applies when interest on the amortizing portion exceeds the annuity
            // payment or the balance has already reached the balloon.
            if (principalPart < 0m) principalPart = 0m;
            balance = Math.Max(0m, balance - principalPart);
            lines.Add(new Line(i, startDate.AddMonths(i), principalPart, interest, feePerInstallment));
        }

        var sum = lines.Sum(l => l.Principal);
        if (sum != principal && lines.Count > 0)
        {
            var adjust = principal - sum;
            var last = lines[^1];
            lines[^1] = last with { Principal = last.Principal + adjust };
        }

        return lines;
    }
}
