namespace LanreRen.Core.Platform;

/// <summary>
/// A support case. Kind "Error" tickets are opened automatically for unhandled request errors and
/// carry the route and correlation id of the failed request.
/// </summary>
public sealed class SupportTicket
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid? CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid? UserId { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Status { get; set; } = "Open";
    public string? CorrelationId { get; set; }
    public string? ActivityCode { get; set; }
    public string? RoutePath { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}
