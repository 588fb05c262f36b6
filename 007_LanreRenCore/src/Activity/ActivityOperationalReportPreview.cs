/*
 * Maps an activity spec's reports to report catalog ids and looks up a spec report by id.
 */
using System.Collections.Generic;
using System.Linq;
using LanreRen.Core.Reporting;

namespace LanreRen.Core.Activity;

/// <summary>Maps spec reports to catalog report ids.</summary>
public static class ActivityOperationalReportPreview
{
    public static OperationalReport? ResolveReport(ActivityOperationalSpec spec, string? operationalReportId)
    {
        if (string.IsNullOrWhiteSpace(operationalReportId))
        {
            return null;
        }

        // The match is trimmed and case-insensitive, so " Sales " finds id "SALES"; no match
        // yields null.
        var id = operationalReportId.Trim();
        return spec.Reports.FirstOrDefault(r =>
            r.Id.Equals(id, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The screen id is tried first, then the report's own id; the result is null when the catalog
    /// matches neither.
    /// </summary>
    public static string? CatalogReportId(OperationalReport report) =>
        ReportCatalog.GetByScreenOrId(report.ScreenId)?.Id
        ?? ReportCatalog.GetByScreenOrId(report.Id)?.Id;

    public static IReadOnlyList<(OperationalReport Report, string? CatalogReportId)> Expand(
        ActivityOperationalSpec spec) =>
        spec.Reports.Select(r => (r, CatalogReportId(r))).ToArray();
}
