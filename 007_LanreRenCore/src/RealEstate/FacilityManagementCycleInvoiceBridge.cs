/*
 * Turns a facility-management cycle payload into a sales invoice draft, or reports why it cannot.
 * TryBuildDraft checks the cycle state first, then parses the JSON once and reads each value
 * through TryString, TryDecimal and TryDecimalFromFields, which look at the top-level object and
 * then at a nested "fields" object. When the payload has no docType, its stage is mapped through
 * FacilityManagementDomainTxnPolicy.DeskToDocType. Every failure sets error and leaves draft null;
 * success builds the record from the checked values.
 */
using System.Globalization;
using System.Text.Json;

namespace LanreRen.Core.RealEstate;

/// <summary>
/// Posts FM <c>fm_cycle_invoice</c> cycles (Posted/Approved) into Core sales invoices.
/// </summary>
public static class FacilityManagementCycleInvoiceBridge
{
    /// <summary>
    /// Compared case-insensitively with the payload's docType, or with the type mapped from its
    /// stage.
    /// </summary>
    public const string CycleInvoiceDocType = "fm_cycle_invoice";

    /// <summary>
    /// Validates FM cycle payload and builds a Core invoice draft for Real Estate secure sales.
    /// </summary>
    public static bool TryBuildDraft(
        string cycleState,
        string? payloadJson,
        string cycleId,
        out CycleInvoiceDraft? draft,
        out string? error)
    {
        draft = null;
        error = null;

        // The state check runs before any parsing, so a cycle in another state reports the state
        // error even when its JSON is also malformed.
        if (!string.Equals(cycleState, "Posted", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(cycleState, "Approved", StringComparison.OrdinalIgnoreCase))
        {
            error = "FM cycle invoice must be Posted or Approved before creating a Core sales invoice.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            error = "Cycle payload is missing.";
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            var root = doc.RootElement;
            // The stage fallback runs only when docType is not found; if both are missing, docType
            // stays empty and the check below rejects it.
            if (!TryString(root, "docType", out var docType) && TryString(root, "stage", out var stage))
                docType = FacilityManagementDomainTxnPolicy.DeskToDocType(stage);

            if (!string.Equals(docType, CycleInvoiceDocType, StringComparison.OrdinalIgnoreCase))
            {
                error = "Cycle is not an FM cycle invoice (fm_cycle_invoice).";
                return false;
            }

            // TryString returns true for an empty top-level string, so the length test treats an
            // empty invoiceId as not linked.
            if (TryString(root, "invoiceId", out var existingInvoice) && existingInvoice.Length > 0)
            {
                error = "A Core invoice is already linked to this FM cycle document.";
                return false;
            }

            // partyId must parse as a Guid; a malformed value fails the same way as a missing one.
            if (!TryString(root, "partyId", out var partyRaw) || !Guid.TryParse(partyRaw, out var partyId))
            {
                error = "partyId (Core customer) is required on the FM invoice.";
                return false;
            }

            // Top-level netAmount is tried first; if it is missing, unparsable or not positive,
            // the copy under fields gets a second chance. Example: top-level "0" with
            // fields.netAmount 120.5 yields 120.5. Strings use invariant culture, so "1,250.50"
            // gives 1250.50.
            if (!TryDecimal(root, "netAmount", out var amount) || amount <= 0)
            {
                if (!TryDecimalFromFields(root, "netAmount", out amount) || amount <= 0)
                {
                    error = "netAmount must be a positive number on the FM invoice payload.";
                    return false;
                }
            }

            // Currency defaults to SAR when it is absent or blank.
            var currency = TryString(root, "currency", out var curr) && curr.Length > 0 ? curr : "SAR";
            // A top-level sourceDocRef that is an empty string still counts as found, which gives
            // an empty reference in the description rather than the default.
            var sourceDoc = TryString(root, "sourceDocRef", out var srcRef) ? srcRef : "FM cycle";
            // ExternalReference ties the invoice back to the cycle; for example, cycleId "c-17"
            // gives "fm-cycle:c-17".
            draft = new CycleInvoiceDraft(
                PartyId: partyId,
                Amount: amount,
                Currency: currency,
                LineDescription: $"FM cycle billing — {sourceDoc}",
                ExternalReference: $"fm-cycle:{cycleId}");
            return true;
        }
        catch (JsonException)
        {
            // Only malformed JSON is caught here; other exceptions reach the caller.
            error = "Invalid cycle payload JSON.";
            return false;
        }
    }

    /// <summary>
    /// Reads a trimmed string from the root and then from root.fields. The top-level path accepts
    /// only JSON strings and can return true with an empty value. The fields path also accepts
    /// other kinds through their text and returns true only when the value is non-empty.
    /// </summary>
    private static bool TryString(JsonElement root, string name, out string value)
    {
        value = "";
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var el) && el.ValueKind == JsonValueKind.String)
        {
            value = el.GetString()?.Trim() ?? "";
            return true;
        }
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("fields", out var fields)
            && fields.ValueKind == JsonValueKind.Object && fields.TryGetProperty(name, out var fe))
        {
            value = fe.ValueKind == JsonValueKind.String
                ? fe.GetString()?.Trim() ?? ""
                : fe.ToString();
            return value.Length > 0;
        }
        return false;
    }

    /// <summary>
    /// Reads only the top level and accepts a JSON number that fits in decimal or a string parsed
    /// with invariant culture.
    /// </summary>
    private static bool TryDecimal(JsonElement root, string name, out decimal value)
    {
        value = 0;
        if (!root.TryGetProperty(name, out var el))
            return false;
        if (el.ValueKind == JsonValueKind.Number && el.TryGetDecimal(out value))
            return true;
        return el.ValueKind == JsonValueKind.String
               && decimal.TryParse(el.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Uses the same parsing as TryDecimal but reads fields.&lt;name&gt;, and returns false when
    /// fields is missing or is not an object.
    /// </summary>
    private static bool TryDecimalFromFields(JsonElement root, string name, out decimal value)
    {
        value = 0;
        if (!root.TryGetProperty("fields", out var fields) || fields.ValueKind != JsonValueKind.Object
            || !fields.TryGetProperty(name, out var el))
            return false;
        if (el.ValueKind == JsonValueKind.Number && el.TryGetDecimal(out value))
            return true;
        return el.ValueKind == JsonValueKind.String
               && decimal.TryParse(el.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// TryBuildDraft checks these values first: Amount is positive and PartyId comes from a parsed
    /// Guid.
    /// </summary>
    public sealed record CycleInvoiceDraft(
        Guid PartyId,
        decimal Amount,
        string Currency,
        string LineDescription,
        string ExternalReference);
}
