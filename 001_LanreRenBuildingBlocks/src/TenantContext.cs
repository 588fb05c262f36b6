namespace LanreRen.BuildingBlocks;

/// <summary>Request-scoped context: who is calling, for which tenant, company and branch.</summary>
public sealed class TenantContext
{
    public Guid? TenantId { get; set; }
    public Guid? CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? UserId { get; set; }
    public string? Email { get; set; }
    public string? Locale { get; set; }
    public string? CorrelationId { get; set; }
    public string? OperatingActivityCode { get; set; }

    /// <summary>Set by system work (seeding, bootstrap) to read across tenants.</summary>
    public bool BypassQueryFilters { get; set; }
}
