namespace LanreRen.Host.Endpoints;

/// <summary>
/// One statement line; a missing date takes the statement date.
/// </summary>
public sealed record BankRecLineRequest(DateTimeOffset? LineDate, decimal Amount, string? Memo);
