namespace LanreRen.Core.Reporting;

/// <summary>Days Sales Outstanding, rounded to 2 decimals (midpoint away from zero).
/// <c>outstanding</c> is the receivables figure (what customers still owe),
/// <c>creditSales</c> the credit-sales revenue in the window, <c>days</c> the period length.
/// Zero (rather than divide-by-zero) when there is no credit-sales revenue or no period.</summary>
public static class DsoRules
{
    /// <summary>
    /// Example: 20000 owed against 100000 credit sales over 30 days gives 0.2 × 30 = 6.00; negative
    /// outstanding is not guarded.
    /// </summary>
    public static decimal Compute(decimal outstanding, decimal creditSales, int days)
        => creditSales <= 0m || days <= 0 ? 0m : Math.Round(outstanding / creditSales * days, 2, MidpointRounding.AwayFromZero);
}
