using System.Globalization;

namespace LanreRen.Core.EInvoice;

public static class EtaQrEncoder
{
    public const string VerificationBaseUrl = "https://invoices.eta.gov.eg/documents/";

    /// <summary>
    /// The UUID is trimmed and then URL-escaped; a null uuid throws.
    /// </summary>
    public static string BuildVerificationUrl(string uuid) =>
        VerificationBaseUrl + Uri.EscapeDataString(uuid.Trim());

    /// <summary>
    /// The fields are joined with '|' and are not escaped, so a '|' inside internalId or
    /// sellerTaxId cannot be told apart from a separator.
    /// </summary>
    public static string BuildPhase1Payload(string uuid, string internalId, string sellerTaxId) =>
        $"{BuildVerificationUrl(uuid)}|{internalId}|{sellerTaxId}";

    /// <summary>
    /// Receipt portal roots of the e-receipt share link: the pre-production portal serves the
    /// "test" and "preprod" receipt environments, the production portal every other value.
    /// </summary>
    public const string ReceiptShareBaseUrl = "https://invoicing.eta.gov.eg/receipts/search/";
    public const string PreprodReceiptShareBaseUrl = "https://preprod.invoicing.eta.gov.eg/receipts/search/";

    /// <summary>
    /// E-receipt QR link: {portal}/receipts/search/{uuid}/share/{issued UTC}#Total:{total},IssuerRIN:{rin}.
    /// The issue time uses the receipt's dateTimeIssued format and the total is written with the
    /// invariant culture.
    /// </summary>
    public static string BuildShareUrl(string uuid, DateTimeOffset issuedAt, decimal total, string rin, string? environment)
    {
        var test = string.Equals(environment?.Trim(), "test", StringComparison.OrdinalIgnoreCase)
            || string.Equals(environment?.Trim(), "preprod", StringComparison.OrdinalIgnoreCase);
        var root = test ? PreprodReceiptShareBaseUrl : ReceiptShareBaseUrl;
        var issued = issuedAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        return $"{root}{Uri.EscapeDataString(uuid.Trim())}/share/{issued}#Total:{total.ToString(CultureInfo.InvariantCulture)},IssuerRIN:{rin}";
    }
}
