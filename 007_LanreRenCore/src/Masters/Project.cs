namespace LanreRen.Core.Masters;

/// <summary>
/// Project master (contracting, services or internal). ContractValue is the sales contract;
/// BudgetAmount / RevisedBudget the cost budget; RetentionPercent and AdvanceAmount drive the
/// progress certificates (see <see cref="IpcRules"/>).
/// </summary>
public sealed class Project
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? ProjectType { get; set; }
    /// <summary>Lower-case sector code (see ConstructionSectorCatalog).</summary>
    public string? ConstructionSector { get; set; }
    public string? ConstructionSpecialty { get; set; }
    public string? ContractType { get; set; }
    public string? ContractNumber { get; set; }
    public string? ClientReference { get; set; }
    public string? SiteName { get; set; }
    /// <summary>Low | Normal | High | Critical</summary>
    public string? Priority { get; set; } = "Normal";
    /// <summary>Fixed | TM | Milestone</summary>
    public string? BillingType { get; set; } = "Fixed";
    public Guid? CustomerPartyId { get; set; }
    /// <summary>Main subcontractor, when the whole contract is sublet.</summary>
    public Guid? SubcontractorPartyId { get; set; }
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public decimal ContractValue { get; set; }
    public decimal BudgetAmount { get; set; }
    public decimal RevisedBudget { get; set; }
    public decimal RetentionPercent { get; set; }
    public decimal AdvanceAmount { get; set; }
    public decimal ProgressPercent { get; set; }
    public string? CostCenterCode { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    /// <summary>Active | OnHold | Closed</summary>
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
}
