/*
 * Builds an isolation manifest for an activity code. The manifest lists the tables a domain owns,
 * the shared Core tables it integrates with, the sources it must not use as its operational store,
 * and plain-text rules. For resolves the code, chooses the hotel PMS manifest or the first
 * matching branch in ForDomain, and then passes the result through WithMandatoryCoreAndOwned. That
 * last step adds per-code config and cycle tables, required Core integration tables and two fixed
 * rules. The readonly arrays at the end are the lists these builders start from.
 */
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Health;
using LanreRen.Core.Pos;
using LanreRen.Core.Commerce;
using LanreRen.Core.Education;
using LanreRen.Core.Finance;
using LanreRen.Core.Hospitality;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;

namespace LanreRen.Core.Activity;

public static class ActivityDataIsolationRegistry
{
    /// <summary>
    /// Only the resolved code reaches the capability checks and the returned manifest, so
    /// ActivityCode in the result is the taxonomy's code rather than the caller's text. Hotel PMS
    /// is tested before any branch in ForDomain. A code that HotelPmsCapability treats as dedicated
    /// therefore gets the hotel manifest even if a later capability would also claim it.
    /// </summary>
    public static IsolationManifest For(string activityCode)
    {
        var code = ActivityTaxonomy.Resolve(activityCode).Code;
        // The hotel manifest owns every hotel_* table in HotelOwned and forbids crm_leads, orders
        // and assets as operational stores for reservation or room state.
        var raw = HotelPmsCapability.IsDedicated(code)
            ? new IsolationManifest(
                code,
                "HotelPms",
                HotelOwned,
                CoreIntegration,
                new[] { "crm_leads", "orders", "assets" },
                new[]
                {
                    "Reservations and rooms must use hotel_* tables only.",
                    "CRM Leads / Sales Orders / Assets must not represent hotel PMS state.",
                    "Financial posting uses Core invoices/payments via folio integration only.",
                    "Guest profile lives in hotel_guests; PartyId is Core integration only.",
                    "GuestName on reservation is denormalized display — prefer GuestId when present.",
                })
            : ForDomain(code);

        // Every path, including the fallback from ForDomain, goes through this step, so the
        // mandatory integration tables and the two closing rules are present on every manifest For
        // returns.
        return WithMandatoryCoreAndOwned(raw);
    }

    /// <summary>
    /// Owned tables are merged into a case-insensitive set, so names differing only by case
    /// collapse to one. The first occurrence is kept: "hotel_rooms" and "Hotel_Rooms" leave only
    /// "hotel_rooms". The set is then sorted case-insensitively, so output order does not depend on
    /// the order the pack listed its tables.
    /// </summary>
    private static IsolationManifest WithMandatoryCoreAndOwned(IsolationManifest raw)
    {
        var owned = new HashSet<string>(raw.OwnedTables, StringComparer.OrdinalIgnoreCase);
        // The registry is matched on the manifest's resolved ActivityCode, ignoring case. If
        // several entries share a code, only the first is used.
        var perCode = ActivityPerCodeIsolationRegistry.Entries.FirstOrDefault(e =>
            string.Equals(e.Code, raw.ActivityCode, StringComparison.OrdinalIgnoreCase));
        if (perCode is not null)
        {
            // Null or whitespace names are skipped, so a registry entry with only a config table
            // adds one table. A name already owned by the pack is absorbed by the set rather than
            // repeated.
            if (!string.IsNullOrWhiteSpace(perCode.ConfigTable)) owned.Add(perCode.ConfigTable);
            if (!string.IsNullOrWhiteSpace(perCode.CycleTable)) owned.Add(perCode.CycleTable);
        }

        // The with-expression copies the record, keeping ActivityCode, DomainName and
        // ForbiddenOperationalSources and replacing the other three lists. Rules are deduplicated
        // with an exact, case-sensitive comparison after the two fixed rules are appended. A pack
        // that already carries identical text keeps one copy, in its first position.
        return raw with
        {
            OwnedTables = owned.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray(),
            CoreIntegrationTables = ActivityCoreIntegrationContract.MergeRequired(raw.CoreIntegrationTables),
            IsolationRules = raw.IsolationRules
                .Append("Mandatory Core integration: companies/branches/parties/users/roles/accounts/journal_entries + ops surface.")
                .Append("Per-activity owned surfaces include act_{code}_config / act_{code}_cycle when registered.")
                .Distinct(StringComparer.Ordinal)
                .ToArray(),
        };
    }

    /// <summary>
    /// Each capability is tried in a fixed order, and the first IsDedicated match returns. The
    /// order therefore decides which pack wins when a code is claimed by more than one. Most
    /// branches concatenate CoreIntegration with the capability's own integration list and
    /// deduplicate ignoring case. HealthPharmacy, HealthClinical and TradingCommerce use
    /// CoreIntegration alone.
    /// </summary>
    private static IsolationManifest ForDomain(string code)
    {
        // The laboratory pack is tested before pharmacy and clinical, so a lab code that the
        // clinical capability would also accept receives the laboratory manifest.
        if (HealthLaboratoryIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "HealthLaboratory",
                HealthLaboratoryIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(HealthLaboratoryIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                HealthLaboratoryIsolationCapability.ForbiddenOperationalSources,
                new[]
                {
                    "Lab orders/results in health_lab_* via clinical APIs.",
                    "GET /v1/clinic/formulary for lab consumables — not open retail catalog in lab UX.",
                    "Patients shared under health_* with Core Party integration.",
                });
        }

        // Pharmacy precedes the general clinical pack, and its forbidden list adds
        // hotel_reservations alongside crm_leads and orders.
        if (HealthPharmacyCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "HealthPharmacy",
                HealthPharmacyCapability.OwnedTableNames,
                CoreIntegration,
                new[] { "crm_leads", "orders", "hotel_reservations" },
                new[]
                {
                    "Dispense, recall, narcotics in health_* pharmacy tables.",
                    "Medicine lookup: GET /v1/clinic/formulary — not open GET /v1/products in pharmacy UI.",
                    "Stock: GET /v1/clinic/pharmacy-warehouses + Core stock_entries integration.",
                    "Patients/Rx shared with clinic pack under health_* ownership.",
                });
        }

        if (HealthClinicalCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "HealthClinical",
                HealthClinicalCapability.OwnedTableNames,
                CoreIntegration,
                new[] { "crm_leads", "orders", "assets" },
                new[]
                {
                    "Patients, visits, Rx, lab, insurance live in health_* tables.",
                    "Clinical UI must not call GET /v1/products — use GET /v1/clinic/formulary.",
                    "PartyId on patient is Core integration only.",
                    "Pharmacy desks only when HealthCapability.HasPharmacy.",
                });
        }

        // Bakery, POS, automotive and manufacturing start from their capability's forbidden
        // sources and append crm_leads. Real estate appends orders, and projects/services appends
        // assets.
        if (BakeryIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "BakeryProduction",
                BakeryIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(BakeryIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                BakeryIsolationCapability.ForbiddenOperationalSources.Concat(["crm_leads"]).ToArray(),
                new[]
                {
                    "Recipes, production, dispatch, fleet live in bakery_* tables only.",
                    "Bakery UI must not call GET /v1/products — use GET /v1/bakery/product-lookups.",
                    "Sales orders / stock integrate via Core products and stock_entries.",
                    "Must not use hotel PMS or clinical health_* as primary operational store.",
                });
        }

        if (PosIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "FoodPos",
                PosIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(PosIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                PosIsolationCapability.ForbiddenOperationalSources.Concat(["crm_leads"]).ToArray(),
                new[]
                {
                    "Table service, tickets, and shifts live in pos_* tables only.",
                    "POS UX must use GET /v1/pos/catalog — not open GET /v1/products for register flows.",
                    "Payments/invoices integrate via Core financial surfaces.",
                    "Must not use hotel PMS, bakery production, or clinical health_* as primary store.",
                });
        }

        if (AutomotiveIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "AutomotiveDealer",
                AutomotiveIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(AutomotiveIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                AutomotiveIsolationCapability.ForbiddenOperationalSources.Concat(["crm_leads"]).ToArray(),
                new[]
                {
                    "Vehicle stock, installment, rental, maintenance, trips live in automotive_* only.",
                    "Primary UX uses GET /v1/automotive/* — not hotel PMS or generic CRM assets for lot state.",
                    "Customer/supplier identity via Core parties; GL via Core invoices/payments.",
                    "car_dealer commerce retail inherits this pack — not TradingCommerce manifest.",
                });
        }

        // Real estate forbids orders rather than crm_leads because its rules route the marketing
        // pipeline through scoped CRM.
        if (RealEstateIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "RealEstate",
                RealEstateIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(RealEstateIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                RealEstateIsolationCapability.ForbiddenOperationalSources.Concat(["orders"]).ToArray(),
                new[]
                {
                    "Units and leases: assets + asset_lease_schedule_lines via /v1/realestate.",
                    "Marketing pipeline: scoped CRM — not hotel PMS.",
                    "Development projects table is integration for RE developments only.",
                });
        }

        // Hospitality legacy and education take their capability's forbidden list unchanged, with
        // nothing appended here.
        if (HospitalityLegacyIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "HospitalityLegacy",
                HospitalityLegacyIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(HospitalityLegacyIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                HospitalityLegacyIsolationCapability.ForbiddenOperationalSources,
                new[]
                {
                    "Travel/event activities use CRM + orders shim only.",
                    "Must not use hotel_* PMS tables (see hotel-pms pack).",
                    "GET /v1/hospitality/isolation documents legacy vs PMS.",
                });
        }

        if (ProjectsServicesIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "ProjectsServices",
                ProjectsServicesIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(ProjectsServicesIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                ProjectsServicesIsolationCapability.ForbiddenOperationalSources.Concat(["assets"]).ToArray(),
                new[]
                {
                    "Construction EVM and WBS in project_* via /v1/projects.",
                    "Construction Platform sector ops via /v1/construction (site/claims/rfi/hse/qa/dredge/roads).",
                    "Field service jobs via /v1/services — orders as service job shim.",
                    "Not primary store for hotel or clinical operations.",
                });
        }

        if (EducationIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "Education",
                EducationIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(EducationIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                EducationIsolationCapability.ForbiddenOperationalSources,
                new[]
                {
                    "School/university ops via /v1/services + enrollment CRM — not open retail catalog UX.",
                    "Timesheets for instructors link to project_timesheets integration.",
                    "Inherits education taxonomy under school pilot.",
                });
        }

        if (ManufacturingIsolationCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "Manufacturing",
                ManufacturingIsolationCapability.OwnedTableNames,
                CoreIntegration.Concat(ManufacturingIsolationCapability.CoreIntegrationTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
                ManufacturingIsolationCapability.ForbiddenOperationalSources.Concat(["crm_leads"]).ToArray(),
                new[]
                {
                    "Industry manufacturing uses products/stock/commercial_orders — not bakery_* production.",
                    "GET /v1/commerce/isolation for manufacturing manifest.",
                    "Specializations (textile, metal, …) inherit manufacturing pilot.",
                });
        }

        // The civic, digital, logistics and finance packs share the shorter PackManifest form: one
        // custom rule plus a common closing rule, and hotel_guests always forbidden.
        if (CivicEnterpriseIsolationCapability.IsDedicated(code))
        {
            return PackManifest(code, "CivicEnterprise", CivicEnterpriseIsolationCapability.OwnedTableNames,
                CivicEnterpriseIsolationCapability.CoreIntegrationTables, CivicEnterpriseIsolationCapability.ForbiddenOperationalSources,
                "Civic: CRM + projects — /v1/services + Core GL.");
        }
        if (DigitalEnterpriseIsolationCapability.IsDedicated(code))
        {
            return PackManifest(code, "DigitalEnterprise", DigitalEnterpriseIsolationCapability.OwnedTableNames,
                DigitalEnterpriseIsolationCapability.CoreIntegrationTables, DigitalEnterpriseIsolationCapability.ForbiddenOperationalSources,
                "Digital: CRM + service orders — Core billing.");
        }
        if (LogisticsCommerceIsolationCapability.IsDedicated(code))
        {
            return PackManifest(code, "LogisticsCommerce", LogisticsCommerceIsolationCapability.OwnedTableNames,
                LogisticsCommerceIsolationCapability.CoreIntegrationTables, LogisticsCommerceIsolationCapability.ForbiddenOperationalSources,
                "Logistics: commercial_orders/deliveries + stock integration.");
        }
        // The dedication test uses FinanceGroupCapability, while the table lists come from
        // FinanceGroupIsolationCapability.
        if (FinanceGroupCapability.IsDedicated(code))
        {
            return PackManifest(code, "FinanceSuite", FinanceGroupIsolationCapability.OwnedTableNames,
                FinanceGroupIsolationCapability.CoreIntegrationTables, FinanceGroupIsolationCapability.ForbiddenOperationalSources,
                "Finance suite: fin_* operational store scoped by company + activity_code; GL via Core journal engine.");
        }

        // Trading commerce is tested last, so any code claimed by an earlier pack never reaches
        // it. This matches the automotive rule that car_dealer commerce retail inherits the
        // automotive pack rather than this manifest.
        if (TradingCommerceCapability.IsDedicated(code))
        {
            return new IsolationManifest(
                code,
                "TradingCommerce",
                TradingCommerceCapability.OwnedTableNames,
                CoreIntegration,
                (TradingCommerceCapability.ForbiddenOperationalSources.Concat(["crm_leads"])).ToArray(),
                new[]
                {
                    "Commerce cycle uses products/commercial_* / stock_entries — company scope.",
                    "Must not use hotel PMS or clinical health_* as primary operational store.",
                    "Legacy crm_leads/orders shim not primary for dedicated trading.",
                });
        }

        // Codes no capability claims get the bridge's fallback manifest, which For still
        // normalizes with the mandatory tables and rules.
        return ActivityPackManifestBridge.Fallback(code);
    }

    /// <summary>
    /// The code is resolved through ActivityTaxonomy again here, although callers in this class
    /// already pass a resolved code. Forbidden sources gain hotel_guests, deduplicated ignoring
    /// case. For example, ["orders", "HOTEL_GUESTS"] stays ["orders", "HOTEL_GUESTS"], and
    /// ["orders"] becomes ["orders", "hotel_guests"].
    /// </summary>
    private static IsolationManifest PackManifest(
        string code,
        string domain,
        IReadOnlyList<string> owned,
        IReadOnlyList<string> integration,
        IReadOnlyList<string> forbidden,
        string rule) =>
        new(
            ActivityTaxonomy.Resolve(code).Code,
            domain,
            owned,
            CoreIntegration.Concat(integration).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            forbidden.Concat(["hotel_guests"]).Distinct(StringComparer.OrdinalIgnoreCase).ToArray(),
            new[] { rule, "Share the Core — Isolate the Domain." });

    /// <summary>
    /// The code goes straight to HotelPmsCapability, without the ActivityTaxonomy resolution that
    /// For applies first.
    /// </summary>
    public static bool ForbidsLegacyHospitalityShim(string activityCode) =>
        HotelPmsCapability.IsDedicated(activityCode);

    /// <summary>
    /// Exposes HotelOwned through a read-only interface; the underlying object is the same array
    /// the hotel manifest starts from.
    /// </summary>
    public static IReadOnlyList<string> HotelOwnedTables => HotelOwned;

    /// <summary>
    /// These are the ten tables the hotel PMS manifest owns; For passes this list as the owned set
    /// before per-code tables are merged in.
    /// </summary>
    private static readonly string[] HotelOwned =
    [
        "hotel_properties",
        "hotel_room_types",
        "hotel_rooms",
        "hotel_guests",
        "hotel_rate_plans",
        "hotel_rate_plan_prices",
        "hotel_reservations",
        "hotel_folios",
        "hotel_folio_lines",
        "hotel_service_orders",
    ];

    private static readonly string[] TradingOwned =
    [
        "products",
        "commercial_orders",
        "commercial_deliveries",
        "commercial_quotes",
        "commercial_invoices",
        "stock_entries",
    ];

    private static readonly string[] HotelForbiddenForOthers =
    [
        "hotel_properties",
        "hotel_rooms",
        "hotel_reservations",
        "hotel_folios",
        "hotel_guests",
    ];

    /// <summary>
    /// This is the twelve-table Core surface that every manifest built in this class starts from;
    /// packs with their own integration lists append to it and deduplicate ignoring case.
    /// </summary>
    private static readonly string[] CoreIntegration =
    [
        "companies",
        "branches",
        "tenants",
        "parties",
        "invoices",
        "invoice_lines",
        "payments",
        "users",
        "roles",
        "permission_grants",
        "accounts",
        "journal_entries",
    ];

    /// <summary>
    /// Record equality compares each list by reference. Two manifests holding equal table names in
    /// different array instances are therefore not equal, while one produced by `with` shares the
    /// unchanged lists of its source.
    /// </summary>
    public sealed record IsolationManifest(
        string ActivityCode,
        string DomainName,
        IReadOnlyList<string> OwnedTables,
        IReadOnlyList<string> CoreIntegrationTables,
        IReadOnlyList<string> ForbiddenOperationalSources,
        IReadOnlyList<string> IsolationRules);
}
