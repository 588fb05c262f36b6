/*
 * Builds the data-isolation manifest for an activity code and reports whether that code belongs to
 * a dedicated pack. Fallback resolves the activity through ActivityTaxonomy and its domain pack
 * through ActivityIsolationProgram, then returns one of three things: a registry manifest for a
 * dedicated domain, a manifest assembled from a capability's own table lists, or a generic
 * manifest for an activity that inherits its pack. Manifest merges the shared CoreIntegration list
 * into each assembled manifest. HasClosedPack runs the capability predicates on their own, without
 * looking at the domain.
 */
using LanreRen.Core.Bakery;
using LanreRen.Core.Commerce;
using LanreRen.Core.Education;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;
using LanreRen.Core.Automotive;
using LanreRen.Core.Health;

namespace LanreRen.Core.Activity;

public static class ActivityPackManifestBridge
{
    /// <summary>
    /// Core tables that a manifest names as integration points. The default arm uses this list as
    /// it stands, and Manifest puts it ahead of a capability's own integration tables.
    /// </summary>
    private static readonly string[] CoreIntegration =
    [
        "companies", "branches", "tenants", "parties", "invoices", "invoice_lines", "payments",
        "users", "roles", "permission_grants", "accounts", "journal_entries"
    ];

    /// <summary>
    /// The capability checks get the code exactly as passed in, while the default manifest reports
    /// the resolved node.Code.
    /// </summary>
    public static ActivityDataIsolationRegistry.IsolationManifest Fallback(string code)
    {
        var node = ActivityTaxonomy.Resolve(code);
        var domain = ActivityIsolationProgram.DomainPackFor(code);

        // Arms are tried in order. If a domain matches but its IsDedicated guard is false, the arm
        // is skipped and the code drops to the default arm, not to another domain. The trading
        // arm's guard covers both domain names.
        return domain switch
        {
            "hotel-pms" when HotelPmsCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("hotel"),
            "health-clinical" when HealthClinicalCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("clinic"),
            "health-pharmacy" when HealthPharmacyCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("pharmacy"),
            "trading-commerce" or "commerce-retail-pack" when TradingCommerceCapability.IsDedicated(code)
                => ActivityDataIsolationRegistry.For("trading"),
            "food-bakery" when BakeryIsolationCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("bakery"),
            "food-pos" when PosIsolationCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("restaurant"),
            "automotive" when AutomotiveIsolationCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("auto_dealer"),
            "realestate" when RealEstateIsolationCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("real_estate"),
            "hospitality-legacy" when HospitalityLegacyIsolationCapability.IsDedicated(code)
                => ActivityDataIsolationRegistry.For("travel_agency"),
            "projects-services" when ProjectsServicesIsolationCapability.IsDedicated(code)
                => ActivityDataIsolationRegistry.For("services"),
            "education" when EducationIsolationCapability.IsDedicated(code) => ActivityDataIsolationRegistry.For("school"),
            "manufacturing" when ManufacturingIsolationCapability.IsDedicated(code)
                => ActivityDataIsolationRegistry.For("manufacturing"),
            "civic-enterprise" when CivicEnterpriseIsolationCapability.IsDedicated(code)
                => Manifest(code, "CivicEnterprise", CivicEnterpriseIsolationCapability.OwnedTableNames,
                    CivicEnterpriseIsolationCapability.CoreIntegrationTables,
                    CivicEnterpriseIsolationCapability.ForbiddenOperationalSources,
                    "Civic ops: CRM + projects via /v1/services — Core invoices only."),
            "digital-enterprise" when DigitalEnterpriseIsolationCapability.IsDedicated(code)
                => Manifest(code, "DigitalEnterprise", DigitalEnterpriseIsolationCapability.OwnedTableNames,
                    DigitalEnterpriseIsolationCapability.CoreIntegrationTables,
                    DigitalEnterpriseIsolationCapability.ForbiddenOperationalSources,
                    "Digital ops: CRM + service orders — Core billing integration."),
            "logistics-commerce" when LogisticsCommerceIsolationCapability.IsDedicated(code)
                => Manifest(code, "LogisticsCommerce", LogisticsCommerceIsolationCapability.OwnedTableNames,
                    LogisticsCommerceIsolationCapability.CoreIntegrationTables,
                    LogisticsCommerceIsolationCapability.ForbiddenOperationalSources,
                    "Logistics: commercial_orders/deliveries — not PMS/clinical primary store."),
            _ => new ActivityDataIsolationRegistry.IsolationManifest(
                node.Code,
                domain,
                Array.Empty<string>(),
                CoreIntegration,
                ["hotel_reservations"],
                [
                    $"Activity `{node.Code}` inherits pack `{domain}` — use pack APIs and Core integration only.",
                    "Dedicated tables and screens live under domain pack folder in apps/web/src/activities/."
                ])
        };
    }

    /// <summary>
    /// Builds a manifest for the three enterprise domains. Integration tables are CoreIntegration
    /// followed by the capability's tables. Distinct keeps the first spelling of each name,
    /// ignoring case, so a capability entry "Invoices" is dropped behind Core's "invoices", while a
    /// new "projects" is added after "journal_entries". "hotel_guests" is added to the forbidden
    /// sources unless it is already there in any casing. The domain's own rule comes before the
    /// shared rule.
    /// </summary>
    private static ActivityDataIsolationRegistry.IsolationManifest Manifest(
        string code,
        string domain,
        IReadOnlyList<string> owned,
        IReadOnlyList<string> integration,
        IReadOnlyList<string> forbidden,
        string rule)
    {
        // The code is resolved again here so the manifest carries the canonical activity code
        // rather than the raw input.
        return new ActivityDataIsolationRegistry.IsolationManifest(
            ActivityTaxonomy.Resolve(code).Code,
            domain,
            owned,
            [.. CoreIntegration.Concat(integration).Distinct(StringComparer.OrdinalIgnoreCase)],
            [.. forbidden.Concat(["hotel_guests"]).Distinct(StringComparer.OrdinalIgnoreCase)],
            [rule, "Share the Core — Isolate the Domain."]);
    }

    public static bool HasClosedPack(string activityCode)
    {
        // The input is resolved first, so every predicate sees the canonical code. The || chain
        // stops at the first capability that claims the code.
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        // Sixteen capability predicates are checked. This includes
        // HealthLaboratoryIsolationCapability, which Fallback's switch has no arm for, so a
        // laboratory code counts as closed here but still gets whatever Fallback's domain match
        // gives it.
        return HealthClinicalCapability.IsDedicated(code)
            || HealthPharmacyCapability.IsDedicated(code)
            || TradingCommerceCapability.IsDedicated(code)
            || BakeryIsolationCapability.IsDedicated(code)
            || PosIsolationCapability.IsDedicated(code)
            || AutomotiveIsolationCapability.IsDedicated(code)
            || RealEstateIsolationCapability.IsDedicated(code)
            || HospitalityLegacyIsolationCapability.IsDedicated(code)
            || ProjectsServicesIsolationCapability.IsDedicated(code)
            || EducationIsolationCapability.IsDedicated(code)
            || ManufacturingIsolationCapability.IsDedicated(code)
            || CivicEnterpriseIsolationCapability.IsDedicated(code)
            || DigitalEnterpriseIsolationCapability.IsDedicated(code)
            || LogisticsCommerceIsolationCapability.IsDedicated(code)
            || LanreRen.Core.Health.HealthLaboratoryIsolationCapability.IsDedicated(code)
            || LanreRen.Core.Hospitality.HotelPmsCapability.IsDedicated(code);
    }
}
