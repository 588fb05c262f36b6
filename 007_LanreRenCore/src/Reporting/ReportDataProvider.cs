namespace LanreRen.Core.Reporting;

/// <summary>A payment in the report window.</summary>
public sealed record ReportPayment(Guid Id, string? Number, string Direction, string State, Guid PartyId, decimal Amount, string Currency, DateTimeOffset PaidAt);

/// <summary>Everything a report computes over for one workspace — plain, pre-fetched lines.
/// Accounts and Payments default to <c>null</c>.</summary>
public sealed record ReportSnapshot(IReadOnlyList<ReportInvoice> Invoices, IReadOnlyList<ReportJournalLine> Journals, IReadOnlyList<ReportStockLine> Stock, IReadOnlyList<ReportAccount>? Accounts = null, IReadOnlyList<ReportPayment>? Payments = null);
