/*
 * Produces the phase-2 artifacts for an e-invoice, stores them under a "phase2" key inside the
 * invoice's payload JSON, and reads them back. Build serializes the invoice in the authority's
 * format and digests it, MergePhase2 writes that result into the payload, and TryRead is what
 * LegalPrintComposer uses to pull it out again for the QR code.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LanreRen.Core.EInvoice;

public static class EInvoicePhase2Support
{
    public static EInvoicePhase2Artifacts Build(CanonicalEInvoice document, string authorityCode)
    {
        // "ETA" and "ZATCA" are matched exactly and case-sensitively; any other code falls back to
        // default JSON serialization of the whole invoice.
        var payload = authorityCode switch
        {
            "ETA" => EtaDocumentBuilder.BuildCanonicalJson(document),
            "ZATCA" => ZatcaUblBuilder.Build(document),
            _ => JsonSerializer.Serialize(document),
        };

        // The same 32 SHA-256 bytes of the UTF-8 payload give both the lowercase hex hash and the
        // Base64 signature value.
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        var hash = Convert.ToHexString(bytes).ToLowerInvariant();
        var signature = Convert.ToBase64String(bytes);

        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var publicKey = Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo());

        return new EInvoicePhase2Artifacts
        {
            InvoiceHashHex = hash,
            SignatureBase64 = signature,
            PublicKeyBase64 = publicKey,
            CanonicalPayload = payload,
            UblXml = authorityCode == "ZATCA" ? payload : null,
        };
    }

    public static bool TryRead(JsonElement payloadRoot, out EInvoicePhase2Artifacts artifacts)
    {
        artifacts = new EInvoicePhase2Artifacts();
        if (payloadRoot.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        if (!payloadRoot.TryGetProperty("phase2", out var phase2))
        {
            return false;
        }

        artifacts = new EInvoicePhase2Artifacts
        {
            InvoiceHashHex = ReadString(phase2, "invoiceHashHex"),
            SignatureBase64 = ReadString(phase2, "signatureBase64"),
            PublicKeyBase64 = ReadString(phase2, "publicKeyBase64"),
            CanonicalPayload = ReadString(phase2, "canonicalPayload"),
            UblXml = ReadString(phase2, "ublXml"),
        };
        // The artifacts are assigned even when false is returned; success needs only a non-blank
        // hash, and missing or non-string fields become empty strings.
        return !string.IsNullOrWhiteSpace(artifacts.InvoiceHashHex);
    }

    public static string MergePhase2(string payloadJson, EInvoicePhase2Artifacts artifacts, string authorityCode)
    {
        // A blank payload is treated as an empty object; every existing top-level key is kept and
        // only "phase2" is replaced, so merging twice leaves one entry.
        using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(payloadJson) ? "{}" : payloadJson);
        var root = doc.RootElement.Clone();
        var merged = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(root.GetRawText()) ?? new Dictionary<string, JsonElement>();

        merged["phase2"] = JsonSerializer.SerializeToElement(new
        {
            authority = authorityCode,
            at = DateTimeOffset.UtcNow,
            mode = "LocalSimulation",
            invoiceHashHex = artifacts.InvoiceHashHex,
            signatureBase64 = artifacts.SignatureBase64,
            publicKeyBase64 = artifacts.PublicKeyBase64,
            canonicalPayload = artifacts.CanonicalPayload,
            ublXml = artifacts.UblXml,
        });

        return JsonSerializer.Serialize(merged);
    }

    private static string ReadString(JsonElement node, string name) =>
        node.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? ""
            : "";
}
