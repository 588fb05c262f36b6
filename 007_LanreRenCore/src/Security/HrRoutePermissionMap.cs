/*
 * Turns an HR API request into a permission document type and action, using the segment after
 * "v1/hr" and the HTTP method. TryResolve returns false for paths outside that prefix or for an
 * unmapped segment.
 */
namespace LanreRen.Core.Security;

/// <summary>Maps HR REST routes to permission doc types and actions.</summary>
public static class HrRoutePermissionMap
{
    public static bool TryResolve(string path, string method, out string docType, out string action)
    {
        // Both out values are set before any early return, so on failure callers see an empty doc
        // type and "View".
        docType = string.Empty;
        action = "View";

        if (string.IsNullOrWhiteSpace(path))
            return false;

        // Leading, trailing and doubled slashes are ignored by the trim and split.
        var segments = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length < 3 ||
            !string.Equals(segments[0], "v1", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(segments[1], "hr", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Matching ignores case. For example, "/V1/HR/Attendance/Devices" yields "HR-DEV", while
        // "/v1/hr/attendance" yields "HR-ATT".
        var leaf = segments[2].ToLowerInvariant();
        docType = leaf switch
        {
            "departments" => "HR-DEPT",
            "positions" => "HR-POS",
            "leave-types" => "HR-LTYPE",
            "leave-requests" => "HR-LEAVE",
            "attendance" => segments.Length > 3 && segments[3].Equals("devices", StringComparison.OrdinalIgnoreCase)
                ? "HR-DEV"
                : "HR-ATT",
            "requisitions" => "HR-REQ",
            "candidates" => "HR-CAND",
            "applications" => "HR-APP",
            "interviews" => "HR-INT",
            "offers" => "HR-OFFER",
            "reviews" => "HR-PERF",
            "courses" => "HR-TRAIN",
            "succession" => "HR-SUCC",
            "payroll-slips" => "HR-SLIP",
            "onboarding" => "HR-ONB",
            "offboarding" => "HR-OFF",
            "cases" => "HR-CASE",
            "leave-balances" => "HR-BAL",
            _ => string.Empty
        };

        if (string.IsNullOrEmpty(docType))
            return false;

        // Methods outside the listed verbs, such as OPTIONS, are mapped to View.
        action = method.ToUpperInvariant() switch
        {
            "GET" or "HEAD" => "View",
            "POST" => "Create",
            "PUT" or "PATCH" => "Edit",
            "DELETE" => "Delete",
            _ => "View"
        };

        return true;
    }
}
