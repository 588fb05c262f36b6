namespace LanreRen.Host.Endpoints;

/// <summary>
/// One field's access mode for a role.
/// </summary>
public sealed record FieldPolicyWrite(string DocType, string Field, string Mode);
