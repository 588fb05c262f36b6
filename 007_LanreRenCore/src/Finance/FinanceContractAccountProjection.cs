/*
 * Builds a read-only State summary of a contract from the contract's own fields plus its events
 * sorted by time.
 */
namespace LanreRen.Core.Finance;

public static class FinanceContractAccountProjection
{
    public static State Build(FinContract contract, IReadOnlyList<FinContractEvent> events)
    {
        events = events.OrderBy(e => e.OccurredAt).ToList();
        var last = events.LastOrDefault();
        // Version is the event count. With no events, the last-event fields are null and both
        // counts are zero.
        return new State(
            contract.Id,
            contract.Number,
            contract.Status,
            contract.OutstandingPrincipal,
            events.Count,
            last?.EventType,
            last?.OccurredAt,
            events.Count);
    }

    public sealed record State(
        Guid ContractId,
        string ContractNumber,
        string Status,
        decimal OutstandingPrincipal,
        int EventCount,
        string? LastEventType,
        DateTimeOffset? LastEventAt,
        long Version);
}
