/*
 * Immutable records that describe reports (definitions with their columns and filters), the
 * optional criteria for a report query, and the figures of one invoice line.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportColumn(string Id, string LabelKey, string Kind);

public sealed record ReportFilter(string Id, string LabelKey, string Kind);

public sealed record ReportDefinition(
    string Id,
    string ScreenId,
    string NameKey,
    IReadOnlyList<ReportColumn> Columns,
    IReadOnlyList<string> Filters);

/// <summary>
/// Every criterion defaults to null, so a caller sets only the ones it needs.
/// </summary>
public sealed record ReportQuery(
    DateTimeOffset? From = null,
    DateTimeOffset? To = null,
    DateTimeOffset? AsOn = null,
    Guid? PartyId = null,
    string? Account = null,
    string? State = null,
    string? Direction = null);

public sealed record ReportInvoiceLine(
    Guid ProductId,
    string Description,
    decimal Quantity,
    decimal LineAmount,
    decimal TaxAmount);
