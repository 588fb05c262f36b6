namespace LanreRen.Core.Hospitality;

/// <summary>
/// Room-service or restaurant order for a room or table (TargetNumber); once charged it points at
/// its folio line.
/// </summary>
public sealed class HotelServiceOrder
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string OrderKind { get; set; } = HotelServiceOrderKinds.RoomService;
    public string TargetNumber { get; set; } = string.Empty;
    public string? Details { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public Guid? FolioId { get; set; }
    public Guid? FolioLineId { get; set; }
}
