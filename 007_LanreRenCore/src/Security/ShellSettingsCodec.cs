using System.Text.Json;

namespace LanreRen.Core.Security;

/// <summary>
/// One canonical storage encoding for the shell's menu lists: a JSON array of trimmed, non-blank
/// ids, each kept once (first position wins, case ignored).
/// </summary>
public static class ShellSettingsCodec
{
    public static string WriteList(IEnumerable<string?> items) =>
        JsonSerializer.Serialize(Clean(items));

    /// <summary>Blank or malformed text reads as an empty list rather than an error.</summary>
    public static IReadOnlyList<string> ParseList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        try
        {
            return Clean(JsonSerializer.Deserialize<List<string?>>(json) ?? []);
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static List<string> Clean(IEnumerable<string?> items) =>
        items.Where(i => !string.IsNullOrWhiteSpace(i))
            .Select(i => i!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
}
