/*
 * Turns a payload of nested dictionaries into compact JSON with keys in ordinal order at every
 * level, then derives an uppercase SHA-256 hex id from that text. InvoiceUuid strips any
 * signatures and uuid entries first, so the id depends only on the remaining content.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LanreRen.Core.EInvoice.Eta;

public static class EtaJsonCanonicalizer
{
    /// <summary>
    /// The camel-case policy applies only to properties of typed objects; dictionary keys are
    /// written exactly as stored, because this policy does not rename them.
    /// </summary>
    private static readonly JsonSerializerOptions SortOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false,
    };

    public static string CanonicalizeJson(Dictionary<string, object?> data)
    {
        var sorted = SortRecursive(data);
        return JsonSerializer.Serialize(sorted, SortOptions);
    }

    public static string InvoiceUuid(Dictionary<string, object?> invoiceData)
    {
        // 1. Remove signatures and uuid if present
        var cleanData = new Dictionary<string, object?>(invoiceData, StringComparer.OrdinalIgnoreCase);
        cleanData.Remove("signatures");
        cleanData.Remove("uuid");

        // 2. Canonicalize JSON (Sorted keys)
        var canonical = CanonicalizeJson(cleanData);

        // 3. Hash with SHA256
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(canonical));
        return Convert.ToHexString(bytes).ToUpperInvariant();
    }

    private static SortedDictionary<string, object?> SortRecursive(Dictionary<string, object?> data)
    {
        // Ordinal comparison orders keys by UTF-16 code units, so uppercase keys sort before
        // lowercase ones whatever the culture.
        var sorted = new SortedDictionary<string, object?>(StringComparer.Ordinal);
        foreach (var (key, value) in data)
        {
            sorted[key] = Normalize(value);
        }
        return sorted;
    }

    private static object? Normalize(object? value)
    {
        // Only Dictionary<string, object?> and IList<object?> are descended into, and lists keep
        // their order; other dictionary or collection types are returned as they are, with their
        // keys unsorted.
        if (value is Dictionary<string, object?> dict)
            return SortRecursive(dict);
        if (value is IList<object?> list)
            return list.Select(Normalize).ToList();
        return value;
    }
}
