/*
 * Immutable record for one account's row in a renumbering simulation: old and new codes, usage
 * counts, a balance hint, status and error.
 */
namespace LanreRen.Core.Masters;

public sealed record AccountRenumberSimulationRow(
    System.Guid AccountId,
    string OldCode,
    string OldLocalCode,
    string OldName,
    string NewCode,
    string NewLocalCode,
    string Reason,
    int JournalLineCount,
    int DocumentReferenceCount,
    decimal BalanceHint,
    string Status,
    string Error);
