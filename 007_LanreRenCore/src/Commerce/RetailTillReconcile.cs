/*
 * Builds the cash row of a till count. Variance is counted minus expected and stays null until a
 * count exists; for example, 480 counted against 500 expected gives -20.
 */
namespace LanreRen.Core.Commerce;

public sealed record RetailTillLine(
    string Id,
    string TenderLabel,
    decimal Expected,
    decimal? Counted,
    decimal? Variance);

public static class RetailTillReconcile
{
    public static RetailTillLine BuildCashLine(decimal expectedCash, decimal? countedCash) =>
        new(
            "cash",
            "Cash / نقد",
            expectedCash,
            countedCash,
            countedCash is null ? null : countedCash.Value - expectedCash);
}
