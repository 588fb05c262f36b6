namespace LanreRen.Core.Pos;

/// <summary>
/// Point-of-sale order. State follows PosOrderTransitions; the money totals are derived from the
/// lines by PosOrderCalculator.Recalculate.
/// </summary>
public sealed class PosOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// Id the till gave the sale, so a resent order can be recognised.
    /// </summary>
    public string? ClientTxnId { get; set; }
    public string OrderType { get; set; } = PosOrderTypes.Quick;
    public string State { get; set; } = "Draft";
    public Guid? PartyId { get; set; }
    /// <summary>
    /// Warehouse the ingredients are issued from; null means nothing is depleted.
    /// </summary>
    public Guid? WarehouseId { get; set; }
    public string Currency { get; set; } = "EGP";
    public decimal Subtotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal Total { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public List<PosOrderLine> Lines { get; set; } = new();
}
