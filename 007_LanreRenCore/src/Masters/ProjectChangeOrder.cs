namespace LanreRen.Core.Masters;

/// <summary>
/// Variation to a project contract: its cost, revenue and schedule impact apply once approved
/// (see ConstructionOps.ApplyApprovedChangeOrder).
/// </summary>
public sealed class ProjectChangeOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public decimal CostImpact { get; set; }
    public decimal RevenueImpact { get; set; }
    public int ScheduleDaysImpact { get; set; }
    /// <summary>Draft | Approved | Rejected</summary>
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}
