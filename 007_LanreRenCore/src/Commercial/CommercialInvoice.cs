/*
 * Holds a commercial invoice as a mutable record: source links, party and address snapshots,
 * currency and charges, stored totals, progress-certificate amounts and three child collections.
 * Nothing here computes or checks a value. Subtotal, TaxAmount, Total and the other amounts keep
 * whatever the caller assigns, so the caller must keep them in step with Lines.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commercial;

public sealed class CommercialInvoice : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PartyId { get; set; }
    public Guid? PayerPartyId { get; set; }
    public Guid? SourceOrderId { get; set; }
    public Guid? SourceDeliveryId { get; set; }
    public Guid? SourceQuotationId { get; set; }
    public Guid? WarehouseId { get; set; }
    /// <summary>
    /// Direction is free text, not an enum. The document's stock helpers treat only "Purchase" (in
    /// any case) as inbound, and every other value as a sale.
    /// </summary>
    public string Direction { get; set; } = "Sales";
    public string InvoiceType { get; set; } = "Standard";
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// State starts as "Draft". This class enforces no transitions, so any string can be assigned.
    /// </summary>
    public string State { get; set; } = "Draft";
    public DateTimeOffset InvoiceDate { get; set; }
    public DateTimeOffset? DueDate { get; set; }
    public DateTimeOffset? DeliveryDate { get; set; }
    public string? CustomerPo { get; set; }
    public string? ExternalReference { get; set; }
    public string? PaymentTerms { get; set; }
    public string? PaymentMethod { get; set; }
    public string? SalesPerson { get; set; }
    public string? SalesOffice { get; set; }
    public string? PriceList { get; set; }
    public string? Incoterms { get; set; }
    public string? BillToName { get; set; }
    public string? BillToTaxId { get; set; }
    public string? BillToAddress { get; set; }
    public string? BillToEmail { get; set; }
    public string? ShipToName { get; set; }
    public string? ShipToAddress { get; set; }
    public string? ContactName { get; set; }
    public string? ContactPhone { get; set; }
    /// <summary>
    /// Currency defaults to EGP with an ExchangeRate of 1. Changing Currency does not touch
    /// ExchangeRate, so a foreign-currency invoice keeps a rate of 1 unless the rate is set as
    /// well.
    /// </summary>
    public string Currency { get; set; } = "EGP";
    public decimal ExchangeRate { get; set; } = 1m;
    /// <summary>
    /// HeaderDiscountPercent and DiscountAmount are stored separately. No rule here derives one
    /// from the other.
    /// </summary>
    public decimal HeaderDiscountPercent { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal FreightAmount { get; set; }
    public decimal OtherCharges { get; set; }
    public string? Notes { get; set; }
    public string? InternalNotes { get; set; }
    public string? Territory { get; set; }
    public string? CostCenter { get; set; }
    public string? Project { get; set; }
    public decimal Subtotal { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal Total { get; set; }
    public decimal PaidAmount { get; set; }
    /// <summary>
    /// OutstandingAmount is not derived from Total minus PaidAmount. For example, with Total 1000
    /// and PaidAmount 400 it stays 0 until 600 is assigned.
    /// </summary>
    public decimal OutstandingAmount { get; set; }
    public decimal RoundedTotal { get; set; }
    public string? InWords { get; set; }
    public string? DebitTo { get; set; }
    /// <summary>
    /// UpdateStock defaults to true, so a new invoice is flagged for stock movement unless it is
    /// cleared.
    /// </summary>
    public bool UpdateStock { get; set; } = true;
    public Guid? JournalEntryId { get; set; }
    public Guid? EInvoiceId { get; set; }
    public string? ActivityCode { get; set; }
    /// <summary>
    /// Progress certificate (IPC) billed by this invoice; the amounts are copied from the
    /// certificate preview by ConstructionOps.
    /// </summary>
    public Guid? CertificateId { get; set; }
    public string? CertificateNumber { get; set; }
    public string? CertificateType { get; set; }
    public decimal WorkCertified { get; set; }
    public decimal CumulativeWorkCertified { get; set; }
    public decimal RetentionWithheld { get; set; }
    public decimal RetentionReleased { get; set; }
    public decimal AdvanceRecovered { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    /// <summary>
    /// The collections start empty, so a new instance can be iterated safely. The setters still
    /// accept a replacement list, including null.
    /// </summary>
    public System.Collections.Generic.List<CommercialInvoiceLine> Lines { get; set; } = new();
    public System.Collections.Generic.List<CommercialInvoiceTaxCharge> TaxCharges { get; set; } = new();
    public System.Collections.Generic.List<CommercialInvoicePaymentSchedule> PaymentSchedules { get; set; } = new();
}
