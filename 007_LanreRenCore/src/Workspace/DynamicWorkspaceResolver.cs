/*
 * Builds the workspace a user sees: menus, quick actions, widgets, a layout mode, and a primary
 * menu and desk. The inputs are an activity profile and the user's role codes. Resolve checks
 * three branches in order: legal accountant mode, then manager or administrator roles, then a
 * default department workspace. Each branch passes its menus through
 * RoleWorkspaceNavigation.ApplyRoleWorkspaceMenus, picks the primary menu from that result, and
 * derives the primary desk from the primary menu. The manager branch puts extra actions and
 * widgets ahead of the default builders' output. Only the default branch trims quick actions
 * against its final menus.
 */
using System.Linq;
using LanreRen.Core.Activity;
using LanreRen.Core.Commerce;
using LanreRen.Core.Security;

namespace LanreRen.Core.Workspace;

public static class DynamicWorkspaceResolver
{
    /// <summary>
    /// Before branching, a blank operating code falls back to profile.Code, and any other value is
    /// trimmed, so "  retail " becomes "retail". Blank role codes are dropped, and duplicates that
    /// differ only in case are merged, so ["Admin", "admin", ""] becomes ["Admin"].
    /// </summary>
    public static WorkspaceResolveResult Resolve(
        ActivityProfile profile,
        IEnumerable<string> roleCodes,
        string operatingActivityCode,
        bool legalAccountantMode)
    {
        var effectiveCode = string.IsNullOrWhiteSpace(operatingActivityCode)
            ? profile.Code
            : operatingActivityCode.Trim();
        var roles = roleCodes.Where(r => !string.IsNullOrWhiteSpace(r)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        List<string> menus;
        IReadOnlyList<WorkspaceQuickAction> quickActions;
        IReadOnlyList<WorkspaceWidget> widgets;
        string layout;

        // In legal mode the starting menus are a fixed list, whatever the profile holds;
        // profile.Menus is still passed to the role menu step.
        if (legalAccountantMode)
            menus = ["file", "home", "finance", "reports", "legal_audit", "tools", "help"];
        else
            menus = profile.Menus.ToList();

        if (legalAccountantMode)
        {
            var legalMenus = RoleWorkspaceNavigation.ApplyRoleWorkspaceMenus(menus, profile.Menus, roles);
            var legalPrimary = RoleWorkspaceNavigation.ResolvePrimaryMenu(legalMenus, roles);
            return new WorkspaceResolveResult(
                effectiveCode,
                profile.NameAr,
                profile.NameEn,
                legalMenus,
                roles,
                LegalQuickActions(),
                LegalWidgets(),
                LayoutMode: "legal_accountant",
                LegalAccountantMode: true,
                PrimaryMenu: legalPrimary,
                PrimaryDesk: RoleWorkspaceNavigation.ResolvePrimaryDesk(legalPrimary));
        }

        // Legal mode is tested first, so it wins even when the roles also include a manager or
        // administrator. Managers start from every profile menu, with no ShellNavigation
        // filtering.
        if (StandardRoleCatalog.IsActivityManager(roles) || StandardRoleCatalog.IsAdministrator(roles))
        {
            var managerMenus = RoleWorkspaceNavigation.ApplyRoleWorkspaceMenus(profile.Menus.ToList(), profile.Menus, roles);
            var primaryMenu = RoleWorkspaceNavigation.ResolvePrimaryMenu(managerMenus, roles);
            return new WorkspaceResolveResult(
                effectiveCode,
                profile.NameAr,
                profile.NameEn,
                managerMenus,
                roles,
                BuildManagerQuickActions(profile),
                BuildManagerWidgets(profile),
                LayoutMode: "activity_manager",
                LegalAccountantMode: false,
                PrimaryMenu: primaryMenu,
                PrimaryDesk: RoleWorkspaceNavigation.ResolvePrimaryDesk(primaryMenu));
        }

        quickActions = BuildQuickActions(profile);
        widgets = BuildWidgets(profile);
        // The strict shell check runs first, so a code that also counts as dedicated commerce gets
        // "dedicated_vertical". Any other code gets "standard_erp".
        layout = ActivityDedicatedShellIsolation.RequiresStrictHorizontalShell(effectiveCode)
            ? "dedicated_vertical"
            : TradingCommerceCapability.IsDedicated(effectiveCode)
                ? "commerce_pack"
                : "standard_erp";

        // Department menus are first narrowed by ShellNavigation from the profile menus and roles,
        // then adjusted per role.
        var deptMenus = RoleWorkspaceNavigation.ApplyRoleWorkspaceMenus(
            ShellNavigation.ResolveMenus(profile.Menus, roles, null, null),
            profile.Menus,
            roles);
        var deptPrimary = RoleWorkspaceNavigation.ResolvePrimaryMenu(deptMenus, roles);
        // Quick actions are filtered against the final department menus, but widgets are returned
        // unfiltered.
        return new WorkspaceResolveResult(
            effectiveCode,
            profile.NameAr,
            profile.NameEn,
            deptMenus,
            roles,
            FilterQuickActions(quickActions, deptMenus),
            widgets,
            LayoutMode: layout,
            LegalAccountantMode: false,
            PrimaryMenu: deptPrimary,
            PrimaryDesk: RoleWorkspaceNavigation.ResolvePrimaryDesk(deptPrimary));
    }

    /// <summary>
    /// An action with a null ScreenId is always kept. Any other action goes through
    /// MenuAllowsQuickAction by its Id. Menu matching ignores case because the set uses
    /// OrdinalIgnoreCase.
    /// </summary>
    private static IReadOnlyList<WorkspaceQuickAction> FilterQuickActions(
        IReadOnlyList<WorkspaceQuickAction> actions,
        IReadOnlyList<string> menus)
    {
        var allowed = menus.ToHashSet(StringComparer.OrdinalIgnoreCase);
        return actions
            .Where(a => a.ScreenId is null || MenuAllowsQuickAction(allowed, a.Id))
            .ToList();
    }

    /// <summary>
    /// The Id switch is case-sensitive, and any Id not listed is allowed. For example, "new-po"
    /// survives only if the menus hold "purchasing" or "role_procurement".
    /// </summary>
    private static bool MenuAllowsQuickAction(HashSet<string> menus, string actionId) =>
        actionId switch
        {
            "new-invoice" => menus.Contains("sales") || menus.Contains("role_billing"),
            "new-po" => menus.Contains("purchasing") || menus.Contains("role_procurement"),
            "stock-balance" => menus.Contains("inventory") || menus.Contains("role_stores"),
            _ => true,
        };

    /// <summary>
    /// Returns true when any code equals "legal.accountant" or "auditor", ignoring case. An empty
    /// sequence gives false. Resolve does not call this; callers pass legalAccountantMode
    /// themselves.
    /// </summary>
    public static bool IsLegalAccountantRole(IEnumerable<string> roleCodes) =>
        roleCodes.Any(r => string.Equals(r, "legal.accountant", StringComparison.OrdinalIgnoreCase)
            || string.Equals(r, "auditor", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Three fixed actions, each with a screen id, used for every profile in legal mode.
    /// </summary>
    private static IReadOnlyList<WorkspaceQuickAction> LegalQuickActions() =>
    [
        new("audit-trail", "سجل التدقيق", "Audit trail", "RP-AUDIT"),
        new("trial-balance", "ميزان المراجعة", "Trial balance", "RP-TB"),
        new("bank-recon", "تسوية بنك", "Bank reconciliation", "RP-BANK"),
    ];

    private static IReadOnlyList<WorkspaceWidget> LegalWidgets() =>
    [
        new("legal-review-queue", "review_queue", "قائمة المراجعة", "Review queue"),
        new("legal-open-findings", "kpi", "ملاحظات مفتوحة", "Open findings",
            new Dictionary<string, object> { ["metric"] = "open_findings" }),
    ];

    /// <summary>
    /// The cockpit action comes first, then the default actions, then extras chosen by profile
    /// menus. DistinctBy keeps the first item for each Id, so earlier entries win over later ones.
    /// The manager branch never calls FilterQuickActions, so none of these are trimmed.
    /// </summary>
    private static IReadOnlyList<WorkspaceQuickAction> BuildManagerQuickActions(ActivityProfile profile)
    {
        var actions = new List<WorkspaceQuickAction>
        {
            new("manager-cockpit", "لوحة المدير", "Manager cockpit", "SH-LAUNCH"),
        };
        actions.AddRange(BuildQuickActions(profile));
        if (profile.Menus.Contains("role_manager", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("manager-workspace", "مساحة المدير", "Manager workspace", null));
        if (profile.Menus.Contains("reports", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("manager-reports", "تقارير النشاط", "Activity reports", "RP-SSUM"));
        if (profile.Menus.Contains("finance", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("manager-finance", "المالية", "Finance", "FI-JE-L/O"));
        if (profile.Menus.Contains("employees", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("manager-hr", "الموظفون", "Employees", "HR-DEPT"));
        return actions.DistinctBy(a => a.Id).ToList();
    }

    /// <summary>
    /// The two manager widgets come before the default ones. The menus widget takes an array copy
    /// of the profile menus, and the scope widget records the code and category.
    /// </summary>
    private static IReadOnlyList<WorkspaceWidget> BuildManagerWidgets(ActivityProfile profile)
    {
        var widgets = new List<WorkspaceWidget>
        {
            new("manager-activity-scope", "context", "نطاق النشاط", "Activity scope", new Dictionary<string, object>
            {
                ["code"] = profile.Code,
                ["category"] = profile.Category,
            }),
            new("manager-full-menus", "menu_inventory", "كل وحدات النشاط", "All activity modules", new Dictionary<string, object>
            {
                ["menus"] = profile.Menus.ToArray(),
            }),
        };
        widgets.AddRange(BuildWidgets(profile));
        return widgets.DistinctBy(w => w.Id).ToList();
    }

    /// <summary>
    /// A profile with "pos" but no "sales" still gets "new-invoice" here. In the department branch,
    /// that action is then dropped unless the final menus hold "sales" or "role_billing".
    /// "report-problem" is always appended with a null ScreenId, so the filter always keeps it.
    /// </summary>
    private static IReadOnlyList<WorkspaceQuickAction> BuildQuickActions(ActivityProfile profile)
    {
        var actions = new List<WorkspaceQuickAction>();
        if (profile.Menus.Contains("sales", StringComparer.OrdinalIgnoreCase) || profile.Menus.Contains("pos", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("new-invoice", "فاتورة جديدة", "New invoice", "SA-INV-L/O"));
        if (profile.Menus.Contains("purchasing", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("new-po", "أمر شراء", "Purchase order", "PU-PO-L/O"));
        if (profile.Menus.Contains("inventory", StringComparer.OrdinalIgnoreCase))
            actions.Add(new WorkspaceQuickAction("stock-balance", "أرصدة مخزون", "Stock balance", "ST-BAL"));
        actions.Add(new WorkspaceQuickAction("report-problem", "بلاغ دعم", "Report problem", null));
        return actions;
    }

    /// <summary>
    /// The result has three widgets, or four when LivePack is set. "ctx-activity" is always first,
    /// and "my-tasks" and "pending-approvals" are always added.
    /// </summary>
    private static IReadOnlyList<WorkspaceWidget> BuildWidgets(ActivityProfile profile)
    {
        var widgets = new List<WorkspaceWidget>
        {
            new("ctx-activity", "context", "النشاط", "Activity", new Dictionary<string, object>
            {
                ["code"] = profile.Code,
                ["live"] = profile.LivePack,
            }),
        };
        if (profile.LivePack)
            widgets.Add(new WorkspaceWidget("ops-kpi", "kpi_grid", "مؤشرات تشغيل", "Operational KPIs"));
        widgets.Add(new WorkspaceWidget("my-tasks", "tasks", "مهامي", "My tasks"));
        widgets.Add(new WorkspaceWidget("pending-approvals", "approvals", "اعتمادات معلقة", "Pending approvals"));
        return widgets;
    }
}
