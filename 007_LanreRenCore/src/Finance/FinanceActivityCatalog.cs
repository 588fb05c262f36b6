/*
 * Keeps a fixed table of default lending terms, one profile per activity code, and indexes it by
 * code ignoring case. Every lookup first passes the caller's code through
 * ActivityTaxonomy.Normalize. An unknown code gets a consumer-lending profile built on the spot.
 * The origination and factoring checks reuse the same normalization, so they agree with Get on
 * which code is meant.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Finance;

/// <summary>
/// Default lending product terms per finance activity code.
/// The group hub, the finance engine and the truth platform do not originate loans.
/// </summary>
public static class FinanceActivityCatalog
{
    public enum ActivityKind
    {
        GroupHub,
        PlatformEngine,
        PlatformRisk,
        PlatformTreasury,
        PlatformTruth,
        LendingConsumer,
        LendingSme,
        LendingSecured,
        LendingMicro,
        LendingLease,
    }

    public sealed record Profile(
        string Code,
        ActivityKind Kind,
        string ProductNameAr,
        decimal AnnualRatePercent,
        int DefaultTermMonths,
        decimal MaxPrincipal,
        int GraceMonths,
        decimal BalloonPercentAtEnd,
        decimal EarlySettlementPenaltyPercent);

    /// <summary>
    /// Rates and percentages are whole percent values, so 16m means 16 %. The risk, treasury and
    /// truth rows carry a 0 % rate.
    /// </summary>
    private static readonly Profile[] Profiles =
    [
        // Platform + group anchors
        new("banking_finance", ActivityKind.GroupHub, "مجموعة التمويل — منتج مرجعي", 16m, 12, 1_000_000m, 0, 0m, 0m),
        new("finance_engine", ActivityKind.PlatformEngine, "FinanceCore — منتج قياسي", 15m, 24, 2_000_000m, 0, 0m, 0m),
        new("credit_engine", ActivityKind.PlatformEngine, "CreditPulse — منتج قرار", 17m, 18, 750_000m, 0, 0m, 0m),
        new("credit_risk", ActivityKind.PlatformRisk, "RiskGuard — محفظة IFRS 9", 0m, 12, 500_000m, 0, 0m, 0m),
        new("treasury_alm", ActivityKind.PlatformTreasury, "TreasuryALM — book", 0m, 12, 5_000_000m, 0, 0m, 0m),
        new("operational_risk", ActivityKind.PlatformRisk, "OpRisk — مرجع تشغيل", 0m, 12, 100_000m, 0, 0m, 0m),
        new("fin_truth", ActivityKind.PlatformTruth, "FinTruth — subledger", 0m, 12, 10_000_000m, 0, 0m, 0m),

        // Lending origination
        new("consumer_finance", ActivityKind.LendingConsumer, "RetailLend — تمويل أفراد", 18m, 12, 150_000m, 0, 0m, 1m),
        new("vehicle_finance", ActivityKind.LendingSecured, "AutoLend — تمويل مركبات", 14m, 48, 400_000m, 0, 10m, 1.5m),
        new("mortgage_finance", ActivityKind.LendingSecured, "HomeLend — تمويل عقاري", 11m, 240, 3_000_000m, 0, 0m, 2m),
        new("factoring", ActivityKind.LendingSecured, "FactorFlow — تخصيم", 13m, 6, 800_000m, 0, 0m, 0m),
        new("sme_retail_finance", ActivityKind.LendingSme, "SMECapital — منشآت", 16m, 36, 600_000m, 1, 0m, 1m),
        new("sme_microfinance", ActivityKind.LendingMicro, "MicroCapital — أصغر", 22m, 12, 25_000m, 0, 0m, 0m),
        new("leasing_finance", ActivityKind.LendingLease, "LeaseMaster — IFRS 16", 12m, 60, 1_200_000m, 0, 15m, 1m),
    ];

    /// <summary>
    /// ToDictionary throws on duplicate keys, and keys compare ignoring case. Adding a row whose
    /// code differs from an existing one only by case would therefore fail the type's static
    /// initialization.
    /// </summary>
    private static readonly Dictionary<string, Profile> ByCode = Profiles
        .ToDictionary(p => p.Code, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the table itself in declaration order, platform rows first.
    /// </summary>
    public static IReadOnlyList<Profile> All() => Profiles;

    public static Profile Get(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        // The fallback profile is not cached and keeps the normalized code. For example,
        // "unknown_code" yields LendingConsumer at 18 %, 12 months, a 500,000 cap, and no grace,
        // balloon or penalty.
        return ByCode.TryGetValue(code, out var profile)
            ? profile
            : new Profile(code, ActivityKind.LendingConsumer, "منتج تمويل قياسي", 18m, 12, 500_000m, 0, 0m, 0m);
    }

    /// <summary>Origination grants (application + disbursement) — not on the group hub, the finance engine or platform-truth activities.</summary>
    public static bool SupportsOrigination(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        // These two codes are rejected by name. Other platform codes pass unless their kind is
        // PlatformTruth, so "credit_engine", "credit_risk" and "treasury_alm" return true. So do
        // unknown codes, whose fallback kind is LendingConsumer.
        if (string.Equals(code, "finance_engine", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(code, "banking_finance", StringComparison.OrdinalIgnoreCase))
            return false;

        return Get(code).Kind != ActivityKind.PlatformTruth;
    }

    /// <summary>
    /// Only the normalized code "factoring" matches; the other secured kinds do not.
    /// </summary>
    public static bool RequiresFactoringInvoice(string? activityCode)
        => string.Equals(ActivityTaxonomy.Normalize(activityCode), "factoring", StringComparison.OrdinalIgnoreCase);
}
