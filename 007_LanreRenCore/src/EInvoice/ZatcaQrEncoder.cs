/*
 * Encodes invoice fields as tag-length-value records and returns them Base64-encoded: each record
 * is one tag byte, one length byte and the value's UTF-8 bytes, with tags 1 to 5 always present
 * and 6 to 8 only when given.
 */
using System.Text;

namespace LanreRen.Core.EInvoice;

public static class ZatcaQrEncoder
{
    public static string EncodePhase1(
        string sellerName,
        string vatRegistration,
        DateTimeOffset timestamp,
        decimal totalWithVat,
        decimal vatTotal,
        string? invoiceHashHex = null,
        string? signatureBase64 = null,
        string? publicKeyBase64 = null)
    {
        var tags = new List<(byte Tag, string Value)>
        {
            (1, sellerName),
            (2, vatRegistration),
            (3, timestamp.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", global::System.Globalization.CultureInfo.InvariantCulture)),
            (4, FormatAmount(totalWithVat)),
            (5, FormatAmount(vatTotal)),
        };

        // Blank optional values are left out rather than written with zero length, and the
        // remaining tags keep ascending order.
        if (!string.IsNullOrWhiteSpace(invoiceHashHex))
        {
            tags.Add((6, invoiceHashHex));
        }

        if (!string.IsNullOrWhiteSpace(signatureBase64))
        {
            tags.Add((7, signatureBase64));
        }

        if (!string.IsNullOrWhiteSpace(publicKeyBase64))
        {
            tags.Add((8, publicKeyBase64));
        }

        var payload = new List<byte>();
        foreach (var (tag, value) in tags)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            // The length must fit one byte: a 15-character VAT number becomes 0x02, 0x0F and 15
            // bytes, while a 300-byte seller name throws.
            if (bytes.Length > 255)
            {
                throw new InvalidOperationException($"ZATCA TLV tag {tag} exceeds 255 bytes.");
            }

            payload.Add(tag);
            payload.Add((byte)bytes.Length);
            payload.AddRange(bytes);
        }

        return Convert.ToBase64String(payload.ToArray());
    }

    /// <summary>
    /// Two decimals with invariant culture, e.g. 115 becomes "115.00" and 15.5 becomes "15.50".
    /// </summary>
    private static string FormatAmount(decimal amount) =>
        amount.ToString("0.00", global::System.Globalization.CultureInfo.InvariantCulture);
}
