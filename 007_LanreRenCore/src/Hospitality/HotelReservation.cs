namespace LanreRen.Core.Hospitality;

/// <summary>
/// A stay over [ArrivalDate, DepartureDate). RoomId stays null until a room is assigned; State
/// takes the HotelReservationStates values.
/// </summary>
public sealed class HotelReservation
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PropertyId { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid? GuestId { get; set; }
    public string GuestName { get; set; } = string.Empty;
    public Guid RoomTypeId { get; set; }
    public Guid? RoomId { get; set; }
    public DateOnly ArrivalDate { get; set; }
    public DateOnly DepartureDate { get; set; }
    public int Adults { get; set; }
    public decimal RateAmount { get; set; }
    public string CurrencyCode { get; set; } = "EGP";
    public string State { get; set; } = HotelReservationStates.Inquiry;
    public string? Channel { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
