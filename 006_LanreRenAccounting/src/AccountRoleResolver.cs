/*
 * Chooses one account code per accounting role for a document or journal entry. It uses the role
 * definitions from AccountRoleCatalog and the accounts, role assignments, finance settings, party
 * and document codes carried in an AccountRoleResolveContext. ResolveRoleWithSource walks a fixed
 * chain of sources and returns the first code that names an existing postable account, together
 * with the name of the source that supplied it. ResolveRole drops the source name, and
 * BuildAccountMap runs ResolveRole once for each role to fill an AccountMap.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Crm;
using LanreRen.Core.Masters;

namespace LanreRen.Accounting;

/// <summary>عنصر إدخال لسياق اختيار الحسابات للمستند أو للقيد اليومي.</summary>
public sealed class AccountRoleResolveContext
{
    /// <summary>
    /// A candidate code from any source is accepted only if ChartOfAccounts.Find locates it in this
    /// collection and ChartOfAccounts.CanPost allows that account.
    /// </summary>
    public required IReadOnlyCollection<Account> Accounts { get; init; }
    /// <summary>
    /// An assignment can be tied to an activity or have a blank ActivityCode. A blank one is used
    /// when no assignment for the requested activity exists.
    /// </summary>
    public required IReadOnlyList<AccountRoleAssignment> Assignments { get; init; }
    public required IReadOnlyDictionary<string, string> Settings { get; init; }
    public Party? Party { get; init; }
    /// <summary>
    /// IncomeCode feeds only the revenue role and ExpenseCode only the expense role, both in the
    /// document step.
    /// </summary>
    public string? IncomeCode { get; init; }
    public string? ExpenseCode { get; init; }
    /// <summary>
    /// Used twice: to prefer activity-specific assignments, and to find the activity accounting
    /// profile whose slots supply default codes.
    /// </summary>
    public string? ActivityCode { get; init; }
}

/// <summary>حلّال الحسابات من الأدوار — مصدر واحد للمستندات والواجهة والمستهلكين.</summary>
public static class AccountRoleResolver
{
    /// <summary>
    /// Each property is resolved independently against the same context. A role for which nothing
    /// postable is found is set to an empty string.
    /// </summary>
    public static AccountMap BuildAccountMap(AccountRoleResolveContext context) => new()
    {
        Receivable = ResolveRole("receivable", context),
        Payable = ResolveRole("payable", context),
        Revenue = ResolveRole("revenue", context),
        Expense = ResolveRole("expense", context),
        TaxPayable = ResolveRole("tax_payable", context),
        TaxReceivable = ResolveRole("tax_receivable", context),
        Inventory = ResolveRole("inventory", context),
        Cogs = ResolveRole("cogs", context),
        Cash = ResolveRole("cash", context),
        RetentionReceivable = ResolveRole("retention_receivable", context),
        AdvanceReceived = ResolveRole("advance_received", context),
        AdvancePaid = ResolveRole("advance_paid", context)
    };

    /// <summary>
    /// Sources are tried in a fixed order: assignment, party, document, setting, activity slot,
    /// then fallback. A source that names a missing or non-postable account does not stop the
    /// search. Each source's code is accepted only if that exact account exists and can post; the
    /// role's local codes and any postable account of the type are tried only in the final
    /// fallback step. The result is "missing" for an
    /// unknown role and "none" with an empty code when nothing postable exists.
    /// </summary>
    public static (string Code, string Source) ResolveRoleWithSource(string roleKey, AccountRoleResolveContext context)
    {
        var def = AccountRoleCatalog.Find(roleKey);
        if (def is null)
            return (string.Empty, "missing");

        var assignment = PickAssignment(context.Assignments, roleKey, context.ActivityCode);
        if (assignment is not null)
        {
            var pick = PickExact(context.Accounts, assignment.AccountCode);
            if (!string.IsNullOrWhiteSpace(pick))
                return (pick, "assignment");
        }

        // Only receivable and payable consult the party. Every other role gets null here and goes
        // on to the document step.
        var party = PartyPreferred(roleKey, context.Party);
        if (!string.IsNullOrWhiteSpace(party))
        {
            var pick = PickExact(context.Accounts, party);
            if (!string.IsNullOrWhiteSpace(pick))
                return (pick, "party");
        }

        // For expense, a non-null ExpenseCode that is not postable hides the defaultExpenseAccount
        // setting, because that setting is read only when ExpenseCode is null. The settings step
        // below then tries defaultPurchaseAccount instead.
        var document = DocumentPreferred(roleKey, context);
        if (!string.IsNullOrWhiteSpace(document))
        {
            var pick = PickExact(context.Accounts, document);
            if (!string.IsNullOrWhiteSpace(pick))
                return (pick, "document");
        }

        if (def.SettingsKey is not null &&
            context.Settings.TryGetValue(def.SettingsKey, out var fromSettings) &&
            !string.IsNullOrWhiteSpace(fromSettings))
        {
            var pick = PickExact(context.Accounts, fromSettings);
            if (!string.IsNullOrWhiteSpace(pick))
                return (pick, "setting");
        }

        var activitySlot = ActivitySlotPreferred(def, context.ActivityCode);
        if (!string.IsNullOrWhiteSpace(activitySlot))
        {
            var pick = PickExact(context.Accounts, activitySlot);
            if (!string.IsNullOrWhiteSpace(pick))
                return (pick, "activity");
        }

        // Example: for expense with no earlier hit, this tries 5100, 5000 and 5200 in that order.
        // It then takes the postable Expense-type account with the lowest SortOrder, with ties
        // broken by code.
        var wantedType = def.AccountType;
        var fallback = PickPostable(context.Accounts, null, wantedType, def.FallbackLocalCodes);
        return (fallback, string.IsNullOrWhiteSpace(fallback) ? "none" : "fallback");
    }

    public static string ResolveRole(string roleKey, AccountRoleResolveContext context) =>
        ResolveRoleWithSource(roleKey, context).Code;

    private static string PickExact(IReadOnlyCollection<Account> accounts, string code)
    {
        var account = ChartOfAccounts.Find(accounts, code);
        return account is not null && ChartOfAccounts.CanPost(account) ? account.Code : string.Empty;
    }

    private static string? PartyPreferred(string roleKey, Party? party) => roleKey switch
    {
        "receivable" => party?.ReceivableAccountCode,
        "payable" => party?.PayableAccountCode,
        _ => null
    };

    /// <summary>
    /// The ?? fallback fires only when ExpenseCode is null. An empty or whitespace ExpenseCode is
    /// returned as it is, and the caller's whitespace check then skips the document step.
    /// </summary>
    private static string? DocumentPreferred(string roleKey, AccountRoleResolveContext context) => roleKey switch
    {
        "revenue" => context.IncomeCode,
        "expense" => context.ExpenseCode
            ?? (context.Settings.TryGetValue("defaultExpenseAccount", out var exp) ? exp : null),
        _ => null
    };

    /// <summary>
    /// Returns the default code of the first slot key, in the role's own order, that the activity
    /// profile defines with a non-blank default code. For receivable that order is receivable, then
    /// roomReceivable, then customerReceivable. The code is returned without a postability check.
    /// If that account turns out not to be postable, the remaining slot keys are not tried and the
    /// caller moves on to fallback.
    /// </summary>
    private static string? ActivitySlotPreferred(AccountRoleDefinition def, string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode) || def.ActivitySlotKeys.Length == 0)
            return null;

        var profile = ActivityAccountingProfiles.For(activityCode);
        if (profile is null)
            return null;

        foreach (var slotKey in def.ActivitySlotKeys)
        {
            var slot = profile.Slots.FirstOrDefault(s => string.Equals(s.Key, slotKey, StringComparison.OrdinalIgnoreCase));
            if (slot is not null && !string.IsNullOrWhiteSpace(slot.DefaultLocalCode))
                return slot.DefaultLocalCode;
        }

        return null;
    }

    /// <summary>
    /// An assignment whose ActivityCode equals the requested activity wins over one with a blank
    /// activity. With no activity requested, only blank-activity assignments qualify. If an
    /// activity is given but neither kind exists, the result is null even when assignments for
    /// other activities exist. Among equal candidates, the first in list order wins.
    /// </summary>
    private static AccountRoleAssignment? PickAssignment(
        IReadOnlyList<AccountRoleAssignment> assignments, string roleKey, string? activityCode)
    {
        var forRole = assignments.Where(a => string.Equals(a.RoleKey, roleKey, StringComparison.OrdinalIgnoreCase)).ToList();
        if (forRole.Count == 0)
            return null;

        if (!string.IsNullOrWhiteSpace(activityCode))
        {
            var specific = forRole.FirstOrDefault(a => Matches(a, activityCode));
            if (specific is not null)
                return specific;
        }

        return forRole.FirstOrDefault(a => string.IsNullOrWhiteSpace(a.ActivityCode));
    }

    /// <summary>
    /// With a blank wanted activity, only blank-activity assignments match. Otherwise the codes are
    /// compared ignoring case, so an assignment for "HOTEL" matches "hotel".
    /// </summary>
    internal static bool Matches(AccountRoleAssignment a, string? wanted)
    {
        if (string.IsNullOrWhiteSpace(wanted))
            return string.IsNullOrWhiteSpace(a.ActivityCode);
        return string.Equals(a.ActivityCode, wanted, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tries three tiers. First the preferred code, then each fallback code in order, both checked
    /// through ChartOfAccounts.Find and CanPost. Last, it scans every postable account whose Type
    /// equals type, ignoring case. That scan orders by SortOrder and then by code, so its result
    /// does not depend on collection order. An empty string means no tier found an account.
    /// </summary>
    public static string PickPostable(IReadOnlyCollection<Account> accounts, string? preferred, string type, params string[] fallbacks)
    {
        if (!string.IsNullOrWhiteSpace(preferred))
        {
            var account = ChartOfAccounts.Find(accounts, preferred);
            if (account is not null && ChartOfAccounts.CanPost(account))
                return account.Code;
        }

        foreach (var local in fallbacks)
        {
            var account = ChartOfAccounts.Find(accounts, local);
            if (account is not null && ChartOfAccounts.CanPost(account))
                return account.Code;
        }

        return accounts
                   .Where(a => string.Equals(a.Type, type, StringComparison.OrdinalIgnoreCase) && ChartOfAccounts.CanPost(a))
                   .OrderBy(a => a.SortOrder)
                   .ThenBy(a => a.Code, StringComparer.OrdinalIgnoreCase)
                   .FirstOrDefault()?.Code
               ?? string.Empty;
    }
}
