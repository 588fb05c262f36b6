using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Audit;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.Data;
using LanreRen.Core.DocType;
using LanreRen.Core.EInvoice;
using LanreRen.Core.Files;
using LanreRen.Core.Identity;
using LanreRen.Core.Inventory;
using LanreRen.Core.Localization;
using LanreRen.Core.Masters;
using LanreRen.Core.Output;
using LanreRen.Core.Portal;
using LanreRen.Core.Security;
using LanreRen.Core.Tax;
using LanreRen.Core.Tenancy;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Text.Json;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// The single EF Core context. All modules map their persisted entities here;
/// every query is filtered to the current tenant automatically.
/// </summary>
public sealed class LanreRenDbContext : DbContext
{
    /// <summary>
    /// Captured per context instance. EF Core re-reads this field's current values on every query,
    /// even though the model itself is built once and cached.
    /// </summary>
    private readonly TenantContext _tenant;

    public LanreRenDbContext(DbContextOptions<LanreRenDbContext> options, TenantContext tenant)
        : base(options)
    {
        // Must be set before the first query runs. The filters read BypassQueryFilters and
        // TenantId from this object at query time, not at model-building time.
        _tenant = tenant;
    }

    // ---- 0.2 context / security / design ----
    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<Branch> Branches => Set<Branch>();
    public DbSet<UserAccount> Users => Set<UserAccount>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<UserRole> UserRoles => Set<UserRole>();
    public DbSet<PermissionGrant> PermissionGrants => Set<PermissionGrant>();
    public DbSet<ShellSettings> ShellSettings => Set<ShellSettings>();
    public DbSet<NavigationPin> NavigationPins => Set<NavigationPin>();
    public DbSet<LanreRen.Core.Packages.PackageEntitlement> PackageEntitlements => Set<LanreRen.Core.Packages.PackageEntitlement>();
    public DbSet<FileAttachment> FileAttachments => Set<FileAttachment>();
    public DbSet<DocumentDefinition> DocumentDefinitions => Set<DocumentDefinition>();
    public DbSet<DocumentTemplate> DocumentTemplates => Set<DocumentTemplate>();
    public DbSet<FieldPolicy> FieldPolicies => Set<FieldPolicy>();

    // ---- 0.4 DocType Engine ----
    public DbSet<DocTypeDefinition> DocTypeDefinitions => Set<DocTypeDefinition>();
    public DbSet<BusinessDocument> Documents => Set<BusinessDocument>();
    public DbSet<DocumentNumberSequence> NumberSequences => Set<DocumentNumberSequence>();
    public DbSet<AuditEntry> AuditEntries => Set<AuditEntry>();
    public DbSet<OutboxMessage> OutboxMessages => Set<OutboxMessage>();

    // ---- journal ledger ----
    public DbSet<LanreRen.Accounting.JournalEntry> JournalEntries => Set<LanreRen.Accounting.JournalEntry>();
    public DbSet<LanreRen.Accounting.JournalLine> JournalLines => Set<LanreRen.Accounting.JournalLine>();
    public DbSet<LanreRen.Core.Crm.Party> Parties => Set<LanreRen.Core.Crm.Party>();
    public DbSet<LanreRen.Core.Crm.PartyAddress> PartyAddresses => Set<LanreRen.Core.Crm.PartyAddress>();
    public DbSet<LanreRen.Core.Crm.PartyContactPerson> PartyContacts => Set<LanreRen.Core.Crm.PartyContactPerson>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Warehouse> Warehouses => Set<Warehouse>();
    public DbSet<StockLedgerEntry> StockLedger => Set<StockLedgerEntry>();
    public DbSet<StockEntry> StockEntries => Set<StockEntry>();
    public DbSet<StockEntryLine> StockEntryLines => Set<StockEntryLine>();

    // ---- commercial cycle ----
    public DbSet<CommercialInvoice> Invoices => Set<CommercialInvoice>();
    public DbSet<CommercialInvoiceLine> InvoiceLines => Set<CommercialInvoiceLine>();
    public DbSet<CommercialInvoiceTaxCharge> InvoiceTaxCharges => Set<CommercialInvoiceTaxCharge>();
    public DbSet<CommercialInvoicePaymentSchedule> InvoicePaymentSchedules => Set<CommercialInvoicePaymentSchedule>();
    public DbSet<CommercialPayment> Payments => Set<CommercialPayment>();
    public DbSet<PaymentAllocation> PaymentAllocations => Set<PaymentAllocation>();
    public DbSet<CommercialQuote> Quotes => Set<CommercialQuote>();
    public DbSet<CommercialQuoteLine> QuoteLines => Set<CommercialQuoteLine>();
    public DbSet<CommercialOrder> Orders => Set<CommercialOrder>();
    public DbSet<CommercialOrderLine> OrderLines => Set<CommercialOrderLine>();
    public DbSet<CommercialDelivery> Deliveries => Set<CommercialDelivery>();
    public DbSet<CommercialDeliveryLine> DeliveryLines => Set<CommercialDeliveryLine>();
    public DbSet<CommercialMaterialRequest> MaterialRequests => Set<CommercialMaterialRequest>();
    public DbSet<CommercialMaterialRequestLine> MaterialRequestLines => Set<CommercialMaterialRequestLine>();

    public DbSet<TaxCode> TaxCodes => Set<TaxCode>();
    public DbSet<CanonicalEInvoice> EInvoices => Set<CanonicalEInvoice>();
    public DbSet<PortalUser> PortalUsers => Set<PortalUser>();

    // ---- standard masters ----
    public DbSet<LanreRen.Core.Masters.Employee> Employees => Set<LanreRen.Core.Masters.Employee>();
    public DbSet<LanreRen.Core.Masters.Asset> Assets => Set<LanreRen.Core.Masters.Asset>();
    public DbSet<LanreRen.Core.Masters.Project> Projects => Set<LanreRen.Core.Masters.Project>();
    public DbSet<LanreRen.Core.Masters.Account> Accounts => Set<LanreRen.Core.Masters.Account>();
    public DbSet<LanreRen.Core.Masters.PriceList> PriceLists => Set<LanreRen.Core.Masters.PriceList>();
    public DbSet<LanreRen.Core.Masters.PriceListItem> PriceListItems => Set<LanreRen.Core.Masters.PriceListItem>();
    public DbSet<LanreRen.Core.Masters.PaymentTerm> PaymentTerms => Set<LanreRen.Core.Masters.PaymentTerm>();
    public DbSet<LanreRen.Core.Masters.CostCenter> CostCenters => Set<LanreRen.Core.Masters.CostCenter>();
    public DbSet<LanreRen.Core.Masters.SalesTerritory> SalesTerritories => Set<LanreRen.Core.Masters.SalesTerritory>();
    public DbSet<LanreRen.Core.Masters.CashBook> CashBooks => Set<LanreRen.Core.Masters.CashBook>();
    public DbSet<LanreRen.Core.Masters.FiscalPeriod> FiscalPeriods => Set<LanreRen.Core.Masters.FiscalPeriod>();
    public DbSet<LanreRen.Core.Masters.BankReconciliation> BankReconciliations => Set<LanreRen.Core.Masters.BankReconciliation>();
    public DbSet<LanreRen.Core.Masters.BankReconciliationLine> BankReconciliationLines => Set<LanreRen.Core.Masters.BankReconciliationLine>();
    public DbSet<LanreRen.Core.Crm.CrmLead> CrmLeads => Set<LanreRen.Core.Crm.CrmLead>();
    public DbSet<LanreRen.Core.Crm.CrmOpportunity> CrmOpportunities => Set<LanreRen.Core.Crm.CrmOpportunity>();

    // ---- translations ----
    public DbSet<LanreRen.Core.Localization.I18nLanguage> I18nLanguages => Set<LanreRen.Core.Localization.I18nLanguage>();
    public DbSet<LanreRen.Core.Localization.I18nEntry> I18nEntries => Set<LanreRen.Core.Localization.I18nEntry>();

    public DbSet<SchemaUpgradeRun> SchemaUpgradeRuns => Set<SchemaUpgradeRun>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ---- Phase 0.2: identity / tenancy / security ----
        modelBuilder.Entity<Tenant>(e =>
        {
            // Tenants has no query filter, so every tenant row stays visible whatever the current
            // tenant is.
            e.ToTable("tenants");
            e.Property(x => x.Code).HasMaxLength(64);
            e.HasIndex(x => x.Code).IsUnique();
        });

        modelBuilder.Entity<Company>(ConfigureCompany);

        modelBuilder.Entity<Branch>(ConfigureBranch);

        modelBuilder.Entity<UserAccount>(ConfigureUser);

        modelBuilder.Entity<Role>(ConfigureRole);

        modelBuilder.Entity<DocumentDefinition>(e =>
        {
            e.ToTable("document_definitions");
            e.Property(x => x.Code).HasMaxLength(64);
            e.Property(x => x.NameAr).HasMaxLength(191);
            e.Property(x => x.Category).HasMaxLength(32);
            e.Property(x => x.Source).HasMaxLength(32);
        });

        modelBuilder.Entity<DocumentTemplate>(ConfigureDocumentTemplate);

        modelBuilder.Entity<ShellSettings>(ConfigureShellSettings);

        modelBuilder.Entity<NavigationPin>(ConfigureNavigationPin);

        modelBuilder.Entity<LanreRen.Core.Packages.PackageEntitlement>(ConfigurePackageEntitlement);

        modelBuilder.Entity<FileAttachment>(ConfigureFileAttachment);

        modelBuilder.Entity<UserRole>(ConfigureUserRole);

        modelBuilder.Entity<PermissionGrant>(ConfigurePermissionGrant);

        modelBuilder.Entity<FieldPolicy>(ConfigureFieldPolicy);

        // ---- Phase 0.4: DocType Engine ----
        modelBuilder.Entity<DocTypeDefinition>(e =>
        {
            e.ToTable("doctype_definitions");
            e.Property(x => x.Name).HasMaxLength(100);
            // Each name may appear once per version, so a changed definition is saved under a new
            // Version rather than as a duplicate row.
            e.HasIndex(x => new { x.Name, x.Version }).IsUnique();
            // States is stored as one JSON text column. A stored JSON "null" reads back as an
            // empty list, never as null.
            e.Property(x => x.States).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<string>>(v, (JsonSerializerOptions?)null) ?? new());
            // Transitions round-trip through System.Text.Json with default options, so the
            // StateTransition shape must stay serializable with its current property names.
            e.Property(x => x.Transitions).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<StateTransition>>(v, (JsonSerializerOptions?)null) ?? new());
        });

        modelBuilder.Entity<BusinessDocument>(ConfigureBusinessDocument);

        modelBuilder.Entity<DocumentNumberSequence>(ConfigureNumberSequence);

        modelBuilder.Entity<AuditEntry>(ConfigureAuditEntry);

        modelBuilder.Entity<OutboxMessage>(ConfigureOutboxMessage);

        modelBuilder.Entity<LanreRen.Accounting.JournalEntry>(ConfigureJournalEntry);

        // No tenant filter is configured for journal lines; querying this set directly returns
        // lines of every tenant.
        modelBuilder.Entity<LanreRen.Accounting.JournalLine>(e =>
        {
            e.ToTable("journal_lines");
            // Precision 18,4 allows 14 digits before the point and 4 after, for example
            // 99999999999999.9999.
            e.Property(x => x.Debit).HasPrecision(18, 4);
            e.Property(x => x.Credit).HasPrecision(18, 4);
        });

        // Configuring an entity again after ConfigureTenant keeps the filter, because later
        // Entity<T> calls extend the existing builder. Adding a second HasQueryFilter would
        // replace the tenant filter instead of combining with it.
        ConfigureTenant<LanreRen.Core.Crm.Party>(modelBuilder, "parties");
        modelBuilder.Entity<LanreRen.Core.Crm.Party>(e => e.Property(x => x.CreditLimit).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Crm.PartyAddress>(modelBuilder, "party_addresses");
        ConfigureTenant<LanreRen.Core.Crm.PartyContactPerson>(modelBuilder, "party_contacts");

        ConfigureTenant<LanreRen.Core.Inventory.Product>(modelBuilder, "products");
        ConfigureTenant<LanreRen.Core.Inventory.Warehouse>(modelBuilder, "warehouses");
        ConfigureTenant<LanreRen.Core.Inventory.StockLedgerEntry>(modelBuilder, "stock_ledger");
        ConfigureTenant<LanreRen.Core.Inventory.StockEntry>(modelBuilder, "stock_entries");
        modelBuilder.Entity<LanreRen.Core.Inventory.StockEntry>(e =>
        {
            // Deleting a stock entry also deletes its lines in the database.
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.StockEntryId)
                .OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Number).HasMaxLength(64);
        });
        modelBuilder.Entity<LanreRen.Core.Inventory.StockEntryLine>(e =>
        {
            e.ToTable("stock_entry_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
        });

        ConfigureTenant<LanreRen.Core.Tax.TaxCode>(modelBuilder, "tax_codes");
        ConfigureTenant<LanreRen.Core.EInvoice.CanonicalEInvoice>(modelBuilder, "e_invoices");
        ConfigureTenant<LanreRen.Core.Portal.PortalUser>(modelBuilder, "portal_users");

        // standard masters
        ConfigureTenant<LanreRen.Core.Masters.Employee>(modelBuilder, "employees");
        ConfigureTenant<LanreRen.Core.Masters.Asset>(modelBuilder, "assets");
        ConfigureTenant<LanreRen.Core.Masters.Project>(modelBuilder, "projects");
        ConfigureTenant<LanreRen.Core.Masters.Account>(modelBuilder, "accounts");
        ConfigureTenant<LanreRen.Core.Masters.PriceList>(modelBuilder, "price_lists");
        modelBuilder.Entity<LanreRen.Core.Masters.PriceList>(e =>
        {
            // Deleting a price list deletes its items with it.
            e.HasMany(x => x.Items).WithOne().HasForeignKey(x => x.PriceListId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Code).HasMaxLength(32);
            e.Property(x => x.Name).HasMaxLength(160);
        });
        modelBuilder.Entity<LanreRen.Core.Masters.PriceListItem>(e =>
        {
            e.ToTable("price_list_items");
            // The key is declared explicitly here; this type is configured without ConfigureTenant
            // and has no tenant filter.
            e.HasKey(x => x.Id);
            e.Property(x => x.Rate).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Masters.PaymentTerm>(modelBuilder, "payment_terms");
        ConfigureTenant<LanreRen.Core.Masters.CostCenter>(modelBuilder, "cost_centers");
        ConfigureTenant<LanreRen.Core.Masters.SalesTerritory>(modelBuilder, "sales_territories");
        ConfigureTenant<LanreRen.Core.Masters.CashBook>(modelBuilder, "cash_books");
        modelBuilder.Entity<LanreRen.Core.Masters.CashBook>(e => e.Property(x => x.OpeningBalance).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Masters.FiscalPeriod>(modelBuilder, "fiscal_periods");
        ConfigureTenant<LanreRen.Core.Masters.BankReconciliation>(modelBuilder, "bank_reconciliations");
        modelBuilder.Entity<LanreRen.Core.Masters.BankReconciliation>(e =>
        {
            // Deleting a reconciliation removes its lines; the foreign key is ReconciliationId,
            // not a name derived from the type.
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.ReconciliationId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Number).HasMaxLength(64);
            e.Property(x => x.StatementBalance).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Masters.BankReconciliationLine>(e =>
        {
            e.ToTable("bank_reconciliation_lines");
            e.Property(x => x.Amount).HasPrecision(18, 4);
            e.Property(x => x.Memo).HasMaxLength(255);
            e.Property(x => x.Status).HasMaxLength(16);
        });
        ConfigureTenant<LanreRen.Core.Crm.CrmLead>(modelBuilder, "crm_leads");
        modelBuilder.Entity<LanreRen.Core.Crm.CrmLead>(e =>
        {
            e.Property(x => x.Number).HasMaxLength(64);
            e.Property(x => x.Title).HasMaxLength(191);
            e.Property(x => x.State).HasMaxLength(16);
        });
        ConfigureTenant<LanreRen.Core.Crm.CrmOpportunity>(modelBuilder, "crm_opportunities");
        modelBuilder.Entity<LanreRen.Core.Crm.CrmOpportunity>(e =>
        {
            e.Property(x => x.Number).HasMaxLength(64);
            e.Property(x => x.Title).HasMaxLength(191);
            e.Property(x => x.State).HasMaxLength(16);
            e.Property(x => x.ExpectedAmount).HasPrecision(18, 4);
        });

        // ---- Phase 6: languages & translations ----
        ConfigureTenant<LanreRen.Core.Localization.I18nLanguage>(modelBuilder, "i18n_languages");
        modelBuilder.Entity<LanreRen.Core.Localization.I18nLanguage>(e =>
        {
            e.Property(x => x.Code).HasMaxLength(16);
            e.Property(x => x.Name).HasMaxLength(80);
            e.Property(x => x.NativeName).HasMaxLength(80);
        });
        ConfigureTenant<LanreRen.Core.Localization.I18nEntry>(modelBuilder, "i18n_entries");
        modelBuilder.Entity<LanreRen.Core.Localization.I18nEntry>(e =>
        {
            e.Property(x => x.Locale).HasMaxLength(16);
            e.Property(x => x.Key).HasMaxLength(128);
            e.Property(x => x.Value).HasMaxLength(512);
        });

        // This block is placed after ConfigureTenant for PaymentTerm, and its settings are added
        // to that configuration; the order of these calls does not drop the filter.
        modelBuilder.Entity<LanreRen.Core.Masters.PaymentTerm>(e =>
        {
            e.Property(x => x.Code).HasMaxLength(32);
            e.Property(x => x.Name).HasMaxLength(160);
        });
        modelBuilder.Entity<LanreRen.Core.Masters.Account>(e =>
        {
            e.Property(x => x.Code).HasMaxLength(64);
            e.Property(x => x.LocalCode).HasMaxLength(32);
            e.Property(x => x.Name).HasMaxLength(191);
            e.Property(x => x.LocalName).HasMaxLength(191);
            e.Property(x => x.Type).HasMaxLength(32);
            e.Property(x => x.Kind).HasMaxLength(16);
            e.Property(x => x.Status).HasMaxLength(16);
            e.Property(x => x.NormalBalance).HasMaxLength(8);
            e.Property(x => x.Path).HasMaxLength(512);
            e.Property(x => x.CurrencyCode).HasMaxLength(8);
            e.Property(x => x.RangeFrom).HasMaxLength(32);
            e.Property(x => x.RangeTo).HasMaxLength(32);
        });
        // Product settings extend the tenant configuration made earlier for the products table.
        modelBuilder.Entity<LanreRen.Core.Inventory.Product>(e =>
        {
            e.Property(x => x.SalePrice).HasPrecision(18, 4);
            e.Property(x => x.Cost).HasPrecision(18, 4);
            e.Property(x => x.Description).HasMaxLength(2000);
            e.Property(x => x.Barcode).HasMaxLength(64);
            e.Property(x => x.UnitOfMeasure).HasMaxLength(16);
            e.Property(x => x.ItemGroup).HasMaxLength(80);
        });
        modelBuilder.Entity<LanreRen.Core.Inventory.StockLedgerEntry>(e =>
            e.Property(x => x.Quantity).HasPrecision(18, 4));
        modelBuilder.Entity<LanreRen.Core.Tax.TaxCode>(e => e.Property(x => x.Rate).HasPrecision(18, 4));

        // ---- commercial cycle persistence ----
        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialInvoice>(ConfigureInvoice);

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialInvoiceLine>(e =>
        {
            // Invoice lines have no tenant filter of their own; they are loaded through their
            // invoice by InvoiceId.
            e.ToTable("commercial_invoice_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.TaxRate).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
            e.Property(x => x.DiscountPercent).HasPrecision(18, 4);
            e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
            e.Property(x => x.Description).HasMaxLength(240);
            e.Property(x => x.UnitOfMeasure).HasMaxLength(16);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialInvoiceTaxCharge>(e =>
        {
            e.ToTable("commercial_invoice_tax_charges");
            e.Property(x => x.ChargeType).HasMaxLength(32);
            e.Property(x => x.AccountCode).HasMaxLength(32);
            e.Property(x => x.Rate).HasPrecision(18, 4);
            e.Property(x => x.Amount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialInvoicePaymentSchedule>(e =>
        {
            e.ToTable("commercial_invoice_payment_schedules");
            e.Property(x => x.Amount).HasPrecision(18, 4);
            e.Property(x => x.Notes).HasMaxLength(240);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialPayment>(ConfigurePayment);

        modelBuilder.Entity<LanreRen.Core.Commercial.PaymentAllocation>(e =>
        {
            // Allocations are tied to payments through PaymentId and carry no tenant filter of
            // their own.
            e.ToTable("payment_allocations");
            e.Property(x => x.Amount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialQuote>(ConfigureQuote);

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialQuoteLine>(e =>
        {
            e.ToTable("commercial_quote_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.TaxRate).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialOrder>(ConfigureOrder);

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialOrderLine>(e =>
        {
            e.ToTable("commercial_order_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.TaxRate).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialMaterialRequest>(ConfigureMaterialRequest);

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialMaterialRequestLine>(e =>
        {
            e.ToTable("commercial_material_request_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.EstimatedRate).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialDelivery>(ConfigureDelivery);

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialDeliveryLine>(e =>
        {
            e.ToTable("commercial_delivery_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.TaxRate).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        });

        // Schema upgrade runs have no tenant filter and are visible from every tenant context.
        modelBuilder.Entity<SchemaUpgradeRun>(e =>
        {
            e.ToTable("schema_upgrades");
            e.Property(x => x.ProgramSchema).HasMaxLength(64);
            e.Property(x => x.Provider).HasMaxLength(32);
        });

        // CanonicalEInvoice is already mapped to e_invoices with its tenant filter; this call only
        // adds precision.
        modelBuilder.Entity<CanonicalEInvoice>(e =>
        {
            e.Property(x => x.Subtotal).HasPrecision(18, 4);
            e.Property(x => x.Tax).HasPrecision(18, 4);
            e.Property(x => x.Total).HasPrecision(18, 4);
        });
    }

    private void ConfigureCompany(EntityTypeBuilder<Company> e)
    {
        e.ToTable("companies");
        e.Property(x => x.Code).HasMaxLength(64);
        // Codes only need to be unique inside one tenant; two tenants may both use the same
        // company code.
        e.HasIndex(x => new { x.TenantId, x.Code }).IsUnique();
        // A row is visible when filtering is bypassed, or when no tenant is set (TenantId null),
        // or when its TenantId equals the current tenant. With a null TenantId every tenant's
        // companies are returned.
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureBranch(EntityTypeBuilder<Branch> e)
    {
        e.ToTable("branches");
        e.Property(x => x.Code).HasMaxLength(64);
        // Branch codes are unique per company within a tenant, so the same code may repeat across
        // companies.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.Code }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureUser(EntityTypeBuilder<UserAccount> e)
    {
        e.ToTable("users");
        e.Property(x => x.Email).HasMaxLength(191);
        // MFA secret column
        e.Property(x => x.MfaSecret).HasMaxLength(64);
        // The same email may exist once in each tenant. A second account with that email in one
        // tenant fails on insert.
        e.HasIndex(x => new { x.TenantId, x.Email }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureRole(EntityTypeBuilder<Role> e)
    {
        e.ToTable("roles");
        e.Property(x => x.Code).HasMaxLength(64);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureDocumentTemplate(EntityTypeBuilder<DocumentTemplate> e)
    {
        e.ToTable("document_templates");
        e.Property(x => x.Code).HasMaxLength(80);
        e.Property(x => x.NameAr).HasMaxLength(191);
        e.Property(x => x.Language).HasMaxLength(8);
        e.Property(x => x.Direction).HasMaxLength(8);
        e.Property(x => x.PaperSize).HasMaxLength(16);
        e.Property(x => x.Kind).HasMaxLength(24);
        e.Property(x => x.Status).HasMaxLength(24);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureShellSettings(EntityTypeBuilder<ShellSettings> e)
    {
        e.ToTable("shell_settings");
        e.Property(x => x.Accent).HasMaxLength(16);
        e.Property(x => x.Shell).HasMaxLength(16);
        e.Property(x => x.Density).HasMaxLength(24);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureNavigationPin(EntityTypeBuilder<NavigationPin> e)
    {
        e.ToTable("navigation_pins");
        e.Property(x => x.Kind).HasMaxLength(16);
        e.Property(x => x.ItemId).HasMaxLength(64);
        e.Property(x => x.Folder).HasMaxLength(80);
        // A user can pin a given Kind and ItemId only once; a duplicate pin is rejected by the
        // database.
        e.HasIndex(x => new { x.TenantId, x.UserId, x.Kind, x.ItemId }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigurePackageEntitlement(EntityTypeBuilder<LanreRen.Core.Packages.PackageEntitlement> e)
    {
        e.ToTable("package_entitlements");
        e.Property(x => x.PackageId).HasMaxLength(80);
        e.Property(x => x.Version).HasMaxLength(32);
        e.Property(x => x.PreviousVersion).HasMaxLength(32);
        e.Property(x => x.Status).HasMaxLength(16);
        // One entitlement row per package per company within a tenant. Upgrades update Version and
        // PreviousVersion in place instead of adding rows.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.PackageId }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureFileAttachment(EntityTypeBuilder<FileAttachment> e)
    {
        e.ToTable("file_attachments");
        e.Property(x => x.Entity).HasMaxLength(32);
        e.Property(x => x.FileName).HasMaxLength(191);
        e.Property(x => x.ContentType).HasMaxLength(120);
        e.Property(x => x.StorageKey).HasMaxLength(260);
        // This index is not unique: one record may carry many attachments. It serves lookups by
        // entity and record.
        e.HasIndex(x => new { x.TenantId, x.Entity, x.RecordId });
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureUserRole(EntityTypeBuilder<UserRole> e)
    {
        e.ToTable("user_roles");
        // The key is the user and role pair, so assigning the same role twice to one user fails.
        // TenantId is not part of the key.
        e.HasKey(x => new { x.UserId, x.RoleId });
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigurePermissionGrant(EntityTypeBuilder<PermissionGrant> e)
    {
        e.ToTable("permission_grants");
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureFieldPolicy(EntityTypeBuilder<FieldPolicy> e)
    {
        e.ToTable("field_policies");
        e.Property(x => x.DocType).HasMaxLength(32);
        e.Property(x => x.Field).HasMaxLength(64);
        e.Property(x => x.Mode).HasMaxLength(16);
        // At most one policy per role, document type and field within a tenant.
        e.HasIndex(x => new { x.TenantId, x.RoleId, x.DocType, x.Field }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureBusinessDocument(EntityTypeBuilder<BusinessDocument> e)
    {
        e.ToTable("business_documents");
        e.Property(x => x.DocType).HasMaxLength(100);
        e.Property(x => x.Number).HasMaxLength(50);
        // A document number is unique per tenant, company and document type. The same number may
        // repeat across document types or companies.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.DocType, x.Number }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureNumberSequence(EntityTypeBuilder<DocumentNumberSequence> e)
    {
        e.ToTable("document_number_sequences");
        e.Property(x => x.DocType).HasMaxLength(100);
        // One counter row per tenant, company, document type and year, so each year keeps its own
        // numbering.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.DocType, x.Year }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureAuditEntry(EntityTypeBuilder<AuditEntry> e)
    {
        e.ToTable("audit_entries");
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureOutboxMessage(EntityTypeBuilder<OutboxMessage> e)
    {
        e.ToTable("outbox_messages");
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureJournalEntry(EntityTypeBuilder<LanreRen.Accounting.JournalEntry> e)
    {
        e.ToTable("journal_entries");
        // No delete behaviour is set here, so EF Core's default for this relationship applies.
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.JournalEntryId);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureInvoice(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialInvoice> e)
    {
        e.ToTable("commercial_invoices");
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.InvoiceId);
        e.HasMany(x => x.TaxCharges).WithOne().HasForeignKey(x => x.InvoiceId);
        e.HasMany(x => x.PaymentSchedules).WithOne().HasForeignKey(x => x.InvoiceId);
        e.Property(x => x.InvoiceType).HasMaxLength(32);
        e.Property(x => x.Subtotal).HasPrecision(18, 4);
        e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        e.Property(x => x.Total).HasPrecision(18, 4);
        // The exchange rate keeps 6 decimals while amounts keep 4, so a rate like 3.672500 is
        // stored without rounding.
        e.Property(x => x.ExchangeRate).HasPrecision(18, 6);
        e.Property(x => x.HeaderDiscountPercent).HasPrecision(18, 4);
        e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
        e.Property(x => x.FreightAmount).HasPrecision(18, 4);
        e.Property(x => x.OtherCharges).HasPrecision(18, 4);
        e.Property(x => x.PaidAmount).HasPrecision(18, 4);
        e.Property(x => x.OutstandingAmount).HasPrecision(18, 4);
        // RoundedTotal is stored separately from Total; both are kept at 4 decimals.
        e.Property(x => x.RoundedTotal).HasPrecision(18, 4);
        e.Property(x => x.InWords).HasMaxLength(500);
        e.Property(x => x.DebitTo).HasMaxLength(32);
        e.Property(x => x.PaymentTerms).HasMaxLength(64);
        e.Property(x => x.CustomerPo).HasMaxLength(80);
        e.Property(x => x.Notes).HasMaxLength(2000);
        e.Property(x => x.InternalNotes).HasMaxLength(2000);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigurePayment(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialPayment> e)
    {
        e.ToTable("commercial_payments");
        e.HasMany(x => x.Allocations).WithOne().HasForeignKey(x => x.PaymentId);
        e.Property(x => x.Amount).HasPrecision(18, 4);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureQuote(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialQuote> e)
    {
        e.ToTable("commercial_quotes");
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.QuoteId);
        e.Property(x => x.Subtotal).HasPrecision(18, 4);
        e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        e.Property(x => x.Total).HasPrecision(18, 4);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureOrder(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialOrder> e)
    {
        e.ToTable("commercial_orders");
        e.Property(x => x.SupplierStatus).HasMaxLength(16);
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.OrderId);
        e.Property(x => x.Subtotal).HasPrecision(18, 4);
        e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        e.Property(x => x.Total).HasPrecision(18, 4);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureMaterialRequest(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialMaterialRequest> e)
    {
        e.ToTable("commercial_material_requests");
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.RequestId);
        e.Property(x => x.Total).HasPrecision(18, 4);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureDelivery(EntityTypeBuilder<LanreRen.Core.Commercial.CommercialDelivery> e)
    {
        e.ToTable("commercial_deliveries");
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.DeliveryId);
        e.Property(x => x.Subtotal).HasPrecision(18, 4);
        e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        e.Property(x => x.Total).HasPrecision(18, 4);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    /// <summary>
    /// Shared helper for tenant-owned tables. It maps the table and applies the same three-way
    /// filter used by the typed Configure methods.
    /// </summary>
    private void ConfigureTenant<T>(ModelBuilder modelBuilder, string table) where T : class
    {
        modelBuilder.Entity<T>(e =>
        {
            // Only the table name and the tenant filter are set here. Precision, lengths and
            // relationships are added by later Entity<T> calls, which add to this same
            // configuration.
            e.ToTable(table);
            // The filter reads TenantId by name rather than through an interface, so T needs no
            // generic constraint. Every type passed here must map a property called TenantId that
            // is comparable as Guid?, or the model fails to build.
            e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null
                || EF.Property<Guid?>(x, nameof(IMustHaveTenant.TenantId)) == _tenant.TenantId);
        });
    }
}
