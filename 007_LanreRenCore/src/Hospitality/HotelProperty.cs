/*
 * A plain settings record for one hotel with no logic of its own. Guests, rooms, room types, rate
 * plans and reservations refer back to it through their PropertyId.
 */
namespace LanreRen.Core.Hospitality;

/// <summary>
/// A hotel; CurrentBusinessDate is the date the night audit has reached.
/// </summary>
public sealed class HotelProperty
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? City { get; set; }
    public string CountryCode { get; set; } = "EG";
    /// <summary>
    /// These defaults hold only until a value is set. Rate plans and reservations carry their own
    /// CurrencyCode defaults as well.
    /// </summary>
    public string CurrencyCode { get; set; } = "EGP";
    public string? StarClass { get; set; }
    public TimeOnly CheckInTime { get; set; }
    public TimeOnly CheckOutTime { get; set; }
    public DateOnly CurrentBusinessDate { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
