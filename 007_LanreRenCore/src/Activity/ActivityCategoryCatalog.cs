/*
 * Maps free-text activity category and kind strings to Arabic and English display labels and to
 * sort ranks, then uses those ranks to group activity nodes for display. Each lookup first trims
 * and lower-cases its input, so " Food " and "FOOD" hit the same entry. Grouped sorts nodes by
 * category rank, then kind rank, then Arabic name, before grouping them by their raw Category
 * value.
 */
namespace LanreRen.Core.Activity;

public static class ActivityCategoryCatalog
{
    /// <summary>
    /// A non-blank category that matches no entry is returned exactly as passed in, without
    /// trimming. Null or whitespace input gets the fixed fallback label instead.
    /// </summary>
    public static string LabelAr(string category) => (category ?? "").Trim().ToLowerInvariant() switch
    {
        "commerce" => "تجارة",
        "services" => "خدمات مهنية",
        "food" => "أغذية ومطاعم",
        "health" => "صحة",
        "hospitality" => "ضيافة وسفر",
        "education" => "تعليم",
        "industry" => "صناعة وتصنيع",
        "agriculture" => "زراعة",
        "automotive" => "سيارات وورش",
        "realestate" => "عقارات ومقاولات",
        "logistics" => "لوجستيات ونقل",
        "digital" => "تقنية واتصالات",
        "civic" => "منظمات وجمعيات",
        "banking" => "تمويل بنكي ومالي",
        "general" => "عام",
        _ => string.IsNullOrWhiteSpace(category) ? "أخرى" : category,
    };

    /// <summary>
    /// This follows the same rules as the Arabic labels. Unknown text comes back unchanged, and
    /// null or blank input gives "Other".
    /// </summary>
    public static string LabelEn(string category) => (category ?? "").Trim().ToLowerInvariant() switch
    {
        "commerce" => "Commerce",
        "services" => "Professional services",
        "food" => "Food & restaurants",
        "health" => "Health",
        "hospitality" => "Hospitality",
        "education" => "Education",
        "industry" => "Manufacturing",
        "agriculture" => "Agriculture",
        "automotive" => "Automotive",
        "realestate" => "Real estate & construction",
        "logistics" => "Logistics",
        "digital" => "Digital & telecom",
        "civic" => "Civic / NGO",
        "banking" => "Banking & lending",
        "general" => "General",
        _ => string.IsNullOrWhiteSpace(category) ? "Other" : category,
    };

    /// <summary>
    /// Anything outside the fifteen known categories, blank input included, ranks 99. Those
    /// categories therefore sort after all known ones.
    /// </summary>
    public static int Rank(string category) => (category ?? "").Trim().ToLowerInvariant() switch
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
        "realestate" => 9,
        "logistics" => 10,
        "digital" => 11,
        "civic" => 12,
        "banking" => 13,
        "general" => 14,
        _ => 99,
    };

    /// <summary>
    /// "industry" sorts before "model", and every other kind shares rank 2.
    /// </summary>
    public static int KindRank(string kind) => (kind ?? "").Trim().ToLowerInvariant() switch
    {
        "industry" => 0,
        "model" => 1,
        _ => 2,
    };

    /// <summary>
    /// Grouping uses the untrimmed, case-sensitive Category, so "Food" and "food" form separate
    /// groups even though they share a rank. GroupBy keeps first-appearance order, so groups follow
    /// the sort. For example, "health" and "commerce" nodes yield the commerce group first, because
    /// its rank is 0 against 3.
    /// </summary>
    public static IReadOnlyList<IGrouping<string, ActivityNode>> Grouped(IEnumerable<ActivityNode> nodes) =>
        nodes
            .OrderBy(n => Rank(n.Category))
            .ThenBy(n => KindRank(n.Kind))
            .ThenBy(n => n.NameAr, StringComparer.CurrentCulture)
            .GroupBy(n => n.Category)
            .ToArray();
}
