namespace LanreRen.Core.Inventory;

/// <summary>
/// Pure read-model math for the per-product stock movement card. No EF/Web
/// dependency — these helpers own classification and running balance rules.
/// </summary>
public static class ProductStockCard
{
    /// <summary>One line for a product's movement card.
    /// <see cref="Kind"/> is the normalized bucket; <see cref="KindLabelAr"/> is
    /// the Arabic caption shown on the card. Source metadata identifies the
    /// originating document (Invoice / Delivery / StockEntry).</summary>
    public sealed record MovementView(
        Guid Id,
        Guid WarehouseId,
        string WarehouseCode,
        string WarehouseName,
        decimal Quantity,
        decimal QtyIn,
        decimal QtyOut,
        decimal RunningBalance,
        string Kind,
        string KindLabelAr,
        string SourceType,
        Guid? SourceId,
        string? DocumentNumber,
        string? Reason,
        DateTimeOffset OccurredAt);

    /// <summary>
    /// Oldest → newest ledger order with a per-row running balance for one
    /// product across potentially several warehouses (sum of posted quantities
    /// at that moment). Ties on <see cref="StockLedgerEntry.OccurredAt"/> break
    /// on ascending <see cref="StockLedgerEntry.Id"/>.
    /// </summary>
    public static IReadOnlyList<MovementView> Build(
        IReadOnlyList<StockLedgerEntry> ledger,
        IReadOnlyDictionary<Guid, Warehouse> warehouses,
        IReadOnlyDictionary<string, StockEntry> entriesByNumber)
    {
        // Sorting here means callers may pass the ledger in any order; the Id tie-break keeps
        // balances stable when two rows share a timestamp.
        var ordered = ledger
            .OrderBy(r => r.OccurredAt)
            .ThenBy(r => r.Id)
            .ToList();

        // The balance starts at zero, so it is only a true on-hand figure when the ledger passed
        // in begins at the product's first movement. Rows from all warehouses feed one total, for
        // example +10 in one warehouse and -4 in another gives 6.
        decimal running = 0m;
        var view = new List<MovementView>(ordered.Count);
        foreach (var r in ordered)
        {
            running += r.Quantity;
            // Classify may swap in the stock entry's own id and kind when the reason's number is
            // found in entriesByNumber.
            var classified = Classify(r.Reason, r.SourceId, entriesByNumber);
            // An unknown warehouse still yields a row: empty code and the first 8 hex digits of
            // the id as its name.
            warehouses.TryGetValue(r.WarehouseId, out var wh);
            view.Add(new MovementView(
                r.Id,
                r.WarehouseId,
                wh?.Code ?? "",
                wh?.Name ?? r.WarehouseId.ToString("N")[..8],
                r.Quantity,
                r.Quantity > 0m ? r.Quantity : 0m,
                r.Quantity < 0m ? Math.Abs(r.Quantity) : 0m,
                running,
                classified.Kind,
                classified.LabelAr,
                classified.SourceType,
                classified.SourceId ?? r.SourceId,
                classified.DocumentNumber,
                r.Reason,
                r.OccurredAt));
        }

        // Newest-first for display, preserving running balance from the oldest
        // ledger pass.
        view.Reverse();
        return view;
    }

    /// <summary>
    /// Map a ledger <c>Reason</c> to a normalized <see cref="MovementView.Kind"/>
    /// + Arabic label + source-document anchor. Unknown reasons fall into
    /// Other / حركة أخرى so the card never goes blank for new codes.
    /// </summary>
    public static (string Kind, string LabelAr, string SourceType, Guid? SourceId, string? DocumentNumber) Classify(
        string? reason,
        Guid? sourceId,
        IReadOnlyDictionary<string, StockEntry> entriesByNumber)
    {
        // A null or blank reason becomes an empty string and lands in the Other bucket below.
        var raw = (reason ?? "").Trim();

        // Inventory documents post as "StockEntry:<Kind>:<Number>"; resolve to
        // Receipt/Issue/Transfer/Adjust + label.
        if (raw.StartsWith("StockEntry:", StringComparison.OrdinalIgnoreCase))
        {
            // The limit of 3 keeps any further colons inside the document number, so
            // "StockEntry:Issue:A:1" gives number "A:1".
            var parts = raw.Split(':', 3, StringSplitOptions.TrimEntries);
            // A bare "StockEntry:" with no kind segment is treated as an adjustment.
            var docKind = parts.Length > 1 ? parts[1] : "Adjust";
            string? number = parts.Length > 2 ? parts[2] : null;
            Guid? entryId = null;
            // Number lookup is exact and case-sensitive unless the dictionary was built with
            // another comparer; a miss keeps the kind from the reason text.
            if (!string.IsNullOrWhiteSpace(number) && entriesByNumber.TryGetValue(number, out var se))
            {
                entryId = se.Id;
                docKind = se.Kind;
            }

            var normalized = NormalizeKind(docKind);
            // The label is derived from the same kind, so an unknown kind gives the generic Arabic
            // label while Kind keeps the raw text.
            return (normalized, KindLabelAr(docKind), "StockEntry", entryId ?? sourceId, number);
        }

        // Trade documents post with Sales / Purchase / Delivery reasons; SourceId
        // already points at the invoice or delivery row.
        return raw.ToUpperInvariant() switch
        {
            "SALES" => ("Sales", "مبيعات", "Invoice", sourceId, null),
            "PURCHASE" => ("Purchase", "مشتريات", "Invoice", sourceId, null),
            "DELIVERY" => ("Delivery", "تسليم مبيعات", "Delivery", sourceId, null),
            "RECEIPT" => ("Receipt", "استلام مشتريات", "Delivery", sourceId, null),
            "ISSUE" => ("Issue", "صرف مخزني", "StockEntry", sourceId, null),
            "TRANSFER" => ("Transfer", "تحويل مخزني", "StockEntry", sourceId, null),
            "ADJUST" => ("Adjust", "تسوية مخزنية", "StockEntry", sourceId, null),
            _ => (string.IsNullOrWhiteSpace(raw) ? "Other" : raw, string.IsNullOrWhiteSpace(raw) ? "حركة أخرى" : raw, "Other", sourceId, null),
        };
    }

    /// <summary>Canonical English bucket key for a movement kind.</summary>
    public static string NormalizeKind(string? kind) => (kind?.Trim().ToUpperInvariant()) switch
    {
        "RECEIPT" => "Receipt",
        "ISSUE" => "Issue",
        "TRANSFER" => "Transfer",
        "ADJUST" => "Adjust",
        "SALES" => "Sales",
        "PURCHASE" => "Purchase",
        "DELIVERY" => "Delivery",
        _ => string.IsNullOrWhiteSpace(kind) ? "Other" : kind!.Trim(),
    };

    /// <summary>Arabic caption for the card's movement-kind chip.</summary>
    public static string KindLabelAr(string? kind) => NormalizeKind(kind) switch
    {
        "Receipt" => "استلام مخزني",
        "Issue" => "صرف مخزني",
        "Transfer" => "تحويل مخزني",
        "Adjust" => "تسوية مخزنية",
        "Sales" => "مبيعات",
        "Purchase" => "مشتريات",
        "Delivery" => "تسليم مبيعات",
        _ => "حركة أخرى",
    };
}
