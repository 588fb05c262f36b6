/*
 * Carries the signing outputs for an e-invoice: optional UBL XML, a hex hash, a Base64 signature
 * and public key, and canonical payload text.
 */
namespace LanreRen.Core.EInvoice;

public sealed class EInvoicePhase2Artifacts
{
    public string? UblXml { get; init; }
    public string InvoiceHashHex { get; init; } = string.Empty;
    public string SignatureBase64 { get; init; } = string.Empty;
    public string PublicKeyBase64 { get; init; } = string.Empty;
    public string CanonicalPayload { get; init; } = string.Empty;
}
