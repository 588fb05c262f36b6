using LanreRen.Core.Activity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;

using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Tags companies with their operating activity, resolved from the stored
/// <see cref="Company.IndustryCode"/>.
/// </summary>
public static class OperatingActivitySeedScope
{
    /// <summary>
    /// Resolves a seed industry code into the Company's operating-activity tag.
    /// Pure; safe to unit-test without a database.
    /// </summary>
    public static string ResolveCode(string? industryCode)
        => ActivityTaxonomy.Resolve(industryCode).Code;

    /// <summary>
    /// Applies the activity tag to one company.
    /// </summary>
    public static async Task EnsureCompanyTaggedAsync(
        LanreRenDbContext db,
        Guid companyId,
        string? industryCode,
        CancellationToken ct)
    {
        // Resolution and application are split so the code mapping can be checked separately from
        // the database write.
        var code = ResolveCode(industryCode);
        await ActivityTaxonomy.ApplyToCompanyAsync(db, companyId, code, ct);
    }

    /// <summary>
    /// Applies the activity tag from a provisioning request.
    /// </summary>
    public static Task EnsureCompanyTaggedAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        CancellationToken ct)
        => EnsureCompanyTaggedAsync(db, request.CompanyId, request.IndustryCode, ct);

    /// <summary>
    /// Backfill/repair path: tags every existing Company from its stored
    /// <c>IndustryCode</c>. Idempotent -- safe to re-run.
    /// </summary>
    public static async Task EnsureAllCompaniesTaggedAsync(LanreRenDbContext db, CancellationToken ct)
    {
        // Only Id and IndustryCode are loaded; each company is tagged one at a time, in separate
        // awaited calls.
        var companies = await db.Companies
            .AsNoTracking()
            .Select(c => new { c.Id, c.IndustryCode })
            .ToListAsync(ct);

        foreach (var c in companies)
        {
            // Companies with a null IndustryCode are still passed through, and ResolveCode decides
            // which tag they get.
            await EnsureCompanyTaggedAsync(db, c.Id, c.IndustryCode, ct);
        }
    }
}
