/*
 * Holds a commercial delivery document and its lines as plain mutable properties, with no
 * behaviour of their own.
 */
namespace LanreRen.Core.Commercial;

public sealed class CommercialDelivery
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Direction { get; set; } = CommercialDirection.Sales;
    /// <summary>
    /// A new delivery starts in the Draft state taken from the receivables document states.
    /// </summary>
    public string State { get; set; } = AR.ARDocumentStates.Draft;
    public Guid PartyId { get; set; }
    public Guid? SourceOrderId { get; set; }
    public Guid? ConvertedInvoiceId { get; set; }
    public Guid? WarehouseId { get; set; }
    /// <summary>
    /// Defaults to true, so a delivery built without setting it counts as affecting stock.
    /// </summary>
    public bool UpdateStock { get; set; } = true;
    public DateTimeOffset DeliveryDate { get; set; }
    public string Currency { get; set; } = "EGP";
    public string? Notes { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal Total { get; set; }
    public List<CommercialDeliveryLine> Lines { get; set; } = new();
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

public sealed class CommercialDeliveryLine
{
    public Guid Id { get; set; }
    public Guid DeliveryId { get; set; }
    /// <summary>
    /// Position of the line within its delivery; the line links back to its header through
    /// DeliveryId.
    /// </summary>
    public int LineNo { get; set; }
    public Guid ProductId { get; set; }
    public string? Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal LineAmount { get; set; }
    public decimal TaxAmount { get; set; }
}
