using System.Security.Cryptography;
using System.Text;

namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>حساب hash الفاتورة (SHA-256 → Base64) للسلسلة — القيمة نفسها تُوضع في الختم.</summary>
public static class ZatcaInvoiceHasher
{
    /// <summary>
    /// Hashes the exact UTF-8 bytes, so any whitespace or encoding change in the XML gives a
    /// different hash and breaks the chain.
    /// </summary>
    public static string HashXmlBase64(string ublXmlUtf8)
    {
        var digest = SHA256.HashData(Encoding.UTF8.GetBytes(ublXmlUtf8));
        return Convert.ToBase64String(digest);
    }
}
