/*
 * Holds string constants for when a number is assigned, for numbering issue codes, and for their
 * severities.
 */
namespace LanreRen.Core.Numbering;

public static class NumberAssignment
{
    public const string OnCreate = "OnCreate";
    public const string OnPost = "OnPost";
    public const string OnCreateOrManual = "OnCreateOrManual";
}

public static class NumberingIssueCodes
{
    public const string Duplicate = "DUPLICATE_NUMBER";
    public const string Missing = "MISSING_NUMBER";
    public const string InvalidFormat = "INVALID_FORMAT";
    public const string CounterDrift = "COUNTER_DRIFT";
    /// <summary>
    /// The member is Gap but its text is SEQUENCE_GAP.
    /// </summary>
    public const string Gap = "SEQUENCE_GAP";
}

/// <summary>
/// Same three texts as ClinicalSeverities, but listed highest first.
/// </summary>
public static class NumberingSeverity
{
    public const string High = "High";
    public const string Medium = "Medium";
    public const string Low = "Low";
}
