/*
 * Checks that a due date is the invoice date plus the term's days, that zero or negative days give
 * the invoice date itself, and that normalizing a term refuses negative days.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class PaymentTermRulesTests
{
    /// <summary>
    /// 30 days from 15 January lands on 14 February, keeping the hour and the +02:00 offset.
    /// </summary>
    [Theory]
    [InlineData(30, "2025-02-14T10:00:00+02:00")]
    [InlineData(0, "2025-01-15T10:00:00+02:00")]
    [InlineData(-5, "2025-01-15T10:00:00+02:00")]
    public void An_invoice_falls_due_its_terms_days_after_its_date_and_never_before(int dueDays, string expected)
    {
        var invoiceDate = DateTimeOffset.Parse("2025-01-15T10:00:00+02:00");

        Assert.Equal(DateTimeOffset.Parse(expected), PaymentTermRules.DueDate(invoiceDate, dueDays));
        Assert.Equal(dueDays >= 0, PaymentTermRules.Normalize(new PaymentTerm { Code = "N30", Name = "Net", DueDays = dueDays }).IsSuccess);
    }
}
