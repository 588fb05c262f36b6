/*
 * Searches the tax portal for invoices or receipts by number. It validates the kind and the query,
 * gets an OAuth token from the pre-production or production auth URL for that kind, and then tries
 * a fixed list of API paths in order. A non-success status, invalid JSON, a connection error or a
 * timeout moves on to the next path and records the error. The first path that answers
 * successfully has its rows found by ExtractRows, mapped by MapRow across several key spellings,
 * filtered by Matches and capped at 50.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using LanreRen.Core.EInvoice;
using LanreRen.Core.EInvoice.Eta;

namespace LanreRen.Infrastructure.EInvoice;

public sealed class EtaPortalClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Supplies both the auth URLs and the API bases for the pre-production and production
    /// environments.
    /// </summary>
    private readonly EInvoiceRuntimeOptions _runtime;

    public EtaPortalClient(IHttpClientFactory httpClientFactory, EInvoiceRuntimeOptions runtime)
    {
        _httpClientFactory = httpClientFactory;
        _runtime = runtime;
    }

    public async Task<EtaPortalSearchResult> SearchAsync(
        EtaModuleSettings settings,
        string kind,
        string query,
        CancellationToken ct)
    {
        // The kind is compared case-insensitively, so "Receipt" and "INVOICE" are both accepted;
        // any other value fails before any network call.
        var receipt = string.Equals(kind, "receipt", StringComparison.OrdinalIgnoreCase);
        if (!receipt && !string.Equals(kind, "invoice", StringComparison.OrdinalIgnoreCase))
            return EtaPortalSearchResult.Fail("kind must be invoice or receipt.");

        // The query is trimmed before the length check, so input that is only whitespace ends up
        // with length 0 and fails. For example, "  INV-7 " becomes "INV-7", which is 5 characters.
        // Values over 120 characters get the same message.
        var value = query.Trim();
        if (value.Length is < 1 or > 120)
            return EtaPortalSearchResult.Fail("A portal search value is required.");

        var client = _httpClientFactory.CreateClient();
        // This 45-second limit applies to each request sent on this client; when it expires, the
        // request surfaces as an OperationCanceledException, which is handled in the loop below.
        client.Timeout = TimeSpan.FromSeconds(45);

        // The test flag for the kind being searched chooses the environment: receipts use
        // IsReceiptTest and invoices use IsInvoiceTest, and true selects pre-production.
        var tokenUrl = receipt
            ? (settings.IsReceiptTest ? _runtime.EtaPreprodAuthUrl : _runtime.EtaProdAuthUrl)
            : (settings.IsInvoiceTest ? _runtime.EtaPreprodAuthUrl : _runtime.EtaProdAuthUrl);

        string token;
        try
        {
            // Any failure to get a token ends the search with that exception's message, so no path
            // is tried without a token.
            token = await EtaOAuthClient.FetchAccessTokenAsync(client, tokenUrl, settings, receipt, ct)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return EtaPortalSearchResult.Fail("ETA OAuth failed: " + ex.Message);
        }

        // Chosen with the same flag as the token URL, so the token and the API calls target the
        // same environment.
        var apiBase = receipt
            ? (settings.IsReceiptTest ? _runtime.EtaPreprodApiBase : _runtime.EtaProdApiBase)
            : (settings.IsInvoiceTest ? _runtime.EtaPreprodApiBase : _runtime.EtaProdApiBase);

        // The paths are tried in this order. The first one that returns a success status with JSON
        // that parses wins, even if it yields no rows.
        var paths = receipt
            ? new[]
            {
                "/api/v1/receipts/recent",
                "/api/v1.0/receipts/recent",
                "/api/v1/receipts/search",
                "/api/v1.0/receipts/search"
            }
            : new[]
            {
                "/api/v1.0/documents/search",
                "/api/v1/documents/search"
            };

        var lastErr = "ETA portal search failed.";
        foreach (var path in paths)
        {
            // Parameter names, their casing and the direction value all differ by kind. Receipts
            // filter by ReceiptNumber with Submitted, invoices by internalID with Sent, and both
            // request page 1 of 50.
            var qs = receipt
                ? new Dictionary<string, string>
                {
                    ["ReceiptNumber"] = value,
                    ["PageNo"] = "1",
                    ["PageSize"] = "50",
                    ["Direction"] = "Submitted"
                }
                : new Dictionary<string, string>
                {
                    ["internalID"] = value,
                    ["direction"] = "Sent",
                    ["pageNo"] = "1",
                    ["pageSize"] = "50"
                };

            // Trimming the trailing '/' from the base stops a doubled slash before the path. Each
            // key and value is percent-escaped, so the query "A B/1" is sent as "A%20B%2F1".
            var url = apiBase.TrimEnd('/') + path + "?" + string.Join("&", qs.Select(
                p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));

            // A new message is built for each path because an HttpRequestMessage cannot be sent
            // twice.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Sent for both kinds, using the environment setting of the kind being searched.
            request.Headers.Add("pososversion", EtaOAuthHeaders.PosOsVersion(
                settings,
                receipt,
                receipt ? settings.ReceiptEnvironment : settings.InvoiceEnvironment));
            // Only receipt requests carry the preshared key and model framework, plus the serial
            // when one is configured.
            if (receipt)
            {
                request.Headers.Add("presharedkey", EtaOAuthHeaders.PresharedKey(settings, true));
                request.Headers.Add("posmodelframework", EtaOAuthHeaders.PosModelFramework(settings));
                if (!string.IsNullOrWhiteSpace(settings.PosSerial))
                    request.Headers.Add("posserial", settings.PosSerial.Trim());
            }

            try
            {
                using var response = await client.SendAsync(request, ct).ConfigureAwait(false);
                // The body is read before the status check; it is not included in the error
                // message for a failing status.
                var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    lastErr = $"ETA portal returned {(int)response.StatusCode}.";
                    continue;
                }

                // An empty or whitespace-only body is parsed as "{}", which gives a success with
                // no items rather than a JsonException.
                using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
                var rows = ExtractRows(doc.RootElement);
                // Rows that MapRow rejects are dropped first, and Cast only narrows the nullable
                // type. The 50-item cap is applied after matching.
                var items = rows
                    .Select(row => MapRow(row, receipt))
                    .Where(row => row is not null)
                    .Cast<EtaPortalDocument>()
                    .Where(row => Matches(row, value, receipt))
                    .Take(50)
                    .ToList();

                // The result echoes the normalized kind and the trimmed query.
                return EtaPortalSearchResult.Success(receipt ? "receipt" : "invoice", value, items);
            }
            catch (JsonException)
            {
                lastErr = "ETA portal returned invalid JSON.";
                continue;
            }
            catch (HttpRequestException ex)
            {
                lastErr = "ETA portal connection failed: " + ex.Message;
                continue;
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                lastErr = "ETA portal request timed out.";
                continue;
            }
        }

        // Reached only after every path failed, and it reports the error from the last one.
        return EtaPortalSearchResult.Fail(lastErr);
    }

    /// <summary>
    /// A root array is used directly. Otherwise the result is the first listed property holding an
    /// array, checked in key order, so {"data":[...],"result":[...]} yields the result array. An
    /// object with none of these keys yields no rows.
    /// </summary>
    private static IEnumerable<JsonElement> ExtractRows(JsonElement root)
    {
        if (root.ValueKind == JsonValueKind.Array)
            return root.EnumerateArray();

        foreach (var key in new[] { "result", "results", "documents", "receipts", "data", "items" })
        {
            if (root.TryGetProperty(key, out var arr) && arr.ValueKind == JsonValueKind.Array)
                return arr.EnumerateArray();
        }

        return Array.Empty<JsonElement>();
    }

    /// <summary>
    /// Non-object rows return null and are dropped by the caller. Each field takes the first key
    /// variant whose value is a JSON string, so a numeric or null value is skipped, and the field
    /// becomes null if no variant qualifies.
    /// </summary>
    private static EtaPortalDocument? MapRow(JsonElement row, bool receipt)
    {
        // Declared static, so it cannot capture row, which is passed in explicitly.
        static string? GetString(string[] keys, ref JsonElement row)
        {
            foreach (var key in keys)
            {
                if (row.TryGetProperty(key, out var el) && el.ValueKind == JsonValueKind.String)
                    return el.GetString();
            }
            return null;
        }

        if (row.ValueKind != JsonValueKind.Object)
            return null;

        // Only the number keys depend on the kind; the other fields use the same key lists for
        // both kinds.
        return new EtaPortalDocument(
            receipt ? "receipt" : "invoice",
            GetString(receipt ? new[] { "receiptNumber", "ReceiptNumber", "number" } : new[] { "internalID", "internalId", "number" }, ref row),
            GetString(["uuid", "UUID"], ref row),
            GetString(["longId", "longID", "longid"], ref row),
            GetString(["status", "documentStatus", "submissionStatus", "reportingStatus"], ref row),
            GetString(["submissionId", "submissionUUID", "submissionUuid"], ref row),
            GetString(["dateTimeIssued", "submissionDate", "dateTimeReceived"], ref row));
    }

    /// <summary>
    /// Rows without a number are kept. Both kinds accept an exact case-insensitive match, and
    /// invoices also accept a substring, so the query "INV-1" keeps invoice "INV-10", while a
    /// receipt needs its full number.
    /// </summary>
    private static bool Matches(EtaPortalDocument row, string query, bool receipt)
    {
        if (string.IsNullOrWhiteSpace(row.Number))
            return true;
        return string.Equals(row.Number, query, StringComparison.OrdinalIgnoreCase)
            || (!receipt && row.Number.Contains(query, StringComparison.OrdinalIgnoreCase));
    }
}

/// <summary>
/// Kind is "invoice" or "receipt"; every other field is null when the row had no string under any
/// of its key variants.
/// </summary>
public sealed record EtaPortalDocument(
    string Kind,
    string? Number,
    string? Uuid,
    string? LongId,
    string? Status,
    string? SubmissionId,
    string? IssuedAt);

/// <summary>
/// Ok only says that a path answered successfully, so Items can be empty on success; on Fail, Items
/// is empty and Kind and Query are null.
/// </summary>
public sealed record EtaPortalSearchResult(
    bool Ok,
    string? Kind,
    string? Query,
    IReadOnlyList<EtaPortalDocument> Items,
    string? Error)
{
    public static EtaPortalSearchResult Success(
        string kind,
        string query,
        IReadOnlyList<EtaPortalDocument> items)
        => new(true, kind, query, items, null);

    public static EtaPortalSearchResult Fail(string error)
        => new(false, null, null, Array.Empty<EtaPortalDocument>(), error);
}
