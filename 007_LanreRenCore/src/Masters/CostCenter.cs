namespace LanreRen.Core.Masters;

/// <summary>Cost center reference, addressed by Code from documents and journal lines.</summary>
public sealed class CostCenter
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
}
