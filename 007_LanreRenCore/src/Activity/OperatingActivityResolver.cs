namespace LanreRen.Core.Activity;

/// <summary>
/// Resolves the runtime operating activity for menus, AI, and screens (instance-aware).
/// A single company commonly hosts multiple activities concurrently (para-farmacia + laboratorio + óptica).
/// </summary>
public static class OperatingActivityResolver
{
    /// <summary>Activity derived from books alone (branch override, then company). Null when unset.</summary>
    public static string? FromBooks(string? companyIndustry, string? branchIndustry)
    {
        // The branch industry takes precedence over the company industry inside ActivityResolver.
        // No pack capabilities are given, so only books decide.
        var profile = ActivityResolver.Resolve(companyIndustry, branchIndustry, Array.Empty<string>()).Profile;
        return string.IsNullOrWhiteSpace(profile.Code) ? null : ActivityTaxonomy.Normalize(profile.Code);
    }

    /// <summary>Header activity wins when entitled; otherwise books activity. Null when neither is set.</summary>
    public static string? FromHeaderOrBooks(
        string? headerActivityCode,
        string? companyIndustry,
        string? branchIndustry)
    {
        if (!string.IsNullOrWhiteSpace(headerActivityCode))
        {
            // The header is returned without any entitlement check. EffectiveOperatingActivityCode
            // is the variant that validates it.
            return ActivityTaxonomy.Normalize(headerActivityCode);
        }

        return FromBooks(companyIndustry, branchIndustry);
    }

    /// <summary>
    /// Same rule as the HTTP pipeline: entitled header activity wins, else books.
    /// Never throws for unknown-but-industry-resolved books codes; callers must guard when header is mandatory.
    /// </summary>
    public static string? EffectiveOperatingActivityCode(
        string? headerActivityCode,
        string? companyIndustry,
        string? branchIndustry)
    {
        // Unlike FromBooks, this just normalizes the raw industry strings, so an unknown code
        // still comes through instead of null.
        var booksActivity = BooksActivityCode(companyIndustry, branchIndustry);
        if (!string.IsNullOrWhiteSpace(headerActivityCode)
            && OperatingActivityEntitlementGuard.ValidateRequestedActivity(
                    headerActivityCode,
                    companyIndustry,
                    branchIndustry).IsSuccess)
        {
            // A header that fails entitlement is ignored silently and the books code is used; no
            // error is raised.
            return ActivityTaxonomy.Normalize(headerActivityCode);
        }

        return booksActivity;
    }

    private static string? BooksActivityCode(string? companyIndustry, string? branchIndustry)
    {
        if (!string.IsNullOrWhiteSpace(branchIndustry))
        {
            return ActivityTaxonomy.Normalize(branchIndustry);
        }

        if (!string.IsNullOrWhiteSpace(companyIndustry))
        {
            return ActivityTaxonomy.Normalize(companyIndustry);
        }

        return null;
    }

    public static ActivityProfile ResolveOperatingProfile(
        string? companyIndustry,
        string? branchIndustry,
        string? headerActivityCode,
        IEnumerable<string>? packCapabilities = null)
    {
        var operatingCode = EffectiveOperatingActivityCode(headerActivityCode, companyIndustry, branchIndustry);

        // The effective code is passed in the branch slot so it overrides the company industry
        // when the profile is resolved.
        return ActivityResolver.Resolve(companyIndustry, operatingCode, packCapabilities).Profile;
    }
}
