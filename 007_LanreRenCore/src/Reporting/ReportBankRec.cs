/*
 * Immutable bank reconciliation summary for reports: cash book, statement figures, state and
 * matched and open line counts.
 */
namespace LanreRen.Core.Reporting;

public sealed record ReportBankRec(
    Guid Id,
    Guid CashBookId,
    string CashBookCode,
    string CashBookName,
    string Number,
    DateTimeOffset StatementDate,
    decimal StatementBalance,
    string State,
    int MatchedLines,
    int OpenLines);
