/*
 * Turns a JSON settings string into approval rules, then checks whether a user's roles permit a
 * document action at a given total. Malformed JSON or a missing rules array yields an empty
 * matrix. ValidateTransition takes that parsed matrix and fails only when the user lacks the role
 * of the applicable rule with the highest threshold.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Security;

public static class WorkflowApprovalMatrix
{
    public sealed record Rule(string DocType, string Action, decimal MinAmount, string RequiredRoleCode);

    public sealed record Parsed(IReadOnlyList<Rule> Rules)
    {
        public static Parsed Empty { get; } = new(Array.Empty<Rule>());
    }

    public static Parsed Parse(string? settingsJson)
    {
        // No settings means no rules, so every transition then validates successfully.
        if (string.IsNullOrWhiteSpace(settingsJson)) return Parsed.Empty;
        try
        {
            using var doc = JsonDocument.Parse(settingsJson);
            var root = doc.RootElement;
            if (!root.TryGetProperty("rules", out var rules) || rules.ValueKind != JsonValueKind.Array)
                return Parsed.Empty;

            var list = new List<Rule>();
            foreach (var el in rules.EnumerateArray())
            {
                var docType = el.TryGetProperty("docType", out var dt) ? dt.GetString() : null;
                var action = el.TryGetProperty("action", out var ac) ? ac.GetString() : null;
                var role = el.TryGetProperty("requiredRoleCode", out var rr) ? rr.GetString() : null;
                // A missing or non-numeric minAmount becomes 0, so the rule covers any total of
                // zero or more.
                var min = el.TryGetProperty("minAmount", out var ma) && ma.TryGetDecimal(out var md) ? md : 0m;
                // Entries lacking any of the three codes are skipped, and later entries still
                // load.
                if (string.IsNullOrWhiteSpace(docType) || string.IsNullOrWhiteSpace(action) || string.IsNullOrWhiteSpace(role))
                    continue;
                list.Add(new Rule(docType, action, min, role));
            }

            return new Parsed(list);
        }
        catch (JsonException)
        {
            return Parsed.Empty;
        }
    }

    public static Result ValidateTransition(
        Parsed matrix,
        string docType,
        string action,
        decimal documentTotal,
        IReadOnlyCollection<string> userRoleCodes)
    {
        // The matching rule with the highest threshold counts, whatever the list order.
        var match = matrix.Rules.OrderByDescending(r => r.MinAmount).FirstOrDefault(r =>
            r.DocType.Equals(docType, StringComparison.OrdinalIgnoreCase) &&
            r.Action.Equals(action, StringComparison.OrdinalIgnoreCase) &&
            documentTotal >= r.MinAmount);

        // With rules at 0 and 10000, a total of 15000 picks the 10000 rule, while a negative total
        // matches neither and passes.
        if (match is null) return Result.Ok();
        // Role codes compare case-insensitively, and holding the one required role is enough.
        if (userRoleCodes.Any(c => c.Equals(match.RequiredRoleCode, StringComparison.OrdinalIgnoreCase)))
            return Result.Ok();

        return Result.Fail("VALIDATION", $"Approval requires role '{match.RequiredRoleCode}' for {docType} {action} above {match.MinAmount:N2}.");
    }
}
