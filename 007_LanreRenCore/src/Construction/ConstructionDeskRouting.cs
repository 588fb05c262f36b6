/*
 * Turns a workspace tab label into a resource route name. ResolveResource trims the label and
 * returns null for empty, dashboard, project-hub and closeout tabs. It then tries an exact ordinal
 * lookup, then a fixed chain of case-insensitive substring families where the first hit wins.
 * Anything still unmatched falls back to sector measurements. DefaultMeasureKind separately maps a
 * sector code to the measure-kind string used on ConstructionSectorMeasurement.
 */
using System.Linq;

namespace LanreRen.Core.Construction;

public static class ConstructionDeskRouting
{
    public const string SectorMeasurements = "sector-measurements";
    public const string DredgingOperations = "dredging-operations";
    public const string RoadMeasurements = "road-measurements";

    /// <summary>
    /// Keys must match the trimmed tab exactly, including case, because the comparer is Ordinal.
    /// For example, "rfi" misses here but still reaches "rfis" through the case-insensitive "RFI"
    /// substring check further down.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> Exact = new(System.StringComparer.Ordinal)
    {
        ["الموقع"] = "site-daily-reports",
        ["يومية"] = "site-diaries",
        ["المطالبات"] = "claims",
        ["مطالبات"] = "claims",
        ["RFI"] = "rfis",
        ["السلامة"] = "hse-events",
        ["الجودة"] = "quality-records",
        ["تكريك"] = DredgingOperations,
        ["طرق"] = RoadMeasurements,
        ["أسفلت"] = RoadMeasurements,
        ["المواد"] = "material-issues",
        ["العمالة"] = "labor-entries",
        ["المعدات"] = "equipment-logs",
        ["معدات"] = "equipment-logs",
        ["معدات/سفن"] = "equipment-logs",
        ["باطن"] = "subcontracts",
        ["مستندات"] = "documents",
        ["التخطيط"] = "schedule-activities",
        ["تأخيرات"] = "delays",
        ["القياسات"] = SectorMeasurements,
        ["قياسات"] = SectorMeasurements,
        ["القياس"] = SectorMeasurements,
    };

    public static bool IsDashboard(string tab)
    {
        // A null tab becomes an empty string, so these predicates never throw on null. StartsWith
        // means any label beginning with the prefix counts as a dashboard.
        var trimmed = (tab ?? "").Trim();
        return trimmed.StartsWith("لوحة", System.StringComparison.Ordinal)
            || string.Equals(trimmed, "كل القطاعات", System.StringComparison.Ordinal)
            || string.Equals(trimmed, "كل التخصصات", System.StringComparison.Ordinal);
    }

    public static bool IsProjectHub(string tab)
    {
        var trimmed = (tab ?? "").Trim();
        // These are whole-string ordinal equality tests after trimming. A hub name with extra
        // words around it does not match here.
        return trimmed is "BOQ" or "WBS" or "مستخلصات" or "تكلفة" or "تشطيبات/MEP" or "جدول الكميات" or "العقود" or "الفوترة";
    }

    public static bool IsCloseout(string tab)
    {
        var trimmed = (tab ?? "").Trim();
        return trimmed is "إغلاق" or "الإغلاق";
    }

    /// <summary>Resolves a workspace tab to a resource route, or null for dashboard, project hub and closeout tabs.</summary>
    public static string? ResolveResource(string tab)
    {
        var trimmed = (tab ?? "").Trim();
        // An empty or whitespace tab returns null here instead of reaching the final fallback,
        // which would otherwise route it to SectorMeasurements.
        if (trimmed.Length == 0 || IsDashboard(trimmed) || IsProjectHub(trimmed) || IsCloseout(trimmed))
        {
            return null;
        }

        if (Exact.TryGetValue(trimmed, out var mapped))
        {
            return mapped;
        }

        // Dredging is checked before roads and sector measurements. So a tab containing both
        // "تكريك" and "قياس" resolves to DredgingOperations.
        if (ContainsAny(trimmed, "تكريك", "أعماق", "إلقاء", "مسح"))
        {
            return DredgingOperations;
        }

        // "station" is matched case-insensitively, so a label with "Station" also lands on
        // RoadMeasurements.
        if (ContainsAny(trimmed, "أسفلت", "طبقات", "محاذاة", "ترابية", "سلسلة", "station"))
        {
            return RoadMeasurements;
        }

        // This wide family runs before the site, claim, RFI and other checks, so a tab containing
        // "خط" or "ري" anywhere is taken as a measurement even if it also names, say, "مواد".
        // Short needles like "ري" match inside longer words; "خط" inside "تخطيط" does not count,
        // so planning tabs reach the schedule check below.
        if (!ContainsAny(trimmed, "تخطيط") && ContainsAny(
                trimmed,
                "قياس",
                "تقدم",
                "تشغيل",
                "اختبار",
                "تركيب",
                "قبول",
                "خط",
                "شبكة",
                "محطة",
                "كابل",
                "فايبر",
                "خوازيق",
                "حقن",
                "دمك",
                "محارة",
                "دهان",
                "أرضيات",
                "عزل",
                "ري",
                "زراعة",
                "Hardscape",
                "أرصفة",
                "حواجز",
                "بحور",
                "مسار",
                "إشارات"))
        {
            return SectorMeasurements;
        }

        // When a tab contains both needles, diaries win because the inner test checks "يومية"
        // first.
        if (ContainsAny(trimmed, "موقع", "يومية"))
        {
            return trimmed.Contains("يومية", System.StringComparison.Ordinal) ? "site-diaries" : "site-daily-reports";
        }

        if (ContainsAny(trimmed, "مطالب"))
        {
            return "claims";
        }

        if (ContainsAny(trimmed, "RFI", "هندسة"))
        {
            return "rfis";
        }

        if (ContainsAny(trimmed, "سلامة"))
        {
            return "hse-events";
        }

        if (ContainsAny(trimmed, "جودة"))
        {
            return "quality-records";
        }

        if (ContainsAny(trimmed, "مواد"))
        {
            return "material-issues";
        }

        if (ContainsAny(trimmed, "عمالة"))
        {
            return "labor-entries";
        }

        if (ContainsAny(trimmed, "معدات", "سفن"))
        {
            return "equipment-logs";
        }

        if (ContainsAny(trimmed, "باطن", "مقاول"))
        {
            return "subcontracts";
        }

        if (ContainsAny(trimmed, "مستند", "مخطط"))
        {
            return "documents";
        }

        // Tabs containing "تخطيط" skipped the sector family above. They land here unless an
        // earlier check, such as site, claims or materials, already matched.
        if (ContainsAny(trimmed, "تخطيط", "جدول"))
        {
            return "schedule-activities";
        }

        if (ContainsAny(trimmed, "تأخير"))
        {
            return "delays";
        }

        // This is a second path to "claims", reached only after every earlier family has missed.
        if (ContainsAny(trimmed, "تغيير"))
        {
            return "claims";
        }

        // Unrecognised labels default to SectorMeasurements, so past the initial null cases this
        // method never returns null.
        return SectorMeasurements;
    }

    /// <summary>
    /// Any stops at the first needle found. OrdinalIgnoreCase only changes results for the Latin
    /// needles such as "RFI", "station" and "Hardscape".
    /// </summary>
    private static bool ContainsAny(string tab, params string[] needles)
        => needles.Any(n => tab.Contains(n, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>Maps a sector code to the default measure kind used by ConstructionSectorMeasurement records.</summary>
    public static string DefaultMeasureKind(string? sectorCode)
        => (sectorCode ?? "buildings").ToLowerInvariant() switch
        {
            "roads" or "bridges" => "chainage_layer",
            "dredging" or "marine" => "volume_depth",
            "water" or "wastewater" or "public_works" => "network_length",
            "telecom" or "electrical" or "electromechanical" => "commission_item",
            "piling" or "soil_improvement" => "pile_depth",
            "plumbing" or "insulation" or "finishing" or "landscape" => "area_finish",
            "rail_metro" => "track_km",
            _ => "progress",
        };
}
