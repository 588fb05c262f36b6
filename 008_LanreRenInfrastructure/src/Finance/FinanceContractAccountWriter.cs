/*
 * Recomputes a contract's account state from its full event history and stores it as a single
 * snapshot row per contract. The row is inserted on the first run and overwritten on later runs.
 * The contract and its events are read without tracking, while the snapshot lookup is tracked, so
 * the one SaveChangesAsync at the end writes either the new row or the edited one.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

/// <summary>Persists the versioned account snapshot derived from contract events.</summary>
public static class FinanceContractAccountWriter
{
    public static async Task UpsertSnapshotAsync(
        LanreRenDbContext db,
        Guid contractId,
        IClock clock,
        CancellationToken ct = default)
    {
        var contract = await db.FinContracts.AsNoTracking().FirstOrDefaultAsync(c => c.Id == contractId, ct);
        if (contract is null)
        {
            // An unknown contract id is a silent no-op, so no events are read and nothing is
            // saved.
            return;
        }

        // Events are sorted by OccurredAt, so the projection receives them in the order they
        // happened.
        var events = await db.FinContractEvents.AsNoTracking()
            .Where(e => e.ContractId == contractId)
            .OrderBy(e => e.OccurredAt)
            .ToListAsync(ct);

        var state = FinanceContractAccountProjection.Build(contract, events);
        // Unlike the reads above, this lookup is tracked, so the property assignments in the else
        // branch are persisted by the save.
        var snapshot = await db.FinContractAccountSnapshots.FirstOrDefaultAsync(s => s.ContractId == contractId, ct);
        if (snapshot is null)
        {
            db.FinContractAccountSnapshots.Add(new FinContractAccountSnapshot
            {
                Id = Guid.NewGuid(),
                ContractId = contractId,
                Version = state.Version,
                Status = state.Status,
                OutstandingPrincipal = state.OutstandingPrincipal,
                LastEventType = state.LastEventType,
                LastEventAt = state.LastEventAt,
                UpdatedAt = clock.UtcNow,
            });
        }
        else
        {
            snapshot.Version = state.Version;
            snapshot.Status = state.Status;
            snapshot.OutstandingPrincipal = state.OutstandingPrincipal;
            snapshot.LastEventType = state.LastEventType;
            snapshot.LastEventAt = state.LastEventAt;
            snapshot.UpdatedAt = clock.UtcNow;
        }

        await db.SaveChangesAsync(ct);
    }
}
