/*
 * Copies an account combination's segment values from its JSON text into six separate columns.
 * ApplyFromJson parses the text and passes it to ApplyFromValues. Empty text, or text that does
 * not parse into string values, clears all six columns.
 */
using System.Text.Json;

namespace LanreRen.Core.Masters;

public static class CombinationSegmentNormalizer
{
    public static void ApplyFromJson(AccountCombination row)
    {
        if (string.IsNullOrWhiteSpace(row.SegmentValuesJson))
        {
            Clear(row);
            return;
        }

        try
        {
            // A JSON null literal gives null here and falls back to an empty map, which leaves
            // every column null.
            var values = JsonSerializer.Deserialize<Dictionary<string, string>>(row.SegmentValuesJson)
                ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            ApplyFromValues(row, values);
        }
        catch
        {
            Clear(row);
        }
    }

    public static void ApplyFromValues(AccountCombination row, IReadOnlyDictionary<string, string> values)
    {
        row.SegCompany = Pick(values, "company");
        row.SegBranch = Pick(values, "branch");
        row.SegActivity = Pick(values, "activity");
        row.SegCostCenter = Pick(values, "cost_center");
        row.SegProject = Pick(values, "project");
        // natural_account is preferred; main_account is used only when natural_account is absent
        // or blank.
        row.SegNatural = Pick(values, "natural_account") ?? Pick(values, "main_account");
    }

    private static void Clear(AccountCombination row)
    {
        row.SegCompany = null;
        row.SegBranch = null;
        row.SegActivity = null;
        row.SegCostCenter = null;
        row.SegProject = null;
        row.SegNatural = null;
    }

    /// <summary>
    /// Every entry is scanned, so key case never matters whatever comparer the dictionary has; the
    /// first matching key with a non-blank value wins and is returned trimmed.
    /// </summary>
    private static string? Pick(IReadOnlyDictionary<string, string> values, string key)
    {
        foreach (var kv in values)
        {
            if (kv.Key.Equals(key, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(kv.Value))
                return kv.Value.Trim();
        }
        return null;
    }
}
