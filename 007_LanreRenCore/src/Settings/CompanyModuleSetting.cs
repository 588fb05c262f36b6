/*
 * Stores per-tenant, per-company module settings as JSON text, optionally tied to a branch, and
 * supplies the built-in defaults those settings are layered over. ModuleSettingsCatalog lists the
 * accepted module keys and normalizes input by trimming and lower-casing. It parses a fixed
 * default JSON object for each module, then overlays a stored object on those defaults with
 * case-insensitive key matching. InventoryModuleSettings reads a single flag straight from the
 * stored JSON and treats missing or malformed text as false.
 */
using System.Text.Json;

namespace LanreRen.Core.Settings;

/// <summary>Per-tenant / per-company / optional branch module defaults (ERP settings).</summary>
public sealed class CompanyModuleSetting
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Nullable so that one row can hold company-wide settings while other rows narrow to a branch.
    /// </summary>
    public Guid? BranchId { get; set; }
    public string Module { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty JSON object, so a fresh row parses cleanly and, once merged, contributes
    /// no overrides.
    /// </summary>
    public string SettingsJson { get; set; } = "{}";
    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>
/// Central list of module keys and their default settings objects, plus the helpers that combine
/// defaults with stored values.
/// </summary>
public static class ModuleSettingsCatalog
{
    /// <summary>ETA / ZATCA كانا وحدتي إعداد منفصلتين؛ الآن الإعداد المحاسبي الضريبي المعتمد هو <c>coa</c> (تحت «المحاسبة والمالية»).</summary>
    public static readonly string[] Modules =
    [
        "pos",
        "sales",
        "purchasing",
        "inventory",
        "finance",
        "hr",
        "coa",
        // ETA/ZATCA kept as modules for backend fiscal wiring (forms use coa screen only).
        "eta",
        "zatca",
        "workflow",
    ];

    /// <summary>
    /// Blank or null input returns false before Normalize runs, so Trim is never called on null; "
    /// POS " becomes "pos" and counts as known.
    /// </summary>
    public static bool IsKnown(string module)
        => !string.IsNullOrWhiteSpace(module)
            && Modules.Contains(module.Trim().ToLowerInvariant());

    /// <summary>
    /// Has no null guard, so callers must pass a non-null module; IsKnown checks for blank input
    /// first for this reason.
    /// </summary>
    public static string Normalize(string module) => module.Trim().ToLowerInvariant();

    /// <summary>
    /// Returns the default settings object for a module; any key outside the switch, including
    /// unknown modules, gets an empty object.
    /// </summary>
    public static JsonElement Defaults(string module)
    {
        // The match runs on the normalized key, so "COA" and " coa " both select the coa defaults.
        var json = Normalize(module) switch
        {
            "pos" => """
            {
              "defaultWarehouseId": null,
              "defaultPaymentMethod": "Cash",
              "defaultCashAccount": null,
              "defaultReceivableAccount": null,
              "defaultSalesAccount": null,
              "defaultTaxPayableAccount": null,
              "defaultInventoryAccount": null,
              "defaultCogsAccount": null,
              "taxInclusive": false,
              "allowCreditSales": true,
              "walkInPartyId": null,
              "receiptFooter": "",
              "autoPrintReceipt": false,
              "roundToNearest": 0.05,
              "requireShiftOpen": true,
              "kitchenPrintEnabled": true
            }
            """,
            "sales" => """
            {
              "defaultPriceListId": null,
              "defaultPaymentTermId": null,
              "defaultTerritoryId": null,
              "creditCheckEnabled": true,
              "defaultTaxRate": 0.15,
              "invoiceDueDays": 30,
              "requireCustomerOnCredit": true,
              "autoReserveStock": true,
              "quoteValidityDays": 14,
              "allowDiscountAbovePercent": 10
            }
            """,
            "purchasing" => """
            {
              "defaultPaymentTermId": null,
              "defaultWarehouseId": null,
              "requireApprovalAbove": 0,
              "threeWayMatch": false,
              "threeWayMatchToleranceAmount": 0.05,
              "threeWayMatchTolerancePercent": 0,
              "threeWayMatchLineLevel": false,
              "defaultExpenseAccount": null,
              "defaultPayableAccount": null,
              "defaultInventoryAccount": null,
              "autoCreateReceipt": false,
              "supplierQuoteRequired": false,
              "grnRequiredBeforeInvoice": true
            }
            """,
            "inventory" => """
            {
              "valuationMethod": "WeightedAverage",
              "allowNegativeStock": false,
              "defaultWarehouseId": null,
              "autoReserveOnSalesOrder": true,
              "reorderAlertEnabled": true,
              "batchTrackingEnabled": false,
              "serialTrackingEnabled": false,
              "stockCountTolerancePercent": 2
            }
            """,
            "finance" => """
            {
              "defaultCashAccount": null,
              "defaultReceivableAccount": null,
              "defaultPayableAccount": null,
              "defaultSalesAccount": null,
              "defaultPurchaseAccount": null,
              "defaultInventoryAccount": null,
              "fiscalYearStartMonth": 1,
              "autoPostJournals": true,
              "requireJournalApproval": true,
              "multiCurrencyEnabled": true,
              "defaultCurrency": "SAR"
            }
            """,
            "hr" => """
            {
              "defaultDepartmentId": null,
              "defaultPositionId": null,
              "workingDaysPerWeek": 5,
              "overtimeRate": 1.5,
              "leaveAccrualEnabled": true,
              "payrollDay": 25,
              "attendanceGraceMinutes": 15,
              "requireManagerApprovalLeave": true
            }
            """,
            "zatca" => """
            {
              "enabled": true,
              "environment": "simulation",
              "countryCode": "SA",
              "vatRate": 0.15,
              "companyVatNumber": "",
              "legalName": "",
              "commercialRegistrationNumber": "",
              "street": "",
              "buildingNumber": "",
              "district": "",
              "city": "",
              "postalCode": "",
              "csid": "",
              "secret": "",
              "complianceCsid": "",
              "complianceSecret": "",
              "privateKeyPath": "",
              "certificatePath": "",
              "privateKeyPassword": "",
              "acceptLanguage": "ar",
              "egsSerialNumber": "",
              "icv": 0,
              "lastInvoiceHashBase64": "NWZlYWRiY2FhZjMuZWUrMDErMzA5ZTllYjQ4MmI3ZTg4ZTI1YWU4YzRlZGJmN2I5NjEwZjg2NDM5ZGE4ZmU0ZTUwMzVhNzQwNzRiYjMyNGNlYQ==",
              "virtualSimulateReject": false
            }
            """,
            "eta" => """
            {
              "environment": "test",
              "receiptEnvironment": "test",
              "invoiceEnvironment": "test",
              "invoiceEnabled": true,
              "receiptEnabled": true,
              "invoiceClientId": "",
              "invoiceClientSecret": "",
              "receiptClientId": "",
              "receiptClientSecret": "",
              "receiptPresharedKey": "",
              "posSerial": "",
              "receiptPosOsVersion": "os",
              "invoicePosOsVersion": "os",
              "receiptPosModelFramework": "1",
              "deviceSerial": "",
              "branchCode": "0",
              "activityCode": "4741",
              "vatSubtype": "V009",
              "agentUrl": "http://127.0.0.1:5002",
              "agentPin": "",
              "tokenType": "epass2003",
              "bridgeBaseUrl": "http://127.0.0.1:8000",
              "bridgeEnabled": false,
              "forceCompanyTaxId": false,
              "companyTaxIdOverride": "",
              "governate": "القاهرة",
              "regionCity": "المعادي",
              "syndicateLicenseNumber": "1000056",
              "receiptAutoPrint": false
            }
            """,
            "workflow" => """
            {
              "rules": []
            }
            """,
            "coa" => """
            {
              "numberingMethod": "numeric",
              "minLeafWidth": 4,
              "incrementBy": 1,
              "segmentSeparator": "-",
              "segmentWidth": 2,
              "autoGenerate": true,
              "allowManualOverride": true,
              "reuseGaps": false,
              "defaultCashAccount": null,
              "defaultReceivableAccount": null,
              "defaultPayableAccount": null,
              "defaultSalesAccount": null,
              "defaultPurchaseAccount": null,
              "defaultInventoryAccount": null,
              "defaultCogsAccount": null,
              "defaultTaxPayableAccount": null,
              "defaultTaxReceivableAccount": null,
              "coaTemplate": "trading",
              "combinationEnabled": false,
              "combinationSeparator": "-",
              "requireCombinationOnManualJournal": false
            }
            """,
            _ => "{}",
        };
        // The document is disposed when the method returns, so the root must be cloned first;
        // otherwise the returned element would refer to freed memory.
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.Clone();
    }

    /// <summary>
    /// Builds the effective settings by overlaying stored values on the defaults; keys only in
    /// stored are added, and stored values win on shared keys. For example, defaults
    /// {"taxInclusive":false} merged with stored {"TaxInclusive":true} produce one entry under
    /// "taxInclusive" with the value true. Both arguments must be JSON objects for EnumerateObject
    /// to work.
    /// </summary>
    public static Dictionary<string, JsonElement> Merge(JsonElement defaults, JsonElement? stored)
    {
        // Case-insensitive keys let stored properties replace defaults regardless of casing; when
        // a key is replaced, the dictionary keeps the default's spelling.
        var result = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        // Each value is cloned so the dictionary stays usable after the caller disposes the
        // documents the elements came from.
        foreach (var prop in defaults.EnumerateObject())
            result[prop.Name] = prop.Value.Clone();
        // Without stored settings the result is just the defaults.
        if (stored is null)
            return result;
        foreach (var prop in stored.Value.EnumerateObject())
            result[prop.Name] = prop.Value.Clone();
        return result;
    }

    /// <summary>
    /// Serializes the merged dictionary back into one JSON object string, ready to be stored as
    /// SettingsJson.
    /// </summary>
    public static string WriteMerged(JsonElement defaults, JsonElement? stored)
    {
        var merged = Merge(defaults, stored);
        return JsonSerializer.Serialize(merged);
    }
}

/// <summary>
/// Reads the inventory overdraft flag directly from stored settings JSON without merging it with
/// the defaults.
/// </summary>
public static class InventoryModuleSettings
{
    /// <summary>True only when inventory settings explicitly allow negative on-hand (overdraft).</summary>
    public static bool AllowNegativeStock(string? settingsJson)
    {
        // Missing or blank settings mean negative stock is not allowed.
        if (string.IsNullOrWhiteSpace(settingsJson))
            return false;
        try
        {
            using var doc = JsonDocument.Parse(settingsJson);
            // The property name is matched with its exact casing, and only a JSON true literal
            // counts; a string "true" or the number 1 yields false.
            return doc.RootElement.TryGetProperty("allowNegativeStock", out var v)
                   && v.ValueKind == JsonValueKind.True;
        }
        catch (JsonException)
        {
            // Unparsable JSON is treated as not allowed rather than raising an error.
            return false;
        }
    }
}
