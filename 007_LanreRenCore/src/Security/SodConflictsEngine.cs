using LanreRen.Core.Identity;

namespace LanreRen.Core.Security;

/// <summary>SOD conflict detection pure function so the admin endpoint stays thin.</summary>
public static class SodConflictsEngine
{
    public sealed record ConflictHit(string Left, string Right, string ReasonAr);

    public sealed record UserConflictRow(Guid UserId, string Email, IReadOnlyList<ConflictHit> Conflicts);

    /// <summary>Given per-user role names, returns every pair that triggers any standard SOD rule.</summary>
    public static IReadOnlyList<UserConflictRow> Build(
        IEnumerable<(Guid UserId, string Email, IReadOnlyList<string> Roles)> users)
    {
        var rows = new List<UserConflictRow>();
        foreach (var user in users)
        {
            var conflicts = StandardRoleCatalog.Conflicts(user.Roles);
            if (conflicts.Count == 0)
                continue;
            rows.Add(new UserConflictRow(
                user.UserId,
                user.Email,
                [.. conflicts.Select(h => new ConflictHit(h.Left, h.Right, h.Reason))]));
        }
        // Ordering makes output stable across calls regardless of input order.
        return [.. rows.OrderBy(r => r.Email, StringComparer.OrdinalIgnoreCase)];
    }
}
