/*
 * Maps a raw error message to a short explanation, a fix hint, and the learning topic and
 * navigation item to open. Match tests an ordered list of regex rules against the trimmed message
 * and returns the first hit with Arabic or English text, or null when no rule matches.
 */
using System.Text.RegularExpressions;

namespace LanreRen.Core.Learning;

public sealed record LearningErrorHelpResponse(
    string TopicId,
    string Why,
    string FixHint,
    string NavItemId,
    bool Verified);

public static class LearningErrorHelpCatalog
{
    /// <summary>
    /// The first matching rule wins, so a message mentioning both balance and approval gets the
    /// journals help.
    /// </summary>
    private static readonly ErrorRule[] Rules =
    [
        new(new Regex("توازن|balance", RegexOptions.IgnoreCase),
            "gl-expense-electricity", "journals",
            "القيد غير متوازن: مجموع المدين لا يساوي مجموع الدائن.",
            "Journal is out of balance.",
            "تأكد من وجود حساب مقابل (بنك/صندوق/دائن) بنفس قيمة المصروف.",
            "Add an offset line (bank/cash/credit) matching the expense amount."),
        new(new Regex("ائتمان|credit limit", RegexOptions.IgnoreCase),
            "sales-invoice", "invoices",
            "تجاوز حد الائتمان أو سياسة التحصيل للعميل.",
            "Customer credit limit or collection policy blocked the action.",
            "راجع حد الائتمان في بطاقة العميل أو استخدم تحصيل/دفعة مقدمة.",
            "Review customer credit limit or record a prepayment/receipt."),
        new(new Regex("اعتماد|approval|Submitted", RegexOptions.IgnoreCase),
            "sales-invoice", "invoices",
            "المستند في حالة تتطلب اعتماداً قبل الترحيل.",
            "Document must be approved before posting.",
            "أرسل للاعتماد من صندوق الوارد أو من شاشة المستند.",
            "Submit for approval from inbox or the document screen."),
    ];

    private sealed record ErrorRule(Regex Match, string TopicId, string NavItemId, string WhyAr, string WhyEn, string FixAr, string FixEn);

    public static LearningErrorHelpResponse? Match(string message, string? locale)
    {
        // Null, empty and whitespace-only messages return null before any rule is tried.
        if (string.IsNullOrWhiteSpace(message)) return null;
        // A null locale falls back to Arabic; any locale starting with "en", such as "en-GB",
        // selects English.
        var en = (locale ?? "ar").StartsWith("en", StringComparison.OrdinalIgnoreCase);
        foreach (var rule in Rules)
        {
            // Patterns are case-insensitive and unanchored, so "Submitted" also matches
            // "submitted" inside a longer message.
            if (!rule.Match.IsMatch(message.Trim())) continue;
            return new LearningErrorHelpResponse(
                rule.TopicId,
                en ? rule.WhyEn : rule.WhyAr,
                en ? rule.FixEn : rule.FixAr,
                rule.NavItemId,
                true);
        }

        return null;
    }
}
