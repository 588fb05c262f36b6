/*
 * Finds the document type allowed for an activity, either from a desk id or from a JSON payload.
 * Both paths look up Map using a key built from the normalized activity code and the trimmed desk,
 * joined by a separator character. An explicit payload docType is accepted only if some entry for
 * that activity maps to it. Blank input, unparsable JSON or no match gives null.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace LanreRen.Core.Activity
{
    /// <summary>
    /// ISOLATED_TXN 쓰기 허용 매니페스트의 단일 진실 원천.
    /// </summary>
    internal static partial class ActivityIsolatedTxnManifest
    {
        internal static string? DocTypeFor(string? activityCode, string? deskId)
        {
            if (string.IsNullOrWhiteSpace(activityCode) || string.IsNullOrWhiteSpace(deskId))
                return null;
            var code = ActivityTaxonomy.Normalize(activityCode);
            var desk = deskId.Trim();
            return Map.TryGetValue(Key(code, desk), out var docType) ? docType : null;
        }

        /// <summary>페이로드의 docType 을 우선 사용하고, 없으면 stage(deskId)를 읽어 매니페스트에서 찾는다.</summary>
        internal static string? DocTypeFromPayload(string? activityCode, string? payloadJson)
        {
            // A non-blank docType decides the result: if it is not allowed for the activity, null
            // is returned with no fallback to stage.
            if (!string.IsNullOrWhiteSpace(payloadJson) && TryReadDocType(payloadJson, out var explicitDocType))
                return AllowedDocTypeFor(activityCode, explicitDocType);

            if (string.IsNullOrWhiteSpace(payloadJson)) return null;
            try
            {
                using var root = JsonDocument.Parse(payloadJson);
                if (root.RootElement.TryGetProperty("stage", out var st) && st.ValueKind == JsonValueKind.String)
                    return DocTypeFor(activityCode, st.GetString());
            }
            catch (JsonException) { }
            // Malformed JSON is swallowed and ends here as null.
            return null;
        }

        private static bool TryReadDocType(string payloadJson, out string docType)
        {
            docType = "";
            try
            {
                using var root = JsonDocument.Parse(payloadJson);
                if (root.RootElement.TryGetProperty("docType", out var dt) && dt.ValueKind == JsonValueKind.String)
                {
                    docType = dt.GetString()?.Trim() ?? "";
                    // A whitespace-only docType counts as absent, so the caller goes on to read
                    // stage.
                    return docType.Length > 0;
                }
            }
            catch (JsonException) { }
            return false;
        }

        private static string? AllowedDocTypeFor(string? activityCode, string docType)
        {
            if (string.IsNullOrWhiteSpace(activityCode)) return null;
            // An empty desk yields "code" plus separator, so the prefix matches that code's
            // entries for every desk.
            var prefix = Key(ActivityTaxonomy.Normalize(activityCode), "");
            foreach (var entry in Map)
            {
                // The comparison ignores case but returns the map's own spelling, so "invoice"
                // against a stored "Invoice" returns "Invoice".
                if (entry.Key.StartsWith(prefix, System.StringComparison.Ordinal)
                    && string.Equals(entry.Value, docType, System.StringComparison.OrdinalIgnoreCase))
                    return entry.Value;
            }
            return null;
        }

        /// <summary>
        /// The separator keeps code "AB" with desk "C" distinct from code "A" with desk "BC".
        /// </summary>
        private static string Key(string code, string desk) => code + "\u001F" + desk;
    }
}
