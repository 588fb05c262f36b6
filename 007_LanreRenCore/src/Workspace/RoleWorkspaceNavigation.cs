/*
 * Decides which workspace menus a user sees and which menu and desk they land on, using role menu
 * entitlements and the activity's menu list. When the activity defines a role desk, the generic
 * menus sales, purchasing, inventory and pos are swapped for the matching desks role_billing,
 * role_procurement, role_stores and role_counter. Entitlement checks accept either form, so
 * holding one grants the other. ApplyRoleWorkspaceMenus rewrites the filtered list,
 * ResolvePrimaryMenu picks a landing menu from the role codes, and ResolvePrimaryDesk maps that
 * menu to a default desk.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Security;

namespace LanreRen.Core.Workspace;

/// <summary>
/// Maps permission menus into role workspace menus and desks.
/// </summary>
public static class RoleWorkspaceNavigation
{
    /// <summary>True if the role profile entitles this standard industry menu (or product role menu).</summary>
    public static bool MenuEntitledForRoles(
        string activityMenu,
        IReadOnlyCollection<string> roleAllowedMenus,
        IReadOnlyList<string> activityMenus)
    {
        // A "*" wildcard or a direct, case-insensitive match entitles the menu immediately.
        if (roleAllowedMenus.Contains("*", StringComparer.OrdinalIgnoreCase)
            || roleAllowedMenus.Contains(activityMenu, StringComparer.OrdinalIgnoreCase))
            return true;

        var activity = activityMenus.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The menu id is lower-cased so desk ids match in any casing. Role desks are entitled
        // through their generic counterpart: role_billing by "sales", role_reception by "home" or
        // "sales", and role_manager by any admin-style menu. Any unmatched id returns false.
        return activityMenu.ToLowerInvariant() switch
        {
            "role_billing" => roleAllowedMenus.Contains("sales", StringComparer.OrdinalIgnoreCase),
            "role_procurement" => roleAllowedMenus.Contains("purchasing", StringComparer.OrdinalIgnoreCase),
            "role_stores" => roleAllowedMenus.Contains("inventory", StringComparer.OrdinalIgnoreCase),
            "role_counter" => roleAllowedMenus.Contains("pos", StringComparer.OrdinalIgnoreCase),
            "role_reception" => roleAllowedMenus.Contains("home", StringComparer.OrdinalIgnoreCase)
                || roleAllowedMenus.Contains("sales", StringComparer.OrdinalIgnoreCase),
            "role_manager" => roleAllowedMenus.Contains("activity.manager", StringComparer.OrdinalIgnoreCase)
                || roleAllowedMenus.Contains("administrator", StringComparer.OrdinalIgnoreCase)
                || roleAllowedMenus.Contains("admin", StringComparer.OrdinalIgnoreCase),
            "sales" when activity.Contains("role_billing", StringComparer.OrdinalIgnoreCase)
                => roleAllowedMenus.Contains("sales", StringComparer.OrdinalIgnoreCase),
            "purchasing" when activity.Contains("role_procurement", StringComparer.OrdinalIgnoreCase)
                => roleAllowedMenus.Contains("purchasing", StringComparer.OrdinalIgnoreCase),
            "inventory" when activity.Contains("role_stores", StringComparer.OrdinalIgnoreCase)
                => roleAllowedMenus.Contains("inventory", StringComparer.OrdinalIgnoreCase),
            "pos" when activity.Contains("role_counter", StringComparer.OrdinalIgnoreCase)
                => roleAllowedMenus.Contains("pos", StringComparer.OrdinalIgnoreCase),
            _ => false,
        };
    }

    /// <summary>Prefer product role menus on top of the canonical activity ribbon.</summary>
    public static IReadOnlyList<string> ApplyRoleWorkspaceMenus(
        IReadOnlyList<string> roleFilteredMenus,
        IReadOnlyList<string> activityMenus,
        IEnumerable<string> roleCodes)
    {
        // Roles whose catalog menus include "*" keep their list unchanged.
        if (StandardRoleCatalog.MenusFor(roleCodes).Contains("*", StringComparer.OrdinalIgnoreCase))
            return roleFilteredMenus;

        var activity = activityMenus.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The list is reshaped only when the activity defines the reception or billing desk.
        var hasRoleWorkspaces = activity.Any(m =>
            m.Equals("role_reception", StringComparison.OrdinalIgnoreCase)
            || m.Equals("role_billing", StringComparison.OrdinalIgnoreCase));
        if (!hasRoleWorkspaces)
            return roleFilteredMenus;

        var ordered = new List<string>();
        // Each generic menu is replaced in place by its desk, so the original ribbon order is
        // kept.
        foreach (var menu in roleFilteredMenus)
            ordered.Add(MapGenericToRoleDesk(menu, activity));

        // Entitlements narrowed generis (mis. salesperson hanya ⚡sales) sebelum pemetaan workspace —
        // injeksi manual supaya meja peran tetap menjadi titik aktif dan persisten.
        if (activity.Contains("role_reception", StringComparer.OrdinalIgnoreCase)
            && ordered.Any(m => m.StartsWith("role_", StringComparison.OrdinalIgnoreCase))
            && !ordered.Contains("role_reception", StringComparer.OrdinalIgnoreCase))
        {
            // role_reception goes right after "home", or first if "home" is absent. For example,
            // ["home","role_billing"] becomes ["home","role_reception","role_billing"].
            var homeIdx = ordered.FindIndex(m => m.Equals("home", StringComparison.OrdinalIgnoreCase));
            var insertAt = homeIdx >= 0 ? homeIdx + 1 : 0;
            ordered.Insert(insertAt, "role_reception");
        }

        // Removes duplicates created by mapping, such as "sales" and "role_billing" both becoming
        // role_billing, keeping the first occurrence.
        return ordered.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>One default root per role — no duplicate home/sales/purchasing/…</summary>
    public static string? ResolvePrimaryMenu(
        IReadOnlyList<string> menus,
        IEnumerable<string> roleCodes)
    {
        var set = menus.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (set.Count == 0)
            return null;

        // Role codes are tried in the order given, and the first role with a present candidate
        // wins. For example, a sales.clerk with menus {pos, sales} lands on "pos" because neither
        // role_counter nor role_billing is present.
        foreach (var raw in roleCodes)
        {
            // Resolves the role through the catalog when it is known, otherwise uses the raw code;
            // the switch below compares codes with exact casing.
            var code = StandardRoleCatalog.Find(raw)?.Code ?? raw;
            string? pick = code switch
            {
                "sales.clerk" or "sales.manager" => FirstPresent(set, "role_counter", "role_billing", "pos", "sales"),
                "purchasing.clerk" or "purchasing.manager" => FirstPresent(set, "role_procurement", "purchasing"),
                "warehouse.clerk" => FirstPresent(set, "role_stores", "inventory"),
                "finance.accountant" or "finance.controller" or "finance.coa.rollback"
                    => FirstPresent(set, "finance", "reports"),
                "legal.accountant" or "auditor" => FirstPresent(set, "legal_audit", "reports", "finance"),
                "health.doctor" or "health.reception" or "health.pharmacy" or "health.nurse"
                or "health.laboratory" or "health.manager" => FirstPresent(set, "health", "home", "reports"),
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(pick))
                return pick;
        }

        // The fallback order is home, then file, then the first menu that is not file, tools or
        // help; the result is null when only those utility menus exist.
        return FirstPresent(set, "home", "file") ?? menus.FirstOrDefault(m => !IsShellUtility(m));
    }

    public static string? ResolvePrimaryDesk(string? menuId)
    {
        if (string.IsNullOrWhiteSpace(menuId))
            return null;
        // Generic ids match only with exact casing, while role desk ids match in any casing;
        // everything else, including "Sales", maps to "dash".
        return menuId switch
        {
            "sales" => "invoices",
            "purchasing" => "orders",
            "inventory" => "balances",
            "pos" => "pos",
            "finance" => "inbox",
            "reports" => "summary",
            "legal_audit" => "audit-trail",
            "health" => "health",
            _ when menuId.Equals("role_reception", StringComparison.OrdinalIgnoreCase) => "customers",
            _ when menuId.Equals("role_billing", StringComparison.OrdinalIgnoreCase) => "invoices",
            _ when menuId.Equals("role_procurement", StringComparison.OrdinalIgnoreCase) => "orders",
            _ when menuId.Equals("role_stores", StringComparison.OrdinalIgnoreCase) => "balances",
            _ when menuId.Equals("role_counter", StringComparison.OrdinalIgnoreCase) => "pos",
            _ when menuId.Equals("role_manager", StringComparison.OrdinalIgnoreCase) => "dash",
            _ => "dash",
        };
    }

    /// <summary>Allow legacy ribbon clicks when the new role workspace covers the work.</summary>
    public static bool NavigationItemAllowed(
        NavigationItem item,
        IReadOnlyCollection<string> allowedMenus,
        IReadOnlyList<string> activityMenus)
    {
        if (allowedMenus.Contains(item.MenuId, StringComparer.OrdinalIgnoreCase))
            return true;

        var activity = activityMenus.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Holding a role desk allows clicks on the generic ribbon menu it replaces.
        if (allowedMenus.Contains("role_billing", StringComparer.OrdinalIgnoreCase)
            && item.MenuId.Equals("sales", StringComparison.OrdinalIgnoreCase))
            return true;
        if (allowedMenus.Contains("role_procurement", StringComparer.OrdinalIgnoreCase)
            && item.MenuId.Equals("purchasing", StringComparison.OrdinalIgnoreCase))
            return true;
        if (allowedMenus.Contains("role_stores", StringComparer.OrdinalIgnoreCase)
            && item.MenuId.Equals("inventory", StringComparison.OrdinalIgnoreCase))
            return true;
        if (allowedMenus.Contains("role_counter", StringComparer.OrdinalIgnoreCase)
            && item.MenuId.Equals("pos", StringComparison.OrdinalIgnoreCase))
            return true;
        // As a last resort, the shared entitlement check receives the allowed and activity menus
        // combined and deduplicated.
        return OperationalShellApiEntitlements.EntitlesCommercialMenu(
            allowedMenus.Concat(activity).Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            item.MenuId);
    }

    /// <summary>
    /// Returns the desk only when the activity defines it; otherwise the menu passes through
    /// unchanged.
    /// </summary>
    private static string MapGenericToRoleDesk(string menu, HashSet<string> activity)
    {
        if (menu.Equals("sales", StringComparison.OrdinalIgnoreCase)
            && activity.Contains("role_billing", StringComparer.OrdinalIgnoreCase))
            return "role_billing";
        if (menu.Equals("purchasing", StringComparison.OrdinalIgnoreCase)
            && activity.Contains("role_procurement", StringComparer.OrdinalIgnoreCase))
            return "role_procurement";
        if (menu.Equals("inventory", StringComparison.OrdinalIgnoreCase)
            && activity.Contains("role_stores", StringComparer.OrdinalIgnoreCase))
            return "role_stores";
        if (menu.Equals("pos", StringComparison.OrdinalIgnoreCase)
            && activity.Contains("role_counter", StringComparer.OrdinalIgnoreCase))
            return "role_counter";
        return menu;
    }

    /// <summary>
    /// Returns the first id present, in priority order, using the set's case-insensitive comparer,
    /// or null if none is present.
    /// </summary>
    private static string? FirstPresent(HashSet<string> set, params string[] ids)
    {
        foreach (var id in ids)
        {
            if (set.Contains(id))
                return id;
        }

        return null;
    }

    /// <summary>
    /// Identifies utility menus that ResolvePrimaryMenu skips when falling back to the first
    /// available menu.
    /// </summary>
    private static bool IsShellUtility(string menuId)
        => menuId.Equals("file", StringComparison.OrdinalIgnoreCase)
            || menuId.Equals("tools", StringComparison.OrdinalIgnoreCase)
            || menuId.Equals("help", StringComparison.OrdinalIgnoreCase);
}
