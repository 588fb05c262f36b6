/*
 * Serves three authenticated /v1 routes: one reads a company with its branches and record counts,
 * and two partially update a company or a branch. Each update handler loads a tracked entity and
 * copies the non-null request fields onto it through the matching Apply overload. It then runs the
 * OrganizationRules and ActivityTaxonomy checks in turn. Any failed check returns 400, 403, 404 or
 * 409 before SaveChangesAsync, so that handler saves nothing. The UpdatedAt stamp comes from the
 * injected IClock and is set only after every check passes.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Results = Microsoft.AspNetCore.Http.Results;

namespace LanreRen.Host.Endpoints;

public static class OrgEndpoints
{
    public static void MapOrg(this WebApplication app)
    {
        // RequireAuthorization on the group applies to every route mapped below, so all three need
        // an authenticated caller.
        var group = app.MapGroup("/v1").RequireAuthorization();
        // The guid route constraint means a path with a non-GUID id does not match this route at
        // all, rather than reaching the handler.
        group.MapGet("/companies/{id:guid}", async Task<IResult> (Guid id, LanreRenDbContext db, CancellationToken ct) =>
        {
            var company = await db.Companies.AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == id, ct);
            if (company is null)
            {
                return Results.NotFound(new { error = "Unknown company." });
            }

            // Sorting IsDefault descending puts true first, so the default branch leads and the
            // rest follow by code; a default "B02" comes before a non-default "A01".
            var branches = await db.Branches.AsNoTracking()
                .Where(b => b.CompanyId == id)
                .OrderByDescending(b => b.IsDefault)
                .ThenBy(b => b.Code)
                .ToListAsync(ct);
            // Each count is its own database query filtered by CompanyId, giving four round trips
            // after the branch query.
            var partyCount = await db.Parties.CountAsync(p => p.CompanyId == id, ct);
            var productCount = await db.Products.CountAsync(p => p.CompanyId == id, ct);
            var invoiceCount = await db.Invoices.CountAsync(i => i.CompanyId == id, ct);
            var journalCount = await db.JournalEntries.CountAsync(j => j.CompanyId == id, ct);
            return Results.Ok(new
            {
                company,
                branches,
                data_scope = new
                {
                    model = "SharedDatabase+CompanyId",
                    isolation = "Company books isolated by CompanyId inside the tenant database.",
                    branchCount = branches.Count,
                    partyCount,
                    productCount,
                    invoiceCount,
                    journalCount
                }
            });
        }).WithOpenApi();

        group.MapPatch("/companies/{id:guid}", async Task<IResult> (
            Guid id,
            CompanyPatchRequest request,
            LanreRenDbContext db,
            IClock clock,
            CancellationToken ct) =>
        {
            // The company is tracked here, unlike the read route, so the changes Apply makes are
            // written by SaveChangesAsync at the end.
            var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == id, ct);
            if (company is null)
            {
                return Results.NotFound(new { error = "Unknown company." });
            }

            // The entity is changed before validation, and the checks below judge the merged
            // state; on failure the handler returns without saving.
            Apply(company, request);
            var normalized = OrganizationRules.NormalizeCompany(company);
            if (!normalized.IsSuccess)
            {
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });
            }

            // The uniqueness check runs in the database against the code left after Apply and
            // normalization, excluding the company's own row.
            var duplicate = await db.Companies.AnyAsync(c => c.Code == company.Code && c.Id != company.Id, ct);
            if (duplicate)
            {
                return Results.Conflict(new { error = "Company code already exists in this tenant." });
            }

            // This runs whenever the resulting status is Inactive, including a company that was
            // already inactive and is patched only in other fields.
            if (company.Status == "Inactive")
            {
                var activeCount = await db.Companies.CountAsync(c => c.Id != company.Id && c.Status == "Active", ct);
                // The rule receives the count of other active companies plus this one; with no
                // other active company it is passed 1.
                var canDeactivate = OrganizationRules.CanDeactivateCompany(activeCount + 1, true);
                if (!canDeactivate.IsSuccess)
                {
                    return Results.Conflict(new { error = canDeactivate.Error!.Value.Message });
                }
            }

            // Every branch must fit the company's possibly changed IndustryCode, and the first
            // incompatible branch rejects the whole patch, named by its code.
            var branches = await db.Branches.AsNoTracking()
                .Where(b => b.CompanyId == company.Id)
                .ToListAsync(ct);
            foreach (var branch in branches)
            {
                var activity = ActivityTaxonomy.CanAssign(company.IndustryCode, branch.IndustryCode);
                if (!activity.IsSuccess)
                {
                    return Results.BadRequest(new { error = $"Branch {branch.Code} activity is not compatible with the company activity." });
                }
            }

            company.UpdatedAt = clock.UtcNow;
            await db.SaveChangesAsync(ct);
            return Results.Ok(company);
        }).WithOpenApi();

        group.MapPatch("/branches/{id:guid}", async Task<IResult> (
            Guid id,
            BranchPatchRequest request,
            LanreRenDbContext db,
            IClock clock,
            CancellationToken ct) =>
        {
            var branch = await db.Branches.FirstOrDefaultAsync(b => b.Id == id, ct);
            if (branch is null)
            {
                return Results.NotFound(new { error = "Unknown branch." });
            }

            // A CompanyId equal to the branch's current company is allowed through; only a
            // different company is refused, with 403 and the message from ValidateBranchCompany.
            if (request.CompanyId is { } requestedCompanyId && requestedCompanyId != branch.CompanyId)
            {
                var companyMismatch = OrganizationRules.ValidateBranchCompany(branch.CompanyId, requestedCompanyId);
                return Results.Json(new { error = companyMismatch.Error!.Value.Message }, statusCode: StatusCodes.Status403Forbidden);
            }

            Apply(branch, request);
            var normalized = OrganizationRules.NormalizeBranch(branch);
            if (!normalized.IsSuccess)
            {
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });
            }

            // FirstAsync throws instead of returning null if the branch's company row is missing.
            var company = await db.Companies.AsNoTracking().FirstAsync(c => c.Id == branch.CompanyId, ct);
            var activity = ActivityTaxonomy.CanAssign(company.IndustryCode, branch.IndustryCode);
            if (!activity.IsSuccess)
            {
                return Results.BadRequest(new { error = activity.Error!.Value.Message });
            }

            // This query is tracked and includes the branch itself; EF Core's identity resolution
            // returns the same tracked instance, which already carries the applied changes.
            var siblings = await db.Branches.Where(b => b.CompanyId == branch.CompanyId).ToListAsync(ct);
            // The code comparison is case-insensitive and done in memory, so "a01" conflicts with
            // an existing "A01".
            if (siblings.Any(b => b.Id != branch.Id && string.Equals(b.Code, branch.Code, StringComparison.OrdinalIgnoreCase)))
            {
                return Results.Conflict(new { error = "Branch code already exists in this company." });
            }

            if (branch.Status == "Inactive")
            {
                var activeOtherCount = siblings.Count(b => b.Id != branch.Id && b.Status == "Active");
                // Like the company rule, this gets the count of other active branches plus one.
                var canDeactivate = OrganizationRules.CanDeactivateBranch(activeOtherCount + 1, true);
                if (!canDeactivate.IsSuccess)
                {
                    return Results.Conflict(new { error = canDeactivate.Error!.Value.Message });
                }
            }

            // If the request asks for default or the branch is already default, it becomes the
            // only default, but only while Active. An inactive branch that was default ends with
            // every sibling's flag false.
            if (request.IsDefault == true || branch.IsDefault)
            {
                foreach (var sibling in siblings)
                {
                    sibling.IsDefault = sibling.Id == branch.Id && branch.Status == "Active";
                }
            }
            else
            {
                // When this branch is not default, the choice of default among siblings is left to
                // EnsureOneDefault.
                OrganizationRules.EnsureOneDefault(siblings);
            }

            branch.UpdatedAt = clock.UtcNow;
            await db.SaveChangesAsync(ct);
            return Results.Ok(branch);
        }).WithOpenApi();
    }

    /// <summary>
    /// A null field means "leave unchanged", so this patch cannot clear a value to null;
    /// FiscalYearStartMonth is copied only when it has a value.
    /// </summary>
    private static void Apply(Company company, CompanyPatchRequest request)
    {
        if (request.Code is not null) company.Code = request.Code;
        if (request.Name is not null) company.Name = request.Name;
        if (request.LocalName is not null) company.LocalName = request.LocalName;
        if (request.ShortName is not null) company.ShortName = request.ShortName;
        if (request.Status is not null) company.Status = request.Status;
        if (request.CountryCode is not null) company.CountryCode = request.CountryCode;
        if (request.IndustryCode is not null) company.IndustryCode = request.IndustryCode;
        if (request.CurrencyCode is not null) company.CurrencyCode = request.CurrencyCode;
        if (request.Locale is not null) company.Locale = request.Locale;
        if (request.TaxId is not null) company.TaxId = request.TaxId;
        if (request.Phone is not null) company.Phone = request.Phone;
        if (request.Email is not null) company.Email = request.Email;
        if (request.Website is not null) company.Website = request.Website;
        if (request.AddressLine is not null) company.AddressLine = request.AddressLine;
        if (request.City is not null) company.City = request.City;
        if (request.FiscalYearStartMonth is { } fiscalStart) company.FiscalYearStartMonth = fiscalStart;
        if (request.Notes is not null) company.Notes = request.Notes;
    }

    /// <summary>
    /// IsDefault follows the same rule: an explicit false clears the flag, while null keeps it.
    /// </summary>
    private static void Apply(Branch branch, BranchPatchRequest request)
    {
        if (request.Code is not null) branch.Code = request.Code;
        if (request.Name is not null) branch.Name = request.Name;
        if (request.LocalName is not null) branch.LocalName = request.LocalName;
        if (request.IndustryCode is not null) branch.IndustryCode = request.IndustryCode;
        if (request.Status is not null) branch.Status = request.Status;
        if (request.IsDefault is { } isDefault) branch.IsDefault = isDefault;
        if (request.Phone is not null) branch.Phone = request.Phone;
        if (request.AddressLine is not null) branch.AddressLine = request.AddressLine;
        if (request.City is not null) branch.City = request.City;
        if (request.Notes is not null) branch.Notes = request.Notes;
    }
}
