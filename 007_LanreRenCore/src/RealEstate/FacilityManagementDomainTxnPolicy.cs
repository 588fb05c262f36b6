/*
 * Decides from the JSON payload alone whether a facility-management cycle action must be refused.
 * BlocksCycleTransition lets through other activity codes and payloads whose document type cannot
 * be resolved, then applies per-type rules for the Close and Post actions; true means blocked, and
 * reason says why. The document type comes from docType, or from stage through DeskToDocType. The
 * field helpers look at the top level, then a nested "payload" object, then a "fields" object, and
 * each helper call parses the JSON again.
 */
using System.Text.Json;
using LanreRen.Core.Activity;

namespace LanreRen.Core.RealEstate;

/// <summary>
/// Deterministic gates on FM domain desk cycles (<c>activity.domain.txn</c>) — JSON payload only.
/// </summary>
public static class FacilityManagementDomainTxnPolicy
{
    public const string ActivityCode = "facility_management";

    public static bool BlocksCycleTransition(
        string? activityCode,
        string? action,
        string? payloadJson,
        out string? reason)
    {
        reason = null;
        // Normalize runs before the comparison, so any code it maps to facility_management is
        // covered; other activities are never blocked here.
        if (!string.Equals(ActivityTaxonomy.Normalize(activityCode), ActivityCode, StringComparison.OrdinalIgnoreCase))
            return false;

        var act = action?.Trim() ?? "";
        // A payload that is unreadable or has no resolvable type is allowed through, not blocked.
        if (!TryResolveDocType(payloadJson, out var docType))
            return false;

        // Action is trimmed and compared case-insensitively; actions other than Close and Post
        // pass with no checks.
        if (string.Equals(act, "Close", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(docType, "fm_service_ticket", StringComparison.OrdinalIgnoreCase)
                && !HasNonEmptyField(payloadJson, "symptom"))
            {
                reason = "Service ticket cannot close without symptom description on payload.";
                return true;
            }

            if (string.Equals(docType, "fm_ticket_sla_close", StringComparison.OrdinalIgnoreCase))
            {
                if (!HasNonEmptyField(payloadJson, "resolutionNote"))
                {
                    reason = "SLA close requires resolutionNote on payload.";
                    return true;
                }
                // slaMet must be present, but any present value is accepted, because TryGetBool
                // returns true for every value it finds.
                if (!TryGetBool(payloadJson, "slaMet", out var slaMet))
                {
                    reason = "SLA close requires slaMet flag on payload.";
                    return true;
                }
                // Example: slaMet "no" with no penaltyAmount blocks the close, while slaMet "yes"
                // closes without one.
                if (!slaMet && !HasNonEmptyField(payloadJson, "penaltyAmount"))
                {
                    reason = "When SLA is not met, link penaltyAmount or create penalty charge first.";
                    return true;
                }
            }
        }

        if (string.Equals(act, "Post", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(docType, "fm_sla_contract", StringComparison.OrdinalIgnoreCase)
                && (!HasPartyLink(payloadJson) || !HasNonEmptyField(payloadJson, "contractRef")))
            {
                reason = "SLA contract cannot post without partyId and contractRef.";
                return true;
            }

            // These are the same partyId and netAmount conditions that
            // FacilityManagementCycleInvoiceBridge.TryBuildDraft checks, but the lookups differ:
            // here the values may also sit under a nested payload object.
            if (string.Equals(docType, "fm_cycle_invoice", StringComparison.OrdinalIgnoreCase)
                && (!HasPartyLink(payloadJson) || !HasPositiveAmount(payloadJson, "netAmount")))
            {
                reason = "FM cycle invoice cannot post without partyId and positive netAmount.";
                return true;
            }

            if (string.Equals(docType, "fm_sla_penalty_charge", StringComparison.OrdinalIgnoreCase)
                && !HasPositiveAmount(payloadJson, "penaltyAmount"))
            {
                reason = "Penalty charge cannot post without positive penaltyAmount.";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Public wrapper over TryResolveDocType; docType is empty whenever it returns false.
    /// </summary>
    public static bool TryReadDocType(string? payloadJson, out string docType)
    {
        docType = "";
        return TryResolveDocType(payloadJson, out docType);
    }

    private static bool TryResolveDocType(string? payloadJson, out string docType)
    {
        docType = "";
        if (string.IsNullOrWhiteSpace(payloadJson))
            return false;
        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            var root = doc.RootElement;
            // An explicit docType wins; if it is an empty string, the method returns false without
            // trying stage.
            if (TryGetProperty(root, "docType", out var dtEl) && dtEl.ValueKind == JsonValueKind.String)
            {
                docType = dtEl.GetString()?.Trim() ?? "";
                return docType.Length > 0;
            }
            // An unknown stage maps to an empty string, so the method returns false for it.
            if (TryGetProperty(root, "stage", out var stageEl) && stageEl.ValueKind == JsonValueKind.String)
            {
                var stage = stageEl.GetString()?.Trim() ?? "";
                docType = DeskToDocType(stage);
                return docType.Length > 0;
            }
        }
        catch (JsonException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Matches the desk id exactly and case-sensitively; any other value, including one with
    /// different casing, yields an empty string. Example: "invoice_post" gives fm_cycle_invoice.
    /// </summary>
    public static string DeskToDocType(string deskId)
        => deskId switch
        {
            "a76a26" => "fm_sla_response_times",
            "desk_85a53d" => "fm_sla_penalty_matrix",
            "desk_6a4bd6" => "fm_site_register",
            "preventive_maint" => "fm_ppm_plan",
            "b35e09" => "fm_ticket_priority",
            "bb5198" => "fm_subcontractor",
            "contract_desk" => "fm_sla_contract",
            "c34a65" => "fm_asset_register",
            "service_ticket" => "fm_service_ticket",
            "desk_961e2b" => "fm_work_assignment",
            "day_close" => "fm_ticket_sla_close",
            "desk_6ada4f" => "fm_sla_penalty_charge",
            "invoice_post" => "fm_cycle_invoice",
            "ops_insights" => "fm_ops_insights",
            "domain_policies" => "fm_domain_policy",
            _ => "",
        };

    private static bool HasPartyLink(string? payloadJson)
        => TryGetField(payloadJson, "partyId", out var p) && Guid.TryParse(p, out _);

    private static bool HasPositiveAmount(string? payloadJson, string name)
    {
        if (!TryGetField(payloadJson, name, out var raw))
            return false;
        // Parses with the current culture's number format; zero, negatives and non-numbers all
        // count as no amount.
        return decimal.TryParse(raw, out var n) && n > 0;
    }

    private static bool HasNonEmptyField(string? payloadJson, string name)
        => TryGetField(payloadJson, name, out var v) && v.Length > 0;

    private static bool TryGetBool(string? payloadJson, string name, out bool value)
    {
        value = false;
        if (!TryGetField(payloadJson, name, out var raw))
            return false;
        // bool.TryParse covers true and false in any casing.
        if (bool.TryParse(raw, out value))
            return true;
        // The fallback treats yes or 1 as true; any other text, such as "no" or "0", yields false,
        // while the field still counts as supplied.
        value = string.Equals(raw, "yes", StringComparison.OrdinalIgnoreCase)
                || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase)
                || raw == "1";
        return true;
    }

    /// <summary>
    /// Returns true even for an empty string value, leaving the emptiness check to callers such as
    /// HasNonEmptyField. Values that are not strings, such as numbers or booleans, come back as
    /// their element text.
    /// </summary>
    private static bool TryGetField(string? payloadJson, string name, out string value)
    {
        value = "";
        if (string.IsNullOrWhiteSpace(payloadJson))
            return false;
        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            var root = doc.RootElement;
            if (TryGetProperty(root, name, out var el))
            {
                value = el.ValueKind == JsonValueKind.String
                    ? el.GetString()?.Trim() ?? ""
                    : el.ToString();
                return true;
            }
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("fields", out var fields)
                && fields.ValueKind == JsonValueKind.Object && fields.TryGetProperty(name, out var fe))
            {
                value = fe.ValueKind == JsonValueKind.String
                    ? fe.GetString()?.Trim() ?? ""
                    : fe.ToString();
                return true;
            }
        }
        catch (JsonException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Searches the root object, then one level into "payload"; a root or payload that is not an
    /// object finds nothing.
    /// </summary>
    private static bool TryGetProperty(JsonElement root, string name, out JsonElement element)
    {
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out element))
            return true;
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("payload", out var payload)
            && payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty(name, out element))
            return true;
        element = default;
        return false;
    }
}
