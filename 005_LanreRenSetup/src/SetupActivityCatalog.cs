/*
 * Builds the industry picker from the activity taxonomy. Every node becomes an item labelled with
 * its Arabic category and kind, sorted by a fixed category order, then kind, then Arabic name.
 * BindCombo fills a searchable combo box and preselects a code, and ResolveCode turns the final
 * selection or typed text back into a code.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Setup;

/// <summary>
/// Dropdown lists every industry and every model of the activity taxonomy;
/// selecting one yields its canonical industry code for provisioning.
/// </summary>
static class SetupActivityCatalog
{
    /// <summary>
    /// Arabic display names for categories. Keys match case-insensitively, and a category missing
    /// here is shown by its raw key.
    /// </summary>
    static readonly Dictionary<string, string> CategoryLabels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["commerce"] = "تجارة",
        ["services"] = "خدمات",
        ["food"] = "أغذية ومطاعم",
        ["health"] = "صحة",
        ["hospitality"] = "ضيافة وسفر",
        ["education"] = "تعليم",
        ["industry"] = "صناعة",
        ["agriculture"] = "زراعة",
        ["automotive"] = "سيارات",
        ["construction"] = "مقاولات",
        ["real_estate"] = "عقارات",
        ["logistics"] = "لوجستيات",
        ["technology"] = "تقنية",
        ["finance"] = "مالية",
        ["general"] = "عام",
    };

    public static IReadOnlyList<IndustryItem> AllItems()
    {
        // Categories absent from CategoryRank, including general, share rank 99 and sort last.
        // Names within the same kind sort by the current culture.
        return ActivityTaxonomy.All()
            .OrderBy(node => CategoryRank(node.Category))
            .ThenBy(node => KindRank(node.Kind))
            .ThenBy(node => node.NameAr, StringComparer.CurrentCulture)
            .Select(node => new IndustryItem(node.Code, FormatLabel(node), node.CapabilityPack))
            .ToArray();
    }

    public static void BindCombo(ComboBox combo, string? selectedCode = null)
    {
        combo.Items.Clear();
        combo.DropDownStyle = ComboBoxStyle.DropDown;
        combo.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        combo.AutoCompleteSource = AutoCompleteSource.ListItems;
        combo.IntegralHeight = false;
        combo.MaxDropDownItems = 18;
        combo.Font = new Font("Segoe UI", 10F);

        foreach (var item in AllItems())
            combo.Items.Add(item);

        var match = combo.Items.Cast<IndustryItem>()
            .FirstOrDefault(i => i.Code.Equals(selectedCode, StringComparison.OrdinalIgnoreCase));
        // Falls back to the services item when no code matches, including a null selectedCode. If
        // there is no services item, the selection stays null.
        combo.SelectedItem = match ?? combo.Items.Cast<IndustryItem>().FirstOrDefault(i => i.Code == "services");
    }

    /// <summary>Resolve code from selection or typed text.</summary>
    public static string ResolveCode(ComboBox combo)
    {
        if (combo.SelectedItem is IndustryItem selected)
            return selected.Code;

        // Typed text is matched by label substring or exact code, taking the first hit in sorted
        // order. Blank text gives services, and anything unmatched goes to
        // ActivityTaxonomy.Resolve.
        var typed = combo.Text.Trim();
        if (string.IsNullOrWhiteSpace(typed))
            return "services";

        var byLabel = AllItems().FirstOrDefault(i =>
            i.Label.Contains(typed, StringComparison.CurrentCultureIgnoreCase)
            || i.Code.Equals(typed, StringComparison.OrdinalIgnoreCase));
        if (byLabel != null)
            return byLabel.Code;

        return ActivityTaxonomy.Resolve(typed).Code;
    }

    static string FormatLabel(ActivityNode node)
    {
        var categoryLabel = CategoryLabels.TryGetValue(node.Category, out var label) ? label : node.Category;
        var kindLabel = node.Kind switch
        {
            "industry" => "قطاع",
            "model" => "نموذج",
            _ => "تخصص",
        };

        // For category food and kind model, the label reads [أغذية ومطاعم · نموذج] followed by the
        // node's Arabic name. Kinds other than industry and model are shown as تخصص.
        return $"[{categoryLabel} · {kindLabel}] {node.NameAr}";
    }

    static int CategoryRank(string category) => category switch
    {
        "commerce" => 0,
        "services" => 1,
        "food" => 2,
        "health" => 3,
        "hospitality" => 4,
        "education" => 5,
        "industry" => 6,
        "agriculture" => 7,
        "automotive" => 8,
        "construction" => 9,
        "real_estate" => 10,
        "logistics" => 11,
        "technology" => 12,
        "finance" => 13,
        _ => 99,
    };

    static int KindRank(string kind) => kind switch
    {
        "industry" => 0,
        "model" => 1,
        _ => 2,
    };
}
