/*
 * Builds two published workflow definitions, agricultural purchase and sale, each a state machine
 * that starts at Draft and gets its transitions from the private T helper. Each call creates a new
 * Guid id, so repeated calls give definitions that share name, version and checksum but differ in
 * id. Main-path steps carry an expected duration, next-step notification and a later escalation
 * time. Side exits such as reject, rework, cancel, close, reverse and return carry none of these.
 */
using LanreRen.Core.DocType;

namespace LanreRen.Core.Commerce;

/// <summary>دفتری‌های تجارت کشاورزی (مسیر مستقل از توزیع).</summary>
public static class AgricultureRoutes
{
    public const string PurchaseDocType = "agriculture.purchase";
    public const string SaleDocType = "agriculture.sale";

    /// <summary>
    /// Main path: Draft, Submitted, Approved, Received, Inspected, Posted, then Closed or Reversed.
    /// A failed inspection and a submission reject both lead to Rejected, and Rework returns
    /// Rejected to Draft. Cancel is allowed only from Draft or Submitted. Closed, Cancelled and
    /// Reversed have no outgoing transition. Escalation always exceeds the expected duration; for
    /// example, Receive expects 1440 minutes (one day) and escalates at 1800.
    /// </summary>
    public static DocTypeDefinition Purchase(DateTimeOffset publishedAt) => new()
    {
        Id = Guid.NewGuid(), Name = PurchaseDocType, Version = 2, Status = "Published", Checksum = "agriculture-purchase-v2-sla-notifications",
        InitialState = "Draft",
        States = ["Draft", "Submitted", "Approved", "Received", "Inspected", "Posted", "Closed", "Rejected", "Cancelled", "Reversed"],
        Transitions =
        [
            T("Draft", "Submit", "Submitted", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Submitted", "Approve", "Approved", 480, notifyNextStep: true, escalationAfterMinutes: 720),
            T("Submitted", "Reject", "Rejected"),
            T("Rejected", "Rework", "Draft"),
            T("Approved", "Receive", "Received", 1440, notifyNextStep: true, escalationAfterMinutes: 1800),
            T("Received", "PassInspection", "Inspected", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Received", "RejectInspection", "Rejected"),
            T("Inspected", "Post", "Posted", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Posted", "Close", "Closed"),
            T("Posted", "Reverse", "Reversed"),
            T("Draft", "Cancel", "Cancelled"),
            T("Submitted", "Cancel", "Cancelled")
        ],
        PublishedAt = publishedAt
    };

    /// <summary>
    /// Same approval stages as Purchase, but stock is reserved and then delivered instead of
    /// received and inspected. Return leaves only from Delivered, before posting, and Returned has
    /// no outgoing transition.
    /// </summary>
    public static DocTypeDefinition Sale(DateTimeOffset publishedAt) => new()
    {
        Id = Guid.NewGuid(), Name = SaleDocType, Version = 2, Status = "Published", Checksum = "agriculture-sale-v2-sla-notifications",
        InitialState = "Draft",
        States = ["Draft", "Submitted", "Approved", "Reserved", "Delivered", "Posted", "Closed", "Rejected", "Cancelled", "Returned", "Reversed"],
        Transitions =
        [
            T("Draft", "Submit", "Submitted", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Submitted", "Approve", "Approved", 480, notifyNextStep: true, escalationAfterMinutes: 720),
            T("Submitted", "Reject", "Rejected"),
            T("Rejected", "Rework", "Draft"),
            T("Approved", "ReserveStock", "Reserved", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Reserved", "Deliver", "Delivered", 1440, notifyNextStep: true, escalationAfterMinutes: 1800),
            T("Delivered", "Post", "Posted", 240, notifyNextStep: true, escalationAfterMinutes: 360),
            T("Posted", "Close", "Closed"),
            T("Delivered", "Return", "Returned"),
            T("Posted", "Reverse", "Reversed"),
            T("Draft", "Cancel", "Cancelled"),
            T("Submitted", "Cancel", "Cancelled")
        ],
        PublishedAt = publishedAt
    };

    /// <summary>
    /// With only three arguments, the optional parameters fall back to null and false, so the
    /// transition has no SLA, no escalation and no notification.
    /// </summary>
    private static StateTransition T(string from, string action, string to, int? expectedDurationMinutes = null, bool notifyNextStep = false, int? escalationAfterMinutes = null)
        => new() { From = from, Action = action, To = to, ExpectedDurationMinutes = expectedDurationMinutes, NotifyNextStep = notifyNextStep, EscalationAfterMinutes = escalationAfterMinutes };
}
