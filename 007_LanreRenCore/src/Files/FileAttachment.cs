/*
 * Describes a file attached to a party, invoice or product record. AttachmentRules.Normalize
 * tidies the row's entity and file name and records the size. It then rejects unsupported
 * entities, blank names or record ids, and sizes outside the limit.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Files;

public sealed class FileAttachment
{
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid? BranchId { get; set; }
    public string Entity { get; set; } = string.Empty;
    public Guid RecordId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = "application/octet-stream";
    public long Size { get; set; }
    public string StorageKey { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
}

public static class AttachmentRules
{
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes, and a file of exactly this size passes.
    /// </summary>
    public const long MaxBytes = 5 * 1024 * 1024;
    public static readonly string[] AllowedEntities = ["party", "invoice", "product"];

    public static Result Normalize(FileAttachment row, string fileName, long size)
    {
        // The row is changed before any check, so a rejected row still comes back normalized.
        row.Entity = (row.Entity ?? string.Empty).Trim().ToLowerInvariant();
        // A null fileName keeps the current name. The directory part is dropped, so "docs/a.pdf "
        // becomes "a.pdf".
        row.FileName = System.IO.Path.GetFileName(fileName ?? row.FileName)?.Trim() ?? string.Empty;
        row.Size = size;
        if (!AllowedEntities.Contains(row.Entity))
            return Result.Fail("VALIDATION", "Attachments are allowed on party, invoice, or product.");
        if (string.IsNullOrWhiteSpace(row.FileName) || row.RecordId == Guid.Empty)
            return Result.Fail("VALIDATION", "File name and record are required.");
        if (size <= 0 || size > MaxBytes)
            return Result.Fail("VALIDATION", "Attachment must be between 1 byte and 5 MB.");
        return Result.Ok();
    }
}
