/*
 * Combines a company's main activity code and an optional branch activity code into one context,
 * and offers lookups over the activity taxonomy and catalog. ActivityResolver.Resolve turns the
 * company code into the main node and takes the branch code as the sub node, reusing the main node
 * when the branch code is blank. It then builds the profile from the sub node's code plus any pack
 * capabilities. ActivityRegistry passes its calls on to the taxonomy, the catalog and the
 * resolver, and adds its own check for known codes.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityFeatureSet(
    bool Purchasing,
    bool Inventory,
    bool PosPlaceholder,
    string SalesMode,
    string PurchaseMode,
    string InventoryMode,
    bool PosLive,
    bool PosKitchenLive);

public sealed record ActivityContext(
    string MainActivityCode,
    string SubActivityCode,
    bool BranchInherited,
    ActivityNode Main,
    ActivityNode Sub,
    ActivityProfile Profile);

public static class ActivityResolver
{
    public static ActivityContext Resolve(
        string? companyActivity,
        string? branchActivity,
        IEnumerable<string>? packCapabilities = null)
    {
        var main = ActivityTaxonomy.Resolve(companyActivity);
        // A null, empty or whitespace branch code makes the sub node the same as the main node and
        // sets BranchInherited to true.
        var branchEmpty = string.IsNullOrWhiteSpace(branchActivity);
        var sub = branchEmpty ? main : ActivityTaxonomy.Resolve(branchActivity);
        // The profile is built from the sub code, so a branch-level activity, not the company one,
        // decides the profile.
        var profile = ActivityCatalog.Resolve(sub.Code, packCapabilities);

        return new ActivityContext(
            main.Code,
            sub.Code,
            branchEmpty,
            main,
            sub,
            profile);
    }
}

public static class ActivityRegistry
{
    public static IReadOnlyCollection<ActivityNode> All() => ActivityTaxonomy.All();

    public static ActivityNode Resolve(string? code) => ActivityTaxonomy.Resolve(code);

    public static ActivityContext ResolveContext(
        string? companyActivity,
        string? branchActivity,
        IEnumerable<string>? packCapabilities = null) =>
        ActivityResolver.Resolve(companyActivity, branchActivity, packCapabilities);

    public static ActivityProfile GetProfile(string? code, IEnumerable<string>? packCapabilities = null) =>
        ActivityCatalog.Resolve(code, packCapabilities);

    public static IReadOnlyList<ActivityNode> CompatibleSubs(string? companyActivity) =>
        ActivityTaxonomy.CompatibleWith(companyActivity);

    /// <summary>
    /// A code is known only if its normalized form is not empty and it either matches a node code,
    /// ignoring case, or is a key in the alias map.
    /// </summary>
    public static bool IsKnown(string? code)
    {
        var normalized = ActivityTaxonomy.Normalize(code);
        if (normalized.Length == 0)
            return false;
        return ActivityTaxonomy.All().Any(n => n.Code.Equals(normalized, StringComparison.OrdinalIgnoreCase))
            || ActivityTaxonomy.AliasMap().ContainsKey(normalized);
    }
}
