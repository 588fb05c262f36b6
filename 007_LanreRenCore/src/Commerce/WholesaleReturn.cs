/*
 * Captures a customer return of products against an optional source invoice or fulfillment, with a
 * quantity and disposition per line. It records whether a credit note was issued and which invoice
 * holds it. The dashboard treats a return as open until its State is "Settled", "Cancelled" or
 * "Rejected".
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

public sealed class WholesaleReturnRequest : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid PartyId { get; set; }
    public Guid? SourceInvoiceId { get; set; }
    public Guid? SourceFulfillmentId { get; set; }
    public string Reason { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    public bool CreditNoteIssued { get; set; }
    public Guid? CreditNoteInvoiceId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? SettledAt { get; set; }
    public List<WholesaleReturnLine> Lines { get; set; } = [];
}

public sealed class WholesaleReturnLine
{
    public Guid Id { get; set; }
    public Guid ReturnId { get; set; }
    public Guid ProductId { get; set; }
    /// <summary>
    /// Optional link to the invoice line that the returned quantity came from.
    /// </summary>
    public Guid? SourceInvoiceLineId { get; set; }
    public decimal Quantity { get; set; }
    public string Disposition { get; set; } = string.Empty;
}
