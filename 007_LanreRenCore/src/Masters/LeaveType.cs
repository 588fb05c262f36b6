/*
 * Holds one leave category per tenant and company. New instances default to paid, a cap of 21 days
 * per year, and Active status, which this class stores but does not enforce.
 */
namespace LanreRen.Core.Masters;

/// <summary>Leave/absence category with optional paid flag and yearly cap.</summary>
public sealed class LeaveType
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Paid { get; set; } = true;
    public int MaxDaysPerYear { get; set; } = 21;
    public string Status { get; set; } = "Active";
}
