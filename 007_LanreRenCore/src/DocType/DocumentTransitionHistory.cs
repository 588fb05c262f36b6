/*
 * Holds one entry of a document's action history. It records the action, who performed it and
 * when, the move from an optional previous state to a new state, an optional comment, duration
 * figures, an overdue flag and an optional next action, scoped by tenant, company, doc type and
 * definition version.
 */
using System.Text.Json;

namespace LanreRen.Core.DocType;

/// <summary>One attributable transition per document action.</summary>
public sealed class DocumentTransitionHistory
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid DocumentId { get; set; }
    public string DocType { get; set; } = "";
    public int DefinitionVersion { get; set; }
    public string Action { get; set; } = "";
    public string? FromState { get; set; }
    public string ToState { get; set; } = "";
    public Guid PerformedBy { get; set; }
    public DateTimeOffset OccurredAt { get; set; }
    public string? Comment { get; set; }
    public long? ActualDurationSeconds { get; set; }
    public int? ExpectedDurationMinutes { get; set; }
    public bool WasOverdue { get; set; }
    public string? NextAction { get; set; }
}
