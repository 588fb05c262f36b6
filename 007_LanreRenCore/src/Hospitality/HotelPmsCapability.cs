/*
 * Decides whether an activity code gets the hotel PMS module and which sidebar items belong to it.
 * HotelOperationalShellCapability.Applies delegates to IsDedicated. IsHotelSidebarNav accepts an
 * item id only when, after trimming and lowercasing, it exactly matches one of the listed hotel
 * ids.
 */
namespace LanreRen.Core.Hospitality;

/// <summary>تفعيل وحدة PMS حسب نوع النشاط.</summary>
public static class HotelPmsCapability
{
    /// <summary>كيانات وشاشات PMS.</summary>
    public static readonly string[] Screens =
    [
        "HT-HUB",
        "HT-DASH-OCC",
        "HT-PROP",
        "HT-RSV-L/O",
        "HT-ROOM-L/O",
        "HT-FOL-L/O",
        "HT-HK-BOARD",
        "HT-CAL",
        "HT-RATE",
        "HT-NIGHT-AUDIT",
        "HT-RP-REV",
        "SA-INV-L/O",
        "SA-PAY-L/O",
        "RP-AR",
    ];

    /// <summary>
    /// Only hotel and resort qualify, ignoring case and surrounding spaces. Null, empty or any
    /// other code returns false.
    /// </summary>
    public static bool IsDedicated(string? activityCode)
    {
        var a = activityCode?.Trim();
        return string.Equals(a, "hotel", StringComparison.OrdinalIgnoreCase)
               || string.Equals(a, "resort", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>بند شريط جانبي فندقي مسموح عند تفعيل PMS — لا قوائم مخزون/POS عامة.</summary>
    public static bool IsHotelSidebarNav(string? itemId) =>
        itemId?.Trim().ToLowerInvariant() switch
        {
            "ht-hub" or "ht-dash-occ" or "ht-property" or "ht-calendar" or "ht-rates" or "ht-rooms" or "ht-reservations"
                or "ht-room-service" or "ht-housekeeping" or "ht-reception" or "ht-restaurant"
                or "ht-folios" or "ht-rp-rev" or "ht-night-audit" => true,
            _ => false,
        };
}
