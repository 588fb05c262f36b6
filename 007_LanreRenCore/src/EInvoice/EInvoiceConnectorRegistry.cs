/*
 * Picks a connector by trimmed, upper-cased country code, so " eg " gives ETA; null or unknown
 * codes return null and null options get defaults.
 */
namespace LanreRen.Core.EInvoice;

public static class EInvoiceConnectorRegistry
{
    public static IEInvoiceConnector? Resolve(string countryCode, EInvoiceRuntimeOptions? options = null)
    {
        options ??= new EInvoiceRuntimeOptions();
        return countryCode?.Trim().ToUpperInvariant() switch
        {
            "EG" => new EtaEInvoiceConnector(options),
            "SA" => new ZatcaEInvoiceConnector(options),
            _ => null,
        };
    }
}
