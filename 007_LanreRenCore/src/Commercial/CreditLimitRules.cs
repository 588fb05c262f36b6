/*
 * Decides whether a party's credit limit can absorb a new amount by adding it to what the party
 * still owes on its posted sales invoices.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Crm;

namespace LanreRen.Core.Commercial;

public static class CreditLimitRules
{
    /// <summary>
    /// Checks if the party can accommodate an additional exposure (e.g. a new invoice amount).
    /// </summary>
    public static Result Validate(
        Party party,
        IEnumerable<CommercialInvoice> postedSales,
        decimal additionalExposure)
    {
        // A limit of zero or below means no limit, so the invoices are not read.
        if (party.CreditLimit <= 0m)
            return Result.Ok(); // unlimited

        var outstanding = postedSales
            .Where(i => i.PartyId == party.Id
                        && i.Direction == "Sales"
                        && i.State == "Posted")
            .Sum(PaymentAllocator.OutstandingOf);

        // Negative exposure counts as zero, and 0.01 slack applies: limit 1000 with 900
        // outstanding accepts 100.01 but refuses 100.02.
        if (outstanding + Math.Max(0, additionalExposure) > party.CreditLimit + 0.01m)
            return Result.Fail("CONFLICT",
                $"Credit limit exceeded for {party.Code}. Limit={party.CreditLimit:0.##} Outstanding={outstanding:0.##} New={additionalExposure:0.##}");

        return Result.Ok();
    }
}
