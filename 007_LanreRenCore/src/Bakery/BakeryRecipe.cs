namespace LanreRen.Core.Bakery;

/// <summary>
/// Recipe (BOM) for one finished product. Line quantities are per BatchSize units of output; only
/// Approved recipes drive production and MRP.
/// </summary>
public sealed class BakeryRecipe
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    public Guid FinishedProductId { get; set; }
    public string Version { get; set; } = "1.0";
    public DateTimeOffset EffectiveFrom { get; set; }
    public decimal BatchSize { get; set; } = 1m;
    public decimal YieldPercent { get; set; } = 100m;
    public decimal ExpectedWastePercent { get; set; }
    public int ProcessMinutes { get; set; }
    public string State { get; set; } = BakeryRecipeStates.Draft;
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    public List<BakeryRecipeLine> Lines { get; set; } = new();
}
