/*
 * Builds localized help for document fields by finding the field in FieldPolicyRules.Catalog and
 * adding optional written copy from the Help table. Resolve does the lookup and chooses Arabic or
 * English text. ListAll runs Resolve over every catalog entry to build a flat list. Fields with no
 * Help entry fall back to generated purpose text and a dash as the example.
 */
using LanreRen.Core.Security;

namespace LanreRen.Core.Learning;

/// <summary>
/// Field help drawn from the same catalog as the role field policies (<see cref="FieldPolicyRules"/>).
/// Fields without dedicated copy get a generic description.
/// </summary>
public static class LearningFieldHelpCatalog
{
    public static LearningFieldHelpResponse? Resolve(string? docType, string? field, string locale)
    {
        if (string.IsNullOrWhiteSpace(docType) || string.IsNullOrWhiteSpace(field))
            return null;

        // Matching ignores case, so "PARTY"/"taxid" finds a catalog entry spelled ("party",
        // "TaxId"). The first match wins.
        var match = FieldPolicyRules.Catalog.FirstOrDefault(c =>
            c.DocType.Equals(docType, StringComparison.OrdinalIgnoreCase)
            && c.Field.Equals(field, StringComparison.OrdinalIgnoreCase));

        // When nothing matches, FirstOrDefault returns the default element, whose fields are all
        // null, so this check treats it as not found.
        if (match.DocType == null && match.Field == null && match.LabelAr == null)
            return null;

        // The key uses the catalog's own spelling rather than the caller's, because the Help
        // dictionary compares strings case-sensitively.
        var key = (match.DocType, match.Field);
        // A missing key leaves copy as the default tuple with every part null, which triggers the
        // fallbacks below.
        Help.TryGetValue(key, out var copy);
        // A null locale counts as Arabic. "en", "en-US" and similar values select English, and any
        // other value selects Arabic.
        var isEn = (locale ?? "ar").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        var purpose = copy.PurposeAr ?? $"يحدّد أو يعرض «{match.LabelAr}» على مستند {match.DocType}.";
        var purposeEn = copy.PurposeEn ?? $"Captures or displays «{match.Field}» on {match.DocType} documents.";
        var example = copy.ExampleAr ?? "—";
        var exampleEn = copy.ExampleEn ?? "—";
        return new LearningFieldHelpResponse(
            match.Field,
            isEn ? match.Field : match.LabelAr,
            isEn ? purposeEn : purpose,
            isEn ? exampleEn : example,
            isEn ? "Field is governed by role field policies (View/Hidden/ReadOnly)." : "الحقل خاضع لصلاحيات الحقول (عرض/إخفاء/قراءة فقط).",
            Verified: true);
    }

    public static IReadOnlyList<LearningFieldListItem> ListAll(string locale)
    {
        var isEn = (locale ?? "ar").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        return FieldPolicyRules.Catalog.Select(c =>
        {
            // Resolve returns null here only for a catalog entry whose DocType or Field is blank.
            // Such rows get empty text and Verified false.
            var h = Resolve(c.DocType, c.Field, locale);
            return new LearningFieldListItem(
                c.DocType,
                c.Field,
                isEn ? c.Field : c.LabelAr,
                h?.Purpose ?? "",
                h?.Example ?? "",
                h?.Verified ?? false);
        }).ToArray();
    }

    private static readonly Dictionary<(string Doc, string Field), (string? PurposeAr, string? PurposeEn, string? ExampleAr, string? ExampleEn)> Help = new()
    {
        [("party", "TaxId")] = ("رقم التعريف الضريبي للعميل/المورد للفواتير الإلكترونية والتقارير.", "Tax identification for e-invoicing and statutory reports.", "300123456789003", "300123456789003"),
        [("party", "CreditLimit")] = ("الحد الأقصى للمديونية المسموح بها قبل حظر البيع الآجل.", "Maximum open AR allowed before credit block.", "50000", "50000"),
        [("party", "ReceivableAccountCode")] = ("حساب العملاء في دليل الحسابات لترحيل فواتير البيع.", "AR control account for sales posting.", "1200", "1200"),
        [("invoice", "Notes")] = ("بيان يظهر على الفاتورة المطبوعة ولا يؤثر على الترحيل المحاسبي.", "Printed invoice memo; does not change GL posting.", "تسليم خلال 3 أيام", "Delivery within 3 days"),
        [("product", "IncomeAccountCode")] = ("حساب الإيراد الافتراضي عند ترحيل فاتورة بيع هذا الصنف.", "Default revenue account on sales posting.", "4100", "4100"),
        [("employee", "BasicSalary")] = ("الراتب الأساسي الشهري قبل البدلات والاستقطاعات.", "Monthly base salary before allowances/deductions.", "8000", "8000"),
    };
}
