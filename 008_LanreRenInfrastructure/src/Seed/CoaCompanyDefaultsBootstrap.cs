/*
 * Seeds a company's chart-of-accounts setup, one branch at a time. For each branch it runs the
 * structure and hierarchy bootstraps, inserts any posting accounts from the chosen template pack
 * that are missing, then writes the "coa" and "finance" module settings. Last, if requested, it
 * maps each catalogued account role to a postable account. The order matters: the settings are
 * saved before the role step reads them back from the database. Several SaveChangesAsync calls
 * happen per branch, so a failure part-way leaves earlier branches and earlier steps persisted.
 */
using System.Text.Json;
using LanreRen.Accounting;
using LanreRen.Core.Masters;
using LanreRen.Core.Settings;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// قوالب نشاط الشركة: هيكل الفروع + دليل المحاسبة (OPENING بدون قيد)
/// + قيم افتراضية COA/المالية حسب <see cref="CoaActivityTemplates"/> + أداوم أدوار الحسابات.
/// </summary>
public static class CoaCompanyDefaultsBootstrap
{
    /// <summary>
    /// Returned by ApplyForCompanyAsync: the resolved template pack plus one BranchResult per
    /// processed branch. The list is empty when the company has no matching branch.
    /// </summary>
    public sealed class ApplyResult
    {
        public Guid CompanyId { get; init; }
        public string TemplatePack { get; init; } = "";
        public IReadOnlyList<BranchResult> Branches { get; init; } = Array.Empty<BranchResult>();
    }

    /// <summary>
    /// Per-branch counts of what was added or upserted, so callers can show the effect of a run.
    /// </summary>
    public sealed class BranchResult
    {
        public Guid BranchId { get; init; }
        public string BranchCode { get; init; } = "";
        public int StructureAdded { get; init; }
        public int HierarchyAdded { get; init; }
        /// <summary>
        /// Number of template accounts inserted for this branch; stays 0 when the branch has no
        /// header accounts.
        /// </summary>
        public int AccountsAdded { get; init; }
        /// <summary>
        /// Counts inserts and updates alike, even when an update leaves the row unchanged; 0 when
        /// role registration is off.
        /// </summary>
        public int RoleAssignmentsUpserted { get; init; }
        public string TemplatePack { get; init; } = "";
    }

    /// <param name="templateOverride">قالب يدوي بدل قالب نشاط الشركة.</param>
    /// <param name="registerRoleAssignments">تسجيل أداوم الحسابات بعد الإنشاء (افتراضي true).</param>
    /// <param name="overwriteFinanceDefaults">استبدال افتراضيات المالية الحالية بقيم القالب (افتراضي false).</param>
    public static async Task<ApplyResult> ApplyForCompanyAsync(
        LanreRenDbContext db,
        Guid companyId,
        string? industryCode,
        Guid? branchId,
        string? templateOverride,
        bool registerRoleAssignments,
        bool overwriteFinanceDefaults,
        CancellationToken ct)
    {
        // Read without tracking, since the company row is only a source of codes and ids and is
        // never modified; a missing company throws before any work is done.
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, ct)
            ?? throw new InvalidOperationException("Company not found.");

        // Precedence is templateOverride, then the industryCode argument, then the company's
        // stored industry code.
        var pack = ResolvePack(industryCode ?? company.IndustryCode, templateOverride);

        // The default branch comes first, then the rest by code, so per-branch results come out in
        // a stable order.
        var branches = await db.Branches.AsNoTracking()
            .Where(b => b.CompanyId == companyId)
            .OrderByDescending(b => b.IsDefault).ThenBy(b => b.Code)
            .ToListAsync(ct);

        // The filter runs after loading, so a branch id belonging to another company yields an
        // empty list rather than an error.
        if (branchId is { } onlyBranch)
        {
            branches = branches.Where(b => b.Id == onlyBranch).ToList();
        }

        if (branches.Count == 0)
        {
            return new ApplyResult { CompanyId = companyId, TemplatePack = pack, Branches = Array.Empty<BranchResult>() };
        }

        var branchResults = new List<BranchResult>();

        foreach (var branch in branches)
        {
            // Each step below depends on the previous one. Structure and hierarchy run first, and
            // the accounts are queried afterwards, so the query reflects whatever those calls
            // persisted.
            var structureAdded = await CoaStructureBootstrap.EnsureStructureAsync(
                db, company.TenantId, companyId, branch.Id,
                company.Code, branch.Code, ct);

            var hierarchyAdded = await CoaHierarchyBootstrap.EnsureAsync(db, company.TenantId, companyId, branch.Id, ct);

            // Tracked query, unlike the others, so these entities stay attached to the context
            // while template accounts are added alongside them.
            var branchAccounts = await db.Accounts
                .Where(a => a.CompanyId == companyId && a.BranchId == branch.Id)
                .ToListAsync(ct);

            var headers = branchAccounts.Where(a => a.Kind == "Header").ToList();
            var accountsAdded = 0;
            // Template accounts are only built when header accounts exist; with no headers the
            // account step is skipped but settings and roles still run.
            if (headers.Count > 0)
            {
                // Template rows are mapped field by field (code, Arabic name, type, parent
                // sub-header code) into the generator's input shape.
                var template = CoaActivityTemplates.PostingAccountsFor(pack)
                    .Select(t => new CoaTemplateAccount(t.Code, t.NameAr, t.Type, t.ParentSubHeaderCode))
                    .ToList();

                // Receives both the headers and the full branch account list together with tenant,
                // company and branch codes; whatever it returns is inserted as new rows.
                var toAdd = CoaTemplateGenerator.BuildMissing(
                    template,
                    headers,
                    branchAccounts,
                    company.TenantId,
                    companyId,
                    branch.Id,
                    company.Code,
                    branch.Code);

                if (toAdd.Count > 0)
                {
                    db.Accounts.AddRange(toAdd);
                    // Saved immediately so the later role step, which re-queries accounts from the
                    // database, can find the new accounts.
                    await db.SaveChangesAsync(ct);
                    accountsAdded = toAdd.Count;
                    branchAccounts.AddRange(toAdd);
                }
            }

            // Runs for every branch even when no accounts were added, so settings are refreshed on
            // each call.
            await EnsureCoaModuleSettingsAsync(db, company, branch, pack, overwriteFinanceDefaults, ct);

            var roleUpserts = 0;
            if (registerRoleAssignments)
            {
                roleUpserts = await RegisterCompanyRoleAssignmentsAsync(db, company, branch, ct);
            }

            branchResults.Add(new BranchResult
            {
                BranchId = branch.Id,
                BranchCode = branch.Code,
                StructureAdded = structureAdded,
                HierarchyAdded = hierarchyAdded,
                AccountsAdded = accountsAdded,
                RoleAssignmentsUpserted = roleUpserts,
                TemplatePack = pack,
            });
        }

        return new ApplyResult
        {
            CompanyId = companyId,
            TemplatePack = pack,
            Branches = branchResults,
        };
    }

    /// <summary>
    /// An override wins when it is non-blank and is normalised by trimming and lowercasing, e.g. "
    /// Retail " becomes "retail". Otherwise the pack comes from the industry code via
    /// CoaActivityTemplates.
    /// </summary>
    public static string ResolvePack(string? industryCode, string? templateOverride)
    {
        if (!string.IsNullOrWhiteSpace(templateOverride))
        {
            return templateOverride.Trim().ToLowerInvariant();
        }

        return CoaActivityTemplates.TemplatePackFor(industryCode);
    }

    /// <summary>
    /// Builds the pack's default account settings, writes them into the branch's "coa" module row,
    /// and passes them on to the "finance" row. One SaveChangesAsync at the end persists both rows.
    /// </summary>
    private static async Task EnsureCoaModuleSettingsAsync(
        LanreRenDbContext db,
        Company company,
        Branch branch,
        string pack,
        bool overwriteFinanceDefaults,
        CancellationToken ct)
    {
        // Turns a local account number into the branch-qualified code, so each default points at
        // this company and branch's own account.
        static string Code(Company c, Branch b, string local) =>
            AccountNumbering.Qualify(c.Code, b.Code, local);

        // The match is case-sensitive on the pack string. The construction and retail/trading arms
        // share the same account numbers and differ only in coaTemplate. Any other pack, such as
        // "manufacturing", falls to the last arm, which records coaTemplate as "services" and uses
        // 5100 rather than 5110 for purchases and expenses.
        var coaDefaults = pack switch
        {
            "construction" => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["coaTemplate"] = "construction",
                ["defaultCashAccount"] = Code(company, branch, "1010"),
                ["defaultReceivableAccount"] = Code(company, branch, "1110"),
                ["defaultPayableAccount"] = Code(company, branch, "2110"),
                ["defaultSalesAccount"] = Code(company, branch, "4100"),
                ["defaultPurchaseAccount"] = Code(company, branch, "5110"),
                ["defaultExpenseAccount"] = Code(company, branch, "5110"),
                ["defaultInventoryAccount"] = Code(company, branch, "1310"),
                ["defaultCogsAccount"] = Code(company, branch, "5110"),
                ["defaultTaxPayableAccount"] = Code(company, branch, "2120"),
                ["defaultTaxReceivableAccount"] = Code(company, branch, "1410"),
            },
            "retail" or "trading" => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["coaTemplate"] = pack,
                ["defaultCashAccount"] = Code(company, branch, "1010"),
                ["defaultReceivableAccount"] = Code(company, branch, "1110"),
                ["defaultPayableAccount"] = Code(company, branch, "2110"),
                ["defaultSalesAccount"] = Code(company, branch, "4100"),
                ["defaultPurchaseAccount"] = Code(company, branch, "5110"),
                ["defaultExpenseAccount"] = Code(company, branch, "5110"),
                ["defaultInventoryAccount"] = Code(company, branch, "1310"),
                ["defaultCogsAccount"] = Code(company, branch, "5110"),
                ["defaultTaxPayableAccount"] = Code(company, branch, "2120"),
                ["defaultTaxReceivableAccount"] = Code(company, branch, "1410"),
            },
            _ => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["coaTemplate"] = "services",
                ["defaultCashAccount"] = Code(company, branch, "1010"),
                ["defaultReceivableAccount"] = Code(company, branch, "1110"),
                ["defaultPayableAccount"] = Code(company, branch, "2110"),
                ["defaultSalesAccount"] = Code(company, branch, "4100"),
                ["defaultPurchaseAccount"] = Code(company, branch, "5100"),
                ["defaultExpenseAccount"] = Code(company, branch, "5100"),
                ["defaultTaxPayableAccount"] = Code(company, branch, "2120"),
                ["defaultTaxReceivableAccount"] = Code(company, branch, "1410"),
                ["defaultInventoryAccount"] = Code(company, branch, "1310"),
                ["defaultCogsAccount"] = Code(company, branch, "5110"),
            },
        };

        // A setting row is keyed by company, branch and module name, so each branch has its own
        // "coa" row.
        var coaSetting = await db.CompanyModuleSettings
            .FirstOrDefaultAsync(s => s.CompanyId == company.Id && s.BranchId == branch.Id && s.Module == "coa", ct);

        if (coaSetting is null)
        {
            coaSetting = new CompanyModuleSetting
            {
                Id = Guid.NewGuid(),
                TenantId = company.TenantId,
                CompanyId = company.Id,
                BranchId = branch.Id,
                Module = "coa",
                SettingsJson = JsonSerializer.Serialize(coaDefaults),
                UpdatedAt = DateTimeOffset.UtcNow,
            };
            db.CompanyModuleSettings.Add(coaSetting);
        }
        else
        {
            // A blank stored value is treated as an empty object. Stored JSON that cannot be
            // parsed makes JsonDocument.Parse throw and ends the run at this branch.
            using var existingDoc = JsonDocument.Parse(string.IsNullOrWhiteSpace(coaSetting.SettingsJson) ? "{}" : coaSetting.SettingsJson);
            // Catalog defaults for "coa" are combined with the stored values before the template
            // keys are applied.
            var merged = ModuleSettingsCatalog.Merge(ModuleSettingsCatalog.Defaults("coa"), existingDoc.RootElement);
            foreach (var kv in coaDefaults)
            {
                // Unlike the finance step, template keys here always replace stored values;
                // overwriteFinanceDefaults does not affect the "coa" row.
                merged[kv.Key] = JsonSerializer.SerializeToElement(kv.Value);
            }

            coaSetting.SettingsJson = JsonSerializer.Serialize(merged);
            coaSetting.UpdatedAt = DateTimeOffset.UtcNow;
        }

        // Must run before the save below, because a newly created finance row is only added to the
        // context there and relies on this save.
        await EnsureFinanceModuleDefaultsAsync(db, company, branch, coaDefaults, overwriteFinanceDefaults, ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Copies the account defaults into the branch's "finance" row. Existing non-empty values are
    /// kept unless overwrite is true. The method does not save; its caller does.
    /// </summary>
    private static async Task EnsureFinanceModuleDefaultsAsync(
        LanreRenDbContext db,
        Company company,
        Branch branch,
        IReadOnlyDictionary<string, string> coaDefaults,
        bool overwrite,
        CancellationToken ct)
    {
        // Nine keys are copied. coaTemplate and defaultExpenseAccount stay only in the "coa" row.
        var financeKeys = new[]
        {
            "defaultCashAccount", "defaultReceivableAccount", "defaultPayableAccount",
            "defaultSalesAccount", "defaultPurchaseAccount", "defaultInventoryAccount",
            "defaultCogsAccount", "defaultTaxPayableAccount", "defaultTaxReceivableAccount",
        };

        // Keys missing from the defaults or with blank values are dropped, so blank codes are
        // never written into finance settings.
        var financePayload = financeKeys
            .Where(key => coaDefaults.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
            .ToDictionary(key => key, key => coaDefaults[key]!, StringComparer.OrdinalIgnoreCase);

        // Guards against an empty payload, which would otherwise create or rewrite a finance row
        // with nothing new in it.
        if (financePayload.Count == 0)
        {
            return;
        }

        var financeSetting = await db.CompanyModuleSettings
            .FirstOrDefaultAsync(s => s.CompanyId == company.Id && s.BranchId == branch.Id && s.Module == "finance", ct);

        if (financeSetting is null)
        {
            financeSetting = new CompanyModuleSetting
            {
                Id = Guid.NewGuid(),
                TenantId = company.TenantId,
                CompanyId = company.Id,
                BranchId = branch.Id,
                Module = "finance",
                SettingsJson = JsonSerializer.Serialize(financePayload),
                UpdatedAt = DateTimeOffset.UtcNow,
            };
            db.CompanyModuleSettings.Add(financeSetting);
            // Returns without saving; EnsureCoaModuleSettingsAsync saves right after this call.
            return;
        }

        using var existingDoc = JsonDocument.Parse(string.IsNullOrWhiteSpace(financeSetting.SettingsJson) ? "{}" : financeSetting.SettingsJson);
        // Catalog defaults for "finance" are combined with the stored values, so a key coming only
        // from the catalog counts as existing in the check below.
        var merged = ModuleSettingsCatalog.Merge(ModuleSettingsCatalog.Defaults("finance"), existingDoc.RootElement);
        foreach (var kv in financePayload)
        {
            // Without overwrite, a key is kept when it holds any non-null value that is not a
            // blank string. For example, a stored "defaultCashAccount": "" is replaced with the
            // template code, while a stored non-blank code stays as it is.
            if (!overwrite && merged.TryGetValue(kv.Key, out var current)
                && current.ValueKind != JsonValueKind.Null
                && (current.ValueKind != JsonValueKind.String || !string.IsNullOrWhiteSpace(current.GetString())))
            {
                continue;
            }

            merged[kv.Key] = JsonSerializer.SerializeToElement(kv.Value);
        }

        financeSetting.SettingsJson = JsonSerializer.Serialize(merged);
        financeSetting.UpdatedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>أداوم أدوار الحسابات القياسية للفرع من إعدادات COA/المالية.</summary>
    private static async Task<int> RegisterCompanyRoleAssignmentsAsync(
        LanreRenDbContext db,
        Company company,
        Branch branch,
        CancellationToken ct)
    {
        // Re-queried from the database rather than reusing the caller's list, so accounts added
        // earlier in this run are included.
        var accounts = await db.Accounts
            .Where(a => a.CompanyId == company.Id && a.BranchId == branch.Id)
            .ToListAsync(ct);

        // Read after the settings save, so the values written for this branch are already visible
        // here.
        var settings = await LoadMergedDefaultSettingsAsync(db, company.Id, branch.Id, ct);
        var upserted = 0;

        foreach (var def in AccountRoleCatalog.All)
        {
            // An empty result means no setting or fallback code points at a postable account, and
            // the role is skipped.
            var code = ResolveRoleAccountCode(def, settings, accounts, company, branch);
            if (string.IsNullOrWhiteSpace(code))
            {
                continue;
            }

            // Looked up again because the resolver returns only the code, and the assignment needs
            // the account's id as well.
            var account = ChartOfAccounts.Find(accounts, code);
            if (account is null || !ChartOfAccounts.CanPost(account))
            {
                continue;
            }

            // Only the branch-wide assignment is touched, that is the row whose ActivityCode is
            // null; activity-specific assignments for the same role are left alone.
            var existing = await db.AccountRoleAssignments
                .FirstOrDefaultAsync(a =>
                    a.TenantId == company.TenantId &&
                    a.CompanyId == company.Id &&
                    a.BranchId == branch.Id &&
                    a.RoleKey == def.Key &&
                    a.ActivityCode == null,
                    ct);

            if (existing is null)
            {
                db.AccountRoleAssignments.Add(new AccountRoleAssignment
                {
                    Id = Guid.NewGuid(),
                    TenantId = company.TenantId,
                    CompanyId = company.Id,
                    BranchId = branch.Id,
                    ActivityCode = null,
                    RoleKey = def.Key,
                    AccountId = account.Id,
                    AccountCode = account.Code,
                });
            }
            else
            {
                // An existing assignment is repointed to the resolved account, so a rerun follows
                // any changed settings.
                existing.AccountId = account.Id;
                existing.AccountCode = account.Code;
            }

            upserted++;
        }

        // Skips the save when no role resolved to a postable account.
        if (upserted > 0)
        {
            await db.SaveChangesAsync(ct);
        }

        return upserted;
    }

    /// <summary>
    /// Flattens the branch's "coa" and "finance" rows into one string map. Rows are applied in
    /// module-name order, "coa" before "finance", so on a shared key the finance value wins.
    /// Non-string JSON values are ignored.
    /// </summary>
    private static async Task<Dictionary<string, string>> LoadMergedDefaultSettingsAsync(
        LanreRenDbContext db,
        Guid companyId,
        Guid branchId,
        CancellationToken ct)
    {
        var rows = await db.CompanyModuleSettings.AsNoTracking()
            .Where(s => s.CompanyId == companyId
                && s.BranchId == branchId
                && (s.Module == "coa" || s.Module == "finance"))
            .ToListAsync(ct);

        var merged = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows.OrderBy(r => r.Module))
        {
            // A blank stored value is treated as an empty object, so a blank row adds no keys
            // instead of failing to parse.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(row.SettingsJson) ? "{}" : row.SettingsJson);
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                if (prop.Value.ValueKind != JsonValueKind.String)
                {
                    continue;
                }

                merged[prop.Name] = prop.Value.GetString()!;
            }
        }

        return merged;
    }

    /// <summary>
    /// Looks for the role's settings key first, using the stored value as an already qualified
    /// code. It then tries each fallback local code, qualified for this company and branch, in
    /// catalog order. The first match that exists and can be posted to wins; null if none
    /// qualifies.
    /// </summary>
    private static string? ResolveRoleAccountCode(
        AccountRoleDefinition def,
        IReadOnlyDictionary<string, string> settings,
        IReadOnlyCollection<Account> accounts,
        Company company,
        Branch branch)
    {
        if (def.SettingsKey is not null
            && settings.TryGetValue(def.SettingsKey, out var fromSettings)
            && !string.IsNullOrWhiteSpace(fromSettings))
        {
            var account = ChartOfAccounts.Find(accounts, fromSettings);
            // A configured code that is missing or cannot be posted to does not stop the search;
            // the fallbacks are still tried.
            if (account is not null && ChartOfAccounts.CanPost(account))
            {
                return account.Code;
            }
        }

        foreach (var local in def.FallbackLocalCodes)
        {
            var qualified = AccountNumbering.Qualify(company.Code, branch.Code, local);
            var account = ChartOfAccounts.Find(accounts, qualified);
            if (account is not null && ChartOfAccounts.CanPost(account))
            {
                return account.Code;
            }
        }

        return null;
    }
}
