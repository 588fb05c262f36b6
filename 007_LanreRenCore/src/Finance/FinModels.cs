/*
 * Holds finance data records for legacy migration, ALM rate-shock runs and collateral, each scoped
 * by tenant, company and activity code, plus static helpers that classify an activity code for the
 * finance group. The classifiers reject blank input, pass the code through
 * ActivityTaxonomy.Normalize and test it against case-insensitive code sets. VerticalScreens and
 * ApplyDedicatedShell build on that to pick screens and hand menu lists to the shared
 * dedicated-shell isolation. The isolation class only lists table names as metadata and enforces
 * nothing itself.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Finance;

/// <summary>Legacy record controlled import record.</summary>
public sealed class FinMigrationRecord
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public Guid ContractId { get; set; }
    public string LegacyKey { get; set; } = string.Empty;
    public decimal LegacyOutstanding { get; set; }
    public decimal ImportedOutstanding { get; set; }
    /// <summary>
    /// Stored as set by the caller; nothing here derives it from LegacyOutstanding and
    /// ImportedOutstanding, so the three values are not kept in step automatically.
    /// </summary>
    public decimal Difference { get; set; }
    public DateTimeOffset ImportedAt { get; set; }
}

/// <summary>FinALM shock scenario summary.</summary>
public sealed class FinAlmShockRun
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    /// <summary>
    /// Links to the source ALM run by id only; StressedGapTotal is a stored summary and is not
    /// recomputed from that run here.
    /// </summary>
    public Guid SourceAlmRunId { get; set; }
    public decimal RateShockBps { get; set; }
    public decimal StressedGapTotal { get; set; }
    public DateTimeOffset CompletedAt { get; set; }
}

/// <summary>Collateral securing a credit application/contract (Finance.Suite — not operational product master).</summary>
public sealed class FinCollateral
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public Guid ApplicationId { get; set; }
    /// <summary>
    /// CollateralType and Status are free strings that default to Generic and Pledged; this class
    /// checks them against no set of allowed values.
    /// </summary>
    public string CollateralType { get; set; } = "Generic";
    public string? Identifier { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal AppraisedValue { get; set; }
    /// <summary>LTV cap as percent of appraised value, e.g. 80.</summary>
    public decimal LtvCapPercent { get; set; } = 80m;
    public string Status { get; set; } = "Pledged";
    public DateTimeOffset PledgedAt { get; set; }
}

/// <summary>finance.group — dedicated verticals; finance_suite prefix pack for general activities.</summary>
public static class FinanceGroupCapability
{
    public const string Package = "finance.group";
    public const string MenuId = "finance_group";

    /// <summary>
    /// Refers to the same array instance as the isolation class, so an element changed through
    /// either name is seen through both.
    /// </summary>
    public static readonly string[] HiddenShellMenus = ActivityDedicatedShellIsolation.HiddenShellMenus;

    /// <summary>
    /// Matched case-insensitively and only after normalization, so a code counts as dedicated only
    /// if it normalizes to one of these spellings.
    /// </summary>
    private static readonly HashSet<string> DedicatedCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "banking_finance",
        "finance_engine",
        "credit_engine",
        "credit_risk",
        "treasury_alm",
        "consumer_finance",
        "vehicle_finance",
        "mortgage_finance",
        "factoring",
        "sme_retail_finance",
        "sme_microfinance",
        "leasing_finance",
        "operational_risk",
        "fin_truth"
    };

    /// <summary>
    /// Every code here is also in DedicatedCodes, so a true result from RequiresSecuredCollateral
    /// implies that IsDedicated is true for the same code.
    /// </summary>
    private static readonly HashSet<string> SecuredVerticalCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "vehicle_finance", "mortgage_finance", "leasing_finance", "factoring"
    };

    public static bool IsDedicated(string activityCode)
    {
        // A blank or null code returns false before Normalize runs, so the normalizer never
        // receives one; the other classifiers use the same guard.
        if (string.IsNullOrWhiteSpace(activityCode)) return false;
        var code = ActivityTaxonomy.Normalize(activityCode);
        return DedicatedCodes.Contains(code);
    }

    /// <summary>
    /// Compares the raw pack name without Normalize; a null pack gives false, and a different
    /// spelling such as finance-suite does not match.
    /// </summary>
    public static bool IsFinanceSuitePack(string capabilityPack) =>
        string.Equals(capabilityPack, "finance_suite", StringComparison.OrdinalIgnoreCase);

    /// <summary>Microfinance requires FIN_Lending_Group (member objects, not field-only on SCF).</summary>
    public static bool RequiresLendingGroup(string activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode)) return false;
        return ActivityTaxonomy.Normalize(activityCode).Equals("sme_microfinance", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Leasing requires IFRS 16 lease amortization (FIN_Lease).</summary>
    public static bool UsesIfrs16Lease(string activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode)) return false;
        return ActivityTaxonomy.Normalize(activityCode).Equals("leasing_finance", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Secured retail/commercial collateral objects (FIN_Collateral).</summary>
    public static bool RequiresSecuredCollateral(string activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode)) return false;
        return SecuredVerticalCodes.Contains(ActivityTaxonomy.Normalize(activityCode));
    }

    /// <summary>
    /// There are two gates: a non-dedicated code returns empty at once, and a dedicated code with
    /// no registry entry also returns empty rather than failing.
    /// </summary>
    public static IReadOnlyList<string> VerticalScreens(string activityCode)
    {
        if (!IsDedicated(activityCode))
        {
            return Array.Empty<string>();
        }

        return ActivityDedicatedRegistry.TryGet(activityCode, out var descriptor)
            ? descriptor.Screens
            : Array.Empty<string>();
    }

    /// <summary>True dedicated shell: base fintek/SCF menus hidden; only vertical FIN_* menu remains in scope.</summary>
    public static void ApplyDedicatedShell(
        List<string> menus,
        List<string> masters,
        List<string> screens)
    {
        // The caller's three lists are passed as references, so whatever the shared isolation
        // helper does to them is visible to the caller after return.
        ActivityDedicatedShellIsolation.ApplyDedicatedShell(menus, masters, screens, null);
    }
}

/// <summary>Metadata-only isolation.</summary>
public static class FinanceGroupIsolationCapability
{
    /// <summary>
    /// readonly fixes only the array reference, so any caller can still reassign the names inside;
    /// every entry uses the fin_ prefix.
    /// </summary>
    public static readonly string[] OwnedTableNames =
    {
        "fin_products",
        "fin_applications",
        "fin_credit_decisions",
        "fin_contracts",
        "fin_installments",
        "fin_disbursements",
        "fin_repayments",
        "fin_contract_stages",
        "fin_ecl_runs",
        "fin_ecl_run_lines",
        "fin_alm_runs",
        "fin_alm_gap_lines",
        "fin_alm_ftp_lines",
        "fin_contract_account_snapshots",
        "fin_api_idempotency",
        "fin_collections_cases",
        "fin_contract_events",
        "fin_gl_recon_lines",
        "fin_lending_groups",
        "fin_lending_group_members",
        "fin_lease_schedule_lines",
        "fin_alm_shock_runs",
        "fin_factoring_invoices",
        "fin_op_risk_loss_events",
        "fin_migration_records",
        "fin_collaterals"
    };

    /// <summary>
    /// These are plain name lists, and nothing in this file checks queries against them or keeps
    /// them disjoint from CoreIntegrationTables.
    /// </summary>
    public static readonly string[] ForbiddenOperationalSources =
    {
        "products",
        "commercial_orders",
        "hotel_reservations",
        "health_encounters",
        "bakery_production_orders"
    };

    public static readonly string[] CoreIntegrationTables =
    {
        "parties",
        "accounts",
        "journal_entries",
        "journal_lines",
        "invoices",
        "payments"
    };
}
