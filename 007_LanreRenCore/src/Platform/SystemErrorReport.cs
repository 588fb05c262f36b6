namespace LanreRen.Core.Platform;

/// <summary>
/// Technical record of one unhandled error, linked to its support ticket. Only a sanitised message
/// is kept, never the stack trace or request body.
/// </summary>
public sealed class SystemErrorReport
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid SupportTicketId { get; set; }
    public string ErrorId { get; set; } = string.Empty;
    public string? CorrelationId { get; set; }
    public string ExceptionType { get; set; } = string.Empty;
    public string MessageSanitized { get; set; } = string.Empty;
    public string RequestMethod { get; set; } = string.Empty;
    public string RequestPath { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
}
