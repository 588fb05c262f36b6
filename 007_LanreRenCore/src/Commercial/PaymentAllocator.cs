/*
 * Checks a payment's invoice allocations and then applies them. Apply calls Validate first and
 * changes nothing unless every allocation passes, so either all invoices are updated or none are.
 * Both methods take the invoice gross as the rounded total when it is positive, and the plain
 * total otherwise.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class PaymentAllocator
{
    /// <summary>
    /// Once any paid or outstanding amount is stored, the stored OutstandingAmount is returned as
    /// is. Only an untouched invoice is computed from its gross: Total 100, nothing paid, gives
    /// 100.
    /// </summary>
    public static decimal OutstandingOf(CommercialInvoice invoice)
    {
        var gross = invoice.RoundedTotal > 0 ? invoice.RoundedTotal : invoice.Total;
        if (invoice.PaidAmount > 0 || invoice.OutstandingAmount > 0)
            return invoice.OutstandingAmount;
        return Math.Max(0, gross - invoice.PaidAmount);
    }

    public static Result Validate(CommercialPayment payment, IReadOnlyList<CommercialInvoice> invoices)
    {
        if (payment.Amount <= 0)
            return Result.Fail("VALIDATION", "Payment amount must be greater than zero.");
        if (payment.Allocations.Count == 0)
            return Result.Fail("VALIDATION", "Payment requires at least one invoice allocation.");
        if (payment.Allocations.Any(a => a.Amount <= 0))
            return Result.Fail("VALIDATION", "Allocation amounts must be greater than zero.");
        // An allocation total below the payment amount is accepted and leaves part of the payment
        // unallocated.
        if (payment.Allocations.Sum(a => a.Amount) > payment.Amount)
            return Result.Fail("VALIDATION", "Allocated amount cannot exceed payment amount.");

        foreach (var allocation in payment.Allocations)
        {
            var invoice = invoices.FirstOrDefault(i => i.Id == allocation.InvoiceId);
            if (invoice is null)
                return Result.Fail("VALIDATION", "Allocation invoice was not found.");
            // Compares against the payer party when the invoice has one, otherwise against the
            // invoice party.
            if (PaymentScheduleRules.SettlingPartyId(invoice) != payment.PartyId)
                return Result.Fail("VALIDATION", "Allocation invoice belongs to another party.");
            if (invoice.State != "Posted")
                return Result.Fail("VALIDATION", "Only posted invoices can receive payment.");
            // Receive must pair with Sales invoices, and every other direction must pair with a
            // non-Sales invoice. For example, Receive against Purchase fails, and so does Pay
            // against Sales.
            if (string.Equals(payment.Direction, "Receive", StringComparison.OrdinalIgnoreCase)
                != string.Equals(invoice.Direction, "Sales", StringComparison.OrdinalIgnoreCase))
                return Result.Fail("VALIDATION", "Receive payments allocate to sales invoices; pay allocates to purchase invoices.");
            // Allocation lines for the same invoice are added together, so two lines of 60 against
            // an outstanding 100 fail at 120.
            if (payment.Allocations.Where(a => a.InvoiceId == allocation.InvoiceId).Sum(a => a.Amount) > OutstandingOf(invoice))
                return Result.Fail("VALIDATION", "Allocation exceeds invoice outstanding.");
        }

        return Result.Ok();
    }

    public static Result Apply(CommercialPayment payment, IReadOnlyList<CommercialInvoice> invoices)
    {
        var validation = Validate(payment, invoices);
        if (!validation.IsSuccess)
            return validation;

        foreach (var allocation in payment.Allocations)
        {
            // Validate has already found each invoice, so First does not throw here.
            var invoice = invoices.First(i => i.Id == allocation.InvoiceId);
            invoice.PaidAmount += allocation.Amount;
            var gross = invoice.RoundedTotal > 0 ? invoice.RoundedTotal : invoice.Total;
            invoice.OutstandingAmount = Math.Max(0, gross - invoice.PaidAmount);
        }

        return Result.Ok();
    }
}
