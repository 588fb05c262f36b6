/*
 * Stores a saved list view per tenant, user and screen key. The filter is kept as JSON text and
 * defaults to an empty object.
 */
namespace LanreRen.Core.Security;

public sealed class UserListView
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid UserId { get; set; }

    public string ScreenKey { get; set; } = string.Empty;

    public string Name { get; set; } = "Default";

    public string FilterJson { get; set; } = "{}";

    public bool IsDefault { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}
