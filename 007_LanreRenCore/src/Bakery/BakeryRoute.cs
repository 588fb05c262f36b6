namespace LanreRen.Core.Bakery;

/// <summary>
/// Delivery route: an ordered list of customer stops.
/// </summary>
public sealed class BakeryRoute
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Area { get; set; }
    public int ExpectedMinutes { get; set; }
    public List<BakeryRouteStop> Stops { get; set; } = new();
}
