/*
 * Checks a wholesale cash collection against open invoices and, when every check passes, marks it
 * settled with the total allocated. Unallocated then reports how much of the collection is still
 * unassigned.
 */
using LanreRen.BuildingBlocks;
namespace LanreRen.Core.Commerce;

public static class WholesaleCollectionRules
{
    /// <summary>
    /// Checks run in order and the first failure returns, so the settlement is changed only when
    /// all of them pass; an empty allocation list passes and settles with zero allocated.
    /// </summary>
    public static Result Allocate(WholesaleCollectionSettlement settlement, IReadOnlyList<(Guid InvoiceId, decimal Outstanding)> invoices)
    {
        if (settlement.Amount <= 0)
            return Result.Fail("VALIDATION", "Collection amount must be greater than zero.");
        if (settlement.ReturnedInstrument)
            return Result.Fail("CONFLICT", "Returned cheque / instrument cannot be allocated.");

        if (settlement.Allocations.Any(a => a.Amount <= 0))
            return Result.Fail("VALIDATION", "Allocation amounts must be greater than zero.");

        var total = settlement.Allocations.Sum(a => a.Amount);
        // A cent of tolerance absorbs rounding: with an amount of 100, allocations summing to
        // 100.01 pass but 100.02 fail.
        if (total > settlement.Amount + 0.01m)
            return Result.Fail("VALIDATION", "Allocated amount cannot exceed collection amount.");

        foreach (var allocation in settlement.Allocations)
        {
            var inv = invoices.FirstOrDefault(i => i.InvoiceId == allocation.InvoiceId);
            // FirstOrDefault on a tuple list yields a default tuple whose id is Guid.Empty, which
            // is how a missing invoice is detected.
            if (inv.InvoiceId == Guid.Empty)
                return Result.Fail("NOT_FOUND", "Invoice not found for allocation.");
            // All allocations to the same invoice are summed, so two lines of 60 against an
            // invoice with 100 outstanding fail even though each fits.
            if (settlement.Allocations.Where(a => a.InvoiceId == allocation.InvoiceId).Sum(a => a.Amount) > inv.Outstanding + 0.01m)
                return Result.Fail("VALIDATION", "Allocation exceeds invoice outstanding.");
        }

        settlement.AllocatedAmount = total;
        settlement.State = "Settled";
        return Result.Ok();
    }

    /// <summary>
    /// The result is clamped at zero, so it never goes negative when the allocated total slightly
    /// exceeds the amount.
    /// </summary>
    public static decimal Unallocated(WholesaleCollectionSettlement settlement) =>
        Math.Max(0m, settlement.Amount - settlement.AllocatedAmount);
}
