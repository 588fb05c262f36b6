using System.Security.Cryptography;
using System.Text.Json;

namespace LanreRen.Core.Licensing;

/// <summary>
/// Verifies licence codes. A code is <c>payload.signature</c>, both Base64url: the payload is the
/// JSON of a <see cref="LicenseDocument"/>, the signature an ECDSA P-256 / SHA-256 signature over
/// the payload bytes made with the vendor's private key. Only the public verification key belongs
/// here, and this build carries none: without it no signature can be checked, so every code is
/// refused as invalid. Nothing here can produce a code.
/// </summary>
public static class LicenseSigner
{
    /// <summary>The vendor's public key (SubjectPublicKeyInfo PEM). Not shipped in this build.</summary>
    private const string VerificationKeyPem = "";

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public static LicenseStatus Evaluate(string? code, DateTimeOffset now)
    {
        if (string.IsNullOrWhiteSpace(code))
            return Refused(missing: true, "لم يُدخل كود الترخيص.");

        var parts = code.Trim().Split('.');
        if (parts.Length != 2
            || !TryFromBase64Url(parts[0], out var payload)
            || !TryFromBase64Url(parts[1], out var signature))
            return Refused(missing: false, "كود الترخيص غير صالح.");

        if (string.IsNullOrWhiteSpace(VerificationKeyPem))
            return Refused(missing: false, "كود الترخيص غير صالح — لا يوجد مفتاح تحقق في هذه النسخة.");

        if (!Verify(payload, signature))
            return Refused(missing: false, "كود الترخيص غير صالح — التوقيع لا يطابق.");

        LicenseDocument? document;
        try
        {
            document = JsonSerializer.Deserialize<LicenseDocument>(payload, JsonOptions);
        }
        catch (JsonException)
        {
            document = null;
        }

        if (document is null || document.ExpiresAt == default)
            return Refused(missing: false, "كود الترخيص غير صالح.");

        if (document.ExpiresAt <= now)
        {
            return new LicenseStatus
            {
                Valid = false,
                Allowed = false,
                Expired = true,
                Mode = "expired",
                Message = $"انتهى الترخيص في {document.ExpiresAt:yyyy-MM-dd}. جدّد كود الترخيص للمتابعة.",
                Document = document
            };
        }

        return new LicenseStatus
        {
            Valid = true,
            Allowed = true,
            Mode = "licensed",
            Message = "الترخيص ساري.",
            Document = document
        };
    }

    private static bool Verify(byte[] payload, byte[] signature)
    {
        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(VerificationKeyPem);
            return key.VerifyData(payload, signature, HashAlgorithmName.SHA256);
        }
        catch (CryptographicException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    private static LicenseStatus Refused(bool missing, string message) => new()
    {
        Valid = false,
        Allowed = false,
        Missing = missing,
        Invalid = !missing,
        Mode = "locked",
        Message = message
    };

    private static bool TryFromBase64Url(string text, out byte[] bytes)
    {
        bytes = [];
        if (text.Length == 0) return false;
        var s = text.Replace('-', '+').Replace('_', '/');
        s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
        try
        {
            bytes = Convert.FromBase64String(s);
            return bytes.Length > 0;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
