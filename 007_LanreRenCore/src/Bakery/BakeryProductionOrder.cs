/*
 * Plain data holder for one production order: scope ids, the product and optional recipe, planned,
 * actual and expected-waste quantities, source and target warehouses, demand origin, state with
 * start and completion stamps, and its material lines.
 */
namespace LanreRen.Core.Bakery;

/// <summary>
/// Production order for one finished product; State follows BakeryProductionStates and
/// DemandSource follows BakeryProductionDemandSources.
/// </summary>
public sealed class BakeryProductionOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public DateTimeOffset OrderDate { get; set; }
    public Guid FinishedProductId { get; set; }
    public Guid? RecipeId { get; set; }
    public decimal PlannedQuantity { get; set; }
    public decimal ActualQuantity { get; set; }
    public decimal ExpectedWasteQuantity { get; set; }
    public Guid? SourceWarehouseId { get; set; }
    public Guid? TargetWarehouseId { get; set; }
    public string? ShiftCode { get; set; }
    /// <summary>
    /// A new order defaults to Stock demand; PartyId and SourceOrderId are nullable and left unset
    /// by default.
    /// </summary>
    public string DemandSource { get; set; } = BakeryProductionDemandSources.Stock;
    public Guid? PartyId { get; set; }
    public Guid? SourceOrderId { get; set; }
    public string State { get; set; } = BakeryProductionStates.Draft;
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new order never has null MaterialLines.
    /// </summary>
    public List<BakeryProductionMaterialLine> MaterialLines { get; set; } = new();
}
