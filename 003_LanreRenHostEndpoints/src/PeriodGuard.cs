using LanreRen.BuildingBlocks;
using LanreRen.Core.Masters;
using LanreRen.Infrastructure.Persistence;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>
/// Period Close enforcement at the handler boundary: reads the company's closings, then consults
/// <see cref="FiscalPeriodRules.EnsureOpen"/>. A closed period answers 409; an open one yields
/// <c>null</c> so the handler goes on.
/// </summary>
/// <remarks>
/// <c>when</c> is the moment the document is <em>recorded</em>; the caller supplies it.
/// </remarks>
public static class PeriodGuard
{
    public static async Task<IResult?> RejectIfClosedAsync(
        LanreRenDbContext db,
        Guid companyId,
        DateTimeOffset when,
        CancellationToken ct,
        Guid? branchId = null)
    {
        // Scoped when the caller acts in one branch; unscoped when it acts across the Company.
        // Folding the two onto Guid.Empty would collapse company-wide and branch-local closings
        // into one bucket and reject posts that are in fact open.
        var query = db.FiscalPeriods.AsNoTracking()
            .Where(p => p.CompanyId == companyId);
        // With no branch, every period of the Company is read, branch-local ones included.
        if (branchId.HasValue)
        {
            // The value is copied into a local so the expression tree captures a plain Guid rather
            // than the nullable.
            var bid = branchId.GetValueOrDefault();
            query = query.Where(p => p.BranchId == bid || p.BranchId == null);
        }

        // AsNoTracking suits this read-only check, since the periods are only inspected.
        var periods = await query.ToListAsync(ct);

        var open = FiscalPeriodRules.EnsureOpen(periods, when);
        // A null result tells the handler to continue; any failure from EnsureOpen becomes a 409
        // carrying its message.
        return open.IsSuccess ? null : Results.Conflict(new { error = open.Error!.Value.Message });
    }
}
