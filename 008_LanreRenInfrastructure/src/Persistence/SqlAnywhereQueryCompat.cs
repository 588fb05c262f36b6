using System.Linq.Expressions;
using LanreRen.Core.Identity;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Query shapes that run on every provider, SQL Anywhere included. A captured id list in
/// Contains is sent by the SQLite provider as one JSON parameter read with json_each, which SQL
/// Anywhere lacks; the ids are therefore put into the query as constants, giving a plain IN list.
/// </summary>
public static class SqlAnywhereQueryCompat
{
    /// <summary>The roles the user holds, through the user-role table.</summary>
    public static async Task<List<Role>> RolesForUserAsync(LanreRenDbContext db, Guid userId, CancellationToken ct = default)
    {
        var roleIds = await db.UserRoles.AsNoTracking()
            .Where(m => m.UserId == userId)
            .Select(m => m.RoleId)
            .ToListAsync(ct);
        return await FilterByGuidsAsync(db.Roles.AsNoTracking(), roleIds, r => r.Id, ct);
    }

    /// <summary>Rows whose key is one of the ids; no ids gives no rows, without a query.</summary>
    public static async Task<List<T>> FilterByGuidsAsync<T>(
        IQueryable<T> query,
        IEnumerable<Guid> ids,
        Expression<Func<T, Guid>> key,
        CancellationToken ct = default)
    {
        var distinct = ids.Distinct().ToList();
        if (distinct.Count == 0)
            return new List<T>();

        // ids.Contains(key(x)) with the list as a constant, not as a captured variable.
        var contains = Expression.Call(
            typeof(Enumerable),
            nameof(Enumerable.Contains),
            new[] { typeof(Guid) },
            Expression.Constant(distinct.ToArray()),
            key.Body);
        var predicate = Expression.Lambda<Func<T, bool>>(contains, key.Parameters);
        return await query.Where(predicate).ToListAsync(ct);
    }
}
