namespace LanreRen.BuildingBlocks;

/// <summary>Uniwersalne parametry stronicowania dla endpointów list. Domyślnie 50 wpisów na stronę, maksymalnie 200.</summary>
public sealed record PageRequest(int Page, int PageSize)
{
    public const int DefaultSize = 50;
    public const int MaxSize = 200;

    /// <summary>Tworzy parametry stronicowania od nullable z querystringa: brak wartości lub wartość nieprawidłowa (≤ 0) oznacza domyślną; PageSize nie może przekroczyć <see cref="MaxSize"/>.</summary>
    public static PageRequest Parse(int? page, int? pageSize)
    {
        var resolvedPage = page is { } p and > 0 ? p : 1;
        var resolvedPageSize = pageSize is { } s and > 0 ? s : DefaultSize;
        // An oversized request such as 500 is cut to 200, not reset to 50.
        if (resolvedPageSize > MaxSize) resolvedPageSize = MaxSize;
        return new PageRequest(resolvedPage, resolvedPageSize);
    }

    /// <summary>
    /// Parse keeps Page at least 1, so page 1 skips 0 rows; page 3 of size 50 skips 100.
    /// </summary>
    public int Skip => (Page - 1) * PageSize;
}
