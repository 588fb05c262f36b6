using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>Period-close enforcement: nothing may be recorded inside a closed period.</summary>
public static class FiscalPeriodRules
{
    /// <summary>Closed and Locked (any casing) count as closed; every other status is open.</summary>
    public static bool IsClosed(FiscalPeriod period) =>
        string.Equals(period.Status?.Trim(), "Closed", StringComparison.OrdinalIgnoreCase)
        || string.Equals(period.Status?.Trim(), "Locked", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Fails with CONFLICT when a closed period covers <paramref name="when"/> (both ends
    /// inclusive). A moment no period covers is open.
    /// </summary>
    public static Result EnsureOpen(IEnumerable<FiscalPeriod> periods, DateTimeOffset when)
    {
        var closed = periods.FirstOrDefault(p => IsClosed(p) && p.StartDate <= when && when <= p.EndDate);
        return closed is null
            ? Result.Ok()
            : Result.Fail("CONFLICT", $"الفترة المالية {closed.Code} مغلقة — لا يمكن التسجيل فيها.");
    }
}
