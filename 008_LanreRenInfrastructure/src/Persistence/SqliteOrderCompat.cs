/*
 * Extension methods that sort, and optionally page, a query. When the context's provider name
 * contains "Sqlite", every row is loaded and then sorted in memory with the compiled key selector.
 * Any other provider gets the sort, and the paging, translated into the database query.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>EF Sqlite cannot translate OrderBy/OrderByDescending with struct keys — sort in memory (list payloads only).</summary>
public static class SqliteOrderCompat
{
    /// <summary>
    /// The match ignores case, and a null provider name counts as not Sqlite.
    /// </summary>
    public static bool IsSqlite(DbContext db) =>
        db.Database.ProviderName?.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) ?? false;

    public static async Task<List<T>> OrderByDescAsync<T, TKey>(
        this IQueryable<T> query,
        DbContext db,
        Expression<Func<T, TKey>> keySelector,
        CancellationToken ct)
        where TKey : struct, IComparable<TKey>
    {
        if (IsSqlite(db))
        {
            // On Sqlite the whole result is loaded before sorting, so memory use grows with the
            // row count rather than with the page.
            var key = keySelector.Compile();
            var list = await query.ToListAsync(ct);
            return list.OrderByDescending(key).ToList();
        }
        return await query.OrderByDescending(keySelector).ToListAsync(ct);
    }

    public static async Task<List<T>> OrderByAsync<T, TKey>(
        this IQueryable<T> query,
        DbContext db,
        Expression<Func<T, TKey>> keySelector,
        CancellationToken ct)
        where TKey : struct, IComparable<TKey>
    {
        if (IsSqlite(db))
        {
            var key = keySelector.Compile();
            var list = await query.ToListAsync(ct);
            return list.OrderBy(key).ToList();
        }
        return await query.OrderBy(keySelector).ToListAsync(ct);
    }

    public static async Task<LanreRen.BuildingBlocks.PageResult<T>> ToPageOrderedDescAsync<T, TKey>(
        this IQueryable<T> query,
        DbContext db,
        Expression<Func<T, TKey>> keySelector,
        int? page,
        int? pageSize,
        CancellationToken ct)
        where TKey : struct, IComparable<TKey>
    {
        // The page number and size are taken from the parsed request, and the returned result
        // reports those values rather than the raw arguments.
        var request = LanreRen.BuildingBlocks.PageRequest.Parse(page, pageSize);
        if (IsSqlite(db))
        {
            var key = keySelector.Compile();
            // On Sqlite the total is the count of the loaded list, and the page is cut from the
            // fully sorted list using the request's Skip and PageSize.
            var ordered = (await query.ToListAsync(ct)).OrderByDescending(key).ToList();
            var items = ordered.Skip(request.Skip).Take(request.PageSize).ToList();
            return new LanreRen.BuildingBlocks.PageResult<T>(items, ordered.Count, request.Page, request.PageSize);
        }

        // On other providers the count runs as its own query before the ordered, paged fetch, so
        // this takes two round trips.
        var total = await query.CountAsync(ct);
        var dbSetItems = await query.OrderByDescending(keySelector)
            .Skip(request.Skip)
            .Take(request.PageSize)
            .ToListAsync(ct);
        return new LanreRen.BuildingBlocks.PageResult<T>(dbSetItems, total, request.Page, request.PageSize);
    }

}
