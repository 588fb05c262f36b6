using LanreRen.Core.Activity;
using LanreRen.Core.Masters;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Activity-driven CoA inputs: the posting ledger accounts a company
/// provisions from its <c>IndustryCode</c> (pack-aligned subset of the standard CoA)
/// and the subs the tree surfaces. Pure data — the SubHeader/Header ids come from
/// <see cref="ChartOfAccounts"/>; the pack from <see cref="ActivityTaxonomy"/>.
/// </summary>
public static class CoaActivityTemplates
{
    /// <summary>Resolves an industry code to its capability pack via the shared taxonomy.</summary>
    public static string ResolvePack(string industryCode)
        => ActivityTaxonomy.Resolve(industryCode).CapabilityPack;

    /// <summary>
    /// The CoA template pack for an industry code: "construction" for construction activities,
    /// else the capability pack ("services", "trading" or "retail").
    /// </summary>
    public static string TemplatePackFor(string? industryCode)
        => ConstructionOps.IsConstructionActivity(industryCode) ? "construction" : ResolvePack(industryCode ?? string.Empty);

    /// <summary>
    /// ParentSubHeaderCode is the key that SubHeaderIdFor resolves, so it must be one of "11",
    /// "21", "3", "41", "5", "51", "1", "2" or "4". Any other value quietly rolls up to the Asset
    /// header.
    /// </summary>
    public sealed record PostingAccount(string Code, string NameAr, string Type, string ParentSubHeaderCode);

    /// <summary>Posting accounts per pack — 4-digit code + Arabic name + sub-header link.</summary>
    public static IReadOnlyList<PostingAccount> PostingAccountsFor(string industryCode) =>
        ResolvePack(industryCode) switch
        {
            "trading" => TradingAccounts,
            "retail" => RetailAccounts,
            _ => ServicesAccounts,
        };

    /// <summary>The CoA sub (or header) that a pack posting account rolls up to.</summary>
    public static Guid? SubHeaderIdFor(string parentSubHeaderCode) => parentSubHeaderCode switch
    {
        "11" => ChartOfAccounts.CurrentAssetsId,
        "21" => ChartOfAccounts.CurrentLiabilitiesId,
        "3"  => ChartOfAccounts.HeaderIdFor("Equity"),
        "41" => ChartOfAccounts.OperatingIncomeId,
        "5"  => ChartOfAccounts.HeaderIdFor("Expense"),
        "51" => ChartOfAccounts.CostOfSalesId,
        _ => ChartOfAccounts.HeaderIdFor(parentSubHeaderCode switch { "1" => "Asset", "2" => "Liability", "4" => "Income", _ => "Asset" }),
    };

    /// <summary>
    /// This is the fallback list for every pack other than "trading" and "retail", including codes
    /// the taxonomy resolves to an unknown pack. It has no inventory or cost-of-sales accounts, so
    /// expenses link straight to the "5" header.
    /// </summary>
    private static readonly PostingAccount[] ServicesAccounts =
    [
        new("1010", "النقدية بالصندوق", "Asset", "11"),
        new("1020", "حسابات بنكية", "Asset", "11"),
        new("1110", "العملاء", "Asset", "11"),
        new("1120", "أرصدة مدينة أخرى", "Asset", "11"),
        new("2110", "الموردون", "Liability", "21"),
        new("2120", "ضريبة القيمة المضافة دائنة", "Liability", "21"),
        new("3100", "رأس المال", "Equity", "3"),
        new("4100", "إيرادات الخدمات", "Income", "41"),
        new("5100", "مصروفات الموظفين", "Expense", "5"),
        new("5200", "مصروفات إدارية وعمومية", "Expense", "5"),
    ];

    /// <summary>
    /// The codes line up with the other packs for shared concepts, such as 1010 cash and 2110
    /// suppliers, so the same code means the same role whichever pack a company gets. Cost of goods
    /// sold rolls up to sub "51", not to the Expense header.
    /// </summary>
    private static readonly PostingAccount[] TradingAccounts =
    [
        new("1010", "النقدية", "Asset", "11"),
        new("1020", "حسابات بنكية", "Asset", "11"),
        new("1110", "العملاء", "Asset", "11"),
        new("1310", "مخزون بضاعة", "Asset", "11"),
        new("1410", "ضريبة مدينة", "Asset", "11"),
        new("2110", "الموردون", "Liability", "21"),
        new("2120", "ضريبة دائنة", "Liability", "21"),
        new("4100", "إيرادات المبيعات", "Income", "41"),
        new("5110", "تكلفة البضاعة المباعة", "Expense", "51"),
        new("5200", "مصروفات تشغيلية", "Expense", "5"),
    ];

    /// <summary>
    /// This is the trading set plus 4110 sales discounts and 5120 stock shortage or surplus. Note
    /// that 4110 is typed Income under "41" rather than as an expense.
    /// </summary>
    private static readonly PostingAccount[] RetailAccounts =
    [
        new("1010", "صندوق نقاط البيع", "Asset", "11"),
        new("1020", "حسابات بنكية", "Asset", "11"),
        new("1110", "العملاء", "Asset", "11"),
        new("1310", "مخزون محلات", "Asset", "11"),
        new("1410", "ضريبة مدينة", "Asset", "11"),
        new("2110", "الموردون", "Liability", "21"),
        new("2120", "ضريبة دائنة", "Liability", "21"),
        new("4100", "مبيعات التجزئة", "Income", "41"),
        new("4110", "خصومات المبيعات", "Income", "41"),
        new("5110", "تكلفة المبيعات", "Expense", "51"),
        new("5120", "عجز/زيادة مخزون", "Expense", "51"),
        new("5200", "مصروفات المحل", "Expense", "5"),
    ];
}
