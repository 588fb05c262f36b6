/*
 * Seeds and repairs the database of a multi-tenant accounting and commercial system, and most
 * steps insert only rows that are missing, so the whole pass can be rerun. SeedAsync creates a
 * first tenant only on an empty database. That tenant is either a provisioned company built from a
 * request or a fixed demo tenant. A chain of Ensure steps then adds rows by fixed id or code and
 * fills blank fields. The chart-of-accounts step builds headers, sub-headers and posting links,
 * qualifies account codes by company and branch, rewrites bare codes in ledger rows, and clones
 * the default branch's book into branches that have none. Steps depend on each other's order: the
 * provisioned administrator link and the demo sales user need the standard roles, and activity
 * posting accounts need the company's header accounts.
 */
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.DocType;
using LanreRen.Core.EInvoice;
using LanreRen.Core.Inventory;
using LanreRen.Core.Identity;
using LanreRen.Core.Localization;
using LanreRen.Core.Masters;
using LanreRen.Core.Output;
using LanreRen.Core.Packages;
using LanreRen.Core.Portal;
using LanreRen.Core.Security;
using LanreRen.Core.Tax;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

public static partial class DatabaseSeeder
{
    /// <summary>
    /// Fixed ids let each seeding run find the demo rows it created earlier by Id, so the Ensure
    /// steps below insert only what is missing instead of adding copies.
    /// </summary>
    public static readonly Guid DemoTenantId = Guid.Parse("11111111-1111-1111-1111-111111111111");
    public static readonly Guid DemoCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222222");
    public static readonly Guid DemoUserId = Guid.Parse("33333333-3333-3333-3333-333333333333");
    /// <summary>
    /// Id of the second demo user, the sales clerk that EnsureAlexSalesUserAsync scopes to the ALX
    /// branch of the demo company.
    /// </summary>
    public static readonly Guid DemoAlexSalesId = Guid.Parse("33333333-3333-3333-3333-333333333334");
    public static readonly Guid DemoRoleId = Guid.Parse("44444444-4444-4444-4444-444444444444");
    public static readonly Guid DemoCustomerId = Guid.Parse("77777777-7777-7777-7777-777777777777");
    /// <summary>
    /// The Riyadh customer that EnsureOperatingContextAsync adds is created with this same id
    /// value, so whichever of the two steps runs first owns the row.
    /// </summary>
    public static readonly Guid DemoPayerId = Guid.Parse("77777777-7777-7777-7777-777777777778");
    /// <summary>
    /// Ids of the two demo sales invoices written by EnsureCommercialBranchScopeAsync: a posted one
    /// on the HQ branch and a draft one on the ALX branch.
    /// </summary>
    public static readonly Guid DemoAlexInvoiceId = Guid.Parse("77777777-7777-7777-7777-7777777777d1");
    public static readonly Guid DemoHqInvoiceId = Guid.Parse("77777777-7777-7777-7777-7777777777d3");
    public static readonly Guid DemoCustomerAddressId = Guid.Parse("77777777-7777-7777-7777-7777777777a1");
    public static readonly Guid DemoCustomerContactId = Guid.Parse("77777777-7777-7777-7777-7777777777c1");
    public static readonly Guid DemoSupplierId = Guid.Parse("88888888-8888-8888-8888-888888888888");
    public static readonly Guid DemoServiceId = Guid.Parse("99999999-9999-9999-9999-999999999999");
    public static readonly Guid DemoStockId = Guid.Parse("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa");
    public static readonly Guid DemoWarehouseId = Guid.Parse("bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb");
    public static readonly Guid DemoPortalUserId = Guid.Parse("cccccccc-cccc-cccc-cccc-cccccccccccc");
    public static readonly Guid DemoSupplierPortalUserId = Guid.Parse("cccccccc-cccc-cccc-cccc-cccccccccccd");
    /// <summary>
    /// The HQ branch is the fallback branch for demo rows, and EnsureCommercialBranchScopeAsync
    /// moves branchless demo documents onto it.
    /// </summary>
    public static readonly Guid DemoHqBranchId = Guid.Parse("55555555-5555-5555-5555-555555555555");
    public static readonly Guid DemoAlexBranchId = Guid.Parse("55555555-5555-5555-5555-555555555556");
    /// <summary>
    /// A second demo company with its own HQ branch, created by EnsureOperatingContextAsync and
    /// given its own country and industry entitlements.
    /// </summary>
    public static readonly Guid DemoSaCompanyId = Guid.Parse("22222222-2222-2222-2222-222222222223");
    public static readonly Guid DemoSaBranchId = Guid.Parse("55555555-5555-5555-5555-555555555557");
    /// <summary>
    /// Fixed ids for the demo price list, payment term, finance dimensions and purchase order. Each
    /// row is checked by Id before it is inserted, so reruns add nothing.
    /// </summary>
    public static readonly Guid DemoPriceListId = Guid.Parse("cccc1111-1111-4111-8111-111111111111");
    public static readonly Guid DemoPaymentTermId = Guid.Parse("cccc2222-2222-4222-8222-222222222222");
    public static readonly Guid DemoCostCenterId = Guid.Parse("dddd1111-1111-4111-8111-111111111111");
    public static readonly Guid DemoTerritoryId = Guid.Parse("dddd5555-5555-4555-8555-555555555555");
    public static readonly Guid DemoTerritoryAlexId = Guid.Parse("dddd5555-5555-4555-8555-555555555556");
    public static readonly Guid DemoBankId = Guid.Parse("dddd2222-2222-4222-8222-222222222222");
    public static readonly Guid DemoCashId = Guid.Parse("dddd3333-3333-4333-8333-333333333333");
    public static readonly Guid DemoPeriodId = Guid.Parse("dddd4444-4444-4444-8444-444444444444");
    public static readonly Guid DemoPurchaseOrderId = Guid.Parse("eeee1111-1111-4111-8111-111111111111");

    /// <summary>
    /// Runs the whole seeding pass, using SeedOptions.AutoDefault() when no options are given.
    /// Order matters here: standard roles must exist before the provisioned administrator is linked
    /// to the administrator role, and the chart of accounts must give the company its header
    /// accounts before activity posting accounts are attached under them.
    /// </summary>
    public static async Task SeedAsync(
        LanreRenDbContext db,
        SeedOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        options ??= SeedOptions.AutoDefault();
        // One timestamp is shared by the steps that take it, so rows created in a single run carry
        // the same CreatedAt.
        var now = DateTimeOffset.UtcNow;

        // Initial creation happens only on a database with no tenants at all. Once any tenant
        // exists, neither provisioning nor the demo core runs again, whatever the options say.
        if (!await db.Tenants.AnyAsync(cancellationToken))
        {
            // Provisioned mode needs a Company request. Provisioned without one, or any other
            // mode, creates no tenant here, and the steps below work on whatever rows already
            // exist.
            if (options.Mode == SeedMode.Provisioned && options.Company is not null)
                await ProvisionCompanyAsync(db, options.Company, now, cancellationToken);
            else if (options.Mode == SeedMode.Demo)
                await SeedDemoTenantCoreAsync(db, now, cancellationToken);
        }

        // These three steps run for every database. EnsureStandardRolesAsync covers each tenant,
        // so it has to come before the administrator link below, which looks up the tenant's
        // administrator role.
        await EnsureDocTypesAsync(db, now, cancellationToken);
        await EnsureDocumentPhasesAsync(db, cancellationToken);
        await EnsureStandardRolesAsync(db, cancellationToken);
        // This repeats on every provisioned run, and EnsureProvisionedAdminAccessAsync returns
        // early once the link exists.
        if (options.Mode == SeedMode.Provisioned && options.Company is not null)
            await EnsureProvisionedAdminAccessAsync(db, options.Company, cancellationToken);
        // This runs before the activity posting accounts because that loader returns when the
        // company has no header accounts, and stage 5 of this step creates them for each non-demo
        // company that has a branch.
        await EnsureChartOfAccountsAsync(db, cancellationToken);
        if (options.Mode == SeedMode.Provisioned && options.Company is not null)
        {
            // LoadActivityCoa and LoadSampleData act only in Provisioned mode. The sample loader
            // gets force false, so an existing sample customer makes it a no-op.
            if (options.LoadActivityCoa)
                await SeedActivityPostingAccountsForCompanyAsync(db, options.Company.CompanyId, options.Company.IndustryCode, cancellationToken);
            if (options.LoadSampleData)
                await SeedSampleDataForCompanyAsync(db, options.Company, now, force: false, cancellationToken);
        }
        // The demo block runs whenever the demo tenant row exists, whether it was created on this
        // run or earlier. Inside it, EnsureOperatingContextAsync adds the ALX branch before
        // EnsureAlexSalesUserAsync scopes a role to it, and EnsureOperatingDataAsync can add the
        // supplier and stock product that EnsureDemoPurchaseOrderAsync requires.
        if (await db.Tenants.AnyAsync(t => t.Id == DemoTenantId, cancellationToken))
        {
            await EnsureOperatingDataAsync(db, now, cancellationToken);
            await EnsureCommercialBranchScopeAsync(db, now, cancellationToken);
            await EnsurePartyDirectoryAsync(db, cancellationToken);
            await EnsureOperatingContextAsync(db, now, cancellationToken);
            await EnsureAlexSalesUserAsync(db, now, cancellationToken);
            await EnsurePackageEntitlementsAsync(db, now, cancellationToken);
            await EnsureSupplierPortalUserAsync(db, cancellationToken);
            await EnsureDemoPurchaseOrderAsync(db, now, cancellationToken);
            await EnsureDemoPayerPartyAsync(db, now, cancellationToken);
            await RepairDemoArabicLabelsAsync(db, cancellationToken);
        }
        // These steps run whatever tenants exist and write rows keyed to the demo tenant and
        // company ids. Each one checks by id or code before inserting.
        await EnsureDocumentOutputAsync(db, cancellationToken);
        await EnsureLegalInvoiceTemplatesAsync(db, cancellationToken);
        await EnsureCommercialCatalogAsync(db, cancellationToken);
        await EnsureI18nAsync(db, cancellationToken);
        await EnsureFinanceDimensionsAsync(db, cancellationToken);
        await EnsureBooksIsolationAsync(db, cancellationToken);
    }

    /// <summary>
    /// Writes the minimal demo tenant in one SaveChangesAsync call: the tenant, an Egyptian
    /// services company, a default HQ branch, an administrator user, an administrator role, the
    /// user's role link scoped to the company, and a grant allowing every action on every document
    /// type. It adds rows without checking for existing ones, so SeedAsync calls it only when no
    /// tenant exists.
    /// </summary>
    private static async Task SeedDemoTenantCoreAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        db.Tenants.Add(new Tenant { Id = DemoTenantId, Code = "DEMO", Name = "Demo Tenant", Status = "Active", IsolationMode = "SharedDatabase", CreatedAt = now });
        db.Companies.Add(new Company
        {
            Id = DemoCompanyId, TenantId = DemoTenantId, Code = "DEMO-CO", Name = "شركة تجريبية", LocalName = "شركة تجريبية", Status = "Active",
            CountryCode = "EG", IndustryCode = "services", CurrencyCode = "EGP", Locale = "ar-EG", TaxId = "123456789",
            FiscalYearStartMonth = 1, CreatedAt = now
        });

        db.Branches.Add(new Branch { Id = DemoHqBranchId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, Code = "HQ", Name = "المقر", LocalName = "المقر", Status = "Active", IsDefault = true, CreatedAt = now });
        // Only PasswordHasher's hash of the password is stored on the user row.
        db.Users.Add(new UserAccount { Id = DemoUserId, TenantId = DemoTenantId, Email = "admin@demo.local", DisplayName = "Demo Admin", PasswordHash = PasswordHasher.Hash("ChangeMe!123"), IsActive = true, CreatedAt = now });
        db.Roles.Add(new Role { Id = DemoRoleId, TenantId = DemoTenantId, Code = "administrator", Name = "Administrator" });
        db.UserRoles.Add(new UserRole { UserId = DemoUserId, RoleId = DemoRoleId, TenantId = DemoTenantId, CompanyId = DemoCompanyId });
        // DocType and Action both "*" with Deny false is the wildcard form that
        // EnsureStandardRolesForTenantAsync looks for on administrator roles.
        db.PermissionGrants.Add(new PermissionGrant { Id = Guid.NewGuid(), TenantId = DemoTenantId, RoleId = DemoRoleId, DocType = "*", Action = "*", Deny = false });

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Creates the tenant, company, default HQ branch and administrator user from a provisioning
    /// request and saves them together. No role is assigned here. EnsureProvisionedAdminAccessAsync
    /// links the user to the administrator role once the standard roles exist. Trim is called on
    /// the codes, company name, email and display name, so those request fields must be non-null.
    /// </summary>
    private static async Task ProvisionCompanyAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var company = new Company
        {
            Id = request.CompanyId,
            TenantId = request.TenantId,
            Code = request.CompanyCode.Trim(),
            Name = request.CompanyName.Trim(),
            LocalName = request.CompanyName.Trim(),
            Status = "Active",
            CountryCode = request.CountryCode,
            IndustryCode = ActivityTaxonomy.Resolve(request.IndustryCode).Code,
            CurrencyCode = request.CurrencyCode,
            Locale = request.Locale,
            FiscalYearStartMonth = 1,
            CreatedAt = now
        };

        // NormalizeCompany runs after every field is set and before the branch copies
        // company.IndustryCode, so the branch receives the normalized value.
        OrganizationRules.NormalizeCompany(company);

        db.Tenants.Add(new Tenant
        {
            Id = request.TenantId,
            Code = request.TenantCode.Trim(),
            Name = string.IsNullOrWhiteSpace(request.TenantName)
                ? request.CompanyName.Trim()
                : request.TenantName.Trim(),
            Status = "Active",
            IsolationMode = "SharedDatabase",
            CreatedAt = now
        });

        db.Companies.Add(company);
        db.Branches.Add(new Branch
        {
            Id = request.BranchId,
            TenantId = request.TenantId,
            CompanyId = request.CompanyId,
            Code = "HQ",
            Name = "المقر",
            LocalName = "المقر",
            IndustryCode = company.IndustryCode,
            Status = "Active",
            IsDefault = true,
            CreatedAt = now
        });

        db.Users.Add(new UserAccount
        {
            Id = request.AdminUserId,
            TenantId = request.TenantId,
            Email = request.AdminEmail.Trim(),
            DisplayName = request.AdminDisplayName.Trim(),
            PasswordHash = PasswordHasher.Hash(request.AdminPassword),
            IsActive = true,
            CreatedAt = now
        });

        // A single save writes tenant, company, branch and user in one batch.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Loads the sample parties and products for an existing company.
    /// </summary>
    /// <remarks>
    /// This loader writes only the base sample rows: it runs no isolated activity pack and writes
    /// no downstream documents, so <paramref name="skipIsolatedActivityPack"/> and
    /// <paramref name="downstreamWrites"/> have nothing to switch here. <paramref name="observer"/>
    /// receives progress (percent, step) like the year demo packs' reportProgress.
    /// </remarks>
    public static async Task<object?> EnsureSampleDataForCompanyAsync(
        LanreRenDbContext db,
        Guid companyId,
        bool force,
        CancellationToken ct = default,
        bool skipIsolatedActivityPack = false,
        Action<int, string>? observer = null,
        bool downstreamWrites = false)
    {
        // Throws when the company id is unknown. The company is read untracked because only its
        // ids and codes are copied into a request.
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, ct)
            ?? throw new InvalidOperationException("Company not found.");
        // Ordering by IsDefault descending puts a default branch first. Without one, any branch of
        // the company is taken. FirstOrDefaultAsync yields Guid.Empty when the company has no
        // branch, and the next line turns that into an exception.
        var branchId = await db.Branches.AsNoTracking()
            .Where(b => b.CompanyId == companyId)
            .OrderByDescending(b => b.IsDefault)
            .Select(b => b.Id)
            .FirstOrDefaultAsync(ct);
        if (branchId == Guid.Empty) throw new InvalidOperationException("Branch not found.");

        // Only the fields that SeedSampleDataForCompanyAsync reads are filled. The name, code and
        // admin fields stay unset because no tenant or user is created on this path.
        var request = new CompanyProvisionRequest
        {
            TenantId = company.TenantId,
            CompanyId = company.Id,
            BranchId = branchId,
            IndustryCode = company.IndustryCode,
            CountryCode = company.CountryCode,
            CurrencyCode = company.CurrencyCode
        };

        // Counts are taken before and after the load so the result reports net growth. With force
        // on an already seeded company, the two sample parties are deleted and re-added, so 2
        // before and 2 after gives partiesAdded 0 and the already-present message.
        var beforeParties = await db.Parties.CountAsync(p => p.CompanyId == companyId, ct);
        var beforeProducts = await db.Products.CountAsync(p => p.CompanyId == companyId, ct);
        // The observer is called only at 10 and 100. Nothing is reported in between, and nothing
        // is reported if the load throws.
        observer?.Invoke(10, "بيانات تجريبية — أطراف وأصناف...");
        await SeedSampleDataForCompanyAsync(db, request, DateTimeOffset.UtcNow, force, ct);
        observer?.Invoke(100, "اكتملت البيانات التجريبية.");
        var afterParties = await db.Parties.CountAsync(p => p.CompanyId == companyId, ct);
        var afterProducts = await db.Products.CountAsync(p => p.CompanyId == companyId, ct);

        // Returns an anonymous object typed as object. The message switches to the loaded text
        // when either count grew.
        return new
        {
            companyId,
            force,
            partiesAdded = afterParties - beforeParties,
            productsAdded = afterProducts - beforeProducts,
            message = (afterParties > beforeParties || afterProducts > beforeProducts)
                ? "تم تحميل البيانات التجريبية."
                : "البيانات التجريبية موجودة مسبقاً."
        };
    }

    /// <summary>
    /// Writes one sample customer, one sample supplier and one product chosen by activity pack. It
    /// also adds a warehouse and a tax code when the company has none. With force, it first deletes
    /// earlier sample rows, matched by their fixed names and product codes, and saves so the
    /// existence check below sees them gone.
    /// </summary>
    private static async Task SeedSampleDataForCompanyAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        bool force,
        CancellationToken ct)
    {
        if (force)
        {
            var sampleParties = await db.Parties
                .Where(p => p.CompanyId == request.CompanyId && (p.Name == "عميل تجريبي" || p.Name == "مورد تجريبي"))
                .ToListAsync(ct);
            var sampleProducts = await db.Products
                .Where(p => p.CompanyId == request.CompanyId && (p.Code == "STK-01" || p.Code == "SRV-01"))
                .ToListAsync(ct);
            // RemoveRange runs only for non-empty results, while the save after it always runs
            // when force is set.
            if (sampleParties.Count > 0) db.Parties.RemoveRange(sampleParties);
            if (sampleProducts.Count > 0) db.Products.RemoveRange(sampleProducts);
            await db.SaveChangesAsync(ct);
        }

        // The sample customer's name marks an earlier load. When that customer exists, nothing
        // more is written, including product, warehouse and tax code.
        if (await db.Parties.AnyAsync(p => p.CompanyId == request.CompanyId && p.Name == "عميل تجريبي", ct))
            return;

        var customerId = Guid.NewGuid();
        var supplierId = Guid.NewGuid();
        db.Parties.AddRange(
            new Party
            {
                Id = customerId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Kind = "Organization",
                Name = "عميل تجريبي",
                IsCustomer = true,
                Email = "customer@example.local",
                CreatedAt = now
            },
            new Party
            {
                Id = supplierId,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Kind = "Organization",
                Name = "مورد تجريبي",
                IsSupplier = true,
                Email = "supplier@example.local",
                CreatedAt = now
            });

        // Only the trading and retail packs get the stock product STK-01, and a warehouse below.
        // Every other pack value gets the service product SRV-01.
        var packForSample = CoaActivityTemplates.ResolvePack(request.IndustryCode);
        if (packForSample is "trading" or "retail")
        {
            db.Products.AddRange(
                new Product
                {
                    Id = Guid.NewGuid(),
                    TenantId = request.TenantId,
                    CompanyId = request.CompanyId,
                    BranchId = request.BranchId,
                    Code = "STK-01",
                    Name = "صنف تجريبي",
                    Type = "Stock",
                    Segment = "بضاعة",
                    LeadTimeDays = 7,
                    SalePrice = 500,
                    Cost = 300,
                    CreatedAt = now
                });
        }
        else
        {
            db.Products.Add(new Product
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "SRV-01",
                Name = "خدمة تجريبية",
                Type = "Service",
                Segment = "خدمات",
                LeadTimeDays = 0,
                SalePrice = 1000,
                Cost = 0,
                CreatedAt = now
            });
        }

        // A warehouse is added only when the company has no warehouse at all and the pack holds
        // stock.
        if (!await db.Warehouses.AnyAsync(w => w.CompanyId == request.CompanyId, ct)
            && packForSample is "trading" or "retail")
        {
            db.Warehouses.Add(new Warehouse
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "MAIN",
                Name = "المخزن الرئيسي"
            });
        }

        // The tax code is created once per company with a fixed rate of 0.14, tagged with the
        // request's country code whatever that country is.
        if (!await db.TaxCodes.AnyAsync(t => t.CompanyId == request.CompanyId, ct))
        {
            db.TaxCodes.Add(new TaxCode
            {
                Id = Guid.NewGuid(),
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId,
                Code = "VAT14",
                Name = "ضريبة القيمة المضافة",
                Rate = 0.14m,
                CountryCode = request.CountryCode
            });
        }

        // One save writes parties, product, warehouse and tax code together.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds the activity template's posting accounts under the company's existing header accounts.
    /// It does nothing when the company is missing, already has any posting account, has no branch,
    /// or has no headers yet. For that reason it must run after EnsureChartOfAccountsAsync has
    /// created the headers.
    /// </summary>
    private static async Task SeedActivityPostingAccountsForCompanyAsync(
        LanreRenDbContext db,
        Guid companyId,
        string? industryCode,
        CancellationToken ct)
    {
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, ct);
        if (company is null) return;

        // A single posting account marks the chart as loaded, so a partly loaded chart is not
        // completed here.
        if (await db.Accounts.AnyAsync(a => a.CompanyId == companyId && a.Kind == "Posting", ct))
            return;

        // The default branch is taken first, falling back to any branch of the company.
        var branch = await db.Branches.AsNoTracking().FirstOrDefaultAsync(b => b.CompanyId == companyId && b.IsDefault, ct)
            ?? await db.Branches.AsNoTracking().FirstOrDefaultAsync(b => b.CompanyId == companyId, ct);
        if (branch is null) return;

        // Header rows are loaded once and tracked, so the parent lookup below runs in memory.
        var headers = await db.Accounts
            .Where(a => a.CompanyId == companyId && a.Kind == "Header")
            .ToListAsync(ct);
        if (headers.Count == 0) return;

        var postings = CoaActivityTemplates.PostingAccountsFor(industryCode);
        foreach (var template in postings)
        {
            // Skips a template whose code is already used as either the local or the qualified
            // code of any account in the company.
            if (await db.Accounts.AnyAsync(a => a.CompanyId == companyId && (a.LocalCode == template.Code || a.Code == template.Code), ct))
                continue;

            // The parent is the header whose natural code equals the template's sub-header code.
            // Failing that, it is the first header of the same account type at level 0 or 1. When
            // neither exists, the account is added with no parent.
            var subHeader = headers.FirstOrDefault(h =>
                AccountNumbering.NaturalCode(h) == template.ParentSubHeaderCode);
            subHeader ??= headers.FirstOrDefault(h =>
                h.Type == template.Type && h.Level <= 1);

            var account = new Account
            {
                Id = Guid.NewGuid(),
                TenantId = company.TenantId,
                CompanyId = companyId,
                BranchId = branch.Id,
                ParentId = subHeader?.Id,
                LocalCode = template.Code,
                Code = template.Code,
                Name = template.NameAr,
                LocalName = template.NameAr,
                Type = template.Type,
                Kind = "Posting",
                Status = "Active",
                NormalBalance = ChartOfAccounts.NormalBalanceFor(template.Type),
                SortOrder = int.TryParse(template.Code, out var so) ? so : 0
            };
            // ApplyHierarchy receives the chosen parent, possibly null, and sets the new account's
            // hierarchy fields from it.
            ChartOfAccounts.ApplyHierarchy(account, subHeader);
            db.Accounts.Add(account);
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Rewrites the display names of the demo companies, branches, employee, asset and project to
    /// fixed values on every run, whether or not they were edited. It also copies each demo company
    /// account's Name into LocalName. Rows that are missing are skipped.
    /// </summary>
    private static async Task RepairDemoArabicLabelsAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var demoCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == DemoCompanyId, ct);
        if (demoCompany is not null)
        {
            demoCompany.Name = "شركة تجريبية";
            demoCompany.LocalName = "شركة تجريبية";
        }

        var saCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == DemoSaCompanyId, ct);
        if (saCompany is not null)
        {
            saCompany.Name = "شركة المبيعات السعودية";
            saCompany.LocalName = "شركة المبيعات السعودية";
        }

        var hq = await db.Branches.FirstOrDefaultAsync(b => b.Id == DemoHqBranchId, ct);
        if (hq is not null)
        {
            hq.Name = "المقر";
            hq.LocalName = "المقر";
        }

        var alex = await db.Branches.FirstOrDefaultAsync(b => b.Id == DemoAlexBranchId, ct);
        if (alex is not null)
        {
            alex.Name = "فرع الإسكندرية";
            alex.LocalName = "فرع الإسكندرية";
        }

        var saBranch = await db.Branches.FirstOrDefaultAsync(b => b.Id == DemoSaBranchId, ct);
        if (saBranch is not null)
        {
            saBranch.Name = "الرياض";
            saBranch.LocalName = "الرياض";
        }

        // These matches use the code within the demo company only.
        foreach (var emp in await db.Employees.Where(e => e.CompanyId == DemoCompanyId && e.Code == "EMP-01").ToListAsync(ct))
            emp.Name = "موظف تجريبي";

        foreach (var asset in await db.Assets.Where(a => a.CompanyId == DemoCompanyId && a.Code == "AST-01").ToListAsync(ct))
            asset.Name = "أصل تجريبي";

        foreach (var project in await db.Projects.Where(p => p.CompanyId == DemoCompanyId && p.Code == "PRJ-01").ToListAsync(ct))
            project.Name = "مشروع تجريبي";

        // Every account of the demo company has LocalName overwritten by Name, including accounts
        // whose LocalName differed.
        foreach (var acct in await db.Accounts.Where(a => a.TenantId == DemoTenantId && a.CompanyId == DemoCompanyId).ToListAsync(ct))
            acct.LocalName = acct.Name;

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds a published workflow definition for each listed name that has no definition yet,
    /// whatever the status of an existing one. Except also drops repeats, so each name is added at
    /// most once.
    /// </summary>
    private static async Task EnsureDocTypesAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        var names = new[] { "meta.demo.note", "crm.party", "stock.product", "stock.warehouse", "sales.invoice", "purchasing.invoice", "tax.code", "einvoice.document", "payment.entry", "sales.quotation", "sales.order", "sales.delivery", "purchasing.order", "purchasing.receipt", "purchasing.quotation", "purchasing.request" };
        var existing = await db.DocTypeDefinitions.Select(d => d.Name).ToListAsync(ct);
        foreach (var name in names.Except(existing))
            db.DocTypeDefinitions.Add(InvoiceLike(name, now));
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Builds version 1 of a published definition that starts in Draft. Draft can be submitted or
    /// cancelled. Submitted can be approved, rejected or cancelled. Approved can be posted.
    /// Rejected, Posted and Cancelled have no outgoing transition in this builder.
    /// EnsureDocumentPhasesAsync later adds Converted to the convertible types.
    /// </summary>
    private static DocTypeDefinition InvoiceLike(string name, DateTimeOffset now) => new()
    {
        Id = Guid.NewGuid(), Name = name, Version = 1, Status = "Published", Checksum = "loop02",
        States = ["Draft", "Submitted", "Approved", "Rejected", "Posted", "Cancelled"],
        InitialState = "Draft",
        Transitions =
        [
            new StateTransition { From = "Draft", To = "Submitted", Action = "Submit" },
            new StateTransition { From = "Submitted", To = "Approved", Action = "Approve" },
            new StateTransition { From = "Submitted", To = "Rejected", Action = "Reject" },
            new StateTransition { From = "Approved", To = "Posted", Action = "Post" },
            new StateTransition { From = "Draft", To = "Cancelled", Action = "Cancel" },
            new StateTransition { From = "Submitted", To = "Cancelled", Action = "Cancel" }
        ],
        PublishedAt = now
    };

    /// <summary>
    /// Inserts the demo operating rows: customer and supplier, service and stock products,
    /// warehouse, tax code, customer portal user, a small posting chart, and one employee, asset
    /// and project. Each insert is guarded by whether its whole table is empty across all
    /// companies, not just the demo company. The portal user is the exception and is checked by its
    /// fixed id.
    /// </summary>
    private static async Task EnsureOperatingDataAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        if (!await db.Parties.AnyAsync(ct))
        {
            db.Parties.AddRange(
                new Party { Id = DemoCustomerId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Kind = "Organization", Name = "عميل تجريبي", TaxId = "123-456-789", TerritoryCode = "EG-CAI", CustomerGroup = "RETAIL", Segment = "LOCAL", IsCustomer = true, Email = "customer@demo.local", CreatedAt = now },
                new Party { Id = DemoSupplierId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Kind = "Organization", Name = "مورد تجريبي", IsSupplier = true, Email = "supplier@demo.local", CreatedAt = now });
        }

        if (!await db.Products.AnyAsync(ct))
        {
            db.Products.AddRange(
                new Product { Id = DemoServiceId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "SRV-01", Name = "استشارة", Type = "Service", Segment = "خدمات", LeadTimeDays = 0, SalePrice = 1000, Cost = 0, CreatedAt = now },
                new Product { Id = DemoStockId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "STK-01", Name = "جهاز", Type = "Stock", Segment = "أجهزة", LeadTimeDays = 7, SalePrice = 500, Cost = 300, CreatedAt = now });
        }

        // Fills demo products that exist with a blank Segment. LeadTimeDays is set only when it is
        // null, so an existing lead time is kept.
        var existingService = await db.Products.FirstOrDefaultAsync(p => p.Id == DemoServiceId, ct);
        if (existingService is not null && string.IsNullOrWhiteSpace(existingService.Segment))
        {
            existingService.Segment = "خدمات";
            existingService.LeadTimeDays ??= 0;
        }

        var existingStock = await db.Products.FirstOrDefaultAsync(p => p.Id == DemoStockId, ct);
        if (existingStock is not null && string.IsNullOrWhiteSpace(existingStock.Segment))
        {
            existingStock.Segment = "أجهزة";
            existingStock.LeadTimeDays ??= 7;
        }

        if (!await db.Warehouses.AnyAsync(ct))
            db.Warehouses.Add(new Warehouse { Id = DemoWarehouseId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "MAIN", Name = "المخزن الرئيسي" });

        if (!await db.TaxCodes.AnyAsync(ct))
            db.TaxCodes.Add(new TaxCode { Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "VAT14", Name = "ضريبة القيمة المضافة", Rate = 0.14m, CountryCode = "EG" });

        // The customer portal user is linked to DemoCustomerId and is checked by its own fixed id.
        if (!await db.PortalUsers.AnyAsync(u => u.Id == DemoPortalUserId, ct))
            db.PortalUsers.Add(new PortalUser { Id = DemoPortalUserId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, PartyId = DemoCustomerId, Email = "customer@demo.local", PasswordHash = PasswordHasher.Hash("ChangeMe!123"), PortalType = "Customer", IsActive = true });

        if (!await db.Accounts.AnyAsync(ct))
        {
            // Acc builds bare-coded posting accounts in the demo company. QualifyAccountBooksAsync
            // later rewrites their Code with the company and branch prefix.
            db.Accounts.AddRange(Acc("1000", "النقدية", "Asset"), Acc("1200", "العملاء", "Asset"), Acc("1300", "المخزون", "Asset"), Acc("1400", "ضريبة مدينة", "Asset"), Acc("2100", "الموردون", "Liability"), Acc("2300", "ضريبة دائنة", "Liability"), Acc("4000", "الإيرادات", "Income"), Acc("5000", "المصروفات", "Expense"), Acc("5100", "تكلفة المبيعات", "Expense"));
        }

        if (!await db.Employees.AnyAsync(ct))
            db.Employees.Add(new Employee { Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "EMP-01", Name = "موظف تجريبي" });

        if (!await db.Assets.AnyAsync(ct))
            db.Assets.Add(new Asset { Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "AST-01", Name = "أصل تجريبي" });

        if (!await db.Projects.AnyAsync(ct))
            db.Projects.Add(new Project { Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "PRJ-01", Name = "مشروع تجريبي" });

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Upgrades stored workflow definitions in place, so definitions created before these phases
    /// existed gain them. State and transition lists are replaced with new collections built by
    /// spread syntax.
    /// </summary>
    private static async Task EnsureDocumentPhasesAsync(LanreRenDbContext db, CancellationToken ct)
    {
        // Invoices and sales quotations get a Cancelled state if it is absent. They get Cancel
        // from Draft and from Submitted when no Cancel transition exists, and Reject from
        // Submitted when no Reject exists. The check is by action name only, so a definition with
        // a single Cancel transition is left as it is.
        foreach (var def in await db.DocTypeDefinitions.Where(d => d.Name == "sales.invoice" || d.Name == "purchasing.invoice" || d.Name == "sales.quotation").ToListAsync(ct))
        {
            if (!def.States.Contains("Cancelled")) def.States = [.. def.States, "Cancelled"];
            if (!def.Transitions.Any(t => t.Action == "Cancel")) def.Transitions = [.. def.Transitions, new StateTransition { From = "Draft", To = "Cancelled", Action = "Cancel" }, new StateTransition { From = "Submitted", To = "Cancelled", Action = "Cancel" }];
            if (!def.Transitions.Any(t => t.Action == "Reject")) def.Transitions = [.. def.Transitions, new StateTransition { From = "Submitted", To = "Rejected", Action = "Reject" }];
        }

        // Published convertible types gain a Converted state and an Approved-to-Converted
        // transition. Deliveries and receipts are also allowed to convert from Posted.
        string[] convertible = ["sales.quotation", "sales.order", "sales.delivery", "purchasing.order", "purchasing.receipt", "purchasing.quotation", "purchasing.request"];
        foreach (var name in convertible)
        {
            // Only the first published definition with the name is touched, and a missing one is
            // skipped.
            var def = await db.DocTypeDefinitions.FirstOrDefaultAsync(d => d.Name == name && d.Status == "Published", ct);
            if (def is null) continue;
            if (!def.States.Contains("Converted"))
                def.States = [.. def.States, "Converted"];
            if (!def.Transitions.Any(t => t.Action == "Convert"))
                def.Transitions = [.. def.Transitions, new StateTransition { From = "Approved", To = "Converted", Action = "Convert" }];
            if (name is "sales.delivery" or "purchasing.receipt")
            {
                // This is checked separately because the Approved-to-Converted Convert added above
                // would otherwise satisfy the Convert check.
                if (!def.Transitions.Any(t => t.Action == "Convert" && t.From == "Posted"))
                    def.Transitions = [.. def.Transitions, new StateTransition { From = "Posted", To = "Converted", Action = "Convert" }];
            }
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds the ALX retail branch to the demo company, or fills its blank industry code. It also
    /// creates the SA demo company with its HQ branch and one customer when that company is
    /// missing.
    /// </summary>
    private static async Task EnsureOperatingContextAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        if (!await db.Branches.AnyAsync(b => b.Id == DemoAlexBranchId, ct))
        {
            db.Branches.Add(new Branch { Id = DemoAlexBranchId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, Code = "ALX", Name = "فرع الإسكندرية", LocalName = "فرع الإسكندرية", IndustryCode = "retail", Status = "Active", CreatedAt = now });
        }
        else
        {
            // FirstAsync follows the existence check just above, so the row is present here.
            var alex = await db.Branches.FirstAsync(b => b.Id == DemoAlexBranchId, ct);
            if (string.IsNullOrWhiteSpace(alex.IndustryCode))
                alex.IndustryCode = "retail";
        }

        // The SA company, branch and customer are added together only when the company is absent.
        // A branch or customer missing under an existing SA company is not restored here.
        if (!await db.Companies.AnyAsync(c => c.Id == DemoSaCompanyId, ct))
        {
            db.Companies.Add(new Company
            {
                Id = DemoSaCompanyId, TenantId = DemoTenantId, Code = "DEMO-SA", Name = "شركة المبيعات السعودية", LocalName = "شركة المبيعات السعودية", Status = "Active",
                CountryCode = "SA", IndustryCode = "trading", CurrencyCode = "SAR", Locale = "ar-SA", FiscalYearStartMonth = 1, CreatedAt = now
            });
            db.Branches.Add(new Branch { Id = DemoSaBranchId, TenantId = DemoTenantId, CompanyId = DemoSaCompanyId, Code = "HQ", Name = "الرياض", LocalName = "الرياض", Status = "Active", IsDefault = true, CreatedAt = now });
            // This id has the same value as DemoPayerId, so EnsureDemoPayerPartyAsync, which runs
            // later in SeedAsync, finds a party with that id and adds nothing.
            db.Parties.Add(new Party { Id = Guid.Parse("77777777-7777-7777-7777-777777777778"), TenantId = DemoTenantId, CompanyId = DemoSaCompanyId, BranchId = DemoSaBranchId, Kind = "Organization", Name = "عميل الرياض", IsCustomer = true, CreatedAt = now });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Gives every branchless demo company document the HQ branch: invoices, quotes, orders,
    /// deliveries, payments and material requests. It then adds the two demo sales invoices by
    /// fixed id.
    /// </summary>
    private static async Task EnsureCommercialBranchScopeAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        foreach (var row in await db.Invoices.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;
        foreach (var row in await db.Quotes.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;
        foreach (var row in await db.Orders.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;
        foreach (var row in await db.Deliveries.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;
        foreach (var row in await db.Payments.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;
        foreach (var row in await db.MaterialRequests.Where(i => i.CompanyId == DemoCompanyId && i.BranchId == null).ToListAsync(ct))
            row.BranchId = DemoHqBranchId;

        // Both invoices need the demo customer and service product. When either is missing, the
        // invoice is skipped on this run and tried again on the next.
        if (!await db.Invoices.AnyAsync(i => i.Id == DemoHqInvoiceId, ct)
            && await db.Parties.AnyAsync(p => p.Id == DemoCustomerId, ct)
            && await db.Products.AnyAsync(p => p.Id == DemoServiceId, ct))
        {
            var inv = new CommercialInvoice
            {
                Id = DemoHqInvoiceId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId,
                Direction = "Sales", Number = "HQ-DEMO-00001", State = "Posted", PartyId = DemoCustomerId, Currency = "EGP",
                InvoiceDate = now, CreatedAt = now, UpdatedAt = now,
                Lines = [new CommercialInvoiceLine { Id = Guid.Parse("77777777-7777-7777-7777-7777777777d4"), InvoiceId = DemoHqInvoiceId, LineNo = 1, ProductId = DemoServiceId, Description = "استشارة — المقر", Quantity = 2, UnitPrice = 1000m, TaxRate = 0.14m }]
            };
            // Recalculate runs on the fully built invoice, lines included, before it is added, so
            // the stored document carries the calculator's figures.
            InvoiceCalculator.Recalculate(inv);
            db.Invoices.Add(inv);
        }

        if (!await db.Invoices.AnyAsync(i => i.Id == DemoAlexInvoiceId, ct)
            && await db.Parties.AnyAsync(p => p.Id == DemoCustomerId, ct)
            && await db.Products.AnyAsync(p => p.Id == DemoServiceId, ct))
        {
            // The ALX invoice is Draft while the HQ one is Posted, which gives one demo invoice in
            // each state on different branches.
            var inv = new CommercialInvoice
            {
                Id = DemoAlexInvoiceId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoAlexBranchId,
                Direction = "Sales", Number = "ALX-DEMO-00001", State = "Draft", PartyId = DemoCustomerId, Currency = "EGP",
                InvoiceDate = now, CreatedAt = now, UpdatedAt = now,
                Lines = [new CommercialInvoiceLine { Id = Guid.Parse("77777777-7777-7777-7777-7777777777d2"), InvoiceId = DemoAlexInvoiceId, LineNo = 1, ProductId = DemoServiceId, Description = "بيع تجزئة — فرع الإسكندرية", Quantity = 1m, UnitPrice = 150m, TaxRate = 0.14m }]
            };
            InvoiceCalculator.Recalculate(inv);
            db.Invoices.Add(inv);
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds a default billing address and a primary contact to the demo customer by fixed ids. It
    /// then fills a blank territory, customer group, segment and contact department. Nothing
    /// happens when the demo customer is missing.
    /// </summary>
    private static async Task EnsurePartyDirectoryAsync(LanreRenDbContext db, CancellationToken ct)
    {
        if (!await db.Parties.AnyAsync(p => p.Id == DemoCustomerId, ct)) return;

        if (!await db.PartyAddresses.AnyAsync(a => a.Id == DemoCustomerAddressId, ct))
        {
            db.PartyAddresses.Add(new PartyAddress
            {
                Id = DemoCustomerAddressId,
                TenantId = DemoTenantId,
                PartyId = DemoCustomerId,
                Kind = "Billing",
                Line1 = "12 شارع التحرير",
                City = "القاهرة",
                Region = "القاهرة",
                PostalCode = "11511",
                CountryCode = "EG",
                IsDefault = true
            });
        }

        if (!await db.PartyContacts.AnyAsync(c => c.Id == DemoCustomerContactId, ct))
        {
            db.PartyContacts.Add(new PartyContactPerson
            {
                Id = DemoCustomerContactId,
                TenantId = DemoTenantId,
                PartyId = DemoCustomerId,
                Name = "منى حسن",
                Title = "حسابات",
                Department = "المالية",
                Email = "accounts@demo.local",
                Phone = "0225550000",
                Mobile = "01000000000",
                IsPrimary = true
            });
        }

        var party = await db.Parties.FirstOrDefaultAsync(p => p.Id == DemoCustomerId, ct);
        // EG-CAI is the code of the DemoTerritoryId territory that EnsureFinanceDimensionsAsync
        // creates.
        if (party is not null && string.IsNullOrWhiteSpace(party.TerritoryCode))
            party.TerritoryCode = "EG-CAI";
        if (party is not null && string.IsNullOrWhiteSpace(party.CustomerGroup))
            party.CustomerGroup = "RETAIL";
        if (party is not null && string.IsNullOrWhiteSpace(party.Segment))
            party.Segment = "LOCAL";
        var contact = await db.PartyContacts.FirstOrDefaultAsync(c => c.Id == DemoCustomerContactId, ct);
        if (contact is not null && string.IsNullOrWhiteSpace(contact.Department))
            contact.Department = "المالية";

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Creates the ALX sales user, then assigns the catalog's sales clerk role scoped to the demo
    /// company and the ALX branch. The role itself comes from EnsureStandardRolesAsync, which runs
    /// earlier in SeedAsync.
    /// </summary>
    private static async Task EnsureAlexSalesUserAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        if (!await db.Users.AnyAsync(u => u.Id == DemoAlexSalesId, ct))
        {
            db.Users.Add(new UserAccount
            {
                Id = DemoAlexSalesId, TenantId = DemoTenantId, Email = "alex.sales@demo.local", DisplayName = "مبيعات الإسكندرية",
                PasswordHash = PasswordHasher.Hash("ChangeMe!123"), IsActive = true, CreatedAt = now
            });
        }

        // Any existing role link for the user, whatever its role, prevents this assignment.
        if (!await db.UserRoles.AnyAsync(r => r.UserId == DemoAlexSalesId, ct))
        {
            db.UserRoles.Add(new UserRole
            {
                UserId = DemoAlexSalesId, RoleId = StandardRoleCatalog.SalesClerkId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoAlexBranchId
            });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Links the provisioned admin user to the tenant's administrator role. It returns without
    /// error when the role does not exist yet or the link is already there, so it can be rerun.
    /// </summary>
    private static async Task EnsureProvisionedAdminAccessAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        CancellationToken ct)
    {
        var adminRole = await db.Roles.FirstOrDefaultAsync(
            r => r.TenantId == request.TenantId && r.Code == "administrator",
            ct);
        if (adminRole is null) return;

        if (await db.UserRoles.AnyAsync(r => r.UserId == request.AdminUserId && r.RoleId == adminRole.Id, ct))
            return;

        db.UserRoles.Add(new UserRole
        {
            UserId = request.AdminUserId,
            RoleId = adminRole.Id,
            TenantId = request.TenantId,
            // Keep the provisioned administrator's role assignment inside the
            // same tenant/company/branch access boundary as the created user.
            CompanyId = request.CompanyId,
            BranchId = request.BranchId
        });
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Applies the standard role catalog to every tenant and saves once at the end. The per-tenant
    /// helper saves new roles itself but leaves its grants and shell settings for this final save.
    /// </summary>
    private static async Task EnsureStandardRolesAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var tenantIds = await db.Tenants.Select(t => t.Id).ToListAsync(ct);
        foreach (var tenantId in tenantIds)
            await EnsureStandardRolesForTenantAsync(db, tenantId, ct);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// For each catalog role, finds or creates the tenant's role and then adds permission grants.
    /// Finally, it adds tenant-wide shell settings when none exist. New roles are saved at once, so
    /// the grant query and the following lookups see them.
    /// </summary>
    private static async Task EnsureStandardRolesForTenantAsync(LanreRenDbContext db, Guid tenantId, CancellationToken ct)
    {
        foreach (var template in StandardRoleCatalog.All)
        {
            Role? role;
            // Only the demo tenant reuses the catalog's stable role ids; other tenants get their own roles.
            var preferredId = tenantId == DemoTenantId ? StandardRoleCatalog.IdFor(template.Code) : Guid.Empty;
            // In the demo tenant, a catalog code without a stable id is skipped, so that role is
            // not created there.
            if (tenantId == DemoTenantId && preferredId == Guid.Empty) continue;
            role = preferredId != Guid.Empty
                ? await db.Roles.FirstOrDefaultAsync(r => r.Id == preferredId, ct)
                : null;
            // This lookup by tenant and code is the fallback for non-demo tenants and for demo
            // roles whose stable id matches no row.
            role ??= await db.Roles.FirstOrDefaultAsync(r => r.TenantId == tenantId && r.Code == template.Code, ct);
            if (role is null)
            {
                role = new Role
                {
                    Id = preferredId != Guid.Empty ? preferredId : Guid.NewGuid(),
                    TenantId = tenantId,
                    Code = template.Code,
                    Name = template.NameEn
                };
                db.Roles.Add(role);
                await db.SaveChangesAsync(ct);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(role.Code)) role.Code = template.Code;
                if (string.IsNullOrWhiteSpace(role.Name)) role.Name = template.NameEn;
                // A role found by stable id may belong to another tenant. In that case a new role
                // with a fresh id is created for this tenant instead of reusing it.
                if (role.TenantId != tenantId)
                {
                    role = new Role
                    {
                        Id = Guid.NewGuid(),
                        TenantId = tenantId,
                        Code = template.Code,
                        Name = template.NameEn
                    };
                    db.Roles.Add(role);
                    await db.SaveChangesAsync(ct);
                }
            }

            // Grants are loaded by role id alone, with no tenant filter.
            var existing = await db.PermissionGrants.Where(g => g.RoleId == role.Id).ToListAsync(ct);
            // Administrator roles are checked only for the allow-all wildcard grant and never
            // receive the catalog's specific grants.
            if (template.Code == "administrator")
            {
                if (!existing.Any(g => g.DocType == "*" && g.Action == "*" && !g.Deny))
                    db.PermissionGrants.Add(new PermissionGrant { Id = Guid.NewGuid(), TenantId = tenantId, RoleId = role.Id, DocType = "*", Action = "*", Deny = false });
                continue;
            }

            // Catalog grants are written only for a role with no grants at all. Edited grants
            // therefore survive reruns, and a role with partial grants is not topped up.
            if (existing.Count > 0) continue;
            foreach (var g in template.Grants)
                db.PermissionGrants.Add(new PermissionGrant { Id = Guid.NewGuid(), TenantId = tenantId, RoleId = role.Id, DocType = g.DocType, Action = g.Action, Deny = g.Deny });
        }

        // The tenant-wide shell settings row is the one with null UserId. It is added with empty
        // menu lists and default colours and density.
        if (!await db.ShellSettings.AnyAsync(s => s.TenantId == tenantId && s.UserId == null, ct))
        {
            db.ShellSettings.Add(new ShellSettings
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                MenuOrderJson = "[]",
                HiddenMenusJson = "[]",
                Accent = "#1e56a0",
                Shell = "#163a72",
                Density = "comfortable",
                UpdatedAt = DateTimeOffset.UtcNow
            });
        }
    }

    /// <summary>
    /// Inserts the catalog's print definitions by id and saves them. It then upserts two system
    /// templates per definition: the default A4 layout and a non-default compact one.
    /// </summary>
    private static async Task EnsureDocumentOutputAsync(LanreRenDbContext db, CancellationToken ct)
    {
        // Definitions: insert missing only — never overwrite customized descriptions.
        foreach (var def in SystemPrintCatalog.Definitions)
        {
            if (!await db.DocumentDefinitions.AnyAsync(d => d.Id == def.id, ct))
            {
                db.DocumentDefinitions.Add(new DocumentDefinition
                {
                    Id = def.id, Code = def.code, NameAr = def.title,
                    Category = def.documentType, Source = def.code, IsActive = true
                });
            }
        }
        // Definitions are saved before any template that refers to them by DefinitionId is added.
        await db.SaveChangesAsync(ct);

        var now = DateTimeOffset.UtcNow;
        foreach (var def in SystemPrintCatalog.Definitions)
        {
            // Template codes are the definition code plus a suffix, so a definition coded x.y
            // yields x.y.a4.ar and x.y.compact.ar.
            await UpsertSystemTemplateAsync(db, def.id, def.code + ".a4.ar", def.title + " — A4 عربي",
                SystemPrintCatalog.CommercialHtml(), isDefault: true, now, ct);
            await UpsertSystemTemplateAsync(db, def.id, def.code + ".compact.ar", def.title + " — مختصر",
                SystemPrintCatalog.CompactHtml(), isDefault: false, now, ct);
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Upserts the two country-specific legal invoice templates under the catalog's invoice
    /// definition. It then gives the demo company a tax id when its TaxId is blank.
    /// </summary>
    private static async Task EnsureLegalInvoiceTemplatesAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var now = DateTimeOffset.UtcNow;
        (string Code, string NameAr)[] templates =
        [
            ("invoice.legal.eg", "فاتورة ضريبية إلكترونية — مصلحة الضرائب المصرية (ETA)"),
            ("invoice.legal.sa", "فاتورة ضريبية إلكترونية — هيئة الزكاة والضريبة والجمارك (ZATCA)")
        ];
        foreach (var (code, nameAr) in templates)
        {
            // Both legal templates are passed isDefault false, so an existing template's default
            // flag is not raised and new ones are added as non-default.
            await UpsertSystemTemplateAsync(db, SystemPrintCatalog.InvoiceDef, code, nameAr,
                SystemPrintCatalog.BodyForSystemCode(code), isDefault: false, now, ct);
        }

        var demoCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == DemoCompanyId, ct);
        if (demoCompany is not null && string.IsNullOrWhiteSpace(demoCompany.TaxId))
            demoCompany.TaxId = "123456789";
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Upserts the system template: inserts when missing, refreshes it when its version is
    /// older than the catalog's or its body differs from the catalog's.
    /// </summary>
    private static async Task UpsertSystemTemplateAsync(
        LanreRenDbContext db, Guid definitionId, string code, string nameAr,
        string bodyHtml, bool isDefault, DateTimeOffset now, CancellationToken ct)
    {
        // The match ignores tenant: a system template is found by definition, code and IsSystem,
        // and new ones are stored under the demo tenant id. Nothing is saved here, because callers
        // save after their loops.
        var existing = await db.DocumentTemplates
            .FirstOrDefaultAsync(t => t.DefinitionId == definitionId && t.Code == code && t.IsSystem, ct);
        if (existing is null)
        {
            db.DocumentTemplates.Add(new DocumentTemplate
            {
                Id = Guid.NewGuid(), TenantId = DemoTenantId, DefinitionId = definitionId,
                Code = code, NameAr = nameAr, Language = "ar", Direction = "rtl", PaperSize = "A4",
                Kind = "System", IsDefault = isDefault, IsSystem = true,
                Status = "Published", Version = SystemPrintCatalog.TemplateVersion, BodyHtml = bodyHtml,
                UpdatedAt = now
            });
            return;
        }
        // An older version or any body difference rewrites name, body, version and status. A
        // stored version 2 with the catalog at 3 is refreshed even when the bodies match, and an
        // edited body at the current version is overwritten too.
        if (existing.Version < SystemPrintCatalog.TemplateVersion || existing.BodyHtml != bodyHtml)
        {
            existing.NameAr = nameAr;
            existing.BodyHtml = bodyHtml;
            existing.Version = SystemPrintCatalog.TemplateVersion;
            existing.Status = "Published";
            existing.UpdatedAt = now;
            // IsDefault is only ever raised here, never cleared.
            if (isDefault) existing.IsDefault = true;
        }
    }

    /// <summary>
    /// Builds and normalizes the account tree in stages, saving after each so later stages query
    /// what earlier ones wrote. Headers and sub-headers come from the ChartOfAccounts catalogs.
    /// Orphan postings are linked, hierarchy fields are recomputed, other companies get their own
    /// headers, and finally codes are qualified and branch books cloned.
    /// </summary>
    private static async Task EnsureChartOfAccountsAsync(LanreRenDbContext db, CancellationToken ct)
    {
        // Stage 1 — headers (no parent linkage yet), matched by their stable Id.
        foreach (var header in ChartOfAccounts.HeaderCatalog)
        {
            // Looks up by stable id first, then by code among header rows in any company. A match
            // is reused and filled in rather than duplicated.
            var row = await db.Accounts.FirstOrDefaultAsync(a => a.Id == header.Id, ct)
                ?? await db.Accounts.FirstOrDefaultAsync(a => a.Code == header.Code && a.Kind == "Header", ct);
            if (row is null)
            {
                row = new Account
                {
                    Id = header.Id, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId,
                    LocalCode = header.Code, Code = header.Code, Name = header.Name, LocalName = header.Name,
                    Type = header.Type, Kind = "Header", Status = "Active",
                    NormalBalance = ChartOfAccounts.NormalBalanceFor(header.Type),
                    RangeFrom = header.RangeFrom, RangeTo = header.RangeTo,
                    SortOrder = int.Parse(header.Code)
                };
                db.Accounts.Add(row);
            }
            else
            {
                row.Kind = "Header"; // promote legacy leaf rows
                // Only null ranges, a blank local code, local name and normal balance are filled,
                // and an empty branch id is set to HQ. Existing values are kept.
                row.RangeFrom ??= header.RangeFrom;
                row.RangeTo ??= header.RangeTo;
                if (row.BranchId == Guid.Empty) row.BranchId = DemoHqBranchId;
                if (string.IsNullOrWhiteSpace(row.LocalCode)) row.LocalCode = header.Code;
                if (string.IsNullOrWhiteSpace(row.LocalName)) row.LocalName = row.Name;
                if (string.IsNullOrWhiteSpace(row.NormalBalance)) row.NormalBalance = ChartOfAccounts.NormalBalanceFor(row.Type);
            }
        }
        await db.SaveChangesAsync(ct);

        // Stage 2 — sub-headers (parent = header).
        foreach (var sub in ChartOfAccounts.SubHeaderCatalog)
        {
            // Sub-headers match by id, then by local or qualified code among the demo company's
            // header rows. Matching LocalCode lets a rerun find rows whose Code was already
            // qualified.
            var row = await db.Accounts.FirstOrDefaultAsync(a => a.Id == sub.Id, ct)
                ?? await db.Accounts.FirstOrDefaultAsync(a => a.CompanyId == DemoCompanyId && a.Kind == "Header" && (a.LocalCode == sub.Code || a.Code == sub.Code), ct);
            if (row is null)
            {
                row = new Account
                {
                    Id = sub.Id, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId,
                    ParentId = sub.ParentId, LocalCode = sub.Code, Code = sub.Code, Name = sub.Name, LocalName = sub.Name,
                    Type = sub.Type, Kind = "Header", Status = "Active",
                    NormalBalance = ChartOfAccounts.NormalBalanceFor(sub.Type),
                    RangeFrom = sub.RangeFrom, RangeTo = sub.RangeTo,
                    SortOrder = int.Parse(sub.Code), UseInReports = true
                };
                db.Accounts.Add(row);
            }
            else
            {
                // ParentId is set only when it is null, so a sub-header placed under another
                // parent keeps that parent.
                row.ParentId ??= sub.ParentId;
                row.Kind = "Header";
                row.RangeFrom ??= sub.RangeFrom;
                row.RangeTo ??= sub.RangeTo;
                if (row.BranchId == Guid.Empty) row.BranchId = DemoHqBranchId;
                if (string.IsNullOrWhiteSpace(row.LocalCode)) row.LocalCode = sub.Code;
                if (string.IsNullOrWhiteSpace(row.LocalName)) row.LocalName = row.Name;
            }
        }
        await db.SaveChangesAsync(ct);

        // Stage 3 — orphan postings (kind NULL ⇒ posting): link to their type header.
        foreach (var orphan in await db.Accounts.ToListAsync(ct))
        {
            // This pass loads accounts of every company. Headers and rows that already have a
            // parent are skipped.
            if (orphan.Kind == "Header" || orphan.ParentId is not null) continue;
            var headerId = ChartOfAccounts.HeaderIdFor(orphan.Type);
            // Only demo company orphans are linked to their type's header. Orphans in other
            // companies keep a null parent but still get kind, status, normal balance and local
            // name defaults.
            if (headerId is not null && orphan.CompanyId == DemoCompanyId) orphan.ParentId = headerId;
            if (string.IsNullOrWhiteSpace(orphan.Kind)) orphan.Kind = "Posting";
            if (string.IsNullOrWhiteSpace(orphan.Status)) orphan.Status = "Active";
            if (string.IsNullOrWhiteSpace(orphan.NormalBalance)) orphan.NormalBalance = ChartOfAccounts.NormalBalanceFor(orphan.Type);
            if (string.IsNullOrWhiteSpace(orphan.LocalName)) orphan.LocalName = orphan.Name;
        }
        await db.SaveChangesAsync(ct);

        // Stage 4 — recompute level/path/nature for every node from the parent chain.
        var all = await db.Accounts.ToListAsync(ct);
        var byId = all.ToDictionary(a => a.Id, a => a);
        // Roots are processed first, then the remaining rows ordered by Code. Each row's parent is
        // taken from an in-memory dictionary of every account.
        foreach (var row in all.OrderBy(a => a.ParentId is null ? 0 : 1).ThenBy(a => a.Code))
        {
            Account? parent = null;
            if (row.ParentId is Guid pid) byId.TryGetValue(pid, out parent);
            ChartOfAccounts.ApplyHierarchy(row, parent);
        }
        await db.SaveChangesAsync(ct);

        // Stage 5 — give every other company its own header and sub-header accounts
        // on its default branch.
        foreach (var company in await db.Companies.AsNoTracking().ToListAsync(ct))
        {
            // The demo company is skipped because stages 1 and 2 already built its headers.
            if (company.Id == DemoCompanyId) continue;

            var defaultBranch = await db.Branches.AsNoTracking().FirstOrDefaultAsync(b => b.CompanyId == company.Id && b.IsDefault, ct)
                ?? await db.Branches.AsNoTracking().FirstOrDefaultAsync(b => b.CompanyId == company.Id, ct);
            // A company with no branch gets no headers.
            if (defaultBranch is null) continue;

            foreach (var header in ChartOfAccounts.HeaderCatalog)
            {
                // Headers are matched by local or qualified code, so a company that already has
                // the header in either form does not get a second one.
                if (await db.Accounts.AnyAsync(a => a.CompanyId == company.Id && a.Kind == "Header" && (a.LocalCode == header.Code || a.Code == header.Code), ct))
                    continue;

                var row = new Account
                {
                    Id = Guid.NewGuid(), TenantId = company.TenantId, CompanyId = company.Id, BranchId = defaultBranch.Id,
                    LocalCode = header.Code, Code = header.Code, Name = header.Name, LocalName = header.Name,
                    Type = header.Type, Kind = "Header", Status = "Active",
                    NormalBalance = ChartOfAccounts.NormalBalanceFor(header.Type),
                    RangeFrom = header.RangeFrom, RangeTo = header.RangeTo,
                    SortOrder = int.Parse(header.Code)
                };
                ChartOfAccounts.ApplyHierarchy(row, null);
                db.Accounts.Add(row);
            }
            // Saved here so the header query just below sees the headers added for this company.
            await db.SaveChangesAsync(ct);

            var parents = await db.Accounts.Where(a => a.CompanyId == company.Id && a.Kind == "Header").ToListAsync(ct);
            foreach (var sub in ChartOfAccounts.SubHeaderCatalog)
            {
                if (await db.Accounts.AnyAsync(a => a.CompanyId == company.Id && a.Kind == "Header" && (a.LocalCode == sub.Code || a.Code == sub.Code), ct))
                    continue;

                // The catalog parent is found by the sub-header's ParentId, and First throws if
                // the catalog has no such header. The company's own header with the same natural
                // code becomes the parent, or no parent when that header is absent.
                var parentLocal = ChartOfAccounts.HeaderCatalog.First(h => h.Id == sub.ParentId).Code;
                var parent = parents.FirstOrDefault(a => AccountNumbering.NaturalCode(a) == parentLocal);
                var row = new Account
                {
                    Id = Guid.NewGuid(), TenantId = company.TenantId, CompanyId = company.Id, BranchId = defaultBranch.Id,
                    ParentId = parent?.Id, LocalCode = sub.Code, Code = sub.Code, Name = sub.Name, LocalName = sub.Name,
                    Type = sub.Type, Kind = "Header", Status = "Active",
                    NormalBalance = ChartOfAccounts.NormalBalanceFor(sub.Type),
                    RangeFrom = sub.RangeFrom, RangeTo = sub.RangeTo,
                    SortOrder = int.Parse(sub.Code), UseInReports = true
                };
                ChartOfAccounts.ApplyHierarchy(row, parent);
                db.Accounts.Add(row);
            }
        }
        // Saves the sub-headers of the last company. Sub-headers of earlier companies are saved by
        // the next company's header save.
        await db.SaveChangesAsync(ct);

        // Stage 6 — qualify account codes by company and branch, rewrite bare codes in
        // ledger rows, then give every further branch its own book.
        await QualifyAccountBooksAsync(db, ct);
        // Rewriting runs after qualification, so each account's Code is already qualified when
        // ledger codes take it. It runs before cloning, which adds more accounts sharing each
        // natural code.
        await RewriteLegacyAccountCodesAsync(db, ct);
        await CloneMissingBranchBooksAsync(db, ct);
    }

    /// <summary>
    /// Sets every account's Code to the company- and branch-qualified form of its local code, and
    /// pins the account to a branch. An account whose branch id is empty or unknown moves to the
    /// company's default branch, or else its first branch. Accounts of unknown or branchless
    /// companies are left alone.
    /// </summary>
    private static async Task QualifyAccountBooksAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var companies = await db.Companies.ToListAsync(ct);
        var branches = await db.Branches.ToListAsync(ct);
        foreach (var account in await db.Accounts.ToListAsync(ct))
        {
            var company = companies.FirstOrDefault(c => c.Id == account.CompanyId);
            if (company is null) continue;

            var branch = account.BranchId != Guid.Empty
                ? branches.FirstOrDefault(b => b.Id == account.BranchId)
                : null;
            branch ??= branches.FirstOrDefault(b => b.CompanyId == company.Id && b.IsDefault)
                ?? branches.FirstOrDefault(b => b.CompanyId == company.Id);
            if (branch is null) continue;

            account.BranchId = branch.Id;
            // A missing local code is first derived from the current Code. A rerun finds LocalCode
            // filled and recomputes the same qualified code.
            if (string.IsNullOrWhiteSpace(account.LocalCode))
                account.LocalCode = AccountNumbering.LocalOf(account.Code);
            account.Code = AccountNumbering.Qualify(company.Code, branch.Code, account.LocalCode);
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Rewrites bare account codes on journal lines, payments and cash books to the
    /// qualified code of the single matching account in the owning company.
    /// </summary>
    private static async Task RewriteLegacyAccountCodesAsync(LanreRenDbContext db, CancellationToken ct)
    {
        // All accounts are loaded once and matched in memory for every ledger row.
        var accounts = await db.Accounts.ToListAsync(ct);
        // Journal entries are read untracked only to find each line's owning company.
        var journalById = await db.JournalEntries.AsNoTracking()
            .ToDictionaryAsync(j => j.Id, ct);
        foreach (var line in await db.JournalLines.ToListAsync(ct))
        {
            // Codes that already parse as qualified are left alone. Lines whose journal entry is
            // not found are skipped, because the company comes from the entry.
            if (AccountNumbering.TryParse(line.AccountCode, out _, out _, out _)) continue;
            if (!journalById.TryGetValue(line.JournalEntryId, out var journal)) continue;
            var local = AccountNumbering.LocalOf(line.AccountCode);
            // Matching is by natural code within the owning company, ignoring case.
            var match = accounts.Where(a => a.CompanyId == journal.CompanyId
                && string.Equals(AccountNumbering.NaturalCode(a), local, StringComparison.OrdinalIgnoreCase)).ToList();
            // Exactly one match is required. With none, or with two or more, such as one per
            // branch book, the line keeps its bare code.
            if (match.Count == 1) line.AccountCode = match[0].Code;
        }
        foreach (var payment in await db.Payments.ToListAsync(ct))
        {
            // Blank codes are skipped. Payments, and cash books below, follow the same
            // single-match rule, with the company read from the row itself.
            if (string.IsNullOrWhiteSpace(payment.AccountCode)
                || AccountNumbering.TryParse(payment.AccountCode, out _, out _, out _)) continue;
            var local = AccountNumbering.LocalOf(payment.AccountCode);
            var match = accounts.Where(a => a.CompanyId == payment.CompanyId
                && string.Equals(AccountNumbering.NaturalCode(a), local, StringComparison.OrdinalIgnoreCase)).ToList();
            if (match.Count == 1) payment.AccountCode = match[0].Code;
        }
        foreach (var book in await db.CashBooks.ToListAsync(ct))
        {
            if (string.IsNullOrWhiteSpace(book.AccountCode)
                || AccountNumbering.TryParse(book.AccountCode, out _, out _, out _)) continue;
            var local = AccountNumbering.LocalOf(book.AccountCode);
            var match = accounts.Where(a => a.CompanyId == book.CompanyId
                && string.Equals(AccountNumbering.NaturalCode(a), local, StringComparison.OrdinalIgnoreCase)).ToList();
            if (match.Count == 1) book.AccountCode = match[0].Code;
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Clones the default branch's book into every other branch of the company that has
    /// no accounts yet, with codes qualified by company and branch. Idempotent.
    /// </summary>
    private static async Task CloneMissingBranchBooksAsync(LanreRenDbContext db, CancellationToken ct)
    {
        var companies = await db.Companies.AsNoTracking().ToListAsync(ct);
        var branches = await db.Branches.AsNoTracking().ToListAsync(ct);
        foreach (var company in companies)
        {
            var companyBranches = branches.Where(b => b.CompanyId == company.Id).ToList();
            // The source book belongs to the default branch, or to the first branch when none is
            // flagged default.
            var source = companyBranches.FirstOrDefault(b => b.IsDefault) ?? companyBranches.FirstOrDefault();
            if (source is null) continue;

            // Rows are ordered by level first, so parents come before their children in the second
            // pass below.
            var rows = await db.Accounts
                .Where(a => a.CompanyId == company.Id && a.BranchId == source.Id)
                .OrderBy(a => a.Level).ThenBy(a => a.SortOrder).ThenBy(a => a.LocalCode)
                .ToListAsync(ct);
            if (rows.Count == 0) continue;

            foreach (var branch in companyBranches.Where(b => b.Id != source.Id))
            {
                // A branch holding any account at all counts as having its book and is not topped
                // up.
                if (await db.Accounts.AnyAsync(a => a.BranchId == branch.Id, ct))
                    continue; // branch already has its book

                var map = new Dictionary<Guid, Guid>();
                var clones = new List<Account>();
                // The first pass creates every clone and records old id to new id. The second pass
                // can then resolve a parent wherever it appears in the list.
                foreach (var row in rows)
                {
                    var clone = new Account
                    {
                        Id = Guid.NewGuid(), TenantId = row.TenantId, CompanyId = company.Id, BranchId = branch.Id,
                        LocalCode = AccountNumbering.NaturalCode(row),
                        Code = AccountNumbering.Qualify(company.Code, branch.Code, AccountNumbering.NaturalCode(row)),
                        Name = row.Name, LocalName = row.LocalName, Type = row.Type, Kind = row.Kind, Status = row.Status,
                        NormalBalance = row.NormalBalance, CurrencyCode = row.CurrencyCode, IsFrozen = row.IsFrozen,
                        SortOrder = row.SortOrder, RangeFrom = row.RangeFrom, RangeTo = row.RangeTo,
                        Notes = row.Notes, UseInReports = row.UseInReports, UseInBudgets = row.UseInBudgets
                    };
                    map[row.Id] = clone.Id;
                    clones.Add(clone);
                    db.Accounts.Add(clone);
                }
                foreach (var row in rows)
                {
                    var clone = clones.First(c => c.Id == map[row.Id]);
                    Account? newParent = null;
                    // A parent outside the source book is not in the map, so that clone is left
                    // without a parent.
                    if (row.ParentId is Guid pid && map.TryGetValue(pid, out var newParentId))
                    {
                        newParent = clones.First(c => c.Id == newParentId);
                        clone.ParentId = newParentId;
                    }
                    // Rows run in level order, so a parent clone has its hierarchy applied before
                    // its children read it.
                    ChartOfAccounts.ApplyHierarchy(clone, newParent);
                }
            }
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Copies the parties of one branch into another branch of the same company and returns a map
    /// from source party id to target party id. A party already in the target with the same code
    /// and name is reused and mapped, so a rerun maps to it instead of copying again.
    /// </summary>
    private static async Task<Dictionary<Guid, Guid>> ClonePartiesAsync(
        LanreRenDbContext db, Guid companyId, Guid sourceId, Guid branchId, CancellationToken ct)
    {
        var map = new Dictionary<Guid, Guid>();
        var sources = await db.Parties.Where(p => p.CompanyId == companyId && p.BranchId == sourceId).ToListAsync(ct);
        foreach (var src in sources)
        {
            var existing = await db.Parties.FirstOrDefaultAsync(
                p => p.CompanyId == companyId && p.BranchId == branchId && p.Code == src.Code && p.Name == src.Name, ct);
            if (existing is not null) { map[src.Id] = existing.Id; continue; }
            var dst = new Party
            {
                Id = Guid.NewGuid(), TenantId = src.TenantId, CompanyId = src.CompanyId, BranchId = branchId,
                Code = src.Code, Kind = src.Kind, Name = src.Name, LocalName = src.LocalName, ShortName = src.ShortName,
                GivenName = src.GivenName, FamilyName = src.FamilyName, Status = src.Status, TaxId = src.TaxId,
                IsCustomer = src.IsCustomer, IsSupplier = src.IsSupplier, Email = src.Email, Phone = src.Phone,
                Mobile = src.Mobile, Website = src.Website, Currency = src.Currency, PaymentTerms = src.PaymentTerms,
                CreditLimit = src.CreditLimit, Notes = src.Notes, CreatedAt = src.CreatedAt, UpdatedAt = src.UpdatedAt
            };
            map[src.Id] = dst.Id;
            db.Parties.Add(dst);
        }
        // Saved before returning, so every new id in the map refers to a persisted party.
        await db.SaveChangesAsync(ct);
        return map;
    }

    /// <summary>
    /// Follows the same pattern as ClonePartiesAsync for products, except that an existing target
    /// product is matched by code alone.
    /// </summary>
    private static async Task<Dictionary<Guid, Guid>> CloneProductsAsync(
        LanreRenDbContext db, Guid companyId, Guid sourceId, Guid branchId, CancellationToken ct)
    {
        var map = new Dictionary<Guid, Guid>();
        var sources = await db.Products.Where(p => p.CompanyId == companyId && p.BranchId == sourceId).ToListAsync(ct);
        foreach (var src in sources)
        {
            var existing = await db.Products.FirstOrDefaultAsync(
                p => p.CompanyId == companyId && p.BranchId == branchId && p.Code == src.Code, ct);
            if (existing is not null) { map[src.Id] = existing.Id; continue; }
            var dst = new Product
            {
                Id = Guid.NewGuid(), TenantId = src.TenantId, CompanyId = src.CompanyId, BranchId = branchId,
                Code = src.Code, Name = src.Name, Type = src.Type, Description = src.Description, Barcode = src.Barcode,
                UnitOfMeasure = src.UnitOfMeasure, ItemGroup = src.ItemGroup, SalePrice = src.SalePrice,
                Cost = src.Cost, CreatedAt = src.CreatedAt
            };
            map[src.Id] = dst.Id;
            db.Products.Add(dst);
        }
        await db.SaveChangesAsync(ct);
        return map;
    }

    /// <summary>
    /// Copies tax codes, and price lists with their items, from the source branch to the target
    /// branch. Codes the target already has are skipped.
    /// </summary>
    private static async Task CloneTaxAndListsAsync(
        LanreRenDbContext db, Guid companyId, Guid sourceId, Guid branchId,
        Dictionary<Guid, Guid> productMap, CancellationToken ct)
    {
        foreach (var src in await db.TaxCodes.Where(t => t.CompanyId == companyId && t.BranchId == sourceId).ToListAsync(ct))
        {
            if (await db.TaxCodes.AnyAsync(t => t.CompanyId == companyId && t.BranchId == branchId && t.Code == src.Code, ct)) continue;
            db.TaxCodes.Add(new TaxCode
            {
                Id = Guid.NewGuid(), TenantId = src.TenantId, CompanyId = src.CompanyId, BranchId = branchId,
                Code = src.Code, Name = src.Name, Rate = src.Rate, CountryCode = src.CountryCode
            });
        }
        // Include loads each source list's items so they can be copied with it.
        var lists = await db.PriceLists.Include(l => l.Items).Where(l => l.CompanyId == companyId && l.BranchId == sourceId).ToListAsync(ct);
        foreach (var src in lists)
        {
            if (await db.PriceLists.AnyAsync(l => l.CompanyId == companyId && l.BranchId == branchId && l.Code == src.Code, ct)) continue;
            var list = new PriceList
            {
                Id = Guid.NewGuid(), TenantId = src.TenantId, CompanyId = src.CompanyId, BranchId = branchId,
                Code = src.Code, Name = src.Name, Currency = src.Currency, Kind = src.Kind, IsDefault = src.IsDefault, Status = src.Status
            };
            db.PriceLists.Add(list);
            foreach (var item in src.Items)
                db.PriceListItems.Add(new PriceListItem { Id = Guid.NewGuid(), PriceListId = list.Id, ProductId = productMap.GetValueOrDefault(item.ProductId, item.ProductId), Rate = item.Rate });
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Replaces party and product ids on the branch's invoices, payments and quotes using the given
    /// maps. Ids that are not in a map are kept.
    /// </summary>
    private static async Task RemapBranchDocumentsAsync(
        LanreRenDbContext db, Guid branchId, Dictionary<Guid, Guid> partyMap, Dictionary<Guid, Guid> productMap, CancellationToken ct)
    {
        foreach (var inv in await db.Invoices.Include(i => i.Lines).Where(i => i.BranchId == branchId).ToListAsync(ct))
        {
            if (partyMap.TryGetValue(inv.PartyId, out var p)) inv.PartyId = p;
            foreach (var line in inv.Lines)
                if (productMap.TryGetValue(line.ProductId, out var np)) line.ProductId = np;
        }
        foreach (var pay in await db.Payments.Where(p => p.BranchId == branchId).ToListAsync(ct))
            if (partyMap.TryGetValue(pay.PartyId, out var p)) pay.PartyId = p;
        foreach (var q in await db.Quotes.Include(q => q.Lines).Where(q => q.BranchId == branchId).ToListAsync(ct))
        {
            if (partyMap.TryGetValue(q.PartyId, out var p)) q.PartyId = p;
            foreach (var line in q.Lines)
                if (productMap.TryGetValue(line.ProductId, out var np)) line.ProductId = np;
        }
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Installs country and industry packages for the two demo companies, EG and services for the
    /// demo company and SA and trading for the SA company. Each is recorded at version 1.0.0 as
    /// installed by the demo admin.
    /// </summary>
    private static async Task EnsurePackageEntitlementsAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        // The helper checks the database only, not pending additions. The four company and package
        // pairs all differ, and every addition is saved once at the end.
        async Task EnsureEntitlementAsync(Guid companyId, string packageId, string version)
        {
            if (await db.PackageEntitlements.AnyAsync(e => e.CompanyId == companyId && e.PackageId == packageId, ct))
                return;

            db.PackageEntitlements.Add(new PackageEntitlement
            {
                Id = Guid.NewGuid(),
                TenantId = DemoTenantId,
                CompanyId = companyId,
                PackageId = packageId,
                Version = version,
                Status = "Installed",
                InstalledAt = now,
                InstalledBy = DemoUserId,
                UpdatedAt = now
            });
        }

        await EnsureEntitlementAsync(DemoCompanyId, "country.eg", "1.0.0");
        await EnsureEntitlementAsync(DemoCompanyId, "industry.services", "1.0.0");
        await EnsureEntitlementAsync(DemoSaCompanyId, "country.sa", "1.0.0");
        await EnsureEntitlementAsync(DemoSaCompanyId, "industry.trading", "1.0.0");
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Builds a posting account in the demo company on the HQ branch, with Code equal to LocalCode
    /// until QualifyAccountBooksAsync qualifies it.
    /// </summary>
    private static Account Acc(string code, string name, string type) => new()
    {
        Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId,
        LocalCode = code, Code = code, Name = name, LocalName = name, Type = type, Kind = "Posting",
        Status = "Active", NormalBalance = ChartOfAccounts.NormalBalanceFor(type)
    };

    /// <summary>
    /// Adds the supplier portal login linked to DemoSupplierId, keyed by its fixed id so it is
    /// added only once.
    /// </summary>
    private static async Task EnsureSupplierPortalUserAsync(LanreRenDbContext db, CancellationToken ct)
    {
        if (await db.PortalUsers.AnyAsync(u => u.Id == DemoSupplierPortalUserId, ct)) return;

        db.PortalUsers.Add(new PortalUser
        {
            Id = DemoSupplierPortalUserId,
            TenantId = DemoTenantId,
            CompanyId = DemoCompanyId,
            BranchId = DemoHqBranchId,
            PartyId = DemoSupplierId,
            Email = "supplier@demo.local",
            PasswordHash = PasswordHasher.Hash("ChangeMe!123"),
            PortalType = "Supplier",
            IsActive = true
        });
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds a payer customer under DemoPayerId unless a party already holds that id.
    /// </summary>
    private static async Task EnsureDemoPayerPartyAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        if (await db.Parties.AnyAsync(p => p.Id == DemoPayerId, ct)) return;

        db.Parties.Add(new Party
        {
            Id = DemoPayerId,
            TenantId = DemoTenantId,
            CompanyId = DemoCompanyId,
            BranchId = DemoHqBranchId,
            Kind = "Organization",
            Name = "دافع تجريبي",
            TaxId = "111-222-333",
            IsCustomer = true,
            Email = "payer@demo.local",
            CreatedAt = now
        });
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds one approved purchase order from the demo supplier for the demo stock product, into the
    /// demo warehouse. It is skipped when the order exists or the supplier or product is missing.
    /// The warehouse is not checked.
    /// </summary>
    private static async Task EnsureDemoPurchaseOrderAsync(LanreRenDbContext db, DateTimeOffset now, CancellationToken ct)
    {
        if (await db.Orders.AnyAsync(o => o.Id == DemoPurchaseOrderId, ct)) return;
        if (!await db.Parties.AnyAsync(p => p.Id == DemoSupplierId, ct)) return;
        if (!await db.Products.AnyAsync(p => p.Id == DemoStockId, ct)) return;

        var order = new CommercialOrder
        {
            Id = DemoPurchaseOrderId,
            TenantId = DemoTenantId,
            CompanyId = DemoCompanyId,
            BranchId = DemoHqBranchId,
            Number = "PO-DEMO-00001",
            Direction = "Purchase",
            State = "Approved",
            PartyId = DemoSupplierId,
            WarehouseId = DemoWarehouseId,
            Currency = "EGP",
            OrderDate = now,
            Notes = "أمر شراء تجريبي لتأكيد بوابة المورد",
            CreatedAt = now,
            UpdatedAt = now,
            Lines =
            [
                new CommercialOrderLine
                {
                    Id = Guid.Parse("eeee1111-1111-4111-8111-111111111112"),
                    OrderId = DemoPurchaseOrderId,
                    LineNo = 1,
                    ProductId = DemoStockId,
                    Description = "توريد مخزون تجريبي",
                    Quantity = 2,
                    UnitPrice = 80m,
                    TaxRate = 0.14m
                }
            ]
        };
        // Recalculate runs before the order is added, so the stored amounts come from
        // OrderCalculator.
        OrderCalculator.Recalculate(order);
        db.Orders.Add(order);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds the demo selling price list, its two item prices and a 14-day default payment term,
    /// each by fixed id.
    /// </summary>
    private static async Task EnsureCommercialCatalogAsync(LanreRenDbContext db, CancellationToken ct)
    {
        if (!await db.PriceLists.AnyAsync(l => l.Id == DemoPriceListId, ct))
        {
            db.PriceLists.Add(new PriceList
            {
                Id = DemoPriceListId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "STD", Name = "قائمة البيع القياسية",
                Currency = "EGP", Kind = "Selling", IsDefault = true, Status = "Active"
            });
        }

        // Items are added only when the list has none, so a list holding just one of them is left
        // as it is.
        if (!await db.PriceListItems.AnyAsync(i => i.PriceListId == DemoPriceListId, ct))
        {
            db.PriceListItems.AddRange(
                new PriceListItem { Id = Guid.Parse("cccc1111-1111-4111-8111-111111111112"), PriceListId = DemoPriceListId, ProductId = DemoServiceId, Rate = 1200m },
                new PriceListItem { Id = Guid.Parse("cccc1111-1111-4111-8111-111111111113"), PriceListId = DemoPriceListId, ProductId = DemoStockId, Rate = 550m });
        }

        if (!await db.PaymentTerms.AnyAsync(t => t.Id == DemoPaymentTermId, ct))
        {
            db.PaymentTerms.Add(new PaymentTerm
            {
                Id = DemoPaymentTermId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "NET14", Name = "آجل 14 يوماً",
                DueDays = 14, IsDefault = true, Status = "Active"
            });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds the demo cost center, two sales territories, a bank book, a cash book and one open
    /// fiscal period, each checked by fixed id.
    /// </summary>
    private static async Task EnsureFinanceDimensionsAsync(LanreRenDbContext db, CancellationToken ct)
    {
        if (!await db.CostCenters.AnyAsync(x => x.Id == DemoCostCenterId, ct))
            db.CostCenters.Add(new CostCenter { Id = DemoCostCenterId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "ADM", Name = "الإدارة", Status = "Active" });

        if (!await db.SalesTerritories.AnyAsync(x => x.Id == DemoTerritoryId, ct))
            db.SalesTerritories.Add(new SalesTerritory { Id = DemoTerritoryId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "EG-CAI", Name = "القاهرة", Status = "Active" });
        if (!await db.SalesTerritories.AnyAsync(x => x.Id == DemoTerritoryAlexId, ct))
            db.SalesTerritories.Add(new SalesTerritory { Id = DemoTerritoryAlexId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "EG-ALX", Name = "الإسكندرية", Status = "Active" });

        // Cash books are stored with bare account codes. This step runs after
        // EnsureChartOfAccountsAsync in SeedAsync, so RewriteLegacyAccountCodesAsync qualifies
        // them on a later seeding run, and only when exactly one demo company account has that
        // natural code.
        if (!await db.CashBooks.AnyAsync(x => x.Id == DemoBankId, ct))
            db.CashBooks.Add(new CashBook { Id = DemoBankId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "CIB", Name = "حساب جاري CIB", Kind = "Bank", Currency = "EGP", AccountCode = "1200", Status = "Active" });
        if (!await db.CashBooks.AnyAsync(x => x.Id == DemoCashId, ct))
            db.CashBooks.Add(new CashBook { Id = DemoCashId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, Code = "PETTY", Name = "صندوق النثرية", Kind = "Cash", Currency = "EGP", AccountCode = "1100", Status = "Active" });

        // The period's code, name and bounds are fixed values. An existing row with this id is
        // never updated.
        if (!await db.FiscalPeriods.AnyAsync(x => x.Id == DemoPeriodId, ct))
            db.FiscalPeriods.Add(new FiscalPeriod { Id = DemoPeriodId, TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId, YearCode = "2026", Code = "2026-09", Name = "سبتمبر 2026", StartDate = new DateTimeOffset(2026, 9, 1, 0, 0, 0, TimeSpan.Zero), EndDate = new DateTimeOffset(2026, 9, 30, 23, 59, 59, TimeSpan.Zero), Status = "Open" });

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds each catalog language to the demo tenant when no language with that code exists there.
    /// Existing languages keep their dictionaries.
    /// </summary>
    private static async Task EnsureI18nAsync(LanreRenDbContext db, CancellationToken ct)
    {
        foreach (var language in I18nCatalog.Languages)
        {
            if (!await db.I18nLanguages.AnyAsync(l => l.TenantId == DemoTenantId && l.Code == language.Code, ct))
                db.I18nLanguages.Add(new I18nLanguage { Id = Guid.NewGuid(), TenantId = DemoTenantId, Code = language.Code, Dictionary = language.Dictionary, Name = language.Name, NativeName = language.NativeName, Direction = language.Direction, IsSystem = true, Status = "Active" });
        }
        await db.SaveChangesAsync(ct);
    }
}
