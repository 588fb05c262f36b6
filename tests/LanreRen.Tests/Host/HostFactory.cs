using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Licensing;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using LanreRen.Stubs.SignIn;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LanreRen.Tests.Host;

/// <summary>
/// The real host in the Development environment (schema + Demo seeding at start) on a temp SQLite
/// file, with attachments and the licence file in the same temp folder. One per test collection.
/// </summary>
public sealed class HostFactory : WebApplicationFactory<Program>
{
    private readonly string _folder = Directory.CreateTempSubdirectory("lanreren-host-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder
        .UseEnvironment("Development")
        .UseContentRoot(Path.Combine(RepoRoot(), "003_LanreRenHostEndpoints", "src"))
        .UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(_folder, "lanreren.db")}")
        .UseSetting("Data:Root", _folder)
        .ConfigureTestServices(services =>
            services.AddSingleton(new LicenseStore(Path.Combine(_folder, "license.json"))));

    /// <summary>A client carrying a token made by the sign-in stand-in.</summary>
    public HttpClient As(Guid userId, string email, Guid? companyId = null)
    {
        var client = CreateClient();
        var jwt = Services.GetRequiredService<IConfiguration>().GetSection("Jwt");
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
            BearerToken.Create(jwt, userId, DatabaseSeeder.DemoTenantId, companyId ?? DatabaseSeeder.DemoCompanyId, email));
        return client;
    }

    /// <summary>The demo admin (admin@demo.local) in the demo company, or in another one.</summary>
    public HttpClient Admin(Guid? companyId = null) => As(DatabaseSeeder.DemoUserId, "admin@demo.local", companyId);

    /// <summary>Runs work on the host's database with query filters off, then saves.</summary>
    public async Task<T> Db<T>(Func<LanreRenDbContext, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantContext>().BypassQueryFilters = true;
        var db = scope.ServiceProvider.GetRequiredService<LanreRenDbContext>();
        var result = await work(db);
        await db.SaveChangesAsync();
        return result;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }

    private static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "LanreRen.sln"))) dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("LanreRen.sln not found above the test output.");
    }
}

[CollectionDefinition("host")]
public sealed class HostCollection : ICollectionFixture<HostFactory>;

public static class HttpJson
{
    public static async Task<JsonElement> Json(this HttpResponseMessage response) =>
        await response.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>The status code, and the body as JSON (default when empty).</summary>
    public static async Task<(int Status, JsonElement Body)> Send(this Task<HttpResponseMessage> request)
    {
        using var response = await request;
        var text = await response.Content.ReadAsStringAsync();
        return ((int)response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }

    public static string Str(this JsonElement e, string name) => e.GetProperty(name).ToString();
}
