namespace LanreRen.Core.Masters;

/// <summary>Hours an employee worked on a project on one day.</summary>
public sealed class ProjectTimesheet
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTimeOffset WorkDate { get; set; }
    public decimal Hours { get; set; }
    public bool Billable { get; set; }
    /// <summary>Draft | Approved</summary>
    public string State { get; set; } = "Draft";
    public string? Notes { get; set; }
}
