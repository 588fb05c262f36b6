/*
 * Immutable records describing a ledger maintenance scan with its found issues, and a posted
 * journal with its account lines.
 */
namespace LanreRen.Core.Quality;
/// <summary>
/// Per-severity counts sit beside the total IssueCount and the Issues list as separate values.
/// </summary>
public sealed record LedgerMaintenanceScan(DateTimeOffset ScannedAt, int IssueCount, int Critical, int High, int Medium, int Low, int CoaCount, int PartyCount, int JournalCount, int CashBookCount, IReadOnlyList<LedgerMaintenanceIssue> Issues);
public sealed record LedgerMaintenanceIssue(string Ledger, string Code, string Severity, string EntityId, string EntityCode, string Message, string SuggestedFix, bool AutoFixAvailable);
/// <summary>
/// Debit and Credit are separate decimal amounts per account line.
/// </summary>
public sealed record LedgerJournalLineSnapshot(string AccountCode, decimal Debit, decimal Credit);
public sealed record LedgerJournalSnapshot(Guid Id, string Number, DateTimeOffset PostedAt, Guid CompanyId, IReadOnlyList<LedgerJournalLineSnapshot> Lines);
