using LanreRen.BuildingBlocks;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

/// <summary>
/// Runs a filtered query and returns one page of it plus the total count.
/// </summary>
/// <remarks>
/// The count and the page must both keep the query's filters, or the client's "X of N" is wrong
/// and paging walks off the end of the filtered set. Applying skip/take on top of the query the
/// endpoint already built is what keeps the two in agreement - this extension only adds paging,
/// it does not re-filter.
/// <para>
/// <see cref="PageRequest.Parse"/> carries the bounds here, so every listing that uses this gets
/// them from one place rather than restating <c>Math.Clamp</c> in each endpoint.
/// </para>
/// </remarks>
public static class PagedQuery
{
    /// <summary>
    /// Extends an IQueryable the endpoint has already filtered and ordered, so the count and the
    /// page come from the same filters and "X of N" stays consistent.
    /// </summary>
    public static async Task<PageResult<T>> ToPageAsync<T>(
        this IQueryable<T> query, int? page, int? pageSize, CancellationToken cancellationToken)
    {
        var request = PageRequest.Parse(page, pageSize);

        // The total is counted before paging, so it covers the whole filtered set rather than this
        // page alone; these are two separate database round trips.
        var total = await query.CountAsync(cancellationToken);
        // The query's own ordering sets which rows each page holds.
        var items = await query.Skip(request.Skip).Take(request.PageSize).ToListAsync(cancellationToken);

        return new PageResult<T>(items, total, request.Page, request.PageSize);
    }
}
