/*
 * Holds counts and flags describing a table inventory: live, cached, missing, stale and EF-mapped.
 * MinComplete defaults to 640, and only the source, note and cache path can be changed after
 * construction.
 */
using LanreRen.Core.Data;

namespace LanreRen.Core.Desktop;

public sealed class DesktopTableInventoryView
{
    public int MinComplete { get; init; } = 640;
    public int LiveCount { get; init; }
    public int CacheCount { get; init; }
    public int MissingFromCache { get; init; }
    public int StaleInCache { get; init; }
    public string InventorySource { get; set; } = "";
    public int EfMappedCount { get; init; }
    public bool Ready { get; init; }
    public string? NoteAr { get; set; }
    public string? CachePath { get; set; }
}
