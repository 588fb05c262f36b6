/*
 * Severity numbers rise from Cosmetic 0 to Critical 4, so severity >= AuditSeverity.High selects
 * High and Critical.
 */
namespace LanreRen.Core.Quality;

public enum AuditSeverity
{
    Cosmetic = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4,
}

public enum AuditStatus
{
    Pass = 0,
    Fail = 1,
    Warning = 2,
    Blocked = 3,
    NotApplicable = 4,
}
