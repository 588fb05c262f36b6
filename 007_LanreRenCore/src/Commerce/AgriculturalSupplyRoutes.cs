/*
 * Produces fixed agricultural-supply purchase and sale workflow definitions. Each call returns a
 * new published version-2 definition with a fresh Id, the given publish time and a constant
 * checksum. The state lists and transition tables match the ones ActivityCommercePackRoutes
 * builds; here only the names and checksums are fixed. T fills in the optional SLA minutes and the
 * next-step notification flag for each transition.
 */
using LanreRen.Core.DocType;

namespace LanreRen.Core.Commerce;

public static class AgriculturalSupplyRoutes
{
    /// <summary>
    /// These are lower-case dotted names, the same form that ActivityCommercePackRoutes derives
    /// from an activity code.
    /// </summary>
    public const string PurchaseDocType = "agricultural_supply.purchase";
    public const string SaleDocType = "agricultural_supply.sale";

    public static DocTypeDefinition Purchase(DateTimeOffset publishedAt)
    {
        var def = new DocTypeDefinition
        {
            Id = Guid.NewGuid(),
            Name = PurchaseDocType,
            Version = 2,
            Status = "Published",
            Checksum = "agricultural-supply-purchase-v2-sla-notifications",
            InitialState = "Draft",
            States = ["Draft", "Submitted", "Approved", "Received", "Inspected", "Posted", "Closed", "Rejected", "Cancelled", "Reversed"],
        };

        // Only Draft and Submitted can be cancelled. After approval, the only exits from the main
        // path are RejectInspection, which goes back to Rejected, or Reverse once the document is
        // Posted.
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

    public static DocTypeDefinition Sale(DateTimeOffset publishedAt)
    {
        var def = new DocTypeDefinition
        {
            Id = Guid.NewGuid(),
            Name = SaleDocType,
            Version = 2,
            Status = "Published",
            Checksum = "agricultural-supply-sale-v2-sla-notifications",
            InitialState = "Draft",
            States = ["Draft", "Submitted", "Approved", "Reserved", "Delivered", "Posted", "Closed", "Rejected", "Cancelled", "Returned", "Reversed"],
        };

        // Stock is reserved before delivery. Return leaves from Delivered, before posting, while
        // Reverse leaves from Posted.
        def.Transitions =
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

        def.PublishedAt = publishedAt;
        return def;
    }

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
