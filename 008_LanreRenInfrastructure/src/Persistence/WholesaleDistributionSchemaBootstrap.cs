/*
 * Runs the schema upgrader repeatedly, only when the SqlAnywhere session is enabled. It stops once
 * a pass adds no tables and no columns, or after four passes.
 */
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>Suppliers / POs / shipping tables for wholesale catalog & distribution flows.</summary>
public static class WholesaleDistributionSchemaBootstrap
{
    public static async Task EnsureAsync(LanreRenDbContext db, CancellationToken cancellationToken = default)
    {
        if (!SqlAnywhereSession.Enabled) return;

        // The cap ends the loop even if every pass keeps adding something, and nothing is reported
        // back to the caller.
        const int maxPasses = 4;
        for (var pass = 0; pass < maxPasses; pass++)
        {
            var report = await SchemaUpgrader.ApplyAsync(db, cancellationToken);
            if (report.AddedTables.Count == 0 && report.AddedColumns.Count == 0)
                break;
        }
    }
}
