/*
 * Turns a stored file attachment into a base64 data URI string by reading its bytes from the disk
 * store. It returns null when there is no row, the store yields no stream, or the content is
 * empty. The declared content type is used unless it is blank or the generic octet-stream type, in
 * which case an image type is guessed from the file extension.
 */
using LanreRen.Core.Files;

namespace LanreRen.Infrastructure.Files;

public static class AttachmentDataUri
{
    public static async Task<string?> FromAttachmentAsync(DiskAttachmentStore store, FileAttachment? row, CancellationToken ct = default)
    {
        if (row is null) return null;
        await using var stream = store.Open(row.StorageKey);
        if (stream is null) return null;
        await using var buffer = new MemoryStream();
        await stream.CopyToAsync(buffer, ct);
        if (buffer.Length == 0) return null;
        var contentType = string.IsNullOrWhiteSpace(row.ContentType) || row.ContentType == "application/octet-stream"
            ? GuessMime(row.FileName)
            : row.ContentType.Trim();
        return $"data:{contentType};base64,{Convert.ToBase64String(buffer.ToArray())}";
    }

    private static string GuessMime(string fileName)
    {
        // Matching ignores case and the leading dot, so "Logo.JPG" maps to image/jpeg; an unknown
        // or missing extension falls back to image/png.
        var extension = Path.GetExtension(fileName).Trim('.').ToLowerInvariant();
        return extension switch
        {
            "png" => "image/png",
            "jpg" or "jpeg" => "image/jpeg",
            "gif" => "image/gif",
            "webp" => "image/webp",
            "svg" => "image/svg+xml",
            _ => "image/png"
        };
    }
}
