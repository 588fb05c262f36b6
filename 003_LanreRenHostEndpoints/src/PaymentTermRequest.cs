namespace LanreRen.Host.Endpoints;

/// <summary>
/// A payment term: days until due from the invoice date.
/// </summary>
public sealed record PaymentTermRequest(string Code, string Name, int DueDays, bool IsDefault, string Status);
