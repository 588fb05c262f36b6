/*
 * Defines the fixed role templates, each with its menus, document grants and the roles it must not
 * be combined with. Callers resolve codes or English display names through Find; MenusFor merges
 * menus across a user's roles, Conflicts reports forbidden pairs with a reason text, and IdFor
 * maps a code to its fixed Guid.
 */
namespace LanreRen.Core.Security;

/// <summary>
/// One grant is a document type paired with an action; "*" is used as a wildcard by the
/// administrator template, and Deny defaults to false, which every template here leaves as is.
/// </summary>
public sealed record RoleGrantSpec(string DocType, string Action, bool Deny = false);

/// <summary>
/// ConflictsWith is one-directional: Conflicts reads only the listing role's own list, so a pair is
/// reported once or twice depending on whether both sides name each other.
/// </summary>
public sealed record RoleTemplate(
    string Code,
    string NameAr,
    string NameEn,
    string Family,
    IReadOnlyList<string> Menus,
    IReadOnlyList<RoleGrantSpec> Grants,
    IReadOnlyList<string> ConflictsWith);

/// <summary>
/// Ready operating roles with their menus, document grants, and segregation-of-duties conflicts.
/// </summary>
public static class StandardRoleCatalog
{
    /// <summary>
    /// Lookups through Find are case-insensitive, but IdFor and Reason switch on these exact
    /// strings, so they expect the canonical codes.
    /// </summary>
    public const string Administrator = "administrator";
    public const string Auditor = "auditor";
    public const string SalesClerk = "sales.clerk";
    public const string SalesManager = "sales.manager";
    public const string Buyer = "purchasing.clerk";
    public const string PurchasingManager = "purchasing.manager";
    public const string Warehouse = "warehouse.clerk";
    public const string Accountant = "finance.accountant";
    public const string Controller = "finance.controller";
    public const string ActivityManager = "activity.manager";

    public static readonly Guid AdministratorId = Guid.Parse("44444444-4444-4444-4444-444444444444");
    public static readonly Guid AuditorId = Guid.Parse("44444444-4444-4444-4444-444444444450");
    public static readonly Guid SalesClerkId = Guid.Parse("44444444-4444-4444-4444-444444444451");
    public static readonly Guid SalesManagerId = Guid.Parse("44444444-4444-4444-4444-444444444452");
    public static readonly Guid BuyerId = Guid.Parse("44444444-4444-4444-4444-444444444453");
    public static readonly Guid PurchasingManagerId = Guid.Parse("44444444-4444-4444-4444-444444444454");
    public static readonly Guid WarehouseId = Guid.Parse("44444444-4444-4444-4444-444444444455");
    public static readonly Guid AccountantId = Guid.Parse("44444444-4444-4444-4444-444444444456");
    public static readonly Guid ControllerId = Guid.Parse("44444444-4444-4444-4444-444444444457");

    /// <summary>
    /// Cycle holds the document-handling actions given to clerks, and Govern holds the approval and
    /// posting actions given to managers and the controller.
    /// </summary>
    private static readonly string[] Cycle = ["View", "Create", "Edit", "Submit", "Cancel"];
    private static readonly string[] Govern = ["View", "Approve", "Reject", "Convert", "Post"];

    /// <summary>
    /// Find returns the first match, so the order here decides which template wins if a code or
    /// name repeats; with GrantsFor, the sales clerk gets 5 document types × 5 actions = 25 grants,
    /// and the accountant gets 3 × 4 + 1 = 13.
    /// </summary>
    public static IReadOnlyList<RoleTemplate> All { get; } =
    [
        new(Administrator, "مدير النظام", "Administrator", "admin", ["*"], [new RoleGrantSpec("*", "*")], []),
        new(Auditor, "مراجع داخلي", "Auditor", "audit", ["*"], [new RoleGrantSpec("*", "View")], [Administrator]),

        new(SalesClerk, "موظف مبيعات", "Sales Clerk", "sales", ["file", "home", "sales", "reports", "tools", "help"],
            GrantsFor(["sales.quotation", "sales.order", "sales.delivery", "sales.invoice", "crm.party"], Cycle),
            [Controller]),
        new(SalesManager, "مدير مبيعات", "Sales Manager", "sales", ["file", "home", "sales", "reports", "tools", "help"],
            GrantsFor(["sales.quotation", "sales.order", "sales.delivery", "sales.invoice"], Govern),
            [SalesClerk]),

        new(Buyer, "موظف مشتريات", "Buyer", "purchasing", ["file", "home", "purchasing", "reports", "tools", "help"],
            GrantsFor(["purchasing.request", "purchasing.quotation", "purchasing.order", "purchasing.receipt", "purchasing.invoice", "crm.party"], Cycle),
            [Controller, Accountant, PurchasingManager]),
        new(PurchasingManager, "مدير مشتريات", "Purchasing Manager", "purchasing", ["file", "home", "purchasing", "reports", "tools", "help"],
            GrantsFor(["purchasing.request", "purchasing.quotation", "purchasing.order", "purchasing.receipt", "purchasing.invoice"], Govern),
            [Buyer]),

        new(Warehouse, "أمين مخزن", "Warehouse Clerk", "inventory", ["file", "home", "inventory", "tools", "help"],
            GrantsFor(["sales.delivery", "purchasing.receipt", "stock.product", "stock.warehouse"], ["View", "Create", "Edit", "Post"]),
            []),

        new(Accountant, "محاسب", "Accountant", "finance", ["file", "home", "finance", "reports", "tools", "help"],
            GrantsFor(["payment.entry", "purchasing.invoice", "sales.invoice"], ["View", "Create", "Edit", "Submit"])
                .Append(new RoleGrantSpec("accounting.journal", "View"))
                .ToArray(),
            [Controller, Buyer]),
        new(Controller, "مراقب مالي", "Financial Controller", "finance", ["file", "home", "finance", "reports", "admin", "tools", "help"],
            GrantsFor(["payment.entry", "sales.invoice", "purchasing.invoice", "accounting.journal"], Govern),
            [Buyer, SalesClerk, Accountant])
    ];

    /// <summary>
    /// Matches either the code or the English name, ignoring case, so "Sales Clerk" and
    /// "SALES.CLERK" both resolve to sales.clerk; it returns null when nothing matches.
    /// </summary>
    public static RoleTemplate? Find(string code) => All.FirstOrDefault(r =>
        string.Equals(r.Code, code, StringComparison.OrdinalIgnoreCase)
        || string.Equals(r.NameEn, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unknown codes are skipped, and any role holding "*" ends the loop with just ["*"]; otherwise
    /// menus are unioned without case-sensitive duplicates, e.g. sales.clerk plus warehouse.clerk
    /// adds "inventory" to the six sales menus, and the result order is not defined by the set.
    /// </summary>
    public static IReadOnlyList<string> MenusFor(IEnumerable<string> roleCodes)
    {
        var menus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var code in roleCodes)
        {
            var role = Find(code);
            if (role is null) continue;
            if (role.Menus.Contains("*")) return ["*"];
            foreach (var menu in role.Menus) menus.Add(menu);
        }
        return menus.ToArray();
    }

    public static IReadOnlyList<(string Left, string Right, string Reason)> Conflicts(IEnumerable<string> roleCodes)
    {
        // Each input is resolved to its canonical code and deduplicated, so a code and its display
        // name count as one role.
        var resolved = roleCodes.Select(c => Find(c)?.Code).Where(c => c is not null).Cast<string>().Distinct().ToList();
        var hits = new List<(string, string, string)>();
        foreach (var left in resolved)
        {
            // The null-forgiving operator holds because every entry in resolved came from a
            // successful Find.
            var role = Find(left)!;
            // Example: buyer with controller yields two hits, since each lists the other;
            // sales.manager with sales.clerk yields one, (sales.manager, sales.clerk); auditor
            // with administrator yields one, which takes the fallback reason because Reason has no
            // case for that pair.
            foreach (var right in role.ConflictsWith)
                if (resolved.Contains(right, StringComparer.OrdinalIgnoreCase))
                    hits.Add((left, right, Reason(left, right)));
        }
        return hits;
    }

    /// <summary>
    /// Accepts the canonical code or the display name, in any case, via Find; the extra comparison
    /// is a direct check on the raw "Administrator" text.
    /// </summary>
    public static bool IsAdministrator(IEnumerable<string> roleCodes)
        => roleCodes.Any(c => Find(c)?.Code == Administrator || string.Equals(c, "Administrator", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The activity manager role (code "activity.manager", or its display name) runs one
    /// activity's whole workspace without being a system administrator.
    /// </summary>
    public static bool IsActivityManager(IEnumerable<string> roleCodes)
        => roleCodes.Any(c => string.Equals(c?.Trim(), ActivityManager, StringComparison.OrdinalIgnoreCase)
            || string.Equals(c?.Trim(), "Activity Manager", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// This switch is exact and case-sensitive, so a display name or a differently cased code falls
    /// through to the default branch, as does any code without a listed Id.
    /// </summary>
    public static Guid IdFor(string code) => code switch
    {
        Administrator => AdministratorId,
        Auditor => AuditorId,
        SalesClerk => SalesClerkId,
        SalesManager => SalesManagerId,
        Buyer => BuyerId,
        PurchasingManager => PurchasingManagerId,
        Warehouse => WarehouseId,
        Accountant => AccountantId,
        Controller => ControllerId,
        _ => Guid.Empty
    };

    /// <summary>
    /// Builds the cross product in document-type-major order: every action for the first type, then
    /// every action for the next.
    /// </summary>
    private static RoleGrantSpec[] GrantsFor(IEnumerable<string> docTypes, IEnumerable<string> actions)
        => docTypes.SelectMany(d => actions.Select(a => new RoleGrantSpec(d, a))).ToArray();

    /// <summary>
    /// Each pair is matched in both orders, so the text does not depend on which role listed the
    /// conflict; any pair without a case gets the generic message.
    /// </summary>
    private static string Reason(string left, string right) => (left, right) switch
    {
        (Buyer, Controller) or (Controller, Buyer) => "فصل المهام: إنشاء المورد/أمر الشراء واعتماد الصرف أو الترحيل.",
        (Buyer, Accountant) or (Accountant, Buyer) => "فصل المهام: إنشاء طرف مورد وتسجيل دفعة.",
        (Buyer, PurchasingManager) or (PurchasingManager, Buyer) => "فصل المهام: إنشاء أمر الشراء واعتماده.",
        (SalesClerk, Controller) or (Controller, SalesClerk) => "فصل المهام: إنشاء فاتورة البيع وترحيلها.",
        (SalesClerk, SalesManager) or (SalesManager, SalesClerk) => "فصل المهام: إنشاء مستند المبيعات واعتماده.",
        (Accountant, Controller) or (Controller, Accountant) => "فصل المهام: تجهيز القيد واعتماد الترحيل.",
        _ => "تعارض صلاحيات حسب مصفوفة فصل المهام."
    };
}
