namespace LanreRen.Host.Endpoints;

/// <summary>
/// Header of a bank reconciliation; a null member leaves the stored value unchanged.
/// </summary>
public sealed record BankRecWriteRequest(Guid? CashBookId, DateTimeOffset? StatementDate, decimal? StatementBalance, string? Memo);
