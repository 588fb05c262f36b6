/*
 * Filters audit entries by an optional correlation id, entity and record id.
 */
namespace LanreRen.Core.Audit;

public static class ObservabilityRules
{
    /// <summary>
    /// Filters that are null or whitespace are skipped. The rest are trimmed and compared ignoring
    /// case, and an entry must match all of them. With no filters, every entry matches.
    /// </summary>
    public static bool Matches(AuditEntry entry, string? correlationId, string? entity, string? recordId)
    {
        if (!String.IsNullOrWhiteSpace(correlationId)
            && !string.Equals(entry.CorrelationId, correlationId.Trim(), StringComparison.OrdinalIgnoreCase))
            return false;
        if (!String.IsNullOrWhiteSpace(entity)
            && !string.Equals(entry.Entity, entity.Trim(), StringComparison.OrdinalIgnoreCase))
            return false;
        if (!String.IsNullOrWhiteSpace(recordId)
            && !string.Equals(entry.RecordId, recordId.Trim(), StringComparison.OrdinalIgnoreCase))
            return false;
        return true;
    }
}
