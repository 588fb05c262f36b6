/*
 * Wraps a desktop client's maintenance calls against a host's local-catalog HTTP API, plus one
 * summary read from the local catalog cache on disk. The async methods take a HostEndpoint and
 * build URLs from its ApiBaseUrl, or ReadyUrl for the bootstrap check. They send one request on a
 * short-lived HttpClient with a per-call timeout, parse the JSON body with JsonDocument and reduce
 * it to an Ok flag and a display message. Failures do not escape: exceptions, including
 * cancellation and malformed JSON, become a false result carrying the exception text. The
 * exception is TryReadBootstrapErrorAsync, which yields null. GetTablePathsAsync reuses
 * GetTableInventoryAsync and only formats its result.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using LanreRen.Core.Platform;

namespace LanreRen.Core.Desktop;

/// <summary>
/// Holds no fields, so calls share no state and may run in any order or concurrently.
/// </summary>
public static class DesktopMaintenanceClient
{
    public static string SummarizeLocalCatalogFromDisk(string? installContentRoot)
    {
        // The path is resolved before loading so the "no cache" message can still show where the
        // file is expected.
        var path = DesktopLocalCatalog.CatalogFilePath(installContentRoot);
        var cache = DesktopLocalCatalog.TryLoad(installContentRoot);
        // A null result from TryLoad is the only case treated as "no cache"; exceptions from
        // loading are not caught here.
        if (cache is null)
            return $"لا توجد ذاكرة محلية بعد.\nالمسار:\n{path}";

        return $"ذاكرة محلية: {cache.TableCount} جدول، {cache.CompanyLogos.Count} شعار.\n" +
               $"{DesktopLocalCatalog.SummarizeCompletenessAr(cache)}\n" +
               $"آخر تحديث: {cache.RefreshedAtUtc:yyyy-MM-dd HH:mm} UTC\n" +
               path;
    }

    public static async Task<(bool Ok, string Message)> RefreshLocalCatalogAsync(
        HostEndpoint endpoint,
        string? maintenanceKey = null,
        CancellationToken cancellationToken = default,
        bool force = false)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
            // tablesOnly=1 is always sent; force=1 is added only when the caller asks for it.
            var query = force ? "tablesOnly=1&force=1" : "tablesOnly=1";
            using var request = new HttpRequestMessage(
                HttpMethod.Post,
                $"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/refresh?{query}");
            // The maintenance key header is attached only for a non-blank key, so an omitted key
            // sends no header at all.
            if (!string.IsNullOrWhiteSpace(maintenanceKey))
                request.Headers.TryAddWithoutValidation("X-Maintenance-Key", maintenanceKey);
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return (false, $"HTTP {(int)response.StatusCode}: {json[..Math.Min(200, json.Length)]}");

            using var doc = JsonDocument.Parse(json);
            // Missing logoCount or tableCount read as 0. A present but non-numeric value makes
            // GetInt32 throw, which the catch below turns into a false result.
            var logos = doc.RootElement.TryGetProperty("logoCount", out var l) ? l.GetInt32() : 0;
            var tables = doc.RootElement.TryGetProperty("tableCount", out var t) ? t.GetInt32() : 0;
            // Falling back to tables means an older response without tableInventoryCount still
            // passes the match check below.
            var inventoryCount = doc.RootElement.TryGetProperty("tableInventoryCount", out var inv)
                ? inv.GetInt32()
                : tables;
            // The schema flag counts as true only when it is present and true.
            var schemaOk = doc.RootElement.TryGetProperty("schemaEnsuredComplete", out var se) && se.GetBoolean();
            var completeness = doc.RootElement.TryGetProperty("completeness", out var comp)
                ? comp.GetString()
                : null;
            var completeLine = string.IsNullOrWhiteSpace(completeness) ? "" : $" — {completeness}";
            // Success needs equal counts and at least 640 tables. With tables=650 and
            // inventory=650 it passes; with 650 and 649, or 600 and 600, it fails, even when the
            // schema flag is true.
            var inventoryMatches = inventoryCount == tables && tables >= 640;
            var ok = schemaOk && inventoryMatches;
            // The check mark is appended only when ok is true; the completeness text follows
            // whenever the server sent a non-blank one.
            return (ok, $"تم التحديث — {tables} جدول، {logos} شعار{(ok ? " ✓" : "")}{completeLine}.");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public static async Task<(bool Ok, IReadOnlyList<PlatformApiRoute> Routes, string Message)> GetApiRoutesAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            using var response = await client.GetAsync($"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/api-routes", cancellationToken).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return (false, Array.Empty<PlatformApiRoute>(), json.Length > 180 ? json[..180] : json);

            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("routes", out var routesEl) || routesEl.ValueKind != JsonValueKind.Array)
                return (false, Array.Empty<PlatformApiRoute>(), "لا routes في الاستجابة");

            var routes = new List<PlatformApiRoute>();
            foreach (var item in routesEl.EnumerateArray())
            {
                // A missing or null method defaults to GET, and missing text fields become empty
                // strings.
                var method = item.TryGetProperty("method", out var m) ? m.GetString() ?? "GET" : "GET";
                var path = item.TryGetProperty("path", out var p) ? p.GetString() ?? "" : "";
                var purpose = item.TryGetProperty("purposeAr", out var pr) ? pr.GetString() ?? "" : "";
                var requiresAuth = item.TryGetProperty("requiresAuth", out var ra) && ra.GetBoolean();
                var testable = item.TryGetProperty("testable", out var te) && te.GetBoolean();
                // Entries with an empty path are dropped, so routes.Count can be lower than the
                // server's total.
                if (path.Length > 0)
                    routes.Add(new PlatformApiRoute(method, path, purpose, requiresAuth, testable));
            }

            // The server's total is preferred for the message; the local count is used only when
            // total is absent.
            var total = doc.RootElement.TryGetProperty("total", out var totalEl)
                ? totalEl.GetInt32()
                : routes.Count;
            return (true, routes, $"كل المسارات: {total} (تشخيصي قابل للاختبار الآمن: {routes.Count(r => r.Testable)})");
        }
        catch (Exception ex)
        {
            return (false, Array.Empty<PlatformApiRoute>(), ex.Message);
        }
    }

    public static async Task<(bool Ok, string Message)> TestApiRouteAsync(
        HostEndpoint endpoint,
        string method,
        string path,
        CancellationToken cancellationToken = default)
    {
        // Routes that PlatformApiDiagnosticRoutes recognises are not called directly. The host
        // runs them through its route-test endpoint and reports the result. Anything else falls
        // through to the direct request further down.
        if (PlatformApiDiagnosticRoutes.TryResolve(method, path, out var route))
        {
            try
            {
                using var proxy = new HttpClient { Timeout = TimeSpan.FromSeconds(45) };
                using var request = new HttpRequestMessage(
                    HttpMethod.Post,
                    $"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/route-test")
                {
                    Content = JsonContent.Create(new { method, path }),
                };
                using var proxyResponse = await proxy.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var proxyBody = await proxyResponse.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                // The proxy's own status is not checked first, so a non-JSON error body throws and
                // lands in the catch.
                using var doc = JsonDocument.Parse(proxyBody);
                var proxyOk = doc.RootElement.TryGetProperty("ok", out var okEl) && okEl.GetBoolean();
                // The status code of the tested route comes from the JSON; the proxy's own HTTP
                // status is only the fallback.
                var statusCode = doc.RootElement.TryGetProperty("statusCode", out var sc)
                    ? sc.GetInt32()
                    : (int)proxyResponse.StatusCode;
                var elapsedMs = doc.RootElement.TryGetProperty("elapsedMs", out var el) ? el.GetInt64() : 0L;
                return (proxyOk, $"{method} {path} → HTTP {statusCode} ({elapsedMs} ms)");
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        var sw = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(45) };
            var url = endpoint.ApiBaseUrl.TrimEnd('/') + path;
            HttpResponseMessage response;
            if (string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Any non-GET verb is sent with no request body.
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }

            // This block disposes the response from either branch. The stopwatch is stopped here,
            // so the timing covers the whole send, including reading the response content.
            using (response)
            {
                sw.Stop();
                var code = (int)response.StatusCode;
                // 401 and 403 get an extra note in the message but still count as failures, since
                // IsSuccessStatusCode is false for them.
                var note = code is 401 or 403 ? " (يتطلب مصادقة)" : "";
                return (response.IsSuccessStatusCode, $"{method} {path} → HTTP {code} ({sw.ElapsedMilliseconds} ms){note}");
            }
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public static async Task<(bool Ok, string Message)> TestDatabaseAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            using var response = await client.PostAsync(
                $"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/test",
                content: null,
                cancellationToken).ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // The body is parsed before the status is checked, so a non-JSON error response
            // surfaces as an exception message rather than an HTTP code.
            using var doc = JsonDocument.Parse(json);
            var elapsed = doc.RootElement.TryGetProperty("elapsedMs", out var e) ? e.GetInt64() : 0L;
            var ok = doc.RootElement.TryGetProperty("ok", out var o) && o.GetBoolean();
            // Ok needs both a success status and "ok": true in the body, but the wording of the
            // message depends only on the body flag.
            return (response.IsSuccessStatusCode && ok,
                ok ? $"الاتصال مباشر. SELECT 1 خلال {elapsed} مللي ثانية." : $"فشل الاختبار خلال {elapsed} مللي ثانية.");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public static async Task<(bool Ok, IReadOnlyList<string> Tables, string Message)> GetTablePathsAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        var (ok, tables, inventory) = await GetTableInventoryAsync(endpoint, cancellationToken).ConfigureAwait(false);
        // On failure the inventory's note carries either the truncated error body or the exception
        // text; the generic message is used only if that note is null.
        if (!ok)
            return (false, tables, inventory.NoteAr ?? "فشل القراءة");

        // The stale and EF lines appear only for counts above zero, and the note line only when
        // non-blank. A null CachePath concatenates as empty, and Trim then drops the trailing
        // newline.
        var message = $"الجداول الفعلية (SQL): {inventory.LiveCount}\n" +
                      $"في الذاكرة المحلية سابقاً: {inventory.CacheCount}\n" +
                      $"غير مكشوف في الذاكرة: {inventory.MissingFromCache}\n" +
                      (inventory.StaleInCache > 0 ? $"قديم في الذاكرة: {inventory.StaleInCache}\n" : "") +
                      (inventory.EfMappedCount > 0 ? $"جداول EF فقط (مرجع): {inventory.EfMappedCount}\n" : "") +
                      (inventory.Ready ? "الحالة: جاهزة بالكامل\n" : "الحالة: غير مكتملة\n") +
                      (string.IsNullOrWhiteSpace(inventory.NoteAr) ? "" : inventory.NoteAr + "\n") +
                      inventory.CachePath;
        return (true, tables, message.Trim());
    }

    public static async Task<(bool Ok, IReadOnlyList<string> Tables, DesktopTableInventoryView Inventory)> GetTableInventoryAsync(
        HostEndpoint endpoint,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(45) };
            using var response = await client.GetAsync($"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/tables", cancellationToken)
                .ConfigureAwait(false);
            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return (false, Array.Empty<string>(), new DesktopTableInventoryView { NoteAr = json[..Math.Min(180, json.Length)] });

            using var doc = JsonDocument.Parse(json);
            // A missing or non-array "tables" yields an empty list, and null or empty names are
            // filtered out.
            var tables = doc.RootElement.TryGetProperty("tables", out var tablesEl) && tablesEl.ValueKind == JsonValueKind.Array
                ? tablesEl.EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length > 0).ToList()
                : new List<string>();

            var inventory = new DesktopTableInventoryView
            {
                LiveCount = doc.RootElement.TryGetProperty("liveCount", out var lc) ? lc.GetInt32() : tables.Count,
                CacheCount = doc.RootElement.TryGetProperty("cacheCount", out var cc) ? cc.GetInt32() : tables.Count,
                MissingFromCache = doc.RootElement.TryGetProperty("undisclosedInCache", out var missing) ? missing.GetInt32() : 0,
                StaleInCache = doc.RootElement.TryGetProperty("staleInCache", out var stale) ? stale.GetInt32() : 0,
                EfMappedCount = doc.RootElement.TryGetProperty("efMappedCount", out var efMapped) ? efMapped.GetInt32() : 0,
                MinComplete = doc.RootElement.TryGetProperty("minCompleteTableCount", out var minEl) ? minEl.GetInt32() : 640,
                Ready = doc.RootElement.TryGetProperty("ready", out var readyEl) && readyEl.GetBoolean(),
            };
            // These string fields are assigned after the initializer. NoteAr stays null when
            // absent, which lets GetTablePathsAsync choose its fallback text.
            inventory.InventorySource = doc.RootElement.TryGetProperty("inventorySource", out var srcEl) ? srcEl.GetString() ?? "" : "";
            inventory.NoteAr = doc.RootElement.TryGetProperty("noteAr", out var noteEl) ? noteEl.GetString() : null;
            inventory.CachePath = doc.RootElement.TryGetProperty("cachePath", out var pathEl) ? pathEl.GetString() : "";

            return (true, tables, inventory);
        }
        catch (Exception ex)
        {
            return (false, Array.Empty<string>(), new DesktopTableInventoryView { NoteAr = ex.Message });
        }
    }

    public static async Task<(bool Ok, string Message)> GetCatalogStatusAsync(HostEndpoint endpoint, CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            using var response = await client.GetAsync($"{endpoint.ApiBaseUrl}/v1/platform/local-catalog/status", cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                // Bodies longer than 180 characters are cut and marked with an ellipsis.
                var shortErr = err.Length > 180 ? err[..180] + "…" : err;
                return (false, $"HTTP {(int)response.StatusCode}: {shortErr}");
            }

            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            var root = doc.RootElement;
            // A cache counts as present only when "loaded" is true and a refresh timestamp exists.
            // The timestamp element is printed as-is; any other success shape reports that no
            // cache exists yet.
            if (root.TryGetProperty("loaded", out var loaded) && loaded.GetBoolean() &&
                root.TryGetProperty("refreshedAtUtc", out var at))
                return (true, $"ذاكرة محلية: {at}");
            return (true, "لا توجد ذاكرة محلية — سُتبنى عند أول تشغيل كامل");
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public static async Task<string?> TryReadBootstrapErrorAsync(HostEndpoint endpoint, CancellationToken cancellationToken = default)
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            // The ready endpoint's body is parsed whatever its HTTP status, since the bootstrap
            // error can be reported on a failing status too.
            using var response = await client.GetAsync(endpoint.ReadyUrl, cancellationToken).ConfigureAwait(false);
            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
            if (doc.RootElement.TryGetProperty("bootstrap", out var bootstrap) &&
                bootstrap.TryGetProperty("error", out var err))
            {
                var text = err.GetString();
                // Blank error text is normalised to null, so callers only ever see null or a
                // non-blank message.
                return string.IsNullOrWhiteSpace(text) ? null : text;
            }
        }
        catch
        {
        }

        // Reached when the properties are missing or when any request, parse or type error was
        // swallowed above.
        return null;
    }
}
