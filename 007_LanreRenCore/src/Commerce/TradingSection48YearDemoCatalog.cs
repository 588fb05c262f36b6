/*
 * Fixes the ordered list of section 48 screens for the trading activity, each with a stable key,
 * an ISO loop date and an English title. The list sits alongside the activity code and the
 * expected screen count.
 */
namespace LanreRen.Core.Commerce;

/// <summary>Section 48 evergreen catalog for the trading activity shell.</summary>
public static class TradingSection48YearDemoCatalog
{
    public const string ActivityCode = "trading";

    /// <summary>
    /// Matches the nineteen entries in Screens, but it is not derived from the list, so adding or
    /// removing a screen means updating both.
    /// </summary>
    public const int ScreenCount = 19;

    /// <summary>
    /// Entries follow the trading workflow from customer setup through fulfilment, purchasing and
    /// returns to policies. Their ISO loop dates rise in list order within one year, so sorting by
    /// date keeps this order.
    /// </summary>
    public static IReadOnlyList<TradingSection48Screen> Screens { get; } =
    [
        new("customer_account_sites", "2026-01-04", "Customer account and sites"),
        new("credit_limit_hold_release", "2026-01-05", "Credit limit, exposure, hold, release"),
        new("price_lists", "2026-02-06", "Price list, customer price, quantity break, contract, promotion"),
        new("quotation", "2026-02-07", "Quotation"),
        new("sales_order", "2026-03-08", "Sales order"),
        new("availability_allocation", "2026-04-09", "Availability and allocation"),
        new("pick_pack", "2026-04-10", "Pick / pack"),
        new("delivery_pod", "2026-05-11", "Delivery and proof of delivery"),
        new("sales_invoice", "2026-06-12", "Sales invoice"),
        new("customer_payment_statement", "2026-06-13", "Customer payment and statement"),
        new("demand_purchase_order", "2026-07-14", "Demand and purchase order"),
        new("goods_receipt", "2026-07-15", "Goods receipt"),
        new("supplier_invoice_payment", "2026-08-16", "Supplier invoice and payment"),
        new("customer_return_credit_note", "2026-09-17", "Customer return and credit note"),
        new("supplier_return", "2026-09-18", "Supplier return"),
        new("warehouse_exceptions", "2026-10-19", "Warehouse work and exceptions"),
        new("distribution_trip", "2026-11-20", "Distribution route / trip"),
        new("analytics", "2026-11-21", "Margin, backlog, credit, and fulfillment analytics"),
        new("wholesale_policies", "2026-12-22", "Wholesale policies")
    ];
}
