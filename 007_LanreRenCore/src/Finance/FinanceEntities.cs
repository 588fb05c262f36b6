/*
 * Declares the mutable entity classes of the finance area. They carry data only, with no
 * behaviour, and refer to each other through bare Guid properties such as ContractId,
 * ApplicationId, GroupId and RunId rather than object references. Status, Outcome, Strategy and
 * similar fields are free strings with preset defaults, so these classes do not limit which values
 * are stored. Most top-level records also carry TenantId, CompanyId and ActivityCode alongside
 * their own data.
 */
namespace LanreRen.Core.Finance;

/// <summary>
/// Holds a product's terms, day thresholds, stage rates and account codes, most with preset
/// defaults.
/// </summary>
public sealed class FinProduct
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public decimal AnnualRatePercent { get; set; }
    /// <summary>
    /// Defaults to 12 when a product is created without a term.
    /// </summary>
    public int DefaultTermMonths { get; set; } = 12;
    public decimal MaxPrincipal { get; set; }
    public int GraceMonths { get; set; }
    public decimal BalloonPercentAtEnd { get; set; }
    /// <summary>
    /// The five account codes are plain strings with fixed defaults and can be overridden per
    /// product.
    /// </summary>
    public string ReceivableAccountCode { get; set; } = "1210";
    public string CashAccountCode { get; set; } = "1010";
    public string InterestIncomeAccountCode { get; set; } = "4100";
    public string AllowanceAccountCode { get; set; } = "1220";
    public string ProvisionExpenseAccountCode { get; set; } = "5200";
    public int CollectionsDpdDays { get; set; } = 30;
    /// <summary>
    /// The defaults keep Stage2MinDpdDays (30) at or below Stage3MinDpdDays (90).
    /// CollectionsDpdDays also defaults to 30.
    /// </summary>
    public int Stage2MinDpdDays { get; set; } = 30;
    public int Stage3MinDpdDays { get; set; } = 90;
    /// <summary>
    /// Stored as percent figures, with defaults rising from 1 to 10 to 50 across the three stages.
    /// </summary>
    public decimal EclRateStage1Percent { get; set; } = 1m;
    public decimal EclRateStage2Percent { get; set; } = 10m;
    public decimal EclRateStage3Percent { get; set; } = 50m;
    /// <summary>
    /// Zero by default. BuildQuote takes its penalty in the same percent form, dividing by 100 and
    /// treating negatives as zero.
    /// </summary>
    public decimal EarlySettlementPenaltyPercent { get; set; }
    /// <summary>
    /// New products are published unless this is set to false.
    /// </summary>
    public bool IsPublished { get; set; } = true;
}

/// <summary>
/// A credit request that points to its product and party by id only. Status starts as Submitted.
/// </summary>
public sealed class FinApplication
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid PartyId { get; set; }
    public Guid ProductId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public decimal RequestedPrincipal { get; set; }
    public int TermMonths { get; set; }
    public string Status { get; set; } = "Submitted";
    /// <summary>
    /// Null when the application is not tied to a lending group.
    /// </summary>
    public Guid? LendingGroupId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class FinCreditDecision
{
    public Guid Id { get; set; }
    public Guid ApplicationId { get; set; }
    /// <summary>
    /// Defaults to Approved, so a decision built without setting Outcome reads as approved.
    /// </summary>
    public string Outcome { get; set; } = "Approved";
    public decimal ApprovedLimit { get; set; }
    public string? Reason { get; set; }
    public Guid DecidedByUserId { get; set; }
    /// <summary>
    /// Null when no second approver is recorded. IsOverride is a separate flag.
    /// </summary>
    public Guid? SecondApproverUserId { get; set; }
    public bool IsOverride { get; set; }
    public DateTimeOffset DecidedAt { get; set; }
}

/// <summary>
/// Holds Principal and OutstandingPrincipal as separate fields. FinanceContractAccountProjection
/// and FinanceEarlySettlementEngine both read OutstandingPrincipal directly, and neither changes
/// it.
/// </summary>
public sealed class FinContract
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ApplicationId { get; set; }
    public Guid PartyId { get; set; }
    public Guid ProductId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public string Number { get; set; } = string.Empty;
    public decimal Principal { get; set; }
    public decimal OutstandingPrincipal { get; set; }
    public decimal AnnualRatePercent { get; set; }
    public int TermMonths { get; set; }
    public DateOnly StartDate { get; set; }
    /// <summary>
    /// A new contract starts as Draft.
    /// </summary>
    public string Status { get; set; } = "Draft";
    /// <summary>
    /// Null until a journal entry is linked. FinDisbursement also holds its own JournalEntryId.
    /// </summary>
    public Guid? DisbursementJournalEntryId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

/// <summary>
/// Each amount is split into due and paid parts. BuildQuote sums InterestDue minus InterestPaid and
/// FeeDue minus FeePaid. A row with 50 interest due and 20 paid therefore adds 30 to accrued
/// interest. The principal parts are not read there, because the quote takes principal from the
/// contract.
/// </summary>
public sealed class FinInstallment
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public int Sequence { get; set; }
    public DateOnly DueDate { get; set; }
    public decimal PrincipalDue { get; set; }
    public decimal InterestDue { get; set; }
    public decimal FeeDue { get; set; }
    public decimal PrincipalPaid { get; set; }
    public decimal InterestPaid { get; set; }
    public decimal FeePaid { get; set; }
    public string Status { get; set; } = "Open";
}

public sealed class FinDisbursement
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public decimal Amount { get; set; }
    public Guid JournalEntryId { get; set; }
    public DateTimeOffset DisbursedAt { get; set; }
    public Guid DisbursedByUserId { get; set; }
}

/// <summary>
/// Records a received Amount next to its principal, interest and fee allocations, with the journal
/// entry for the receipt.
/// </summary>
public sealed class FinRepayment
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public decimal Amount { get; set; }
    public decimal AllocatedPrincipal { get; set; }
    public decimal AllocatedInterest { get; set; }
    public decimal AllocatedFee { get; set; }
    public Guid JournalEntryId { get; set; }
    public DateTimeOffset ReceivedAt { get; set; }
}

public sealed class FinContractStage
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    /// <summary>
    /// A new stage row starts at stage 1.
    /// </summary>
    public int Stage { get; set; } = 1;
    public int MaxDpdDays { get; set; }
    public bool SicrTriggered { get; set; }
    public decimal EclAllowance { get; set; }
    public DateTimeOffset AsOf { get; set; }
}

/// <summary>
/// Status defaults to Completed, so a run row reads as completed unless it is set otherwise.
/// </summary>
public sealed class FinEclRun
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public DateOnly RunDate { get; set; }
    public string Status { get; set; } = "Completed";
    public int ContractsProcessed { get; set; }
    public DateTimeOffset CompletedAt { get; set; }
}

public sealed class FinEclRunLine
{
    public Guid Id { get; set; }
    public Guid RunId { get; set; }
    public Guid ContractId { get; set; }
    /// <summary>
    /// Keeps both the stage before and the stage after the run, plus the provision amount.
    /// JournalEntryId is null when no entry is linked.
    /// </summary>
    public int PreviousStage { get; set; }
    public int NewStage { get; set; }
    public decimal ProvisionAmount { get; set; }
    public Guid? JournalEntryId { get; set; }
}

public sealed class FinAlmRun
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public DateOnly RunDate { get; set; }
    public string Status { get; set; } = "Completed";
    /// <summary>
    /// Defaults to true, as Status defaults to Completed.
    /// </summary>
    public bool PositionsComplete { get; set; } = true;
    public DateTimeOffset CompletedAt { get; set; }
}

/// <summary>
/// Gap is a stored value. This class does not derive it from Assets and Liabilities.
/// </summary>
public sealed class FinAlmGapLine
{
    public Guid Id { get; set; }
    public Guid RunId { get; set; }
    public string Bucket { get; set; } = string.Empty;
    public decimal Assets { get; set; }
    public decimal Liabilities { get; set; }
    public decimal Gap { get; set; }
}

/// <summary>
/// Status starts as Open and ClosedAt is null until set. The two fields are assigned separately.
/// </summary>
public sealed class FinCollectionsCase
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ContractId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public string Strategy { get; set; } = "Standard";
    public int DpdDays { get; set; }
    public string Status { get; set; } = "Open";
    public DateTimeOffset OpenedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
}

/// <summary>
/// Input to FinanceContractAccountProjection.Build, which orders events by OccurredAt and reports
/// the latest EventType and time.
/// </summary>
public sealed class FinContractEvent
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public string EventType { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to an empty JSON object rather than an empty string.
    /// </summary>
    public string PayloadJson { get; set; } = "{}";
    public DateTimeOffset OccurredAt { get; set; }
}

/// <summary>
/// Difference and IsBalanced are stored alongside the two balances rather than computed here.
/// </summary>
public sealed class FinGlReconLine
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public DateOnly ReconDate { get; set; }
    public decimal SubledgerOutstanding { get; set; }
    public decimal GlReceivableBalance { get; set; }
    public decimal Difference { get; set; }
    public bool IsBalanced { get; set; }
}

public sealed class FinLendingGroup
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public string ActivityCode { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A new group starts as Active.
    /// </summary>
    public string Status { get; set; } = "Active";
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class FinLendingGroupMember
{
    public Guid Id { get; set; }
    public Guid GroupId { get; set; }
    public Guid PartyId { get; set; }
    /// <summary>
    /// A member's role defaults to Member.
    /// </summary>
    public string Role { get; set; } = "Member";
    public DateTimeOffset JoinedAt { get; set; }
}

/// <summary>
/// One row per period of a contract's lease schedule, ordered by Sequence, with every amount stored
/// rather than derived.
/// </summary>
public sealed class FinLeaseScheduleLine
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public int Sequence { get; set; }
    public DateOnly PeriodEnd { get; set; }
    public decimal LeasePayment { get; set; }
    public decimal Interest { get; set; }
    public decimal Principal { get; set; }
    public decimal LiabilityBalance { get; set; }
    public decimal RouDepreciation { get; set; }
    public decimal RouNetBookValue { get; set; }
}

/// <summary>
/// Holds the same fields as FinanceContractAccountProjection.State (Version, Status,
/// OutstandingPrincipal, LastEventType and LastEventAt) plus an UpdatedAt time.
/// </summary>
public sealed class FinContractAccountSnapshot
{
    public Guid Id { get; set; }
    public Guid ContractId { get; set; }
    public long Version { get; set; }
    public string Status { get; set; } = string.Empty;
    public decimal OutstandingPrincipal { get; set; }
    public string? LastEventType { get; set; }
    public DateTimeOffset? LastEventAt { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// Pairs a Key with a Route per CompanyId and records when it was created.
/// </summary>
public sealed class FinApiIdempotencyRecord
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Route { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
}

/// <summary>
/// Stores a base rate, a spread and a transfer price per bucket of a run as separate values.
/// </summary>
public sealed class FinAlmFtpLine
{
    public Guid Id { get; set; }
    public Guid RunId { get; set; }
    public string Bucket { get; set; } = string.Empty;
    public decimal BaseFtpRatePercent { get; set; }
    public decimal SpreadPercent { get; set; }
    public decimal TransferPrice { get; set; }
}

public sealed class FinFactoringInvoice
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Defaults to factoring.
    /// </summary>
    public string ActivityCode { get; set; } = "factoring";
    public Guid PartyId { get; set; }
    public Guid? ApplicationId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public decimal FaceAmount { get; set; }
    /// <summary>
    /// Defaults to 85 percent of the face amount.
    /// </summary>
    public decimal AdvanceRatePercent { get; set; } = 85m;
    public DateOnly DueDate { get; set; }
    public string Status { get; set; } = "Open";
    /// <summary>
    /// Null unless a dispute reason is recorded.
    /// </summary>
    public string? DisputeReason { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
}

public sealed class FinOpRiskLossEvent
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Defaults to operational_risk, with Category defaulting to Process.
    /// </summary>
    public string ActivityCode { get; set; } = "operational_risk";
    public string Category { get; set; } = "Process";
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// GrossLoss and NetLoss are held as separate stored amounts.
    /// </summary>
    public decimal GrossLoss { get; set; }
    public decimal NetLoss { get; set; }
    public DateOnly OccurredOn { get; set; }
    public string Status { get; set; } = "Open";
    public DateTimeOffset RecordedAt { get; set; }
}
