/*
 * Validates new wholesale return requests and moves returns through a fixed state machine.
 * ValidateCreate checks required fields and blocks duplicate returns against the same invoice
 * line. Transition allows only listed moves, requires a disposition on every line before
 * Inspected, and requires a posted credit note before Settled, at which point it stamps the
 * settlement time.
 */
using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commerce;

public static class WholesaleReturnRules
{
    public static Result ValidateCreate(WholesaleReturnRequest request, IReadOnlyList<WholesaleReturnRequest> existing)
    {
        if (request.PartyId == Guid.Empty)
            return Result.Fail("VALIDATION", "Customer is required.");
        if (request.Lines.Count == 0)
            return Result.Fail("VALIDATION", "Return requires at least one line.");
        if (request.Lines.Any(l => l.Quantity <= 0))
            return Result.Fail("VALIDATION", "Return quantity must be greater than zero.");

        if (request.SourceInvoiceId is { } invoiceId)
        {
            // Duplicates are sought only among other requests, since the request's own id is
            // skipped, and only among those still active. A conflict requires an existing line
            // with the same product and the same source invoice line as one of the new lines.
            var dup = existing.Any(r =>
                r.Id != request.Id
                && r.SourceInvoiceId == invoiceId
                && r.State is not ("Cancelled" or "Rejected")
                && r.Lines.Any(l => request.Lines.Any(n =>
                    n.ProductId == l.ProductId
                    && n.SourceInvoiceLineId == l.SourceInvoiceLineId)));
            if (dup)
                return Result.Fail("CONFLICT", "Duplicate wholesale return for the same invoice line.");
        }

        return Result.Ok();
    }

    public static Result Transition(WholesaleReturnRequest request, string toState)
    {
        // Settled, Cancelled, Rejected and any unknown state map to an empty list, so no move out
        // of them is allowed.
        var allowed = request.State switch
        {
            "Draft" => new[] { "Submitted", "Cancelled" },
            "Submitted" => new[] { "Approved", "Rejected" },
            "Approved" => new[] { "Received", "Cancelled" },
            "Received" => new[] { "Inspected" },
            "Inspected" => new[] { "Settled" },
            _ => Array.Empty<string>(),
        };

        // The target is compared without regard to case, so "submitted" is accepted.
        if (!allowed.Contains(toState, StringComparer.OrdinalIgnoreCase))
            return Result.Fail("CONFLICT", $"Cannot move return from {request.State} to {toState}.");

        if (string.Equals(toState, "Inspected", StringComparison.OrdinalIgnoreCase))
        {
            if (request.Lines.Any(l => string.IsNullOrWhiteSpace(l.Disposition)))
                return Result.Fail("VALIDATION", "Every return line needs a disposition before inspection close.");
        }

        if (string.Equals(toState, "Settled", StringComparison.OrdinalIgnoreCase))
        {
            if (request.SettledAt.HasValue)
                return Result.Fail("CONFLICT", "Credit note already issued for this return.");
            if (!request.CreditNoteIssued || request.CreditNoteInvoiceId is null)
                return Result.Fail("CONFLICT", "Credit note must be posted before settling the return.");
            // The time is set before the state changes, so a later settle attempt is refused by
            // the check above.
            request.SettledAt = DateTimeOffset.UtcNow;
        }

        // The state is stored with the table's casing, not the caller's.
        request.State = allowed.First(s => string.Equals(s, toState, StringComparison.OrdinalIgnoreCase));
        return Result.Ok();
    }
}
