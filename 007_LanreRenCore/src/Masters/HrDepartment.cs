/*
 * Holds one department record scoped by tenant and company, with an optional branch. ParentCode
 * holds a parent department's code as a plain string to form the hierarchy.
 */
namespace LanreRen.Core.Masters;

/// <summary>Organizational department reference (hierarchical via ParentCode).</summary>
public sealed class HrDepartment
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? ParentCode { get; set; }
    public Guid? ManagerEmployeeId { get; set; }
    public string Status { get; set; } = "Active";
    public string? Notes { get; set; }
}
