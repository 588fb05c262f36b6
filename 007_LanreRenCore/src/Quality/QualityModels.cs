/*
 * Declares the data shapes for quality reporting and for previewing ledger repairs. These include
 * issue reports, auto-fix actions and results, account-id reference catalogs, journal reset and
 * opening-voucher previews, duplicate-account clusters, encoding audits and COA renumber plans.
 * Almost all are immutable records or classes with init-only properties. The only derived value is
 * QualityIssueReport.IsHealthy.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace LanreRen.Core.Quality;

/// <summary>
/// The three trailing AutoFix fields are optional and default to null, so an issue built from the
/// first six arguments carries no fix code, title or risk, even when AutoFixAvailable is true.
/// </summary>
public sealed record QualityIssue(
    string Severity,
    string Category,
    string Code,
    string Message,
    string? SuggestedFix,
    bool AutoFixAvailable,
    string? AutoFixCode = null,
    string? AutoFixTitle = null,
    string? AutoFixRisk = null);

public sealed record QualityCheckInfo(string Code, string Title, string Category, string Description);

/// <summary>
/// RequiresConfirm marks whether the action needs a confirmation; Risk can be null when no risk
/// text is given.
/// </summary>
public sealed record QualityAutoFixAction(
    string Code,
    string Title,
    string Description,
    string? Risk,
    bool RequiresConfirm);

/// <summary>
/// Applied and Skipped are separate counts, and Changes holds the change descriptions. Error
/// defaults to null, so a result built without it carries no error text.
/// </summary>
public sealed record QualityAutoFixResult(
    string FixCode,
    int Applied,
    int Skipped,
    IReadOnlyList<string> Changes,
    string? Error = null);

/// <summary>
/// Counts and issues are set together at construction through init accessors and cannot change
/// afterwards. Nothing here forces Total or the buckets to agree with Issues.
/// </summary>
public sealed class QualityIssueReport
{
    public DateTimeOffset CheckedAt { get; init; }

    public DateTimeOffset? LastScanAt { get; init; }

    public int Total { get; init; }

    public int Critical { get; init; }

    public int High { get; init; }

    public int Medium { get; init; }

    public int Low { get; init; }

    /// <summary>
    /// True only when all four severity buckets are zero. It reads neither Total nor Issues, so a
    /// report whose only issues have some other severity still counts as healthy.
    /// </summary>
    public bool IsHealthy => Critical == 0 && High == 0 && Medium == 0 && Low == 0;

    public IReadOnlyList<QualityIssue> Issues { get; init; } = Array.Empty<QualityIssue>();
}

/// <summary>What an external table stores for Account.Id — GUID vs BIGINT vs none.</summary>
public enum AccountIdReferenceMode
{
    /// <summary>
    /// Zero is the default value, so an AccountIdReferenceMode that is never set reads as None.
    /// </summary>
    None = 0,
    Guid = 1,
    Bigint = 2,
    /// <summary>int32 / int — common for legacy imports.</summary>
    Int32 = 3,
    /// <summary>
    /// Each member has an explicit number, so the stored values stay the same if members are
    /// reordered.
    /// </summary>
    NumericText = 4
}

/// <summary>Sources that can block account ID renumber when not remapped.</summary>
public sealed record ExternalAccountReferenceCatalog
{
    /// <summary>Table name → column that stores the account GUID.</summary>
    public IReadOnlyDictionary<string, string> TableColumns { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Table name → column that stores the account BIGINT id.</summary>
    public IReadOnlyDictionary<string, string> BigintTableColumns { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Table → column referencing Account.Id by int32 (after GUID/bigint don't match).</summary>
    public IReadOnlyDictionary<string, string> Int32TableColumns { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Tables with numeric text column referencing Account.Id (stores as string).</summary>
    public IReadOnlyDictionary<string, string> NumericTextTableColumns { get; init; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>JSON map: account id → count of references in opaque settings blobs.</summary>
    public IReadOnlyDictionary<string, int> JsonReferenceCounts { get; init; } =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Free-text occurrences (notes, descriptions) — warn only, never rewritten.</summary>
    public int FreeTextReferenceCount { get; init; }
}

/// <summary>
/// One preview row per account. OldId keeps the GUID identity across the code change, and
/// HasActivity flags accounts that already have activity.
/// </summary>
public sealed record AccountIdRenumberPreviewRow(
    Guid OldId,
    string OldCode,
    string NewCode,
    string Name,
    bool HasActivity);

/// <summary>
/// Each field is a count of affected rows of one kind, and Note carries free text for display.
/// </summary>
public sealed record JournalPostingResetOperation(
    int LedgerJournals,
    int AccountingEntryHeaders,
    int AccountingEntryLines,
    int TaxTransactions,
    int BankTransactions,
    string Note);

/// <summary>Preview of duplicate COA post-cutover adjustment batches (idempotency repair).</summary>
public sealed record DuplicateAdjustmentRow(
    string CompanyCode,
    string BranchCode,
    string FiscalYear,
    string BookSection,
    string ObjectType,
    string ObjectId,
    string DraftsToClearCount,
    string PostedToSupersedeCount,
    string PostedKeepBatchId,
    string PostedKeepBatchNo,
    string Note);

/// <summary>What Opening Balance voucher repair will change.</summary>
public sealed record OpeningVoucherRepairPreviewRow(
    Guid JournalId,
    string JournalNumber,
    string CurrentLabel,
    string NewLabel,
    string NewNumber,
    bool WasDemoOba);

/// <summary>Legacy \"1\" folio number → standard OBA-Cxxx format.</summary>
public sealed record OpeningFolioRepairPreviewRow(
    Guid JournalId,
    string CurrentNumber,
    int LineCount,
    decimal Debit,
    decimal Credit,
    bool Balanced,
    string NewNumber);

/// <summary>
/// SnapshotSavedAt is nullable and sits next to SnapshotExists; the record itself does not tie the
/// two together.
/// </summary>
public sealed record JournalPostingResetPreview(
    Guid ActiveCompanyId,
    string ActiveCompanyLabel,
    bool SnapshotExists,
    DateTimeOffset? SnapshotSavedAt,
    IReadOnlyList<JournalPostingResetOperation> Operations);

/// <summary>How candidate duplicate Account ids were ranked for retention.</summary>
public enum DuplicateAccountWinnerMode
{
    /// <summary>
    /// Unknown is the default value, so a cluster whose winner mode was never set reads as Unknown.
    /// </summary>
    Unknown = 0,

    /// <summary>Account.Code matches CoaCodeRegistry master seed exactly.</summary>
    MasterSeedUuid = 1,

    LegacyTimestamp = 2,

    SeedUuid = 3
}

/// <summary>Qualitative difference class between two duplicate Account rows.</summary>
public enum DuplicateAccountDifferenceKind
{
    /// <summary>
    /// The three kinds are numbered 0 to 2, with Synonym as the default value.
    /// </summary>
    Synonym = 0,
    Extension = 1,
    Material = 2
}

/// <summary>
/// Compares how a retained code and a removed code are set up for one company. Either code may be
/// null, and the two Exists flags record presence separately from the codes.
/// </summary>
public sealed record DuplicateAccountCompanyDifference(
    Guid CompanyId,
    string? RetainedCode,
    string? RemovedCode,
    bool RetainedExists,
    bool RemovedExists,
    bool IdenticalConfiguration);

/// <summary>
/// Gathers the evidence kept for one retained/removed account pair. RemovedCode and
/// ExactRationaleText may be null, while the retained side always carries a code and a company.
/// </summary>
public sealed record DuplicateAccountCredentialRisk(
    Guid RetainedAccountId,
    Guid RemovedAccountId,
    string RetainedCode,
    string? RemovedCode,
    DuplicateAccountDifferenceKind Kind,
    IReadOnlyList<string> DifferentFields,
    IReadOnlyList<DuplicateAccountCompanyDifference> CompanyDifferences,
    Guid RetainedCompanyId,
    string RetainedCompanyType,
    string CompanyTypeInterpretation,
    bool ProtectivePostingGuardPresent,
    IReadOnlyList<string> ProtectedJournalSourceTypesForRetained,
    bool EvidenceSpecificCompanyTypeRationalePresent,
    string SafeRationaleStatus,
    string? ExactRationaleText);

/// <summary>
/// Both owning company ids are nullable, so either side may have no owner recorded.
/// </summary>
public sealed record DuplicateAccountCompanyAuthorities(
    Guid? RetainedOwningCompanyId,
    Guid? RemovedOwningCompanyId);

/// <summary>
/// One record per duplicate cluster. The winner's id, code and name sit beside RemovedIds, while
/// the per-width column strings and the counts describe where references to the accounts live.
/// CompanyAuthorities is nullable.
/// </summary>
public sealed record DuplicateAccountCluster(
    /// <summary>Curated pair labels when assigned; empty for generic duplicate code and normalised-name clusters.</summary>
    IReadOnlyList<string> PairLabels,
    IReadOnlyList<string> NormalizedCodes,
    IReadOnlyList<string> NormalizedNames,
    IReadOnlyList<string> FractionalCodes,
    Guid WinnerId,
    string WinnerCode,
    string WinnerName,
    string WinnerKey,
    string WinnerModeLabel,
    int MasterSeedExactCodeMatches,
    bool CodePresentInMasterSeedRegistry,
    DuplicateAccountWinnerMode WinnerMode,
    IReadOnlyList<Guid> RemovedIds,
    IReadOnlyList<string> DistinctNormalizationPipelines,
    long WinnerQualityScore,
    bool WinnerSelectableByCanonicalTiebreak,
    string? WriteReferenceTableColumns,
    string? BigintTableColumns,
    string? Int32TableColumns,
    string? NumericTextTableColumns,
    int WriteReferenceCount,
    IReadOnlyList<string> LiveReadOnlyReferenceReasons,
    IReadOnlyList<string> OpaqueJsonColumns,
    int FreeTextMentionCount,
    IReadOnlyList<string> ExcludedDefaultReferenceClasses,
    DuplicateAccountCredentialRisk CredentialRisk,
    bool HasActivity,
    bool IsExactUuidDuplicate,
    bool UseProductionSafeRepair,
    bool WriteMigrationMustAbortUntilRemediated,
    DuplicateAccountCompanyAuthorities? CompanyAuthorities);

/// <summary>
/// IsWinner marks the row whose account is kept. The old and new code, local code and name are
/// shown side by side.
/// </summary>
public sealed record DuplicateAccountPreviewRow(
    string OldCode,
    string OldLocalCode,
    string OldName,
    Guid OldId,
    string NewCode,
    string NewLocalCode,
    string NewName,
    bool HasActivity,
    bool IsWinner);

/// <summary>
/// Confidence is free text and not an enum, so its values are not limited here.
/// </summary>
public sealed record EncodingTextIssue(
    string Table,
    string Column,
    Guid RowId,
    string OldText,
    string NewText,
    string Confidence);

public sealed record EncodingAuditReport(
    DateTimeOffset ScanTime,
    int RowsScanned,
    IReadOnlyList<EncodingTextIssue> Issues);

/// <summary>
/// Action and Reason are plain strings that explain each row.
/// </summary>
public sealed record CoaRenumberPlanRow(
    Guid AccountId,
    string OldCode,
    string OldLocalCode,
    string Name,
    string NewCode,
    string NewLocalCode,
    string Action,
    string Reason,
    bool HasActivity);

/// <summary>
/// Init-only counters that summarise the rows. Nothing here checks that they agree with Rows.
/// </summary>
public sealed class CoaRenumberPlan
{
    public DateTimeOffset CreatedAt { get; init; }

    public int Attempted { get; init; }

    public int Renumbered { get; init; }

    public int BlockedMerge { get; init; }

    public int HasActivityWarnings { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a plan built without rows can be enumerated without a null
    /// check.
    /// </summary>
    public IReadOnlyList<CoaRenumberPlanRow> Rows { get; init; } = Array.Empty<CoaRenumberPlanRow>();
}
