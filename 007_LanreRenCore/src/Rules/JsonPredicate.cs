/*
 * Evaluates a JSON rule tree against a JSON data document: Evaluate dispatches on the rule's "op"
 * and recurses for and, or and not, while eq, gt and in read a dotted field path from the data
 * through ReadPath and test it against the rule's "value".
 */
using System.Text.Json;

namespace LanreRen.Core.Rules;

public static class JsonPredicate
{
    public static bool Evaluate(JsonElement rule, JsonElement data)
    {
        // A rule that is not an object, lacks "op" or names an unknown op is false; a missing
        // "args", "arg", "field" or "value" throws from GetProperty.
        if (rule.ValueKind != JsonValueKind.Object || !rule.TryGetProperty("op", out var op)) return false;
        return op.GetString() switch
        {
            "and" => rule.GetProperty("args").EnumerateArray().All(a => Evaluate(a, data)),
            "or" => rule.GetProperty("args").EnumerateArray().Any(a => Evaluate(a, data)),
            "not" => !Evaluate(rule.GetProperty("arg"), data),
            "eq" => Compare(rule, data) == 0,
            "gt" => Compare(rule, data) > 0,
            "in" => IsIn(rule, data),
            _ => false
        };
    }

    private static int Compare(JsonElement rule, JsonElement data)
    {
        var left = ReadPath(data, rule.GetProperty("field").GetString() ?? string.Empty);
        var right = rule.GetProperty("value");
        // Example: gt with field "order.total" and value 100 against {"order":{"total":150}}
        // compares 150 with 100, gets 1 and so is true.
        if (left.ValueKind == JsonValueKind.Number && right.ValueKind == JsonValueKind.Number)
            return left.GetDecimal().CompareTo(right.GetDecimal());
        // Non-numeric values are compared as case-insensitive text and only ever give 0 or -1.
        return string.Equals(left.ToString(), right.ToString(), StringComparison.OrdinalIgnoreCase) ? 0 : -1;
    }

    private static bool IsIn(JsonElement rule, JsonElement data)
    {
        var left = ReadPath(data, rule.GetProperty("field").GetString() ?? string.Empty).ToString();
        // Matching is ordinal and case-sensitive on each element's text form.
        return rule.GetProperty("value").EnumerateArray().Any(v => v.ToString() == left);
    }

    private static JsonElement ReadPath(JsonElement data, string path)
    {
        var cur = data;
        // Empty segments are dropped, so "a..b" reads a then b; any step that is not an object or
        // lacks the property returns a default element.
        foreach (var part in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
            if (cur.ValueKind != JsonValueKind.Object || !cur.TryGetProperty(part, out cur)) return default;
        return cur;
    }
}
