namespace LanreRen.Core.Numbering;

/// <summary>
/// How a document type's counter resets. Kept as the same string the
/// <c>NumberingScheme.ResetRule</c> property holds.
/// </summary>
public static class NumberingResetRule
{
    public const string None = "None";
    public const string Year = "Year";
    public const string Month = "Month";

    /// <summary>
    /// Order matters only for lookup; Canonical returns the first case-insensitive match.
    /// </summary>
    public static readonly string[] All = [None, Year, Month];

    /// <summary>The accepted value for anything else — typos and empties land on the default, never null.</summary>
    public static string Canonical( string value ) =>
        All.FirstOrDefault( r => string.Equals( r, value?.Trim(), StringComparison.OrdinalIgnoreCase ) ) ?? Year;
}
