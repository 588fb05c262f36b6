using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Security;

/// <summary>
/// The catalog of governed fields and the rules for role field policies. Modes, widest first:
/// View (visible and editable), ReadOnly, Hidden. A field with no policy row is View.
/// </summary>
public static class FieldPolicyRules
{
    public const string View = "View";
    public const string ReadOnly = "ReadOnly";
    public const string Hidden = "Hidden";

    /// <summary>Core master and document fields only; DocType keys are lower case.</summary>
    public static IReadOnlyList<FieldCatalogEntry> Catalog { get; } =
    [
        new("party", "TaxId", "الرقم الضريبي") { Kind = "text" },
        new("party", "CreditLimit", "حد الائتمان") { Kind = "money" },
        new("party", "ReceivableAccountCode", "حساب العملاء") { Kind = "account" },
        new("party", "PayableAccountCode", "حساب الموردين") { Kind = "account" },
        new("party", "Phone", "الهاتف") { Kind = "text" },
        new("party", "Email", "البريد الإلكتروني") { Kind = "text" },
        new("product", "Cost", "التكلفة") { Kind = "money" },
        new("product", "SalePrice", "سعر البيع") { Kind = "money" },
        new("product", "IncomeAccountCode", "حساب الإيراد") { Kind = "account" },
        new("invoice", "DiscountAmount", "مبلغ الخصم") { Kind = "money" },
        new("invoice", "ExchangeRate", "سعر الصرف") { Kind = "number" },
        new("invoice", "Notes", "ملاحظات") { Kind = "text" },
        new("invoice", "InternalNotes", "ملاحظات داخلية") { Kind = "text" },
        new("employee", "BasicSalary", "الراتب الأساسي") { Kind = "money" },
    ];

    /// <summary>
    /// Combines the rows of one or more roles for one field: the widest mode among the matching
    /// rows wins, and no matching row means View. Doc type and field match ignoring case.
    /// </summary>
    public static string Resolve(IEnumerable<FieldPolicy> rows, string docType, string field)
    {
        var modes = rows
            .Where(r => string.Equals(r.DocType, docType, StringComparison.OrdinalIgnoreCase)
                && string.Equals(r.Field, field, StringComparison.OrdinalIgnoreCase))
            .Select(r => CanonicalMode(r.Mode) ?? View)
            .ToList();
        if (modes.Count == 0) return View;
        return modes.OrderBy(Rank).First();
    }

    /// <summary>
    /// Rewrites the row to the catalog's casing and the canonical mode before checking it; a field
    /// outside the catalog or an unknown mode fails.
    /// </summary>
    public static Result Normalize(FieldPolicy row)
    {
        row.DocType = (row.DocType ?? string.Empty).Trim();
        row.Field = (row.Field ?? string.Empty).Trim();
        var entry = Catalog.FirstOrDefault(c =>
            string.Equals(c.DocType, row.DocType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(c.Field, row.Field, StringComparison.OrdinalIgnoreCase));
        if (entry.DocType is null)
            return Result.Fail("VALIDATION", $"Field {row.DocType}.{row.Field} is not in the field catalog.");
        row.DocType = entry.DocType;
        row.Field = entry.Field;

        var mode = CanonicalMode(row.Mode);
        if (mode is null)
            return Result.Fail("VALIDATION", "Mode must be View, ReadOnly or Hidden.");
        row.Mode = mode;
        return Result.Ok();
    }

    private static string? CanonicalMode(string? mode) =>
        (mode ?? string.Empty).Trim().Replace("-", "").Replace("_", "").Replace(" ", "").ToLowerInvariant() switch
        {
            "view" or "visible" => View,
            "readonly" => ReadOnly,
            "hidden" or "hide" => Hidden,
            _ => null
        };

    private static int Rank(string mode) => mode switch
    {
        View => 0,
        ReadOnly => 1,
        _ => 2
    };
}
