/*
 * Holds one order header as flat settable values for export; strings start empty except State,
 * which starts as Draft.
 */
namespace LanreRen.Core.DataPortability;

/// <summary>Order header export row.</summary>
public sealed class OrderPortabilityRow
{
    public string Number { get; set; } = string.Empty;
    public string Direction { get; set; } = string.Empty;
    public string State { get; set; } = "Draft";
    /// <summary>
    /// The only text field here that may stay null.
    /// </summary>
    public string? ActivityCode { get; set; }
    public string Currency { get; set; } = string.Empty;
    public decimal Total { get; set; }
    public DateTimeOffset OrderDate { get; set; }
    public Guid PartyId { get; set; }
}
