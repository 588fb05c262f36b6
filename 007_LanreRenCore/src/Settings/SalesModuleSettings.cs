/*
 * Reads the quote validity period from sales settings JSON and returns the fallback (14 unless the
 * caller gives another) when the text is blank or unparsable, the key is missing, or the value is
 * not a positive 32-bit integer.
 */
using System.Text.Json;

namespace LanreRen.Core.Settings;

public static class SalesModuleSettings
{
    public static int QuoteValidityDays(string? settingsJson, int fallback = 14)
    {
        if (string.IsNullOrWhiteSpace(settingsJson))
            return fallback;

        try
        {
            using var doc = JsonDocument.Parse(settingsJson);
            if (doc.RootElement.TryGetProperty("quoteValidityDays", out var e)
                && e.ValueKind == JsonValueKind.Number
                && e.TryGetInt32(out var n)
                && n > 0)
                return n;
        }
        catch (JsonException)
        {
        }

        return fallback;
    }
}
