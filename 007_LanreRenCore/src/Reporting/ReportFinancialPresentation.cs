/*
 * Sorts trial-balance accounts into IFRS 18 profit-or-loss buckets by keyword matching on code and
 * name, falling back to account type, and maps each bucket to an Arabic display label. It also
 * builds a fixed list of disclosure notes dated at the report date, adding the comparative date
 * and the distinct account types when they are available. Every member is static and no state is
 * shared between calls.
 */
namespace LanreRen.Core.Reporting;

/// <summary>
/// IFRS 18–oriented presentation heuristics + IAS 1 disclosure notes from TB snapshot.
/// </summary>
public static class ReportFinancialPresentation
{
    public static class Ifrs18Bucket
    {
        public const string OperatingRevenue = "OperatingRevenue";
        public const string OperatingExpense = "OperatingExpense";
        public const string OtherIncome = "OtherIncome";
        public const string FinanceCost = "FinanceCost";
        public const string IncomeTax = "IncomeTax";
        public const string Discontinued = "Discontinued";
        public const string Unclassified = "Unclassified";
    }

    /// <summary>
    /// Checks run in a fixed priority: discontinued, then tax, then finance keywords, then type, so
    /// a name like "Discontinued loan" lands in Discontinued. Example: code 6100, name "Loan
    /// interest", type Expense gives "6100 loan interest", which matches "loan" and yields
    /// FinanceCost.
    /// </summary>
    public static string ResolveIfrs18Bucket(ReportAccount account)
    {
        var hay = (account.Code + " " + account.Name).ToLowerInvariant();
        if (ContainsAny(hay, "discontinued", "discont", "متوقف"))
        {
            return Ifrs18Bucket.Discontinued;
        }

        if (ContainsAny(hay, "income tax", "tax expense", "ضريبة الدخل", "ضريبة", "zakat", "زكاة"))
        {
            return Ifrs18Bucket.IncomeTax;
        }

        if (ContainsAny(hay, "interest", "finance", "loan", "borrowing", "فائدة", "تمويل", "قروض"))
        {
            // Finance-keyword accounts split on type alone: Income becomes OtherIncome, and any
            // other type, including non-P&L ones, becomes FinanceCost.
            return account.Type == "Income" ? Ifrs18Bucket.OtherIncome : Ifrs18Bucket.FinanceCost;
        }

        // The type comparison is exact and case-sensitive, so "income" falls to Unclassified.
        return account.Type switch
        {
            "Income" => Ifrs18Bucket.OperatingRevenue,
            "Expense" => Ifrs18Bucket.OperatingExpense,
            _ => Ifrs18Bucket.Unclassified
        };
    }

    /// <summary>
    /// Unclassified and any unknown bucket string map to a dash.
    /// </summary>
    public static string BucketDisplay(string bucket) => bucket switch
    {
        Ifrs18Bucket.OperatingRevenue => "إيرادات تشغيلية",
        Ifrs18Bucket.OperatingExpense => "مصروفات تشغيلية",
        Ifrs18Bucket.OtherIncome => "إيرادات أخرى",
        Ifrs18Bucket.FinanceCost => "تكلفة تمويل",
        Ifrs18Bucket.IncomeTax => "ضريبة الدخل",
        Ifrs18Bucket.Discontinued => "عمليات متوقفة",
        _ => "—"
    };

    /// <summary>
    /// Notes come out in order N-01 to N-05, and each carries asOn; N-04 is left out when no
    /// accounts are given.
    /// </summary>
    public static IReadOnlyList<FinancialNoteLine> BuildDisclosureNotes(
        IReadOnlyList<ReportAccount> accounts,
        DateTimeOffset asOn,
        DateTimeOffset? compareAsOn)
    {
        var notes = new List<FinancialNoteLine>
        {
            new(
                "N-01",
                "IAS 1",
                "Basis of preparation",
                "أساس الإعداد",
                "Going concern; accrual basis; company currency.",
                asOn),
            new(
                "N-02",
                "IFRS 18",
                "Presentation and disclosure",
                "العرض والإفصاح",
                "Statement of profit or loss categorized by IFRS 18 buckets (heuristic until COA tags).",
                asOn),
            new(
                "N-03",
                "IAS 1",
                "Comparative information",
                "المعلومات المقارنة",
                compareAsOn.HasValue
                    ? $"Comparative amounts as on {compareAsOn:yyyy-MM-dd}."
                    : "No comparative period selected.",
                asOn)
        };

        // Types are deduplicated ignoring case, keeping the first spelling seen, then sorted; for
        // example Expense, expense, Asset gives "Asset, Expense".
        var types = accounts.Select(a => a.Type).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(t => t).ToList();
        if (types.Count > 0)
        {
            notes.Add(new FinancialNoteLine(
                "N-04",
                "IAS 1",
                "Significant account classes",
                "فئات الحسابات الهامة",
                $"Present classes: {string.Join(", ", types)}.",
                asOn));
        }

        notes.Add(new FinancialNoteLine(
            "N-05",
            "IAS 10",
            "Events after the reporting period",
            "الأحداث بعد فترة التقرير",
            "No adjusting subsequent events recorded in this snapshot engine; disclose manually if material.",
            asOn));

        return notes;
    }

    /// <summary>
    /// Stops at the first needle found; with no needles it returns false.
    /// </summary>
    private static bool ContainsAny(string hay, params string[] needles)
    {
        foreach (var n in needles)
        {
            if (hay.Contains(n, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
