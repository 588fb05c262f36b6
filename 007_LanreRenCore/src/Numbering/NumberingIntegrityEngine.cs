/*
 * Audits existing document numbers against numbering schemes and counters without changing
 * anything. Scan groups rows by document type, ignoring case, and reports blank numbers,
 * duplicates, numbers not matching the scheme's regex, and periods whose stored counter is below
 * the highest trailing number in use. PlanCounterSync computes the counter values that would close
 * that drift. Both rely on TrailingNumber to read the sequence from the end of each number. A type
 * without a configured scheme is checked against NumberingRules.DefaultFor.
 */
using System.Text.RegularExpressions;

namespace LanreRen.Core.Numbering;

public static class NumberingIntegrityEngine
{
    public static NumberingIntegrityReport Scan(
        IReadOnlyList<NumberedRow> rows,
        IReadOnlyDictionary<string, NumberingScheme> schemes,
        IReadOnlyDictionary<(string CounterKey, int Period), long> counters )
    {
        var issues = new List<NumberingIssue>();

        foreach( var group in rows.GroupBy( static r => r.DocType, StringComparer.OrdinalIgnoreCase ) )
        {
            var type = group.Key;
            var scheme = schemes.TryGetValue( type, out var configured ) ? configured : NumberingRules.DefaultFor( type );

            // Blank numbers are counted once per type as a single issue and excluded from every
            // later check.
            var blanks = group.Count( static r => string.IsNullOrWhiteSpace( r.Number ) );
            if( blanks > 0 )
                issues.Add( new NumberingIssue( "MISSING_NUMBER", "High", type, string.Empty, blanks, $"{blanks} مستند بدون رقم." ) );

            var assigned = group.Where( static r => !string.IsNullOrWhiteSpace( r.Number ) ).ToList();

            // Duplicates — a number must identify exactly one document.
            foreach( var dup in assigned.GroupBy( static r => r.Number.Trim(), StringComparer.OrdinalIgnoreCase ).Where( static g => g.Count() > 1 ) )
                issues.Add( new NumberingIssue( "DUPLICATE_NUMBER", "High", type, dup.Key, dup.Count(), $"الرقم «{dup.Key}» مستخدم {dup.Count()} مرات." ) );

            // Format — count rows that don't match the scheme shape. Shown, never rewritten.
            var pattern = new Regex( NumberingRules.PatternOf( scheme ), RegexOptions.IgnoreCase );
            // Numbers are trimmed before matching, and the regex ignores case, so a lowercase
            // prefix still matches.
            var malformed = assigned.Count( r => !pattern.IsMatch( r.Number.Trim() ) );
            if( malformed > 0 )
                issues.Add( new NumberingIssue( "INVALID_FORMAT", "Low", type, string.Empty, malformed, $"{malformed} رقم لا يطابق النمط المُعد «{scheme.Prefix}». أرقام قديمة أو يدوية." ) );

            // Drift — a counter lagging the highest number in use re-issues numbers on the next save.
            foreach( var byPeriod in assigned.GroupBy( static r => r.Period ) )
            {
                // Numbers with no trailing digits, or whose digits parse to zero, yield 0 and are
                // dropped, so a period holding only such numbers is skipped.
                var highest = byPeriod.Select( static r => TrailingNumber( r.Number ) ).Where( static n => n > 0 ).ToList();
                if( highest.Count == 0 )
                    continue;

                var max = highest.Max();
                // The counter is looked up by the group's document type and period, and a missing
                // counter counts as 0, so any numbered period without one is reported as drift.
                // Example: numbers ending 7, 12 and 9 with counter 10 give a max of 12 and a gap
                // of 2.
                var counter = counters.TryGetValue( (type, byPeriod.Key), out var c ) ? c : 0;

                if( counter < max )
                    issues.Add( new NumberingIssue( "COUNTER_DRIFT", "High", type, byPeriod.Key.ToString(), (int)(max - counter), $"العدّاد ({counter}) متأخر عن أعلى رقم مستخدم ({max}) — قد يولّد أرقاماً مكررة." ) );
            }
        }

        // The report's total counts every input row, blanks included.
        return new NumberingIntegrityReport( issues, rows.Count );
    }

    /// <summary>Counters to raise so the next allocation continues past the highest number in use. Read-only.</summary>
    public static IReadOnlyDictionary<(string CounterKey, int Period), long> PlanCounterSync(
        IReadOnlyList<NumberedRow> rows,
        IReadOnlyDictionary<(string CounterKey, int Period), long> counters )
    {
        var plan = new Dictionary<(string CounterKey, int Period), long>();

        // Unlike Scan, this groups by the exact (DocType, Period) pair with default ordinal string
        // equality. That pair is also the key looked up in counters and written to the plan.
        foreach( var byScope in rows.Where( static r => !string.IsNullOrWhiteSpace( r.Number ) ).GroupBy( static r => (r.DocType, r.Period) ) )
        {
            var highest = byScope.Select( static r => TrailingNumber( r.Number ) ).DefaultIfEmpty( 0 ).Max();

            if( highest <= 0 )
                continue;

            var counter = counters.TryGetValue( byScope.Key, out var c ) ? c : 0;

            // Only counters that would lag are included, so an empty plan means no change. The
            // planned value is the highest number itself, not one past it.
            if( highest > counter )
                plan[byScope.Key] = highest;
        }

        return plan;
    }

    /// <summary>The run of digits at the end of the number — where the counter lives in every shape.</summary>
    public static long TrailingNumber( string number )
    {
        // Trailing whitespace is ignored, then any trailing non-digits are skipped before the
        // digit run is taken. Example: "INV-0007-A " skips the space, "A" and "-", keeps "0007"
        // and returns 7. "PR-2026-00042" returns 42, not 2026.
        var span = number.AsSpan().TrimEnd();
        var end = span.Length;

        while( end > 0 && !char.IsAsciiDigit( span[end - 1] ) )
            end--;

        var start = end;

        while( start > 0 && char.IsAsciiDigit( span[start - 1] ) )
            start--;

        // No digits at all, or a run too long for a long, returns 0.
        return start != end && long.TryParse( span[start..end], out var value ) ? value : 0;
    }
}
