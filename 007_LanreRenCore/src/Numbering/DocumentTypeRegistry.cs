namespace LanreRen.Core.Numbering;

/// <summary>
/// The registry of numbered document types and the default number shape of each. Keys match
/// ignoring case.
/// </summary>
public static class DocumentTypeRegistry
{
    public const int DefaultDigits = 5;

    private static readonly (DocumentTypeDefinitionEntry Entry, string Prefix)[] Types =
    [
        (new("sales.quotation", "عرض سعر", "sales", NumberAssignment.OnCreate, ImmutableAfterPost: false), "QT"),
        (new("sales.order", "أمر بيع", "sales", NumberAssignment.OnCreate), "SO"),
        (new("sales.delivery", "إذن تسليم", "sales", NumberAssignment.OnCreate), "DN"),
        (new("sales.invoice", "فاتورة بيع", "sales", NumberAssignment.OnPost), "SI"),
        (new("purchasing.request", "طلب مادة", "purchasing", NumberAssignment.OnCreate, ImmutableAfterPost: false), "MR"),
        (new("purchasing.quotation", "عرض سعر مورد", "purchasing", NumberAssignment.OnCreateOrManual, ImmutableAfterPost: false), "PQ"),
        (new("purchasing.order", "أمر شراء", "purchasing", NumberAssignment.OnCreate), "PO"),
        (new("purchasing.receipt", "إذن استلام", "purchasing", NumberAssignment.OnCreate), "GRN"),
        (new("purchasing.invoice", "فاتورة شراء", "purchasing", NumberAssignment.OnCreateOrManual), "PI"),
        (new("payment.entry", "سند قبض / صرف", "finance", NumberAssignment.OnPost), "PAY"),
        (new("accounting.journal", "قيد يومية", "finance", NumberAssignment.OnPost), "JV"),
        (new("bank.reconciliation", "تسوية بنكية", "finance", NumberAssignment.OnCreate), "BR"),
        (new("stock.entry", "حركة مخزنية", "inventory", NumberAssignment.OnCreate), "SE"),
    ];

    public static IReadOnlyList<DocumentTypeDefinitionEntry> All { get; } = Types.Select(t => t.Entry).ToArray();

    public static bool IsRegistered(string docType) => Find(docType) is not null;

    /// <summary>
    /// Prefix, digits and year flag for a type. An unregistered type gets a prefix made of the
    /// upper-cased initials of its dot-separated parts ("crm.lead" gives "CL"), or "DOC".
    /// </summary>
    public static (string Prefix, int Digits, bool IncludeYear) DefaultShape(string docType)
    {
        var known = Find(docType);
        if (known is { } hit)
            return (hit.Prefix, DefaultDigits, true);

        var initials = new string((docType ?? string.Empty)
            .Split('.', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(part => char.IsAsciiLetter(part[0]))
            .Select(part => char.ToUpperInvariant(part[0]))
            .ToArray());
        return (initials.Length == 0 ? "DOC" : initials, DefaultDigits, true);
    }

    private static (DocumentTypeDefinitionEntry Entry, string Prefix)? Find(string? docType)
    {
        foreach (var type in Types)
        {
            if (string.Equals(type.Entry.Key, docType?.Trim(), StringComparison.OrdinalIgnoreCase))
                return type;
        }

        return null;
    }
}
