/*
 * Stores TimeOnly in an 8-character TEXT column on a Sqlite-based provider, converting to and from
 * invariant-culture HH:mm:ss strings through one shared mapping instance.
 */
using System.Data;
using System.Globalization;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Persist TimeOnly as TEXT (HH:mm:ss) on the Sqlite-based provider.
/// </summary>
internal sealed class SqlAnywhereTimeOnlyMapping : SqliteStringTypeMapping
{
    /// <summary>
    /// Seconds are the finest unit kept: 09:05:30.750 is stored as "09:05:30" and reads back
    /// without its milliseconds.
    /// </summary>
    private static readonly ValueConverter<TimeOnly, string> Converter =
        new(v => v.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
            v => TimeOnly.Parse(v, CultureInfo.InvariantCulture));

    /// <summary>
    /// The single shared instance; the parameterless constructor is private, so this is the only
    /// default-built mapping.
    /// </summary>
    public static readonly SqlAnywhereTimeOnlyMapping Instance = new();

    private SqlAnywhereTimeOnlyMapping()
        : base(new RelationalTypeMappingParameters(
            new CoreTypeMappingParameters(
                typeof(TimeOnly),
                Converter),
            storeType: "TEXT",
            storeTypePostfix: StoreTypePostfix.None,
            dbType: global::System.Data.DbType.String,
            unicode: false,
            size: 8,
            fixedLength: false))
    {
    }

    private SqlAnywhereTimeOnlyMapping(RelationalTypeMappingParameters parameters)
        : base(parameters)
    {
    }

    /// <summary>
    /// When EF Core asks for a copy with changed parameters, Clone builds it through the parameter
    /// constructor, so the copy is still this type.
    /// </summary>
    protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
        => new SqlAnywhereTimeOnlyMapping(parameters);
}
