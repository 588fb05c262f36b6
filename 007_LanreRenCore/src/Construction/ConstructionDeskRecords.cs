/*
 * Plain data records for a construction workspace, each tied to a project through ProjectId and
 * scoped by tenant, company, optional branch and ActivityCode. The classes hold no behaviour:
 * nothing here generates numbers, validates values, parses the JSON-bearing strings or enforces
 * status changes, so callers own all of that. Workflow state is a free-form Status string whose
 * starting value differs by type, for example "Draft", "Open", "Registered", "Planned" or
 * "Posted". ConstructionSectorMeasurement's defaults line up with
 * ConstructionDeskRouting.DefaultMeasureKind: a null or "buildings" sector code falls to that
 * switch's default arm, which yields "progress".
 */
using LanreRen.Core.Activity;

namespace LanreRen.Core.Construction;

/// <summary>Construction site daily report.</summary>
public sealed class ConstructionSiteDailyReport : IOperatingActivityScoped
{
    /// <summary>
    /// This group of scope properties (Id, TenantId, CompanyId, BranchId, ActivityCode) appears
    /// with the same names and types on all seventeen records in this file. BranchId is the only
    /// nullable identifier among them, so a record can be stored with no branch.
    /// </summary>
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    /// <summary>
    /// ProjectId is a non-nullable Guid. If a caller never sets it, it stays Guid.Empty rather than
    /// null, so a missing project is not detected here.
    /// </summary>
    public System.Guid ProjectId { get; set; }
    /// <summary>
    /// Number starts as an empty string, never null. Nothing in this class assigns or checks
    /// uniqueness, so whoever creates the record must fill it.
    /// </summary>
    public string Number { get; set; } = string.Empty;
    /// <summary>
    /// ReportDate is not nullable. An unset report keeps DateTimeOffset.MinValue, so "not yet
    /// dated" is indistinguishable from that value.
    /// </summary>
    public System.DateTimeOffset ReportDate { get; set; }
    public string? Weather { get; set; }
    public string? SectorCode { get; set; }
    /// <summary>
    /// ManpowerCount and EquipmentCount are plain ints defaulting to 0. Negative values are not
    /// rejected here.
    /// </summary>
    public int ManpowerCount { get; set; }
    public int EquipmentCount { get; set; }
    public string? WorkExecuted { get; set; }
    /// <summary>
    /// QuantitiesJson is stored as an opaque string. Nothing here checks that it is valid JSON.
    /// </summary>
    public string? QuantitiesJson { get; set; }
    public string? Problems { get; set; }
    public string? Delays { get; set; }
    public string? SafetyEvents { get; set; }
    public string? Inspections { get; set; }
    public string? Visitors { get; set; }
    public string? Instructions { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Status is unconstrained text starting at "Draft"; any string can be assigned and no
    /// transition order is enforced in this class.
    /// </summary>
    public string Status { get; set; } = "Draft";
    /// <summary>
    /// Of the records in this file, only the daily report carries CreatedAt and UpdatedAt. Nothing
    /// here stamps them, so they stay MinValue unless a caller sets them.
    /// </summary>
    public System.DateTimeOffset CreatedAt { get; set; }
    public System.DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>Construction site diary.</summary>
public sealed class ConstructionSiteDiary : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public System.DateTimeOffset EventDate { get; set; }
    /// <summary>
    /// EventType defaults to "Note" and Status to "Open". Both are free strings, so a typo creates
    /// a new category silently.
    /// </summary>
    public string EventType { get; set; } = "Note";
    public string Subject { get; set; } = string.Empty;
    public string? Details { get; set; }
    public string? ResponsibleParty { get; set; }
    public string Status { get; set; } = "Open";
    public string? Notes { get; set; }
}

/// <summary>Construction claim.</summary>
public sealed class ConstructionClaim : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Cause { get; set; } = string.Empty;
    public string? ContractClause { get; set; }
    /// <summary>
    /// CostImpact here is a decimal amount, while ConstructionRfi.CostImpact is a bool flag. Code
    /// that copies between the two must convert rather than assign by name.
    /// </summary>
    public decimal CostImpact { get; set; }
    /// <summary>
    /// TimeImpactDays is an int with no lower bound, so zero and negative day counts are accepted
    /// as given.
    /// </summary>
    public int TimeImpactDays { get; set; }
    public string? EvidenceNotes { get; set; }
    public string? ConsultantResponse { get; set; }
    public string? ClientResponse { get; set; }
    public System.DateTimeOffset? NoticeDate { get; set; }
    /// <summary>
    /// SettledAt is independent of Status, which starts at "Registered". Setting one does not
    /// update the other.
    /// </summary>
    public System.DateTimeOffset? SettledAt { get; set; }
    public string Status { get; set; } = "Registered";
    public string? Notes { get; set; }
}

/// <summary>Construction RFI.</summary>
public sealed class ConstructionRfi : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Question { get; set; } = string.Empty;
    public string? Discipline { get; set; }
    public string? DrawingRef { get; set; }
    public string? Location { get; set; }
    public string? Response { get; set; }
    /// <summary>
    /// CostImpact and TimeImpact are yes/no markers only. The amounts and days live on
    /// ConstructionClaim, not here.
    /// </summary>
    public bool CostImpact { get; set; }
    public bool TimeImpact { get; set; }
    public System.DateTimeOffset? RequestedAt { get; set; }
    /// <summary>
    /// RespondedAt and Response are not linked to Status or to RequestedAt. A response time earlier
    /// than the request is not rejected here.
    /// </summary>
    public System.DateTimeOffset? RespondedAt { get; set; }
    public string Status { get; set; } = "Open";
    public string? Notes { get; set; }
}

/// <summary>Construction HSE event.</summary>
public sealed class ConstructionHseEvent : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string EventType { get; set; } = "Inspection";
    public string Title { get; set; } = string.Empty;
    public System.DateTimeOffset EventDate { get; set; }
    public string? Details { get; set; }
    /// <summary>
    /// Severity is a string defaulting to "Low", not an enum. Comparisons or sorting by severity
    /// must use whatever string set callers agree on.
    /// </summary>
    public string Severity { get; set; } = "Low";
    public string? CorrectiveAction { get; set; }
    public string Status { get; set; } = "Open";
    public string? Notes { get; set; }
}

/// <summary>Construction quality record.</summary>
public sealed class ConstructionQualityRecord : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string RecordType { get; set; } = "Inspection";
    public string Title { get; set; } = string.Empty;
    public string Status { get; set; } = "Open";
    /// <summary>
    /// ChecklistJson is raw text, unparsed and unvalidated in this class.
    /// </summary>
    public string? ChecklistJson { get; set; }
    public string? Location { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// RecordDate is nullable here, unlike the non-nullable dates on the daily report, diary, HSE
    /// event, labor entry and equipment log.
    /// </summary>
    public System.DateTimeOffset? RecordDate { get; set; }
}

/// <summary>Dredging operation.</summary>
public sealed class DredgingOperation : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string AreaName { get; set; } = string.Empty;
    /// <summary>
    /// The depth, volume, hours and distance figures are nullable decimals, so null means "not
    /// recorded" and stays distinct from zero. No comparison between design and achieved depth
    /// happens here.
    /// </summary>
    public decimal? DesignDepthM { get; set; }
    public decimal? AchievedDepthM { get; set; }
    public decimal? VolumeM3 { get; set; }
    public string? SoilType { get; set; }
    /// <summary>
    /// EquipmentId is a string, not a Guid like PartyId or EmployeeId elsewhere. It is not a
    /// foreign key in the shown code.
    /// </summary>
    public string? EquipmentId { get; set; }
    public decimal? EquipmentHours { get; set; }
    public string? DisposalArea { get; set; }
    public decimal? HaulDistanceKm { get; set; }
    public System.DateTimeOffset? OperationDate { get; set; }
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}

/// <summary>Road progress measurement.</summary>
public sealed class RoadProgressMeasurement : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string FromStation { get; set; } = null!;
    public string ToStation { get; set; } = null!;
    /// <summary>
    /// Layer defaults to "Subgrade" and Unit to "M3". Quantity is interpreted only together with
    /// Unit, which is free text.
    /// </summary>
    public string Layer { get; set; } = "Subgrade";
    public decimal Quantity { get; set; }
    public string Unit { get; set; } = "M3";
    public System.DateTimeOffset? MeasuredAt { get; set; }
    public string Status { get; set; } = "Draft";
    public string Notes { get; set; } = null!;
}

/// <summary>
/// A generic measurement row for any sector. SectorCode starts at "buildings" and MeasureKind at
/// "progress", matching DefaultMeasureKind(null). Nothing here keeps the two in step: setting
/// SectorCode to "roads" leaves MeasureKind at "progress" unless the caller also applies
/// DefaultMeasureKind, which would give "chainage_layer".
/// </summary>
public sealed class ConstructionSectorMeasurement : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string SectorCode { get; set; } = "buildings";
    public string MeasureKind { get; set; } = "progress";
    public string Label { get; set; } = string.Empty;
    public string? SpecialtyCode { get; set; }
    public string? LocationRef { get; set; }
    public decimal Quantity { get; set; }
    public string Unit { get; set; } = "LS";
    /// <summary>
    /// ProgressPercent is optional and unbounded here. ConstructionScheduleActivity's
    /// ProgressPercent is non-nullable, so values moved between them need a null rule.
    /// </summary>
    public decimal? ProgressPercent { get; set; }
    public string? WbsCode { get; set; }
    public System.DateTimeOffset? MeasuredAt { get; set; }
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}

/// <summary>
/// A checklist row keyed by ChecklistKey instead of a Number, with completion held in IsComplete
/// rather than a Status string. IsBlocking starts true and IsComplete false, so a new item is
/// blocking and incomplete until a caller changes either.
/// </summary>
public sealed class ConstructionCloseoutItem : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string ChecklistKey { get; set; } = string.Empty;
    public string LabelAr { get; set; } = string.Empty;
    public bool IsBlocking { get; set; } = true;
    public bool IsComplete { get; set; }
    public string? Notes { get; set; }
}

/// <summary>Construction subcontract.</summary>
public sealed class ConstructionSubcontract : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public System.Guid? PartyId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Scope { get; set; } = string.Empty;
    /// <summary>
    /// ContractValue, RetentionPercent and AdvanceAmount are stored independently. No retention
    /// amount or balance is derived here, and the percentage has no range check.
    /// </summary>
    public decimal ContractValue { get; set; }
    public decimal RetentionPercent { get; set; }
    public decimal AdvanceAmount { get; set; }
    public System.DateTimeOffset? StartDate { get; set; }
    /// <summary>
    /// No rule here requires EndDate to follow StartDate, and either may be null.
    /// </summary>
    public System.DateTimeOffset? EndDate { get; set; }
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}

/// <summary>Construction material issue.</summary>
public sealed class ConstructionMaterialIssue : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string MaterialCode { get; set; } = string.Empty;
    public string MaterialName { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public string Unit { get; set; } = "EA";
    public string? WbsCode { get; set; }
    public string? CostCode { get; set; }
    public System.DateTimeOffset? IssuedAt { get; set; }
    /// <summary>
    /// Issues start as "Posted" rather than "Draft", unlike most records here. A newly created
    /// issue is therefore already in its posted state by default.
    /// </summary>
    public string Status { get; set; } = "Posted";
    public string? Notes { get; set; }
}

/// <summary>Construction labor entry.</summary>
public sealed class ConstructionLaborEntry : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public System.Guid? EmployeeId { get; set; }
    public string CrewName { get; set; } = string.Empty;
    public string Trade { get; set; } = string.Empty;
    public decimal Hours { get; set; }
    /// <summary>
    /// OvertimeHours is kept apart from Hours and no total is computed. A 10-hour day with 2
    /// overtime stays as 10 and 2.
    /// </summary>
    public decimal OvertimeHours { get; set; }
    public System.DateTimeOffset WorkDate { get; set; }
    public string? WbsCode { get; set; }
    public string Status { get; set; } = "Draft";
    public string? Notes { get; set; }
}

/// <summary>Construction equipment log.</summary>
public sealed class ConstructionEquipmentLog : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string EquipmentCode { get; set; } = string.Empty;
    public string EquipmentName { get; set; } = string.Empty;
    /// <summary>
    /// Ownership defaults to "Owned" and Status to "Posted". Both are free strings.
    /// </summary>
    public string Ownership { get; set; } = "Owned";
    public decimal Hours { get; set; }
    public decimal FuelLiters { get; set; }
    public System.DateTimeOffset LogDate { get; set; }
    public string Status { get; set; } = "Posted";
    public string? Notes { get; set; }
}

/// <summary>Construction document.</summary>
public sealed class ConstructionDocument : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string DocType { get; set; } = "Drawing";
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Revision starts at "A" and is a plain string. Nothing here increments it when a new revision
    /// is issued.
    /// </summary>
    public string Revision { get; set; } = "A";
    public string Discipline { get; set; } = string.Empty;
    public string Status { get; set; } = "Draft";
    public string Direction { get; set; } = "Outgoing";
    public System.DateTimeOffset? TransmittalDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>Construction schedule activity.</summary>
public sealed class ConstructionScheduleActivity : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    /// <summary>
    /// Schedule activities are identified by Code instead of Number. PredecessorCodes refers to
    /// other activities only by text.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? WbsCode { get; set; }
    public System.DateTimeOffset? PlannedStart { get; set; }
    public System.DateTimeOffset? PlannedFinish { get; set; }
    public System.DateTimeOffset? ActualStart { get; set; }
    public System.DateTimeOffset? ActualFinish { get; set; }
    public decimal ProgressPercent { get; set; }
    public bool IsMilestone { get; set; }
    public bool IsCritical { get; set; }
    /// <summary>
    /// PredecessorCodes is a single nullable string. Nothing here splits it, checks that the codes
    /// exist, or detects cycles.
    /// </summary>
    public string? PredecessorCodes { get; set; }
    public string Status { get; set; } = "Planned";
    public string? Notes { get; set; }
}

/// <summary>Construction delay record.</summary>
public sealed class ConstructionDelayRecord : IOperatingActivityScoped
{
    public System.Guid Id { get; set; }
    public System.Guid TenantId { get; set; }
    public System.Guid CompanyId { get; set; }
    public System.Guid? BranchId { get; set; }
    public string? ActivityCode { get; set; }
    public System.Guid ProjectId { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Cause { get; set; } = string.Empty;
    public string ResponsibleParty { get; set; } = string.Empty;
    /// <summary>
    /// DelayDays is an int with no bound check.
    /// </summary>
    public int DelayDays { get; set; }
    /// <summary>
    /// EotRequested and EotApproved are set independently; no rule in this class ties one to the
    /// other.
    /// </summary>
    public bool EotRequested { get; set; }
    public bool EotApproved { get; set; }
    public string Status { get; set; } = "Open";
    public string? Notes { get; set; }
}
