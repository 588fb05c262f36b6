/*
 * Reads the purchasing module's settings JSON into a typed Parsed record. Catalog defaults and the
 * installed JSON are combined by ModuleSettingsCatalog.Merge, then each key is read with a strict
 * type rule and a fallback. ResolveThreeWayTolerance turns the parsed tolerance amount and percent
 * into one tolerance for a given total.
 */
using System.Globalization;
using System.Text.Json;
using LanreRen.Core.Settings;

namespace LanreRen.Core.Commercial;

public static class PurchasingModuleSettings
{
    public static Parsed Parse(string? settingsJson)
    {
        var defaults = ModuleSettingsCatalog.Defaults("purchasing");
        // Null, empty or whitespace JSON means there are no installed values. Non-blank text that
        // is not valid JSON makes JsonDocument.Parse throw.
        JsonElement? installed = string.IsNullOrWhiteSpace(settingsJson)
            ? null
            : JsonDocument.Parse(settingsJson).RootElement;
        var merged = ModuleSettingsCatalog.Merge(defaults, installed);

        // A flag is true only when the merged value is the JSON literal true; a missing key, the
        // string "true" or the number 1 all read as false.
        var grnRequired = merged.TryGetValue("grnRequiredBeforeInvoice", out var grn) && grn.ValueKind == JsonValueKind.True;
        var threeWay = merged.TryGetValue("threeWayMatch", out var tw) && tw.ValueKind == JsonValueKind.True;
        var threeWayLine = merged.TryGetValue("threeWayMatchLineLevel", out var lineLevel) && lineLevel.ValueKind == JsonValueKind.True;
        var supplierQuote = merged.TryGetValue("supplierQuoteRequired", out var sq) && sq.ValueKind == JsonValueKind.True;
        var tolerance = ReadDecimal(merged, "threeWayMatchToleranceAmount", 0.05m);
        var tolerancePct = ReadDecimal(merged, "threeWayMatchTolerancePercent", 0m);
        var requireApproval = ReadDecimal(merged, "requireApprovalAbove", 0m);

        return new Parsed(
            GrnRequired: grnRequired,
            ThreeWayMatch: threeWay,
            ThreeWayMatchToleranceAmount: tolerance,
            ThreeWayMatchTolerancePercent: tolerancePct,
            ThreeWayMatchLineLevel: threeWayLine,
            RequireApprovalAbove: requireApproval,
            SupplierQuoteRequired: supplierQuote);
    }

    /// <summary>Effective tolerance = max(amount, reference total * percent/100).</summary>
    public static decimal ResolveThreeWayTolerance(Parsed settings, decimal referenceTotal)
    {
        // With amount 0.05, percent 1 and reference total 200, pct is 2, so the tolerance is 2. A
        // zero or negative percent leaves the amount alone.
        var pct = settings.ThreeWayMatchTolerancePercent > 0m
            ? referenceTotal * settings.ThreeWayMatchTolerancePercent / 100m
            : 0m;
        return Math.Max(settings.ThreeWayMatchToleranceAmount, pct);
    }

    private static decimal ReadDecimal(
        IReadOnlyDictionary<string, JsonElement> merged,
        string key,
        decimal fallback)
    {
        if (!merged.TryGetValue(key, out var el))
            return fallback;

        // Numbers too large for decimal fail TryGetDecimal and fall back. Strings are parsed with
        // the invariant culture and thousands separators allowed, so "1,250.50" reads as 1250.50.
        if (el.ValueKind == JsonValueKind.Number && el.TryGetDecimal(out var d))
            return d;
        if (el.ValueKind == JsonValueKind.String && decimal.TryParse(el.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var ds))
            return ds;
        return fallback;
    }

    public sealed record Parsed(
        bool GrnRequired,
        bool ThreeWayMatch,
        decimal ThreeWayMatchToleranceAmount,
        decimal ThreeWayMatchTolerancePercent,
        bool ThreeWayMatchLineLevel,
        decimal RequireApprovalAbove,
        bool SupplierQuoteRequired);
}
