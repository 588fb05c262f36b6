/*
 * Positional record for one posted journal line, its account and its debit and credit amounts.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportJournalLine(
    Guid JournalId,
    string JournalNumber,
    DateTimeOffset PostedAt,
    string Memo,
    string AccountCode,
    decimal Debit,
    decimal Credit);
