using LanreRen.BuildingBlocks;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Tests.Infrastructure;

/// <summary>A SQLite file in its own temp folder, removed on dispose; contexts open it as InstallBootstrapper does.</summary>
public class TempSqliteDatabase : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "lanreren-tests-" + Guid.NewGuid().ToString("N"));

    public TempSqliteDatabase()
    {
        Directory.CreateDirectory(_folder);
        FilePath = Path.Combine(_folder, "erp.db");
    }

    public string FilePath { get; }
    public string Connection => $"Data Source={FilePath}";

    public LanreRenDbContext Open()
    {
        var builder = new DbContextOptionsBuilder<LanreRenDbContext>();
        DatabaseProvider.Use(builder, Connection, DatabaseProvider.Sqlite);
        return new LanreRenDbContext(builder.Options, new TenantContext { BypassQueryFilters = true });
    }

    /// <summary>A new temp database holding a copy of this one's file.</summary>
    public TempSqliteDatabase Copy()
    {
        SqliteConnection.ClearAllPools();
        var copy = new TempSqliteDatabase();
        File.Copy(FilePath, copy.FilePath);
        return copy;
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }
}

/// <summary>One schema built and Demo-seeded once per test class.</summary>
public sealed class DemoSeededDatabase : TempSqliteDatabase, IAsyncLifetime
{
    public async Task InitializeAsync()
    {
        await using var db = Open();
        await SchemaBootstrapper.EnsureCurrentSchemaAsync(db);
        await DatabaseSeeder.SeedAsync(db, new SeedOptions { Mode = SeedMode.Demo });
    }

    public Task DisposeAsync() => Task.CompletedTask;
}
