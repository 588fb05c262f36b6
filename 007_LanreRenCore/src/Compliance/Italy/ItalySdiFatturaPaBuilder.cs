/*
 * Builds a draft FatturaPA XML invoice as one string from a canonical e-invoice document. It first
 * runs the Italian validation, which throws on a bad seller VAT number, missing number,
 * non-positive total or non-EUR currency, then appends header and body elements in fixed order
 * with a single aggregated goods line. Text fields pass through XML escaping and amounts through
 * invariant two-decimal formatting.
 */
using System.Globalization;
using System.Security;
using System.Text;
using LanreRen.Core.EInvoice;

namespace LanreRen.Core.Compliance.Italy;

/// <summary>
/// Versione semplificata del tracciato <see href="https://www.fatturapa.gov.it">FatturaPA (SDI)</see>.
/// Produce XML di bozza (draft).
/// </summary>
public static class ItalySdiFatturaPaBuilder
{
    public static string BuildDraft(CanonicalEInvoice document, string sellerDisplayName)
    {
        // Validation comes first, so seller is already 11 digits when written below and InternalId
        // is non-blank.
        ItalySdiValidation.Validate(document);

        var seller = ItalySdiValidation.NormalizeVat(document.SellerTaxId);
        var buyer = ItalySdiValidation.NormalizeVat(document.BuyerTaxId);
        // The signing time is preferred over the creation time and converted to UTC before only
        // its date is written.
        var data = (document.SignedAt ?? document.CreatedAt).UtcDateTime;
        // "C" maps to TD04, "D" to TD05, and any other value, null included, to TD01; matching is
        // case-sensitive.
        var typeDoc = document.DocumentKind switch
        {
            "C" => "TD04",
            "D" => "TD05",
            _ => "TD01",
        };

        // Elements are appended by hand in fixed order, so moving a line changes the document
        // structure and each opening tag must stay paired with its closing tag.
        var sb = new StringBuilder();
        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
        sb.Append("<p:FatturaElettronica versione=\"FPR12\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" ");
        sb.Append("xmlns:p=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2\" ");
        sb.Append("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ");
        sb.Append("xsi:schemaLocation=\"http://ivaservizi.agenziaentrate.gov.it/docs/xsd/fatture/v1.2 ");
        sb.Append("http://www.fatturapa.gov.it/export/fatturazione/sdi/fatturapa/v1.2/Schema_del_file_xml_FatturaPA_versione_1.2.xsd\">");
        sb.Append("<FatturaElettronicaHeader>");
        sb.Append("<DatiTrasmissione>");
        sb.Append("<IdTrasmittente><IdPaese>IT</IdPaese><IdCodice>").Append(seller).Append("</IdCodice></IdTrasmittente>");
        // InternalId fills both this sequence field and the document number below.
        sb.Append("<ProgressivoInvio>").Append(Esc(document.InternalId)).Append("</ProgressivoInvio>");
        sb.Append("<FormatoTrasmissione>FPR12</FormatoTrasmissione>");
        // A blank buyer VAT writes 0000000; any other writes XXXXXXX.
        sb.Append("<CodiceDestinatario>").Append(string.IsNullOrWhiteSpace(buyer) ? "0000000" : "XXXXXXX").Append("</CodiceDestinatario>");
        sb.Append("</DatiTrasmissione>");
        sb.Append("<CedentePrestatore>");
        sb.Append("<DatiAnagrafici>");
        sb.Append("<IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>").Append(seller).Append("</IdCodice></IdFiscaleIVA>");
        sb.Append("<Anagrafica><Denominazione>").Append(Esc(sellerDisplayName)).Append("</Denominazione></Anagrafica>");
        sb.Append("<RegimeFiscale>RF01</RegimeFiscale>");
        sb.Append("</DatiAnagrafici>");
        sb.Append("</CedentePrestatore>");
        sb.Append("<CessionarioCommittente>");
        sb.Append("<DatiAnagrafici>");
        // The buyer tax ID block appears only when a buyer VAT number is present; the name is
        // written either way.
        if (!string.IsNullOrWhiteSpace(buyer))
        {
            sb.Append("<IdFiscaleIVA><IdPaese>IT</IdPaese><IdCodice>").Append(buyer).Append("</IdCodice></IdFiscaleIVA>");
        }

        sb.Append("<Anagrafica><Denominazione>").Append(Esc(document.BuyerName)).Append("</Denominazione></Anagrafica>");
        sb.Append("</DatiAnagrafici>");
        sb.Append("</CessionarioCommittente>");
        sb.Append("</FatturaElettronicaHeader>");
        sb.Append("<FatturaElettronicaBody>");
        sb.Append("<DatiGenerali>");
        sb.Append("<DatiGeneraliDocumento>");
        sb.Append("<TipoDocumento>").Append(typeDoc).Append("</TipoDocumento>");
        sb.Append("<Divisa>").Append(Esc(document.Currency)).Append("</Divisa>");
        sb.Append("<Data>").Append(data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append("</Data>");
        sb.Append("<Numero>").Append(Esc(document.InternalId)).Append("</Numero>");
        sb.Append("</DatiGeneraliDocumento>");
        sb.Append("</DatiGenerali>");
        sb.Append("<DatiBeniServizi>");
        // The whole invoice is one line of quantity 1.00 whose unit and total price are both the
        // subtotal, matching the summary taxable amount.
        sb.Append("<DettaglioLinee>");
        sb.Append("<NumeroLinea>1</NumeroLinea>");
        sb.Append("<Descrizione>TelriNia document line aggregate</Descrizione>");
        sb.Append("<Quantita>1.00</Quantita>");
        sb.Append("<PrezzoUnitario>").Append(Fmt(document.Subtotal)).Append("</PrezzoUnitario>");
        sb.Append("<PrezzoTotale>").Append(Fmt(document.Subtotal)).Append("</PrezzoTotale>");
        sb.Append("<AliquotaIVA>22.00</AliquotaIVA>");
        sb.Append("</DettaglioLinee>");
        sb.Append("<DatiRiepilogo>");
        sb.Append("<AliquotaIVA>22.00</AliquotaIVA>");
        sb.Append("<ImponibileImporto>").Append(Fmt(document.Subtotal)).Append("</ImponibileImporto>");
        sb.Append("<Imposta>").Append(Fmt(document.Tax)).Append("</Imposta>");
        sb.Append("</DatiRiepilogo>");
        sb.Append("</DatiBeniServizi>");
        sb.Append("<DatiPagamento>");
        sb.Append("<DettaglioPagamento>");
        sb.Append("<ModalitaPagamento>MP05</ModalitaPagamento>");
        sb.Append("<ImportoPagamento>").Append(Fmt(document.Total)).Append("</ImportoPagamento>");
        sb.Append("</DettaglioPagamento>");
        sb.Append("</DatiPagamento>");
        sb.Append("</FatturaElettronicaBody>");
        sb.Append("</p:FatturaElettronica>");

        return sb.ToString();
    }

    /// <summary>
    /// Invariant culture keeps a dot separator whatever the server locale: 1234.5 becomes 1234.50.
    /// </summary>
    private static string Fmt(decimal value) =>
        value.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// Null becomes empty, and XML special characters become entities, e.g. &amp; becomes
    /// &amp;amp;.
    /// </summary>
    private static string Esc(string text) => SecurityElement.Escape(text ?? "") ?? "";
}
