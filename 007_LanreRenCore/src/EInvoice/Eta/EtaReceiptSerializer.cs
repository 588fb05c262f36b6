/*
 * Produces the flat canonical string of an ETA receipt dictionary and derives the receipt uuid
 * from it. Keys are upper-cased and quoted, scalars become quoted invariant-culture strings, and a
 * list value repeats its key before each element, with no separators. GenerateUuid blanks
 * header.uuid on a deep copy, so the caller's dictionary keeps its value, then hashes the UTF-8
 * string with SHA-256 and returns 64 lowercase hex characters.
 */
using System.Collections;
using System.Globalization;
using System.Text;

namespace LanreRen.Core.EInvoice.Eta;

/// <summary>ETA canonical string serialization for ereceipts (spec v1.2).</summary>
public static class EtaReceiptSerializer
{
    public static string Serialize(object? data) => SerializeNode(data);

    public static string GenerateUuid(Dictionary<string, object> receiptData)
    {
        var clone = DeepClone(receiptData);
        if (clone.TryGetValue("header", out var headerObj) && headerObj is Dictionary<string, object> header)
        {
            header["uuid"] = "";
        }

        var serialized = Serialize(clone);
        var hash = System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(serialized));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static string SerializeNode(object? node)
    {
        if (node is not Dictionary<string, object> map)
        {
            return Quote(node);
        }

        var sb = new StringBuilder();
        foreach (var (keyRaw, value) in map)
        {
            var keyNorm = keyRaw.ToUpperInvariant();
            // Lists get no brackets, so an itemData list with two items becomes
            // "ITEMDATA"<item1>"ITEMDATA"<item2>. Likewise {"header":{"uuid":""}} becomes
            // "HEADER""UUID""". Keys follow the map's enumeration order.
            if (value is IList list and not Dictionary<string, object>)
            {
                foreach (var item in list)
                {
                    sb.Append('"').Append(keyNorm).Append('"');
                    sb.Append(SerializeChild(item));
                }

                continue;
            }

            sb.Append('"').Append(keyNorm).Append('"');
            sb.Append(SerializeChild(value));
        }

        return sb.ToString();
    }

    private static string SerializeChild(object? value) =>
        value is Dictionary<string, object> or IList ? SerializeNode(value) : Quote(value);

    /// <summary>
    /// A decimal keeps its stored scale, so 30.67m gives "30.67" and 30.00m gives "30.00".
    /// </summary>
    private static string Quote(object? value) =>
        "\"" + Convert.ToString(value, CultureInfo.InvariantCulture) + "\"";

    private static Dictionary<string, object> DeepClone(Dictionary<string, object> source)
    {
        // The copy uses case-insensitive keys, so the "header" lookup in GenerateUuid also matches
        // "Header".
        var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (var (key, value) in source)
        {
            result[key] = CloneValue(value)!;
        }

        return result;
    }

    private static object? CloneValue(object? value) =>
        value switch
        {
            Dictionary<string, object> map => DeepClone(map),
            IList<object> list => list.Select(CloneValue).ToList(),
            _ => value
        };
}
