using LanreRen.Core.Workspace;

namespace LanreRen.Core.Security;

/// <summary>
/// The shell's top-level menus and how a user's menu list is derived from the activity profile,
/// the user's roles and the saved sidebar settings.
/// </summary>
public static class ShellNavigation
{
    /// <summary>Every standard menu id, in default sidebar order.</summary>
    public static IReadOnlyList<string> AllMenus { get; } =
        ["file", "home", "sales", "purchasing", "inventory", "finance", "projects", "reports", "admin", "tools", "help"];

    /// <summary>
    /// Keeps the profile menus the roles are entitled to (a "*" role keeps all), drops the hidden
    /// ones, then puts the ids named in <paramref name="menuOrder"/> first in that order; the rest
    /// keep the profile order. Null settings leave the list as entitled.
    /// </summary>
    public static IReadOnlyList<string> ResolveMenus(
        IReadOnlyList<string> profileMenus,
        IEnumerable<string> roleCodes,
        IEnumerable<string>? menuOrder,
        IEnumerable<string>? hiddenMenus)
    {
        var allowed = StandardRoleCatalog.MenusFor(roleCodes);
        var hidden = new HashSet<string>(hiddenMenus ?? [], StringComparer.OrdinalIgnoreCase);
        var entitled = profileMenus
            .Where(m => RoleWorkspaceNavigation.MenuEntitledForRoles(m, allowed, profileMenus))
            .Where(m => !hidden.Contains(m))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (menuOrder is null)
            return entitled;

        var ordered = new List<string>();
        foreach (var id in menuOrder)
        {
            var match = entitled.FirstOrDefault(m => string.Equals(m, id, StringComparison.OrdinalIgnoreCase));
            if (match is not null && !ordered.Contains(match))
                ordered.Add(match);
        }
        ordered.AddRange(entitled.Where(m => !ordered.Contains(m)));
        return ordered;
    }
}
