/*
 * Stores one API idempotency key per company so that a repeated request can be detected. The
 * method returns true when the request should proceed and false when the trimmed key is already
 * stored for that company.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

public sealed class FinanceIdempotencyService
{
    public async Task<bool> TryRegisterAsync(
        LanreRenDbContext db,
        Guid companyId,
        string? idempotencyKey,
        string route,
        IClock clock,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(idempotencyKey))
        {
            // Without a key there is no deduplication: the request proceeds and nothing is
            // written.
            return true;
        }

        var key = idempotencyKey.Trim();
        // Route is stored but is not part of the match, so the same key on another route still
        // counts as a duplicate.
        if (await db.FinApiIdempotencyRecords.AsNoTracking()
            .AnyAsync(x => x.CompanyId == companyId && x.Key == key, ct))
        {
            return false;
        }

        db.FinApiIdempotencyRecords.Add(new FinApiIdempotencyRecord
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Key = key,
            Route = route,
            CreatedAt = clock.UtcNow,
        });
        await db.SaveChangesAsync(ct);
        return true;
    }
}
