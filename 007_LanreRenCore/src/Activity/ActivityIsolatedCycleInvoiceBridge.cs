/*
 * Turns a posted or approved isolated cycle payload into a FeeInvoiceDraft for the Core
 * sales-invoice path, reusing the engineering consulting draft type. Checks run in order: the
 * activity is not engineering_consulting, the state, a payload is present, a billable document, no
 * linked invoiceId, a Guid partyId and a positive amount. The first failure sets error and returns
 * false with draft null. Fields are read at the top level first and then from a nested "fields"
 * object.
 */
using System.Globalization;
using System.Text.Json;
using LanreRen.Core.Construction;

namespace LanreRen.Core.Activity;

/// <summary>
/// Optional Core sales-invoice bridge for isolated cycle transactions.
/// </summary>
public static class ActivityIsolatedCycleInvoiceBridge
{
    public static bool TryBuildFeeDraft(
        string activityCode,
        string? cycleState,
        string? payloadJson,
        string cycleId,
        out EngineeringConsultingFeeInvoiceBridge.FeeInvoiceDraft? draft,
        out string? error)
    {
        draft = null;
        error = null;

        var normalized = ActivityTaxonomy.Normalize(activityCode);
        // engineering_consulting is refused here because it has its own fee bridge.
        if (string.Equals(normalized, "engineering_consulting", StringComparison.OrdinalIgnoreCase))
        {
            error = "Use engineering consulting fee bridge.";
            return false;
        }

        // The state compare ignores case, so "posted" passes; a null state fails.
        if (!string.Equals(cycleState, "Posted", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(cycleState, "Approved", StringComparison.OrdinalIgnoreCase))
        {
            error = "Cycle invoice must be Posted or Approved before creating a Core sales invoice.";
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
            // docType falls back from the payload to the manifest, then to an empty string.
            var docType = ReadString(root, "docType")
                          ?? ActivityIsolatedTxnManifest.DocTypeFromPayload(normalized, payloadJson)
                          ?? "";
            var stage = ReadString(root, "stage") ?? "";
            // Billable means stage "invoice_post", or a docType containing "cycle_invoice" or
            // ending in "__invoice_post".
            if (!ActivityIsolatedFleetTxnPolicy.IsBillableDoc(docType, stage))
            {
                error = "Cycle is not a billable invoice document.";
                return false;
            }

            // Any non-empty invoiceId means a Core invoice is already linked, so the bridge
            // refuses to create a second one.
            if (!string.IsNullOrEmpty(ReadString(root, "invoiceId")))
            {
                error = "A Core invoice is already linked to this cycle.";
                return false;
            }

            var partyAttr = ReadString(root, "partyId");
            // partyId must parse as a Guid; a present but malformed value fails the same way a
            // missing one does.
            if (partyAttr is null || !Guid.TryParse(partyAttr, out var partyId))
            {
                error = "partyId (Core customer) is required.";
                return false;
            }

            // Zero and negative amounts are rejected along with unparseable ones.
            if (!TryAmount(root, out var netAmount) || netAmount <= 0)
            {
                error = "netAmount (or fields.netAmount) must be positive.";
                return false;
            }

            // Currency defaults to SAR when absent.
            var currency = ReadString(root, "currency") ?? "SAR";
            var sourceRef = ReadString(root, "sourceDocRef") ?? docType;
            // With normalized "clinic", cycleId "42" and sourceRef "INV-7", the reference becomes
            // "clinic:cycle:42" and the description "clinic cycle billing — INV-7"; the second
            // argument is always null.
            draft = new EngineeringConsultingFeeInvoiceBridge.FeeInvoiceDraft(
                partyId,
                null,
                netAmount,
                currency,
                sourceRef,
                normalized + ":cycle:" + cycleId,
                $"{normalized} cycle billing — {sourceRef}");
            return true;
        }
        catch (JsonException)
        {
            error = "Invalid cycle payload JSON.";
            return false;
        }
    }

    /// <summary>
    /// A top-level property is used only if it is a string. Otherwise the nested "fields" value is
    /// used, where a non-string such as 12 comes back as its raw text "12". A nested blank string
    /// comes back as its untrimmed raw text.
    /// </summary>
    private static string? ReadString(JsonElement root, string name)
    {
        if (root.TryGetProperty(name, out var el) && el.ValueKind == JsonValueKind.String)
        {
            return el.GetString()?.Trim();
        }

        if (root.TryGetProperty("fields", out var fields) && fields.ValueKind == JsonValueKind.Object &&
            fields.TryGetProperty(name, out var inner))
        {
            var s = inner.ValueKind == JsonValueKind.String ? inner.GetString()?.Trim() : null;
            return string.IsNullOrEmpty(s) ? inner.ToString() : s;
        }

        return null;
    }

    private static bool TryAmount(JsonElement root, out decimal amount)
    {
        amount = 0;
        // When a top-level netAmount exists, it alone decides the result: an unparseable top-level
        // value fails even if fields.netAmount is valid.
        if (root.TryGetProperty("netAmount", out var el))
        {
            return TryDecimal(el, out amount);
        }

        return root.TryGetProperty("fields", out var fields) && fields.ValueKind == JsonValueKind.Object &&
               fields.TryGetProperty("netAmount", out var inner) &&
               TryDecimal(inner, out amount);
    }

    private static bool TryDecimal(JsonElement el, out decimal value)
    {
        value = 0;
        // Accepts JSON numbers, or strings parsed with the invariant culture, so "1,250.50" gives
        // 1250.50; booleans, null and objects fail.
        return el.ValueKind switch
        {
            JsonValueKind.Number => el.TryGetDecimal(out value),
            JsonValueKind.String => decimal.TryParse(el.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value),
            _ => false
        };
    }
}
