/*
 * Four mutable entity classes with no logic of their own. Segment definitions hold layout,
 * ordering and display flags for each segment. Account combinations keep segment values both as a
 * JSON object and as six nullable columns. Code mappings pair an old and a new account id and code
 * under a batch id. Renumber batches carry a status, JSON payloads, reference counts and
 * timestamps. The initialisers give a new instance non-null strings, empty JSON and a starting
 * status, so it can be stored before every field is filled.
 */
namespace LanreRen.Core.Masters;

public sealed class CoaSegmentDefinition
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string NameAr { get; set; } = string.Empty;
    public string NameEn { get; set; } = string.Empty;
    /// <summary>
    /// A new segment is two characters wide and joined with a hyphen unless these are set.
    /// </summary>
    public int Width { get; set; } = 2;
    public string Separator { get; set; } = "-";
    public int SortOrder { get; set; }
    public bool IsMandatory { get; set; } = true;
    public bool AllowDefault { get; set; } = true;
    public bool ShowOnJournal { get; set; } = true;
    public bool ShowOnReports { get; set; } = true;
    public bool AllowChangeAfterPosting { get; set; }
    public string SourceType { get; set; } = "manual";
    /// <summary>
    /// When ValidFrom or ValidTo is null, the validity window is open on that side.
    /// </summary>
    public DateTimeOffset? ValidFrom { get; set; }
    public DateTimeOffset? ValidTo { get; set; }
    public string Status { get; set; } = "Active";
}

public sealed class AccountCombination
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public Guid AccountId { get; set; }
    public string CombinationCode { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty JSON object rather than null, so the text is always parseable even when
    /// the Seg columns below are unset.
    /// </summary>
    public string SegmentValuesJson { get; set; } = "{}";
    public string? SegCompany { get; set; }
    public string? SegBranch { get; set; }
    public string? SegActivity { get; set; }
    public string? SegCostCenter { get; set; }
    public string? SegProject { get; set; }
    public string? SegNatural { get; set; }
    public string DisplayLabel { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class AccountCodeMapping
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? OldAccountId { get; set; }
    public Guid? NewAccountId { get; set; }
    public string OldAccountCode { get; set; } = string.Empty;
    public string NewAccountCode { get; set; } = string.Empty;
    public Guid MigrationBatchId { get; set; }
    public DateTimeOffset MigrationDate { get; set; }
    public Guid? MigrationUserId { get; set; }
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// A mapping starts as "Simulated", and RollbackSupported defaults to false.
    /// </summary>
    public string Status { get; set; } = "Simulated";
    public bool RollbackSupported { get; set; }
}

public sealed class AccountRenumberBatch
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid BranchId { get; set; }
    public string Status { get; set; } = "Draft";
    public string PolicyJson { get; set; } = "{}";
    /// <summary>
    /// Simulation output starts as an empty JSON array, while policy starts as an empty object.
    /// </summary>
    public string SimulationJson { get; set; } = "[]";
    public int JournalLineCount { get; set; }
    public int DocumentReferenceCount { get; set; }
    public string BackupNotes { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
    public Guid? CreatedByUserId { get; set; }
    /// <summary>
    /// AppliedAt, RolledBackAt, ReconciliationJson and AppliedLogJson stay null until a caller sets
    /// them.
    /// </summary>
    public DateTimeOffset? AppliedAt { get; set; }
    public DateTimeOffset? RolledBackAt { get; set; }
    public string? ReconciliationJson { get; set; }
    public string? AppliedLogJson { get; set; }
}
