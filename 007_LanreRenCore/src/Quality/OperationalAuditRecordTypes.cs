/*
 * Holds one audit finding per criterion and a report that carries the run time, company id and
 * those records. The report's summary counts are computed from its records on each read.
 */
namespace LanreRen.Core.Quality;

/// <summary>
/// Tek bir operasyonel kriter kaydı.
/// </summary>
public sealed record AuditRecord(
    string Id,
    string Module,
    string Scenario,
    AuditStatus Status,
    AuditSeverity Severity,
    string? Expected = null,
    string? Actual = null,
    string? Error = null,
    string? RootCause = null,
    string? Fix = null,
    string? Retest = null);

/// <summary>
/// İşlem raporu — tüm kayıtlar + özet.
/// </summary>
public sealed record OperationalAuditReport(
    DateTimeOffset RunAt,
    Guid CompanyId,
    IReadOnlyList<AuditRecord> Records)
{
    public int Total => Records.Count;
    /// <summary>
    /// Each count rescans all records with LINQ on every access, so nothing is cached.
    /// </summary>
    public int Passed => Records.Count(r => r.Status == AuditStatus.Pass);
    public int Failed => Records.Count(r => r.Status == AuditStatus.Fail);
    public int Warnings => Records.Count(r => r.Status == AuditStatus.Warning);
    /// <summary>
    /// Only failed records of Critical severity count here; a Critical warning or pass is excluded.
    /// </summary>
    public int CriticalOpen => Records.Count(r => r.Status == AuditStatus.Fail && r.Severity == AuditSeverity.Critical);
}
