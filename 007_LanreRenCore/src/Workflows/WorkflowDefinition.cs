/*
 * Stores workflow definitions whose states and transitions live in a JSON graph, and checks and
 * reads that graph. Normalize cleans the definition's fields and then runs ValidateGraph.
 * ValidateGraph parses GraphJson as an object with nodes[] (kind, state) and edges[] (from, to,
 * action) and enforces its structure. ExtractTransitions and ExtractStates read the same shape
 * without validating it. They therefore accept graphs that ValidateGraph would reject, and on
 * malformed JSON they throw instead of returning a failure.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using System.Text.Json;

namespace LanreRen.Core.Workflows;

public sealed class WorkflowDefinition : IOperatingActivityScoped
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DocTypeName { get; set; } = string.Empty;
    public string GraphJson { get; set; } = "{}";
    public string Status { get; set; } = "Draft"; // Draft | Published
    public int Version { get; set; } = 1;
    public string? ActivityCode { get; set; }
    public string? Notes { get; set; }
}

public static class WorkflowDesignerRules
{
    public static Result Normalize(WorkflowDefinition row)
    {
        row.Code = row.Code.Trim().ToUpperInvariant();
        row.Name = row.Name.Trim();
        row.DocTypeName = row.DocTypeName.Trim();
        row.Notes = string.IsNullOrWhiteSpace(row.Notes) ? null : row.Notes.Trim();
        row.Status = row.Status?.Trim().ToUpperInvariant() == "PUBLISHED" ? "Published" : "Draft";
        // Version is raised to at least 1 but is not incremented here, whatever the status.
        if (row.Version < 1) row.Version = 1;
        if (string.IsNullOrWhiteSpace(row.GraphJson)) row.GraphJson = "{}";
        if (string.IsNullOrWhiteSpace(row.Code) || string.IsNullOrWhiteSpace(row.Name) || string.IsNullOrWhiteSpace(row.DocTypeName))
            return Result.Fail("VALIDATION", "Workflow code, name, and doc type are required.");
        // The field checks run first, so the graph is parsed only for a row whose code, name and
        // doc type are present.
        return ValidateGraph(row.GraphJson);
    }

    public static Result ValidateGraph(string graphJson)
    {
        try
        {
            // Blank input is treated as "{}", which fails the nodes[] check rather than throwing.
            using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(graphJson) ? "{}" : graphJson);
            var root = document.RootElement;
            // TryGetProperty throws InvalidOperationException when the root or a node is not a
            // JSON object, for example an array. The catch below turns that into the invalid-JSON
            // failure.
            if (!root.TryGetProperty("nodes", out var nodes) || nodes.ValueKind != JsonValueKind.Array)
                return Result.Fail("VALIDATION", "Workflow graph requires nodes[].");
            var kinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Structural rules: states must be distinct and non-empty,
            // exactly one Start node and at least one End node exist, no
            // state other than Start is orphaned, no state other than an
            // End is a dead end, and every state is reachable from Start.
            var states = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var startStates = new List<string>();
            var endStates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var node in nodes.EnumerateArray())
            {
                // GetString throws InvalidOperationException for a non-string kind or state, such
                // as a number, which also ends in the invalid-JSON failure; a JSON null becomes an
                // empty string.
                var kind = node.TryGetProperty("kind", out var k) ? k.GetString() ?? "" : "";
                var state = node.TryGetProperty("state", out var s) ? s.GetString() ?? "" : "";
                if (string.IsNullOrWhiteSpace(kind)) return Result.Fail("VALIDATION", "Each workflow node needs kind.");
                if (string.IsNullOrWhiteSpace(state)) return Result.Fail("VALIDATION", "Each workflow node needs state.");
                // State names are compared case-insensitively, so "Review" and "review" count as a
                // duplicate.
                if (!states.Add(state)) return Result.Fail("VALIDATION", $"Workflow state '{state}' is duplicated.");
                kinds.Add(kind);
                if (kind.Equals("Start", StringComparison.OrdinalIgnoreCase)) startStates.Add(state);
                if (kind.Equals("End", StringComparison.OrdinalIgnoreCase)) endStates.Add(state);
            }
            if (!kinds.Contains("Start") || !kinds.Contains("End"))
                return Result.Fail("VALIDATION", "Workflow graph must include Start and End nodes.");
            // The check above only records that Start appears, so a second Start node is caught
            // here.
            if (startStates.Count != 1)
                return Result.Fail("VALIDATION", "Workflow graph must include exactly one Start node.");
            if (!root.TryGetProperty("edges", out var edges) || edges.ValueKind != JsonValueKind.Array)
                return Result.Fail("VALIDATION", "Workflow graph requires edges[].");

            // outgoing is a set, so two edges with the same from and to count once toward dead-end
            // detection, while incoming counts every edge. Each state gets an entry, so the
            // lookups below cannot miss.
            var outgoing = states.ToDictionary(x => x, _ => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
            var incoming = states.ToDictionary(x => x, _ => 0, StringComparer.OrdinalIgnoreCase);
            foreach (var edge in edges.EnumerateArray())
            {
                var from = edge.TryGetProperty("from", out var f) ? f.GetString() ?? "" : "";
                var to = edge.TryGetProperty("to", out var t) ? t.GetString() ?? "" : "";
                var action = edge.TryGetProperty("action", out var a) ? a.GetString() ?? "" : "";
                // Edges are checked against the full state set, which is why all nodes are read
                // before any edge.
                if (!states.Contains(from) || !states.Contains(to))
                    return Result.Fail("VALIDATION", $"Workflow edge '{from}' -> '{to}' references an unknown state.");
                if (string.IsNullOrWhiteSpace(action))
                    return Result.Fail("VALIDATION", $"Workflow edge '{from}' -> '{to}' needs action.");
                outgoing[from].Add(to);
                incoming[to]++;
            }

            var start = startStates[0];
            foreach (var state in states)
            {
                // Start may have no incoming edge and an End may have no outgoing edge; an End
                // that does have outgoing edges is still allowed.
                if (!state.Equals(start, StringComparison.OrdinalIgnoreCase) && incoming[state] == 0)
                    return Result.Fail("VALIDATION", $"Workflow state '{state}' is orphaned.");
                if (!endStates.Contains(state) && outgoing[state].Count == 0)
                    return Result.Fail("VALIDATION", $"Workflow state '{state}' is a dead end.");
            }

            // A breadth-first walk from Start over outgoing edges. With states A (Start), B and C
            // (End) and edges A->C and B->B, B has an edge in and an edge out, so it passes the
            // orphan and dead-end checks. The walk still reaches only A and C, so B is reported as
            // unreachable.
            var reachable = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { start };
            var queue = new Queue<string>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                foreach (var next in outgoing[queue.Dequeue()])
                    if (reachable.Add(next)) queue.Enqueue(next);
            }
            if (reachable.Count != states.Count)
            {
                var orphan = states.First(x => !reachable.Contains(x));
                return Result.Fail("VALIDATION", $"Workflow state '{orphan}' is unreachable from Start.");
            }
            if (!endStates.Any(reachable.Contains))
                return Result.Fail("VALIDATION", "Workflow graph has no reachable End node.");
            return Result.Ok();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            return Result.Fail("VALIDATION", "Workflow graph JSON is invalid.");
        }
    }

    public static IReadOnlyList<(string From, string Action, string To)> ExtractTransitions(string graphJson)
    {
        var transitions = new List<(string, string, string)>();
        using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(graphJson) ? "{}" : graphJson);
        var root = document.RootElement;
        if (!root.TryGetProperty("edges", out var edges) || edges.ValueKind != JsonValueKind.Array)
            return transitions;
        foreach (var edge in edges.EnumerateArray())
        {
            var from = edge.TryGetProperty("from", out var f) ? f.GetString() ?? "" : "";
            var to = edge.TryGetProperty("to", out var t) ? t.GetString() ?? "" : "";
            // A missing or null action becomes Advance, but an empty string is kept as it is.
            var action = edge.TryGetProperty("action", out var a) ? a.GetString() ?? "Advance" : "Advance";
            // Edges with a blank end are skipped, and their ends are not checked against the node
            // list.
            if (!string.IsNullOrWhiteSpace(from) && !string.IsNullOrWhiteSpace(to))
                transitions.Add((from, action, to));
        }
        return transitions;
    }

    public static IReadOnlyList<string> ExtractStates(string graphJson)
    {
        var states = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(graphJson) ? "{}" : graphJson);
        var root = document.RootElement;
        if (root.TryGetProperty("nodes", out var nodes) && nodes.ValueKind == JsonValueKind.Array)
        {
            foreach (var node in nodes.EnumerateArray())
            {
                var state = node.TryGetProperty("state", out var s) ? s.GetString() : null;
                // Repeated states collapse case-insensitively, and the first spelling seen is
                // kept.
                if (!string.IsNullOrWhiteSpace(state)) states.Add(state);
            }
        }
        // A graph with no named states, including blank or "{}" input, falls back to Draft,
        // Approved and Rejected.
        if (states.Count == 0)
        {
            states.Add("Draft");
            states.Add("Approved");
            states.Add("Rejected");
        }
        return states.ToArray();
    }
}
