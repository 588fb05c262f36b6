/*
 * Submits an invoice to the ZATCA Fatoora API. SubmitAsync checks the credentials, builds the URL
 * from ResolveApiRoot and PathForFlow, and posts JSON containing the hash, the UUID and the base64
 * XML with Basic authentication. It turns the status into an Arabic message through
 * ZatcaFatooraMessages. Only successful responses are parsed, for clearedInvoice and
 * reportingStatus; failures return the raw body and status.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using LanreRen.Core.EInvoice;

namespace LanreRen.Infrastructure.EInvoice;

public sealed class ZatcaModuleSettings
{
    /// <summary>
    /// Read by ResolveApiRoot: "production", "prod" or "core", after trimming and case-insensitive,
    /// select the core base, and any other value selects simulation.
    /// </summary>
    public string Environment { get; set; } = "simulation";
    public string Csid { get; set; } = "";
    public string Secret { get; set; } = "";
    public string PrivateKeyPath { get; set; } = "";
    public string AcceptLanguage { get; set; } = "ar";
    public long Icv { get; set; }
    public string LastInvoiceHashBase64 { get; set; } =
        "NWZlYWRiY2FhZjMuZWUrMDErMzA5ZTllYjQ4MmI3ZTg4ZTI1YWU4YzRlZGJmN2I5NjEwZjg2NDM5ZGE4ZmU0ZTUwMzVhNzQwNzRiYjMyNGNlYQ==";
    public string EgsSerialNumber { get; set; } = "";
    public bool VirtualSimulateReject { get; set; }
}

/// <summary>
/// The hash and UUID are sent unchanged; the XML is given as text and encoded by SubmitAsync.
/// </summary>
public sealed class ZatcaFatooraSubmitRequest
{
    public required string InvoiceHashBase64 { get; init; }
    public required string Uuid { get; init; }
    public required string InvoiceXmlUtf8 { get; init; }
    public required ZatcaFatooraFlow Flow { get; init; }
}

/// <summary>
/// Success mirrors the HTTP status. ClearedInvoiceBase64 and ReportingStatus are set only from a
/// successful body that contains those properties.
/// </summary>
public sealed class ZatcaFatooraSubmitResult
{
    public bool Success { get; init; }
    public int StatusCode { get; init; }
    public string RawResponse { get; init; } = "";
    public string? ClearedInvoiceBase64 { get; init; }
    public string? ReportingStatus { get; init; }
    public string UserMessageArabic { get; init; } = "";
}

public sealed class ZatcaFatooraClient
{
    /// <summary>
    /// Web defaults give camelCase naming, which matches the lower-case names of the anonymous
    /// payload.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory _httpClientFactory;

    public ZatcaFatooraClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Settings.Environment takes precedence over runtime.Environment, with "simulation" as the
    /// final fallback. For example, " Prod " becomes "prod" and selects the core base. The trailing
    /// '/' is trimmed so the path can be appended directly.
    /// </summary>
    public static string ResolveApiRoot(EInvoiceRuntimeOptions runtime, ZatcaModuleSettings settings)
    {
        var env = (settings.Environment ?? runtime.Environment ?? "simulation").Trim().ToLowerInvariant();
        return env is "production" or "prod" or "core"
            ? runtime.ZatcaCoreBase.TrimEnd('/')
            : runtime.ZatcaSimulationBase.TrimEnd('/');
    }

    /// <summary>
    /// Only StandardClearance goes to the clearance endpoint; every other flow posts to reporting.
    /// </summary>
    public static string PathForFlow(ZatcaFatooraFlow flow)
        => flow == ZatcaFatooraFlow.StandardClearance ? "/invoices/clearance/single" : "/invoices/reporting/single";

    public async Task<ZatcaFatooraSubmitResult> SubmitAsync(
        ZatcaFatooraSubmitRequest request,
        ZatcaModuleSettings settings,
        EInvoiceRuntimeOptions runtime,
        CancellationToken ct)
    {
        // Missing credentials return status 0 and an empty raw response without any network call.
        if (string.IsNullOrWhiteSpace(settings.Csid) || string.IsNullOrWhiteSpace(settings.Secret))
            return Fail(0, "", "ZATCA: CSID والسر غير مُعدّين في إعدادات وحدة zatca.");

        var url = ResolveApiRoot(runtime, settings) + PathForFlow(request.Flow);
        // The XML is encoded to UTF-8 bytes and then to base64, which is the form placed in the
        // invoice field.
        var xmlB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(request.InvoiceXmlUtf8));

        var payload = new
        {
            invoiceHash = request.InvoiceHashBase64,
            uuid = request.Uuid,
            invoice = xmlB64
        };

        var client = _httpClientFactory.CreateClient();
        // Unlike the portal search, a timeout or connection exception is not caught here and
        // reaches the caller.
        client.Timeout = TimeSpan.FromSeconds(90);

        using var http = new HttpRequestMessage(HttpMethod.Post, url);
        // The credential is "csid:secret" encoded to UTF-8 bytes and then to base64.
        http.Headers.Authorization = new AuthenticationHeaderValue(
            "Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.Csid + ":" + settings.Secret)));
        http.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        http.Headers.Add("Accept-Version", "V2");
        http.Headers.Add("Accept-Language", settings.AcceptLanguage ?? "ar");
        // The Clearance-Status header is added only for the clearance flow; reporting requests
        // omit it.
        if (request.Flow == ZatcaFatooraFlow.StandardClearance)
            http.Headers.Add("Clearance-Status", "1");

        http.Content = new StringContent(JsonSerializer.Serialize(payload, JsonOptions), Encoding.UTF8, "application/json");

        using var response = await client.SendAsync(http, ct).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);

        // The message is computed from the status and body before any parsing, so both failures
        // and successes carry one.
        var result = new ZatcaFatooraSubmitResult
        {
            Success = response.IsSuccessStatusCode,
            StatusCode = (int)response.StatusCode,
            RawResponse = body,
            UserMessageArabic = ZatcaFatooraMessages.ToArabic(response.StatusCode, body)
        };

        // Non-success responses are returned without parsing the body.
        if (!response.IsSuccessStatusCode)
            return result;

        try
        {
            // An empty body is parsed as "{}", which leaves both extracted fields null.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body);
            var root = doc.RootElement;

            string? clearedInvoice = null;
            string? reportingStatus = null;

            if (root.TryGetProperty("clearedInvoice", out var cleared))
                clearedInvoice = cleared.GetString();
            if (root.TryGetProperty("reportingStatus", out var status))
                reportingStatus = status.GetString();

            // A new instance is built because the properties are init-only.
            return new ZatcaFatooraSubmitResult
            {
                Success = result.Success,
                StatusCode = result.StatusCode,
                RawResponse = result.RawResponse,
                UserMessageArabic = result.UserMessageArabic,
                ClearedInvoiceBase64 = clearedInvoice,
                ReportingStatus = reportingStatus
            };
        }
        catch (JsonException)
        {
            // A body that does not parse keeps the success result, just without the cleared
            // invoice or reporting status.
            return result;
        }
    }

    /// <summary>
    /// Used only for the validation failure before sending, where no HTTP status exists.
    /// </summary>
    private static ZatcaFatooraSubmitResult Fail(int code, string raw, string message)
        => new()
        {
            Success = false,
            StatusCode = code,
            RawResponse = raw,
            UserMessageArabic = message
        };
}
