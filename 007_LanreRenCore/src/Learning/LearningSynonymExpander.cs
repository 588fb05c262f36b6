/*
 * Widens a query by appending target terms instead of replacing words. A rule fires when its
 * source appears anywhere in the text, even inside a longer word. A rule is skipped when its
 * target is blank or already present.
 */
namespace LanreRen.Core.Learning;

public static class LearningSynonymExpander
{
    private static readonly (string From, string To)[] Rules =
    {
        ("ازاي", "كيف"),
        ("ازاى", "كيف"),
        ("عاوز", ""),
        ("عايز", ""),
        ("فاتوره", "فاتورة"),
        ("قيد", "قيد يومية"),
        ("مرتجع", "مرتجع بيع"),
        ("invoice", "sales invoice"),
        ("expense", "مصروف"),
        ("journal", "قيد"),
    };

    public static string Expand(string query)
    {
        var result = query.Trim();
        if (result.Length == 0) return result;

        // Rules run in order over the growing text, so a term appended earlier can trigger a later
        // rule. For example, "journal" gives "journal قيد".
        foreach (var (from, to) in Rules)
        {
            if (!result.Contains(from, StringComparison.OrdinalIgnoreCase))
                continue;
            if (string.IsNullOrWhiteSpace(to) || result.Contains(to, StringComparison.OrdinalIgnoreCase))
                continue;
            result = $"{result} {to}";
        }

        return result;
    }
}
