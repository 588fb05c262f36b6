using System.Collections.Generic;

namespace LanreRen.Core.Activity;

/// <summary>
/// Activity profile; each Kpis pair ties a case text to the behavior expected for it, and all text
/// lists are Arabic.
/// </summary>
public sealed record ActivityOperationalDnaEntry(
    string Code,
    string IdentityAr,
    IReadOnlyList<string> DocumentCycleStepsAr,
    IReadOnlyList<(string CaseAr, string BehaviorAr)> Kpis,
    IReadOnlyList<string> ReportLabelsAr,
    IReadOnlyList<string> ExceptionChecksAr,
    IReadOnlyList<string> DomainDeskLabelsAr);
