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
}
