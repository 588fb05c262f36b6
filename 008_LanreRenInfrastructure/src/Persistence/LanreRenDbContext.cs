/*
 * Builds the single Entity Framework Core model behind the application's data access. The DbSet
 * properties expose one set per entity type, and OnModelCreating maps each type to a named table
 * with string lengths, decimal precision, unique indexes, JSON columns and cascading
 * parent-to-line relationships. Most header and master types get a tenant query filter, either
 * through ConfigureTenant or through one of the private Configure methods. Each filter reads the
 * TenantContext handed to the constructor, so one built model returns different rows for each
 * context instance. Rows pass the filter when filtering is bypassed or no tenant is set, and plain
 * SQLite additionally gets DateTimeOffset columns stored as ticks.
 */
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
    /// Every query filter lambda reads this field through the context instance, so EF Core treats
    /// BypassQueryFilters and TenantId as query parameters that are read each time a query runs.
    /// The cached model never holds a tenant value, and if these values change between two queries
    /// on the same context, the second query uses the new ones.
    /// </summary>
    private readonly TenantContext _tenant;

    /// <summary>
    /// The tenant context is stored as given, with no null check. Every filtered query dereferences
    /// it, so callers must supply one even for work that bypasses filters, because
    /// BypassQueryFilters itself is read from it.
    /// </summary>
    public LanreRenDbContext(DbContextOptions<LanreRenDbContext> options, TenantContext tenant)
        : base(options)
    {
        _tenant = tenant;
    }

    // ---- context / security / design ----
    public DbSet<Tenant> Tenants => Set<Tenant>();
    /// <summary>
    /// Tenants, just above, gets no query filter anywhere in this class, so it lists every tenant
    /// from any context. Each set property calls Set&lt;T&gt;() on access instead of holding a
    /// field, and it returns rows narrowed by that type's filter wherever OnModelCreating declares
    /// one.
    /// </summary>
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
    /// <summary>
    /// DocumentDefinitions has no filter in OnModelCreating, so its rows read the same from every
    /// tenant. DocumentTemplates and FieldPolicies next to it are narrowed per tenant by their
    /// Configure methods.
    /// </summary>
    public DbSet<DocumentDefinition> DocumentDefinitions => Set<DocumentDefinition>();
    public DbSet<DocumentTemplate> DocumentTemplates => Set<DocumentTemplate>();
    public DbSet<FieldPolicy> FieldPolicies => Set<FieldPolicy>();

    // ---- DocType Engine ----
    public DbSet<DocTypeDefinition> DocTypeDefinitions => Set<DocTypeDefinition>();
    /// <summary>
    /// BusinessDocument numbers are unique per tenant, company and doc type, and NumberSequences
    /// keeps one counter row per tenant, company, doc type and year. Both are tenant filtered, as
    /// are AuditEntries and OutboxMessages.
    /// </summary>
    public DbSet<BusinessDocument> Documents => Set<BusinessDocument>();
    public DbSet<DocumentNumberSequence> NumberSequences => Set<DocumentNumberSequence>();
    public DbSet<AuditEntry> AuditEntries => Set<AuditEntry>();
    public DbSet<OutboxMessage> OutboxMessages => Set<OutboxMessage>();

    // ---- journal ledger ----
    public DbSet<LanreRen.Accounting.JournalEntry> JournalEntries => Set<LanreRen.Accounting.JournalEntry>();
    /// <summary>
    /// JournalLines gets a table and precision but no filter of its own. Each line is linked to its
    /// JournalEntry only through the JournalEntryId column, with no navigation back to the entry.
    /// </summary>
    public DbSet<LanreRen.Accounting.JournalLine> JournalLines => Set<LanreRen.Accounting.JournalLine>();
    /// <summary>
    /// Parties, addresses and contacts are mapped through ConfigureTenant and carry the shared
    /// tenant filter; a party's CreditLimit keeps four decimals.
    /// </summary>
    public DbSet<LanreRen.Core.Crm.Party> Parties => Set<LanreRen.Core.Crm.Party>();
    public DbSet<LanreRen.Core.Crm.PartyAddress> PartyAddresses => Set<LanreRen.Core.Crm.PartyAddress>();
    public DbSet<LanreRen.Core.Crm.PartyContactPerson> PartyContacts => Set<LanreRen.Core.Crm.PartyContactPerson>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Warehouse> Warehouses => Set<Warehouse>();
    /// <summary>
    /// StockLedger rows and StockEntries are tenant filtered. StockEntryLines are children of an
    /// entry and are deleted together with it.
    /// </summary>
    public DbSet<StockLedgerEntry> StockLedger => Set<StockLedgerEntry>();
    public DbSet<StockEntry> StockEntries => Set<StockEntry>();
    public DbSet<StockEntryLine> StockEntryLines => Set<StockEntryLine>();

    // ---- commercial cycle ----
    public DbSet<CommercialInvoice> Invoices => Set<CommercialInvoice>();
    /// <summary>
    /// The invoice line, tax charge, payment schedule and allocation sets hold child rows keyed to
    /// their header by InvoiceId or PaymentId. The headers carry the tenant filter, while these
    /// children are mapped with table and column facets only.
    /// </summary>
    public DbSet<CommercialInvoiceLine> InvoiceLines => Set<CommercialInvoiceLine>();
    public DbSet<CommercialInvoiceTaxCharge> InvoiceTaxCharges => Set<CommercialInvoiceTaxCharge>();
    public DbSet<CommercialInvoicePaymentSchedule> InvoicePaymentSchedules => Set<CommercialInvoicePaymentSchedule>();
    public DbSet<CommercialPayment> Payments => Set<CommercialPayment>();
    public DbSet<PaymentAllocation> PaymentAllocations => Set<PaymentAllocation>();
    /// <summary>
    /// Quote, order, delivery and material request headers each own a Lines collection through
    /// QuoteId, OrderId, DeliveryId and RequestId respectively, configured in the matching private
    /// method.
    /// </summary>
    public DbSet<CommercialQuote> Quotes => Set<CommercialQuote>();
    public DbSet<CommercialQuoteLine> QuoteLines => Set<CommercialQuoteLine>();
    public DbSet<CommercialOrder> Orders => Set<CommercialOrder>();
    public DbSet<CommercialOrderLine> OrderLines => Set<CommercialOrderLine>();
    public DbSet<CommercialDelivery> Deliveries => Set<CommercialDelivery>();
    public DbSet<CommercialDeliveryLine> DeliveryLines => Set<CommercialDeliveryLine>();
    public DbSet<CommercialMaterialRequest> MaterialRequests => Set<CommercialMaterialRequest>();
    public DbSet<CommercialMaterialRequestLine> MaterialRequestLines => Set<CommercialMaterialRequestLine>();

    /// <summary>
    /// Tax codes, canonical e-invoices and portal users go through ConfigureTenant;
    /// CanonicalEInvoice also gets precision for its three amounts in a later call.
    /// </summary>
    public DbSet<TaxCode> TaxCodes => Set<TaxCode>();
    public DbSet<CanonicalEInvoice> EInvoices => Set<CanonicalEInvoice>();
    public DbSet<PortalUser> PortalUsers => Set<PortalUser>();

    // ---- standard masters ----
    public DbSet<LanreRen.Core.Masters.Employee> Employees => Set<LanreRen.Core.Masters.Employee>();
    /// <summary>
    /// The header masters from Employees, just above, to CrmOpportunities are mapped with
    /// ConfigureTenant. PriceListItems and BankReconciliationLines are their child rows: they are
    /// cascade-deleted with the parent and mapped without a filter.
    /// </summary>
    public DbSet<LanreRen.Core.Masters.Asset> Assets => Set<LanreRen.Core.Masters.Asset>();
    public DbSet<LanreRen.Core.Masters.Project> Projects => Set<LanreRen.Core.Masters.Project>();
    /// <summary>
    /// Account is configured in two separate calls, one for table and filter and one for its string
    /// lengths. Both calls feed the same entity builder, so neither overrides the other.
    /// </summary>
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
    /// <summary>
    /// Languages and translation entries are both tenant filtered, so each tenant reads only its
    /// own translations. Key is limited to 128 characters and Value to 512.
    /// </summary>
    public DbSet<LanreRen.Core.Localization.I18nEntry> I18nEntries => Set<LanreRen.Core.Localization.I18nEntry>();

    /// <summary>
    /// SchemaUpgradeRuns has a table and two lengths but no query filter, so its rows are read the
    /// same from every tenant.
    /// </summary>
    public DbSet<SchemaUpgradeRun> SchemaUpgradeRuns => Set<SchemaUpgradeRun>();

    // ---- chart of accounts structure / balances ----
    public DbSet<LanreRen.Core.Masters.AccountClass> AccountClasses => Set<LanreRen.Core.Masters.AccountClass>();
    /// <summary>
    /// The chart-of-accounts classes, groups, role assignments, period balances, segment
    /// definitions and dimension values all use ConfigureTenant. Only the period balances add
    /// precision, for PeriodDebit and PeriodCredit.
    /// </summary>
    public DbSet<LanreRen.Core.Masters.AccountGroup> AccountGroups => Set<LanreRen.Core.Masters.AccountGroup>();
    public DbSet<LanreRen.Core.Masters.AccountRoleAssignment> AccountRoleAssignments => Set<LanreRen.Core.Masters.AccountRoleAssignment>();
    public DbSet<LanreRen.Core.Masters.AccountPeriodBalance> AccountPeriodBalances => Set<LanreRen.Core.Masters.AccountPeriodBalance>();
    public DbSet<LanreRen.Core.Masters.CoaSegmentDefinition> CoaSegmentDefinitions => Set<LanreRen.Core.Masters.CoaSegmentDefinition>();
    public DbSet<LanreRen.Core.Masters.CoaDimensionValue> CoaDimensionValues => Set<LanreRen.Core.Masters.CoaDimensionValue>();

    // ---- HR / project / asset masters ----
    public DbSet<LanreRen.Core.Masters.HrDepartment> HrDepartments => Set<LanreRen.Core.Masters.HrDepartment>();
    /// <summary>
    /// The HR and project sets are tenant filtered. Timesheet Hours and the fourteen decimal
    /// columns of ProjectWbsNode all keep four decimal places.
    /// </summary>
    public DbSet<LanreRen.Core.Masters.HrPosition> HrPositions => Set<LanreRen.Core.Masters.HrPosition>();
    public DbSet<LanreRen.Core.Masters.LeaveType> LeaveTypes => Set<LanreRen.Core.Masters.LeaveType>();
    public DbSet<LanreRen.Core.Masters.ProjectTimesheet> ProjectTimesheets => Set<LanreRen.Core.Masters.ProjectTimesheet>();
    public DbSet<LanreRen.Core.Masters.ProjectWbsNode> ProjectWbsNodes => Set<LanreRen.Core.Masters.ProjectWbsNode>();
    /// <summary>
    /// AssetLeaseScheduleLine comes from another namespace than the other masters. Unlike most line
    /// types in this model, it goes through ConfigureTenant and so carries the tenant filter.
    /// </summary>
    public DbSet<LanreRen.Core.Assets.AssetLeaseScheduleLine> AssetLeaseScheduleLines => Set<LanreRen.Core.Assets.AssetLeaseScheduleLine>();

    // ---- inventory masters ----
    public DbSet<LanreRen.Core.Inventory.ItemCategory> ItemCategories => Set<LanreRen.Core.Inventory.ItemCategory>();
    /// <summary>
    /// Item categories, measure units and unit conversions are tenant filtered; a conversion Factor
    /// keeps four decimals.
    /// </summary>
    public DbSet<LanreRen.Core.Inventory.MeasureUnit> MeasureUnits => Set<LanreRen.Core.Inventory.MeasureUnit>();
    public DbSet<LanreRen.Core.Inventory.ProductUnitConversion> ProductUnitConversions => Set<LanreRen.Core.Inventory.ProductUnitConversion>();

    // ---- module settings / e-invoice submissions ----
    public DbSet<LanreRen.Core.Settings.CompanyModuleSetting> CompanyModuleSettings => Set<LanreRen.Core.Settings.CompanyModuleSetting>();
    /// <summary>
    /// Module settings and e-invoice submission attempts are tenant filtered through
    /// ConfigureTenant.
    /// </summary>
    public DbSet<LanreRen.Core.EInvoice.EInvoiceSubmissionAttempt> EInvoiceSubmissionAttempts => Set<LanreRen.Core.EInvoice.EInvoiceSubmissionAttempt>();

    // ---- platform support / learning ----
    public DbSet<LanreRen.Core.Platform.SupportTicket> SupportTickets => Set<LanreRen.Core.Platform.SupportTicket>();
    /// <summary>
    /// Support tickets and error reports use the standard tenant filter. Learning topics use a
    /// filter of their own that also admits rows with no tenant.
    /// </summary>
    public DbSet<LanreRen.Core.Platform.SystemErrorReport> SystemErrorReports => Set<LanreRen.Core.Platform.SystemErrorReport>();
    public DbSet<LanreRen.Core.Learning.LearningTopicRow> LearningTopics => Set<LanreRen.Core.Learning.LearningTopicRow>();

    // ---- POS ----
    public DbSet<LanreRen.Core.Pos.PosOrder> PosOrders => Set<LanreRen.Core.Pos.PosOrder>();
    /// <summary>
    /// PosOrderLines are child rows of PosOrders, joined on OrderId and deleted together with their
    /// order.
    /// </summary>
    public DbSet<LanreRen.Core.Pos.PosOrderLine> PosOrderLines => Set<LanreRen.Core.Pos.PosOrderLine>();

    // ---- finance suite (fin_*) ----
    public DbSet<LanreRen.Core.Finance.FinProduct> FinProducts => Set<LanreRen.Core.Finance.FinProduct>();
    /// <summary>
    /// Of the finance sets, thirteen go through ConfigureTenant: products, applications, contracts,
    /// ECL runs, ALM runs, collections cases, GL reconciliation lines, lending groups, shock runs,
    /// factoring invoices, op-risk loss events, migration records and collateral. The other finance
    /// types are mapped with a table name and, where they have decimals, precision only.
    /// </summary>
    public DbSet<LanreRen.Core.Finance.FinApplication> FinApplications => Set<LanreRen.Core.Finance.FinApplication>();
    public DbSet<LanreRen.Core.Finance.FinCreditDecision> FinCreditDecisions => Set<LanreRen.Core.Finance.FinCreditDecision>();
    public DbSet<LanreRen.Core.Finance.FinContract> FinContracts => Set<LanreRen.Core.Finance.FinContract>();
    public DbSet<LanreRen.Core.Finance.FinInstallment> FinInstallments => Set<LanreRen.Core.Finance.FinInstallment>();
    public DbSet<LanreRen.Core.Finance.FinDisbursement> FinDisbursements => Set<LanreRen.Core.Finance.FinDisbursement>();
    public DbSet<LanreRen.Core.Finance.FinRepayment> FinRepayments => Set<LanreRen.Core.Finance.FinRepayment>();
    public DbSet<LanreRen.Core.Finance.FinContractStage> FinContractStages => Set<LanreRen.Core.Finance.FinContractStage>();
    public DbSet<LanreRen.Core.Finance.FinEclRun> FinEclRuns => Set<LanreRen.Core.Finance.FinEclRun>();
    public DbSet<LanreRen.Core.Finance.FinEclRunLine> FinEclRunLines => Set<LanreRen.Core.Finance.FinEclRunLine>();
    public DbSet<LanreRen.Core.Finance.FinAlmRun> FinAlmRuns => Set<LanreRen.Core.Finance.FinAlmRun>();
    public DbSet<LanreRen.Core.Finance.FinAlmGapLine> FinAlmGapLines => Set<LanreRen.Core.Finance.FinAlmGapLine>();
    public DbSet<LanreRen.Core.Finance.FinAlmFtpLine> FinAlmFtpLines => Set<LanreRen.Core.Finance.FinAlmFtpLine>();
    public DbSet<LanreRen.Core.Finance.FinContractAccountSnapshot> FinContractAccountSnapshots => Set<LanreRen.Core.Finance.FinContractAccountSnapshot>();
    public DbSet<LanreRen.Core.Finance.FinApiIdempotencyRecord> FinApiIdempotencyRecords => Set<LanreRen.Core.Finance.FinApiIdempotencyRecord>();
    public DbSet<LanreRen.Core.Finance.FinCollectionsCase> FinCollectionsCases => Set<LanreRen.Core.Finance.FinCollectionsCase>();
    public DbSet<LanreRen.Core.Finance.FinContractEvent> FinContractEvents => Set<LanreRen.Core.Finance.FinContractEvent>();
    public DbSet<LanreRen.Core.Finance.FinGlReconLine> FinGlReconLines => Set<LanreRen.Core.Finance.FinGlReconLine>();
    public DbSet<LanreRen.Core.Finance.FinLendingGroup> FinLendingGroups => Set<LanreRen.Core.Finance.FinLendingGroup>();
    public DbSet<LanreRen.Core.Finance.FinLendingGroupMember> FinLendingGroupMembers => Set<LanreRen.Core.Finance.FinLendingGroupMember>();
    public DbSet<LanreRen.Core.Finance.FinLeaseScheduleLine> FinLeaseScheduleLines => Set<LanreRen.Core.Finance.FinLeaseScheduleLine>();
    public DbSet<LanreRen.Core.Finance.FinAlmShockRun> FinAlmShockRuns => Set<LanreRen.Core.Finance.FinAlmShockRun>();
    public DbSet<LanreRen.Core.Finance.FinFactoringInvoice> FinFactoringInvoices => Set<LanreRen.Core.Finance.FinFactoringInvoice>();
    public DbSet<LanreRen.Core.Finance.FinOpRiskLossEvent> FinOpRiskLossEvents => Set<LanreRen.Core.Finance.FinOpRiskLossEvent>();
    public DbSet<LanreRen.Core.Finance.FinMigrationRecord> FinMigrationRecords => Set<LanreRen.Core.Finance.FinMigrationRecord>();
    public DbSet<LanreRen.Core.Finance.FinCollateral> FinCollaterals => Set<LanreRen.Core.Finance.FinCollateral>();

    // ---- automotive ----
    public DbSet<LanreRen.Core.Automotive.AutomotiveVehicle> AutomotiveVehicles => Set<LanreRen.Core.Automotive.AutomotiveVehicle>();
    /// <summary>
    /// Automotive installment contracts and rental contracts each own child rows through a
    /// ContractId column in separate tables, cascade-deleted with the contract. Vehicles, trips,
    /// events and reservations are tenant filtered.
    /// </summary>
    public DbSet<LanreRen.Core.Automotive.AutomotiveInstallmentContract> AutomotiveInstallmentContracts => Set<LanreRen.Core.Automotive.AutomotiveInstallmentContract>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveInstallmentLine> AutomotiveInstallmentLines => Set<LanreRen.Core.Automotive.AutomotiveInstallmentLine>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveRentalContract> AutomotiveRentalContracts => Set<LanreRen.Core.Automotive.AutomotiveRentalContract>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveRentalCharge> AutomotiveRentalCharges => Set<LanreRen.Core.Automotive.AutomotiveRentalCharge>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveTruckTrip> AutomotiveTruckTrips => Set<LanreRen.Core.Automotive.AutomotiveTruckTrip>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveVehicleEvent> AutomotiveVehicleEvents => Set<LanreRen.Core.Automotive.AutomotiveVehicleEvent>();
    public DbSet<LanreRen.Core.Automotive.AutomotiveVehicleReservation> AutomotiveVehicleReservations => Set<LanreRen.Core.Automotive.AutomotiveVehicleReservation>();

    // ---- bakery ----
    public DbSet<LanreRen.Core.Bakery.BakeryRecipe> BakeryRecipes => Set<LanreRen.Core.Bakery.BakeryRecipe>();
    /// <summary>
    /// Bakery recipes, production orders, routes and dispatch runs own line types: recipe lines,
    /// material lines, route stops and dispatch lines. These line types have no DbSet here and are
    /// mapped only inside OnModelCreating.
    /// </summary>
    public DbSet<LanreRen.Core.Bakery.BakeryProductionOrder> BakeryProductionOrders => Set<LanreRen.Core.Bakery.BakeryProductionOrder>();
    public DbSet<LanreRen.Core.Bakery.BakeryShift> BakeryShifts => Set<LanreRen.Core.Bakery.BakeryShift>();
    public DbSet<LanreRen.Core.Bakery.BakeryWasteEntry> BakeryWasteEntries => Set<LanreRen.Core.Bakery.BakeryWasteEntry>();
    public DbSet<LanreRen.Core.Bakery.BakeryQualityCheck> BakeryQualityChecks => Set<LanreRen.Core.Bakery.BakeryQualityCheck>();
    public DbSet<LanreRen.Core.Bakery.BakeryRoute> BakeryRoutes => Set<LanreRen.Core.Bakery.BakeryRoute>();
    public DbSet<LanreRen.Core.Bakery.BakeryVehicle> BakeryVehicles => Set<LanreRen.Core.Bakery.BakeryVehicle>();
    public DbSet<LanreRen.Core.Bakery.BakeryDispatchRun> BakeryDispatchRuns => Set<LanreRen.Core.Bakery.BakeryDispatchRun>();

    // ---- health ----
    public DbSet<LanreRen.Core.Health.Patient> Patients => Set<LanreRen.Core.Health.Patient>();
    /// <summary>
    /// Health patients, allergies, practitioners, services, appointments, encounters,
    /// prescriptions, lab orders and drug interactions are tenant filtered. Encounter lines,
    /// prescription lines and lab results have no DbSet and are mapped as cascade-deleted children.
    /// </summary>
    public DbSet<LanreRen.Core.Health.PatientAllergy> PatientAllergies => Set<LanreRen.Core.Health.PatientAllergy>();
    public DbSet<LanreRen.Core.Health.HealthPractitioner> HealthPractitioners => Set<LanreRen.Core.Health.HealthPractitioner>();
    public DbSet<LanreRen.Core.Health.ClinicService> ClinicServices => Set<LanreRen.Core.Health.ClinicService>();
    public DbSet<LanreRen.Core.Health.HealthAppointment> HealthAppointments => Set<LanreRen.Core.Health.HealthAppointment>();
    public DbSet<LanreRen.Core.Health.HealthEncounter> HealthEncounters => Set<LanreRen.Core.Health.HealthEncounter>();
    public DbSet<LanreRen.Core.Health.HealthEncounterLine> HealthEncounterLines => Set<LanreRen.Core.Health.HealthEncounterLine>();
    public DbSet<LanreRen.Core.Health.HealthPrescription> HealthPrescriptions => Set<LanreRen.Core.Health.HealthPrescription>();
    public DbSet<LanreRen.Core.Health.HealthLabOrder> HealthLabOrders => Set<LanreRen.Core.Health.HealthLabOrder>();
    public DbSet<LanreRen.Core.Health.DrugInteraction> DrugInteractions => Set<LanreRen.Core.Health.DrugInteraction>();

    // ---- hospitality ----
    public DbSet<LanreRen.Core.Hospitality.HotelProperty> HotelProperties => Set<LanreRen.Core.Hospitality.HotelProperty>();
    /// <summary>
    /// Hotel properties, room types, rooms, rate plans, guests and reservations are tenant
    /// filtered; HotelRatePlanPrices is mapped with a table and precision only.
    /// </summary>
    public DbSet<LanreRen.Core.Hospitality.HotelRoomType> HotelRoomTypes => Set<LanreRen.Core.Hospitality.HotelRoomType>();
    public DbSet<LanreRen.Core.Hospitality.HotelRoom> HotelRooms => Set<LanreRen.Core.Hospitality.HotelRoom>();
    public DbSet<LanreRen.Core.Hospitality.HotelRatePlan> HotelRatePlans => Set<LanreRen.Core.Hospitality.HotelRatePlan>();
    public DbSet<LanreRen.Core.Hospitality.HotelRatePlanPrice> HotelRatePlanPrices => Set<LanreRen.Core.Hospitality.HotelRatePlanPrice>();
    public DbSet<LanreRen.Core.Hospitality.HotelGuest> HotelGuests => Set<LanreRen.Core.Hospitality.HotelGuest>();
    public DbSet<LanreRen.Core.Hospitality.HotelReservation> HotelReservations => Set<LanreRen.Core.Hospitality.HotelReservation>();

    /// <summary>
    /// EF Core runs this when it first builds the model for this context type and by default reuses
    /// the result, so nothing here may depend on the current tenant; the filters instead close over
    /// _tenant and read it per query. Several types are configured in two calls: ConfigureTenant
    /// for table and filter, then another Entity&lt;T&gt; for column facets. EF merges both into
    /// one builder, so their order does not matter as long as only one of them declares a query
    /// filter, because a later HasQueryFilter replaces an earlier one.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // ---- identity / tenancy / security ----
        modelBuilder.Entity<Tenant>(e =>
        {
            // Tenant has no query filter. Code is unique across the whole table, so saving a
            // second tenant with an existing code fails at SaveChanges with a DbUpdateException.
            e.ToTable("tenants");
            // HasMaxLength shapes the generated column type only; EF Core does not check lengths
            // before saving, and SQLite does not enforce them, so on that provider longer strings
            // are stored as they are.
            e.Property(x => x.Code).HasMaxLength(64);
            e.HasIndex(x => x.Code).IsUnique();
        });

        // Each private Configure method sets the table, lengths, indexes and the same tenant
        // filter for one type; ConfigureCompany shows how that filter evaluates.
        modelBuilder.Entity<Company>(ConfigureCompany);

        modelBuilder.Entity<Branch>(ConfigureBranch);

        modelBuilder.Entity<UserAccount>(ConfigureUser);

        modelBuilder.Entity<Role>(ConfigureRole);

        // DocumentDefinition gets column lengths only, with no index and no filter, so the same
        // definitions are read from every tenant.
        modelBuilder.Entity<DocumentDefinition>(e =>
        {
            e.ToTable("document_definitions");
            e.Property(x => x.Code).HasMaxLength(64);
            e.Property(x => x.NameAr).HasMaxLength(191);
            e.Property(x => x.Category).HasMaxLength(32);
            e.Property(x => x.Source).HasMaxLength(32);
        });

        // DocumentTemplate through FieldPolicy follow the private-method pattern. Among them,
        // navigation pins, package entitlements and field policies have unique indexes, and user
        // roles have a composite key.
        modelBuilder.Entity<DocumentTemplate>(ConfigureDocumentTemplate);

        modelBuilder.Entity<ShellSettings>(ConfigureShellSettings);

        modelBuilder.Entity<NavigationPin>(ConfigureNavigationPin);

        modelBuilder.Entity<LanreRen.Core.Packages.PackageEntitlement>(ConfigurePackageEntitlement);

        modelBuilder.Entity<FileAttachment>(ConfigureFileAttachment);

        modelBuilder.Entity<UserRole>(ConfigureUserRole);

        modelBuilder.Entity<PermissionGrant>(ConfigurePermissionGrant);

        modelBuilder.Entity<FieldPolicy>(ConfigureFieldPolicy);

        // ---- DocType Engine ----
        modelBuilder.Entity<DocTypeDefinition>(e =>
        {
            // DocTypeDefinition has no tenant filter, and its unique index covers Name plus
            // Version across all rows. One name may have many versions, but a pair already present
            // is rejected: with versions 1 and 2 stored, a new version 2 fails at SaveChanges
            // while version 3 is accepted.
            e.ToTable("doctype_definitions");
            e.Property(x => x.Name).HasMaxLength(100);
            e.HasIndex(x => new { x.Name, x.Version }).IsUnique();
            // States is stored as one JSON text column written with default System.Text.Json
            // options. For example, a list of Draft and Posted becomes ["Draft","Posted"]. On
            // read, the JSON text null yields an empty list rather than a null property.
            e.Property(x => x.States).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<string>>(v, (JsonSerializerOptions?)null) ?? new());
            // Transitions uses the same scheme with StateTransition objects. Default options write
            // property names as declared and match them case-sensitively on read, so renaming a
            // StateTransition property leaves that value at its default when older rows are
            // loaded.
            e.Property(x => x.Transitions).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<StateTransition>>(v, (JsonSerializerOptions?)null) ?? new());
        });

        modelBuilder.Entity<BusinessDocument>(ConfigureBusinessDocument);

        modelBuilder.Entity<DocumentNumberSequence>(ConfigureNumberSequence);

        modelBuilder.Entity<AuditEntry>(ConfigureAuditEntry);

        modelBuilder.Entity<OutboxMessage>(ConfigureOutboxMessage);

        // ConfigureJournalEntry links each entry to its lines through JournalEntryId and applies
        // the tenant filter to entries.
        modelBuilder.Entity<LanreRen.Accounting.JournalEntry>(ConfigureJournalEntry);

        modelBuilder.Entity<LanreRen.Accounting.JournalLine>(e =>
        {
            // Debit and Credit keep 18 digits, 4 of them after the point, so the largest magnitude
            // is 99999999999999.9999. A value such as 10.12345 is stored with four decimals, and
            // the provider rounds or cuts the fifth.
            e.ToTable("journal_lines");
            e.Property(x => x.Debit).HasPrecision(18, 4);
            e.Property(x => x.Credit).HasPrecision(18, 4);
        });

        // From here on most types follow one pattern: ConfigureTenant maps the table and the
        // shared tenant filter, and a following Entity<T> call on the same type adds precision,
        // lengths or relationships.
        ConfigureTenant<LanreRen.Core.Crm.Party>(modelBuilder, "parties");
        modelBuilder.Entity<LanreRen.Core.Crm.Party>(e => e.Property(x => x.CreditLimit).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Crm.PartyAddress>(modelBuilder, "party_addresses");
        ConfigureTenant<LanreRen.Core.Crm.PartyContactPerson>(modelBuilder, "party_contacts");

        ConfigureTenant<LanreRen.Core.Inventory.Product>(modelBuilder, "products");
        ConfigureTenant<LanreRen.Core.Inventory.Warehouse>(modelBuilder, "warehouses");
        ConfigureTenant<LanreRen.Core.Inventory.StockLedgerEntry>(modelBuilder, "stock_ledger");
        ConfigureTenant<LanreRen.Core.Inventory.StockEntry>(modelBuilder, "stock_entries");
        // Deleting a StockEntry deletes its lines too, both for lines tracked by the context and
        // through the foreign key created in the schema. Lines point back to their entry only
        // through StockEntryId.
        modelBuilder.Entity<LanreRen.Core.Inventory.StockEntry>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.StockEntryId)
                .OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Number).HasMaxLength(64);
        });
        modelBuilder.Entity<LanreRen.Core.Inventory.StockEntryLine>(e =>
        {
            // Line types like this one are mapped with a table and column facets only; the tenant
            // filter sits on the parent StockEntry.
            e.ToTable("stock_entry_lines");
            // Lines get their ids in code; a line with an id added to a tracked entry is new.
            e.Property(x => x.Id).ValueGeneratedNever();
            // Quantity keeps four decimals, for example 2.5 is stored as 2.5000.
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
        // A price list owns its items through PriceListId with cascade delete, so removing a list
        // removes its item rows as well.
        modelBuilder.Entity<LanreRen.Core.Masters.PriceList>(e =>
        {
            e.HasMany(x => x.Items).WithOne().HasForeignKey(x => x.PriceListId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Code).HasMaxLength(32);
            e.Property(x => x.Name).HasMaxLength(160);
        });
        modelBuilder.Entity<LanreRen.Core.Masters.PriceListItem>(e =>
        {
            e.ToTable("price_list_items");
            // The key is declared explicitly. Because ids are not generated, each item needs a
            // distinct id before it is added, and tracking two items with the same id in one
            // context throws.
            e.HasKey(x => x.Id);
            // Items get their ids in code; an item with an id added to a tracked list is new.
            e.Property(x => x.Id).ValueGeneratedNever();
            e.Property(x => x.Rate).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Masters.PaymentTerm>(modelBuilder, "payment_terms");
        ConfigureTenant<LanreRen.Core.Masters.CostCenter>(modelBuilder, "cost_centers");
        ConfigureTenant<LanreRen.Core.Masters.SalesTerritory>(modelBuilder, "sales_territories");
        ConfigureTenant<LanreRen.Core.Masters.CashBook>(modelBuilder, "cash_books");
        // The cash book's opening balance keeps four decimals; the rest of CashBook is mapped by
        // the ConfigureTenant call just above.
        modelBuilder.Entity<LanreRen.Core.Masters.CashBook>(e => e.Property(x => x.OpeningBalance).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Masters.FiscalPeriod>(modelBuilder, "fiscal_periods");
        ConfigureTenant<LanreRen.Core.Masters.BankReconciliation>(modelBuilder, "bank_reconciliations");
        // A reconciliation owns its lines through ReconciliationId and deletes them with it.
        // StatementBalance keeps four decimals, and Number is capped at 64 characters.
        modelBuilder.Entity<LanreRen.Core.Masters.BankReconciliation>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.ReconciliationId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Number).HasMaxLength(64);
            e.Property(x => x.StatementBalance).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Masters.BankReconciliationLine>(e =>
        {
            // Reconciliation lines have no filter of their own; Memo is capped at 255 characters
            // and Status at 16.
            e.ToTable("bank_reconciliation_lines");
            e.Property(x => x.Amount).HasPrecision(18, 4);
            e.Property(x => x.Memo).HasMaxLength(255);
            e.Property(x => x.Status).HasMaxLength(16);
        });
        // Leads and opportunities share the same lengths: Number 64, Title 191 and State 16
        // characters.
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
            // ExpectedAmount is the only decimal on opportunities and keeps four places.
            e.Property(x => x.ExpectedAmount).HasPrecision(18, 4);
        });

        // ---- languages & translations ----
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
            // Locale is capped at 16, Key at 128 and Value at 512 characters. A translation longer
            // than 512 exceeds the column on providers that enforce lengths.
            e.Property(x => x.Locale).HasMaxLength(16);
            e.Property(x => x.Key).HasMaxLength(128);
            e.Property(x => x.Value).HasMaxLength(512);
        });

        // PaymentTerm was already mapped by ConfigureTenant earlier; this second call only adds
        // lengths to the same builder.
        modelBuilder.Entity<LanreRen.Core.Masters.PaymentTerm>(e =>
        {
            e.Property(x => x.Code).HasMaxLength(32);
            e.Property(x => x.Name).HasMaxLength(160);
        });
        // Account also gets its table and filter from the earlier ConfigureTenant call; these
        // lengths are merged into that configuration.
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
        // Product likewise gets precision and lengths added to the type already mapped through
        // ConfigureTenant.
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

        // Invoice lines are children of CommercialInvoice through InvoiceId. Their seven decimal
        // columns keep four places, and no tenant filter is declared for them.
        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialInvoiceLine>(e =>
        {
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

        // Tax charges, and the payment schedules below, also hang off the invoice through
        // InvoiceId; one invoice can hold several of each.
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

        // Allocations belong to a payment through PaymentId, as set in ConfigurePayment.
        modelBuilder.Entity<LanreRen.Core.Commercial.PaymentAllocation>(e =>
        {
            e.ToTable("payment_allocations");
            e.Property(x => x.Amount).HasPrecision(18, 4);
        });

        modelBuilder.Entity<LanreRen.Core.Commercial.CommercialQuote>(ConfigureQuote);

        // Quote, order and delivery lines share the same five decimal columns, each with four
        // places.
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

        // Material request lines differ from the other line types: they have EstimatedRate instead
        // of UnitPrice, and no tax columns.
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

        // SchemaUpgradeRun is not tenant filtered; ProgramSchema is capped at 64 characters and
        // Provider at 32.
        modelBuilder.Entity<SchemaUpgradeRun>(e =>
        {
            e.ToTable("schema_upgrades");
            e.Property(x => x.ProgramSchema).HasMaxLength(64);
            e.Property(x => x.Provider).HasMaxLength(32);
        });

        // CanonicalEInvoice already has its table and filter from ConfigureTenant above; this call
        // adds precision for Subtotal, Tax and Total.
        modelBuilder.Entity<CanonicalEInvoice>(e =>
        {
            e.Property(x => x.Subtotal).HasPrecision(18, 4);
            e.Property(x => x.Tax).HasPrecision(18, 4);
            e.Property(x => x.Total).HasPrecision(18, 4);
        });

        // ---- chart of accounts structure / balances ----
        ConfigureTenant<LanreRen.Core.Masters.AccountClass>(modelBuilder, "account_classes");
        ConfigureTenant<LanreRen.Core.Masters.AccountGroup>(modelBuilder, "account_groups");
        ConfigureTenant<LanreRen.Core.Masters.AccountRoleAssignment>(modelBuilder, "account_role_assignments");
        ConfigureTenant<LanreRen.Core.Masters.AccountPeriodBalance>(modelBuilder, "account_period_balances");
        // Period debit and credit totals keep four decimals each.
        modelBuilder.Entity<LanreRen.Core.Masters.AccountPeriodBalance>(e =>
        {
            e.Property(x => x.PeriodDebit).HasPrecision(18, 4);
            e.Property(x => x.PeriodCredit).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Masters.CoaSegmentDefinition>(modelBuilder, "coa_segment_definitions");
        ConfigureTenant<LanreRen.Core.Masters.CoaDimensionValue>(modelBuilder, "coa_dimension_values");

        // ---- HR / project / asset masters ----
        ConfigureTenant<LanreRen.Core.Masters.HrDepartment>(modelBuilder, "hr_departments");
        ConfigureTenant<LanreRen.Core.Masters.HrPosition>(modelBuilder, "hr_positions");
        ConfigureTenant<LanreRen.Core.Masters.LeaveType>(modelBuilder, "leave_types");
        ConfigureTenant<LanreRen.Core.Masters.ProjectTimesheet>(modelBuilder, "project_timesheets");
        modelBuilder.Entity<LanreRen.Core.Masters.ProjectTimesheet>(e => e.Property(x => x.Hours).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Masters.ProjectWbsNode>(modelBuilder, "project_wbs_nodes");
        // All fourteen WBS quantities, rates, costs, hours and percentages share precision (18,
        // 4), so a ProgressPercent such as 33.3333 keeps exactly four places.
        modelBuilder.Entity<LanreRen.Core.Masters.ProjectWbsNode>(e =>
        {
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitRate).HasPrecision(18, 4);
            e.Property(x => x.CostRate).HasPrecision(18, 4);
            e.Property(x => x.MeasuredQty).HasPrecision(18, 4);
            e.Property(x => x.PurchasedQty).HasPrecision(18, 4);
            e.Property(x => x.BilledQty).HasPrecision(18, 4);
            e.Property(x => x.PlannedCost).HasPrecision(18, 4);
            e.Property(x => x.BudgetCost).HasPrecision(18, 4);
            e.Property(x => x.CommittedCost).HasPrecision(18, 4);
            e.Property(x => x.ActualCost).HasPrecision(18, 4);
            e.Property(x => x.PlannedHours).HasPrecision(18, 4);
            e.Property(x => x.ActualHours).HasPrecision(18, 4);
            e.Property(x => x.ProgressPercent).HasPrecision(18, 4);
            e.Property(x => x.OverrunTolerancePercent).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Assets.AssetLeaseScheduleLine>(modelBuilder, "asset_lease_schedule_lines");
        modelBuilder.Entity<LanreRen.Core.Assets.AssetLeaseScheduleLine>(e =>
        {
            e.Property(x => x.Payment).HasPrecision(18, 4);
            e.Property(x => x.Interest).HasPrecision(18, 4);
            e.Property(x => x.Principal).HasPrecision(18, 4);
            e.Property(x => x.ClosingLiability).HasPrecision(18, 4);
        });

        // ---- inventory masters ----
        ConfigureTenant<LanreRen.Core.Inventory.ItemCategory>(modelBuilder, "item_categories");
        ConfigureTenant<LanreRen.Core.Inventory.MeasureUnit>(modelBuilder, "measure_units");
        ConfigureTenant<LanreRen.Core.Inventory.ProductUnitConversion>(modelBuilder, "product_unit_conversions");
        // Factor keeps four decimals, so a conversion of 12 is stored as 12.0000, and a third can
        // only be held as 0.3333.
        modelBuilder.Entity<LanreRen.Core.Inventory.ProductUnitConversion>(e => e.Property(x => x.Factor).HasPrecision(18, 4));

        // ---- module settings / e-invoice submissions ----
        ConfigureTenant<LanreRen.Core.Settings.CompanyModuleSetting>(modelBuilder, "company_module_settings");
        ConfigureTenant<LanreRen.Core.EInvoice.EInvoiceSubmissionAttempt>(modelBuilder, "e_invoice_submission_attempts");

        // ---- platform support / learning ----
        ConfigureTenant<LanreRen.Core.Platform.SupportTicket>(modelBuilder, "support_tickets");
        ConfigureTenant<LanreRen.Core.Platform.SystemErrorReport>(modelBuilder, "system_error_reports");
        // Learning topics with a null TenantId are the global catalog rows; they stay visible to
        // every tenant next to that tenant's own rows.
        modelBuilder.Entity<LanreRen.Core.Learning.LearningTopicRow>(e =>
        {
            e.ToTable("learning_topics");
            // With TenantId A and no bypass, a row of tenant A passes the last test, and a row
            // with a null TenantId passes the third. A row of tenant B fails all four tests. This
            // type does not use ConfigureTenant, whose filter would hide the null rows.
            e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null
                || x.TenantId == null || x.TenantId == _tenant.TenantId);
        });

        // ---- POS ----
        ConfigureTenant<LanreRen.Core.Pos.PosOrder>(modelBuilder, "pos_orders");
        // A POS order owns its lines through OrderId and deletes them with it; its four totals
        // keep four decimals.
        modelBuilder.Entity<LanreRen.Core.Pos.PosOrder>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.OrderId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Subtotal).HasPrecision(18, 4);
            e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
            e.Property(x => x.Total).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Pos.PosOrderLine>(e =>
        {
            e.ToTable("pos_order_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.DiscountPercent).HasPrecision(18, 4);
            e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
            e.Property(x => x.LineAmount).HasPrecision(18, 4);
            e.Property(x => x.TaxRate).HasPrecision(18, 4);
            e.Property(x => x.TaxAmount).HasPrecision(18, 4);
        });

        // ---- finance suite (fin_*) ----
        ConfigureTenant<LanreRen.Core.Finance.FinProduct>(modelBuilder, "fin_products");
        // Rates and percentages on finance products are stored with four decimals, for example
        // 12.5 as 12.5000.
        modelBuilder.Entity<LanreRen.Core.Finance.FinProduct>(e =>
        {
            e.Property(x => x.AnnualRatePercent).HasPrecision(18, 4);
            e.Property(x => x.MaxPrincipal).HasPrecision(18, 4);
            e.Property(x => x.BalloonPercentAtEnd).HasPrecision(18, 4);
            e.Property(x => x.EclRateStage1Percent).HasPrecision(18, 4);
            e.Property(x => x.EclRateStage2Percent).HasPrecision(18, 4);
            e.Property(x => x.EclRateStage3Percent).HasPrecision(18, 4);
            e.Property(x => x.EarlySettlementPenaltyPercent).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinApplication>(modelBuilder, "fin_applications");
        modelBuilder.Entity<LanreRen.Core.Finance.FinApplication>(e => e.Property(x => x.RequestedPrincipal).HasPrecision(18, 4));
        // Credit decisions, and the installments, disbursements, repayments and contract stages
        // below, are mapped with a table and precision only, without ConfigureTenant.
        modelBuilder.Entity<LanreRen.Core.Finance.FinCreditDecision>(e =>
        {
            e.ToTable("fin_credit_decisions");
            e.Property(x => x.ApprovedLimit).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinContract>(modelBuilder, "fin_contracts");
        modelBuilder.Entity<LanreRen.Core.Finance.FinContract>(e =>
        {
            e.Property(x => x.Principal).HasPrecision(18, 4);
            e.Property(x => x.OutstandingPrincipal).HasPrecision(18, 4);
            e.Property(x => x.AnnualRatePercent).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinInstallment>(e =>
        {
            e.ToTable("fin_installments");
            e.Property(x => x.PrincipalDue).HasPrecision(18, 4);
            e.Property(x => x.InterestDue).HasPrecision(18, 4);
            e.Property(x => x.FeeDue).HasPrecision(18, 4);
            e.Property(x => x.PrincipalPaid).HasPrecision(18, 4);
            e.Property(x => x.InterestPaid).HasPrecision(18, 4);
            e.Property(x => x.FeePaid).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinDisbursement>(e =>
        {
            e.ToTable("fin_disbursements");
            e.Property(x => x.Amount).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinRepayment>(e =>
        {
            e.ToTable("fin_repayments");
            e.Property(x => x.Amount).HasPrecision(18, 4);
            e.Property(x => x.AllocatedPrincipal).HasPrecision(18, 4);
            e.Property(x => x.AllocatedInterest).HasPrecision(18, 4);
            e.Property(x => x.AllocatedFee).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinContractStage>(e =>
        {
            e.ToTable("fin_contract_stages");
            e.Property(x => x.EclAllowance).HasPrecision(18, 4);
        });
        // ECL runs and ALM runs carry the tenant filter; their run lines, gap lines and FTP lines
        // are mapped with table and precision only.
        ConfigureTenant<LanreRen.Core.Finance.FinEclRun>(modelBuilder, "fin_ecl_runs");
        modelBuilder.Entity<LanreRen.Core.Finance.FinEclRunLine>(e =>
        {
            e.ToTable("fin_ecl_run_lines");
            e.Property(x => x.ProvisionAmount).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinAlmRun>(modelBuilder, "fin_alm_runs");
        modelBuilder.Entity<LanreRen.Core.Finance.FinAlmGapLine>(e =>
        {
            e.ToTable("fin_alm_gap_lines");
            e.Property(x => x.Assets).HasPrecision(18, 4);
            e.Property(x => x.Liabilities).HasPrecision(18, 4);
            e.Property(x => x.Gap).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinAlmFtpLine>(e =>
        {
            e.ToTable("fin_alm_ftp_lines");
            e.Property(x => x.BaseFtpRatePercent).HasPrecision(18, 4);
            e.Property(x => x.SpreadPercent).HasPrecision(18, 4);
            e.Property(x => x.TransferPrice).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Finance.FinContractAccountSnapshot>(e =>
        {
            e.ToTable("fin_contract_account_snapshots");
            e.Property(x => x.OutstandingPrincipal).HasPrecision(18, 4);
        });
        // Idempotency records, contract events and lending group members get only a table name;
        // every other setting comes from EF conventions.
        modelBuilder.Entity<LanreRen.Core.Finance.FinApiIdempotencyRecord>(e => e.ToTable("fin_api_idempotency"));
        ConfigureTenant<LanreRen.Core.Finance.FinCollectionsCase>(modelBuilder, "fin_collections_cases");
        modelBuilder.Entity<LanreRen.Core.Finance.FinContractEvent>(e => e.ToTable("fin_contract_events"));
        // GL reconciliation lines are tenant filtered, unlike most finance line types, and their
        // three amounts keep four decimals.
        ConfigureTenant<LanreRen.Core.Finance.FinGlReconLine>(modelBuilder, "fin_gl_recon_lines");
        modelBuilder.Entity<LanreRen.Core.Finance.FinGlReconLine>(e =>
        {
            e.Property(x => x.SubledgerOutstanding).HasPrecision(18, 4);
            e.Property(x => x.GlReceivableBalance).HasPrecision(18, 4);
            e.Property(x => x.Difference).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinLendingGroup>(modelBuilder, "fin_lending_groups");
        modelBuilder.Entity<LanreRen.Core.Finance.FinLendingGroupMember>(e => e.ToTable("fin_lending_group_members"));
        modelBuilder.Entity<LanreRen.Core.Finance.FinLeaseScheduleLine>(e =>
        {
            e.ToTable("fin_lease_schedule_lines");
            e.Property(x => x.LeasePayment).HasPrecision(18, 4);
            e.Property(x => x.Interest).HasPrecision(18, 4);
            e.Property(x => x.Principal).HasPrecision(18, 4);
            e.Property(x => x.LiabilityBalance).HasPrecision(18, 4);
            e.Property(x => x.RouDepreciation).HasPrecision(18, 4);
            e.Property(x => x.RouNetBookValue).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinAlmShockRun>(modelBuilder, "fin_alm_shock_runs");
        modelBuilder.Entity<LanreRen.Core.Finance.FinAlmShockRun>(e =>
        {
            // RateShockBps is a decimal with four places, so fractional values such as 12.5 are
            // kept as they are.
            e.Property(x => x.RateShockBps).HasPrecision(18, 4);
            e.Property(x => x.StressedGapTotal).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinFactoringInvoice>(modelBuilder, "fin_factoring_invoices");
        modelBuilder.Entity<LanreRen.Core.Finance.FinFactoringInvoice>(e =>
        {
            e.Property(x => x.FaceAmount).HasPrecision(18, 4);
            e.Property(x => x.AdvanceRatePercent).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinOpRiskLossEvent>(modelBuilder, "fin_op_risk_loss_events");
        modelBuilder.Entity<LanreRen.Core.Finance.FinOpRiskLossEvent>(e =>
        {
            e.Property(x => x.GrossLoss).HasPrecision(18, 4);
            e.Property(x => x.NetLoss).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinMigrationRecord>(modelBuilder, "fin_migration_records");
        modelBuilder.Entity<LanreRen.Core.Finance.FinMigrationRecord>(e =>
        {
            e.Property(x => x.LegacyOutstanding).HasPrecision(18, 4);
            e.Property(x => x.ImportedOutstanding).HasPrecision(18, 4);
            e.Property(x => x.Difference).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Finance.FinCollateral>(modelBuilder, "fin_collaterals");
        modelBuilder.Entity<LanreRen.Core.Finance.FinCollateral>(e =>
        {
            e.Property(x => x.AppraisedValue).HasPrecision(18, 4);
            e.Property(x => x.LtvCapPercent).HasPrecision(18, 4);
        });

        // ---- automotive ----
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveVehicle>(modelBuilder, "automotive_vehicles");
        // Vehicle purchase, landed costs and list price all keep four decimals.
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveVehicle>(e =>
        {
            e.Property(x => x.PurchaseCost).HasPrecision(18, 4);
            e.Property(x => x.LandedTransportCost).HasPrecision(18, 4);
            e.Property(x => x.LandedCustomsCost).HasPrecision(18, 4);
            e.Property(x => x.LandedReconCost).HasPrecision(18, 4);
            e.Property(x => x.ListPrice).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveInstallmentContract>(modelBuilder, "automotive_installment_contracts");
        // Installment lines are joined on ContractId and cascade-deleted together with the
        // contract.
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveInstallmentContract>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.ContractId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.TradeInAppraisedValue).HasPrecision(18, 4);
            e.Property(x => x.CommissionRatePercent).HasPrecision(18, 4);
            e.Property(x => x.VehiclePrice).HasPrecision(18, 4);
            e.Property(x => x.DownPayment).HasPrecision(18, 4);
            e.Property(x => x.FinancedAmount).HasPrecision(18, 4);
            e.Property(x => x.AnnualInterestRate).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveInstallmentLine>(e =>
        {
            e.ToTable("automotive_installment_lines");
            e.Property(x => x.Principal).HasPrecision(18, 4);
            e.Property(x => x.Interest).HasPrecision(18, 4);
            e.Property(x => x.TotalDue).HasPrecision(18, 4);
            e.Property(x => x.PaidAmount).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveRentalContract>(modelBuilder, "automotive_rental_contracts");
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveRentalContract>(e =>
        {
            // Rental charges also use a column named ContractId, in their own table, and are
            // deleted together with the rental contract.
            e.HasMany(x => x.Charges).WithOne().HasForeignKey(x => x.ContractId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.DailyRate).HasPrecision(18, 4);
            e.Property(x => x.WeeklyRate).HasPrecision(18, 4);
            e.Property(x => x.ExtraKmRate).HasPrecision(18, 4);
            e.Property(x => x.DepositAmount).HasPrecision(18, 4);
            e.Property(x => x.DepositHeld).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveRentalCharge>(e =>
        {
            e.ToTable("automotive_rental_charges");
            e.Property(x => x.Amount).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveTruckTrip>(modelBuilder, "automotive_truck_trips");
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveTruckTrip>(e =>
        {
            e.Property(x => x.LoadWeightTon).HasPrecision(18, 4);
            e.Property(x => x.FreightRevenue).HasPrecision(18, 4);
            e.Property(x => x.FuelCost).HasPrecision(18, 4);
            e.Property(x => x.TollCost).HasPrecision(18, 4);
            e.Property(x => x.DriverAllowance).HasPrecision(18, 4);
            e.Property(x => x.OtherCost).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveVehicleEvent>(modelBuilder, "automotive_vehicle_events");
        ConfigureTenant<LanreRen.Core.Automotive.AutomotiveVehicleReservation>(modelBuilder, "automotive_vehicle_reservations");
        modelBuilder.Entity<LanreRen.Core.Automotive.AutomotiveVehicleReservation>(e =>
        {
            e.Property(x => x.AgreedPrice).HasPrecision(18, 4);
            e.Property(x => x.DepositAmount).HasPrecision(18, 4);
        });

        // ---- bakery ----
        ConfigureTenant<LanreRen.Core.Bakery.BakeryRecipe>(modelBuilder, "bakery_recipes");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryRecipe>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.RecipeId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.BatchSize).HasPrecision(18, 4);
            e.Property(x => x.YieldPercent).HasPrecision(18, 4);
            e.Property(x => x.ExpectedWastePercent).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryRecipeLine>(e =>
        {
            e.ToTable("bakery_recipe_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.ExpectedLossPercent).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Bakery.BakeryProductionOrder>(modelBuilder, "bakery_production_orders");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryProductionOrder>(e =>
        {
            e.HasMany(x => x.MaterialLines).WithOne().HasForeignKey(x => x.ProductionOrderId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.PlannedQuantity).HasPrecision(18, 4);
            e.Property(x => x.ActualQuantity).HasPrecision(18, 4);
            e.Property(x => x.ExpectedWasteQuantity).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryProductionMaterialLine>(e =>
        {
            e.ToTable("bakery_production_material_lines");
            e.Property(x => x.PlannedQuantity).HasPrecision(18, 4);
            e.Property(x => x.ActualQuantity).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Bakery.BakeryShift>(modelBuilder, "bakery_shifts");
        ConfigureTenant<LanreRen.Core.Bakery.BakeryWasteEntry>(modelBuilder, "bakery_waste_entries");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryWasteEntry>(e =>
        {
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.Value).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Bakery.BakeryQualityCheck>(modelBuilder, "bakery_quality_checks");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryQualityCheck>(e => e.Property(x => x.WeightGrams).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Bakery.BakeryRoute>(modelBuilder, "bakery_routes");
        // Route stops get no precision settings; the route owns them through RouteId and deletes
        // them with it.
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryRoute>(e => e.HasMany(x => x.Stops).WithOne().HasForeignKey(x => x.RouteId).OnDelete(DeleteBehavior.Cascade));
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryRouteStop>(e => e.ToTable("bakery_route_stops"));
        ConfigureTenant<LanreRen.Core.Bakery.BakeryVehicle>(modelBuilder, "bakery_vehicles");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryVehicle>(e => e.Property(x => x.CapacityKg).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Bakery.BakeryDispatchRun>(modelBuilder, "bakery_dispatch_runs");
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryDispatchRun>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.DispatchRunId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.LoadedValue).HasPrecision(18, 4);
            e.Property(x => x.DeliveredValue).HasPrecision(18, 4);
            e.Property(x => x.ReturnedValue).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Bakery.BakeryDispatchLine>(e =>
        {
            e.ToTable("bakery_dispatch_lines");
            e.Property(x => x.OrderedQuantity).HasPrecision(18, 4);
            e.Property(x => x.LoadedQuantity).HasPrecision(18, 4);
            e.Property(x => x.VerifiedQuantity).HasPrecision(18, 4);
            e.Property(x => x.DeliveredQuantity).HasPrecision(18, 4);
            e.Property(x => x.ReturnedQuantity).HasPrecision(18, 4);
        });

        // ---- health ----
        ConfigureTenant<LanreRen.Core.Health.Patient>(modelBuilder, "health_patients");
        ConfigureTenant<LanreRen.Core.Health.PatientAllergy>(modelBuilder, "health_patient_allergies");
        ConfigureTenant<LanreRen.Core.Health.HealthPractitioner>(modelBuilder, "health_practitioners");
        modelBuilder.Entity<LanreRen.Core.Health.HealthPractitioner>(e => e.Property(x => x.CommissionPercent).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Health.ClinicService>(modelBuilder, "health_services");
        modelBuilder.Entity<LanreRen.Core.Health.ClinicService>(e =>
        {
            e.Property(x => x.Price).HasPrecision(18, 4);
            e.Property(x => x.VatPercent).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Health.HealthAppointment>(modelBuilder, "health_appointments");
        ConfigureTenant<LanreRen.Core.Health.HealthEncounter>(modelBuilder, "health_encounters");
        // An encounter owns its lines through EncounterId. Vital signs and money amounts alike are
        // stored with four decimals, for example a temperature of 37.2 as 37.2000.
        modelBuilder.Entity<LanreRen.Core.Health.HealthEncounter>(e =>
        {
            e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.EncounterId).OnDelete(DeleteBehavior.Cascade);
            e.Property(x => x.Temperature).HasPrecision(18, 4);
            e.Property(x => x.OxygenSaturation).HasPrecision(18, 4);
            e.Property(x => x.WeightKg).HasPrecision(18, 4);
            e.Property(x => x.HeightCm).HasPrecision(18, 4);
            e.Property(x => x.Bmi).HasPrecision(18, 4);
            e.Property(x => x.GrossAmount).HasPrecision(18, 4);
            e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
            e.Property(x => x.PayerShare).HasPrecision(18, 4);
            e.Property(x => x.PatientShare).HasPrecision(18, 4);
            e.Property(x => x.VatAmount).HasPrecision(18, 4);
            e.Property(x => x.NetAmount).HasPrecision(18, 4);
        });
        modelBuilder.Entity<LanreRen.Core.Health.HealthEncounterLine>(e =>
        {
            e.ToTable("health_encounter_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.UnitPrice).HasPrecision(18, 4);
            e.Property(x => x.GrossAmount).HasPrecision(18, 4);
            e.Property(x => x.DiscountPercent).HasPrecision(18, 4);
            e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
            e.Property(x => x.CoveragePercent).HasPrecision(18, 4);
            e.Property(x => x.PayerShare).HasPrecision(18, 4);
            e.Property(x => x.PatientShare).HasPrecision(18, 4);
            e.Property(x => x.VatPercent).HasPrecision(18, 4);
            e.Property(x => x.VatAmount).HasPrecision(18, 4);
            e.Property(x => x.NetAmount).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Health.HealthPrescription>(modelBuilder, "health_prescriptions");
        modelBuilder.Entity<LanreRen.Core.Health.HealthPrescription>(e => e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.PrescriptionId).OnDelete(DeleteBehavior.Cascade));
        modelBuilder.Entity<LanreRen.Core.Health.HealthPrescriptionLine>(e =>
        {
            e.ToTable("health_prescription_lines");
            e.Property(x => x.Quantity).HasPrecision(18, 4);
            e.Property(x => x.DispensedQuantity).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Health.HealthLabOrder>(modelBuilder, "health_lab_orders");
        modelBuilder.Entity<LanreRen.Core.Health.HealthLabOrder>(e => e.HasMany(x => x.Results).WithOne().HasForeignKey(x => x.LabOrderId).OnDelete(DeleteBehavior.Cascade));
        modelBuilder.Entity<LanreRen.Core.Health.HealthLabResult>(e =>
        {
            e.ToTable("health_lab_results");
            e.Property(x => x.ReferenceLow).HasPrecision(18, 4);
            e.Property(x => x.ReferenceHigh).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Health.DrugInteraction>(modelBuilder, "health_drug_interactions");

        // ---- hospitality ----
        ConfigureTenant<LanreRen.Core.Hospitality.HotelProperty>(modelBuilder, "hotel_properties");
        ConfigureTenant<LanreRen.Core.Hospitality.HotelRoomType>(modelBuilder, "hotel_room_types");
        modelBuilder.Entity<LanreRen.Core.Hospitality.HotelRoomType>(e => e.Property(x => x.DefaultRate).HasPrecision(18, 4));
        ConfigureTenant<LanreRen.Core.Hospitality.HotelRoom>(modelBuilder, "hotel_rooms");
        ConfigureTenant<LanreRen.Core.Hospitality.HotelRatePlan>(modelBuilder, "hotel_rate_plans");
        // Rate plan prices are mapped without ConfigureTenant; NightlyRate keeps four decimals.
        modelBuilder.Entity<LanreRen.Core.Hospitality.HotelRatePlanPrice>(e =>
        {
            e.ToTable("hotel_rate_plan_prices");
            e.Property(x => x.NightlyRate).HasPrecision(18, 4);
        });
        ConfigureTenant<LanreRen.Core.Hospitality.HotelGuest>(modelBuilder, "hotel_guests");
        ConfigureTenant<LanreRen.Core.Hospitality.HotelReservation>(modelBuilder, "hotel_reservations");
        modelBuilder.Entity<LanreRen.Core.Hospitality.HotelReservation>(e => e.Property(x => x.RateAmount).HasPrecision(18, 4));

        // SQLite cannot ORDER BY a DateTimeOffset; stored as ticks there it sorts. SQL Anywhere runs on
        // the same provider but maps these columns to timestamps itself.
        if (Database.IsSqlite() && !SqlAnywhereSession.Enabled)
            SqliteModelCompat.ApplyDateTimeOffsetAsTicks(modelBuilder);
    }

    /// <summary>
    /// Company codes are unique within a tenant: two tenants may both use the same code, but one
    /// tenant cannot hold it twice.
    /// </summary>
    private void ConfigureCompany(EntityTypeBuilder<Company> e)
    {
        e.ToTable("companies");
        e.Property(x => x.Code).HasMaxLength(64);
        e.HasIndex(x => new { x.TenantId, x.Code }).IsUnique();
        // This is the shared filter. It passes every row when BypassQueryFilters is true or no
        // TenantId is set, and otherwise only matching rows. For example, with TenantId A a
        // company of tenant B is hidden, and so is a row with a null TenantId, since null does not
        // equal A.
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureBranch(EntityTypeBuilder<Branch> e)
    {
        e.ToTable("branches");
        e.Property(x => x.Code).HasMaxLength(64);
        // Branch codes are unique per company within a tenant, so two companies of one tenant may
        // reuse the same branch code.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.Code }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureUser(EntityTypeBuilder<UserAccount> e)
    {
        e.ToTable("users");
        e.Property(x => x.Email).HasMaxLength(191);
        // MFA secret column
        e.Property(x => x.MfaSecret).HasMaxLength(64);
        // Email is unique per tenant only. The same address may have one account in each tenant,
        // and saving a second account with it in one tenant fails at SaveChanges.
        e.HasIndex(x => new { x.TenantId, x.Email }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureRole(EntityTypeBuilder<Role> e)
    {
        e.ToTable("roles");
        e.Property(x => x.Code).HasMaxLength(64);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    /// <summary>
    /// Template settings are short codes held as strings with tight limits, for example Language up
    /// to 8 and PaperSize up to 16 characters; templates have no unique index.
    /// </summary>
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
        // A user can pin a given kind and item once per tenant, and a second identical pin fails
        // at SaveChanges; another user may still pin the same item.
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
        // There is one entitlement row per tenant, company and package, so a package's version
        // change has to update the existing row; inserting another row with the same three values
        // is rejected.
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
        // The index is not unique, because one record may carry many attachments. The tenant,
        // entity, record column order suits fetching all files of one record.
        e.HasIndex(x => new { x.TenantId, x.Entity, x.RecordId });
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureUserRole(EntityTypeBuilder<UserRole> e)
    {
        e.ToTable("user_roles");
        // The composite key lets each user-role pair appear once. TenantId is not part of the key,
        // so the pair is unique across tenants too, and no separate Id column exists.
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
        // Allows at most one Mode per tenant, role, doc type and field.
        e.HasIndex(x => new { x.TenantId, x.RoleId, x.DocType, x.Field }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureBusinessDocument(EntityTypeBuilder<BusinessDocument> e)
    {
        e.ToTable("business_documents");
        e.Property(x => x.DocType).HasMaxLength(100);
        e.Property(x => x.Number).HasMaxLength(50);
        // Numbers are unique per tenant, company and doc type, so the same number may appear under
        // another doc type or company, but not twice within one.
        e.HasIndex(x => new { x.TenantId, x.CompanyId, x.DocType, x.Number }).IsUnique();
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    private void ConfigureNumberSequence(EntityTypeBuilder<DocumentNumberSequence> e)
    {
        e.ToTable("document_number_sequences");
        e.Property(x => x.DocType).HasMaxLength(100);
        // Keeps one sequence row per tenant, company, doc type and year, so each year has its own
        // counter row.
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
        // No OnDelete is given, so EF's convention applies: cascade when JournalEntryId is
        // non-nullable, and client-side set-null when it is nullable.
        e.HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.JournalEntryId);
        e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null || x.TenantId == _tenant.TenantId);
    }

    /// <summary>
    /// The invoice owns three child collections, all keyed by InvoiceId and left to the same delete
    /// convention; its money amounts keep four decimals.
    /// </summary>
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
        // ExchangeRate alone keeps six decimals, for example 3.672500, leaving twelve integer
        // digits.
        e.Property(x => x.ExchangeRate).HasPrecision(18, 6);
        e.Property(x => x.HeaderDiscountPercent).HasPrecision(18, 4);
        e.Property(x => x.DiscountAmount).HasPrecision(18, 4);
        e.Property(x => x.FreightAmount).HasPrecision(18, 4);
        e.Property(x => x.OtherCharges).HasPrecision(18, 4);
        e.Property(x => x.PaidAmount).HasPrecision(18, 4);
        e.Property(x => x.OutstandingAmount).HasPrecision(18, 4);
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
        // Allocations hang off a payment through PaymentId; only Amount gets explicit precision.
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
        // SupplierStatus is capped at 16 characters.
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
    /// Reads TenantId by name through EF.Property, because T is only constrained to class. nameof
    /// yields the string TenantId, so T need not implement IMustHaveTenant, but it must have a
    /// mapped property of that name, which is compared as a nullable Guid. If another
    /// HasQueryFilter is later declared on the same type, it replaces this one.
    /// </summary>
    private void ConfigureTenant<T>(ModelBuilder modelBuilder, string table) where T : class
    {
        modelBuilder.Entity<T>(e =>
        {
            e.ToTable(table);
            // Uses the same three tests as ConfigureCompany: bypass, no current tenant, or a
            // matching TenantId. Rows whose TenantId is null are hidden whenever a tenant is set,
            // which is why learning topics use their own filter.
            e.HasQueryFilter(x => _tenant.BypassQueryFilters || _tenant.TenantId == null
                || EF.Property<Guid?>(x, nameof(IMustHaveTenant.TenantId)) == _tenant.TenantId);
        });
    }
}
