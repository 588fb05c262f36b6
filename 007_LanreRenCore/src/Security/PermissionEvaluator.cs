namespace LanreRen.Core.Security;

/// <summary>
/// Decides a request (document type, action) against a set of grants. Stateless; one instance
/// serves every request.
/// </summary>
public sealed class PermissionEvaluator
{
    public const string Wildcard = "*";

    /// <summary>
    /// Any matching deny refuses the request; otherwise one matching allow grants it, and no match
    /// refuses it. An allow matches when its document type and action are "*" or equal to the
    /// request (ignoring case). A deny matches the same way, and also when the request itself asks
    /// for "*": a request for everything is refused as soon as anything is denied.
    /// </summary>
    public bool Authorize(IEnumerable<PermissionGrant> grants, string docType, string action)
    {
        var allowed = false;
        foreach (var grant in grants)
        {
            if (grant.Deny)
            {
                if (DenyMatches(grant.DocType, docType) && DenyMatches(grant.Action, action))
                    return false;
            }
            else if (AllowMatches(grant.DocType, docType) && AllowMatches(grant.Action, action))
            {
                allowed = true;
            }
        }

        return allowed;
    }

    private static bool AllowMatches(string? granted, string requested) =>
        string.Equals(granted?.Trim(), Wildcard, StringComparison.Ordinal)
        || string.Equals(granted?.Trim(), requested?.Trim(), StringComparison.OrdinalIgnoreCase);

    private static bool DenyMatches(string? denied, string requested) =>
        AllowMatches(denied, requested)
        || string.Equals(requested?.Trim(), Wildcard, StringComparison.Ordinal);
}
