/*
 * Flattens a project's certificates, invoices, journal entries, payments, change orders,
 * commitments and custody items into one list of uniform rows. Each row carries a type code and
 * label, a date, an amount, a party text, an optional related reference, and a drill kind and id
 * that point back to the source record. Build makes one pass per source list, resolves party names
 * through the supplied dictionary and appends everything to a single list. It then sorts that list
 * newest first.
 */
namespace LanreRen.Core.Masters;

/// <summary>سطر في سجل مستندات المشروع.</summary>
public sealed record ProjectDocumentRow(
    string DocumentType,
    string DocumentTypeLabel,
    Guid Id,
    string Number,
    string ProjectCode,
    Guid ProjectId,
    string State,
    DateTimeOffset DocumentDate,
    decimal Amount,
    string Currency,
    string? PartyName,
    string? RelatedNumber,
    Guid? RelatedId,
    string? DrillKind,
    Guid DrillId);

/// <summary>يبني سجل مستندات المشروع من مستنداته.</summary>
public static class ProjectDocumentRegistry
{
    /// <summary>يبني السجل من مستندات المشروع.</summary>
    public static IReadOnlyList<ProjectDocumentRow> Build(
        Project project,
        IReadOnlyList<Commercial.CommercialInvoice> invoices,
        IReadOnlyList<ProjectProgressCertificate> certificates,
        IReadOnlyList<ProjectJournalDoc> journals,
        IReadOnlyList<Commercial.CommercialPayment> payments,
        IReadOnlyList<ProjectChangeOrder> changeOrders,
        IReadOnlyList<ProjectCommitment> commitments,
        IReadOnlyList<ProjectCustody> custodyItems,
        IReadOnlyDictionary<Guid, string> partyNames)
    {
        // Every row is stamped with this project's code and id, whatever project id the source
        // records themselves carry.
        var rows = new List<ProjectDocumentRow>();
        var projectCode = project.Code;
        var projectId = project.Id;

        // المستخلصات
        foreach (var c in certificates)
        {
            // The dictionary lookup runs only when PartyId has a value, so .Value cannot throw; a
            // missing party or unknown id leaves the name null.
            var partyName = c.PartyId.HasValue && partyNames.TryGetValue(c.PartyId.Value, out var pn) ? pn : null;
            // The date falls back to CreatedAt when CertificateDate is null, and the amount shown
            // is the net payable in the project currency.
            rows.Add(new ProjectDocumentRow(
                DocumentType: "IPC",
                DocumentTypeLabel: "مستخلص",
                Id: c.Id,
                Number: c.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: c.Status,
                DocumentDate: c.CertificateDate ?? c.CreatedAt,
                Amount: c.NetPayable,
                Currency: project.Currency,
                PartyName: partyName,
                RelatedNumber: c.InvoiceNumber,
                RelatedId: c.InvoiceId,
                DrillKind: "ipc",
                DrillId: c.Id));
        }

        // الفواتير
        foreach (var inv in invoices)
        {
            // تخطي فواتير المستخلصات (نعرضها كـ IPC)
            var isIpc = inv.WorkCertified > 0 || !string.IsNullOrWhiteSpace(inv.CertificateNumber);
            // An invoice counts as certificate-backed when WorkCertified is positive or it has a
            // certificate number. It is skipped only if it also links to a certificate present in
            // the list, so that document is not shown twice. For example, WorkCertified 5000 with
            // a CertificateId found in certificates is skipped, while the same invoice linking to
            // an absent certificate stays as an IPC row.
            if (isIpc && inv.CertificateId.HasValue &&
                certificates.Any(c => c.Id == inv.CertificateId!.Value))
                continue;

            // Any Direction other than exactly "Purchase" is treated as a sales invoice.
            var docType = inv.Direction == "Purchase" ? "PurchaseInvoice" : "SalesInvoice";
            var typeLabel = inv.Direction == "Purchase" ? "فاتورة مشتريات" : "فاتورة بيع";
            // Certificate-backed invoices that survived the skip are grouped under IPC, but keep
            // their own label and still drill to the invoice.
            if (isIpc)
            {
                docType = "IPC";
                typeLabel = "مستخلص (فاتورة)";
            }

            // On a miss, partyName stays null, and the row then falls back to the invoice's
            // bill-to name.
            partyNames.TryGetValue(inv.PartyId, out var partyName);
            // The amount prefers RoundedTotal when positive; with RoundedTotal 0 and Total 1234.56
            // the row shows 1234.56.
            rows.Add(new ProjectDocumentRow(
                DocumentType: docType,
                DocumentTypeLabel: typeLabel,
                Id: inv.Id,
                Number: inv.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: inv.State,
                DocumentDate: inv.InvoiceDate,
                Amount: inv.RoundedTotal > 0 ? inv.RoundedTotal : inv.Total,
                Currency: inv.Currency,
                PartyName: partyName ?? inv.BillToName,
                RelatedNumber: inv.CertificateNumber,
                RelatedId: inv.CertificateId,
                DrillKind: "invoice",
                DrillId: inv.Id));
        }

        // القيود اليومية
        foreach (var j in journals)
        {
            // The entry's amount is the sum of its debit lines, so an entry with no lines shows 0;
            // its memo is carried in RelatedNumber.
            var amount = j.Lines.Sum(l => l.Debit);
            rows.Add(new ProjectDocumentRow(
                DocumentType: "Journal",
                DocumentTypeLabel: "قيد يومية",
                Id: j.Id,
                Number: j.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: j.Status,
                DocumentDate: j.PostedAt,
                Amount: amount,
                Currency: project.Currency,
                PartyName: null,
                RelatedNumber: j.Memo,
                RelatedId: null,
                DrillKind: "journal",
                DrillId: j.Id));
        }

        // المقبوضات/المدفوعات
        foreach (var p in payments)
        {
            partyNames.TryGetValue(p.PartyId, out var partyName);
            // Any direction other than "Pay" is labelled a receipt voucher.
            rows.Add(new ProjectDocumentRow(
                DocumentType: "Payment",
                DocumentTypeLabel: p.Direction == "Pay" ? "سند صرف" : "سند قبض",
                Id: p.Id,
                Number: p.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: p.State,
                DocumentDate: p.PaidAt,
                Amount: p.Amount,
                Currency: p.Currency,
                PartyName: partyName,
                RelatedNumber: null,
                RelatedId: null,
                DrillKind: "payment",
                DrillId: p.Id));
        }

        // أوامر التغيير
        foreach (var co in changeOrders)
        {
            // Revenue impact is used unless it is exactly zero, in which case cost impact is used;
            // revenue 0 and cost -200 gives -200. The title fills the party column.
            rows.Add(new ProjectDocumentRow(
                DocumentType: "ChangeOrder",
                DocumentTypeLabel: "أمر تغيير",
                Id: co.Id,
                Number: co.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: co.Status,
                DocumentDate: DateTimeOffset.UtcNow,
                Amount: co.RevenueImpact != 0 ? co.RevenueImpact : co.CostImpact,
                Currency: project.Currency,
                PartyName: co.Title,
                RelatedNumber: null,
                RelatedId: null,
                DrillKind: "change-order",
                DrillId: co.Id));
        }

        // الالتزامات
        foreach (var c in commitments)
        {
            // Party resolution follows the same null-safe pattern as certificates.
            var partyName = c.PartyId.HasValue && partyNames.TryGetValue(c.PartyId.Value, out var pn) ? pn : null;
            // RelatedNumber holds the commitment's source type and RelatedId its source id.
            rows.Add(new ProjectDocumentRow(
                DocumentType: "Commitment",
                DocumentTypeLabel: "التزام مشروع",
                Id: c.Id,
                Number: c.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: c.Status,
                DocumentDate: c.CommitmentDate,
                Amount: c.CommittedAmount,
                Currency: c.Currency,
                PartyName: partyName,
                RelatedNumber: c.SourceType,
                RelatedId: c.SourceId,
                DrillKind: "commitment",
                DrillId: c.Id));
        }

        // العهد
        foreach (var c in custodyItems)
        {
            // Issued amount wins when positive, otherwise the requested amount is shown. Purpose
            // fills the party column, and RelatedId holds the journal entry id.
            rows.Add(new ProjectDocumentRow(
                DocumentType: "Custody",
                DocumentTypeLabel: "عهدة",
                Id: c.Id,
                Number: c.Number,
                ProjectCode: projectCode,
                ProjectId: projectId,
                State: c.Status,
                DocumentDate: c.RequestDate,
                Amount: c.IssuedAmount > 0 ? c.IssuedAmount : c.RequestedAmount,
                Currency: c.Currency,
                PartyName: c.Purpose,
                RelatedNumber: null,
                RelatedId: c.JournalEntryId,
                DrillKind: "custody",
                DrillId: c.Id));
        }

        // Ties on date are broken by Number descending with the default string comparer, which
        // compares character by character. So "INV-2" sorts before "INV-10".
        return rows.OrderByDescending(r => r.DocumentDate).ThenByDescending(r => r.Number).ToList();
    }
}
