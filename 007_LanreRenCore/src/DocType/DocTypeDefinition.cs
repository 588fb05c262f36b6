/*
 * Versioned workflow definition for a document type: DocTypeRuntime.Create copies Name, Version
 * and InitialState onto a new document and needs Status "Published", while Transition looks up
 * entries in Transitions by From state and action.
 */
namespace LanreRen.Core.DocType;

public sealed class DocTypeDefinition
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Version { get; set; } = 1;
    public string Status { get; set; } = "Published";
    public string Checksum { get; set; } = string.Empty;
    public string InitialState { get; set; } = "Draft";
    public List<string> States { get; set; } = [];
    public List<StateTransition> Transitions { get; set; } = [];
    public DateTimeOffset PublishedAt { get; set; }
}

public sealed class StateTransition
{
    /// <summary>
    /// Compared with the document's State by exact, case-sensitive equality; Action, by contrast,
    /// is matched ignoring case.
    /// </summary>
    public string From { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    /// <summary>
    /// Null means the step has no expected duration and no escalation.
    /// </summary>
    public int? ExpectedDurationMinutes { get; set; }
    public bool NotifyNextStep { get; set; }
    public int? EscalationAfterMinutes { get; set; }
}
