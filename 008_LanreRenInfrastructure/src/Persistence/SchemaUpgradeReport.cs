/*
 * Declares immutable records describing a schema upgrade: pending tables and columns with their
 * SQL, names already added, and the last recorded run.
 */
using System.Collections.Generic;
using LanreRen.Core.Data;

namespace LanreRen.Infrastructure.Persistence
{
    public sealed record PendingTable(string Name, string CreateSql);

    public sealed record PendingColumn(string Table, string Column, string Definition);

    /// <summary>
    /// Record equality compares each list by reference, not by its contents, so two reports with
    /// equal items in separate lists are not equal.
    /// </summary>
    public sealed record SchemaUpgradeReport(
        string ProgramSchema,
        string Provider,
        IReadOnlyList<PendingTable> PendingTables,
        IReadOnlyList<PendingColumn> PendingColumns,
        IReadOnlyList<string> AddedTables,
        IReadOnlyList<string> AddedColumns,
        SchemaUpgradeRun? LastRun,
        int PendingCount,
        bool DataPreserved
    );
}
