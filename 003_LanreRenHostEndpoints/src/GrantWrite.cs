namespace LanreRen.Host.Endpoints;

/// <summary>
/// One doc-type/action grant of a role; Deny turns it into a refusal.
/// </summary>
public sealed record GrantWrite(string DocType, string Action, bool Deny);
