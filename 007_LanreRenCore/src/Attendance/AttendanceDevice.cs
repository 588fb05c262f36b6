/*
 * Models attendance devices and the punches they report, and puts each into a fixed form before
 * use. Both Normalize methods rewrite the row in place: they trim text, upper-case codes and map
 * free-form mode, status and direction values onto fixed spellings. They then return a validation
 * Result. Because they change the row first and validate last, a row that fails still comes back
 * normalized.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Attendance;

public sealed class AttendanceDevice
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Vendor { get; set; } = "Generic";
    public string ConnectionMode { get; set; } = "Push"; // Push | Pull | File
    public string Status { get; set; } = "Active"; // Active | Inactive
    public DateTimeOffset? LastSyncAt { get; set; }
    public string? Notes { get; set; }
}

public sealed class AttendancePunch
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid? EmployeeId { get; set; }
    public string ExternalPunchId { get; set; } = string.Empty;
    public string EmployeeCode { get; set; } = string.Empty;
    public DateTimeOffset PunchAt { get; set; }
    public string Direction { get; set; } = "In"; // In | Out
    public string Status { get; set; } = "Accepted"; // Accepted | Duplicate | Unmatched
    public Guid? AttendanceEntryId { get; set; }
    public string? Notes { get; set; }
}

public static class DeviceAttendanceRules
{
    public static Result NormalizeDevice(AttendanceDevice row)
    {
        // Code and Name are trimmed without a null check, so they must be non-null before this
        // runs; the string.Empty defaults meet that.
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.Vendor = string.IsNullOrWhiteSpace(row.Vendor) ? "Generic" : row.Vendor.Trim();
        // After trimming and upper-casing, any value other than PULL or FILE falls back to Push,
        // including null or a misspelling such as "pul"; " file " becomes File.
        row.ConnectionMode = row.ConnectionMode?.Trim().ToUpperInvariant() switch
        {
            "PULL" => "Pull",
            "FILE" => "File",
            _ => "Push"
        };
        // Status has only two values: INACTIVE in any case gives Inactive, and everything else,
        // null included, becomes Active.
        row.Status = row.Status?.Trim().ToUpperInvariant() == "INACTIVE" ? "Inactive" : "Active";
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        return string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name)
            ? Result.Fail("VALIDATION", "Device code and name are required.")
            : Result.Ok();
    }

    public static Result NormalizePunch(AttendancePunch row)
    {
        row.ExternalPunchId = row.ExternalPunchId.Trim();
        row.EmployeeCode = row.EmployeeCode.Trim().ToUpperInvariant();
        // Anything other than OUT becomes In, so an unrecognized direction is recorded as an
        // inbound punch.
        row.Direction = row.Direction?.Trim().ToUpperInvariant() == "OUT" ? "Out" : "In";
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "DUPLICATE" => "Duplicate",
            "UNMATCHED" => "Unmatched",
            _ => "Accepted"
        };
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // The text checks run before the device check, so a punch missing both an external id and
        // a device reports only the text error.
        return string.IsNullOrWhiteSpace(row.ExternalPunchId) || string.IsNullOrWhiteSpace(row.EmployeeCode)
            ? Result.Fail("VALIDATION", "External punch id and employee code are required.")
            : row.DeviceId == Guid.Empty
                ? Result.Fail("VALIDATION", "Device is required.")
                : Result.Ok();
    }
}
