/*
 * Finds the party that settles an invoice, and renumbers and checks the invoice's payment schedule
 * against its gross total.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Commercial;

public static class PaymentScheduleRules
{
    /// <summary>
    /// Uses the payer when it is set and not Guid.Empty, otherwise the invoice party.
    /// </summary>
    public static Guid SettlingPartyId(CommercialInvoice invoice)
        => invoice.PayerPartyId is { } payer && payer != Guid.Empty ? payer : invoice.PartyId;

    public static Result Normalize(CommercialInvoice invoice)
    {
        invoice.PaymentSchedules ??= new List<CommercialInvoicePaymentSchedule>();
        if (invoice.PaymentSchedules.Count == 0)
            return Result.Ok();

        var no = 1;
        // Rows are sorted by due date, then by old line number, and numbered from 1. Each row is
        // renumbered before it is checked, so an early failure leaves the rows numbered up to that
        // point.
        foreach (var row in invoice.PaymentSchedules.OrderBy(r => r.DueDate).ThenBy(r => r.LineNo).ToList())
        {
            row.LineNo = no++;
            if (row.DueDate == default)
                return Result.Fail("VALIDATION", "Payment schedule due date is required.");
            if (row.Amount <= 0)
                return Result.Fail("VALIDATION", "Payment schedule amounts must be greater than zero.");
        }

        invoice.PaymentSchedules = invoice.PaymentSchedules.OrderBy(r => r.LineNo).ToList();

        var gross = invoice.RoundedTotal > 0 ? invoice.RoundedTotal : invoice.Total;
        // Both sides are rounded to two places with ties away from zero, so a gross of 99.995 must
        // be matched by schedules summing to 100.00.
        var scheduled = Math.Round(invoice.PaymentSchedules.Sum(r => r.Amount), 2, MidpointRounding.AwayFromZero);
        var expected = Math.Round(gross, 2, MidpointRounding.AwayFromZero);
        if (scheduled != expected)
            return Result.Fail("VALIDATION", "Payment schedule must equal the rounded invoice total.");

        return Result.Ok();
    }
}
