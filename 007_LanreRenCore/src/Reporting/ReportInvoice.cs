/*
 * Positional record giving one invoice for reporting: its party, dates, totals, currency and
 * lines.
 */
namespace LanreRen.Core.Reporting;

/// <summary>
/// DueDate may be null, and Lines is read-only through this interface.
/// </summary>
public sealed record ReportInvoice(
    Guid Id,
    string Number,
    string Direction,
    string InvoiceType,
    string State,
    Guid PartyId,
    string PartyName,
    DateTimeOffset InvoiceDate,
    DateTimeOffset? DueDate,
    decimal Total,
    decimal TaxAmount,
    decimal Outstanding,
    string Currency,
    IReadOnlyList<ReportInvoiceLine> Lines);
