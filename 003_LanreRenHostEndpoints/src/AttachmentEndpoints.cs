/*
 * Maps four authorized HTTP endpoints under /v1 that list, download, upload and delete file
 * attachments, filtered by the caller's tenant and, when set, company. Metadata rows live in the
 * database context while the bytes go to a disk store, linked by the row's storage key. Upload
 * builds the row, validates it with AttachmentRules.Normalize, writes the bytes and then saves the
 * row, while delete removes the bytes before the row.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Files;
using LanreRen.Infrastructure.Files;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Host.Endpoints;

public static class AttachmentEndpoints
{
    public static void MapAttachments(this WebApplication app)
    {
        var b = app.MapGroup("/v1").RequireAuthorization();

        // Returns metadata only, newest first; a null CompanyId in the tenant context drops the
        // company filter, so such callers see every company's rows in their tenant.
        b.MapGet("/attachments", async (string entity, Guid recordId, LanreRenDbContext db, TenantContext tenant, CancellationToken ct) =>
        {
            var rows = await db.FileAttachments.AsNoTracking()
                .Where(a => a.Entity == entity && a.RecordId == recordId && a.TenantId == tenant.TenantId && (tenant.CompanyId == null || a.CompanyId == tenant.CompanyId))
                .OrderByDescending(a => a.CreatedAt)
                .Select(a => new { a.Id, a.FileName, a.ContentType, a.Size, a.CreatedAt })
                .ToListAsync(ct);
            return Results.Ok(rows);
        }).WithOpenApi();

        b.MapGet("/attachments/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, DiskAttachmentStore store, CancellationToken ct) =>
        {
            var row = await db.FileAttachments.AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == id && a.TenantId == tenant.TenantId && (tenant.CompanyId == null || a.CompanyId == tenant.CompanyId), ct);
            if (row is null)
            {
                return Results.NotFound();
            }

            // Open can return null even when the row exists, and that case also gives 404, so
            // callers cannot tell a missing row from missing bytes.
            var stream = store.Open(row.StorageKey);
            return stream is null ? Results.NotFound() : Results.File(stream, row.ContentType, row.FileName);
        }).WithOpenApi();

        b.MapPost("/attachments", async (HttpRequest request, LanreRenDbContext db, TenantContext tenant, DiskAttachmentStore store, CancellationToken ct) =>
        {
            // Unlike the read endpoints, upload needs both a tenant and a company id because the
            // new row stores them; without either the caller gets 401.
            if (tenant.TenantId is not { } tenantId || tenant.CompanyId is not { } companyId)
            {
                return Results.Unauthorized();
            }

            if (!request.HasFormContentType)
            {
                return Results.BadRequest(new { error = "Multipart form is required." });
            }

            var form = await request.ReadFormAsync(ct);
            var file = form.Files.GetFile("file");
            if (file is null)
            {
                return Results.BadRequest(new { error = "file is required." });
            }

            // The parse result is not checked, so an absent or unparsable recordId still yields a
            // row, holding the default Guid.
            Guid.TryParse(form["recordId"], out var recordId);
            // FileName and Size are not set here; the uploaded file's name and length go to
            // Normalize with the row. An empty or whitespace content type becomes
            // application/octet-stream.
            var row = new FileAttachment
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                CompanyId = companyId,
                BranchId = tenant.BranchId,
                Entity = form["entity"].ToString(),
                RecordId = recordId,
                ContentType = string.IsNullOrWhiteSpace(file.ContentType) ? "application/octet-stream" : file.ContentType,
                CreatedAt = DateTimeOffset.UtcNow,
            };

            await using var buffer = file.OpenReadStream();
            // Validation runs before anything reaches disk, so a rejected upload writes neither
            // bytes nor a row and returns its message as 400.
            var normalized = AttachmentRules.Normalize(row, file.FileName, file.Length);
            if (!normalized.IsSuccess)
            {
                return Results.BadRequest(new { error = normalized.Error!.Value.Message });
            }

            row.StorageKey = await store.SaveAsync(row.Id, buffer, ct);
            db.FileAttachments.Add(row);
            await db.SaveChangesAsync(ct);
            return Results.Created($"/v1/attachments/{row.Id}", new { row.Id, row.FileName, row.ContentType, row.Size, row.CreatedAt });
        }).DisableAntiforgery().WithOpenApi();

        b.MapDelete("/attachments/{id:guid}", async (Guid id, LanreRenDbContext db, TenantContext tenant, DiskAttachmentStore store, CancellationToken ct) =>
        {
            // This query is tracked, unlike the reads, so that Remove can delete the loaded entity
            // on SaveChangesAsync.
            var row = await db.FileAttachments
                .FirstOrDefaultAsync(a => a.Id == id && a.TenantId == tenant.TenantId && (tenant.CompanyId == null || a.CompanyId == tenant.CompanyId), ct);
            if (row is null)
            {
                return Results.NotFound();
            }

            store.Delete(row.StorageKey);
            db.FileAttachments.Remove(row);
            await db.SaveChangesAsync(ct);
            return Results.NoContent();
        }).WithOpenApi();
    }
}
