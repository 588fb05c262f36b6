namespace LanreRen.Core.Hospitality;

/// <summary>
/// Room category; DefaultRate prices a night when no rate plan applies.
/// </summary>
public sealed class HotelRoomType
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid PropertyId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int MaxAdults { get; set; }
    public decimal DefaultRate { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}
