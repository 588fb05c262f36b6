/*
 * Creates or refreshes a fixed set of demo login accounts, each bound to one role, inside the
 * single demo tenant and company. It then binds the demo doctor account to a seeded health
 * practitioner. EnsureAsync is the entry point: it runs every definition through EnsureUserAsync,
 * saves, and only then calls LinkDemoDoctorAsync. That method reads the doctor from the database,
 * so it can only see a newly created account after that save. Calls for any other tenant or
 * company return early without touching the database, and the password is resolved from the
 * environment only when an account has to be created.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Health;
using LanreRen.Core.Identity;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Shared operational accounts inside a provisioned demo company (sales, purchasing, warehouse, finance, health).
/// Requires the demo roles to exist — run after demo tenant + company exist.
/// </summary>
public static class ActivityDemoUsersPack
{
    /// <summary>
    /// Demo portal password. Release environments MUST configure <c>TELRINIA_DEMO_PASSWORD</c>;
    /// Development/Testing keep the well-known default so local demos and integration tests stay zero-config.
    /// </summary>
    public static string DefaultPassword => DemoPassword;

    /// <summary>
    /// Read again on every access, so changed environment variables are picked up without a
    /// restart. Resolution order is the explicit variable, then the fixed default in Development or
    /// Testing, otherwise an exception. With neither environment variable set, the environment is
    /// null, matches neither name, and the getter throws.
    /// </summary>
    private static string DemoPassword
    {
        get
        {
            var configured = Environment.GetEnvironmentVariable("TELRINIA_DEMO_PASSWORD");
            if (!string.IsNullOrWhiteSpace(configured))
            {
                return configured;
            }

            // ASPNETCORE_ENVIRONMENT wins when both are set; DOTNET_ENVIRONMENT is consulted only
            // when the first is null.
            var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                              ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");
            if (string.Equals(environment, "Development", StringComparison.OrdinalIgnoreCase)
                || string.Equals(environment, "Testing", StringComparison.OrdinalIgnoreCase))
            {
                return "ChangeMe!123";
            }

            throw new InvalidOperationException(
                "TELRINIA_DEMO_PASSWORD must be configured before seeding demo users outside Development/Testing.");
        }
    }

    /// <summary>
    /// Fixed Ids let a rerun find an existing account by Id even when its email no longer matches.
    /// Several entries may share a role code, as the accountant and HR entries do.
    /// </summary>
    private static readonly DemoUserDefinition[] Users =
    [
        new(Guid.Parse("55555555-5555-5555-5555-555555555501"), "auditor@demo.telrinia.local", "Demo Auditor", "auditor"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555502"), "sales@demo.telrinia.local", "Demo Sales Clerk", "sales.clerk"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555503"), "salesmgr@demo.telrinia.local", "Demo Sales Manager", "sales.manager"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555511"), "manager@demo.telrinia.local", "Demo Activity Manager", "activity.manager"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555504"), "buyer@demo.telrinia.local", "Demo Buyer", "purchasing.clerk"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555505"), "purchmgr@demo.telrinia.local", "Demo Purchasing Manager", "purchasing.manager"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555506"), "warehouse@demo.telrinia.local", "Demo Warehouse Clerk", "warehouse.clerk"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555507"), "accountant@demo.telrinia.local", "Demo Accountant", "finance.accountant"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555508"), "controller@demo.telrinia.local", "Demo Controller", "finance.controller"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555509"), "hr@demo.telrinia.local", "Demo HR", "finance.accountant"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555510"), "coarollback@demo.telrinia.local", "Demo COA Approver", "finance.coa.rollback"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555521"), "doctor@demo.telrinia.local", "Demo Doctor", "health.doctor"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555522"), "nurse@demo.telrinia.local", "Demo Nurse", "health.nurse"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555523"), "health-reception@demo.telrinia.local", "Demo Health Reception", "health.reception"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555524"), "laboratory@demo.telrinia.local", "Demo Laboratory", "health.laboratory"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555525"), "pharmacy@demo.telrinia.local", "Demo Pharmacy", "health.pharmacy"),
        new(Guid.Parse("55555555-5555-5555-5555-555555555526"), "health-manager@demo.telrinia.local", "Demo Health Manager", "health.manager")
    ];

    /// <summary>
    /// Returns an anonymous summary object. createdOrLinked counts definitions whose role existed,
    /// whether the account was new, reused or already linked, so on a rerun it equals the number of
    /// roles found, not the number of new accounts.
    /// </summary>
    public static async Task<object> EnsureAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        // Both ids must equal the demo constants; any other company gets a skip marker and nothing
        // is queried or written.
        if (request.TenantId != DatabaseSeeder.DemoTenantId || request.CompanyId != DatabaseSeeder.DemoCompanyId)
        {
            return new { skipped = true, reason = "not_demo_company" };
        }

        var createdOrLinked = 0;
        foreach (var def in Users)
        {
            if (await EnsureUserAsync(db, request, def, now, ct))
            {
                createdOrLinked++;
            }
        }

        // This save must come before the doctor link. LinkDemoDoctorAsync reads Users with
        // AsNoTracking from the database, so an account that is only added to the context would
        // not be found, and the link would be skipped without error.
        await db.SaveChangesAsync(ct);
        await LinkDemoDoctorAsync(db, request, now, ct);

        // Users and role links are saved above; this save writes the practitioner changes.
        await db.SaveChangesAsync(ct);
        return new
        {
            tenantId = request.TenantId,
            companyId = request.CompanyId,
            usersEnsured = Users.Length + 1,
            usersCreatedOrLinked = createdOrLinked
        };
    }

    /// <summary>
    /// Makes the demo doctor account the user of the practitioner coded HL-ST-DR-01 in the same
    /// company. It only edits tracked entities and does not save; the caller's next
    /// SaveChangesAsync persists them. If either the account or the practitioner is missing,
    /// nothing changes.
    /// </summary>
    private static async Task LinkDemoDoctorAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var user = await db.Users.AsNoTracking()
            .FirstOrDefaultAsync(u => u.TenantId == request.TenantId && u.Email == "doctor@demo.telrinia.local", ct);
        var practitioner = await db.HealthPractitioners
            .FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.Code == "HL-ST-DR-01", ct);
        if (user is null || practitioner is null)
        {
            return;
        }

        // Detaches the account from another practitioner in the company so it ends up on the
        // target one. FirstOrDefault means at most one such row is cleared per run.
        var linkedElsewhere = await db.HealthPractitioners
            .FirstOrDefaultAsync(p => p.CompanyId == request.CompanyId && p.UserId == user.Id && p.Id != practitioner.Id, ct);
        if (linkedElsewhere is not null)
        {
            linkedElsewhere.UserId = null;
            linkedElsewhere.UpdatedAt = now;
        }

        practitioner.UserId = user.Id;
        practitioner.UpdatedAt = now;
    }

    /// <summary>
    /// Returns false only when the definition's role is missing in the tenant; in that case no
    /// account is created or touched. Otherwise the account is created or refreshed and its role
    /// link is added if absent, all pending until the caller saves.
    /// </summary>
    private static async Task<bool> EnsureUserAsync(
        LanreRenDbContext db,
        CompanyProvisionRequest request,
        DemoUserDefinition definition,
        DateTimeOffset now,
        CancellationToken ct)
    {
        var role = await db.Roles.FirstOrDefaultAsync(r => r.TenantId == request.TenantId && r.Code == definition.RoleCode, ct);
        if (role is null)
        {
            return false;
        }

        // Looks up by email within the tenant first, then by the fixed Id in any tenant. An
        // account whose email changed is therefore reused instead of a second row with the same Id
        // being added.
        var user = await db.Users.FirstOrDefaultAsync(u => u.TenantId == request.TenantId && u.Email == definition.Email, ct)
                   ?? await db.Users.FirstOrDefaultAsync(u => u.Id == definition.Id, ct);
        if (user is null)
        {
            // Only new accounts get a password hash, so DemoPassword, and any exception it throws,
            // is read only on this path; existing accounts keep their current password.
            user = new UserAccount
            {
                Id = definition.Id,
                TenantId = request.TenantId,
                Email = definition.Email,
                DisplayName = definition.DisplayName,
                PasswordHash = PasswordHasher.Hash(DemoPassword),
                IsActive = true,
                CreatedAt = now
            };
            db.Users.Add(user);
        }
        else
        {
            // On each run, existing accounts are reactivated and their display name is reset to
            // the definition; email, tenant and password stay as they are.
            user.DisplayName = definition.DisplayName;
            user.IsActive = true;
        }

        // The link check queries the database, so it sees only saved links. A new link is scoped
        // to the request's tenant, company and branch.
        var hasRole = await db.UserRoles.AnyAsync(ur => ur.UserId == user.Id && ur.RoleId == role.Id, ct);
        if (!hasRole)
        {
            db.UserRoles.Add(new UserRole
            {
                UserId = user.Id,
                RoleId = role.Id,
                TenantId = request.TenantId,
                CompanyId = request.CompanyId,
                BranchId = request.BranchId
            });
        }

        return true;
    }

    private sealed record DemoUserDefinition(Guid Id, string Email, string DisplayName, string RoleCode);
}
