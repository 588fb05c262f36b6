/*
 * Registers the `/v1` admin and settings routes on the web app, and every route requires an
 * authenticated caller. The routes read the security pack, preview and apply schema upgrades,
 * create users and manage their role memberships, and replace a role's permission grants and field
 * policies. They also read and write the shell layout and seed or purge company data. Most
 * handlers first await RequireAdmin, which yields null to proceed and otherwise a 401 or 403
 * result that the handler returns unchanged. Role checks run on codes produced by CodeOf and
 * compared against StandardRoleCatalog rather than on row ids.
 */
using System.Linq;
using System.Text.RegularExpressions;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Identity;
using LanreRen.Core.Security;
using LanreRen.Infrastructure.Operations;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class AdminEndpoints
{
    /// <summary>
    /// Accepts `#` followed by exactly three or six hex digits in either case. For example `#abc`
    /// and `#1E56A0` match, while `#1e56a`, which has five digits, and `1e56a0`, which has no hash,
    /// do not. Only the shell-settings PUT uses it, for both colour fields.
    /// </summary>
    private static readonly Regex Color = new("^#([0-9a-fA-F]{3}|[0-9a-fA-F]{6})$", RegexOptions.Compiled);

    /// <summary>
    /// Extension method to call once while the app is being built. Every route it adds hangs off
    /// the same group, so all of them share the `/v1` prefix and the authorization requirement.
    /// </summary>
    public static void MapAdmin(this WebApplication app)
    {
        // The group-level requirement only demands a signed-in caller. The admin checks made
        // inside individual handlers are in addition to it.
        var g = app.MapGroup("/v1").RequireAuthorization();

        // The security pack: templates, roles, users, memberships, grants and duty
        // conflicts in one read.
        g.MapGet("/admin/security-pack", async (
            LanreRenDbContext db, TenantContext tenant, PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            // A null result means the caller passed the admin check. Anything else is already a
            // finished 401 or 403 response.
            var denied = await RequireAdmin(db, tenant, evaluator, ct);
            if (denied is not null) return denied;

            // The next four reads each load a whole table into memory. All the later
            // cross-referencing between users, memberships, roles and grants is plain LINQ over
            // these lists, not further queries.
            var roles = await db.Roles.AsNoTracking().OrderBy(r => r.Name).ToListAsync(ct);
            var users = await db.Users.AsNoTracking().OrderBy(u => u.Email).ToListAsync(ct);
            var memberships = await db.UserRoles.AsNoTracking().ToListAsync(ct);
            var grants = await db.PermissionGrants.AsNoTracking().ToListAsync(ct);
            // Passing a null user id skips any personal override, so the pack reports the tenant
            // default row or the built-in defaults.
            var settings = await EffectiveSettingsAsync(db, null, ct);

            // The segregation-of-duties check is structural: each user's held roles are compared with
            // the mutual-conflict table.
            var conflicts = users.Select(user =>
                {
                    // Maps each of the user's memberships to a role code. A membership whose role
                    // is missing from the list gives CodeOf(null), which is an empty string, and
                    // the length filter drops it.
                    var held = memberships.Where(m => m.UserId == user.Id)
                        .Select(m => CodeOf(roles.FirstOrDefault(r => r.Id == m.RoleId)))
                        .Where(c => c.Length > 0).ToList();
                    // Each hit carries Left, Right and Reason, which are renamed to a, b and
                    // reason in the response.
                    var hits = StandardRoleCatalog.Conflicts(held);
                    return new { userId = user.Id, email = user.Email,
                        conflicts = hits.Select(h => new { a = h.Left, b = h.Right, reason = h.Reason }) };
                })
                .Where(row => row.conflicts.Any()).ToList();

            // The `conflicts` list keeps only users with at least one hit, so a tenant with no
            // clashes returns an empty array.
            return Results.Ok(new
            {
                roleTemplates = StandardRoleCatalog.All.Select(t => new
                {
                    code = t.Code, nameAr = t.NameAr, nameEn = t.NameEn, family = t.Family,
                    menus = t.Menus, grants = t.Grants, conflictsWith = t.ConflictsWith,
                    id = StandardRoleCatalog.IdFor(t.Code)
                }),
                roles = roles.Select(r =>
                {
                    // A role whose code matches no template falls back to its own Name for nameAr,
                    // a null family and a wildcard menu list of `*`.
                    var template = StandardRoleCatalog.Find(CodeOf(r));
                    return new
                    {
                        id = r.Id, code = r.Code, name = r.Name,
                        nameAr = template?.NameAr ?? r.Name,
                        family = template?.Family,
                        menus = template?.Menus ?? new[] { "*" },
                        grantCount = grants.Count(g => g.RoleId == r.Id)
                    };
                }),
                users = users.Select(u => new
                {
                    id = u.Id, email = u.Email, displayName = u.DisplayName,
                    isActive = u.IsActive, mfaEnabled = u.MfaEnabled,
                    roleIds = memberships.Where(m => m.UserId == u.Id).Select(m => m.RoleId),
                    roleCodes = memberships.Where(m => m.UserId == u.Id)
                        .Select(m => CodeOf(roles.FirstOrDefault(r => r.Id == m.RoleId)))
                        .Where(c => c.Length > 0)
                }),
                memberships = memberships.Select(m => new
                {
                    userId = m.UserId, roleId = m.RoleId, companyId = m.CompanyId, branchId = m.BranchId
                }),
                grants = grants.Select(g => new
                {
                    id = g.Id, roleId = g.RoleId, docType = g.DocType, action = g.Action, deny = g.Deny
                }),
                conflicts,
                menus = ShellNavigation.AllMenus,
                shell = Shape(settings)
            });
        }).WithOpenApi();

        // Preview what would mutate, then apply.
        g.MapGet("/admin/schema-upgrade", async (
            LanreRenDbContext db, TenantContext tenant, PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            // Same gate as the apply route below, so a non-admin cannot even see what would
            // change.
            var denied = await RequireAdmin(db, tenant, evaluator, ct);
            if (denied is not null) return denied;

            // The flag is set on the TenantContext before the upgrader runs, so it is already in
            // effect for every query the upgrader makes through this context.
            tenant.BypassQueryFilters = true;
            var report = await SchemaUpgrader.PreviewAsync(db, ct);
            // The preview and apply routes return the same shape, so a client can compare the
            // pending counts before and after.
            return Results.Ok(Shape(report));
        }).WithOpenApi();

        // Runs the upgrade itself rather than a preview, behind the same admin gate and flag as
        // the GET above.
        g.MapPost("/admin/schema-upgrade", async (
            LanreRenDbContext db, TenantContext tenant, PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var denied = await RequireAdmin(db, tenant, evaluator, ct);
            if (denied is not null) return denied;

            tenant.BypassQueryFilters = true;
            var report = await SchemaUpgrader.ApplyAsync(db, ct);
            return Results.Ok(Shape(report));
        }).WithOpenApi();

        // The admin console's way of adding someone.
        g.MapPost("/admin/users", async (
            CreateAdminUserRequest request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            // TenantId.Value is read when the new row is stamped below, so a missing tenant stops
            // here.
            if (tenant.TenantId is null) return Results.Unauthorized();
            if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrWhiteSpace(request.DisplayName)
                || string.IsNullOrWhiteSpace(request.Password))
                return Results.BadRequest(new { error = "Email, display name, and password are required." });

            var email = request.Email.Trim();
            var exists = await db.Users.AnyAsync(u => u.Email == email, ct);
            if (exists) return Results.Conflict(new { error = "User already exists." });

            // The plain password goes only into PasswordHasher.Hash. The account starts active,
            // with no roles until the roles route is called.
            var user = new UserAccount
            {
                Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value,
                Email = email, DisplayName = request.DisplayName.Trim(),
                PasswordHash = PasswordHasher.Hash(request.Password),
                IsActive = true, CreatedAt = DateTimeOffset.UtcNow
            };
            db.Users.Add(user);
            await db.SaveChangesAsync(ct);
            // 201 with a Location of the new id under `/v1/admin/users`. The response echoes no
            // password or hash.
            return Results.Created($"/v1/admin/users/{user.Id}",
                new { id = user.Id, email = user.Email, displayName = user.DisplayName, isActive = user.IsActive });
        }).WithOpenApi();

        // Adds one role to a user. A duplicate of an existing membership is accepted without
        // writing anything.
        g.MapPost("/admin/users/{id:guid}/roles", async (
            Guid id, AssignRoleRequest request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.TenantId is null) return Results.Unauthorized();

            // Both lookups happen before any branching. Either one missing gives the same 404, so
            // the caller is not told which id was unknown.
            var user = await db.Users.FirstOrDefaultAsync(u => u.Id == id, ct);
            var role = await db.Roles.FirstOrDefaultAsync(r => r.Id == request.RoleId, ct);
            if (user is null || role is null) return Results.NotFound(new { error = "Unknown user or role." });

            // Segregation of duties: if adding this role to the user's existing set would
            // hit a structural conflict, the request is refused rather than silently accepted. This is
            // a hard 409, not a warning.
            var existing = (await SqlAnywhereQueryCompat.RolesForUserAsync(db, id, ct))
                .Select(CodeOf)
                .Append(CodeOf(role)).Where(c => c.Length > 0).ToList();
            // The candidate list is every code the user already holds plus the new role's code. If
            // the user already holds this role, its code appears twice.
            var hits = StandardRoleCatalog.Conflicts(existing);
            // The first hit's reason becomes the top-level error, and every hit is listed under
            // `conflicts`.
            if (hits.Count > 0)
                return Results.Conflict(new
                {
                    code = "segregation-of-duties",
                    error = hits[0].Reason,
                    conflicts = hits.Select(h => new { a = h.Left, b = h.Right, reason = h.Reason })
                });

            // This check only runs after the conflict check passes. Re-assigning a role the user
            // already has returns 200 and adds no second row.
            var exists = await db.UserRoles.AnyAsync(
                m => m.UserId == id && m.RoleId == request.RoleId, ct);
            if (!exists)
            {
                // Company and branch default to the caller's own context when the request leaves
                // them out.
                db.UserRoles.Add(new UserRole
                {
                    UserId = id, RoleId = request.RoleId,
                    TenantId = tenant.TenantId.Value,
                    CompanyId = request.CompanyId ?? tenant.CompanyId,
                    BranchId = request.BranchId ?? tenant.BranchId
                });
                await db.SaveChangesAsync(ct);
            }
            return Results.Ok(new { ok = true });
        }).WithOpenApi();

        // Removes one membership. The last-administrator guard runs before the membership is even
        // looked up.
        g.MapDelete("/admin/users/{id:guid}/roles/{roleId:guid}", async (
            Guid id, Guid roleId, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;

            // Administrators last, as for roles: stripping the administrator role off the only user
            // that carries it would lock the tenant out of its own admin console for good.
            var target = await db.Roles.AsNoTracking().FirstOrDefaultAsync(r => r.Id == roleId, ct);
            // The target role's code is wrapped in a one-element list because IsAdministrator
            // takes a set of codes. An unknown roleId skips the guard and falls through to the 404
            // below.
            if (target is not null && StandardRoleCatalog.IsAdministrator(new[] { CodeOf(target) }))
            {
                // Administrator role rows are found by Code `administrator` or Name
                // `Administrator`.
                var adminIds = await db.Roles.AsNoTracking()
                    .Where(r => r.Code == "administrator" || r.Name == "Administrator")
                    .Select(r => r.Id).ToListAsync(ct);
                // Counts memberships held by users other than this one in any of those roles. If
                // users A and B are both administrators, removing A's role counts 1 and is
                // allowed; if only A is, it counts 0 and the request is refused.
                var otherAdmins = await db.UserRoles.AsNoTracking()
                    .CountAsync(m => adminIds.Contains(m.RoleId) && m.UserId != id, ct);
                if (otherAdmins == 0)
                    return Results.Conflict(new
                    {
                        code = "last-administrator",
                        error = "لا يمكن إزالة آخر مدير نظام."
                    });
            }

            // The membership is matched by exact user and role pair. A pair that does not exist
            // returns 404, even when the administrator guard has passed.
            var membership = await db.UserRoles.FirstOrDefaultAsync(
                m => m.UserId == id && m.RoleId == roleId, ct);
            if (membership is null) return Results.NotFound();
            db.UserRoles.Remove(membership);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        }).WithOpenApi();

        // Set a role's access in full: clear the rows, write the new ones. A full-replace
        // rather than a diff, because the authored template is the whole statement of that role's
        // access and a partial patch is how an "Administrator" quietly keeps a deny it no longer wants.
        g.MapPut("/admin/roles/{id:guid}/grants", async (
            Guid id, PutGrantsRequest request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.TenantId is null) return Results.Unauthorized();

            var role = await db.Roles.FirstOrDefaultAsync(r => r.Id == id, ct);
            if (role is null) return Results.NotFound(new { error = "Unknown role." });

            // A null Grants list counts as empty. Entries with a blank DocType or Action are
            // dropped without an error, so `saved` can be lower than the number submitted.
            var incoming = (request.Grants ?? Array.Empty<GrantWrite>())
                .Where(g => !string.IsNullOrWhiteSpace(g.DocType) && !string.IsNullOrWhiteSpace(g.Action))
                .ToList();

            // An administrator cannot be taken below wildcard access; that is the one role whose
            // access is the authority to change access, so narrowing it would be self-defeating.
            if (StandardRoleCatalog.IsAdministrator(new[] { CodeOf(role) }) &&
                !incoming.Any(g => g.DocType == "*" && g.Action == "*" && !g.Deny))
                return Results.Conflict(new { code = "administrator-wildcard",
                    error = "دور المدير يجب أن يحتفظ بمنح */*." });

            // The old rows are marked for removal and the new ones for insertion, and a single
            // SaveChangesAsync below persists both.
            var existing = await db.PermissionGrants.Where(g => g.RoleId == id).ToListAsync(ct);
            db.PermissionGrants.RemoveRange(existing);
            // DocType and Action are trimmed before storage. Duplicate entries in the request are
            // not collapsed and each one becomes its own row.
            foreach (var g in incoming)
                db.PermissionGrants.Add(new PermissionGrant
                {
                    Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, RoleId = id,
                    DocType = g.DocType.Trim(), Action = g.Action.Trim(), Deny = g.Deny
                });
            await db.SaveChangesAsync(ct);
            // Reports the count after filtering, not the count that was received.
            return Results.Ok(new { saved = incoming.Count });
        }).WithOpenApi();

        // Replaces a role's grants with its standard template's grants, using the same
        // remove-then-add pattern as the PUT above.
        g.MapPost("/admin/roles/{id:guid}/apply-template", async (
            Guid id, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.TenantId is null) return Results.Unauthorized();

            var role = await db.Roles.FirstOrDefaultAsync(r => r.Id == id, ct);
            if (role is null) return Results.NotFound(new { error = "Unknown role." });

            // Only a role whose code, or whose name if it has no code, matches a catalog template
            // can be reset this way. Any other role gets a 400.
            var template = StandardRoleCatalog.Find(CodeOf(role));
            if (template is null)
                return Results.BadRequest(new { error = "Role is not a standard template." });

            // The administrator role is never rewritten from its template: its existing access stays
            // as it is, so applying it is a no-op.
            if (template.Code == "administrator")
                return Results.Ok(new { applied = false, reason = "administrator-preserved" });

            // Every grant currently on the role is removed, including any that were added by hand,
            // and the template's list replaces them exactly as the catalog defines them.
            var existing = await db.PermissionGrants.Where(g => g.RoleId == id).ToListAsync(ct);
            db.PermissionGrants.RemoveRange(existing);
            foreach (var spec in template.Grants)
                db.PermissionGrants.Add(new PermissionGrant
                {
                    Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value, RoleId = id,
                    DocType = spec.DocType, Action = spec.Action, Deny = spec.Deny
                });
            await db.SaveChangesAsync(ct);
            // `saved` is the template's grant count, which matches the rows just written because
            // none are filtered.
            return Results.Ok(new { applied = true, saved = template.Grants.Count });
        }).WithOpenApi();

        // Field-level access: the catalog of fields, and each role's mode per field.
        g.MapGet("/admin/field-catalog", (PermissionEvaluator _) =>
            Results.Ok(FieldPolicyRules.Catalog.Select(c => new
            { docType = c.DocType, field = c.Field, kind = c.Kind }))).WithOpenApi();

        // Returns the full field catalog for a role, with each field's resolved mode. The role id
        // is not checked, so an unknown id resolves every field against an empty row list.
        g.MapGet("/admin/roles/{id:guid}/fields", async (
            Guid id, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            var rows = await db.FieldPolicies.AsNoTracking()
                .Where(p => p.RoleId == id).ToListAsync(ct);
            // Produces one entry per catalog field whether or not the role has a row for it.
            // Resolve supplies the mode for fields with no row.
            return Results.Ok(FieldPolicyRules.Catalog.Select(c => new
            {
                docType = c.DocType, field = c.Field, kind = c.Kind,
                mode = FieldPolicyRules.Resolve(rows, c.DocType, c.Field)
            }));
        }).WithOpenApi();

        g.MapPut("/admin/roles/{id:guid}/fields", async (
            Guid id, PutFieldPoliciesRequest request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.TenantId is null) return Results.Unauthorized();

            var roleExists = await db.Roles.AnyAsync(r => r.Id == id, ct);
            if (!roleExists) return Results.NotFound();

            // Full-replace of the role's grid, same shape as PutGrantsRequest: the grid is
            // the whole statement of this role's field access, and a partial patch is how a role
            // quietly keeps a mode it no longer wants.
            var incoming = new List<FieldPolicy>();
            // Every incoming policy is built and validated before anything is deleted. The first
            // invalid entry returns 400 and leaves the stored grid untouched.
            foreach (var w in request.Policies ?? Array.Empty<FieldPolicyWrite>())
            {
                var row = new FieldPolicy
                {
                    Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value,
                    RoleId = id, DocType = w.DocType, Field = w.Field, Mode = w.Mode
                };
                // The same row object passed to Normalize is the one added to `incoming`, so
                // whatever Normalize does to it is what gets stored.
                var normalized = FieldPolicyRules.Normalize(row);
                if (!normalized.IsSuccess)
                    return Results.BadRequest(new { error = normalized.Error!.Value.Message });
                incoming.Add(row);
            }
            // Existing rows are removed and the validated set added in one SaveChangesAsync. An
            // empty or null list clears the role's field policies.
            var existing = await db.FieldPolicies.Where(p => p.RoleId == id).ToListAsync(ct);
            db.FieldPolicies.RemoveRange(existing);
            db.FieldPolicies.AddRange(incoming);
            await db.SaveChangesAsync(ct);
            return Results.Ok(new { saved = incoming.Count });
        }).WithOpenApi();

        // The shell's own lookup: the caller's resolved field access across their roles, in one
        // round-trip rather than once per field. Deliberately not admin-gated — every caller needs
        // their own answer; it is PutFieldPolicies above that is the gated write.
        g.MapGet("/me/field-policies", async (
            string? docType, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            // Only a signed-in user is required. The tenant id is not checked here, unlike the
            // admin routes.
            if (tenant.UserId is null) return Results.Unauthorized();
            var roleIds = await db.UserRoles.AsNoTracking()
                .Where(m => m.UserId == tenant.UserId)
                .Select(m => m.RoleId).ToListAsync(ct);
            var grants = await SqlAnywhereQueryCompat.FilterByGuidsAsync(
                db.PermissionGrants.AsNoTracking(), roleIds, g => g.RoleId, ct);

            // Administrator bypass: full access, so every field resolves as the widest
            // mode rather than being read through a policy.
            if (evaluator.Authorize(grants, "*", "*"))
                return Results.Ok(FieldPolicyRules.Catalog
                    .Where(c => string.IsNullOrWhiteSpace(docType) || c.DocType.Equals(docType, StringComparison.OrdinalIgnoreCase))
                    .Select(c => new { docType = c.DocType, field = c.Field, kind = c.Kind, mode = "View" }));

            // Only reached for non-administrators. Policy rows from all of the caller's roles are
            // pooled, and Resolve picks the mode per field from that pool.
            var rows = await SqlAnywhereQueryCompat.FilterByGuidsAsync(
                db.FieldPolicies.AsNoTracking(), roleIds, p => p.RoleId, ct);
            // The docType filter is case-insensitive, and a null or blank docType returns the
            // whole catalog.
            return Results.Ok(FieldPolicyRules.Catalog
                .Where(c => string.IsNullOrWhiteSpace(docType) || c.DocType.Equals(docType, StringComparison.OrdinalIgnoreCase))
                .Select(c => new
                {
                    docType = c.DocType, field = c.Field, kind = c.Kind,
                    mode = FieldPolicyRules.Resolve(rows, c.DocType, c.Field)
                }));
        }).WithOpenApi();

        // The sidebar's settings, the database's persisted way. Per-user override for the
        // signed-in user, falling back to the tenant default when none is saved.
        g.MapGet("/settings/shell", async (LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            // Any signed-in tenant member can read this. The user id may be null, in which case
            // only the tenant row or the defaults apply.
            if (tenant.TenantId is null) return Results.Unauthorized();
            var settings = await EffectiveSettingsAsync(db, tenant.UserId, ct);
            return Results.Ok(Shape(settings));
        }).WithOpenApi();

        // Loose input, one canonical storage encoding; writes the tenant default.
        g.MapPut("/settings/shell", async (
            PutShellRequest request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            // Writing the tenant default is admin-only, while reading the shell settings above is
            // not.
            var denied = await RequireAdmin(db, tenant, evaluator, ct);
            if (denied is not null) return denied;
            if (tenant.TenantId is null) return Results.Unauthorized();

            // All validation happens before the database is touched, so a bad colour or density
            // leaves the stored row unchanged.
            if (request.Accent is not null && !Color.IsMatch(request.Accent))
                return Results.BadRequest(new { error = "Invalid accent color." });
            if (request.Shell is not null && !Color.IsMatch(request.Shell))
                return Results.BadRequest(new { error = "Invalid shell color." });
            // Density is trimmed and lowercased, so ` Compact ` is stored as `compact`. A blank
            // value counts as not supplied.
            var density = string.IsNullOrWhiteSpace(request.Density) ? null : request.Density.Trim().ToLowerInvariant();
            if (density is not null && density is not ("comfortable" or "compact"))
                return Results.BadRequest(new { error = "Density must be comfortable or compact." });

            // The row with no user is the tenant default. Per-user rows are never written by this
            // endpoint.
            var tenantRow = await db.ShellSettings.FirstOrDefaultAsync(s => s.UserId == null, ct);
            // The first write for a tenant creates the default row with fixed starting values. The
            // request's fields are then applied over those values.
            if (tenantRow is null)
            {
                tenantRow = new ShellSettings
                {
                    Id = Guid.NewGuid(), TenantId = tenant.TenantId.Value,
                    MenuOrderJson = "[]", HiddenMenusJson = "[]",
                    Accent = "#1e56a0", Shell = "#163a72", Density = "comfortable",
                    UpdatedAt = DateTimeOffset.UtcNow
                };
                db.ShellSettings.Add(tenantRow);
            }
            // Each field changes only when the request supplies it, so a partial request leaves
            // the other stored values as they were. An empty list is written, while a null list is
            // skipped.
            if (request.MenuOrder is not null) tenantRow.MenuOrderJson = ShellSettingsCodec.WriteList(request.MenuOrder);
            if (request.HiddenMenus is not null) tenantRow.HiddenMenusJson = ShellSettingsCodec.WriteList(request.HiddenMenus);
            if (request.Accent is not null) tenantRow.Accent = request.Accent;
            if (request.Shell is not null) tenantRow.Shell = request.Shell;
            if (density is not null) tenantRow.Density = density;
            tenantRow.UpdatedAt = DateTimeOffset.UtcNow;

            await db.SaveChangesAsync(ct);
            // Returns the tenant row just saved, not the caller's effective settings, which a
            // personal row could still override.
            return Results.Ok(Shape(tenantRow));
        }).WithOpenApi();

        // Sample-data fill / replace.
        g.MapPost("/admin/sample-data", async (SampleDataRequest? request, LanreRenDbContext db, TenantContext tenant,
            PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            // Seeds sample data for the caller's current company only.
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.CompanyId is null) return Results.BadRequest(new { error = "Company context required." });
            var result = await LanreRen.Infrastructure.Seed.DatabaseSeeder.EnsureSampleDataForCompanyAsync(
                db, tenant.CompanyId.Value, request?.Force ?? false, ct);
            return Results.Ok(result);
        }).WithOpenApi();

        // Wipe the company's transactions.
        g.MapPost("/admin/purge-transactions", async (PurgeRequest request, LanreRenDbContext db,
            TenantContext tenant, PermissionEvaluator evaluator, CancellationToken ct) =>
        {
            var forbidden = await RequireAdmin(db, tenant, evaluator, ct);
            if (forbidden is not null) return forbidden;
            if (tenant.TenantId is null || tenant.CompanyId is null)
                return Results.BadRequest(new { error = "Tenant/company context required." });
            // The comparison is ordinal, so only the exact uppercase `DELETE` passes. Both
            // contexts are checked first because their values are passed to the purger.
            if (!string.Equals(request.Confirm, "DELETE", StringComparison.Ordinal))
                return Results.BadRequest(new { error = "Confirm must be DELETE." });
            // The caller's user id, which may be null, is passed along with the tenant and company
            // ids.
            var result = await OperationalDataPurger.PurgeAsync(db, tenant.TenantId.Value, tenant.CompanyId.Value, tenant.UserId, ct);
            return Results.Ok(result);
        }).WithOpenApi();
    }

    /// <summary>
    /// A null return means "allowed". A non-null return is the response the endpoint must send as
    /// it is.
    /// </summary>
    private static async Task<IResult?> RequireAdmin(
        LanreRenDbContext db, TenantContext tenant, PermissionEvaluator evaluator, CancellationToken ct)
    {
        // A missing tenant or user gives 401, while a known user without admin rights gets 403
        // further down.
        if (tenant.TenantId is null || tenant.UserId is null) return Results.Unauthorized();
        // The caller's roles are loaded once and reused both for the code check and for the id
        // list used in the grant lookup.
        var roles = await SqlAnywhereQueryCompat.RolesForUserAsync(db, tenant.UserId.Value, ct);
        var names = roles.Select(CodeOf).ToList();

        // Membership in the administrator role is itself the authority to change access,
        // so this is checked before the grant table is even read.
        if (StandardRoleCatalog.IsAdministrator(names)) return null;

        var roleIds = roles.Select(r => r.Id).ToList();
        var grants = await SqlAnywhereQueryCompat.FilterByGuidsAsync(
            db.PermissionGrants.AsNoTracking(), roleIds, g => g.RoleId, ct);
        // The 403 is built with Results.Json so that it carries an error body.
        return evaluator.Authorize(grants, "*", "*") ? null : Results.Json(new { error = "Administrator role required." }, statusCode: 403);
    }

    // The effective layout: the signed-in user's row, else the tenant row, else the built-in
    // defaults — never a 500 for a database that has not been configured yet.
    private static async Task<ShellSettings> EffectiveSettingsAsync(
        LanreRenDbContext db, Guid? userId, CancellationToken ct)
    {
        // The personal row is looked up only when a user id is given.
        var user = userId is { } uid
            ? await db.ShellSettings.AsNoTracking().FirstOrDefaultAsync(s => s.UserId == uid, ct)
            : null;
        // The tenant row is read even when a personal row was found, and is only used if there is
        // no personal row.
        var tenant = await db.ShellSettings.AsNoTracking().FirstOrDefaultAsync(s => s.UserId == null, ct);
        // A new ShellSettings with its own default property values is the last resort. It is never
        // saved, so nothing is created just by reading.
        return user ?? tenant ?? new ShellSettings();
    }

    /// <summary>
    /// Flattens the upgrade report for JSON. Pending tables become their names and pending columns
    /// become `Table.Column` strings. `manifestVersion` and `atomic` are constant literals rather
    /// than values taken from the report.
    /// </summary>
    private static object Shape(LanreRen.Infrastructure.Persistence.SchemaUpgradeReport report) => new
    {
        programSchema = report.ProgramSchema,
        manifestVersion = "DOC-0138",
        provider = report.Provider,
        pendingCount = report.PendingCount,
        dataPreserved = report.DataPreserved,
        atomic = true,
        pendingTables = report.PendingTables.Select(table => table.Name),
        pendingColumns = report.PendingColumns.Select(column => $"{column.Table}.{column.Column}"),
        addedTables = report.AddedTables,
        addedColumns = report.AddedColumns,
        lastRun = report.LastRun is null ? null : new
        {
            appliedAt = report.LastRun.AppliedAt,
            programSchema = report.LastRun.ProgramSchema,
            provider = report.LastRun.Provider,
            pendingBefore = report.LastRun.PendingBefore,
            notes = report.LastRun.Notes
        }
    };

    /// <summary>
    /// The menu lists are stored as JSON text and decoded here through ShellSettingsCodec, the same
    /// codec the PUT uses to encode them.
    /// </summary>
    private static object Shape(ShellSettings settings) => new
    {
        menuOrder = ShellSettingsCodec.ParseList(settings.MenuOrderJson),
        hiddenMenus = ShellSettingsCodec.ParseList(settings.HiddenMenusJson),
        accent = settings.Accent,
        shell = settings.Shell,
        density = settings.Density
    };

    // Identity, persisted by its code: the database answers with the code the way the shell keys on,
    // and the display name is only a fallback for rows authored before the code existed.
    private static string CodeOf(Role? role) =>
        role is null ? "" : string.IsNullOrWhiteSpace(role.Code) ? role.Name : role.Code;
}
