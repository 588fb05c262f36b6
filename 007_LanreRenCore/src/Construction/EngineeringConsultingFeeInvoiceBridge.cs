/*
 * Checks a workflow cycle's state and JSON payload and, when both pass, turns them into a
 * FeeInvoiceDraft for a sales invoice. TryBuildDraft first checks the state, then parses the
 * payload and identifies the document kind. It rejects a payload that already carries an invoice
 * id, then reads the party, an optional project, the amount, a label and the currency. Every field
 * read goes through TryString or TryDecimal, which look at the root object and then inside a
 * nested "fields" object. Failures return false with a message; only JSON parse errors are caught
 * as exceptions.
 */
using System.Globalization;
using System.Text.Json;

namespace LanreRen.Core.Construction;

/// <summary>Maps an approved fee milestone or payment application cycle to a Core sales invoice draft.</summary>
public static class EngineeringConsultingFeeInvoiceBridge
{
    /// <summary>
    /// Both values are compared case-insensitively against the payload's docType.
    /// </summary>
    public const string FeeDocType = "fee_milestone";
    public const string PaymentApplicationDocType = "eng_payment_application";

    /// <summary>
    /// ExternalReference is always "eng-consult-fee:" plus the cycle id. ProjectId stays null when
    /// no parseable project id exists.
    /// </summary>
    public sealed record FeeInvoiceDraft(
        Guid PartyId,
        Guid? ProjectId,
        decimal Amount,
        string Currency,
        string MilestoneLabel,
        string ExternalReference,
        string LineDescription);

    public static bool TryBuildDraft(
        string cycleState,
        string payloadJson,
        string cycleId,
        out FeeInvoiceDraft? draft,
        out string? error)
    {
        // Clearing both outs first means every false return leaves draft null and the true return
        // leaves error null.
        draft = null;
        error = null;

        // The state is checked before any parsing; "approved" also passes, while null or any other
        // value fails.
        if (!string.Equals(cycleState, "Approved", StringComparison.OrdinalIgnoreCase))
        {
            error = "Fee milestone must be Approved before creating a Core sales invoice.";
            return false;
        }

        // Whitespace-only payloads are rejected here instead of reaching the parser.
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            error = "Cycle payload is missing.";
            return false;
        }

        try
        {
            using JsonDocument doc = JsonDocument.Parse(payloadJson);
            JsonElement root = doc.RootElement;

            // An empty docType string passes this read but then matches neither billable type.
            if (!TryString(root, "docType", out string docType))
            {
                error = "docType is required on cycle payload.";
                return false;
            }

            bool isFeeMilestone = string.Equals(docType, FeeDocType, StringComparison.OrdinalIgnoreCase);
            bool isPaymentApplication = string.Equals(docType, PaymentApplicationDocType, StringComparison.OrdinalIgnoreCase);

            if (!isFeeMilestone && !isPaymentApplication)
            {
                error = "Cycle is not billable (fee_milestone or eng_payment_application).";
                return false;
            }

            // An empty or whitespace invoiceId does not block, because TryString trims it to "".
            // Any non-empty value is treated as an invoice already linked.
            if (TryString(root, "invoiceId", out string existingInvoice) && existingInvoice.Length > 0)
            {
                error = "A Core invoice is already linked to this milestone.";
                return false;
            }

            // The value must be a JSON string holding a Guid; a numeric or malformed value gives
            // this error.
            if (!TryString(root, "partyId", out string partyIdRaw) || !Guid.TryParse(partyIdRaw, out Guid partyId))
            {
                error = "partyId (Core customer) is required on the milestone.";
                return false;
            }

            Guid? projectId = null;
            // A missing or unparseable projectId is not an error; the draft simply gets no
            // project.
            if (TryString(root, "projectId", out string projectIdRaw) && Guid.TryParse(projectIdRaw, out Guid pid))
            {
                projectId = pid;
            }

            // Payment applications read netPayable and fee milestones read milestoneAmount. If
            // that value is missing, unparseable or not positive, the generic amount key is tried.
            // Example: {"milestoneAmount":"0","amount":1500} fails on 0 and then yields 1500 from
            // amount.
            if (!TryDecimal(root, isPaymentApplication ? "netPayable" : "milestoneAmount", out decimal amount) || amount <= 0m)
            {
                if (!TryDecimal(root, "amount", out amount) || amount <= 0m)
                {
                    error = isPaymentApplication
                        ? "netPayable must be greater than zero."
                        : "milestoneAmount must be greater than zero.";
                    return false;
                }
            }

            // The return value is ignored; a missing key leaves label as "". Payment applications
            // use their period as the label.
            TryString(root, isPaymentApplication ? "applicationPeriod" : "milestoneLabel", out string label);

            if (string.IsNullOrWhiteSpace(label))
            {
                // Falls back to an Arabic-named key, read at root or under fields like the others.
                TryString(root, "المعلم", out label);
            }

            label = string.IsNullOrWhiteSpace(label) ? "RIBA fee milestone" : label.Trim();
            TryString(root, "currency", out string currency);
            // Defaults to "SAR" when the currency is absent or blank; no other check is made on
            // it.
            currency = string.IsNullOrWhiteSpace(currency) ? "SAR" : currency.Trim();
            // Example: label "Stage 2" gives "Engineering consulting — Stage 2".
            string lineDescription = $"Engineering consulting — {label}";

            draft = new FeeInvoiceDraft(
                partyId,
                projectId,
                amount,
                currency,
                label,
                ExternalReference: $"eng-consult-fee:{cycleId}",
                LineDescription: lineDescription);
            return true;
        }
        catch (JsonException)
        {
            // Only malformed JSON lands here. Well-formed JSON with an array root fails in
            // TryString and yields the docType error instead.
            error = "Invalid cycle payload JSON.";
            return false;
        }
    }

    /// <summary>
    /// Only string-kind values count, and they are returned trimmed. A root property of another
    /// kind, such as a number, does not stop the lookup under "fields".
    /// </summary>
    private static bool TryString(JsonElement root, string name, out string value)
    {
        value = "";
        if (root.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        if (root.TryGetProperty(name, out JsonElement el) && el.ValueKind == JsonValueKind.String)
        {
            value = el.GetString()?.Trim() ?? "";
            return true;
        }

        if (root.TryGetProperty("fields", out JsonElement fields)
            && fields.ValueKind == JsonValueKind.Object
            && fields.TryGetProperty(name, out JsonElement f)
            && f.ValueKind == JsonValueKind.String)
        {
            value = f.GetString()?.Trim() ?? "";
            return true;
        }

        return false;
    }

    /// <summary>
    /// String values are parsed with NumberStyles.Number and the invariant culture, so "12,500.75"
    /// gives 12500.75. Raw JSON numbers are read only at the root, never under "fields".
    /// </summary>
    private static bool TryDecimal(JsonElement root, string name, out decimal value)
    {
        value = 0m;
        if (TryString(root, name, out string s) && decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
        {
            return true;
        }

        if (root.TryGetProperty(name, out JsonElement el) && el.ValueKind == JsonValueKind.Number && el.TryGetDecimal(out value))
        {
            return true;
        }

        return false;
    }
}
