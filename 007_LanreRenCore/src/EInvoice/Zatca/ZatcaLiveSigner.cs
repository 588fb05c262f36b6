/*
 * Signs a precomputed SHA-256 invoice digest with a key read from a PEM file and returns Base64
 * signature and public key through out parameters instead of throwing. Sha256Bytes produces that
 * digest from the UBL XML text, and CreateEcdsa builds the curve object before the key import.
 */
using System.Security.Cryptography;
using System.Text;
using LanreRen.Core;
using LanreRen.Core.Compliance;

namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>توقيع ختم الفاتورة (SHA-256 → ECDSA raw r||s) بمفتاح المنشأة (CSID) — ZATCA SRS: ECDSA secp256k1.</summary>
public static class ZatcaLiveSigner
{
    /// <summary>يوقّع hash الفاتورة الخام (SHA-256 بايت، وليس --digest-value Base64) بمفتاح المنشأة.</summary>
    public static bool TrySignHash(string privateKeyPemPath, ReadOnlySpan<byte> invoiceHashSha256, out string signatureBase64, out string publicKeyBase64, out string? error)
    {
        signatureBase64 = "";
        publicKeyBase64 = "";
        error = null;

        // A blank or missing path fails before any file read. Read, import and signing exceptions
        // later on are caught, and their message is appended to error.
        if (string.IsNullOrWhiteSpace(privateKeyPemPath) || !File.Exists(privateKeyPemPath))
        {
            error = "ZATCA: مسار المفتاح الخاص (privateKeyPath) غير مُعد أو الملف غير موجود.";
            return false;
        }

        try
        {
            var pem = File.ReadAllText(privateKeyPemPath);
            using var ecdsa = CreateEcdsa();
            ecdsa.ImportFromPem(pem);

            // By default SignHash returns the fixed-width IEEE P1363 r||s form rather than DER,
            // and it signs the given bytes without hashing them again.
            var rawSignature = ecdsa.SignHash(invoiceHashSha256);
            signatureBase64 = Convert.ToBase64String(rawSignature);
            publicKeyBase64 = Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo());
            return true;
        }
        catch (Exception ex)
        {
            error = "ZATCA: فشل قراءة/توقيع المفتاح — " + ex.Message;
            return false;
        }
    }

    public static byte[] Sha256Bytes(string ublXmlUtf8) => SHA256.HashData(Encoding.UTF8.GetBytes(ublXmlUtf8));

    private static ECDsa CreateEcdsa()
    {
        try
        {
            // Uses secp256k1 when the platform accepts that name, and falls back to NIST P-256
            // when creating it throws CryptographicException.
            return ECDsa.Create(ECCurve.CreateFromFriendlyName("secP256k1"));
        }
        catch (CryptographicException)
        {
            return ECDsa.Create(ECCurve.NamedCurves.nistP256);
        }
    }
}
