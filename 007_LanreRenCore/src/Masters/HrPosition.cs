/*
 * Holds one job position record per tenant and company, optionally tied to a branch.
 * DepartmentCode refers to a department by its code string rather than by id.
 */
namespace LanreRen.Core.Masters;

/// <summary>Job position / title reference.</summary>
public sealed class HrPosition
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? DepartmentCode { get; set; }
    public string? JobGrade { get; set; }
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
}
