/*
 * Rejects a Brazilian NF-e document unless the seller CNPJ reduces to exactly 14 digits and the
 * total is positive, throwing InvalidOperationException on the first failure.
 */
using System.Text.RegularExpressions;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.Brazil;

public static partial class BrazilNfeValidation
{
    private static readonly Regex Cnpj = CnpjRegex();

    public static void Validate(CanonicalEInvoice document)
    {
        // Punctuation is stripped first, so a formatted CNPJ passes if 14 digits remain; null
        // becomes empty and fails.
        var cnpj = DigitsOnly(document.SellerTaxId);
        if (string.IsNullOrWhiteSpace(cnpj) || !Cnpj.IsMatch(cnpj))
            throw new InvalidOperationException("NF-e: CNPJ do emitente (14 dígitos) é obrigatório.");
        if (document.Total <= 0)
            throw new InvalidOperationException("NF-e: Valor total inválido.");
    }

    private static string DigitsOnly(string v) =>
        new string((v ?? "").Where(char.IsDigit).ToArray());

    [GeneratedRegex("^\\d{14}$")]
    private static partial Regex CnpjRegex();
}
