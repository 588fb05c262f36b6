namespace LanreRen.Core.Health;

/// <summary>Pharmacy specialization — routes and sidebar for clinic subjects.</summary>
public static class PharmacyCapability
{
    /// <summary>
    /// Compared case-insensitively after trimming, so " Pharmacy " also counts as dedicated.
    /// </summary>
    public const string MenuId = "pharmacy";

    public static bool IsDedicated(string? activityCode)
        => string.Equals(activityCode?.Trim(), MenuId, StringComparison.OrdinalIgnoreCase);

    /// <summary>Clinic sidebar entries that belong on the dedicated pharmacy shell.</summary>
    public static bool IsPharmacySidebarNav(string? itemId)
    {
        // Null, empty or whitespace ids never belong to the pharmacy sidebar.
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return false;
        }

        // Ids are trimmed and lowercased first, so only these exact lowercase forms match; a new
        // sidebar entry must be added here in lowercase.
        return itemId.Trim().ToLowerInvariant() is
            "hl-dash-clinic"
            or "hl-patients"
            or "hl-dispense"
            or "hl-policies"
            or "hl-rp-payer"
            or "hl-prescriptions"
            or "hl-narcotics"
            or "hl-expiry"
            or "hl-payers"
            or "hl-claims"
            or "hl-recalls"
            or "hl-rp-claim-age";
    }

    /// <summary>Screen ids owned by the pharmacy specialization (same code in all locales).</summary>
    public static readonly string[] Screens =
    [
        "HL-DASH-CLN",
        "HL-PAT-L/O",
        "HL-RX-L/O",
        "HL-DSP-L/O",
        "HL-NRC-L",
        "HL-EXP-L",
        "HL-REC-L",
        "HL-PAYER-L/O",
        "HL-POL-L/O",
        "HL-CLM-L/O",
        "HL-RP-PAYER",
        "HL-RP-CLMAGE",
        "ST-ITM-L/O",
        "ST-WH-L/O",
        "ST-BAL",
        "SA-INV-L/O",
        "RP-AR",
    ];
}
