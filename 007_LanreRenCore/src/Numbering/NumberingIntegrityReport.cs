/*
 * Holds the issues a numbering integrity scan found and how many items it scanned.
 */
namespace LanreRen.Core.Numbering;

public sealed record NumberingIntegrityReport(
    IReadOnlyList<NumberingIssue> Issues,
    int Scanned)
{
    /// <summary>
    /// Only an exact, case-sensitive "High" severity counts.
    /// </summary>
    public int HighCount => Issues.Count(i => i.Severity == "High");

    public bool IsClean => Issues.Count == 0;
}
