namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Self-serve bootstrap input. Everything the signup flow asked for
/// lands here as a DTO. IDs are allocated by the caller so references can be baked
/// in before provisioning (deterministic, retry-safe signup).
/// </summary>
public sealed class CompanyProvisionRequest
{
    /// <summary>
    /// These fall back to fresh random ids when the caller sets none. A retried signup then gets
    /// new ids and is no longer deterministic, so callers should pass all four explicitly.
    /// </summary>
    public Guid TenantId { get; init; } = Guid.NewGuid();
    public Guid CompanyId { get; init; } = Guid.NewGuid();
    public Guid BranchId { get; init; } = Guid.NewGuid();
    public Guid AdminUserId { get; init; } = Guid.NewGuid();

    public string TenantCode { get; init; } = "MAIN";
    public string TenantName { get; init; } = string.Empty;

    public string CompanyCode { get; init; } = "CO-01";
    public string CompanyName { get; init; } = string.Empty;

    // Activity → pack resolution.
    public string IndustryCode { get; init; } = "services";
    /// <summary>
    /// The defaults are Egyptian: country EG, currency EGP and locale ar-EG. A request that sets
    /// only one of them can end up with a mismatched set.
    /// </summary>
    public string CountryCode { get; init; } = "EG";

    // Company defaults.
    public string CurrencyCode { get; init; } = "EGP";
    public string Locale { get; init; } = "ar-EG";

    // The first human user — created with their own password (no default).
    public string AdminEmail { get; init; } = string.Empty;
    /// <summary>
    /// This has no default value. An empty password is left for the provisioning step to reject.
    /// </summary>
    public string AdminPassword { get; init; } = string.Empty;
    public string AdminDisplayName { get; init; } = "مدير النظام";
}
