/*
 * Gives every DateTimeOffset and nullable DateTimeOffset property in the model a converter that
 * stores a long of UTC ticks, so the Sqlite provider works with plain integers.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>EF Sqlite provider cannot OrderBy DateTimeOffset / DateTimeOffset?.</summary>
public static class SqliteModelCompat
{
    /// <summary>
    /// Only entity types and properties already in the model when this runs get a converter, so it
    /// has to be called after they are all configured.
    /// </summary>
    public static void ApplyDateTimeOffsetAsTicks(ModelBuilder modelBuilder)
    {
        // The offset is dropped: 10:00 +02:00 is stored as the ticks of 08:00 UTC and reads back
        // as 08:00 +00:00.
        var converter = new ValueConverter<DateTimeOffset, long>(
            v => v.UtcTicks,
            v => new DateTimeOffset(v, TimeSpan.Zero));
        // Null maps to null in both directions.
        var nullableConverter = new ValueConverter<DateTimeOffset?, long?>(
            v => v == null ? null : v.Value.UtcTicks,
            v => v == null ? null : new DateTimeOffset(v.Value, TimeSpan.Zero));

        foreach (var entity in modelBuilder.Model.GetEntityTypes())
            foreach (var property in entity.GetProperties())
                if (property.ClrType == typeof(DateTimeOffset))
                    property.SetValueConverter(converter);
                else if (property.ClrType == typeof(DateTimeOffset?))
                    property.SetValueConverter(nullableConverter);
    }
}
