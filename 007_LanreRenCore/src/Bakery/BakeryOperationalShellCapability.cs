namespace LanreRen.Core.Bakery;

/// <summary>
/// Public-shell truth for dedicated bakery operators: the generic sales, purchasing,
/// inventory and pos menus are replaced by bakery workspaces placed before finance.
/// Lifecycle states stay bakery_*; stock ledger is the authoritative truth behind the scenes.
/// </summary>
public static class BakeryOperationalShellCapability
{
    /// <summary>
    /// These ids are stored in menu lists and compared case-insensitively; renaming one leaves
    /// lists that already hold the old id with a duplicate workspace.
    /// </summary>
    public const string ReceptionMenuId = "bakery_reception";
    public const string RetailBillingMenuId = "bakery_retail_billing";
    public const string ProcurementMenuId = "bakery_procurement";
    public const string StoresMenuId = "bakery_stores";
    public const string CounterPosMenuId = "bakery_counter_pos";

    /// <summary>True when any bakery-family intent/profile is active — same gate as the workspace routing.</summary>
    public static bool Applies(string activityCode) => BakeryIsolationCapability.IsDedicated(activityCode);

    /// <summary>Removes generic operator shells and inserts bakery-first workspaces (shell only; lifecycle formats unchanged).</summary>
    public static void Apply(List<string> menus, string activityCode)
    {
        // For non-bakery activities the list is left exactly as passed in.
        if (!Applies(activityCode)) return;

        // Remember which generic menus were present, then replace them with their bakery workspaces.
        var hadRetail = menus.Any(m => m.Equals("sales", StringComparison.OrdinalIgnoreCase));
        // The presence flags must be read before RemoveAll, because after it none of the generic
        // ids are left to detect.
        var hadProcurement = menus.Any(m => m.Equals("purchasing", StringComparison.OrdinalIgnoreCase));
        var hadStores = menus.Any(m => m.Equals("inventory", StringComparison.OrdinalIgnoreCase));
        var hadCounter = menus.Any(m => m.Equals("pos", StringComparison.OrdinalIgnoreCase));
        // Removes every case variant of sales, purchasing, inventory and pos.
        menus.RemoveAll(HiddenGenericMenuSet.Contains);

        // Workspaces go just before finance, or at the end when there is no finance menu.
        var financeIdx = menus.FindIndex(m => m.Equals("finance", StringComparison.OrdinalIgnoreCase));
        var insertAt = financeIdx >= 0 ? financeIdx : menus.Count;
        // Reception is always added for bakery activities, even when none of the generic menus
        // were present. Each insert is skipped if its id already exists, so calling Apply twice
        // adds no duplicates.
        if (!menus.Contains(ReceptionMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ReceptionMenuId);
            // insertAt advances after each insert, so the workspaces keep a fixed order:
            // reception, procurement, stores, retail billing, sales, counter POS. Example: [home,
            // sales, inventory, finance] becomes [home, bakery_reception, bakery_stores,
            // bakery_retail_billing, sales, finance].
            insertAt++;
        }

        if (hadProcurement && !menus.Contains(ProcurementMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, ProcurementMenuId);
            insertAt++;
        }

        if (hadStores && !menus.Contains(StoresMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, StoresMenuId);
            insertAt++;
        }

        if (hadRetail && !menus.Contains(RetailBillingMenuId, StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, RetailBillingMenuId);
            insertAt++;
        }

        // "sales" is put back after retail billing, inside the bakery block, only when it was
        // present before.
        if (hadRetail && !menus.Contains("sales", StringComparer.OrdinalIgnoreCase))
        {
            menus.Insert(insertAt, "sales");
            insertAt++;
        }

        if (hadCounter && !menus.Contains(CounterPosMenuId, StringComparer.OrdinalIgnoreCase))
            menus.Insert(insertAt, CounterPosMenuId);
    }

    private static readonly HashSet<string> HiddenGenericMenuSet = new(StringComparer.OrdinalIgnoreCase)
    {
        "sales", "purchasing", "inventory", "pos",
    };
}
