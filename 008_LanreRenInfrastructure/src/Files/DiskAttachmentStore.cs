namespace LanreRen.Infrastructure.Files;

/// <summary>
/// Keeps attachment bytes as files under one root folder. The storage key is the file's path
/// relative to the root; the database row holds it in FileAttachment.StorageKey.
/// </summary>
public sealed class DiskAttachmentStore
{
    private readonly string _root;

    public DiskAttachmentStore(string root)
    {
        _root = Path.GetFullPath(root);
    }

    /// <summary>
    /// Writes the stream to a new file named after the attachment id, in a folder per two leading
    /// hex digits so no single folder grows too large, and returns the storage key.
    /// </summary>
    public async Task<string> SaveAsync(Guid id, Stream content, CancellationToken ct = default)
    {
        var name = id.ToString("N");
        var key = name[..2] + "/" + name;
        var path = Resolve(key)!;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await using var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        await content.CopyToAsync(file, ct);
        return key;
    }

    /// <summary>Opens the stored file for reading; null when the key is blank or the file is gone.</summary>
    public Stream? Open(string? key)
    {
        var path = Resolve(key);
        if (path is null || !File.Exists(path)) return null;
        return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <summary>Removes the stored file; a missing file is not an error.</summary>
    public void Delete(string? key)
    {
        var path = Resolve(key);
        if (path is not null && File.Exists(path)) File.Delete(path);
    }

    // A key that is blank or points outside the root (e.g. "../x") resolves to nothing.
    private string? Resolve(string? key)
    {
        if (string.IsNullOrWhiteSpace(key)) return null;
        var path = Path.GetFullPath(Path.Combine(_root, key.Replace('\\', '/')));
        var rootWithSeparator = _root.EndsWith(Path.DirectorySeparatorChar) ? _root : _root + Path.DirectorySeparatorChar;
        return path.StartsWith(rootWithSeparator, StringComparison.Ordinal) ? path : null;
    }
}
