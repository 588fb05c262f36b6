/*
 * Checks activity codes against the official taxonomy and lists every taxonomy code.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Commerce;

/// <summary>جزئیات بسته خرده/بازار (Vertical) بر پایهٔ تاکسونومی رسمی.</summary>
public static class CommerceRetailPackActivityRegistry
{
    public static bool IsRegistered(string? activityCode)
    {
        // A null code becomes empty and is trimmed.
        var c = (activityCode ?? "").Trim();
        // An empty or blank code fails before any lookup.
        return c.Length > 0 && ActivityTaxonomy.TryGetOfficial(c, out _);
    }

    /// <summary>
    /// Built once when the type is initialized.
    /// </summary>
    public static IReadOnlyCollection<string> All { get; } = ActivityTaxonomy.All().Select(n => n.Code).ToArray();
}
