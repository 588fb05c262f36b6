/*
 * Classifies an activity code as a dedicated trading or wholesale commerce rail and publishes
 * table lists for that rail. IsDedicated rejects blank codes, pharmacy, optical and any code
 * claimed by the twelve other vertical isolation checks. It then accepts the four pilot codes and
 * otherwise defers to the activity table ownership catalog. ForbidsHotelPmsTables returns exactly
 * IsDedicated's result.
 */
using LanreRen.Core.Activity;
using LanreRen.Core.Automotive;
using LanreRen.Core.Bakery;
using LanreRen.Core.Education;
using LanreRen.Core.Health;
using LanreRen.Core.Hospitality;
using LanreRen.Core.Pos;
using LanreRen.Core.RealEstate;
using LanreRen.Core.Services;

namespace LanreRen.Core.Commerce;

/// <summary>Dedicated B2B / wholesale commerce spine.</summary>
public static class TradingCommerceCapability
{
    /// <summary>Tables owned by the trading/wholesale commerce spine.</summary>
    public static readonly string[] OwnedTableNames =
    {
        "products",
        "commercial_orders",
        "commercial_deliveries",
        "commercial_quotes",
        "commercial_invoices",
        "commercial_invoice_lines",
        "commercial_payments",
        "stock_entries",
        "item_categories",
        "measure_units"
    };

    /// <summary>Hotel PMS tables forbidden as operational sources on dedicated commerce rails.</summary>
    public static readonly string[] ForbiddenOperationalSources =
    {
        "hotel_properties",
        "hotel_rooms",
        "hotel_reservations",
        "hotel_folios",
        "hotel_guests",
        "health_encounters",
        "health_patients"
    };

    public static bool IsDedicated(string? activityCode)
    {
        if (string.IsNullOrWhiteSpace(activityCode))
        {
            return false;
        }

        var code = activityCode.Trim();

        // Pharmacy and optical are excluded by name before any other test, so no later rule can
        // mark them dedicated.
        if (string.Equals(code, "pharmacy", StringComparison.OrdinalIgnoreCase)
            || string.Equals(code, "optical", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // These exclusions run before the pilot list, so a pilot code claimed by any of these
        // verticals still returns false.
        if (BakeryIsolationCapability.IsDedicated(code)
            || PosIsolationCapability.IsDedicated(code)
            || AutomotiveIsolationCapability.IsDedicated(code)
            || RealEstateIsolationCapability.IsDedicated(code)
            || HospitalityLegacyIsolationCapability.IsDedicated(code)
            || ProjectsServicesIsolationCapability.IsDedicated(code)
            || EducationIsolationCapability.IsDedicated(code)
            || ManufacturingIsolationCapability.IsDedicated(code)
            || CivicEnterpriseIsolationCapability.IsDedicated(code)
            || DigitalEnterpriseIsolationCapability.IsDedicated(code)
            || LogisticsCommerceIsolationCapability.IsDedicated(code)
            || HealthLaboratoryIsolationCapability.IsDedicated(code))
        {
            return false;
        }

        // Pilot codes match case-insensitively against the trimmed code, so " Retail " qualifies
        // unless an exclusion above has already claimed it.
        if (PilotCodes.Contains(code))
        {
            return true;
        }

        // Codes outside the pilot set are dedicated only if the ownership catalog treats them as
        // commerce activities.
        return ActivityTableOwnershipCatalog.IsCommerceActivity(activityCode);
    }

    public static bool ForbidsHotelPmsTables(string? activityCode) => IsDedicated(activityCode);

    private static readonly HashSet<string> PilotCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trading",
        "retail",
        "wholesale",
        "general_trading"
    };
}
