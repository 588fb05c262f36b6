/*
 * Holds the fixed list of accounting roles that AccountRoleResolver resolves. Each role has one
 * definition carrying its Arabic and English labels, the account type used for the last-resort
 * search, the finance settings key, the activity slot keys and an ordered list of local fallback
 * codes. Find looks a role up by its key, ignoring case. RoleKeyToAccountMapProperty gives, for
 * each role key, the name of the AccountMap property that BuildAccountMap fills from that role.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Accounting;

/// <summary>تعريف دور محاسبي من مخطط الحسابات.</summary>
/// <param name="ActivitySlotKeys">مفاتيح فتحات النشاط (activity-slots) قبل إعدادات المالية.</param>
public sealed record AccountRoleDefinition(
    string Key,
    string LabelAr,
    string LabelEn,
    string AccountType,
    string? SettingsKey,
    string[] ActivitySlotKeys,
    string[] FallbackLocalCodes);

/// <summary>كتالوج الأدوار المحاسبية — مصدر واحد للمستندات والتكامل.</summary>
public static class AccountRoleCatalog
{
    /// <summary>
    /// Each FallbackLocalCodes array is ordered, because PickPostable tries the codes left to right
    /// and takes the first postable one. The same local code can appear under several roles, such
    /// as 1010 under both receivable and cash, or 5100 under expense and cogs. Two roles can
    /// therefore resolve to the same account when no earlier source picks one. An empty slot array
    /// gives the activity step nothing to look up for that role.
    /// </summary>
    public static IReadOnlyList<AccountRoleDefinition> All { get; } =
    [
        Def("receivable","ذمم مدينة (عملاء)","Accounts receivable","Asset","defaultReceivableAccount",
            ["receivable", "roomReceivable", "customerReceivable"],
            "1110", "1200", "1120", "1010", "1020", "1000"),
        Def("payable","ذمم دائنة (موردون)","Accounts payable","Liability","defaultPayableAccount",
            ["payable"],
            "2110", "2100"),
        Def("revenue","إيرادات / مبيعات","Revenue","Income","defaultSalesAccount",
            ["sales", "roomRevenue", "foodRevenue", "beverageRevenue", "unitSales", "vehicleSales", "medicineSales", "otcSales"],
            "4100", "4000"),
        Def("expense","مصروفات / مشتريات","Expense","Expense","defaultPurchaseAccount",
            [],
            "5100", "5000", "5200"),
        Def("tax_payable","ضريبة مستحقة","Tax payable","Liability","defaultTaxPayableAccount",
            [],
            "2120", "2300"),
        Def("tax_receivable","ضريبة مدينة","Tax receivable","Asset","defaultTaxReceivableAccount",
            [],
            "1410", "1400"),
        Def("inventory","المخزون","Inventory","Asset","defaultInventoryAccount",
            ["inventory", "finishedGoods", "rawMaterial"],
            "1310", "1300"),
        Def("cogs","تكلفة المبيعات","Cost of goods sold","Expense","defaultCogsAccount",
            ["cogs"],
            "5110", "5100"),
        Def("cash","نقدية / صندوق","Cash","Asset","defaultCashAccount",
            ["cash"],
            "1010", "1020", "1000", "1100"),
        Def("retention_receivable","ذمم احتجاز","Retention receivable","Asset","defaultRetentionReceivableAccount",
            [],
            "1220", "1210", "1200"),
        Def("advance_received","دفعات مقدمة","Advance received","Liability","defaultAdvanceReceivedAccount",
            [],
            "2140", "2130", "2100"),
        Def("advance_paid","دفعات مقدمة للموردين","Prepaid / advance paid","Asset","defaultAdvancePaidAccount",
            [],
            "1415", "1410", "1400")
    ];

    /// <summary>ربط مفتاح الدور باسم الخاصية في خريطة الحسابات.</summary>
    public static IReadOnlyDictionary<string, string> RoleKeyToAccountMapProperty { get; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["receivable"] = "Receivable",
            ["payable"] = "Payable",
            ["revenue"] = "Revenue",
            ["expense"] = "Expense",
            ["tax_payable"] = "TaxPayable",
            ["tax_receivable"] = "TaxReceivable",
            ["inventory"] = "Inventory",
            ["cogs"] = "Cogs",
            ["cash"] = "Cash",
            ["retention_receivable"] = "RetentionReceivable",
            ["advance_received"] = "AdvanceReceived",
            ["advance_paid"] = "AdvancePaid"
        };

    /// <summary>
    /// A null, empty or whitespace key returns null without scanning. Otherwise the first
    /// definition whose Key matches ignoring case is returned, so "Cash" finds the cash role.
    /// </summary>
    public static AccountRoleDefinition? Find(string? key) =>
        string.IsNullOrWhiteSpace(key) ? null : All.FirstOrDefault(r =>
            string.Equals(r.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The trailing codes are gathered by params into FallbackLocalCodes, which is why each entry
    /// above lists them loose after the slot array.
    /// </summary>
    private static AccountRoleDefinition Def(
        string key, string labelAr, string labelEn, string accountType, string? settingsKey,
        string[] activitySlots, params string[] fallbacks) =>
        new(key, labelAr, labelEn, accountType, settingsKey, activitySlots, fallbacks);
}
