namespace LanreRen.Core.Reporting;

/// <summary>A report-relevant invoice: dated and party-tagged, plus the monetary amount.</summary>
public sealed record ReportInvoice(
    Guid Id, string? Number, string Direction, string State,
    Guid PartyId, decimal? Total, string? Currency, string? Stream,
    DateTimeOffset? InvoiceDate, DateTimeOffset? DueDate);

/// <summary>One debit/credit leg of a journal entry.</summary>
public sealed record ReportJournalLine(Guid EntryId, DateTime? Date, Guid AccountId, decimal Debit, decimal Credit);

/// <summary>One stock movement (the MovementKind is the movement kind name).</summary>
public sealed record ReportStockLine(Guid MovementId, DateTimeOffset? Date, Guid ItemId, Guid WarehouseId, string MovementKind, decimal Quantity, decimal UnitCost);

/// <summary>An account from the workspace's chart of accounts.</summary>
public sealed record ReportAccount(Guid Id, string Name, string Kind);

/// <summary>A payment in the report window.</summary>
public sealed record ReportPayment(Guid Id, string? Number, string Direction, string State, Guid PartyId, decimal Amount, string Currency, DateTimeOffset PaidAt);

/// <summary>Everything a report computes over for one workspace — plain, pre-fetched lines.
/// Accounts and Payments default to <c>null</c>.</summary>
public sealed record ReportSnapshot(IReadOnlyList<ReportInvoice> Invoices, IReadOnlyList<ReportJournalLine> Journals, IReadOnlyList<ReportStockLine> Stock, IReadOnlyList<ReportAccount>? Accounts = null, IReadOnlyList<ReportPayment>? Payments = null);
