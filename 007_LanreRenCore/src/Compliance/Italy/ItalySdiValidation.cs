/*
 * Validates a document for the Italian SDI channel and normalizes VAT numbers, which the FatturaPA
 * builder reuses before writing IDs.
 */
using System.Text.RegularExpressions;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.Italy;

public static partial class ItalySdiValidation
{
    private static readonly Regex PartitaIva = PartitaIvaRegex();

    public static void Validate(CanonicalEInvoice document)
    {
        // Checks run in order seller VAT, document number, total, currency; the first failure
        // throws InvalidOperationException.
        if (string.IsNullOrWhiteSpace(document.SellerTaxId) ||
            !PartitaIva.IsMatch(NormalizeVat(document.SellerTaxId)))
            throw new InvalidOperationException("SDI: Partita IVA del cedente (11 cifre) obbligatoria.");
        if (string.IsNullOrWhiteSpace(document.InternalId))
            throw new InvalidOperationException("SDI: Numero documento (InternalId) obbligatorio.");
        if (document.Total <= 0)
            throw new InvalidOperationException("SDI: Importo totale documento non valido.");
        // Currency must be EUR in any case; every other currency is refused.
        if (!string.Equals(document.Currency, "EUR", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("SDI: Valuta attesa EUR per fattura domestica (configurazione predefinita).");
    }

    /// <summary>
    /// Every IT and every space is removed, not just a prefix, so "IT 01234567890" becomes
    /// "01234567890"; null becomes empty.
    /// </summary>
    public static string NormalizeVat(string vat) =>
        (vat ?? "").Replace("IT", "", StringComparison.OrdinalIgnoreCase).Replace(" ", "").Trim();

    [GeneratedRegex("^\\d{11}$")]
    private static partial Regex PartitaIvaRegex();
}
