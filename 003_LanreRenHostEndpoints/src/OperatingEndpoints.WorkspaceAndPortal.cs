/*
 * Two read-only endpoint handlers. Workspace counts employees, assets, projects and accounts
 * within the caller's tenant scope and returns the four counts. PortalStatement uses the caller's
 * portal and party_id claims to list that party's invoices, newest first, along with totals.
 */
using System.Linq.Expressions;
using System.Net.Mail;
using System.Security.Cryptography;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Accounting;
using LanreRen.Core.Audit;
using LanreRen.Core.Commercial;
using LanreRen.Core.EInvoice;
using LanreRen.Core.Finance;
using LanreRen.Core.Hr;
using LanreRen.Core.Identity;
using LanreRen.Core.Integration;
using LanreRen.Core.Inventory;
using LanreRen.Core.Masters;
using LanreRen.Core.Quality;
using LanreRen.Core.Security;
using LanreRen.Core.Crm;
using LanreRen.Infrastructure;
using LanreRen.Infrastructure.EInvoice;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static partial class OperatingEndpoints
{
    private static async Task<IResult> Workspace(LanreRenDbContext db, TenantContext tenant, CancellationToken ct)
    {
        var employees = await DataScope.ApplyBooks(db.Employees, tenant, e => e.CompanyId, e => e.BranchId).CountAsync(ct);
        var assets = await DataScope.ApplyBooks(db.Assets, tenant, e => e.CompanyId, e => e.BranchId).CountAsync(ct);
        var projects = await DataScope.ApplyBooks(db.Projects, tenant, e => e.CompanyId, e => e.BranchId).CountAsync(ct);
        // Accounts are scoped by company only, then narrowed by branch here: when the tenant has
        // no BranchId, every branch of the company counts.
        var costCenters = await DataScope.ApplyCompany(db.Accounts, tenant, a => a.CompanyId)
            .CountAsync(a => tenant.BranchId == null || a.BranchId == tenant.BranchId, ct);
        return Results.Ok(new { Employees = employees, Assets = assets, Projects = projects, CostCenters = costCenters });
    }

    private static async Task<IResult> PortalStatement(HttpContext http, TenantContext tenant, LanreRenDbContext db, CancellationToken ct)
    {
        var portal = http.User.FindFirst("portal")?.Value;
        var partyIdText = http.User.FindFirst("party_id")?.Value;
        // A missing portal claim, a missing or non-GUID party_id, or no tenant each return 401
        // before any query runs.
        if (portal == null || !Guid.TryParse(partyIdText, out var partyId) || tenant.TenantId == null)
            return Results.Unauthorized();

        // Only the exact value "Supplier" selects purchase invoices; any other portal value, such
        // as "Customer", selects sales invoices.
        var direction = portal == "Supplier" ? "Purchase" : "Sales";
        var invoices = await db.Invoices.AsNoTracking()
            .Where(i => i.PartyId == partyId && i.Direction == direction)
            .OrderByDescending(i => i.InvoiceDate)
            .Select(i => new { i.Id, i.Number, i.State, i.Total, i.OutstandingAmount, i.Currency, i.InvoiceDate })
            .ToListAsync(ct);

        return Results.Ok(new
        {
            Portal = portal,
            PartyId = partyId,
            Currency = invoices.FirstOrDefault()?.Currency ?? "EGP",
            Count = invoices.Count,
            Outstanding = invoices.Sum(i => i.OutstandingAmount),
            Total = invoices.Sum(i => i.Total),
            Invoices = invoices
        });
    }
}
