/*
 * Builds, checks and applies numbering schemes. DefaultFor derives a scheme from the document type
 * registry's default shape. Normalize trims and canonicalizes a scheme in place, then validates it
 * and returns the first failure. ScopeOf picks the counter key and period to allocate from,
 * Advance moves the counter, and Format renders the number. PatternOf gives the matching regex
 * that the integrity scan uses to flag numbers of other shapes. Advance never starts below
 * StartNumber: from counter 0 with StartNumber 100 and Increment 1 it returns 100.
 */
using System.Text.RegularExpressions;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Numbering;

public static class NumberingRules
{
    /// <summary>
    /// These digit bounds are enforced by Normalize. Format pads to Digits but does not cut longer
    /// sequences.
    /// </summary>
    public const int MaxDigits = 12;
    public const int MinDigits = 1;

    public static NumberingScheme DefaultFor( string docType )
    {
        // Only a year-bearing default shape resets yearly, so a default scheme never resets by a
        // year its numbers don't show.
        var shape = DocumentTypeRegistry.DefaultShape( docType );

        return new NumberingScheme
        {
            DocType = docType,
            Prefix = shape.Prefix,
            Separator = "-",
            Digits = shape.Digits,
            StartNumber = 1,
            Increment = 1,
            ResetRule = shape.IncludeYear ? "Year" : "None",
            IncludeYear = shape.IncludeYear,
            Active = true,
        };
    }

    public static Result Normalize( NumberingScheme scheme )
    {
        // Fields are rewritten before any check, so even a scheme that fails validation comes back
        // trimmed, upper-cased and with its reset rule canonicalized.
        scheme.DocType = ( scheme.DocType ?? string.Empty ).Trim();
        scheme.Prefix = ( scheme.Prefix ?? string.Empty ).Trim().ToUpperInvariant();
        scheme.Suffix = Blank( scheme.Suffix )?.ToUpperInvariant();
        scheme.Activity = Blank( scheme.Activity );
        scheme.Notes = Blank( scheme.Notes );
        // Unknown or empty reset rules become Year here, which the next step may lower to None.
        scheme.ResetRule = NumberingResetRule.Canonical( scheme.ResetRule );
        // A number without the year never resets by year, as in DefaultFor; else numbers repeat.
        if( scheme.ResetRule == NumberingResetRule.Year && !scheme.IncludeYear )
            scheme.ResetRule = NumberingResetRule.None;
        // Null becomes "-", but an empty or whitespace separator stays empty, which Format and
        // PatternOf treat as joining parts directly.
        scheme.Separator = scheme.Separator == null ? "-" : scheme.Separator.Trim();

        if( string.IsNullOrWhiteSpace( scheme.DocType ) )
            return Result.Fail( "VALIDATION", "نوع المستند مطلوب." );

        if( !DocumentTypeRegistry.IsRegistered( scheme.DocType ) )
            return Result.Fail( "VALIDATION", "نوع المستند «" + scheme.DocType + "» غير مسجّل في سجل أنواع المستندات." );

        if( string.IsNullOrWhiteSpace( scheme.Prefix ) )
            return Result.Fail( "VALIDATION", "بادئة الترقيم مطلوبة." );

        if( !scheme.Prefix.All( IsCodeChar ) )
            return Result.Fail( "VALIDATION", "البادئة تقبل الحروف والأرقام والشرطة فقط." );

        if( scheme.Suffix is { } suffix && !suffix.All( IsCodeChar ) )
            return Result.Fail( "VALIDATION", "اللاحقة تقبل الحروف والأرقام والشرطة فقط." );

        // Allowed separators are a single one of - / . _, or none at all.
        if( scheme.Separator.Length > 1 || ( scheme.Separator.Length == 1 && !"-/._".Contains( scheme.Separator ) ) )
            return Result.Fail( "VALIDATION", "الفاصل يجب أن يكون - أو / أو . أو _ أو فارغاً." );

        if( scheme.Digits is < MinDigits or > MaxDigits )
            return Result.Fail( "VALIDATION", $"عدد الخانات يجب أن يكون بين {MinDigits} و {MaxDigits}." );

        if( scheme.StartNumber < 0 )
            return Result.Fail( "VALIDATION", "رقم البداية لا يمكن أن يكون سالباً." );

        if( scheme.Increment < 1 )
            return Result.Fail( "VALIDATION", "مقدار الزيادة يجب أن يكون 1 على الأقل." );

        // This is reached with Month only when IncludeYear is false, so a monthly rule without the
        // year always fails. The Year rule was already lowered to None above instead of failing.
        if( scheme.ResetRule == "Month" && !scheme.IncludeYear )
            return Result.Fail( "VALIDATION", "التصفير الشهري يتطلب إدراج السنة في الرقم." );

        return Result.Ok();
    }

    /// <summary>The counter key and period a scheme allocates from at the given moment.</summary>
    public static NumberingScope ScopeOf( NumberingScheme scheme, DateTimeOffset now, string? branchCode )
    {
        var key = scheme.DocType;

        // With branch scoping and branch code "cai", a key of "INV" becomes "INV@CAI", giving each
        // branch its own counter. Without a branch code the shared key is used.
        if( scheme.ScopeByBranch && !string.IsNullOrWhiteSpace( branchCode ) )
            key += "@" + branchCode.Trim().ToUpperInvariant();

        // Example for March 2026: Month gives 202603, None gives 0, and Year or any other value
        // gives 2026.
        var period = scheme.ResetRule switch
        {
            "Month" => now.Year * 100 + now.Month,
            "None" => 0,
            _ => now.Year,
        };

        return new NumberingScope( key, period );
    }

    public static string Format( NumberingScheme scheme, long sequence, DateTimeOffset now, string? companyCode = null, string? branchCode = null )
    {
        // Parts are emitted in a fixed order: company code, branch code, prefix, year, month,
        // padded sequence, suffix. PatternOf mirrors this order.
        var parts = new List<string>( 5 );

        if( scheme.IncludeCompanyCode && !string.IsNullOrWhiteSpace( companyCode ) )
            parts.Add( companyCode.Trim().ToUpperInvariant() );

        if( scheme.IncludeBranchCode && !string.IsNullOrWhiteSpace( branchCode ) )
            parts.Add( branchCode.Trim().ToUpperInvariant() );

        parts.Add( scheme.Prefix );

        if( scheme.IncludeYear )
        {
            // The month segment appears only alongside the year, matching Normalize's rule that
            // monthly reset needs the year.
            parts.Add( now.Year.ToString( System.Globalization.CultureInfo.InvariantCulture ) );

            if( scheme.ResetRule == "Month" )
                parts.Add( now.Month.ToString( "00", System.Globalization.CultureInfo.InvariantCulture ) );
        }

        // Example: Prefix PR, Separator "-", year 2026, Digits 5 and sequence 42 give
        // "PR-2026-00042". A sequence of 123456 stays six digits.
        parts.Add( sequence.ToString( new string( '0', scheme.Digits ), System.Globalization.CultureInfo.InvariantCulture ) );

        if( scheme.Suffix is { Length: > 0 } suffix )
            parts.Add( suffix );

        return string.Join( scheme.Separator, parts );
    }

    /// <summary>Where the counter lands after handing out <paramref name="count"/> numbers.</summary>
    public static long Advance( NumberingScheme scheme, long current, int count = 1 ) =>
        Math.Max( current, scheme.StartNumber - 1L ) + scheme.Increment * (long)count;

    /// <summary>Regex describing a well-formed number for this scheme — used to flag hand-typed numbers.</summary>
    public static string PatternOf( NumberingScheme scheme )
    {
        // Separators and literal parts are regex-escaped, so "." or "/" match only themselves.
        var sep = scheme.Separator.Length == 0 ? string.Empty : Escape( scheme.Separator );
        var sb = new System.Text.StringBuilder( "^" );

        // Company and branch segments accept any run of letters, digits and dashes, since the
        // actual code values aren't known here.
        if( scheme.IncludeCompanyCode ) sb.Append( "[A-Z0-9-]+" ).Append( sep );
        if( scheme.IncludeBranchCode ) sb.Append( "[A-Z0-9-]+" ).Append( sep );

        sb.Append( Escape( scheme.Prefix ) );

        if( scheme.IncludeYear )
        {
            sb.Append( sep ).Append( @"[0-9]{4}" );
            if( scheme.ResetRule == "Month" ) sb.Append( sep ).Append( @"[0-9]{2}" );
        }

        // The sequence needs at least Digits digits with no upper limit, matching Format, which
        // never truncates.
        sb.Append( sep ).Append( @"[0-9]{" ).Append( scheme.Digits ).Append( ",}" );

        if( scheme.Suffix is { Length: > 0 } suffix )
            sb.Append( sep ).Append( Escape( suffix ) );

        return sb.Append( '$' ).ToString();
    }

    private static bool IsCodeChar( char c ) => char.IsAsciiLetterOrDigit( c ) || c == '-' || c == '_';

    private static string Escape( string value ) => Regex.Escape( value );

    /// <summary>
    /// Whitespace-only text becomes null, and other text is trimmed.
    /// </summary>
    private static string? Blank( string? value ) => string.IsNullOrWhiteSpace( value ) ? null : value.Trim();
}
