/*
 * Tests FiscalPeriodRules.EnsureOpen. A date inside a period whose status is Closed or Locked, in
 * any case and with spaces, fails with CONFLICT naming that period's code. A date inside an open
 * period passes.
 */
using LanreRen.Core.Masters;

namespace LanreRen.Tests.Core;

public class FiscalPeriodRulesTests
{
    /// <summary>
    /// Row 1 hits the closed period's last second, so EndDate is inclusive. Row 4 is the first
    /// instant of open February.
    /// </summary>
    [Theory]
    [InlineData("Closed", "2025-01-31T23:59:59Z", false)]
    [InlineData(" locked ", "2025-01-01T00:00:00Z", false)]
    [InlineData("Open", "2025-01-15T12:00:00Z", true)]
    [InlineData("Closed", "2025-02-01T00:00:00Z", true)]
    public void Nothing_may_be_recorded_inside_a_closed_period(string status, string when, bool open)
    {
        FiscalPeriod[] periods =
        [
            new() { Code = "2025-01", Status = status,
                StartDate = DateTimeOffset.Parse("2025-01-01T00:00:00Z"), EndDate = DateTimeOffset.Parse("2025-01-31T23:59:59Z") },
            new() { Code = "2025-02", Status = "Open",
                StartDate = DateTimeOffset.Parse("2025-02-01T00:00:00Z"), EndDate = DateTimeOffset.Parse("2025-02-28T23:59:59Z") },
        ];

        var result = FiscalPeriodRules.EnsureOpen(periods, DateTimeOffset.Parse(when));

        Assert.Equal(open, result.IsSuccess);
        if (!open)
        {
            Assert.Equal("CONFLICT", result.Error!.Value.Code);
            Assert.Contains("2025-01", result.Error.Value.Message);
        }
    }
}
