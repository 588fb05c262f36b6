namespace LanreRen.Core.Hospitality;

/// <summary>
/// Nightly rate of one room type under one rate plan.
/// </summary>
public sealed class HotelRatePlanPrice
{
    public Guid Id { get; set; }
    public Guid RatePlanId { get; set; }
    public Guid RoomTypeId { get; set; }
    public decimal NightlyRate { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
