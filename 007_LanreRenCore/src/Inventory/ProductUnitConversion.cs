namespace LanreRen.Core.Inventory;

/// <summary>
/// One from→to conversion row for a product. When <c>BranchId</c> is null, the
/// row applies at company scope.
/// </summary>
public sealed class ProductUnitConversion
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    /// <summary>
    /// Conversion rows are per product; the converter receives one product's matrix.
    /// </summary>
    public Guid ProductId { get; set; }

    public string FromUnit { get; set; } = string.Empty;
    public string ToUnit { get; set; } = string.Empty;
    /// <summary>
    /// Converters ignore rows whose factor is zero or negative, so such a row behaves as absent.
    /// </summary>
    public decimal Factor { get; set; } = 1m;

    public DateTimeOffset CreatedAt { get; set; }
}
