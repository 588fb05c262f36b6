/*
 * Packs seven commerce dashboard figures into an immutable record.
 */
namespace LanreRen.Core.Commerce;

public static class DistributionDashboardEngine
{
    public sealed record CommerceKpis(
        int SalesInvoiceCount,
        int PurchaseInvoiceCount,
        decimal SalesTotal,
        decimal PurchaseTotal,
        int ProductCount,
        int WarehouseCount,
        decimal StockValueEstimate);

    /// <summary>
    /// Copies its arguments through unchanged, with no validation or calculation. salesTotal and
    /// purchaseTotal are both decimals, so swapping them at a call site still compiles.
    /// </summary>
    public static CommerceKpis Build(
        int salesCount,
        int purchaseCount,
        decimal salesTotal,
        decimal purchaseTotal,
        int products,
        int warehouses,
        decimal stockValue)
        => new(salesCount, purchaseCount, salesTotal, purchaseTotal, products, warehouses, stockValue);
}
