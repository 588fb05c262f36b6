/*
 * A plain record of one room. HotelAvailability counts the rooms whose RoomTypeId matches and that
 * are not blocked, and it matches reservations to a room by its Id.
 */
namespace LanreRen.Core.Hospitality;

/// <summary>
/// One physical room; RoomStatus takes the HotelRoomStatuses values.
/// </summary>
public sealed class HotelRoom
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PropertyId { get; set; }
    public Guid RoomTypeId { get; set; }
    public string RoomNumber { get; set; } = string.Empty;
    public string? Floor { get; set; }
    public string? Building { get; set; }
    public string RoomStatus { get; set; } = HotelRoomStatuses.VacantClean;
    public DateTimeOffset CreatedAt { get; set; }
}
