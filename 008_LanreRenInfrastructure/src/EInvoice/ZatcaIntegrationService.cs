/*
 * Signs e-invoices and submits them to ZATCA's Fatoora gateway, either through the static
 * ZatcaVirtualFatoora.Submit or the live ZatcaFatooraClient, and keeps each company branch's
 * invoice counter (ICV) and previous-invoice hash in the "zatca" module settings.
 * SignAndSubmitInvoiceAsync loads those settings and derives the next chain state. It then builds
 * UBL XML carrying that counter and the prior hash, hashes and signs it, submits it on the flow
 * ZatcaRouting picks, and records the outcome on the document. The chain is written back only
 * after acceptance, and one SaveChangesAsync on the caller's DbContext commits it together with
 * the document. RunVirtualDemo uses a fixed sample invoice and reads or writes no database.
 */
using System.Text.Json;
using LanreRen.BuildingBlocks;
using LanreRen.Core.EInvoice;
using LanreRen.Core.EInvoice.Zatca;
using LanreRen.Core.Settings;
using LanreRen.Infrastructure.EInvoice;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.EInvoice;

public sealed class ZatcaIntegrationService
{
    /// <summary>
    /// Web defaults give camelCase property names, so PayloadJson and the rewritten settings JSON
    /// use keys like "icv" and "lastInvoiceHashBase64".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly EInvoiceRuntimeOptions _runtime;
    private readonly ZatcaFatooraClient _client;

    public ZatcaIntegrationService(IHttpClientFactory httpClientFactory, EInvoiceRuntimeOptions runtime)
    {
        _httpClientFactory = httpClientFactory;
        _runtime = runtime;
        // The live client shares the injected factory, so its HTTP clients come from the host's
        // configuration.
        _client = new ZatcaFatooraClient(httpClientFactory);
    }

    /// <summary>
    /// Reports gateway state for display; canSignLive is simply the inverse of IsZatcaVirtual, and
    /// nothing here checks whether live credentials exist.
    /// </summary>
    public object GetStatus() =>
        new
        {
            mode = _runtime.Mode,
            gateway = _runtime.IsZatcaVirtual ? "Virtual" : "Live",
            isVirtual = _runtime.IsZatcaVirtual,
            canSignLive = !_runtime.IsZatcaVirtual,
            environment = _runtime.ZatcaSimulationBase,
            core = _runtime.ZatcaCoreBase,
            note = _runtime.IsZatcaVirtual
                ? "اختبار افتراضي — لا CSID ولا اتصال بالهيئة. للإنتاج: EInvoice:ZatcaGateway=Live"
                : "Fatoora Live — CSID/Secret/privateKeyPath مطلوبة"
        };

    /// <summary>
    /// Runs one submission against the virtual gateway with an in-memory sample invoice; no chain
    /// state is read or advanced.
    /// </summary>
    public ZatcaVirtualDemoResult RunVirtualDemo(string? scenario = null)
    {
        // Scenario matching ignores case; null or any unrecognised value keeps the sample's own
        // routing, which the "P" buyer type of SampleDocument drives.
        var rejectCase = string.Equals(scenario, "reject", StringComparison.OrdinalIgnoreCase);
        var document = SampleDocument();
        // The demo always uses ICV 1 and a fixed previous-hash string instead of stored settings.
        var xml = ZatcaUblBuilder.Build(document, 1L, "NWZlYWRiY2FhZjMuZWUrMDErMzA5ZTllYjQ4MmI3ZTg4ZTI1YWU4YzRlZGJmN2I5NjEwZjg2NDM5ZGE4ZmU0ZTUwMzVhNzQwNzRiYjMyNGNlYQ==");
        var hash = ZatcaInvoiceHasher.HashXmlBase64(xml);
        var kind = ZatcaRouting.IsSimplified(document) ? ZatcaFatooraFlowKind.SimplifiedReporting : ZatcaFatooraFlowKind.StandardClearance;
        // Turning the sample into a business-to-business invoice changes the UBL content, so the
        // XML and hash are rebuilt before the flow is forced to clearance.
        if (string.Equals(scenario, "clearance", StringComparison.OrdinalIgnoreCase))
        {
            document.BuyerTaxId = "300000000000004";
            document.BuyerType = "B";
            xml = ZatcaUblBuilder.Build(document, 1L, "NWZlYWRiY2FhZjMuZWUrMDErMzA5ZTllYjQ4MmI3ZTg4ZTI1YWU4YzRlZGJmN2I5NjEwZjg2NDM5ZGE4ZmU0ZTUwMzVhNzQwNzRiYjMyNGNlYQ==");
            hash = ZatcaInvoiceHasher.HashXmlBase64(xml);
            kind = ZatcaFatooraFlowKind.StandardClearance;
        }
        else if (string.Equals(scenario, "reporting", StringComparison.OrdinalIgnoreCase))
        {
            // Only the routing fields and flow kind change here; the XML and hash built from the
            // sample earlier are the ones submitted.
            document.BuyerTaxId = "";
            document.BuyerType = "P";
            kind = ZatcaFatooraFlowKind.SimplifiedReporting;
        }

        // For "reject", rejectCase is passed to the virtual gateway so it produces a rejection on
        // the flow already chosen.
        var result = ZatcaVirtualFatoora.Submit(hash, document.Uuid!, xml, kind, rejectCase);
        return new ZatcaVirtualDemoResult
        {
            Scenario = scenario ?? (rejectCase ? "reject" : kind.ToString()),
            Flow = ZatcaRouting.FlowLabel(document),
            Success = result.Success,
            HttpStatus = result.HttpStatus,
            Message = result.UserMessageArabic,
            SampleUuid = document.Uuid!,
            InvoiceHashBase64 = hash,
            Response = TryParseJson(result.RawResponse)
        };
    }

    public async Task<ZatcaSignSubmitResult> SignAndSubmitInvoiceAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        CanonicalEInvoice document,
        LanreRen.BuildingBlocks.IClock clock,
        CancellationToken ct)
    {
        // Only Submitted or Accepted block a resend, so a document left as Rejected by an earlier
        // call can go through again.
        if (document.Status is "Submitted" or "Accepted")
            throw new InvalidOperationException("الفاتورة الإلكترونية مُرسلة/معتمدة بالفعل — لا إعادة إرسال بنفس السجل.");

        if (!tenant.CompanyId.HasValue)
            throw new InvalidOperationException("Company context required.");

        // FirstAsync throws when the tenant's company id has no Companies row.
        var company = await db.Companies.AsNoTracking().FirstAsync(
            c => c.Id == tenant.CompanyId!.Value, ct);
        if (!string.Equals(company.CountryCode, "SA", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("ZATCA: الشركة ليست سعودية (SA).");

        // Live mode needs a CSID; virtual mode runs even with empty credentials.
        var settings = await LoadSettingsAsync(db, tenant, _runtime, ct);
        var virtualGateway = _runtime.IsZatcaVirtual;
        if (!virtualGateway && string.IsNullOrWhiteSpace(settings.Csid))
            throw new InvalidOperationException("ZATCA Live: أدخل CSID و Secret في إعدادات وحدة zatca.");

        // The counter and hash stored after the last accepted invoice seed the chain; the new XML
        // embeds chain.Icv and the stored hash as its previous-invoice hash.
        var chainBefore = new ZatcaChainState(settings.Icv, settings.LastInvoiceHashBase64);
        var chain = ZatcaChain.Next(chainBefore);
        // A UUID already on the document is kept, so a retried submission reuses its identity.
        document.Uuid ??= Guid.NewGuid().ToString("D");
        document.SignedAt = clock.UtcNow;

        var xml = ZatcaUblBuilder.Build(document, chain.Icv, chainBefore.PreviousInvoiceHashBase64);
        var hash = ZatcaInvoiceHasher.HashXmlBase64(xml);
        // These SHA-256 bytes are what the live signer signs, and their lowercase hex is recorded
        // in the payload.
        var xmlBytes = ZatcaLiveSigner.Sha256Bytes(xml);

        string sig;
        string pub;
        // Virtual mode takes its signature and public key from EInvoicePhase2Support; live mode
        // signs with the key at PrivateKeyPath and throws with the signer's error text before
        // anything is submitted.
        if (virtualGateway)
        {
            var phase2 = EInvoicePhase2Support.Build(document, "ZATCA");
            sig = phase2.SignatureBase64;
            pub = phase2.PublicKeyBase64;
        }
        else if (!ZatcaLiveSigner.TrySignHash(settings.PrivateKeyPath, xmlBytes, out sig, out pub, out var signError))
            throw new InvalidOperationException(signError ?? "ZATCA signing failed.");

        var simplified = ZatcaRouting.IsSimplified(document);
        var flowLabel = ZatcaRouting.FlowLabel(document);
        string? cleared = null;
        string? reportingStatus = null;
        bool success;
        int status;
        string raw;
        string feedback;
        string endpoint;
        // Both branches fill the same locals, so everything after this point is
        // gateway-independent.
        if (virtualGateway)
        {
            var vFlow = simplified ? ZatcaFatooraFlowKind.SimplifiedReporting : ZatcaFatooraFlowKind.StandardClearance;
            var virtualResult = ZatcaVirtualFatoora.Submit(hash, document.Uuid!, xml, vFlow, settings.VirtualSimulateReject);
            success = virtualResult.Success;
            status = virtualResult.HttpStatus;
            raw = virtualResult.RawResponse;
            feedback = virtualResult.UserMessageArabic;
            cleared = virtualResult.ClearedInvoiceBase64;
            reportingStatus = virtualResult.ReportingStatus;
            endpoint = virtualResult.ApiRoot;
        }
        else
        {
            var flow = simplified ? ZatcaFatooraFlow.SimplifiedReporting : ZatcaFatooraFlow.StandardClearance;
            var r = await _client.SubmitAsync(new ZatcaFatooraSubmitRequest
            {
                InvoiceHashBase64 = hash,
                Uuid = document.Uuid!,
                InvoiceXmlUtf8 = xml,
                Flow = flow
            }, settings, _runtime, ct);
            success = r.Success;
            status = r.StatusCode;
            raw = r.RawResponse;
            feedback = r.UserMessageArabic;
            cleared = r.ClearedInvoiceBase64;
            reportingStatus = r.ReportingStatus;
            // The live endpoint is resolved separately for the payload because the client result
            // does not carry it here.
            endpoint = ZatcaFatooraClient.ResolveApiRoot(_runtime, settings);
        }

        document.SubmittedAt = clock.UtcNow;
        // On success this gives, for example, "LIVE-<flow label>-" plus the first 8 UUID
        // characters and a 14-digit UTC timestamp; Math.Min guards UUIDs shorter than 8
        // characters, and a failed call leaves SubmissionId null.
        document.SubmissionId = success
            ? $"{(virtualGateway ? "VIRTUAL" : "LIVE")}-{flowLabel}-{document.Uuid[..Math.Min(8, document.Uuid.Length)]}-{clock.UtcNow:yyyyMMddHHmmss}"
            : null;
        // Any unsuccessful gateway response ends as Rejected; "Submitted" is never assigned in
        // this method.
        document.Status = success ? "Accepted" : "Rejected";

        // The payload keeps the full audit trail: chain values used, the gateway response (parsed
        // when it is JSON), the signature material, and the signed XML both as text and as UTF-8
        // Base64.
        var payload = new
        {
            zatca = new
            {
                gateway = virtualGateway ? "Virtual" : "Live",
                flow = flowLabel,
                environment = settings.Environment,
                icv = chain.Icv,
                pih = chainBefore.PreviousInvoiceHashBase64,
                hash,
                endpoint,
                httpStatus = status,
                reportingStatus,
                clearedInvoice = cleared,
                response = TryParseJson(raw)
            },
            signature = new
            {
                algorithm = "ZATCA",
                signedAt = clock.UtcNow,
                simulated = virtualGateway ? "Virtual" : "Live",
                xmlSha256 = Convert.ToHexString(xmlBytes).ToLowerInvariant(),
                signatureBase64 = sig,
                publicKeyBase64 = pub,
                signedInvoiceXml = xml,
                invoiceXmlBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml))
            }
        };
        document.PayloadJson = JsonSerializer.Serialize(payload, JsonOptions);

        // A rejected invoice leaves the stored ICV and hash unchanged, so the next attempt is
        // built on the same previous hash.
        if (success)
            await SaveChainAsync(db, tenant, settings, ZatcaChain.AfterAccepted(chain.Icv, hash), clock, ct);

        // One save commits both the document changes and, on success, the settings row that
        // SaveChainAsync added or modified.
        await db.SaveChangesAsync(ct);
        return new ZatcaSignSubmitResult
        {
            Success = success,
            Virtual = virtualGateway,
            Flow = flowLabel,
            Uuid = document.Uuid!,
            SubmissionId = document.SubmissionId,
            Message = feedback,
            HttpStatus = status,
            RawResponse = raw
        };
    }

    /// <summary>
    /// Builds the module settings for the tenant's company and branch, starting from the runtime
    /// environment or "simulation"; without a company, or with no stored row or empty JSON, only
    /// that environment is set.
    /// </summary>
    internal static async Task<ZatcaModuleSettings> LoadSettingsAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        EInvoiceRuntimeOptions runtime,
        CancellationToken ct)
    {
        var settings = new ZatcaModuleSettings { Environment = runtime.Environment ?? "simulation" };
        if (!tenant.CompanyId.HasValue)
            return settings;

        // AsNoTracking is used because this row is only read here; SaveChainAsync queries it again
        // with tracking to modify it.
        var row = await db.CompanyModuleSettings.AsNoTracking()
            .FirstOrDefaultAsync(s => s.CompanyId == tenant.CompanyId && s.BranchId == tenant.BranchId && s.Module == "zatca", ct);
        if (row is null || string.IsNullOrWhiteSpace(row.SettingsJson))
            return settings;

        // Stored JSON is combined with the catalog defaults; malformed stored JSON makes
        // JsonDocument.Parse throw.
        var merged = ModuleSettingsCatalog.Merge(
            ModuleSettingsCatalog.Defaults("zatca"),
            JsonDocument.Parse(row.SettingsJson).RootElement);
        // Each read falls back to the current value, so a missing or wrongly typed key keeps what
        // the object already held.
        settings.Environment = GetString(merged, "environment", settings.Environment);
        settings.Csid = GetString(merged, "csid", settings.Csid);
        settings.Secret = GetString(merged, "secret", settings.Secret);
        settings.PrivateKeyPath = GetString(merged, "privateKeyPath", settings.PrivateKeyPath);
        settings.AcceptLanguage = GetString(merged, "acceptLanguage", settings.AcceptLanguage);
        settings.EgsSerialNumber = GetString(merged, "egsSerialNumber", settings.EgsSerialNumber);
        settings.Icv = GetLong(merged, "icv", settings.Icv);
        settings.LastInvoiceHashBase64 = GetString(merged, "lastInvoiceHashBase64", settings.LastInvoiceHashBase64);
        settings.VirtualSimulateReject = GetBool(merged, "virtualSimulateReject", settings.VirtualSimulateReject);
        return settings;
    }

    /// <summary>
    /// The sample has no buyer tax id and buyer type "P", so ZatcaRouting decides its default flow
    /// from those values.
    /// </summary>
    private static CanonicalEInvoice SampleDocument() =>
        new()
        {
            InternalId = "VIRTUAL-INV-001",
            SellerTaxId = "300000000000003",
            SellerName = "شركة تجريبية",
            BuyerName = "عميل",
            BuyerType = "P",
            Total = 115m,
            Tax = 15m,
            Currency = "SAR",
            Uuid = Guid.NewGuid().ToString("D")
        };

    /// <summary>
    /// Stages the accepted chain state into the settings row without saving it; without both tenant
    /// and company ids it returns and nothing is persisted.
    /// </summary>
    private static async Task SaveChainAsync(
        LanreRenDbContext db,
        TenantContext tenant,
        ZatcaModuleSettings current,
        ZatcaChainState chain,
        LanreRen.BuildingBlocks.IClock clock,
        CancellationToken ct)
    {
        if (!tenant.TenantId.HasValue || !tenant.CompanyId.HasValue)
            return;
        var defaults = ModuleSettingsCatalog.Defaults("zatca");
        // This query tracks the row, so assigning SettingsJson below marks it modified for the
        // caller's SaveChangesAsync.
        var row = await db.CompanyModuleSettings.FirstOrDefaultAsync(
            s => s.CompanyId == tenant.CompanyId && s.BranchId == tenant.BranchId && s.Module == "zatca", ct);
        var merged = row is null || string.IsNullOrWhiteSpace(row.SettingsJson)
            ? ModuleSettingsCatalog.Merge(defaults, null)
            : ModuleSettingsCatalog.Merge(defaults, JsonDocument.Parse(row.SettingsJson).RootElement);
        // Only icv and lastInvoiceHashBase64 take new values; the other keys are rewritten from
        // the settings loaded at the start of the same call.
        merged["icv"] = JsonSerializer.SerializeToElement(chain.Icv);
        merged["lastInvoiceHashBase64"] = JsonSerializer.SerializeToElement(chain.PreviousInvoiceHashBase64);
        merged["environment"] = JsonSerializer.SerializeToElement(current.Environment);
        merged["csid"] = JsonSerializer.SerializeToElement(current.Csid);
        merged["secret"] = JsonSerializer.SerializeToElement(current.Secret);
        merged["privateKeyPath"] = JsonSerializer.SerializeToElement(current.PrivateKeyPath);
        merged["acceptLanguage"] = JsonSerializer.SerializeToElement(current.AcceptLanguage);
        merged["egsSerialNumber"] = JsonSerializer.SerializeToElement(current.EgsSerialNumber);
        merged["virtualSimulateReject"] = JsonSerializer.SerializeToElement(current.VirtualSimulateReject);
        var json = JsonSerializer.Serialize(merged, JsonOptions);
        // The first accepted invoice for a company branch creates the settings row.
        if (row is null)
        {
            row = new CompanyModuleSetting
            {
                Id = Guid.NewGuid(),
                TenantId = tenant.TenantId.Value,
                CompanyId = tenant.CompanyId.Value,
                BranchId = tenant.BranchId,
                Module = "zatca",
                SettingsJson = json,
                UpdatedAt = clock.UtcNow
            };
            db.CompanyModuleSettings.Add(row);
        }
        else
        {
            row.SettingsJson = json;
            row.UpdatedAt = clock.UtcNow;
        }
    }

    /// <summary>
    /// Only JSON strings are read; numbers, booleans and null fall back.
    /// </summary>
    private static string GetString(IReadOnlyDictionary<string, JsonElement> merged, string key, string fallback) =>
        merged.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() ?? fallback : fallback;

    /// <summary>
    /// Accepts a numeric string or an integral number: "42" and 42 both give 42, while 1.5, true or
    /// "abc" return the fallback.
    /// </summary>
    private static long GetLong(IReadOnlyDictionary<string, JsonElement> merged, string key, long fallback)
    {
        if (!merged.TryGetValue(key, out var e)) return fallback;
        return e.ValueKind switch
        {
            JsonValueKind.String when long.TryParse(e.GetString(), out var s) => s,
            JsonValueKind.Number when e.TryGetInt64(out var n) => n,
            _ => fallback
        };
    }

    /// <summary>
    /// Only JSON true or false are read; the string "true" returns the fallback.
    /// </summary>
    private static bool GetBool(IReadOnlyDictionary<string, JsonElement> merged, string key, bool fallback) =>
        merged.TryGetValue(key, out var e) && e.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? e.GetBoolean()
            : fallback;

    /// <summary>
    /// Returns a JsonElement when the text is valid JSON, otherwise the raw text itself, so
    /// non-JSON gateway bodies are still stored and returned.
    /// </summary>
    private static object TryParseJson(string text)
    {
        try { return JsonSerializer.Deserialize<JsonElement>(text); }
        catch { return text; }
    }
}

/// <summary>
/// Outcome of SignAndSubmitInvoiceAsync, mirroring the values written to the document and the
/// gateway's raw response.
/// </summary>
public sealed class ZatcaSignSubmitResult
{
    public bool Success { get; set; }
    public bool Virtual { get; set; }
    public string Flow { get; set; } = null!;
    public string Uuid { get; set; } = null!;
    /// <summary>
    /// Null when the gateway did not accept the invoice.
    /// </summary>
    public string? SubmissionId { get; set; }
    public string Message { get; set; } = null!;
    public int HttpStatus { get; set; }
    public string RawResponse { get; set; } = null!;
}

/// <summary>
/// Outcome of RunVirtualDemo, including the sample's UUID and invoice hash so the virtual response
/// can be matched to them.
/// </summary>
public sealed class ZatcaVirtualDemoResult
{
    public string Scenario { get; set; } = null!;
    public string Flow { get; set; } = null!;
    public bool Success { get; set; }
    public int HttpStatus { get; set; }
    public string Message { get; set; } = null!;
    public string SampleUuid { get; set; } = null!;
    public string InvoiceHashBase64 { get; set; } = null!;
    /// <summary>
    /// Holds a JsonElement or, when the response is not JSON, the raw string from TryParseJson.
    /// </summary>
    public object? Response { get; set; }
}
