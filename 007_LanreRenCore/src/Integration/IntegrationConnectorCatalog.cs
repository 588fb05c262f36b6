/*
 * Lists the integration connectors bundled with the core, each with an id, English and Arabic
 * names, a data direction and a maturity label.
 */
using System.Collections.Generic;

namespace LanreRen.Core.Integration;

public sealed record IntegrationConnectorDescriptor(
    string Id,
    string NameEn,
    string NameAr,
    string Direction,
    string Maturity);

/// <summary>
/// Bundled integration connectors.
/// </summary>
public static class IntegrationConnectorCatalog
{
    /// <summary>
    /// Each call builds a new list rather than returning a shared instance.
    /// </summary>
    public static IReadOnlyList<IntegrationConnectorDescriptor> All() =>
        [
            new("core.webhook", "Outbound webhooks", "Webhooks صادرة", "Outbound", "Floor"),
            new("core.data-portability", "CSV import/export", "استيراد/تصدير CSV", "Bidirectional", "Live"),
            new("einvoice.eg-eta", "Egypt ETA e-Invoice", "الفاتورة الإلكترونية مصر ETA", "Outbound", "Adapter"),
            new("einvoice.sa-zatca", "Saudi ZATCA", "زاتca السعودية", "Outbound", "Adapter"),
        ];
}
