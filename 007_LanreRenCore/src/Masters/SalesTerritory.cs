namespace LanreRen.Core.Masters;

/// <summary>Sales territory reference (e.g. EG-CAI).</summary>
public sealed class SalesTerritory
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";
}
