namespace LanreRen.Host.Endpoints;

/// <summary>
/// The posted payment a statement line is matched to.
/// </summary>
public sealed record BankRecMatchRequest(Guid PaymentId);
