/*
 * Immutable cash book description for reporting, including currency, account code and opening
 * balance.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportCashBook(
    Guid Id,
    string Code,
    string Name,
    string Kind,
    string Currency,
    string AccountCode,
    decimal OpeningBalance,
    string Status);
