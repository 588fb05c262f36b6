/*
 * Builds a health audit entry, copying scope, user and correlation id from the tenant context and
 * taking its timestamp from the injected clock.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Audit;

namespace LanreRen.Core.Health;

public static class HealthAudit
{
    /// <summary>
    /// A null tenant id is stored as Guid.Empty, and the record id is stored as its string form.
    /// </summary>
    public static AuditEntry Entry(TenantContext tenant, IClock clock, string entity, Guid recordId, string action, string oldValue, string newValue) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = tenant.TenantId ?? Guid.Empty,
        CompanyId = tenant.CompanyId,
        BranchId = tenant.BranchId,
        UserId = tenant.UserId,
        Entity = entity,
        RecordId = recordId.ToString(),
        Action = action,
        OldValue = oldValue,
        NewValue = newValue,
        CorrelationId = tenant.CorrelationId,
        Timestamp = clock.UtcNow
    };
}
