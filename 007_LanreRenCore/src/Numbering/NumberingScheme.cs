/*
 * Tenant-scoped numbering settings for one document type. They hold the prefix, separator, digit
 * count, start, increment and reset rule, plus flags for which segments appear in a number.
 * NumberingScope pairs a counter key with a reset period.
 */
namespace LanreRen.Core.Numbering;

/// <summary>
/// How one document type is numbered. Tenant-scoped.
/// </summary>
public sealed class NumberingScheme
{
    public Guid Id { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>Document type key.</summary>
    public string DocType { get; set; } = string.Empty;

    public Guid CompanyId { get; set; }

    public Guid? BranchId { get; set; }

    public string? Activity { get; set; }

    /// <summary>Static prefix, e.g. <c>PR</c> in <c>PR-2026-00001</c>.</summary>
    public string Prefix { get; set; } = string.Empty;

    public string? Suffix { get; set; }

    public string Separator { get; set; } = "-";

    /// <summary>
    /// This is the pad width, which Normalize keeps between 1 and 12.
    /// </summary>
    public int Digits { get; set; } = DocumentTypeRegistry.DefaultDigits;

    public int StartNumber { get; set; } = 1;

    public int Increment { get; set; } = 1;

    /// <summary>
    /// Expected to be None, Year or Month. Normalize canonicalizes other values.
    /// </summary>
    public string ResetRule { get; set; } = "Year";

    public bool IncludeCompanyCode { get; set; } = false;

    public bool IncludeBranchCode { get; set; } = false;

    public bool IncludeYear { get; set; } = true;

    /// <summary>
    /// When set, ScopeOf appends the branch code to the counter key.
    /// </summary>
    public bool ScopeByBranch { get; set; } = false;

    public bool AllowManualOverride { get; set; } = false;

    public bool Active { get; set; } = true;

    public string? Notes { get; set; }

    public DateTimeOffset CreatedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>Identifies one counter: its key and its reset period.</summary>
public readonly record struct NumberingScope( string CounterKey, int Period );
