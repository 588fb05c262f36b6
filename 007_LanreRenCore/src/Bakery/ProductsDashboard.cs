namespace LanreRen.Core.Bakery;

/// <summary>Read-only snapshot for the ອາຫານ &amp; ເຄື່ອງດື່ມ hub ເຄິ່ງ screen UI.</summary>
public sealed record ProductsDashboard(
    IReadOnlyList<ProductKindGroup> Groups,
    IReadOnlyList<RecipeBomRow> Recipes,
    IReadOnlyList<UnitConversionRow> UnitConversions,
    IReadOnlyList<BakeryReportEngine.FefoRow> ExpiryAlerts,
    IReadOnlyList<ProductSummary> LowStock);
