/*
 * Decides whether a cycle action must be blocked because required header fields are missing, and
 * returns a reason when it does. engineering_consulting and facility_management are never blocked.
 * The document is classified from the manifest docType and the top-level stage. Post on an invoice
 * needs a Guid partyId and a positive amount, and Post on a contract needs partyId and
 * contractRef. Close on a service ticket needs symptom, and Close on an SLA document needs
 * resolutionNote and slaMet. Each field helper parses the payload again and reads top-level fields
 * before "fields". IsBillableDoc is shared with the invoice bridge.
 */
using System.Text.Json;

namespace LanreRen.Core.Activity;

/// <summary>
/// Transactional guards: required header fields before party-bound cycle actions.
/// </summary>
public static class ActivityIsolatedFleetTxnPolicy
{
    public static bool BlocksCycleTransition(
        string? activityCode,
        string? action,
        string? payloadJson,
        out string? reason)
    {
        reason = null;
        var normalized = ActivityTaxonomy.Normalize(activityCode);
        if (string.Equals(normalized, "engineering_consulting", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (string.Equals(normalized, "facility_management", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The action is trimmed and compared without case; actions other than Post and Close are
        // never blocked.
        var a = action?.Trim() ?? "";
        var docType = ActivityIsolatedTxnManifest.DocTypeFromPayload(normalized, payloadJson) ?? "";
        // Stage is read only at the top level, unlike the field helpers, which also look inside
        // "fields".
        var stage = ReadStage(payloadJson);

        if (string.Equals(a, "Post", StringComparison.OrdinalIgnoreCase))
        {
            // Rules run in sequence, so a document that matches both the invoice and the contract
            // checks must satisfy both.
            if (IsInvoiceDoc(docType, stage) && (!HasPartyLink(payloadJson) || !HasPositiveAmount(payloadJson)))
            {
                reason = "Cycle invoice cannot post without partyId and positive netAmount (or fields.netAmount).";
                return true;
            }

            // Any docType containing "contract" counts, for example "contractor_visit".
            if (IsContractDoc(docType, stage) && (!HasPartyLink(payloadJson) || !HasNonEmpty(payloadJson, "contractRef")))
            {
                reason = "Contract desk cannot post without partyId and contractRef.";
                return true;
            }
        }

        if (string.Equals(a, "Close", StringComparison.OrdinalIgnoreCase))
        {
            if (IsServiceTicketDoc(docType, stage) && !HasNonEmpty(payloadJson, "symptom"))
            {
                reason = "Service ticket cannot close without symptom on payload.";
                return true;
            }

            // Both the "day_close" stage and a docType containing "sla_close" select the SLA close
            // rule.
            if (IsSlaCloseDoc(docType, stage))
            {
                if (!HasNonEmpty(payloadJson, "resolutionNote"))
                {
                    reason = "SLA close requires resolutionNote on payload.";
                    return true;
                }

                // Only presence is checked: any non-empty slaMet, even "no", satisfies it.
                if (!TryGetBool(payloadJson, "slaMet", out _))
                {
                    reason = "SLA close requires slaMet flag on payload.";
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Nulls are turned into empty strings before classification.
    /// </summary>
    internal static bool IsBillableDoc(string docType, string stage) =>
        IsInvoiceDoc(docType ?? "", stage ?? "");

    /// <summary>
    /// For example, docType "rental__invoice_post" or stage "Invoice_Post" classifies as an
    /// invoice.
    /// </summary>
    private static bool IsInvoiceDoc(string docType, string stage) =>
        stage.Equals("invoice_post", StringComparison.OrdinalIgnoreCase) ||
        docType.Contains("cycle_invoice", StringComparison.OrdinalIgnoreCase) ||
        docType.EndsWith("__invoice_post", StringComparison.OrdinalIgnoreCase);

    private static bool IsContractDoc(string docType, string stage) =>
        stage.Equals("contract_desk", StringComparison.OrdinalIgnoreCase) ||
        docType.Contains("contract", StringComparison.OrdinalIgnoreCase);

    private static bool IsServiceTicketDoc(string docType, string stage) =>
        stage.Equals("service_ticket", StringComparison.OrdinalIgnoreCase) ||
        docType.Contains("service_ticket", StringComparison.OrdinalIgnoreCase);

    private static bool IsSlaCloseDoc(string docType, string stage) =>
        stage.Equals("day_close", StringComparison.OrdinalIgnoreCase) ||
        docType.Contains("sla_close", StringComparison.OrdinalIgnoreCase);

    private static string ReadStage(string? payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            return "";
        }

        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            if (doc.RootElement.TryGetProperty("stage", out var stageEl) && stageEl.ValueKind == JsonValueKind.String)
            {
                return stageEl.GetString()?.Trim() ?? "";
            }
        }
        catch (JsonException)
        {
            // Malformed JSON gives an empty stage, so only the docType can classify the document.
            return "";
        }

        return "";
    }

    private static bool HasPartyLink(string? payloadJson) =>
        TryGetField(payloadJson, "partyId", out var id) &&
        Guid.TryParse(id, out _);

    private static bool HasPositiveAmount(string? payloadJson)
    {
        if (TryGetDecimal(payloadJson, "netAmount", out var amount) && amount > 0)
        {
            return true;
        }

        // netPayable is accepted here as an alternative, but the invoice bridge reads only
        // netAmount, so a payload with just netPayable can post yet fail in the bridge.
        return TryGetDecimal(payloadJson, "netPayable", out amount) && amount > 0;
    }

    private static bool HasNonEmpty(string? payloadJson, string name) =>
        TryGetField(payloadJson, name, out var value) && value.Length > 0;

    /// <summary>
    /// Returns true for any non-empty field. value is true only for a parseable boolean true or for
    /// "yes", "true" or "1"; for example "no" returns true with value false.
    /// </summary>
    private static bool TryGetBool(string? payloadJson, string name, out bool value)
    {
        value = false;
        if (!TryGetField(payloadJson, name, out var raw))
        {
            return false;
        }

        if (bool.TryParse(raw, out value))
        {
            return true;
        }

        value = string.Equals(raw, "yes", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase) ||
                raw == "1";
        return true;
    }

    private static bool TryGetDecimal(string? payloadJson, string name, out decimal value)
    {
        value = 0;
        if (!TryGetField(payloadJson, name, out var raw))
        {
            return false;
        }

        // Parses with the current culture, unlike the bridge, which uses the invariant culture.
        return decimal.TryParse(raw, out value);
    }

    /// <summary>
    /// A non-string top-level value is returned as its raw text. An empty top-level value returns
    /// false without checking "fields": an empty top-level partyId hides a valid fields.partyId.
    /// </summary>
    private static bool TryGetField(string? payloadJson, string name, out string value)
    {
        value = "";
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            var root = doc.RootElement;
            if (root.TryGetProperty(name, out var el))
            {
                value = el.ValueKind == JsonValueKind.String
                    ? el.GetString()?.Trim() ?? ""
                    : el.ToString();
                return value.Length > 0;
            }

            if (root.TryGetProperty("fields", out var fields) && fields.ValueKind == JsonValueKind.Object &&
                fields.TryGetProperty(name, out var inner))
            {
                // A nested non-string, including JSON null, is returned as its raw text.
                value = (inner.ValueKind == JsonValueKind.String ? inner.GetString()?.Trim() : null) ?? inner.ToString();
                return value.Length > 0;
            }
        }
        catch (JsonException)
        {
            // Malformed JSON reports the field as absent, which blocks any rule that requires that
            // field.
            return false;
        }

        return false;
    }
}
