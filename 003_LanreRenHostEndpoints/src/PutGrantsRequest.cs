namespace LanreRen.Host.Endpoints;

/// <summary>
/// A role's full set of grants; a null list means no grants.
/// </summary>
public sealed record PutGrantsRequest(IReadOnlyList<GrantWrite>? Grants);
