/*
 * Cleans and checks automotive records (vehicles, installment contracts, rentals, truck trips and
 * reservations) in place, returning a Result. A failed Result carries a VALIDATION code and a
 * localized message for the first rule that breaks. Each Normalize method trims text, turns blank
 * optional text into null and maps state strings through a Canonical helper before checking any
 * rule, so a row that fails may already be partly rewritten. The Can… predicates allow edit,
 * delete, cancel, convert or settle based on state and on whether an invoice or contract is
 * already linked. ValidateVehicleStatusTransition checks vehicle status changes against a fixed
 * table.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Automotive;

public static class AutomotiveRules
{
    /// <summary>
    /// Allowed targets for each canonical vehicle status. WrittenOff has no entry because
    /// ValidateVehicleStatusTransition rejects leaving it before this table is consulted, and
    /// moving to WrittenOff is accepted before the lookup.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> AllowedVehicleTransitions =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Available"] = new(StringComparer.OrdinalIgnoreCase) { "Reserved", "Sold", "OnRent", "InTransit", "Maintenance", "WrittenOff" },
            ["Reserved"] = new(StringComparer.OrdinalIgnoreCase) { "Available", "Sold", "Maintenance", "WrittenOff" },
            ["Sold"] = new(StringComparer.OrdinalIgnoreCase) { "Maintenance", "WrittenOff" },
            ["OnRent"] = new(StringComparer.OrdinalIgnoreCase) { "Available", "Maintenance", "WrittenOff" },
            ["InTransit"] = new(StringComparer.OrdinalIgnoreCase) { "Available", "Maintenance", "WrittenOff" },
            ["Maintenance"] = new(StringComparer.OrdinalIgnoreCase) { "Available", "Reserved", "InTransit", "WrittenOff" },
        };

    public static Result NormalizeVehicle(AutomotiveVehicle row)
    {
        row.Code = (row.Code ?? string.Empty).Trim();
        row.Make = (row.Make ?? string.Empty).Trim();
        row.Model = (row.Model ?? string.Empty).Trim();
        // Identifiers are upper-cased before the VIN check runs, so a lowercase 'i', 'o' or 'q' is
        // rejected as an I, O or Q.
        row.Vin = string.IsNullOrWhiteSpace(row.Vin) ? null : row.Vin.Trim().ToUpperInvariant();
        row.PlateNumber = string.IsNullOrWhiteSpace(row.PlateNumber) ? null : row.PlateNumber.Trim().ToUpperInvariant();
        row.ChassisNumber = string.IsNullOrWhiteSpace(row.ChassisNumber) ? null : row.ChassisNumber.Trim().ToUpperInvariant();
        row.EngineNumber = string.IsNullOrWhiteSpace(row.EngineNumber) ? null : row.EngineNumber.Trim().ToUpperInvariant();
        // The Canonical helpers match exactly and are case-sensitive: "truck" or null becomes
        // "Car", and an unknown status becomes "Available".
        row.VehicleClass = CanonicalVehicleClass(row.VehicleClass);
        row.UsageMode = CanonicalUsageMode(row.UsageMode);
        row.Status = CanonicalVehicleStatus(row.Status);
        if (row.Code.Length == 0)
        {
            return Result.Fail("VALIDATION", "كود المركبة مطلوب.");
        }

        if (row.Make.Length == 0 || row.Model.Length == 0)
        {
            return Result.Fail("VALIDATION", "الماركة والموديل مطلوبان.");
        }

        // Insurance fields are trimmed only after Code, Make and Model pass, so a row that fails
        // those checks keeps its raw insurance text.
        row.InsurancePolicyNumber = string.IsNullOrWhiteSpace(row.InsurancePolicyNumber) ? null : row.InsurancePolicyNumber!.Trim();
        row.InsuranceCoverageType = string.IsNullOrWhiteSpace(row.InsuranceCoverageType) ? null : row.InsuranceCoverageType!.Trim();

        // Zero is allowed for every price and cost; only negative values fail.
        if (row.ListPrice < 0 || row.PurchaseCost < 0 || row.LandedTransportCost < 0 || row.LandedCustomsCost < 0 || row.LandedReconCost < 0)
        {
            return Result.Fail("VALIDATION", "الأسعار والتكاليف لا يمكن أن تكون سالبة.");
        }

        if (row.Vin is not null && !IsValidVinFormat(row.Vin))
        {
            return Result.Fail(
                "VALIDATION",
                "رقم الهيكل (VIN) غير صالح — يجب أن يكون 11–17 حرفاً وأرقاماً (بدون I/O/Q). / Invalid VIN — use 11–17 letters or digits (no I, O, or Q).");
        }

        return Result.Ok();
    }

    /// <summary>Loose ISO 3779–style check.</summary>
    public static bool IsValidVinFormat(string vin)
    {
        // Length must fall between 11 and 17 inclusive: a 10-character value fails, and a
        // 17-character value goes on to the character check.
        if (vin.Length is < 11 or > 17)
        {
            return false;
        }

        foreach (var ch in vin)
        {
            if (char.IsDigit(ch))
            {
                continue;
            }

            if (ch is 'I' or 'O' or 'Q')
            {
                return false;
            }

            // char.IsLetter accepts any Unicode letter, not only A–Z, and lowercase i, o and q
            // pass here; NormalizeVehicle upper-cases first so those are caught above.
            if (!char.IsLetter(ch))
            {
                return false;
            }
        }

        return true;
    }

    public static Result NormalizeInstallment(AutomotiveInstallmentContract row)
    {
        row.Number = (row.Number ?? string.Empty).Trim();
        row.State = CanonicalInstallmentState(row.State);
        if (row.PartyId == Guid.Empty || row.VehicleId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "العميل والمركبة مطلوبان.");
        }

        // TermMonths of zero or less fails.
        if (row.TermMonths <= 0)
        {
            return Result.Fail("VALIDATION", "مدة التقسيط يجب أن تكون أكبر من صفر.");
        }

        if (row.VehiclePrice <= 0)
        {
            return Result.Fail("VALIDATION", "سعر المركبة مطلوب.");
        }

        if (row.TradeInAppraisedValue < 0)
        {
            return Result.Fail("VALIDATION", "قيمة الاستبدال لا يمكن أن تكون سالبة.");
        }

        row.TradeInDescription = string.IsNullOrWhiteSpace(row.TradeInDescription) ? null : row.TradeInDescription!.Trim();

        // Down payment plus trade-in must stay strictly below the price. For example, price
        // 100000, down 20000 and trade-in 15000 give an offset of 35000 and a financed amount of
        // 65000, while an offset of exactly 100000 fails.
        var equityOffset = row.DownPayment + row.TradeInAppraisedValue;
        if (row.DownPayment < 0 || equityOffset >= row.VehiclePrice)
        {
            return Result.Fail("VALIDATION", "المقدم وقيمة الاستبدال غير صالحين.");
        }

        // Commission is a percentage from 0 to 100, both ends included.
        if (row.CommissionRatePercent < 0 || row.CommissionRatePercent > 100)
        {
            return Result.Fail("VALIDATION", "نسبة العمولة يجب أن تكون بين 0 و 100.");
        }

        // FinancedAmount is written only after every earlier check passes, so any value supplied
        // by the caller is overwritten.
        row.FinancedAmount = row.VehiclePrice - equityOffset;
        if (row.FinancedAmount <= 0)
        {
            return Result.Fail("VALIDATION", "مبلغ التمويل يجب أن يكون أكبر من صفر.");
        }

        // Any value other than the exact string "ExternalFinance" becomes "Internal", so the
        // external-finance rule below applies only to that exact spelling.
        row.FinancingMode = CanonicalFinancingMode(row.FinancingMode);
        row.FinanceReferenceNumber = string.IsNullOrWhiteSpace(row.FinanceReferenceNumber)
            ? null
            : row.FinanceReferenceNumber!.Trim();
        if (row.FinancingMode == "ExternalFinance")
        {
            // External financing needs a finance company party; the reference number stays
            // optional.
            if (!row.FinanceCompanyPartyId.HasValue)
            {
                return Result.Fail("VALIDATION", "حدد جهة التمويل للتقسيط الخارجي.");
            }
        }

        row.GuarantorName = string.IsNullOrWhiteSpace(row.GuarantorName) ? null : row.GuarantorName!.Trim();
        row.CollateralDescription = string.IsNullOrWhiteSpace(row.CollateralDescription) ? null : row.CollateralDescription!.Trim();
        row.InsurancePolicyNumber = string.IsNullOrWhiteSpace(row.InsurancePolicyNumber) ? null : row.InsurancePolicyNumber!.Trim();

        return Result.Ok();
    }

    public static Result NormalizeRental(AutomotiveRentalContract row)
    {
        row.Number = (row.Number ?? string.Empty).Trim();
        row.State = CanonicalRentalState(row.State);
        if (row.PartyId == Guid.Empty || row.VehicleId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "العميل والمركبة مطلوبان.");
        }

        // The end date must be strictly later than the start; equal dates fail.
        if (row.ExpectedEndDate <= row.StartDate)
        {
            return Result.Fail("VALIDATION", "تاريخ نهاية التأجير يجب أن يكون بعد البداية.");
        }

        // One positive rate is enough, daily or weekly; both at zero or below fails.
        if (row.DailyRate <= 0 && row.WeeklyRate <= 0)
        {
            return Result.Fail("VALIDATION", "حدد سعر يومي أو أسبوعي.");
        }

        return Result.Ok();
    }

    public static Result NormalizeTrip(AutomotiveTruckTrip row)
    {
        row.Number = (row.Number ?? string.Empty).Trim();
        row.State = CanonicalTripState(row.State);
        row.RouteFrom = (row.RouteFrom ?? string.Empty).Trim();
        row.RouteTo = (row.RouteTo ?? string.Empty).Trim();
        // Route text is trimmed before this check, so a route of only spaces counts as missing.
        if (row.VehicleId == Guid.Empty || row.CustomerPartyId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "الشاحنة والعميل مطلوبان.");
        }

        if (row.RouteFrom.Length == 0 || row.RouteTo.Length == 0)
        {
            return Result.Fail("VALIDATION", "مسار الرحلة مطلوب.");
        }

        return Result.Ok();
    }

    public static Result ValidateVehicleStatusTransition(string fromStatus, string toStatus)
    {
        // Both ends are canonicalized, so an unknown or null status is treated as "Available".
        var from = CanonicalVehicleStatus(fromStatus);
        var to = CanonicalVehicleStatus(toStatus);
        // An unchanged status always passes, including WrittenOff to WrittenOff.
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        if (string.Equals(from, "WrittenOff", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Fail("VALIDATION", "لا يمكن تغيير حالة مركبة مشطوبة.");
        }

        // Any status other than WrittenOff may move to WrittenOff without a table lookup.
        if (string.Equals(to, "WrittenOff", StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // For example, Sold → Available fails because Sold's set holds only Maintenance and
        // WrittenOff.
        if (!AllowedVehicleTransitions.TryGetValue(from, out var targets) || !targets.Contains(to))
        {
            return Result.Fail("VALIDATION", $"انتقال الحالة غير مسموح: {from} → {to}.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Canonicalizes first, so an unknown or null status counts as Available and is sellable.
    /// </summary>
    public static bool CanSellVehicle(string status) =>
        string.Equals(CanonicalVehicleStatus(status), "Available", StringComparison.OrdinalIgnoreCase)
        || string.Equals(CanonicalVehicleStatus(status), "Reserved", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Compares the raw string case-insensitively, with no canonical mapping.
    /// </summary>
    public static bool CanReserveVehicle(string status) =>
        string.Equals(status, "Available", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The vehicle must be Available and the rental still Draft or Confirmed; both strings are
    /// compared raw, ignoring case.
    /// </summary>
    public static bool CanActivateRental(string vehicleStatus, string rentalState) =>
        string.Equals(vehicleStatus, "Available", StringComparison.OrdinalIgnoreCase)
        && (string.Equals(rentalState, "Confirmed", StringComparison.OrdinalIgnoreCase)
            || string.Equals(rentalState, "Draft", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Editing requires Draft state and no linked invoice; delete and cancel use the same test.
    /// </summary>
    public static bool CanEditInstallment(AutomotiveInstallmentContract row) =>
        string.Equals(row.State, "Draft", StringComparison.OrdinalIgnoreCase) && row.InvoiceId is null;

    public static bool CanDeleteInstallment(AutomotiveInstallmentContract row) => CanEditInstallment(row);

    /// <summary>
    /// Rentals stay editable in both Draft and Confirmed as long as no invoice is linked.
    /// </summary>
    public static bool CanEditRental(AutomotiveRentalContract row) =>
        row.InvoiceId is null
        && (string.Equals(row.State, "Draft", StringComparison.OrdinalIgnoreCase)
            || string.Equals(row.State, "Confirmed", StringComparison.OrdinalIgnoreCase));

    public static bool CanDeleteRental(AutomotiveRentalContract row) => CanEditRental(row);

    /// <summary>
    /// Trips can be edited only while Planned and not yet invoiced.
    /// </summary>
    public static bool CanEditTrip(AutomotiveTruckTrip row) =>
        string.Equals(row.State, "Planned", StringComparison.OrdinalIgnoreCase) && row.InvoiceId is null;

    public static bool CanDeleteTrip(AutomotiveTruckTrip row) => CanEditTrip(row);

    public static bool CanCancelInstallment(AutomotiveInstallmentContract row) =>
        row.InvoiceId is null && string.Equals(row.State, "Draft", StringComparison.OrdinalIgnoreCase);

    public static bool CanCancelRental(AutomotiveRentalContract row) =>
        row.InvoiceId is null
        && (string.Equals(row.State, "Draft", StringComparison.OrdinalIgnoreCase)
            || string.Equals(row.State, "Confirmed", StringComparison.OrdinalIgnoreCase));

    public static bool CanCancelTrip(AutomotiveTruckTrip row) =>
        row.InvoiceId is null && string.Equals(row.State, "Planned", StringComparison.OrdinalIgnoreCase);

    public static Result NormalizeReservation(AutomotiveVehicleReservation row)
    {
        row.Number = (row.Number ?? string.Empty).Trim();
        row.State = CanonicalReservationState(row.State);
        row.Memo = string.IsNullOrWhiteSpace(row.Memo) ? null : row.Memo!.Trim();
        if (row.PartyId == Guid.Empty || row.VehicleId == Guid.Empty)
        {
            return Result.Fail("VALIDATION", "العميل والمركبة مطلوبان.");
        }

        // AgreedPrice of zero or less fails.
        if (row.AgreedPrice <= 0)
        {
            return Result.Fail("VALIDATION", "السعر المتفق عليه مطلوب.");
        }

        // The deposit may range from 0 up to the agreed price, both ends included.
        if (row.DepositAmount < 0 || row.DepositAmount > row.AgreedPrice)
        {
            return Result.Fail("VALIDATION", "مبلغ العربون غير صالح.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// A reservation can be cancelled while Draft or Active, as long as it is not yet tied to an
    /// installment contract.
    /// </summary>
    public static bool CanCancelReservation(AutomotiveVehicleReservation row) =>
        row.InstallmentContractId is null
        && (string.Equals(row.State, "Draft", StringComparison.OrdinalIgnoreCase)
            || string.Equals(row.State, "Active", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Conversion requires Active state and no linked installment contract, so a Draft reservation
    /// must be activated first.
    /// </summary>
    public static bool CanConvertReservation(AutomotiveVehicleReservation row) =>
        row.InstallmentContractId is null
        && string.Equals(row.State, "Active", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Early settlement needs an invoiced, Active contract with at least one line whose PaidAmount
    /// is below its TotalDue; a contract with no lines fails this test.
    /// </summary>
    public static bool CanEarlySettle(AutomotiveInstallmentContract row) =>
        row.InvoiceId is not null
        && string.Equals(row.State, "Active", StringComparison.OrdinalIgnoreCase)
        && row.Lines.Any(l => l.PaidAmount < l.TotalDue);

    public static string CanonicalFinancingMode(string value) =>
        value == "ExternalFinance" ? "ExternalFinance" : "Internal";

    /// <summary>
    /// Unrecognized states, null included, fall back to "Draft", as in each Canonical helper below.
    /// </summary>
    public static string CanonicalReservationState(string value) => value switch
    {
        "Active" => "Active",
        "Converted" => "Converted",
        "Cancelled" => "Cancelled",
        "Expired" => "Expired",
        _ => "Draft",
    };

    /// <summary>
    /// Unrecognized classes default to "Car".
    /// </summary>
    public static string CanonicalVehicleClass(string value) => value switch
    {
        "Truck" => "Truck",
        "Van" => "Van",
        "Bus" => "Bus",
        _ => "Car",
    };

    /// <summary>
    /// Unrecognized usage modes default to "ShowroomSale".
    /// </summary>
    public static string CanonicalUsageMode(string value) => value switch
    {
        "Rental" => "Rental",
        "TruckFleet" => "TruckFleet",
        "Mixed" => "Mixed",
        _ => "ShowroomSale",
    };

    public static string CanonicalVehicleStatus(string value) => value switch
    {
        "Reserved" => "Reserved",
        "Sold" => "Sold",
        "OnRent" => "OnRent",
        "InTransit" => "InTransit",
        "Maintenance" => "Maintenance",
        "WrittenOff" => "WrittenOff",
        _ => "Available",
    };

    public static string CanonicalInstallmentState(string value) => value switch
    {
        "Active" => "Active",
        "Completed" => "Completed",
        "Defaulted" => "Defaulted",
        "Cancelled" => "Cancelled",
        _ => "Draft",
    };

    public static string CanonicalRentalState(string value) => value switch
    {
        "Confirmed" => "Confirmed",
        "Active" => "Active",
        "Returned" => "Returned",
        "Closed" => "Closed",
        "Cancelled" => "Cancelled",
        _ => "Draft",
    };

    /// <summary>
    /// Unrecognized trip states default to "Planned", the only state that CanEditTrip and
    /// CanCancelTrip accept.
    /// </summary>
    public static string CanonicalTripState(string value) => value switch
    {
        "Dispatched" => "Dispatched",
        "InTransit" => "InTransit",
        "Delivered" => "Delivered",
        "Settled" => "Settled",
        "Cancelled" => "Cancelled",
        _ => "Planned",
    };
}
