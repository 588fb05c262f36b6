/*
 * Positional record holding one activity's operational setup: two primary-process strings, its
 * cycle screens, KPIs, reports, search entities, exception checks, required screens and a
 * uniqueness key.
 */
using System.Collections.Generic;

namespace LanreRen.Core.Activity;

public sealed record ActivityOperationalSpec(
    string ActivityId,
    string PrimaryProcessAr,
    string PrimaryProcessEn,
    IReadOnlyList<string> PrimaryCycleScreenIds,
    IReadOnlyList<OperationalKpi> DashboardKpis,
    IReadOnlyList<OperationalReport> Reports,
    IReadOnlyList<OperationalSearchEntity> SearchEntities,
    IReadOnlyList<string> ExceptionChecks,
    IReadOnlyList<string> RequiredScreenIds,
    string UniquenessKey);
