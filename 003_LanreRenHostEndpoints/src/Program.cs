/*
 * Configures and starts the web host. It registers the database, a per-request TenantContext, the
 * clock, the permission evaluator, the package catalog, the machine licence store, disk
 * attachments and JWT bearer authentication, all from configuration. Before it serves anything,
 * one startup scope brings the schema up to date and seeds the database with tenant query filters
 * bypassed. Requests then pass through authentication, TenantContextMiddleware and authorization,
 * in that order, before they reach the mapped endpoint groups.
 */
using System.Text;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Licensing;
using LanreRen.Core.Packages;
using LanreRen.Core.Security;
using LanreRen.Host.Endpoints;
using LanreRen.Host.Middleware;
using LanreRen.Infrastructure.Files;
using LanreRen.Infrastructure.Persistence;
using LanreRen.Infrastructure.Seed;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var contentRoot = builder.Environment.ContentRootPath;
// A relative Data:Root (default "data") is resolved against the content root, and a rooted one is
// kept as is. The directory is created here because the attachment store below lives under it.
var dataRoot = Path.GetFullPath(config["Data:Root"] ?? "data", contentRoot);
Directory.CreateDirectory(dataRoot);

builder.Services.AddLanreRenDatabase(config.GetConnectionString("Default")!, config["Database:Provider"]!);
// Scoped, so each request and the startup scope below each get their own instance.
builder.Services.AddScoped<TenantContext>();
builder.Services.AddSingleton<IClock, SystemClock>();
builder.Services.AddSingleton<PermissionEvaluator>();
builder.Services.AddSingleton<IPackageCatalog>(new DirectoryPackageCatalog(Path.GetFullPath(config["Packages:Root"] ?? "packages", contentRoot)));
// The factory defers LicenseStore.Machine() until first resolution, unlike the catalog and
// attachment store, which are built now.
builder.Services.AddSingleton(_ => LicenseStore.Machine());
builder.Services.AddSingleton(new DiskAttachmentStore(Path.Combine(dataRoot, "attachments")));
// The signing key is the UTF-8 bytes of the Jwt:SigningKey string.
builder.Services
    .AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options => options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = config["Jwt:Issuer"],
        ValidAudience = config["Jwt:Audience"],
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:SigningKey"]!)),
    });
builder.Services.AddAuthorization();

var app = builder.Build();

// Start-up database work: the schema first, then the seeding (the demo tenant in Development).
using (var scope = app.Services.CreateScope())
{
    // No request supplies a tenant here, so the scope's own TenantContext is told to read across
    // tenants before the schema and seed work runs.
    scope.ServiceProvider.GetRequiredService<TenantContext>().BypassQueryFilters = true;
    var db = scope.ServiceProvider.GetRequiredService<LanreRenDbContext>();
    await SchemaBootstrapper.EnsureCurrentSchemaAsync(db);
    // Development always seeds Demo mode and ignores configuration; other environments take the
    // seed mode from configuration.
    var seed = app.Environment.IsDevelopment() ? new SeedOptions { Mode = SeedMode.Demo } : SeedOptions.FromConfiguration(config);
    await DatabaseSeeder.SeedAsync(db, seed);
}

// Authentication must come first so the tenant middleware and authorization see the authenticated
// user.
app.UseAuthentication();
app.UseMiddleware<TenantContextMiddleware>();
app.UseAuthorization();

app.MapAdmin();
app.MapAttachments();
app.MapBankRec();
app.MapCatalog();
app.MapI18n();
app.MapLicense();
app.MapNavigation();
app.MapOrg();
app.MapReports();
app.MapStock();
app.MapOperatingEndpoints();

app.Run();

public partial class Program;
