namespace LanreRen.Core.Health;

/// <summary>
/// A recalled product, optionally narrowed to one batch; a blank batch covers every batch.
/// </summary>
public sealed class PharmacyRecallLine
{
    public Guid Id { get; set; }
    public Guid RecallId { get; set; }
    public Guid? ProductId { get; set; }
    public string? ProductCode { get; set; }
    public string? BatchCode { get; set; }
    /// <summary>
    /// Blocks sales (invoices and POS) of the product or batch.
    /// </summary>
    public bool BlockSale { get; set; } = true;
    /// <summary>
    /// Blocks dispensing of the product or batch against prescriptions.
    /// </summary>
    public bool BlockDispense { get; set; } = true;
}
