/*
 * Builds the flat list of rows for an activity setup picker from the picker-visible taxonomy
 * nodes. Nodes are grouped by category in catalog rank order. Each group gets a header row, and
 * then every root and its descendants are added depth-first, ordered by kind rank and then Arabic
 * name. A lazily built dictionary gives each selectable row a 1-based sequence number and a depth.
 * Code lookups trim the input and ignore case.
 */
namespace LanreRen.Core.Activity;

/// <summary>
/// عرض شجرة الأنشطة في الإعداد: تصنيفات ثم أنشطة بإزاحة هرمية.
/// الكود يبقى فريداً ومعتمداً؛ الترتيب كرقم تسلسلي للبحث والإكمال.
/// </summary>
public static class ActivitySetupDisplay
{
    /// <summary>
    /// This comes from the taxonomy's picker-visible count, not from counting the rows of AllRows.
    /// </summary>
    public static int ActivityCount => ActivityTaxonomy.PickerVisibleCount;

    /// <summary>رقم تسلسلي (بدون صفوف التصنيفات).</summary>
    public static bool TryGetSetupIndex(string? code, out ActivitySetupIndex index)
    {
        index = default;
        if (string.IsNullOrWhiteSpace(code))
            return false;
        // The dictionary ignores case, so " Auto_Dealer " finds the entry stored for
        // "auto_dealer".
        return SetupIndexByCode.Value.TryGetValue(code.Trim(), out index);
    }

    private static IReadOnlyDictionary<string, ActivitySetupIndex> BuildSetupIndexByCode()
    {
        var dict = new Dictionary<string, ActivitySetupIndex>(StringComparer.OrdinalIgnoreCase);
        var seq = 0;
        // The counter advances only on selectable rows, so header rows use up no numbers and the
        // first selectable row gets 1. If a code appears twice, the later row overwrites the
        // earlier entry.
        foreach (var row in AllRows())
        {
            if (!row.IsSelectable)
                continue;
            seq++;
            dict[row.Code] = new ActivitySetupIndex(seq, row.Depth);
        }
        return dict;
    }

    /// <summary>صفوف القائمة بالتسلسل المتسق (عنوان تصنيف ثم أنشطته بإزاحة هرمية).</summary>
    public static IReadOnlyList<ActivitySetupRow> AllRows()
    {
        var nodes = ActivityTaxonomy.ForActivityPicker().ToList();
        var rows = new List<ActivitySetupRow>();

        var byCategory = nodes
            .GroupBy(n => n.Category, StringComparer.OrdinalIgnoreCase)
            .OrderBy(g => ActivityCategoryCatalog.Rank(g.Key));

        foreach (var group in byCategory)
        {
            var category = group.Key;
            // A category header has an empty code and depth 0, and its Arabic label is its search
            // text.
            rows.Add(new ActivitySetupRow(
                ActivitySetupRowKind.CategoryHeader,
                "",
                $"── {ActivityCategoryCatalog.LabelAr(category)} ──",
                category,
                0,
                ActivityCategoryCatalog.LabelAr(category)));

            var inCategory = group.ToList();
            var codesInCategory = inCategory.Select(n => n.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A node counts as a root when it has no parent or its parent is not in this category.
            // A node whose parent sits in another category therefore starts its own subtree here
            // instead of being dropped.
            var roots = inCategory
                .Where(n => string.IsNullOrWhiteSpace(n.Parent) || !codesInCategory.Contains(n.Parent!))
                .OrderBy(n => ActivityCategoryCatalog.KindRank(n.Kind))
                .ThenBy(n => n.NameAr, StringComparer.CurrentCulture)
                .ToList();

            foreach (var root in roots)
                AppendSubtree(rows, inCategory, root, depth: 0, seenIndustryHeader: false);
        }

        return rows;
    }

    /// <summary>
    /// These extra terms are added to the search text of matching codes, so synonyms also find
    /// them.
    /// </summary>
    private static readonly Dictionary<string, string> SetupSearchExtras = new(StringComparer.OrdinalIgnoreCase)
    {
        // بيع / تقسيط / تأجير
        ["auto_dealer"] = "معرض سيارات معرض السيارات جديد بيع تقسيط تأجير تاجير auto_dealer",
        ["car_dealer"] = "معرض تجارة retail",
    };

    /// <summary>
    /// Built once on first use and then cached, so later lookups reuse the first computed ordering.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, ActivitySetupIndex>> SetupIndexByCode =
        new(BuildSetupIndexByCode);

    private static void AppendSubtree(
        List<ActivitySetupRow> rows,
        List<ActivityNode> inCategory,
        ActivityNode node,
        int depth,
        bool seenIndustryHeader)
    {
        string? industryHeader = null;
        // Only a top-level industry node gets a header row, and it is placed just before that
        // node's own activity row.
        if (depth == 0 &&
            string.Equals(node.Kind, "industry", StringComparison.OrdinalIgnoreCase) &&
            !seenIndustryHeader)
        {
            industryHeader = $"— {node.NameAr} —";
            rows.Add(new ActivitySetupRow(
                ActivitySetupRowKind.IndustryHeader,
                node.Code,
                industryHeader,
                node.Category,
                0,
                $"{node.NameAr} {node.NameEn} {node.Code}"));
        }

        var label = FormatLabel(node, depth);
        var search = $"{node.NameAr} {node.NameEn} {node.Code} {ActivityCategoryCatalog.LabelAr(node.Category)}";
        if (SetupSearchExtras.TryGetValue(node.Code, out var extra))
            search += $" {extra}";
        rows.Add(new ActivitySetupRow(ActivitySetupRowKind.Activity, node.Code, label, node.Category, depth, search));

        // Children are taken only from the same category. A child in another category was already
        // made a root there.
        var children = inCategory
            .Where(n => string.Equals(n.Parent, node.Code, StringComparison.OrdinalIgnoreCase))
            .OrderBy(n => ActivityCategoryCatalog.KindRank(n.Kind))
            .ThenBy(n => n.NameAr, StringComparer.CurrentCulture)
            .ToList();

        foreach (var child in children)
            AppendSubtree(rows, inCategory, child, depth + 1, seenIndustryHeader: true);
    }

    public static IReadOnlySet<string> SelectableActivityCodes()
    {
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in AllRows())
        {
            if (row.IsSelectable && !string.IsNullOrWhiteSpace(row.Code))
                set.Add(row.Code);
        }

        return set;
    }

    public static string FormatLabel(ActivityNode node, int depth)
    {
        // Indentation uses one em space per level, capped at four, then a chevron. Depth 2 gives
        // two em spaces, while depth 6 still gives four.
        var indent = depth > 0 ? new string('\u2003', Math.Min(depth, 4)) + "› " : "";
        // This match is case-sensitive, so "Industry" falls to the default label.
        var kind = node.Kind switch
        {
            "industry" => "قطاع",
            "model" => "نموذج",
            "platform" => "منصة",
            _ => "تخصص",
        };
        return $"{indent}{node.NameAr}  ({kind} · {node.Code})";
    }

    public static ActivityNode? FindActivity(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return null;
        var trimmed = code.Trim();
        // Picker-visible nodes are searched first. Only when none matches does the official exact
        // lookup decide the result.
        return ActivityTaxonomy.ForActivityPicker()
                   .FirstOrDefault(n => n.Code.Equals(trimmed, StringComparison.OrdinalIgnoreCase))
               ?? (ActivityTaxonomy.TryGetOfficialExact(trimmed, out var exact) ? exact : null);
    }
}

/// <summary>موضع في القائمة المسطحة (1..N) — للتصنيف والواجهات، ليس تكويداً بديلاً.</summary>
public readonly record struct ActivitySetupIndex(int Sequence, int Depth);
