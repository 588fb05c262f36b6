/*
 * Holds a fixed, case-insensitive registry of business-activity profiles, each an ordered list of
 * slots that pairs a slot key, an Arabic label and a default local account code. For resolves a
 * code by trimming it, trying an exact key lookup, then falling back to any registry key contained
 * in the code; blank input yields null. RegisteredActivities exposes the registry keys. The
 * registry is built once in a static initializer through the Slot and Profile helpers.
 */
namespace LanreRen.Core.Masters;

/// <summary>
/// A declarative business-activity profile = ordered set of semantic accounting slots,
/// each with an Arabic label and a default local account code.
/// </summary>
public sealed record ActivityAccountingSlot(string Key, string LabelAr, string DefaultLocalCode);

/// <summary>
/// Slots keeps the order the slots were passed to Profile, which is the order they are written in
/// the registry below.
/// </summary>
public sealed record ActivityAccountingProfile(string ActivityCode, IReadOnlyList<ActivityAccountingSlot> Slots);

public static class ActivityAccountingProfiles
{
    // Exact (case-insensitive) match first.
    public static ActivityAccountingProfile? For(string activityCode)
    {
        // Null, empty or whitespace-only codes return null before any lookup, so Trim never runs
        // on null.
        if (string.IsNullOrWhiteSpace(activityCode)) return null;
        var keyed = activityCode.Trim();
        // Because the registry comparer ignores case, " Retail " trims to "Retail" and finds the
        // retail profile here; "pharmacy_chain" misses here but matches pharmacy in the substring
        // loop.
        if (Registry.TryGetValue(keyed, out var exact)) return exact;
        // Fallback: first registered key contained in the given code.
        foreach (var kv in Registry)
            if (keyed.Contains(kv.Key, StringComparison.OrdinalIgnoreCase)) return kv.Value;
        // Reached only when no registry key occurs inside the trimmed code, for example
        // "construction".
        return null;
    }

    /// <summary>
    /// Keys keep the lowercase spelling used in the initializer, whatever case a caller passed to
    /// For.
    /// </summary>
    public static IReadOnlyCollection<string> RegisteredActivities => Registry.Keys;

    static ActivityAccountingSlot Slot(string key, string labelAr, string local) => new(key, labelAr, local);
    static ActivityAccountingProfile Profile(string code, params ActivityAccountingSlot[] slots) => new(code, slots);

    /// <summary>
    /// Several profiles reuse the same local codes under different slot keys, so a code alone does
    /// not identify a slot.
    /// </summary>
    static readonly Dictionary<string, ActivityAccountingProfile> Registry = new(StringComparer.OrdinalIgnoreCase)
    {
        ["general_trading"] = Profile("general_trading",
            Slot("sales", "المبيعات", "4100"), Slot("cogs", "تكلفة المبيعات", "5110"),
            Slot("inventory", "المخزون", "1310"), Slot("receivable", "العملاء", "1110"),
            Slot("payable", "الموردون", "2110"), Slot("cash", "النقدية", "1010")),
        ["retail"] = Profile("retail",
            Slot("sales", "مبيعات التجزئة", "4100"), Slot("cogs", "تكلفة البضاعة", "5110"),
            Slot("inventory", "المخزون", "1310"), Slot("cash", "الصندوق", "1010")),
        ["food_manufacturing"] = Profile("food_manufacturing",
            Slot("sales", "مبيعات", "4100"), Slot("rawMaterial", "مواد خام", "1311"),
            Slot("finishedGoods", "منتج تام", "1310"), Slot("waste", "هدر", "5190"),
            Slot("productionVariance", "انحراف إنتاج", "5195"), Slot("cogs", "تكلفة مبيعات", "5110")),
        ["pharmacy"] = Profile("pharmacy",
            Slot("medicineSales", "مبيعات أدوية", "4100"), Slot("otcSales", "مبيعات OTC", "4110"),
            Slot("inventory", "مخزون", "1310"), Slot("cogs", "تكلفة", "5110"),
            Slot("expiryLoss", "خسائر صلاحية", "5198")),
        ["hotel"] = Profile("hotel",
            Slot("roomRevenue", "إيراد غرف", "4100"), Slot("foodRevenue", "إيراد مأكولات", "4110"),
            Slot("beverageRevenue", "إيراد مشروبات", "4120"), Slot("roomReceivable", "ذمم غرف", "1110")),
        ["real_estate"] = Profile("real_estate",
            Slot("unitSales", "مبيعات وحدات", "4100"), Slot("land", "أراضي", "1210"),
            Slot("constructionWip", "أعمال تحت التنفيذ", "1315"),
            Slot("customerReceivable", "ذمم عملاء", "1110")),
        ["automotive"] = Profile("automotive",
            Slot("vehicleSales", "مبيعات مركبات", "4100"), Slot("serviceRevenue", "إيراد صيانة", "4120"),
            Slot("inventory", "مخزون مركبات", "1310"), Slot("cogs", "تكلفة", "5110")),
    };
}
