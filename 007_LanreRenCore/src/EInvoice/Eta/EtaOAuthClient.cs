/*
 * Fetches OAuth access tokens for the ETA invoice or receipt APIs with a client-credentials grant.
 * The receipt flag chooses the credential pair, the environment and the extra POS headers.
 * EtaOAuthHeaders derives each header value from settings, with defaults. TestAsync wraps the
 * fetch into a result record and never lets an exception escape.
 */
namespace LanreRen.Core.EInvoice.Eta;

using System.Net.Http.Headers;
using System.Text.Json;

public static class EtaOAuthClient
{
    public static async Task<string> FetchAccessTokenAsync(
        HttpClient client,
        string authUrl,
        EtaModuleSettings settings,
        bool receipt,
        CancellationToken ct)
    {
        var clientId = receipt ? settings.ReceiptClientId : settings.InvoiceClientId;
        var secret = receipt ? settings.ReceiptClientSecret : settings.InvoiceClientSecret;
        // Blank credentials fail before any request is sent.
        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("ETA OAuth client credentials are not configured.");

        var environment = receipt ? settings.ReceiptEnvironment : settings.InvoiceEnvironment;
        var request = new HttpRequestMessage(HttpMethod.Post, authUrl);
        request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = clientId.Trim(),
            ["client_secret"] = secret.Trim(),
            ["scope"] = "InvoicingAPI",
        });
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // Invoice requests also send presharedkey, but PresharedKey returns an empty value for
        // them.
        request.Headers.Add("pososversion", EtaOAuthHeaders.PosOsVersion(settings, receipt, environment));
        request.Headers.Add("presharedkey", EtaOAuthHeaders.PresharedKey(settings, receipt));
        if (receipt)
        {
            request.Headers.Add("posmodelframework", EtaOAuthHeaders.PosModelFramework(settings));
            // The posserial header is added only when a serial is configured.
            if (!string.IsNullOrWhiteSpace(settings.PosSerial))
                request.Headers.Add("posserial", settings.PosSerial.Trim());
        }

        var response = await client.SendAsync(request, ct);
        var payload = await response.Content.ReadAsStringAsync(ct);
        // Any non-success status throws with the status code and raw response body.
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"ETA OAuth failed ({response.StatusCode}): {payload}");

        using var json = JsonDocument.Parse(payload);
        // A missing access_token property throws, and a JSON null token becomes the empty-token
        // exception below.
        var token = json.RootElement.GetProperty("access_token").GetString();
        return token ?? throw new InvalidOperationException("ETA OAuth returned empty token.");
    }

    public static async Task<EtaOAuthTestResult> TestAsync(
        HttpClient client,
        string authUrl,
        EtaModuleSettings settings,
        bool receipt,
        CancellationToken ct)
    {
        try
        {
            var token = await FetchAccessTokenAsync(client, authUrl, settings, receipt, ct);
            // The token itself is never returned: the hint is "Bearer ***" for tokens longer than
            // 8 characters and "ok" otherwise.
            return new EtaOAuthTestResult(true, receipt ? "receipt" : "invoice", token.Length > 8 ? "Bearer ***" : "ok", null);
        }
        catch (Exception ex)
        {
            // Every failure, including cancellation, becomes a failed result carrying the
            // exception message.
            return new EtaOAuthTestResult(false, receipt ? "receipt" : "invoice", null, ex.Message);
        }
    }
}

public static class EtaOAuthHeaders
{
    public static string PresharedKey(EtaModuleSettings settings, bool receipt)
    {
        // Only the receipt flow has a preshared key; invoice requests get an empty string.
        if (!receipt) return "";
        return settings.ReceiptPresharedKey.Trim();
    }

    public static string PosModelFramework(EtaModuleSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.ReceiptPosModelFramework))
            return settings.ReceiptPosModelFramework.Trim();
        // Without a configured framework value, "1" is sent.
        return "1";
    }

    public static string PosOsVersion(EtaModuleSettings settings, bool receipt, string environment)
    {
        // The environment name is matched case-insensitively.
        var isProduction = environment.Equals("production", StringComparison.OrdinalIgnoreCase);
        if (receipt)
        {
            var osVersion = string.IsNullOrWhiteSpace(settings.ReceiptPosOsVersion)
                ? "os"
                : settings.ReceiptPosOsVersion.Trim();
            // In production the placeholder "os" is swapped for "windows". A blank setting
            // therefore sends "windows" in production and "os" elsewhere.
            return isProduction && osVersion.Equals("os", StringComparison.OrdinalIgnoreCase)
                ? "windows"
                : osVersion;
        }

        // For invoices, a configured value is sent as-is in any environment; otherwise the value
        // depends on the environment alone.
        if (!string.IsNullOrWhiteSpace(settings.InvoicePosOsVersion))
            return settings.InvoicePosOsVersion.Trim();
        return isProduction ? "windows" : "os";
    }
}

/// <summary>
/// Outcome of a token test. TokenHint is set only on success and Error only on failure.
/// </summary>
public sealed record EtaOAuthTestResult(bool Ok, string Kind, string? TokenHint, string? Error);
