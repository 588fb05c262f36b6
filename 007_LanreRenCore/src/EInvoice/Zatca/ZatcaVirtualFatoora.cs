/*
 * Simulates the authority's submit endpoints locally, producing JSON bodies and a result object
 * with no network call. Submit picks an endpoint path from the flow kind and returns a rejection,
 * a clearance or a reporting outcome. ZatcaVirtualSubmitResult carries the status code, raw JSON,
 * Arabic user message, the virtual root and path, and the fields specific to each outcome.
 */
using System.Text;
using System.Text.Json;

namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>بوابة افتراضيّة تحاكي ردود الهيئة (Clearance / Reporting) للاختبار دون اتصال.</summary>
public static class ZatcaVirtualFatoora
{
    /// <summary>
    /// Web defaults give camelCase property names, so the anonymous objects serialize with keys
    /// such as validationResults and clearanceStatus.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static ZatcaVirtualSubmitResult Submit(string invoiceHashBase64, string uuid, string invoiceXmlUtf8, ZatcaFatooraFlowKind flow, bool simulateReject = false)
    {
        const string apiRoot = "virtual://zatca-fatoora/simulation";
        // Only StandardClearance selects the clearance path, and every other flow value goes to
        // the reporting path.
        var path = flow == ZatcaFatooraFlowKind.StandardClearance ? "/invoices/clearance/single" : "/invoices/reporting/single";

        // Checked before the flow branch, so a requested rejection returns HTTP 400 with a single
        // error entry for either flow. It sets neither ClearedInvoiceBase64 nor ReportingStatus.
        if (simulateReject)
        {
            var rejectJson = JsonSerializer.Serialize(new
            {
                ValidationResults = new
                {
                    Status = "ERROR",
                    ErrorMessages = new[]
                    {
                        new { Code = "VIRTUAL-REJECT", Message = "Simulated validation failure (virtual gateway)." }
                    }
                }
            }, JsonOptions);
            return new ZatcaVirtualSubmitResult
            {
                Success = false,
                HttpStatus = 400,
                RawResponse = rejectJson,
                UserMessageArabic = "رفض افتراضي — محاكاة خطأ تحقق من الهيئة (للاختبار).",
                ApiRoot = apiRoot,
                Path = path,
                Flow = flow
            };
        }

        if (flow == ZatcaFatooraFlowKind.StandardClearance)
        {
            // The cleared document is the input XML with a newline and a marker comment appended,
            // then UTF-8 encoded and Base64 encoded. The same string goes into both the JSON body
            // and ClearedInvoiceBase64.
            var clearedInvoice = Convert.ToBase64String(Encoding.UTF8.GetBytes(invoiceXmlUtf8 + "\n<!-- ZATCA virtual stamp -->"));
            var clearanceJson = JsonSerializer.Serialize(new
            {
                ClearanceStatus = "CLEARED",
                ClearedInvoice = clearedInvoice,
                ValidationResults = new
                {
                    Status = "PASS",
                    InfoMessages = Array.Empty<object>(),
                    WarningMessages = Array.Empty<object>(),
                    ErrorMessages = Array.Empty<object>()
                }
            }, JsonOptions);
            return new ZatcaVirtualSubmitResult
            {
                Success = true,
                HttpStatus = 200,
                RawResponse = clearanceJson,
                ClearedInvoiceBase64 = clearedInvoice,
                UserMessageArabic = "تم الاعتماد (اختبار افتراضي — Clearance).",
                ApiRoot = apiRoot,
                Path = path,
                Flow = flow
            };
        }

        // Reached for any non-clearance flow when no rejection is requested, and this is the only
        // branch that sets ReportingStatus.
        var reportingJson = JsonSerializer.Serialize(new
        {
            ReportingStatus = "REPORTED",
            ValidationResults = new
            {
                Status = "PASS",
                InfoMessages = Array.Empty<object>(),
                WarningMessages = Array.Empty<object>(),
                ErrorMessages = Array.Empty<object>()
            }
        }, JsonOptions);
        return new ZatcaVirtualSubmitResult
        {
            Success = true,
            HttpStatus = 200,
            RawResponse = reportingJson,
            ReportingStatus = "REPORTED",
            UserMessageArabic = "تم الإبلاغ (اختبار افتراضي — Reporting).",
            ApiRoot = apiRoot,
            Path = path,
            Flow = flow
        };
    }
}

/// <summary>
/// At most one of ClearedInvoiceBase64 and ReportingStatus is filled, depending on the branch
/// taken; Path still records the endpoint even on rejection.
/// </summary>
public sealed class ZatcaVirtualSubmitResult
{
    public bool Success { get; init; }
    public int HttpStatus { get; init; }
    public string RawResponse { get; init; } = "";
    public string? ClearedInvoiceBase64 { get; init; }
    public string? ReportingStatus { get; init; }
    public string UserMessageArabic { get; init; } = "";
    public string ApiRoot { get; init; } = "";
    public string Path { get; init; } = "";
    public ZatcaFatooraFlowKind Flow { get; init; }
}
