/*
 * Handles project custody rows through cleanup, status changes and reporting. Normalize brings
 * status words to a fixed casing and floors negative amounts at zero. ValidateTransition and
 * ApplyTransition depend on that casing and should run after it. ApplyTransition always checks the
 * move with ValidateTransition before changing anything. BuildStatement works out the outstanding
 * balance and age for each row, and BuildAging groups the lines that still have a balance into age
 * buckets.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

public static class CustodyRules
{
    public static Result Normalize(ProjectCustody row)
    {
        row.Number = row.Number.Trim();
        row.ProjectCode = row.ProjectCode.Trim();
        // A blank currency falls back to "SAR", the same value as CurrencyCatalog.DefaultCode but
        // written here as a separate literal.
        row.Currency = string.IsNullOrWhiteSpace(row.Currency) ? "SAR" : row.Currency.Trim().ToUpperInvariant();
        row.Purpose = string.IsNullOrWhiteSpace(row.Purpose) ? null : row.Purpose.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        // Status words are recognised in any letter case; anything unrecognised is reset to "Draft".
        row.Status = row.Status?.Trim().ToUpperInvariant() switch
        {
            "ISSUED" => "Issued",
            "SETTLED" => "Settled",
            "RETURNED" => "Returned",
            "CANCELLED" => "Cancelled",
            _ => "Draft",
        };
        // Negative amounts are clamped, e.g. -50 becomes 0.
        row.RequestedAmount = Math.Max(0m, row.RequestedAmount);
        row.IssuedAmount = Math.Max(0m, row.IssuedAmount);
        row.SettledAmount = Math.Max(0m, row.SettledAmount);
        row.ReturnedAmount = Math.Max(0m, row.ReturnedAmount);
        // Normalize never returns a failure.
        return Result.Ok();
    }

    /// <summary>
    /// The action is trimmed but matched case-sensitively, and the status must already use the
    /// casing Normalize produces. Issue needs RequestedAmount above zero. Settle and Return need
    /// SettledAmount or ReturnedAmount set before the call. No case leads out of Settled, Returned
    /// or Cancelled.
    /// </summary>
    public static Result ValidateTransition(ProjectCustody row, string action)
    {
        var normalized = action.Trim();
        return (row.Status, normalized) switch
        {
            ("Draft", "Issue") when row.RequestedAmount > 0 => Result.Ok(),
            ("Issued", "Settle") when row.SettledAmount > 0 => Result.Ok(),
            ("Issued", "Return") when row.ReturnedAmount > 0 => Result.Ok(),
            ("Draft", "Cancel") => Result.Ok(),
            ("Issued", "Cancel") => Result.Ok(),
            _ => Result.Fail("VALIDATION", $"Cannot {normalized} custody in status {row.Status}."),
        };
    }

    public static Result ApplyTransition(ProjectCustody row, string action, DateTimeOffset now)
    {
        var guard = ValidateTransition(row, action);
        if (!guard.IsSuccess)
            return guard;

        // The guard above already limits the action to one of these four words.
        switch (action.Trim())
        {
            case "Issue":
                // The issued amount is copied from the requested amount, replacing any earlier
                // value.
                row.IssuedAmount = row.RequestedAmount;
                row.Status = "Issued";
                row.IssuedAt = now;
                break;
            case "Settle":
                row.Status = "Settled";
                row.SettledAt = now;
                break;
            case "Return":
                row.Status = "Returned";
                // A return stamps SettledAt; there is no separate return timestamp.
                row.SettledAt = now;
                break;
            case "Cancel":
                // Cancelling records no timestamp.
                row.Status = "Cancelled";
                break;
        }

        return Result.Ok();
    }

    /// <summary>
    /// Lines come out newest request first.
    /// </summary>
    public static IReadOnlyList<CustodyStatementLine> BuildStatement(IReadOnlyList<ProjectCustody> rows, DateTimeOffset asOf)
    {
        return rows
            .OrderByDescending(r => r.RequestDate)
            .Select(r =>
            {
                // For Issued, e.g. issued 1000, settled 600 and returned 100 gives 300. For
                // Settled the returned amount is not subtracted, so 1000 − 600 gives 400. Both are
                // floored at zero, and every other status counts as 0.
                var outstanding = r.Status switch
                {
                    "Issued" => Math.Max(0m, r.IssuedAmount - r.SettledAmount - r.ReturnedAmount),
                    "Settled" => Math.Max(0m, r.IssuedAmount - r.SettledAmount),
                    _ => 0m,
                };
                // Age is truncated to whole days, e.g. 45.7 becomes 45. Request dates after asOf
                // give 0.
                var ageDays = (int)Math.Max(0d, (asOf - r.RequestDate).TotalDays);
                return new CustodyStatementLine(
                    r.Id,
                    r.Number,
                    r.EmployeeId,
                    r.Status,
                    r.RequestedAmount,
                    r.IssuedAmount,
                    r.SettledAmount,
                    r.ReturnedAmount,
                    outstanding,
                    r.RequestDate,
                    ageDays);
            })
            .ToList();
    }

    public static IReadOnlyList<CustodyAgingBucket> BuildAging(IReadOnlyList<ProjectCustody> rows, DateTimeOffset asOf)
    {
        // Only lines with a positive balance count toward any bucket.
        var lines = BuildStatement(rows, asOf).Where(l => l.Outstanding > 0).ToList();
        int InBucket(int min, int? max) => lines.Count(l => l.AgeDays >= min && (max is null || l.AgeDays <= max));
        decimal SumBucket(int min, int? max) => lines
            .Where(l => l.AgeDays >= min && (max is null || l.AgeDays <= max))
            .Sum(l => l.Outstanding);

        // Bounds are inclusive and ages are whole numbers, so each non-negative age lands in
        // exactly one bucket. "90+" starts at 91.
        return
        [
            new CustodyAgingBucket("0-30", InBucket(0, 30), SumBucket(0, 30)),
            new CustodyAgingBucket("31-60", InBucket(31, 60), SumBucket(31, 60)),
            new CustodyAgingBucket("61-90", InBucket(61, 90), SumBucket(61, 90)),
            new CustodyAgingBucket("90+", InBucket(91, null), SumBucket(91, null)),
        ];
    }

    /// <summary>
    /// One line per custody row, carrying the derived Outstanding and AgeDays.
    /// </summary>
    public sealed record CustodyStatementLine(
        Guid CustodyId,
        string Number,
        Guid EmployeeId,
        string Status,
        decimal RequestedAmount,
        decimal IssuedAmount,
        decimal SettledAmount,
        decimal ReturnedAmount,
        decimal Outstanding,
        DateTimeOffset RequestDate,
        int AgeDays);

    /// <summary>
    /// Label, number of custody lines, and their summed outstanding balance.
    /// </summary>
    public sealed record CustodyAgingBucket(string Bucket, int Count, decimal Outstanding);
}
