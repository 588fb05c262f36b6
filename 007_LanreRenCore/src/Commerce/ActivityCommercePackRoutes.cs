/*
 * Builds workflow definitions for an activity's purchase and sale documents. The public name
 * helpers derive the doc-type name from the activity code, and Purchase and Sale pass that name
 * into Build. Build returns a new published version-2 definition whose states and transitions
 * depend only on the purchase flag, with every transition created through T.
 */
using LanreRen.Core.DocType;

namespace LanreRen.Core.Commerce;

/// <summary>
/// لكل نشاط حزمة مستند واحدة للشراء وواحدة للبيع تشتق اسمها من رمز النشاط.
/// </summary>
public static class ActivityCommercePackRoutes
{
    /// <summary>
    /// The code is trimmed and lower-cased before the suffix is added, so " Farm " yields
    /// "farm.purchase"; a null code throws on Trim.
    /// </summary>
    public static string PurchaseDocType(string activityCode) => activityCode.Trim().ToLowerInvariant() + ".purchase";
    public static string SaleDocType(string activityCode) => activityCode.Trim().ToLowerInvariant() + ".sale";

    /// <summary>
    /// Each call creates a new random Id, so two definitions for the same activity share Name and
    /// Checksum but not Id.
    /// </summary>
    public static DocTypeDefinition Purchase(string activityCode, DateTimeOffset publishedAt)
    {
        return Build(activityCode, PurchaseDocType(activityCode), publishedAt, purchase: true);
    }

    public static DocTypeDefinition Sale(string activityCode, DateTimeOffset publishedAt)
    {
        return Build(activityCode, SaleDocType(activityCode), publishedAt, purchase: false);
    }

    private static DocTypeDefinition Build(string activityCode, string name, DateTimeOffset publishedAt, bool purchase)
    {
        // The checksum uses the activity code exactly as passed, without the trimming and
        // lower-casing applied to Name, so "Farm" gives "Farm-purchase-v2-sla".
        var checksum = activityCode + "-" + (purchase ? "purchase" : "sale") + "-v2-sla";
        if (purchase)
        {
            var def = new DocTypeDefinition
            {
                Id = Guid.NewGuid(),
                Name = name,
                Version = 2,
                Status = "Published",
                Checksum = checksum,
                InitialState = "Draft",
                States = ["Draft", "Submitted", "Approved", "Received", "Inspected", "Posted", "Closed", "Rejected", "Cancelled", "Reversed"],
            };

            // The main purchase path runs Draft, Submitted, Approved, Received, Inspected, Posted,
            // Closed. Rework returns a rejected document to Draft, and Closed, Cancelled and
            // Reversed have no outgoing transition in this table.
            def.Transitions =
            [
                T("Draft", "Submit", "Submitted", 240, true, 360),
                T("Submitted", "Approve", "Approved", 480, true, 720),
                T("Submitted", "Reject", "Rejected"),
                T("Rejected", "Rework", "Draft"),
                T("Approved", "Receive", "Received", 1440, true, 1800),
                T("Received", "PassInspection", "Inspected", 240, true, 360),
                T("Received", "RejectInspection", "Rejected"),
                T("Inspected", "Post", "Posted", 240, true, 360),
                T("Posted", "Close", "Closed"),
                T("Posted", "Reverse", "Reversed"),
                T("Draft", "Cancel", "Cancelled"),
                T("Submitted", "Cancel", "Cancelled")
            ];

            def.PublishedAt = publishedAt;
            return def;
        }

        var doc = new DocTypeDefinition
        {
            Id = Guid.NewGuid(),
            Name = name,
            Version = 2,
            Status = "Published",
            Checksum = checksum,
            InitialState = "Draft",
            States = ["Draft", "Submitted", "Approved", "Reserved", "Delivered", "Posted", "Closed", "Rejected", "Cancelled", "Returned", "Reversed"],
        };

        // The sale table puts ReserveStock between approval and delivery and allows Return only
        // from Delivered. Returned has no outgoing transition.
        doc.Transitions =
        [
            T("Draft", "Submit", "Submitted", 240, true, 360),
            T("Submitted", "Approve", "Approved", 480, true, 720),
            T("Submitted", "Reject", "Rejected"),
            T("Rejected", "Rework", "Draft"),
            T("Approved", "ReserveStock", "Reserved", 240, true, 360),
            T("Reserved", "Deliver", "Delivered", 1440, true, 1800),
            T("Delivered", "Post", "Posted", 240, true, 360),
            T("Posted", "Close", "Closed"),
            T("Delivered", "Return", "Returned"),
            T("Posted", "Reverse", "Reversed"),
            T("Draft", "Cancel", "Cancelled"),
            T("Submitted", "Cancel", "Cancelled")
        ];

        doc.PublishedAt = publishedAt;
        return doc;
    }

    /// <summary>
    /// Transitions built without timing arguments get null durations and no next-step notification,
    /// as with Reject, Cancel, Close and Reverse.
    /// </summary>
    private static StateTransition T(string from, string action, string to, int? expectedDurationMinutes = default, bool notifyNextStep = false, int? escalationAfterMinutes = default) => new()
    {
        From = from,
        Action = action,
        To = to,
        ExpectedDurationMinutes = expectedDurationMinutes,
        NotifyNextStep = notifyNextStep,
        EscalationAfterMinutes = escalationAfterMinutes
    };
}
