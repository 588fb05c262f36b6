/*
 * Reads an embedded JSON acceptance document once, on first use, and answers which activity codes
 * have passed sign-off and which rollout groups are ready. Each lookup first runs the incoming
 * code through ActivityTaxonomy.Normalize and then Resolve, so aliases and spacing variants land
 * on one canonical code, and every comparison ignores case. A code's status comes from the
 * document's activities map, with PASS as the fallback for codes in the globally approved list.
 * That list comes from the last completed fleet session when that session is READY, and otherwise
 * from globalProductionOps. The readiness properties combine these statuses with group-level
 * status fields, and Export bundles them all for reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LanreRen.Core.Activity;

/// <summary>
/// Operational + business sign-off gate: per-activity product runs (33‚Äì40) and dual baseline batches (A/B).
/// Data: activity-product-acceptance.json. PASS = admin/commercial verified in production UI.
/// </summary>
public static class ActivityProductAcceptanceRegistry
{
    /// <summary>
    /// These status strings are always compared case-insensitively in this class, so "pass" in the
    /// JSON counts as PASS.
    /// </summary>
    public const string Pass = "PASS";
    public const string NotVerified = "NOT_VERIFIED";
    public const string Fail = "FAIL";
    public const string Blocked = "BLOCKED";
    public const string Ready = "READY";

    /// <summary>
    /// أول عينة مرجعية لتصنيع/تموين سيارات تستعمل نفس قالب التشغيل والإثبات
    /// ثم تتوسّع لبقية الكتالوج (نفس الركائز: بروفايل → شاشات تشغيل → DND → Save → درع).
    /// </summary>
    public static IReadOnlyList<string> GoldReferenceActivityCodes =>
        Document.Value.GoldReferenceOps?.ActivityCodes is { Count: > 0 } refs
            ? refs.Select(ActivityTaxonomy.Normalize)
                .Where(c => c.Length > 0)
                .Select(c => ActivityTaxonomy.Resolve(c).Code)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
            : new List<string> { "bakery", "auto_dealer" };

    /// <summary>
    /// GoldReferenceActivityCodes falls back to bakery and auto_dealer when goldReferenceOps has no
    /// non-empty activityCodes list, so this can be true even with an empty document; blank input
    /// is rejected before Resolve.
    /// </summary>
    public static bool IsGoldReferenceActivity(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
            return false;
        code = ActivityTaxonomy.Resolve(code).Code;
        // The gold list is rebuilt from the document on every read, so the input is canonicalised
        // the same way as the list entries before comparison.
        return GoldReferenceActivityCodes.Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// جميع أكواد العينة المرجعية في حالة PASS ‚Äî تحديث JSON بعد إثبات ميداني فقط.
    /// </summary>
    public static bool IsGoldReferenceReady =>
        GoldReferenceActivityCodes.All(IsPass);

    /// <summary>
    /// أول موجة تطوير تشغيلي + إدارة + مبيعات وتحليل (7 أنشطة متبقية في العينة المرجعية).
    /// </summary>
    public static IReadOnlyList<string> ReferenceDevelopmentWaveActivityCodes =>
        Document.Value.ReferenceDevelopmentWave?.ActivityCodes is { Count: > 0 } refs
            ? refs.Select(ActivityTaxonomy.Normalize)
                .Where(c => c.Length > 0)
                .Select(c => ActivityTaxonomy.Resolve(c).Code)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList()
            : new List<string>();

    /// <summary>
    /// The wave list has no fallback, so when referenceDevelopmentWave lacks activityCodes every
    /// code returns false.
    /// </summary>
    public static bool IsReferenceDevelopmentWaveActivity(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
            return false;
        code = ActivityTaxonomy.Resolve(code).Code;
        return ReferenceDevelopmentWaveActivityCodes.Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A missing wave section or status reads as NOT_VERIFIED.
    /// </summary>
    public static string ReferenceDevelopmentWaveStatus =>
        Document.Value.ReferenceDevelopmentWave?.Status ?? NotVerified;

    /// <summary>
    /// Both the wave's own status must be READY and every wave code must pass; with an empty code
    /// list All is true, so the status alone decides.
    /// </summary>
    public static bool IsReferenceDevelopmentWaveReady =>
        string.Equals(ReferenceDevelopmentWaveStatus, Ready, StringComparison.OrdinalIgnoreCase)
        && ReferenceDevelopmentWaveActivityCodes.All(IsPass);

    /// <summary>آخر جلسة مكتملة (50 نشاطاً لكل جلسة).</summary>
    public static int LastCompletedGlobalFleetSession =>
        Document.Value.GlobalFleetRollout?.LastCompletedSession ?? 0;

    /// <summary>
    /// Session membership comes from GlobalFleetRolloutCatalog, not from the JSON, which only
    /// records how far the rollout got and each session's status.
    /// </summary>
    public static IReadOnlyList<string> GlobalFleetSessionCodes(int sessionNumber) =>
        GlobalFleetRolloutCatalog.CodesForSession(sessionNumber);

    public static bool IsGlobalFleetSessionReady(int sessionNumber)
    {
        // Sessions after the last completed one are never ready even if the JSON marks them READY,
        // and session numbers below 1 always fail.
        if (sessionNumber < 1 || sessionNumber > LastCompletedGlobalFleetSession)
            return false;
        // The sessions map is keyed by the decimal number as text, e.g. session 3 looks up "3".
        var key = sessionNumber.ToString();
        if (Document.Value.GlobalFleetRollout?.Sessions is { } sessions
            && sessions.TryGetValue(key, out var entry))
            return string.Equals(entry.Status, Ready, StringComparison.OrdinalIgnoreCase);
        return false;
    }

    public static IReadOnlyList<string> GloballyApprovedActivityCodes
    {
        get
        {
            // Preferred source: the cumulative codes of sessions 1 through the last completed one,
            // used only when that session is READY; e.g. lastCompletedSession 2 with
            // sessions["2"].status READY yields every code of sessions 1 and 2.
            if (LastCompletedGlobalFleetSession > 0 && IsGlobalFleetSessionReady(LastCompletedGlobalFleetSession))
                return GlobalFleetRolloutCatalog.CumulativeCodesThroughSession(LastCompletedGlobalFleetSession);

            // Fallback when fleet data is absent or not READY: the globalProductionOps list,
            // canonicalised and de-duplicated.
            if (Document.Value.GlobalProductionOps?.ActivityCodes is { Count: > 0 } list)
            {
                return list
                    .Select(ActivityTaxonomy.Normalize)
                    .Where(c => c.Length > 0)
                    .Select(c => ActivityTaxonomy.Resolve(c).Code)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            // With neither source present no activity is globally approved, and GetStatus then
            // reports PASS only for explicit activities entries.
            return Array.Empty<string>();
        }
    }

    public static bool IsGloballyApprovedActivity(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
            return false;
        code = ActivityTaxonomy.Resolve(code).Code;
        return GloballyApprovedActivityCodes.Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Alias ‚Äî كل الأنشطة المعتمدة عالمياً (كان يُقصد pilot سابقاً).</summary>
    public static IReadOnlyList<string> ProductionPilotActivityCodes => GloballyApprovedActivityCodes;

    /// <summary>Core platform gate (dev C1‚ÄìC15 + Windows host P11/P18-class).</summary>
    public static string CoreGateStatus =>
        Document.Value.CoreGateStatus ?? NotVerified;

    public static bool IsCoreGatePass =>
        string.Equals(CoreGateStatus, Pass, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An explicit activities entry wins over global approval: a code marked FAIL there returns
    /// FAIL even if it is globally approved, while an approved code with no entry returns PASS.
    /// </summary>
    public static string GetStatus(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
            return NotVerified;
        code = ActivityTaxonomy.Resolve(code).Code;
        // Whitespace-only values are treated as absent; any other value is returned trimmed but
        // otherwise as written, so unknown status words pass through unchanged.
        if (Document.Value.Activities.TryGetValue(code, out var raw) && !string.IsNullOrWhiteSpace(raw))
            return raw.Trim();
        if (IsGloballyApprovedActivity(code))
            return Pass;
        return NotVerified;
    }

    public static bool IsPass(string? activityCode) =>
        string.Equals(GetStatus(activityCode), Pass, StringComparison.OrdinalIgnoreCase);

    public static bool IsProductionPilotActivity(string? activityCode)
    {
        var code = ActivityTaxonomy.Normalize(activityCode);
        if (code.Length == 0)
            return false;
        code = ActivityTaxonomy.Resolve(code).Code;
        return ProductionPilotActivityCodes.Any(c => string.Equals(c, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Checked in order: the core gate must pass, then the fleet path is tried, then the
    /// globalProductionOps READY path. Statuses go through GetStatus, so one code explicitly marked
    /// FAIL in activities blocks readiness.
    /// </summary>
    public static bool IsGlobalProductionPilotReady
    {
        get
        {
            if (!IsCoreGatePass)
                return false;
            // The fleet path also requires a non-empty approved list, so an empty list cannot make
            // this true by itself.
            if (LastCompletedGlobalFleetSession > 0
                && IsGlobalFleetSessionReady(LastCompletedGlobalFleetSession)
                && GloballyApprovedActivityCodes.Count > 0
                && GloballyApprovedActivityCodes.All(c => string.Equals(GetStatus(c), Pass, StringComparison.OrdinalIgnoreCase)))
                return true;
            // Reached when the fleet path does not apply. With status READY and an empty pilot
            // list, All returns true.
            if (string.Equals(Document.Value.GlobalProductionOps?.Status, Ready, StringComparison.OrdinalIgnoreCase))
                return ProductionPilotActivityCodes.All(c => string.Equals(GetStatus(c), Pass, StringComparison.OrdinalIgnoreCase));
            return false;
        }
    }

    /// <summary>
    /// An unknown batch id or a batch without codes gives an empty list rather than throwing.
    /// </summary>
    public static IReadOnlyList<string> BatchCodes(string batchId)
    {
        if (!Document.Value.Batches.TryGetValue(batchId, out var raw) || raw.Codes is null)
            return Array.Empty<string>();
        return raw.Codes
            .Select(ActivityTaxonomy.Normalize)
            .Where(c => c.Length > 0)
            .Select(c => ActivityTaxonomy.Resolve(c).Code)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The top-level passCount counts only explicit PASS entries in activities, while each batch's
    /// passed list uses IsPass and so also includes globally approved codes with no entry. Batch
    /// codes are emitted as written in the JSON, and the batch passCount is the stored number, not
    /// recomputed.
    /// </summary>
    public static object Export() => new
    {
        coreGateStatus = CoreGateStatus,
        updatedAt = Document.Value.UpdatedAt,
        batches = Document.Value.Batches.ToDictionary(
            kv => kv.Key,
            kv => new
            {
                label = kv.Value.Label,
                codes = kv.Value.Codes,
                baselineHostEvidence = kv.Value.BaselineHostEvidence,
                passCount = kv.Value.PassCount,
                passed = (kv.Value.Codes ?? new List<string>()).Where(c => IsPass(c)).ToList(),
            }),
        activities = Document.Value.Activities,
        passCount = Document.Value.Activities.Count(kv => string.Equals(kv.Value, Pass, StringComparison.OrdinalIgnoreCase)),
        globalProductionOps = Document.Value.GlobalProductionOps,
        globalProductionPilotReady = IsGlobalProductionPilotReady,
        goldReferenceOps = Document.Value.GoldReferenceOps,
        goldReferenceReady = IsGoldReferenceReady,
        referenceDevelopmentWave = Document.Value.ReferenceDevelopmentWave,
        referenceDevelopmentWaveCount = ReferenceDevelopmentWaveActivityCodes.Count,
        referenceDevelopmentWaveReady = IsReferenceDevelopmentWaveReady,
        globallyApprovedActivities = GloballyApprovedActivityCodes,
        globallyApprovedCount = GloballyApprovedActivityCodes.Count,
        globalFleetRollout = Document.Value.GlobalFleetRollout,
        lastCompletedGlobalFleetSession = LastCompletedGlobalFleetSession,
    };

    /// <summary>
    /// Built by a single Load call on first access and shared by every member;
    /// ExecutionAndPublication makes concurrent first readers wait for that one call, and the
    /// document is never reloaded afterwards.
    /// </summary>
    private static readonly Lazy<AcceptanceDocument> Document =
        new(Load, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// A missing resource, malformed JSON or a null result each yields an empty document instead of
    /// an exception, so statuses read NOT_VERIFIED and lists fall back to their defaults.
    /// </summary>
    private static AcceptanceDocument Load()
    {
        try
        {
            var asm = typeof(ActivityProductAcceptanceRegistry).Assembly;
            // This name has to match the embedded resource's manifest name exactly; a mismatch
            // gives a null stream and thus a silently empty document.
            using var stream = asm.GetManifestResourceStream(
                "LanreRen.Core.Activity.activity-product-acceptance.json");
            if (stream is null)
                return new AcceptanceDocument();
            // PropertyNameCaseInsensitive lets the JSON keys differ in case from the
            // JsonPropertyName values below.
            return JsonSerializer.Deserialize<AcceptanceDocument>(
                       stream,
                       new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                   ?? new AcceptanceDocument();
        }
        catch
        {
            return new AcceptanceDocument();
        }
    }

    private sealed class AcceptanceDocument
    {
        /// <summary>
        /// Because matching ignores case, a key spelled "coreGateStatus" also binds here.
        /// </summary>
        [JsonPropertyName("CoreGateStatus")]
        public string? CoreGateStatus { get; set; }

        [JsonPropertyName("updatedAt")]
        public string? UpdatedAt { get; set; }

        [JsonPropertyName("batches")]
        public Dictionary<string, BatchEntry> Batches { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        [JsonPropertyName("activities")]
        public Dictionary<string, string> Activities { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);

        [JsonPropertyName("globalProductionOps")]
        public GlobalProductionOpsEntry? GlobalProductionOps { get; set; }

        [JsonPropertyName("goldReferenceOps")]
        public GoldReferenceOpsEntry? GoldReferenceOps { get; set; }

        /// <summary>
        /// This section reuses the gold-reference shape; only Status and ActivityCodes drive logic
        /// here, and the other fields surface only through Export.
        /// </summary>
        [JsonPropertyName("referenceDevelopmentWave")]
        public GoldReferenceOpsEntry? ReferenceDevelopmentWave { get; set; }

        [JsonPropertyName("globalFleetRollout")]
        public GlobalFleetRolloutEntry? GlobalFleetRollout { get; set; }
    }

    private sealed class GlobalFleetRolloutEntry
    {
        [JsonPropertyName("lastCompletedSession")]
        public int LastCompletedSession { get; set; }

        /// <summary>
        /// Defaults to the catalog's session size when the JSON omits it; no logic in this class
        /// reads it.
        /// </summary>
        [JsonPropertyName("sessionSize")]
        public int SessionSize { get; set; } = GlobalFleetRolloutCatalog.SessionSize;

        [JsonPropertyName("runner")]
        public string? Runner { get; set; }

        [JsonPropertyName("sessions")]
        public Dictionary<string, GlobalFleetSessionEntry> Sessions { get; set; } =
            new(StringComparer.OrdinalIgnoreCase);
    }

    private sealed class GlobalFleetSessionEntry
    {
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("label")]
        public string? Label { get; set; }

        /// <summary>
        /// This is a stored count that is never checked against the catalog.
        /// </summary>
        [JsonPropertyName("passCount")]
        public int PassCount { get; set; }

        [JsonPropertyName("setupRange")]
        public string? SetupRange { get; set; }
    }

    private sealed class GoldReferenceOpsEntry
    {
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("scope")]
        public string? Scope { get; set; }

        [JsonPropertyName("asOf")]
        public string? AsOf { get; set; }

        [JsonPropertyName("activityCodes")]
        public List<string>? ActivityCodes { get; set; }

        [JsonPropertyName("note")]
        public string? Note { get; set; }
    }

    private sealed class GlobalProductionOpsEntry
    {
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("scope")]
        public string? Scope { get; set; }

        [JsonPropertyName("asOf")]
        public string? AsOf { get; set; }

        [JsonPropertyName("activityCodes")]
        public List<string>? ActivityCodes { get; set; }

        [JsonPropertyName("runner")]
        public string? Runner { get; set; }

        [JsonPropertyName("note")]
        public string? Note { get; set; }
    }

    private sealed class BatchEntry
    {
        [JsonPropertyName("label")]
        public string? Label { get; set; }

        [JsonPropertyName("codes")]
        public List<string>? Codes { get; set; }

        [JsonPropertyName("baselineHostEvidence")]
        public bool BaselineHostEvidence { get; set; }

        /// <summary>
        /// Exported unchanged by Export, next to the recomputed passed list.
        /// </summary>
        [JsonPropertyName("passCount")]
        public int PassCount { get; set; }
    }
}
