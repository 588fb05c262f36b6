namespace LanreRen.Host.Endpoints;

/// <summary>
/// A role's full field-policy grid; a null list clears it.
/// </summary>
public sealed record PutFieldPoliciesRequest(IReadOnlyList<FieldPolicyWrite>? Policies);
