namespace LanreRen.Core.Masters;

/// <summary>A selling or buying price list of a book; Items hold one rate per product.</summary>
public sealed class PriceList
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>Selling | Buying</summary>
    public string Kind { get; set; } = "Selling";
    public string Currency { get; set; } = CurrencyCatalog.DefaultCode;
    public bool IsDefault { get; set; }
    public string Status { get; set; } = "Active";
    public List<PriceListItem> Items { get; set; } = new();
}
