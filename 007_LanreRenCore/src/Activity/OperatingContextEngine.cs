using LanreRen.Core.Packages;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Activity;

/// <summary>
/// Single derivation path for company/branch operating context. Industry books from OpsSetup
/// are the source of truth; tenant string is a legacy fallback only.
/// </summary>
public static class OperatingContextEngine
{
    /// <summary>
    /// Build resolved context from DB-backed books and entitlement set.
    /// Caller loads <see cref="OperatingBooks"/> from <c>Company</c>/<c>Branch</c> rows and
    /// <c>LicenseModuleActivation</c> capabilities.
    /// </summary>
    public static ResolvedOperatingContext ResolveFromBooks(
        OperatingBooks books,
        string? tenantOperatingActivityCode,
        IEnumerable<string> entitledCapabilities,
        IPackageCatalog? packages = null)
    {
        // A null capability list is treated as empty; blanks are dropped and duplicates removed
        // ignoring case, so "POS" and "pos" count once.
        var caps = (entitledCapabilities ?? Array.Empty<string>())
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // The effective code is computed before the pack lookup because the industry pack is
        // chosen by that code.
        var effectiveCode = OperatingActivityResolver.EffectiveOperatingActivityCode(
            tenantOperatingActivityCode,
            books.CompanyIndustry,
            books.BranchIndustry);

        // Industry pack capabilities feed ResolveOperatingProfile → Vertical/Archetype/Screens,
        // so pack content flows into the same context object, keeping menus/sidebar in sync.
        IEnumerable<string> effectiveCaps = caps;
        // With no package catalog or no effective code, only the entitled capabilities shape the
        // profile.
        if (packages is not null && !string.IsNullOrWhiteSpace(effectiveCode))
        {
            var pack = IndustryPackFactory.FindIndustry(packages, effectiveCode);
            // Pack capabilities come before entitled ones; duplicates between the two are not
            // removed here.
            if (pack is not null)
                effectiveCaps = pack.Capabilities.Concat(caps);
        }

        // The profile gets the merged capabilities, but the returned context keeps only the
        // entitled list, so pack capabilities never appear as entitlements.
        var profile = OperatingActivityResolver.ResolveOperatingProfile(
            books.CompanyIndustry,
            books.BranchIndustry,
            tenantOperatingActivityCode,
            effectiveCaps);

        return new ResolvedOperatingContext(
            books,
            tenantOperatingActivityCode,
            effectiveCode,
            profile,
            caps);
    }

    /// <summary>Adapter until all callers consume OperatingBooks directly.</summary>
    public static OperatingBooks BooksFromTenant(
        Guid? companyId,
        Guid? branchId,
        string? companyIndustry,
        string? branchIndustry)
        => new(companyId, branchId, companyIndustry, branchIndustry);

    /// <summary>
    /// True when the JWT names a company id but HR_Company has no row (DB reseed without jwt.json sync).
    /// Business modules must not fall back to Retail — this is an integration / seed issue.
    /// </summary>
    public static bool TenantCompanyRecordMissing(TenantContext tenant, bool companyFound)
        => tenant.CompanyId is not null && !companyFound;
}
