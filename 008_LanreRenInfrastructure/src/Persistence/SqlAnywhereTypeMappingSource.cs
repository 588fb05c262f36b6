using System.Data;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Type mappings for SQL Anywhere behind the SQLite provider. Store types follow the "sa" dialect
/// of SchemaUpgrader (VARCHAR(n)/LONG VARCHAR, VARCHAR(36) ids, BIGINT, DECIMAL(18,6), DOUBLE,
/// TIMESTAMP, LONG BINARY), so EnsureCreated and the upgrader agree. Values ODBC cannot bind
/// (Guid as TEXT, DateTimeOffset, DateOnly, TimeOnly) are converted to types it can.
/// </summary>
public sealed class SqlAnywhereTypeMappingSource : SqliteTypeMappingSource
{
    // Ids are kept as upper-case text, the way the SQLite provider stores them.
    private static readonly ValueConverter<Guid, string> GuidToText =
        new(v => v.ToString("D").ToUpperInvariant(), v => Guid.Parse(v));

    // The offset is dropped: values are stored as UTC and read back at offset zero, as
    // SqliteModelCompat does for SQLite.
    private static readonly ValueConverter<DateTimeOffset, DateTime> DateTimeOffsetToUtc =
        new(v => v.UtcDateTime, v => new DateTimeOffset(DateTime.SpecifyKind(v, DateTimeKind.Utc)));

    private static readonly ValueConverter<DateOnly, DateTime> DateOnlyToDateTime =
        new(v => v.ToDateTime(TimeOnly.MinValue), v => DateOnly.FromDateTime(v));

    public SqlAnywhereTypeMappingSource(
        TypeMappingSourceDependencies dependencies,
        RelationalTypeMappingSourceDependencies relationalDependencies)
        : base(dependencies, relationalDependencies)
    {
    }

    protected override RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
    {
        var clrType = mappingInfo.ClrType;
        // A column type declared in the model is kept as written.
        var declared = mappingInfo.StoreTypeName;
        if (clrType == typeof(TimeOnly))
            return SqlAnywhereTimeOnlyMapping.Instance;
        if (clrType == typeof(Guid))
            return (RelationalTypeMapping)new SqliteStringTypeMapping(declared ?? "VARCHAR(36)", DbType.AnsiString, unicode: false, size: 36)
                .WithComposedConverter(GuidToText);
        if (clrType == typeof(DateTimeOffset))
            return (RelationalTypeMapping)new SqliteDateTimeTypeMapping(declared ?? "TIMESTAMP").WithComposedConverter(DateTimeOffsetToUtc);
        if (clrType == typeof(DateOnly))
            return (RelationalTypeMapping)new SqliteDateTimeTypeMapping(declared ?? "TIMESTAMP").WithComposedConverter(DateOnlyToDateTime);

        var mapping = base.FindMapping(mappingInfo);
        if (mapping is null || declared is not null)
            return mapping;

        var storeType = (mapping.Converter?.ProviderClrType ?? mapping.ClrType) switch
        {
            var t when t == typeof(string) => mappingInfo.Size is > 0 and <= 32767 ? $"VARCHAR({mappingInfo.Size})" : "LONG VARCHAR",
            var t when t == typeof(long) => "BIGINT",
            var t when t == typeof(decimal) => "DECIMAL(18,6)",
            var t when t == typeof(double) || t == typeof(float) => "DOUBLE",
            var t when t == typeof(DateTime) => "TIMESTAMP",
            var t when t == typeof(byte[]) => "LONG BINARY",
            _ => null
        };
        return storeType is null ? mapping : mapping.WithStoreTypeAndSize(storeType, mapping.Size);
    }
}
