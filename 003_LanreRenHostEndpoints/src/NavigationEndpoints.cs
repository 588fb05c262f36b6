/*
 * Registers authenticated minimal-API routes under /v1 for searching the navigation registry and
 * for reading and writing a user's Favorite and Recent pins. Each handler first builds an activity
 * profile through ProfileAsync and answers 401 when it is null. Pins are NavigationPin rows keyed
 * by user and a Kind string. Every pin response goes through VisiblePins, so only pins whose item
 * exists in NavigationRegistry and is visible to the profile are returned, each with the item in
 * the same Shape used by registry search.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Activity;
using LanreRen.Core.Packages;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class NavigationEndpoints
{
    public static void MapNavigation(this WebApplication app)
    {
        var group = app.MapGroup("/v1").RequireAuthorization();

        group.MapGet("/navigation/registry", async (
            string? q,
            LanreRenDbContext db,
            TenantContext tenant,
            IPackageCatalog packages,
            CancellationToken ct) =>
        {
            // Only the profile is needed here, so a missing user id alone does not block search; q
            // may be null and is handed to Search unchanged.
            if (await ProfileAsync(db, tenant, packages, ct) is not { } profile) { return Results.Unauthorized(); }
            var items = NavigationRegistry.Search(profile, q);
            return Results.Ok(items.Select(Shape));
        }).WithOpenApi();

        group.MapGet("/navigation/favorites", async (
            LanreRenDbContext db,
            TenantContext tenant,
            IPackageCatalog packages,
            CancellationToken ct) =>
        {
            var profile = await ProfileAsync(db, tenant, packages, ct);
            // Pins are stored per user, so a profile without a user id cannot be served.
            if (profile is null || tenant.UserId is null) { return Results.Unauthorized(); }
            var pins = await PinsAsync(db, tenant.UserId.Value, "Favorite", ct);
            return Results.Ok(VisiblePins(profile, pins));
        }).WithOpenApi();

        group.MapPut("/navigation/favorites", async (
            FavoriteWriteRequest request,
            LanreRenDbContext db,
            TenantContext tenant,
            IPackageCatalog packages,
            IClock clock,
            CancellationToken ct) =>
        {
            var profile = await ProfileAsync(db, tenant, packages, ct);
            if (profile is null || tenant.TenantId is null || tenant.UserId is null) { return Results.Unauthorized(); }

            // Normalizes the requested ids: a null list counts as empty, blank ids are dropped,
            // and ids differing only in case collapse to one, so "a", "A", " ", "b" becomes two
            // ids.
            var incoming = (request.Items ?? new List<FavoriteItemRequest>())
                .Select(x => x.ItemId)
                .Where(u => !string.IsNullOrWhiteSpace(u))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            // The limit is checked after de-duplication, so repeated ids do not count against it.
            if (incoming.Count > NavigationPinRules.MaxFavorites)
            {
                return Results.BadRequest(new { error = "Favorite limit is 20." });
            }

            foreach (var id in incoming)
            {
                // Each id is checked against an empty pin list, and the first failure ends the
                // request before anything is changed; a FORBIDDEN code maps to 403 and any other
                // code to 400.
                var check = NavigationPinRules.CanPin(profile, id, Array.Empty<NavigationPin>(), "Favorite");
                if (!check.IsSuccess)
                {
                    return Results.Json(new { error = check.Error!.Value.Message }, statusCode: check.Error.Value.Code == "FORBIDDEN" ? 403 : 400);
                }
            }

            // These rows are loaded with tracking so that the edits below are saved by
            // SaveChangesAsync.
            var existing = await db.NavigationPins.Where(p => p.UserId == tenant.UserId && p.Kind == "Favorite").ToListAsync(ct);
            // Deletes stored favorites whose item is absent from the new list, comparing ids
            // without regard to case.
            db.NavigationPins.RemoveRange(existing.Where(p => incoming.All(ai => !ai.Equals(p.ItemId, StringComparison.OrdinalIgnoreCase))));

            // SortOrder follows request order, so the third surviving id gets 2.
            var order = 0;
            foreach (var id in incoming)
            {
                var pin = existing.FirstOrDefault(p => p.ItemId.Equals(id, StringComparison.OrdinalIgnoreCase));
                if (pin is null)
                {
                    pin = new NavigationPin
                    {
                        Id = Guid.NewGuid(),
                        TenantId = tenant.TenantId.Value,
                        UserId = tenant.UserId.Value,
                        Kind = "Favorite",
                        ItemId = id,
                    };
                    db.NavigationPins.Add(pin);
                }

                // The id came from a request item, so a case-sensitive match finds the first item
                // with that exact spelling; a blank Label or Folder is stored as null, anything
                // else trimmed.
                var requestItem = request.Items?.FirstOrDefault(x => x.ItemId == id);
                pin.Label = string.IsNullOrWhiteSpace(requestItem?.Label) ? null : requestItem!.Label!.Trim();
                pin.Folder = string.IsNullOrWhiteSpace(requestItem?.Folder) ? null : requestItem!.Folder!.Trim();
                pin.SortOrder = order++;
                pin.UpdatedAt = clock.UtcNow;
            }

            await db.SaveChangesAsync(ct);
            // Reads back from the database so the response reflects the saved order.
            var next = await PinsAsync(db, tenant.UserId.Value, "Favorite", ct);
            return Results.Ok(VisiblePins(profile, next));
        }).WithOpenApi();

        group.MapGet("/navigation/recent", async (
            LanreRenDbContext db,
            TenantContext tenant,
            IPackageCatalog packages,
            CancellationToken ct) =>
        {
            var profile = await ProfileAsync(db, tenant, packages, ct);
            if (profile is null || tenant.UserId is null) { return Results.Unauthorized(); }
            var pins = await PinsAsync(db, tenant.UserId.Value, "Recent", ct);
            return Results.Ok(VisiblePins(profile, pins));
        }).WithOpenApi();

        group.MapPost("/navigation/recent", async (
            RecentWriteRequest request,
            LanreRenDbContext db,
            TenantContext tenant,
            IPackageCatalog packages,
            IClock clock,
            CancellationToken ct) =>
        {
            var profile = await ProfileAsync(db, tenant, packages, ct);
            if (profile is null || tenant.TenantId is null || tenant.UserId is null) { return Results.Unauthorized(); }
            var check = NavigationPinRules.CanPin(profile, request.ItemId, Array.Empty<NavigationPin>(), "Recent");
            if (!check.IsSuccess)
            {
                return Results.Json(new { error = check.Error!.Value.Message }, statusCode: check.Error.Value.Code == "FORBIDDEN" ? 403 : 400);
            }

            // All of the user's recents are loaded with tracking, because TouchRecent may drop
            // some and those rows are deleted below.
            var pins = await db.NavigationPins.Where(p => p.UserId == tenant.UserId && p.Kind == "Recent").ToListAsync(ct);
            var pin = pins.FirstOrDefault(p => p.ItemId.Equals(request.ItemId, StringComparison.OrdinalIgnoreCase));
            if (pin is null)
            {
                pin = new NavigationPin
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenant.TenantId.Value,
                    UserId = tenant.UserId.Value,
                    Kind = "Recent",
                    ItemId = request.ItemId,
                };
            }
            // A newly built pin still has the default UpdatedAt and is added, while a loaded pin
            // is only updated, so this relies on stored recents always having a timestamp.
            if (pin.UpdatedAt == default) { db.NavigationPins.Add(pin); }
            pin.UpdatedAt = clock.UtcNow;

            // Whatever pins are not in the list TouchRecent returns are removed; the response is
            // built from that list without reading the database again.
            var next = NavigationPinRules.TouchRecent(pins, pin);
            var remove = pins.Where(p => next.All(n => n.Id != p.Id)).ToList();
            if (remove.Count > 0) { db.NavigationPins.RemoveRange(remove); }

            await db.SaveChangesAsync(ct);
            return Results.Ok(VisiblePins(profile, next));
        }).WithOpenApi();
    }

    /// <summary>
    /// Returns null when there is no tenant. The company falls back to the first one by Code when
    /// CompanyId matches none, and a non-blank branch industry code takes precedence over the
    /// company's for finding the industry manifest.
    /// </summary>
    private static async Task<ActivityProfile?> ProfileAsync(LanreRenDbContext db, TenantContext tenant, IPackageCatalog packages, CancellationToken ct)
    {
        if (tenant.TenantId is null) { return null; }
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == tenant.CompanyId, ct)
            ?? await db.Companies.AsNoTracking().OrderBy(c => c.Code).FirstOrDefaultAsync(ct);
        var branch = await db.Branches.AsNoTracking().FirstOrDefaultAsync(b => b.Id == tenant.BranchId, ct);
        var industry = string.IsNullOrWhiteSpace(branch?.IndustryCode) ? company?.IndustryCode : branch.IndustryCode;
        var manifest = IndustryPackFactory.FindIndustry(packages, industry);
        return ActivityResolver.Resolve(company?.IndustryCode, branch?.IndustryCode, manifest?.Capabilities).Profile;
    }

    /// <summary>
    /// Read without tracking, ordered by SortOrder with the latest update first among ties.
    /// </summary>
    private static Task<List<NavigationPin>> PinsAsync(LanreRenDbContext db, Guid userId, string kind, CancellationToken ct) =>
        db.NavigationPins.AsNoTracking()
            .Where(p => p.UserId == userId && p.Kind == kind)
            .OrderBy(p => p.SortOrder)
            .ThenByDescending(p => p.UpdatedAt)
            .ToListAsync(ct);

    /// <summary>
    /// Pins whose item is unknown to the registry or hidden for the profile are left out of the
    /// response but stay stored.
    /// </summary>
    private static IEnumerable<object> VisiblePins(ActivityProfile profile, IEnumerable<NavigationPin> pins) =>
        pins.Select(pin => new { pin, item = NavigationRegistry.Find(pin.ItemId) })
            .Where(row => row.item is not null && NavigationRegistry.Visible(profile, row.item!))
            .Select(row => new
            {
                itemId = row.pin.ItemId,
                label = row.pin.Label,
                folder = row.pin.Folder,
                sortOrder = row.pin.SortOrder,
                item = Shape(row.item!),
            });

    private static object Shape(NavigationItem item) => new
    {
        id = item.Id,
        menuId = item.MenuId,
        screenId = item.ScreenId,
        labelAr = item.LabelAr,
        labelEn = item.LabelEn,
        keywords = item.Keywords,
    };
}
