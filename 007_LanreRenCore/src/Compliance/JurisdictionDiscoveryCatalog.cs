/*
 * Builds an in-memory jurisdiction catalog from an embedded JSON resource and maps each entry to a
 * CountryComplianceProfile with enum tiers and statuses plus derived authority, adapter and
 * blocked-reason fields. The profiles are indexed by upper-cased ISO code. FindByIso drives
 * RequiresElectronicComplianceRecord, and RunCoverageAudit counts the loaded profiles by tier and
 * status. Shared gives one lazily built instance, so through it the resource is parsed at most
 * once.
 */
using System.Text.Json;

namespace LanreRen.Core.Compliance;

/// <summary>
/// Catalog of jurisdictions loaded from the embedded <c>Data/jurisdiction-discovery.json</c> resource.
/// </summary>
public sealed class JurisdictionDiscoveryCatalog
{
    private readonly IReadOnlyList<CountryComplianceProfile> _profiles;
    /// <summary>
    /// Holds only profiles that have a non-blank ISO code. Entries without one still appear in All
    /// but cannot be looked up.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CountryComplianceProfile> _byIso;

    /// <summary>
    /// Lazy uses its default thread-safe mode, so concurrent first reads of Shared build a single
    /// catalog.
    /// </summary>
    private static readonly Lazy<JurisdictionDiscoveryCatalog> SharedLazy =
        new(() => new JurisdictionDiscoveryCatalog());

    /// <summary>Embedded discovery catalog (no DI required).</summary>
    public static JurisdictionDiscoveryCatalog Shared => SharedLazy.Value;

    public JurisdictionDiscoveryCatalog()
        : this(LoadEmbedded())
    {
    }

    internal JurisdictionDiscoveryCatalog(IReadOnlyList<CountryComplianceProfile> profiles)
    {
        _profiles = profiles;
        // When several entries share an ISO code, compared case-insensitively, the first in list
        // order wins. Keys are upper-cased but not trimmed, while FindByIso trims its input, so an
        // ISO code stored with surrounding spaces is never found.
        _byIso = profiles
            .Where(p => !string.IsNullOrWhiteSpace(p.IsoCode))
            .GroupBy(p => p.IsoCode!.ToUpperInvariant())
            .ToDictionary(g => g.Key, g => g.First());
    }

    public IReadOnlyList<CountryComplianceProfile> All => _profiles;

    public CountryComplianceProfile? FindByIso(string? isoCode)
    {
        if (string.IsNullOrWhiteSpace(isoCode))
            return null;
        // Example: " sa" becomes "SA" and matches a profile whose ISO code is "SA" or "sa".
        return _byIso.TryGetValue(isoCode.Trim().ToUpperInvariant(), out var p) ? p : null;
    }

    /// <summary>True for mandate or rollout discovery entries, or partially / fully supported ones.</summary>
    public bool RequiresElectronicComplianceRecord(string? isoCode)
    {
        var profile = FindByIso(isoCode);
        if (profile is null) return false;
        // The 'or' patterns bind tighter than '||', so this reads as (tier is active) or (status
        // is supported). An Announced entry that is PartiallySupported still returns true, and an
        // unknown code returns false.
        return profile.DiscoveryTier is ComplianceDiscoveryTier.ActiveMandate
               or ComplianceDiscoveryTier.ActiveRollout
               || profile.ImplementationStatus is
                   ComplianceImplementationStatus.PartiallySupported
                   or ComplianceImplementationStatus.FullySupported;
    }

    /// <summary>Coverage audit against TelriNia’s current production adapter set.</summary>
    public ComplianceCoverageAudit RunCoverageAudit()
    {
        var active = _profiles
            .Where(p => p.DiscoveryTier is ComplianceDiscoveryTier.ActiveMandate or ComplianceDiscoveryTier.ActiveRollout)
            .ToList();
        var integrated = _profiles
            .Where(p => p.ImplementationStatus is ComplianceImplementationStatus.PartiallySupported or ComplianceImplementationStatus.FullySupported)
            .ToList();
        var blocked = _profiles
            .Where(p => p.ImplementationStatus == ComplianceImplementationStatus.BlockedExternalPrerequisite)
            .ToList();
        // Active entries that are BlockedExternalPrerequisite or supported are excluded here, so
        // ActiveWithoutProductionAdapter counts only NotStarted and ResearchProfile entries.
        var unmatched = active.Where(p => p.ImplementationStatus is
                ComplianceImplementationStatus.NotStarted or ComplianceImplementationStatus.ResearchProfile)
            .ToList();

        return new ComplianceCoverageAudit
        {
            TrackedJurisdictions = _profiles.Count,
            ActiveMandateOrRollout = active.Count,
            PartiallyOrFullySupported = integrated.Count,
            BlockedExternalPrerequisite = blocked.Count,
            ActiveWithoutProductionAdapter = unmatched.Count,
            FullySupportedCount = _profiles.Count(p => p.ImplementationStatus == ComplianceImplementationStatus.FullySupported),
            Profiles = _profiles
        };
    }

    private static IReadOnlyList<CountryComplianceProfile> LoadEmbedded()
    {
        const string resourceName = "LanreRen.Core.Compliance.Data.jurisdiction-discovery.json";
        // A missing resource throws, but a resource without a "jurisdictions" array yields an
        // empty catalog instead.
        using var stream = typeof(JurisdictionDiscoveryCatalog).Assembly.GetManifestResourceStream(resourceName)
                           ?? throw new InvalidOperationException($"Missing embedded resource {resourceName}.");
        using var doc = JsonDocument.Parse(stream);
        var root = doc.RootElement;
        if (!root.TryGetProperty("jurisdictions", out var arr) || arr.ValueKind != JsonValueKind.Array)
            return Array.Empty<CountryComplianceProfile>();

        var list = new List<CountryComplianceProfile>();
        foreach (var el in arr.EnumerateArray())
        {
            // A non-string value makes GetString throw. A JSON null and a missing property both
            // become the empty string.
            var status = el.TryGetProperty("discoveryStatus", out var ds) ? ds.GetString() ?? "" : "";
            // Matching is exact and case-sensitive, so any other text or a missing status falls
            // through to Proposed.
            var tier = status switch
            {
                "Mandate live" => ComplianceDiscoveryTier.ActiveMandate,
                "Rollout underway" => ComplianceDiscoveryTier.ActiveRollout,
                "Announced — dated" => ComplianceDiscoveryTier.Announced,
                _ => ComplianceDiscoveryTier.Proposed,
            };

            var impl = el.TryGetProperty("implementationStatus", out var is_) ? is_.GetString() ?? "" : "";
            // Unrecognized or missing values map to NotStarted, the same as an explicit
            // NOT_STARTED.
            var implStatus = impl switch
            {
                "PARTIALLY_SUPPORTED" => ComplianceImplementationStatus.PartiallySupported,
                "FULLY_SUPPORTED" => ComplianceImplementationStatus.FullySupported,
                "BLOCKED_EXTERNAL_PREREQUISITE" => ComplianceImplementationStatus.BlockedExternalPrerequisite,
                "RESEARCH_PROFILE" => ComplianceImplementationStatus.ResearchProfile,
                "NOT_STARTED" => ComplianceImplementationStatus.NotStarted,
                _ => ComplianceImplementationStatus.NotStarted,
            };

            // Integers are clamped into 0..6, so 9 becomes 6 and -2 becomes 0. A missing property
            // or a non-integer number such as 2.5 gives DiscoveryOnly.
            var supportLevel = el.TryGetProperty("supportLevel", out var level) && level.TryGetInt32(out var n)
                ? (ComplianceSupportLevel)Math.Clamp(n, 0, 6)
                : ComplianceSupportLevel.DiscoveryOnly;

            // The ISO code is kept as written, without trimming or upper-casing. The authority and
            // adapter tables below match only exact upper-case codes, so an entry written as "eg"
            // gets no authority or adapter id.
            var iso = el.TryGetProperty("iso", out var isoProp) && isoProp.ValueKind == JsonValueKind.String
                ? isoProp.GetString()
                : null;

            // "country" is read with GetProperty, so an entry without it throws
            // KeyNotFoundException and stops the whole load. RegimeCode becomes, for example,
            // "EG-DEFAULT", or null when there is no ISO code. A string adapterId or blockedReason
            // in the entry wins. Otherwise the adapter id is derived from ISO code and status. The
            // blocked reason then defaults to a text only for ResearchProfile entries in an active
            // tier and for BlockedExternalPrerequisite entries, and is null for all others.
            list.Add(new CountryComplianceProfile
            {
                CountryName = el.GetProperty("country").GetString() ?? "",
                IsoCode = iso,
                TaxAuthorityCode = ResolveAuthorityCode(iso),
                TaxAuthorityName = ResolveAuthorityName(iso),
                RegimeCode = iso is not null ? $"{iso}-DEFAULT" : null,
                DiscoveryTier = tier,
                DiscoveryStatus = status,
                TechnicalModel = el.TryGetProperty("technicalModel", out var tech) ? tech.GetString() : null,
                KeyDateSummary = el.TryGetProperty("keyDate", out var kd) ? kd.GetString() : null,
                SupportLevel = supportLevel,
                ImplementationStatus = implStatus,
                AdapterId = el.TryGetProperty("adapterId", out var aid) && aid.ValueKind == JsonValueKind.String
                    ? aid.GetString()
                    : ResolveAdapterId(iso, implStatus),
                OfficialSourceUrl = el.TryGetProperty("officialSourceUrl", out var officialUrl)
                    ? officialUrl.GetString() ?? "https://e-invoicing.org/countries/"
                    : "https://e-invoicing.org/countries/",
                VerificationStatus = el.TryGetProperty("verificationStatus", out var vs)
                    ? vs.GetString() ?? "DISCOVERY_AID_NOT_OFFICIAL"
                    : "DISCOVERY_AID_NOT_OFFICIAL",
                LastVerifiedDiscovery = el.TryGetProperty("lastVerifiedDiscovery", out var lv) ? lv.GetString() : null,
                BlockedReason = el.TryGetProperty("blockedReason", out var br) && br.ValueKind == JsonValueKind.String
                    ? br.GetString()
                    : implStatus == ComplianceImplementationStatus.ResearchProfile
                      && tier is ComplianceDiscoveryTier.ActiveMandate or ComplianceDiscoveryTier.ActiveRollout
                        ? "Active mandate in discovery catalog — production adapter not yet integrated in TelriNia."
                        : implStatus == ComplianceImplementationStatus.BlockedExternalPrerequisite
                            ? "External tax authority onboarding or credentials required."
                            : null,
            });
        }

        return list;
    }

    private static string? ResolveAdapterId(string? iso, ComplianceImplementationStatus impl)
    {
        // Only supported or blocked statuses get an id, so an "EG" entry marked NOT_STARTED has
        // none. Codes outside the table, such as "PL", also yield null.
        if (impl is ComplianceImplementationStatus.PartiallySupported
            or ComplianceImplementationStatus.FullySupported
            or ComplianceImplementationStatus.BlockedExternalPrerequisite)
        {
            return iso switch
            {
                "EG" => "EgyptETAAdapter",
                "SA" => "SaudiZATCAAdapter",
                "IT" => "ItalySDIAdapter",
                "AE" => "UaeFTAAdapter",
                "MX" => "MexicoSATAdapter",
                "BR" => "BrazilNFeAdapter",
                "IN" => "IndiaGSTNAdapter",
                _ => null
            };
        }

        return null;
    }

    /// <summary>
    /// "PL" and "TR" have an authority code here, but no name in ResolveAuthorityName and no
    /// adapter id.
    /// </summary>
    private static string? ResolveAuthorityCode(string? iso)
        => iso switch
        {
            "EG" => "ETA",
            "SA" => "ZATCA",
            "IT" => "SDI",
            "PL" => "KSeF",
            "TR" => "GIB",
            "BR" => "SEFAZ",
            "MX" => "SAT",
            "IN" => "GSTN",
            "AE" => "FTA",
            _ => null
        };

    private static string? ResolveAuthorityName(string? iso)
        => iso switch
        {
            "EG" => "Egyptian Tax Authority",
            "SA" => "ZATCA",
            "IT" => "Agenzia delle Entrate (SdI)",
            "AE" => "Federal Tax Authority",
            "MX" => "SAT",
            "BR" => "SEFAZ / NF-e",
            "IN" => "GSTN / IRP",
            _ => null
        };
}

/// <summary>
/// ActiveMandateOrRollout and PartiallyOrFullySupported can overlap. FullySupportedCount is a
/// subset of PartiallyOrFullySupported, and Profiles is the catalog's own list.
/// </summary>
public sealed class ComplianceCoverageAudit
{
    public int TrackedJurisdictions { get; init; }
    public int ActiveMandateOrRollout { get; init; }
    public int PartiallyOrFullySupported { get; init; }
    public int BlockedExternalPrerequisite { get; init; }
    public int ActiveWithoutProductionAdapter { get; init; }
    public int FullySupportedCount { get; init; }
    public IReadOnlyList<CountryComplianceProfile> Profiles { get; init; } = Array.Empty<CountryComplianceProfile>();
}
