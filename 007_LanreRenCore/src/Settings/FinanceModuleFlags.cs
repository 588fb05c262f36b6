/*
 * Holds finance module switches, built from the catalog's finance defaults merged with optional
 * JSON overrides from settings.
 */
using System.Text.Json;

namespace LanreRen.Core.Settings;

public sealed record FinanceModuleFlags(
    bool AutoPostJournals = true,
    bool RequireJournalApproval = true)
{
    public static FinanceModuleFlags Defaults => new();

    public static FinanceModuleFlags FromMerged(IReadOnlyDictionary<string, JsonElement> merged)
    {
        // AutoPostJournals is true only when the key exists and holds JSON true.
        // RequireJournalApproval stays true unless the key holds JSON false, so strings such as
        // "false" do not count.
        var autoPost = merged.TryGetValue("autoPostJournals", out var up) && up.ValueKind == JsonValueKind.True;
        var requireApproval = !merged.TryGetValue("requireJournalApproval", out var ap) ||
                              ap.ValueKind != JsonValueKind.False;
        return new FinanceModuleFlags(AutoPostJournals: autoPost, RequireJournalApproval: requireApproval);
    }

    public static FinanceModuleFlags ParseSettingsJson(string settingsJson)
    {
        JsonElement? overrides = null;
        if (!string.IsNullOrWhiteSpace(settingsJson))
        {
            using var doc = JsonDocument.Parse(settingsJson);
            // The clone keeps the root usable after the document is disposed at the end of this
            // block.
            overrides = doc.RootElement.Clone();
        }

        var merged = ModuleSettingsCatalog.Merge(ModuleSettingsCatalog.Defaults("finance"), overrides);
        return FromMerged(merged);
    }
}
