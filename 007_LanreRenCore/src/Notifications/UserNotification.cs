/*
 * Defines the in-app notification row and a factory that fills one in memory with a fresh id,
 * unread state and a creation time, leaving storage to callers.
 */
namespace LanreRen.Core.Notifications;

/// <summary>An in-app notice for a person.</summary>
public sealed class UserNotification
{
    public Guid Id { get; set; }

    public Guid TenantId { get; set; }

    public Guid UserId { get; set; }

    public Guid? CompanyId { get; set; }

    public string Category { get; set; } = "system";

    public string Title { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    public string? LinkUrl { get; set; }

    public bool IsRead { get; set; }

    public DateTimeOffset CreatedAt { get; set; }
}

/// <summary>Builds notification rows without touching a database.</summary>
public static class NotificationPublisher
{
    /// <summary>
    /// A category that trims to empty becomes "system", and any other category is stored trimmed.
    /// With no at value the row gets the current UTC time. Title, body and link are kept as given.
    /// </summary>
    public static UserNotification CreateInApp( Guid tenantId, Guid userId, string title, string body, Guid? companyId = null, string category = "system", string? linkUrl = null, DateTimeOffset? at = null ) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = tenantId,
        UserId = userId,
        CompanyId = companyId,
        Category = category.Trim().Length == 0 ? "system" : category.Trim(),
        Title = title,
        Body = body,
        LinkUrl = linkUrl,
        IsRead = false,
        CreatedAt = at ?? DateTimeOffset.UtcNow,
    };
}
