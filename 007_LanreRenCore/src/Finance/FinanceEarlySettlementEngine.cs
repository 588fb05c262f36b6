/*
 * Builds an early payoff quote from the contract's outstanding principal, the unpaid interest and
 * fees on the given open installments, and a penalty set as a percentage of principal.
 */
namespace LanreRen.Core.Finance;

public static class FinanceEarlySettlementEngine
{
    public static Quote BuildQuote(
        FinContract contract,
        IReadOnlyList<FinInstallment> openInstallments,
        DateOnly asOf,
        decimal penaltyPercent = 0m)
    {
        var interest = openInstallments.Sum(i => i.InterestDue - i.InterestPaid);
        var fees = openInstallments.Sum(i => i.FeeDue - i.FeePaid);
        var principal = contract.OutstandingPrincipal;
        // A negative percent becomes zero. For example, 10000 principal at 2 gives 200.00.
        // Math.Round uses banker's rounding at two places.
        var penalty = Math.Round(principal * Math.Max(0, penaltyPercent) / 100m, 2);
        var total = principal + interest + fees + penalty;
        return new Quote(principal, interest, fees, penalty, total, asOf);
    }

    public sealed record Quote(
        decimal OutstandingPrincipal,
        decimal AccruedInterest,
        decimal AccruedFees,
        decimal Penalty,
        decimal TotalPayoff,
        DateOnly AsOf);
}
