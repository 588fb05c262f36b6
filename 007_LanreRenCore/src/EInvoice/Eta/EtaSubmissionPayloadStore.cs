/*
 * Stores ETA submission and portal-status records inside a document's payload JSON, under the
 * etaReceipt and etaPortal properties. Each merge method parses the payload into a JsonObject,
 * replaces its one property with the serialized record and returns the whole JSON, keeping the
 * other top-level properties. ReadReceipt reads etaReceipt back.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanreRen.Core.EInvoice.Eta;

/// <summary>ETA submission state persisted in the payload JSON under etaReceipt.</summary>
public sealed class EtaReceiptSubmissionRecord
{
    public string Uuid { get; set; } = "";
    public string? SubmissionId { get; set; }
    public string? QrUrl { get; set; }
    public DateTimeOffset SubmittedAt { get; set; }
    public bool Success { get; set; }
    public string? PortalStatus { get; set; }
    public string? LongId { get; set; }
}

public sealed class EtaPortalStatusRecord
{
    public string Kind { get; set; } = "invoice";
    public string? Number { get; set; }
    public string? Uuid { get; set; }
    public string? LongId { get; set; }
    public string? Status { get; set; }
    public string? SubmissionId { get; set; }
    public string? IssuedAt { get; set; }
    public DateTimeOffset SyncedAt { get; set; }
}

public static class EtaSubmissionPayloadStore
{
    /// <summary>
    /// Web defaults write camelCase names such as submissionId and qrUrl and read them
    /// case-insensitively, so what a merge writes a read can bind.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);

    public static string MergeReceipt(string? payloadJson, EtaReceiptSubmissionRecord record)
    {
        var root = ParseRoot(payloadJson);
        root["etaReceipt"] = JsonSerializer.SerializeToNode(record, Options);
        return root.ToJsonString(Options);
    }

    public static EtaReceiptSubmissionRecord? ReadReceipt(string? payloadJson)
    {
        // Returns null for a blank payload, a payload without etaReceipt, or JSON that fails to
        // parse or bind. The property name is matched exactly.
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(payloadJson);
            if (!doc.RootElement.TryGetProperty("etaReceipt", out var el))
            {
                return null;
            }

            return el.Deserialize<EtaReceiptSubmissionRecord>(Options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string MergePortalStatus(string? payloadJson, EtaPortalStatusRecord record)
    {
        var root = ParseRoot(payloadJson);
        root["etaPortal"] = JsonSerializer.SerializeToNode(record, Options);
        return root.ToJsonString(Options);
    }

    /// <summary>
    /// A blank, malformed or non-object payload yields a new empty object. Merging into it keeps
    /// only the new property and drops the old text.
    /// </summary>
    private static JsonObject ParseRoot(string? payloadJson)
    {
        if (string.IsNullOrWhiteSpace(payloadJson))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(payloadJson) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }
}
