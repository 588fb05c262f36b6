/*
 * A plain data holder with no logic; reservations may point at a guest through their nullable
 * GuestId and still keep their own GuestName text.
 */
namespace LanreRen.Core.Hospitality;

/// <summary>
/// Guest profile of a property.
/// </summary>
public sealed class HotelGuest
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PropertyId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
