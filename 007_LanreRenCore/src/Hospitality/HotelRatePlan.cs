namespace LanreRen.Core.Hospitality;

/// <summary>
/// A named price list for rooms; the Active default plan applies when none is chosen.
/// </summary>
public sealed class HotelRatePlan
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PropertyId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string CurrencyCode { get; set; } = "EGP";
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
}
