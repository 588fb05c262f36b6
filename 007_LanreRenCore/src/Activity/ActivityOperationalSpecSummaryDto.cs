/*
 * Immutable record summarizing an activity's operational spec; its generated equality compares the
 * list members by reference, not content.
 */
namespace LanreRen.Core.Activity;

public sealed record ActivityOperationalSpecSummaryDto(
    string PrimaryProcessAr,
    string PrimaryProcessEn,
    IReadOnlyList<string> PrimaryCycleScreenIds,
    IReadOnlyList<string> RequiredScreenIds,
    IReadOnlyList<OperationalKpi> DashboardKpis,
    IReadOnlyList<OperationalReport> Reports,
    IReadOnlyList<OperationalSearchEntity> SearchEntities,
    string UniquenessKey);
