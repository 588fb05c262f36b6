/*
 * Product master record scoped by tenant, company and optional branch. It carries pricing, units,
 * accounting codes, category and bakery attributes such as kind, shelf life and reorder point.
 * ProductProfile normalizes and validates it, and ProductSearch matches its text fields.
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Inventory;

public sealed class Product : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? LocalName { get; set; }
    /// <summary>
    /// ProductProfile.Normalize turns any value other than a case-insensitive "Inactive" into
    /// "Active".
    /// </summary>
    public string Status { get; set; } = "Active";
    /// <summary>
    /// ActivityWindow.Validate checks this window when the product is validated.
    /// </summary>
    public DateTimeOffset? ActiveFrom { get; set; }
    public DateTimeOffset? ActiveTo { get; set; }
    public string? Description { get; set; }
    public string? Barcode { get; set; }
    public string? ItemGroup { get; set; }
    public string? Segment { get; set; }
    /// <summary>
    /// A negative SalePrice or Cost fails ProductProfile.Validate.
    /// </summary>
    public decimal SalePrice { get; set; }
    public decimal Cost { get; set; }
    public string Type { get; set; } = "Service";
    /// <summary>
    /// Normalize restores "EA" when this is blank.
    /// </summary>
    public string UnitOfMeasure { get; set; } = "EA";
    /// <summary>
    /// Null is allowed, and negative values fail Normalize.
    /// </summary>
    public int? LeadTimeDays { get; set; }
    public Guid? TaxCodeId { get; set; }
    public Guid? DefaultWarehouseId { get; set; }
    public string? IncomeAccountCode { get; set; }
    public string? ExpenseAccountCode { get; set; }
    public string? ActivityCode { get; set; }
    public Guid? ItemCategoryId { get; set; }
    public string? SubCategory { get; set; }
    /// <summary>
    /// Bakery kind: FinishedProduct, SemiFinished, RawMaterial or Packaging. Null means the
    /// product is not a bakery product.
    /// </summary>
    public string? ProductKind { get; set; }
    public string? PurchaseUnit { get; set; }
    public string? ProductionUnit { get; set; }
    public string? SalesUnit { get; set; }
    /// <summary>
    /// Null means no shelf life is tracked.
    /// </summary>
    public int? ShelfLifeDays { get; set; }
    /// <summary>
    /// Kept separate from Cost; neither ProductProfile check looks at it.
    /// </summary>
    public decimal StandardCost { get; set; }
    public decimal ReorderPoint { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}
