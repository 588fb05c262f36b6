/*
 * Decides which journal status changes are allowed among Draft, Approved and Posted, and which
 * status each action leads to. The requireJournalApproval flag decides whether approving is
 * allowed and whether posting must go through Approved.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;

namespace LanreRen.Accounting;

/// <summary>حالة القيد: مسودة ← معتمد ← مرحّل.</summary>
public static class JournalWorkflow
{
    public const string Draft = "Draft";
    public const string Approved = "Approved";
    public const string Posted = "Posted";

    public static Result CanTransition(string? currentStatus, string action, bool requireJournalApproval)
    {
        // A null or unrecognized stored status counts as Draft, so a journal with no status can be
        // approved, or posted when approval is off.
        var status = NormalizeStatus(currentStatus);
        var trimmedAction = action.Trim();

        if (trimmedAction.Equals("Approve", StringComparison.OrdinalIgnoreCase))
        {
            if (!requireJournalApproval)
                return Result.Fail("VALIDATION", "اعتماد القيود غير مفعّل في إعدادات المالية.");
            if (status != Draft)
                return Result.Fail("VALIDATION", "يمكن اعتماد القيود في حالة مسودة فقط.");
            return Result.Ok();
        }

        // With approval required, the only path is Draft to Approved to Posted. With it off,
        // Approve is refused, and a Draft journal posts directly.
        if (trimmedAction.Equals("Post", StringComparison.OrdinalIgnoreCase))
        {
            if (status == Posted)
                return Result.Fail("VALIDATION", "القيد مرحّل مسبقاً.");
            if (requireJournalApproval && status != Approved)
                return Result.Fail("VALIDATION", "يجب اعتماد القيد قبل الترحيل.");
            if (!requireJournalApproval && status != Draft && status != Approved)
                return Result.Fail("VALIDATION", "لا يمكن ترحيل هذا القيد.");
            return Result.Ok();
        }

        // ReturnToDraft only undoes an approval; a posted journal cannot be reopened through this
        // method.
        if (trimmedAction.Equals("ReturnToDraft", StringComparison.OrdinalIgnoreCase))
        {
            if (status != Approved)
                return Result.Fail("VALIDATION", "يمكن إرجاع القيود المعتمدة فقط إلى مسودة.");
            return Result.Ok();
        }

        return Result.Fail("VALIDATION", "إجراء غير معروف على القيد.");
    }

    /// <summary>
    /// Unknown actions map to Draft instead of failing, so CanTransition is what rejects them.
    /// Matching ignores case and surrounding spaces.
    /// </summary>
    public static string TargetStatus(string action) => action.Trim().ToLowerInvariant() switch
    {
        "approve" => Approved,
        "post" => Posted,
        "returntodraft" => Draft,
        _ => Draft
    };

    /// <summary>
    /// Example: "posted" becomes Posted, while "Cancelled" or null becomes Draft.
    /// </summary>
    public static string NormalizeStatus(string? status) => status switch
    {
        var s when string.Equals(s, Posted, StringComparison.OrdinalIgnoreCase) => Posted,
        var s when string.Equals(s, Approved, StringComparison.OrdinalIgnoreCase) => Approved,
        _ => Draft
    };
}
