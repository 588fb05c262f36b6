/*
 * Maps document types of the form "prefix.rest" to an owning activity and uses that owner to gate
 * tenant access. Access checks allow the request when no owner can be found. They deny only when
 * an owner exists and neither the operating activity nor its picker storage alias matches it.
 * DocumentPayloadMatchesOperating parses JSON and delegates to PayloadActivityMatchesOperating. It
 * treats a blank payload as an empty object and malformed JSON as a mismatch.
 */
using System.Text.Json;

namespace LanreRen.Core.Activity;

/// <summary>
/// Resolves the official activity that owns an isolated transaction document type.
/// </summary>
public static class ActivityDocumentScope
{
    public static bool TryResolveActivityFromDocType(string? docType, out string activityCode)
    {
        activityCode = "";
        var dt = (docType ?? "").Trim();
        var dot = dt.IndexOf('.');
        // A dot at -1 (none) or 0 (leading) fails; "clinic.visit" yields the prefix "clinic",
        // while ".visit" resolves nothing.
        if (dot <= 0)
        {
            return false;
        }

        var prefix = dt[..dot];
        // An exact official code is tried before legacy prefix canonicalization.
        if (ActivityTaxonomy.TryGetOfficialExact(prefix, out var official))
        {
            activityCode = official.Code;
            return true;
        }

        if (ActivityNominalMerge.TryCanonicalizeLegacyDocPrefix(prefix, out var canonical))
        {
            activityCode = canonical;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Whether the current operating profile may read or write documents from the resolved activity.
    /// Nominal aliases are allowed when the operating profile matches the picker storage alias.
    /// </summary>
    public static bool OperatingMayAccessDocType(LanreRen.BuildingBlocks.TenantContext tenant, string? docType)
    {
        if (!TryResolveActivityFromDocType(docType, out var docActivity))
        {
            // Document types with no resolvable owner are not restricted.
            return true;
        }

        if (ActivityOperatingScope.AllowsExactOperatingActivity(tenant.OperatingActivityCode, docActivity))
        {
            return true;
        }

        // Fallback for nominal aliases: the operating code's picker storage alias must equal the
        // document's activity, ignoring case.
        return ActivityNominalMerge.TryPickerStorageAlias(tenant.OperatingActivityCode, out var alias) &&
               alias.Equals(docActivity, StringComparison.OrdinalIgnoreCase);
    }

    public static bool PayloadActivityMatchesOperating(
        LanreRen.BuildingBlocks.TenantContext tenant,
        JsonElement payload)
    {
        if (payload.ValueKind != JsonValueKind.Object)
        {
            // Non-object payloads, such as arrays or scalars, carry no activity and pass.
            return true;
        }

        if (!payload.TryGetProperty("activityCode", out var ac))
        {
            return true;
        }

        // The activityCode property is read as a string and compared with the operating activity.
        return ActivityOperatingScope.AllowsExactOperatingActivity(
            tenant.OperatingActivityCode,
            ac.GetString());
    }

    public static bool DocumentPayloadMatchesOperating(
        LanreRen.BuildingBlocks.TenantContext tenant,
        string? payloadJson)
    {
        try
        {
            // A blank payload becomes "{}", which has no activityCode and therefore matches.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(payloadJson) ? "{}" : payloadJson);
            return PayloadActivityMatchesOperating(tenant, doc.RootElement);
        }
        catch (JsonException)
        {
            // Unparseable JSON denies access rather than passing.
            return false;
        }
    }
}
