namespace LanreRen.Core.Masters;

/// <summary>Input for one certificate line: the BOQ item and the quantity done this period.</summary>
public sealed class IpcLineDraft
{
    public Guid WbsNodeId { get; set; }
    public decimal ThisPeriodQty { get; set; }
    /// <summary>Overrides the item name when given.</summary>
    public string? Description { get; set; }
}
