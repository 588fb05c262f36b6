/*
 * Decides whether a party may take on more wholesale credit exposure, and records decisions on
 * credit limit increase requests. Evaluate sums what is still owed on the party's posted sales
 * invoices and adds the new exposure. It then tests the result against the party's credit limit
 * and optional profile settings, and returns a decision of "Allow", "RequireApproval" or "Block"
 * together with the figures it used. Evaluate changes nothing. ApproveIncrease changes both the
 * request and the party's limit, while RejectIncrease changes only the request.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;

namespace LanreRen.Core.Commerce;

/// <summary>
/// Projected is always Outstanding plus Additional, and Blocked is true only when the profile's
/// credit block flag decided the result.
/// </summary>
public sealed record WholesaleCreditEvaluation(
    string Decision,
    decimal Limit,
    decimal Outstanding,
    decimal Additional,
    decimal Projected,
    bool Blocked,
    string Message);

public static class WholesaleCreditEngine
{
    /// <summary>
    /// Checks run in a fixed order: explicit block, missing limit, overdue invoices, over limit,
    /// then warning threshold, and the first that applies returns. canOverride passes the overdue,
    /// over-limit and warning checks but never an explicit block.
    /// </summary>
    public static WholesaleCreditEvaluation Evaluate(
        Party party,
        WholesaleCreditProfile? profile,
        IEnumerable<CommercialInvoice> postedSales,
        decimal additionalExposure,
        bool canOverride = false,
        DateTimeOffset? asOf = null)
    {
        var clock = asOf ?? DateTimeOffset.UtcNow;
        // The party, direction and state filter is applied here, so callers may pass a wider
        // invoice list.
        var opens = postedSales
            .Where(i => i.PartyId == party.Id && i.Direction == "Sales" && i.State == "Posted")
            .ToList();

        var outstanding = opens.Sum(PaymentAllocator.OutstandingOf);
        // A negative exposure is clamped to zero, so it can never pull the projected balance below
        // what is already outstanding.
        var additional = Math.Max(0m, additionalExposure);
        var projected = outstanding + additional;

        var state = profile?.RiskStatus ?? "Normal";
        var blocked = profile?.CreditBlocked == true;
        var limit = party.CreditLimit;
        // A missing warning percent, or one outside 0 (exclusive) to 100, falls back to 90; for
        // example 0 or 120 both become 90.
        var warning = profile?.WarningPercent is > 0 and <= 100 ? profile.WarningPercent : 90m;
        var creditDays = profile?.CreditDays ?? 0;

        if (blocked)
            return new WholesaleCreditEvaluation("Block", limit, outstanding, additional, projected, true, $"Credit is blocked for {party.Code}.");

        // A zero or negative limit turns off limit control, and the result then reports the limit
        // as 0.
        if (limit <= 0m)
            return new WholesaleCreditEvaluation("Allow", 0m, outstanding, additional, projected, false, "No credit limit configured — cash or open account.");

        // creditDays only switches the overdue check on and appears in the message; whether an
        // invoice is overdue comes from its own DueDate.
        if (creditDays > 0)
        {
            var overdue = opens.Any(i =>
            {
                // Balances of one cent or less count as settled.
                if (PaymentAllocator.OutstandingOf(i) <= 0.01m) return false;
                if (i.DueDate is not { } dueAt || dueAt >= clock) return false;
                return (clock - dueAt).TotalDays > 0;
            });

            if (overdue && !canOverride)
            {
                return new WholesaleCreditEvaluation(
                    "RequireApproval",
                    limit,
                    outstanding,
                    additional,
                    projected,
                    false,
                    $"Open AR past credit days ({creditDays}) for {party.Code}.");
            }
        }

        // The cent of tolerance means that with a limit of 1000, a projection of 1000.01 passes
        // and 1000.02 does not.
        if (projected > limit + 0.01m)
        {
            if (canOverride)
                return new WholesaleCreditEvaluation("Allow", limit, outstanding, additional, projected, false, $"Authorized override — projected {projected:0.##} exceeds limit {limit:0.##}.");

            // Risk states "High" and "Watch" turn an over-limit result into "Block", but the
            // Blocked flag stays false, because that flag reflects only the profile block.
            if (string.Equals(state, "High", StringComparison.OrdinalIgnoreCase) || string.Equals(state, "Watch", StringComparison.OrdinalIgnoreCase))
                return new WholesaleCreditEvaluation("Block", limit, outstanding, additional, projected, false, $"Credit exceeded for high-risk customer {party.Code}. Limit={limit:0.##} Projected={projected:0.##}.");

            return new WholesaleCreditEvaluation("RequireApproval", limit, outstanding, additional, projected, false, $"Credit approval required for {party.Code}. Limit={limit:0.##} Projected={projected:0.##}.");
        }

        // Example: a limit of 1000 at 90% gives a threshold of 900, so a projection of 950 needs
        // approval unless the caller can override.
        var threshold = limit * (warning / 100m);
        if (projected > threshold + 0.01m && !canOverride)
            return new WholesaleCreditEvaluation("RequireApproval", limit, outstanding, additional, projected, false, $"Credit warning ({warning:0.##}% of limit) for {party.Code}. Threshold={threshold:0.##} Projected={projected:0.##}.");

        return new WholesaleCreditEvaluation("Allow", limit, outstanding, additional, projected, false, "Within wholesale credit limit.");
    }

    /// <summary>
    /// Only Draft or Submitted requests can be approved. The positive check runs after the
    /// comparison, so a current limit of -50 with a requested limit of -10 passes the first check
    /// but fails the second.
    /// </summary>
    public static Result ApproveIncrease(WholesaleCreditIncreaseRequest request, Party party, DateTimeOffset now)
    {
        if (request.State is not ("Draft" or "Submitted"))
            return Result.Fail("CONFLICT", $"Cannot approve credit request in state {request.State}.");
        if (request.RequestedLimit <= request.CurrentLimit)
            return Result.Fail("VALIDATION", "Requested limit must exceed the current limit.");
        if (request.RequestedLimit <= 0m)
            return Result.Fail("VALIDATION", "Requested limit must be positive.");

        request.State = "Approved";
        request.DecidedAt = now;
        // A note already on the request is kept, and "Approved" is used only when it is blank.
        request.DecisionNote = string.IsNullOrWhiteSpace(request.DecisionNote) ? "Approved" : request.DecisionNote;

        party.CreditLimit = request.RequestedLimit;
        party.UpdatedAt = now;

        return Result.Ok();
    }

    /// <summary>
    /// The same state guard as approval applies, and the party is left unchanged; a blank note
    /// becomes "Rejected" and any other note is trimmed.
    /// </summary>
    public static Result RejectIncrease(WholesaleCreditIncreaseRequest request, DateTimeOffset now, string? note = null)
    {
        if (request.State is not ("Draft" or "Submitted"))
            return Result.Fail("CONFLICT", $"Cannot reject credit request in state {request.State}.");

        request.State = "Rejected";
        request.DecidedAt = now;
        request.DecisionNote = string.IsNullOrWhiteSpace(note) ? "Rejected" : note.Trim();
        return Result.Ok();
    }
}
