/*
 * Models an outbound wholesale order for one party and an optional warehouse. It is tied to a
 * source document, of type "trading.sale" by default, and optionally to a sales invoice, with one
 * line per product. The dashboard recognises the States "Draft", "Reserved", "Picking", "Packed",
 * "Closed" and "Cancelled", and compares each line's reserved quantity with its ordered quantity.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>Distribution fulfillment (outbound wholesale / sales invoice).</summary>
public sealed class WholesaleFulfillmentOrder : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid? WarehouseId { get; set; }
    public string SourceDocumentType { get; set; } = "trading.sale";
    public Guid? SourceDocumentId { get; set; }
    public Guid? SalesInvoiceId { get; set; }
    public string State { get; set; } = "Draft";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    public List<WholesaleFulfillmentLine> Lines { get; set; } = [];
}

public sealed class WholesaleFulfillmentLine
{
    public Guid Id { get; set; }
    public Guid FulfillmentId { get; set; }
    public Guid ProductId { get; set; }
    /// <summary>
    /// Six separate quantities, one for each stage from ordered to delivered, all in the line's
    /// Unit, which defaults to "PCS".
    /// </summary>
    public decimal OrderedQuantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal PickedQuantity { get; set; }
    public decimal PackedQuantity { get; set; }
    public decimal IssuedQuantity { get; set; }
    public decimal DeliveredQuantity { get; set; }
    public string Unit { get; set; } = "PCS";
}
