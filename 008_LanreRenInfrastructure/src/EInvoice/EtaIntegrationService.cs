/*
 * Builds, signs and submits ETA e-invoices and e-receipts, and checks a local signing agent over
 * HTTP. For an invoice, SignAndSubmitInvoiceAsync checks mode, company country and settings, and
 * confirms the agent reports chilkat_available. It then builds the payload, has the agent sign it,
 * attaches the signature and derives a UUID. It fetches an OAuth token, posts to the document
 * submissions API, and writes the outcome back onto the canonical document. The receipt paths
 * build a receipt dictionary from a POS order or a retail invoice, stamp a UUID into its header
 * and post it to the receipt API, or, for invoices, optionally hand it to a bridge service. Every
 * path reads its settings from LoadSettingsAsync, which overlays per-company-and-branch JSON on
 * the runtime options, and each outbound call creates its own client from the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Commercial;
using LanreRen.Core.Crm;
using LanreRen.Core.EInvoice;
using LanreRen.Core.EInvoice.Eta;
using LanreRen.Core.Pos;
using LanreRen.Core.Security;
using LanreRen.Core.Settings;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.EInvoice;

/// <summary>ETA e-invoice / e-receipt (payload, signing agent, preprod/live API).</summary>
public sealed class EtaIntegrationService
{
    /// <summary>
    /// Web defaults camel-case object properties when writing, but dictionary keys are written
    /// unchanged, so the payload dictionaries reach the API with exactly the keys their builders
    /// chose.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Supplies the simulation flag, the preprod and prod API and auth bases, and agent timeouts,
    /// plus the starting values that LoadSettingsAsync may override per branch.
    /// </summary>
    private readonly EInvoiceRuntimeOptions _runtime;

    public EtaIntegrationService(IHttpClientFactory httpClientFactory, EInvoiceRuntimeOptions runtime)
    {
        _httpClientFactory = httpClientFactory;
        _runtime = runtime;
    }

    /// <summary>
    /// Diagnostic probe that never throws: any failure, cancellation included, becomes
    /// success=false with the exception message. The payload field holds the parsed JSON, or the
    /// raw text when the body is not JSON.
    /// </summary>
    public async Task<object> GetAgentHealthAsync(CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(5);
        // The runtime agent URL is used here, not the branch override that signing uses.
        var url = NormalizeAgentUrl(_runtime.AgentUrl) + "/health";
        try
        {
            var response = await client.GetAsync(url, ct);
            var text = await response.Content.ReadAsStringAsync(ct);
            var parsed = TryParseJson(text);
            // True only when the body parsed as JSON and holds chilkat_available as a literal
            // true.
            var chilkat = ParseAgentChilkatAvailable(parsed);
            return new { success = response.IsSuccessStatusCode, url, chilkat_available = chilkat, payload = parsed };
        }
        catch (Exception ex)
        {
            return new { success = false, url, chilkat_available = false, error = ex.Message };
        }
    }

    /// <summary>ETA invoice sign requires Chilkat in the local agent (Proxy PKCS#11 is rejected as 4062).</summary>
    public Task<EtaAgentReadyResult> VerifyAgentReadyForInvoiceSignAsync(CancellationToken ct)
        => VerifyAgentReadyForInvoiceSignAsync(_runtime.AgentUrl, ct);

    /// <summary>
    /// Takes the URL explicitly so that the invoice path can probe the branch-level agent URL from
    /// settings.
    /// </summary>
    private async Task<EtaAgentReadyResult> VerifyAgentReadyForInvoiceSignAsync(string agentUrl, CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(5);
        var url = NormalizeAgentUrl(agentUrl) + "/health";
        try
        {
            var response = await client.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                return EtaAgentReadyResult.NotReady(
                    "وكيل التوقيع غير شغّال — شغّل EgyptTaxSignAgent / epass2003_agent.py ثم أعد المحاولة.");
            }

            var text = await response.Content.ReadAsStringAsync(ct);
            // A blank body is read as {}, which lacks the flag and gives NotReady. Invalid JSON,
            // or a non-boolean flag that makes GetBoolean throw, lands in the catch below and is
            // reported as a connection failure.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
            if (!doc.RootElement.TryGetProperty("chilkat_available", out var chilkat) || !chilkat.GetBoolean())
            {
                return EtaAgentReadyResult.NotReady(
                    "Chilkat غير متوفر في وكيل التوقيع — ETA ترفض PKCS#11 (4062). " +
                    "pip install chilkat2 في مجلد الوكيل أو أعد بناء EgyptTaxSignAgent.exe.");
            }

            return EtaAgentReadyResult.Success();
        }
        catch (Exception ex)
        {
            return EtaAgentReadyResult.NotReady(
                "فشل الاتصال بوكيل التوقيع — تأكد من USB Token + الوكيل المحلي. " + ex.Message);
        }
    }

    /// <summary>
    /// The order of checks matters: mode, company context, country, enabled flag and agent
    /// readiness all run before any invoice row is read or any signing or network submission
    /// happens.
    /// </summary>
    public async Task<EtaSignSubmitResult> SignAndSubmitInvoiceAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        CanonicalEInvoice document,
        IClock clock,
        CancellationToken ct)
    {
        // Simulation mode cannot reach the live APIs, so it fails immediately.
        if (_runtime.IsLocalSimulation)
        {
            throw new InvalidOperationException("ETA live submission requires EInvoice:Mode=Live.");
        }

        if (!tenant.CompanyId.HasValue)
        {
            throw new InvalidOperationException("Company context required.");
        }

        // FirstAsync throws if the tenant's company row does not exist.
        var company = await db.Companies.AsNoTracking().FirstAsync(c => c.Id == tenant.CompanyId.Value, ct);
        EInvoiceCountryIsolation.RequireCompanyCountry(company.CountryCode, "EG", "ETA");

        // Settings come from the tenant's company and branch, which also decide the agent URL, PIN
        // and test/prod choice used below.
        var settings = await LoadSettingsAsync(db, tenant, _runtime, ct);
        if (!settings.InvoiceEnabled)
        {
            throw new InvalidOperationException("الفاتورة الإلكترونية المصرية معطّلة لإعدادات هذا الفرع.");
        }

        // Agent readiness is checked against the agent URL that signing will use, before the
        // invoice is loaded.
        var preflight = await VerifyAgentReadyForInvoiceSignAsync(settings.AgentUrl, ct);
        if (!preflight.IsReady)
        {
            throw new InvalidOperationException(preflight.Message);
        }

        var sourceInvoiceId = document.SourceInvoiceId;
        // The source invoice is loaded with its lines for the payload builder, and FirstAsync
        // throws if it is missing.
        var invoice = await db.Invoices.Include(i => i.Lines)
            .FirstAsync(i => i.Id == sourceInvoiceId, ct);
        var partyId = invoice.PartyId;
        var party = await db.Parties.AsNoTracking().FirstAsync(p => p.Id == partyId, ct);
        var profile = EtaCompanyProfile.From(company, settings);
        // Asks the agent which tax id to use. Any failure there falls back to the profile's RIN,
        // so this step never stops submission.
        var effectiveTaxId = await GetEffectiveTaxIdAsync(settings, profile.Rin, ct);

        var payload = EtaInvoicePayloadBuilder.Build(document, invoice, party, profile, effectiveTaxId);
        // The signature is produced over the payload before the signatures entry exists, so it
        // covers the document body only.
        var signature = await SignWithAgentAsync(payload, settings, ct);
        payload["signatures"] = new List<object>
        {
            new Dictionary<string, object?>
            {
                ["signatureType"] = "I",
                ["value"] = signature,
            },
        };

        // The UUID is computed after the signatures list is attached, so it is derived from the
        // signed payload.
        var uuid = EtaJsonCanonicalizer.InvoiceUuid(payload);
        document.Uuid = uuid;
        document.SignedAt = clock.UtcNow;

        // The token is fetched only after signing succeeds, so a failed signature costs no OAuth
        // call.
        var token = await GetInvoiceTokenAsync(settings, ct);
        var body = new Dictionary<string, object?> { ["documents"] = new List<object> { payload } };
        // IsInvoiceTest picks the preprod or prod API base. The same flag picks the auth URL
        // inside GetInvoiceTokenAsync, which keeps the token and the endpoint on the same
        // environment.
        var result = await PostJsonAsync(
            settings.IsInvoiceTest
                ? _runtime.EtaPreprodApiBase
                : _runtime.EtaProdApiBase,
            "/api/v1.0/documentsubmissions",
            body,
            token,
            receipt: false,
            settings,
            ct);

        document.SubmissionId = result.SubmissionId;
        document.SubmittedAt = clock.UtcNow;
        // Status reflects only the HTTP status. SubmissionId stays null when the response body
        // lacks submissionId or is not JSON.
        document.Status = result.Success ? "Submitted" : "Rejected";
        // Replaces any earlier PayloadJson with an eta object holding the UUID, the signature, the
        // raw response text and the tax id actually used.
        document.PayloadJson = JsonSerializer.Serialize(new { eta = new { uuid, signature, response = result.Response, effectiveTaxId } }, JsonOptions);
        // The UUID, timestamps and status set above are written only if this context tracks the
        // document entity.
        await db.SaveChangesAsync(ct);
        return result;
    }

    /// <summary>POS cash receipt submission to the ETA receipt API.</summary>
    public async Task<EtaSignSubmitResult> SubmitReceiptForPosOrderAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Guid posOrderId,
        IClock clock,
        CancellationToken ct)
    {
        // Receipts need live mode just as invoices do.
        if (_runtime.IsLocalSimulation)
        {
            throw new InvalidOperationException("ETA live receipt requires EInvoice:Mode=Live.");
        }

        // Read without tracking, because the POS order is only used as source data and is never
        // updated.
        var order = await db.PosOrders.AsNoTracking().FirstOrDefaultAsync(o => o.Id == posOrderId, ct)
            ?? throw new InvalidOperationException("POS order not found.");
        // The order's own company and branch are checked against the tenant before any further
        // data is read.
        if (DataScope.OutsideBooks(order.CompanyId, order.BranchId, tenant))
        {
            throw new InvalidOperationException("POS order outside books scope.");
        }

        var lines = await db.PosOrderLines.AsNoTracking().Where(l => l.OrderId == posOrderId).ToListAsync(ct);
        var company = await db.Companies.AsNoTracking().FirstAsync(c => c.Id == order.CompanyId, ct);
        EInvoiceCountryIsolation.RequireCompanyCountry(company.CountryCode, "EG", "ETA");

        // Settings are keyed on the tenant's company and branch, not the order's, so the scope
        // check above is what ties the two together.
        var settings = await LoadSettingsAsync(db, tenant, _runtime, ct);
        if (!settings.ReceiptEnabled)
        {
            throw new InvalidOperationException("الإيصال الإلكتروني المصري معطّل لإعدادات هذا الفرع.");
        }

        var profile = EtaCompanyProfile.From(company, settings);
        Party? buyer = null;
        // The buyer is optional. It stays null when the order has no party or the party row is
        // missing, and the builder receives null.
        if (order.PartyId is { } partyId)
        {
            buyer = await db.Parties.AsNoTracking().FirstOrDefaultAsync(p => p.Id == partyId, ct);
        }

        var receipt = EtaReceiptPayloadBuilder.FromPosOrder(order, lines, profile, buyer);
        // POS receipts always go directly to the ETA API, never through the bridge, and nothing is
        // written back to the database here.
        return await SubmitReceiptCoreAsync(receipt, settings, ct);
    }

    public async Task<EtaSignSubmitResult> SubmitReceiptForInvoiceAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        Guid invoiceId,
        IClock clock,
        CancellationToken ct)
    {
        if (_runtime.IsLocalSimulation)
        {
            throw new InvalidOperationException("ETA live receipt requires EInvoice:Mode=Live.");
        }

        // Loaded with tracking and lines, because the retail receipt builder needs the lines and
        // the invoice total feeds the QR URL below.
        var invoice = await db.Invoices.Include(i => i.Lines).FirstOrDefaultAsync(i => i.Id == invoiceId, ct)
            ?? throw new InvalidOperationException("Invoice not found.");
        if (DataScope.OutsideBooks(invoice.CompanyId, invoice.BranchId, tenant))
        {
            throw new InvalidOperationException("Invoice outside books scope.");
        }

        var company = await db.Companies.AsNoTracking().FirstAsync(c => c.Id == invoice.CompanyId, ct);
        EInvoiceCountryIsolation.RequireCompanyCountry(company.CountryCode, "EG", "ETA");

        var settings = await LoadSettingsAsync(db, tenant, _runtime, ct);
        if (!settings.ReceiptEnabled)
        {
            throw new InvalidOperationException("الإيصال الإلكتروني المصري معطّل لإعدادات هذا الفرع.");
        }

        var profile = EtaCompanyProfile.From(company, settings);
        // FirstOrDefault means a missing party yields a null buyer rather than an exception.
        var buyer = await db.Parties.AsNoTracking().FirstOrDefaultAsync(p => p.Id == invoice.PartyId, ct);
        var receipt = EtaReceiptPayloadBuilder.FromRetailInvoice(invoice, profile, buyer);

        EtaSignSubmitResult result;
        // The bridge is used only when it is enabled and has a non-blank base URL. Otherwise the
        // receipt is signed off by UUID and posted directly.
        if (settings.BridgeEnabled && !string.IsNullOrWhiteSpace(settings.BridgeBaseUrl))
        {
            result = await SubmitViaBridgeAsync(receipt, settings, ct);
        }
        else
        {
            result = await SubmitReceiptCoreAsync(receipt, settings, ct);
        }

        // Bridge results never set Uuid, so this record is written only after a successful direct
        // submission.
        if (result.Success && !string.IsNullOrWhiteSpace(result.Uuid))
        {
            // Without an existing EInvoice row for this invoice, the successful result is still
            // returned but nothing is stored.
            var eInvoice = await db.EInvoices.FirstOrDefaultAsync(e => e.SourceInvoiceId == invoiceId, ct);
            if (eInvoice is not null)
            {
                // The share URL combines the returned UUID, the current time, the invoice total,
                // the company RIN and the receipt environment.
                var record = new EtaReceiptSubmissionRecord
                {
                    Uuid = result.Uuid,
                    SubmissionId = result.SubmissionId,
                    QrUrl = EtaQrEncoder.BuildShareUrl(result.Uuid!, clock.UtcNow, invoice.Total, profile.Rin, settings.ReceiptEnvironment),
                    SubmittedAt = clock.UtcNow,
                    Success = true,
                };
                // MergeReceipt folds the record into the existing payload JSON, so the invoice
                // data saved at signing is kept.
                eInvoice.PayloadJson = EtaSubmissionPayloadStore.MergeReceipt(eInvoice.PayloadJson, record);
                await db.SaveChangesAsync(ct);
            }
        }

        return result;
    }

    /// <summary>
    /// The receipt flag picks both the environment flag and, inside EtaOAuthClient, which
    /// credential pair is tested. The client gets a 30-second timeout for this check.
    /// </summary>
    public async Task<EtaOAuthTestResult> TestOAuthAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        bool receipt,
        CancellationToken ct)
    {
        var settings = await LoadSettingsAsync(db, tenant, _runtime, ct);
        var isTest = receipt ? settings.IsReceiptTest : settings.IsInvoiceTest;
        var auth = isTest ? _runtime.EtaPreprodAuthUrl : _runtime.EtaProdAuthUrl;
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(30);
        return await EtaOAuthClient.TestAsync(client, auth, settings, receipt, ct);
    }

    /// <summary>
    /// Starts from the runtime options, then overlays a stored row for module "eta" that matches
    /// the tenant's company and branch. Each key overrides only when it is present in the merged
    /// map with the right JSON kind. For example, "agentUrl": 5 keeps the runtime AgentUrl.
    /// </summary>
    public static async Task<EtaModuleSettings> LoadSettingsAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        EInvoiceRuntimeOptions runtime,
        CancellationToken ct)
    {
        var settings = new EtaModuleSettings
        {
            AgentUrl = runtime.AgentUrl,
            Environment = runtime.Environment,
            InvoiceClientId = runtime.InvoiceClientId,
            InvoiceClientSecret = runtime.InvoiceClientSecret,
            ReceiptClientId = runtime.ReceiptClientId,
            ReceiptClientSecret = runtime.ReceiptClientSecret,
            PosSerial = runtime.PosSerial,
            BridgeBaseUrl = runtime.BridgeBaseUrl,
            BridgeEnabled = runtime.BridgeEnabled,
        };

        // With no company in context, there is no row to look up and runtime values are returned
        // as they are.
        if (!tenant.CompanyId.HasValue)
        {
            return settings;
        }

        var row = await db.CompanyModuleSettings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.CompanyId == tenant.CompanyId && s.BranchId == tenant.BranchId && s.Module == "eta", ct);
        // A missing row and a blank JSON string both leave the runtime values in place.
        if (row is null || string.IsNullOrWhiteSpace(row.SettingsJson))
        {
            return settings;
        }

        // Malformed stored JSON throws JsonException here, and the exception propagates to every
        // caller.
        using var doc = JsonDocument.Parse(row.SettingsJson);
        // The stored values are combined with the catalog defaults for "eta" before the keys are
        // read, so keys absent from the row may still come from those defaults.
        var merged = ModuleSettingsCatalog.Merge(
            ModuleSettingsCatalog.Defaults("eta"),
            doc.RootElement);
        settings.Environment = GetString(merged, "environment", settings.Environment);
        settings.InvoiceClientId = GetString(merged, "invoiceClientId", settings.InvoiceClientId);
        settings.InvoiceClientSecret = GetString(merged, "invoiceClientSecret", settings.InvoiceClientSecret);
        settings.ReceiptClientId = GetString(merged, "receiptClientId", settings.ReceiptClientId);
        settings.ReceiptClientSecret = GetString(merged, "receiptClientSecret", settings.ReceiptClientSecret);
        settings.PosSerial = GetString(merged, "posSerial", settings.PosSerial);
        settings.BranchCode = GetString(merged, "branchCode", settings.BranchCode);
        settings.ActivityCode = GetString(merged, "activityCode", settings.ActivityCode);
        settings.AgentUrl = GetString(merged, "agentUrl", settings.AgentUrl);
        settings.AgentPin = GetString(merged, "agentPin", settings.AgentPin);
        settings.TokenType = GetString(merged, "tokenType", settings.TokenType);
        settings.BridgeBaseUrl = GetString(merged, "bridgeBaseUrl", settings.BridgeBaseUrl);
        settings.BridgeEnabled = GetBool(merged, "bridgeEnabled", settings.BridgeEnabled);
        settings.ForceCompanyTaxId = GetBool(merged, "forceCompanyTaxId", settings.ForceCompanyTaxId);
        // A null current override is replaced with "", so when the key is absent the result is ""
        // rather than null.
        settings.CompanyTaxIdOverride = GetString(merged, "companyTaxIdOverride", settings.CompanyTaxIdOverride ?? "");
        settings.Governate = GetString(merged, "governate", settings.Governate);
        settings.RegionCity = GetString(merged, "regionCity", settings.RegionCity);
        settings.SyndicateLicenseNumber = GetString(merged, "syndicateLicenseNumber", settings.SyndicateLicenseNumber);
        // Both environments fall back to the general Environment already resolved above. If
        // environment is "x" and receiptEnvironment is absent, ReceiptEnvironment becomes "x".
        settings.ReceiptEnvironment = GetString(merged, "receiptEnvironment", settings.Environment);
        settings.InvoiceEnvironment = GetString(merged, "invoiceEnvironment", settings.Environment);
        settings.ReceiptPresharedKey = GetString(merged, "receiptPresharedKey", settings.ReceiptPresharedKey);
        settings.ReceiptPosOsVersion = GetString(merged, "receiptPosOsVersion", settings.ReceiptPosOsVersion);
        settings.InvoicePosOsVersion = GetString(merged, "invoicePosOsVersion", settings.InvoicePosOsVersion);
        settings.ReceiptPosModelFramework = GetString(merged, "receiptPosModelFramework", settings.ReceiptPosModelFramework);
        settings.DeviceSerial = GetString(merged, "deviceSerial", settings.DeviceSerial);
        settings.VatSubtype = GetString(merged, "vatSubtype", settings.VatSubtype);
        settings.InvoiceEnabled = GetBool(merged, "invoiceEnabled", settings.InvoiceEnabled);
        settings.ReceiptEnabled = GetBool(merged, "receiptEnabled", settings.ReceiptEnabled);
        settings.ReceiptAutoPrint = GetBool(merged, "receiptAutoPrint", settings.ReceiptAutoPrint);
        return settings;
    }

    /// <summary>
    /// Shared direct-receipt path: it derives the UUID from the receipt, writes it into the header,
    /// posts to the receipt API and returns the result carrying that UUID.
    /// </summary>
    private async Task<EtaSignSubmitResult> SubmitReceiptCoreAsync(
        Dictionary<string, object?> receipt,
        EtaModuleSettings settings,
        CancellationToken ct)
    {
        // The UUID is generated while the header still lacks a uuid entry.
        var uuid = EtaReceiptSerializer.GenerateUuid(receipt);
        // The UUID is inserted only when the header is a Dictionary<string, object?>. With any
        // other shape the receipt is sent without one, although the result below still carries it.
        if (receipt.TryGetValue("header", out var headerObj) && headerObj is Dictionary<string, object?> header)
        {
            header["uuid"] = uuid;
        }

        var body = new Dictionary<string, object?> { ["receipts"] = new List<object> { receipt } };
        // The receipt token and API base both follow IsReceiptTest.
        var token = await GetReceiptTokenAsync(settings, ct);
        var result = await PostJsonAsync(
            settings.IsReceiptTest
                ? _runtime.EtaPreprodApiBase
                : _runtime.EtaProdApiBase,
            "/api/v1/receiptsubmissions",
            body,
            token,
            receipt: true,
            settings,
            ct);
        // The UUID is set even when the HTTP call failed, so callers must check Success as well.
        result.Uuid = uuid;
        return result;
    }

    /// <summary>
    /// Forwards the prepared receipt, wrapped under payload.receipts, to the bridge service with a
    /// 60-second timeout. The result carries only success, the raw text and the message.
    /// </summary>
    private async Task<EtaSignSubmitResult> SubmitViaBridgeAsync(
        Dictionary<string, object?> receipt,
        EtaModuleSettings settings,
        CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(60);
        // The caller has already checked that BridgeBaseUrl is not blank, which the null-forgiving
        // operator relies on.
        var url = settings.BridgeBaseUrl!.TrimEnd('/') + "/api/eta/receipts/submit-prepared";
        var body = new { payload = new { receipts = new[] { receipt } } };
        var response = await client.PostAsJsonAsync(url, body, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        // A blank body becomes {} and so reads as failure. A non-JSON body throws JsonException to
        // the caller.
        using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
        // Success needs a boolean "success" property. A missing one gives false, and a non-boolean
        // one makes GetBoolean throw.
        var success = doc.RootElement.TryGetProperty("success", out var ok) && ok.GetBoolean();
        return new EtaSignSubmitResult
        {
            Success = success,
            Response = text,
            Message = doc.RootElement.TryGetProperty("message", out var message) ? message.GetString() : null,
        };
    }

    /// <summary>
    /// Sends the payload, PIN and token type to the agent's /sign endpoint and returns the first
    /// signature value, throwing on every other outcome.
    /// </summary>
    private async Task<string> SignWithAgentAsync(
        Dictionary<string, object?> invoicePayload,
        EtaModuleSettings settings,
        CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        // The timeout is configurable, because signing with a hardware token can take longer than
        // the 5-second health check.
        client.Timeout = TimeSpan.FromSeconds(_runtime.AgentTimeoutSeconds);
        var url = NormalizeAgentUrl(settings.AgentUrl) + "/sign";
        var body = new
        {
            invoice = invoicePayload,
            pin = settings.AgentPin,
            token_type = settings.TokenType,
            use_chilkat = _runtime.AgentUseChilkat,
            include_certificate = true,
        };
        var response = await client.PostAsJsonAsync(url, body, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        // An HTTP failure throws with both the status and the agent's body text.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"ETA agent sign failed ({response.StatusCode}): {text}");
        }

        // Unlike the other parse sites, a blank or non-JSON body is not turned into {}, so it
        // throws here.
        using var doc = JsonDocument.Parse(text);
        // A missing success property counts as success. Only an explicit false is rejected.
        if (doc.RootElement.TryGetProperty("success", out var okProp) && !okProp.GetBoolean())
        {
            throw new InvalidOperationException(doc.RootElement.TryGetProperty("message", out var msg)
                ? msg.GetString() ?? "Agent sign failed"
                : "Agent sign failed");
        }

        if (doc.RootElement.TryGetProperty("signing_method", out var methodProp))
        {
            var method = methodProp.GetString() ?? "";
            // A method naming PKCS without chilkat is rejected. For example, "pkcs11" fails, while
            // "chilkat-pkcs" passes because it contains both.
            if (method.Contains("PKCS", StringComparison.OrdinalIgnoreCase)
                && !method.Contains("chilkat", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "ETA لا يقبل توقيع PKCS#11 (4062). فعّل Chilkat في الوكيل: pip install chilkat2");
            }
        }

        // Only the first element of the signatures array is used, and its value must be a non-null
        // string.
        if (doc.RootElement.TryGetProperty("signatures", out var sigs)
            && sigs.ValueKind == JsonValueKind.Array
            && sigs.GetArrayLength() > 0)
        {
            if (sigs[0].TryGetProperty("value", out var value))
            {
                return value.GetString() ?? throw new InvalidOperationException("Empty signature from agent.");
            }
        }

        throw new InvalidOperationException("Agent response missing signature.");
    }

    /// <summary>
    /// Never throws for agent problems: a non-success status, any exception (cancellation
    /// included), a missing effective_tax_id or a null value all return the company RIN unchanged.
    /// </summary>
    private async Task<string> GetEffectiveTaxIdAsync(EtaModuleSettings settings, string companyRin, CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(_runtime.AgentTimeoutSeconds);
        var url = NormalizeAgentUrl(settings.AgentUrl) + "/get-effective-tax-id";
        try
        {
            var response = await client.PostAsJsonAsync(url, new
            {
                pin = settings.AgentPin,
                token_type = settings.TokenType,
                company_tax_id = companyRin,
            }, ct);
            if (!response.IsSuccessStatusCode)
            {
                return companyRin;
            }

            var text = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.TryGetProperty("effective_tax_id", out var eff) ? eff.GetString() ?? companyRin : companyRin;
        }
        catch
        {
            return companyRin;
        }
    }

    /// <summary>
    /// No timeout is set on this client, so HttpClient's default applies to the token request.
    /// </summary>
    private async Task<string> GetInvoiceTokenAsync(EtaModuleSettings settings, CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        var auth = settings.IsInvoiceTest ? _runtime.EtaPreprodAuthUrl : _runtime.EtaProdAuthUrl;
        return await EtaOAuthClient.FetchAccessTokenAsync(client, auth, settings, receipt: false, ct);
    }

    private async Task<string> GetReceiptTokenAsync(EtaModuleSettings settings, CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        var auth = settings.IsReceiptTest ? _runtime.EtaPreprodAuthUrl : _runtime.EtaProdAuthUrl;
        return await EtaOAuthClient.FetchAccessTokenAsync(client, auth, settings, receipt: true, ct);
    }

    /// <summary>
    /// Shared POST for both APIs: it sets the bearer token and the device headers, serialises the
    /// body and wraps the status and raw response in a result.
    /// </summary>
    private async Task<EtaSignSubmitResult> PostJsonAsync(
        string apiBase,
        string path,
        object body,
        string token,
        bool receipt,
        EtaModuleSettings settings,
        CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(60);
        var request = new HttpRequestMessage(HttpMethod.Post, apiBase.TrimEnd('/') + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        // The environment used for the OS-version header follows the flow, receipt or invoice.
        var env = receipt ? settings.ReceiptEnvironment : settings.InvoiceEnvironment;
        request.Headers.Add("pososversion", EtaOAuthHeaders.PosOsVersion(settings, receipt, env));
        request.Headers.Add("presharedkey", EtaOAuthHeaders.PresharedKey(settings, receipt));
        // The model-framework and serial headers are added only for receipts, and the serial only
        // when it is configured, trimmed.
        if (receipt)
        {
            request.Headers.Add("posmodelframework", EtaOAuthHeaders.PosModelFramework(settings));
            if (!string.IsNullOrWhiteSpace(settings.PosSerial))
            {
                request.Headers.Add("posserial", settings.PosSerial.Trim());
            }
        }

        request.Content = new StringContent(
            JsonSerializer.Serialize(body, JsonOptions),
            Encoding.UTF8,
            "application/json");
        var response = await client.SendAsync(request, ct);
        var text = await response.Content.ReadAsStringAsync(ct);
        string? submissionId = null;
        try
        {
            // Reading the submission id is best effort: a blank body becomes {}, and a
            // JsonException is ignored so the raw text is still returned.
            using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
            if (doc.RootElement.TryGetProperty("submissionId", out var sid))
            {
                submissionId = sid.GetString();
            }
        }
        catch (JsonException)
        {
        }

        // Success depends only on the HTTP status, and on failure the message is the full response
        // body.
        return new EtaSignSubmitResult
        {
            Success = response.IsSuccessStatusCode,
            SubmissionId = submissionId,
            Response = text,
            Message = response.IsSuccessStatusCode ? "Submitted" : text,
        };
    }

    /// <summary>
    /// Trims trailing slashes so that appending "/health" or "/sign" yields a single separator. For
    /// example, "base/" becomes "base/health".
    /// </summary>
    private static string NormalizeAgentUrl(string url) => url.TrimEnd('/');

    /// <summary>
    /// Returns a JsonElement when the text parses. Otherwise it returns the original string,
    /// including "" for an empty body, which fails to parse.
    /// </summary>
    private static object? TryParseJson(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<JsonElement>(text);
        }
        catch
        {
            return text;
        }
    }

    private static bool ParseAgentChilkatAvailable(object? parsed)
    {
        if (parsed is not JsonElement el)
        {
            return false;
        }

        // Only a JSON true counts. The string "true" or any other kind gives false.
        return el.TryGetProperty("chilkat_available", out var prop) && prop.ValueKind == JsonValueKind.True;
    }

    /// <summary>
    /// Returns the fallback when the key is missing, when the value is not a JSON string, or when
    /// GetString yields null. An empty string is returned as it is.
    /// </summary>
    private static string GetString(IReadOnlyDictionary<string, JsonElement> merged, string key, string fallback)
    {
        if (!merged.TryGetValue(key, out var value))
        {
            return fallback;
        }

        return value.ValueKind == JsonValueKind.String ? value.GetString() ?? fallback : fallback;
    }

    /// <summary>
    /// Only JSON true or false override the fallback. Strings such as "true" and numbers such as 1
    /// are ignored.
    /// </summary>
    private static bool GetBool(IReadOnlyDictionary<string, JsonElement> merged, string key, bool fallback)
    {
        if (!merged.TryGetValue(key, out var value))
        {
            return fallback;
        }

        return value.ValueKind is JsonValueKind.True or JsonValueKind.False ? value.GetBoolean() : fallback;
    }
}
