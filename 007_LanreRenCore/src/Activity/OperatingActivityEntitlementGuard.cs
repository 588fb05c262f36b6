/*
 * Decides whether a requested operating activity may be used for a company and branch, and falls
 * back to the books activity when it may not. Validation runs in order: blank request,
 * fleet-switch shortcut, official-and-registered check, match with the books activity, then
 * company-industry assignment.
 */
namespace LanreRen.Core.Activity;

using LanreRen.BuildingBlocks;

/// <summary>Prevents tenants from switching operating activity outside their industry entitlement.</summary>
public static class OperatingActivityEntitlementGuard
{
    /// <summary>When true, any registered official activity may be sent via X-Activity-Code (demo/testing catalog switcher).</summary>
    public static bool AllowOfficialFleetSwitch { get; set; }

    public static Result ValidateRequestedActivity(
        string? requestedActivityCode,
        string? companyIndustryCode,
        string? branchIndustryCode)
    {
        if (string.IsNullOrWhiteSpace(requestedActivityCode))
        {
            // A blank request passes because there is nothing to check; CoerceToEntitledActivity
            // then uses the books activity.
            return Result.Ok();
        }

        var requested = ActivityTaxonomy.Normalize(requestedActivityCode);
        // With the switch on, entitlement to the company or branch is not checked at all.
        if (AllowOfficialFleetSwitch && ActivityTaxonomy.IsOfficial(requested) && OperatingActivityZeroLeakagePolicy.IsActivityRegistered(requested))
        {
            return Result.Ok();
        }

        if (!ActivityTaxonomy.IsOfficial(requested) || !OperatingActivityZeroLeakagePolicy.IsActivityRegistered(requested))
        {
            return Result.Fail("FORBIDDEN", "Unknown or unsupported activity code.");
        }

        // Canonicalised so that an alias of the books activity still matches below.
        requested = ActivityTaxonomy.Resolve(requested).Code;

        var booksActivity = OperatingActivityResolver.FromHeaderOrBooks(
            null,
            companyIndustryCode,
            branchIndustryCode);

        if (string.Equals(requested, booksActivity, StringComparison.OrdinalIgnoreCase))
        {
            return Result.Ok();
        }

        // Reached only when the request differs from the books activity. Entitlement then depends
        // on the company industry alone, not the branch.
        if (ActivityTaxonomy.CanAssign(companyIndustryCode, requested).IsSuccess)
        {
            return Result.Ok();
        }

        return Result.Fail(
            "FORBIDDEN",
            "Activity code is not entitled for this company/branch.");
    }

    /// <summary>Returns the canonical requested activity when entitled; otherwise the books activity.</summary>
    public static string? CoerceToEntitledActivity(
        string? requestedActivityCode,
        string? companyIndustryCode,
        string? branchIndustryCode)
    {
        // The blank check matters because a blank request validates as Ok; without it a blank
        // request would not fall back to the books activity.
        if (ValidateRequestedActivity(requestedActivityCode, companyIndustryCode, branchIndustryCode).IsSuccess
            && !string.IsNullOrWhiteSpace(requestedActivityCode))
        {
            return ActivityNominalMerge.Canonicalize(requestedActivityCode);
        }

        return OperatingActivityResolver.FromBooks(companyIndustryCode, branchIndustryCode);
    }
}
