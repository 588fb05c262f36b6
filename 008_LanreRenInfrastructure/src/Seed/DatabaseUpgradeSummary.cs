/*
 * Reports the program schema, pending counts before and after, and the last upgrade time.
 */
namespace LanreRen.Infrastructure.Seed;

public sealed record DatabaseUpgradeSummary(
    string ProgramSchema,
    int PendingBefore,
    int PendingAfter,
    DateTimeOffset? LastUpgradeAt);
