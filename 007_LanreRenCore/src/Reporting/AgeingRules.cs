namespace LanreRen.Core.Reporting;

/// <summary>Receivables ageing: whole days past the due date (compared on UTC calendar days)
/// and the age band a day count falls into.</summary>
public static class AgeingRules
{
    /// <summary>
    /// Time of day is dropped before subtracting, and a due date still ahead gives negative days.
    /// </summary>
    public static int DaysOverdue(DateTimeOffset asOn, DateTimeOffset due)
        => (int)Math.Floor((asOn.UtcDateTime.Date - due.UtcDateTime.Date).TotalDays);

    /// <summary>
    /// Not-yet-due negatives fall in b0; exactly 90 days is b61.
    /// </summary>
    public static string Bucket(int days) => days switch
    {
        <= 30 => "b0",
        <= 60 => "b31",
        <= 90 => "b61",
        _ => "b90",
    };
}
