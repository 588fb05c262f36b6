/*
 * Builds a per-project ledger view by merging posted journal lines with qualifying progress
 * certificates that have no invoice, ordering them by date, stamping a running balance and rolling
 * them up per account. Each journal is labelled with its source document by looking up its id
 * among the journal entry ids of invoices and payments. Certificate lines are dated by certificate
 * date, or by creation time when that is missing, and join the same ordering. The snapshot's
 * totals, per-account summaries and running balances all come from that single stamped list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanreRen.Core.Masters;

public sealed record ProjectLedgerSnapshot(
    string ProjectCode,
    Guid ProjectId,
    string Currency,
    decimal TotalDebit,
    decimal TotalCredit,
    decimal NetBalance,
    IReadOnlyList<ProjectLedgerLine> Lines,
    IReadOnlyList<ProjectLedgerAccountSummary> Accounts);

public sealed record ProjectLedgerAccountSummary(
    string AccountCode,
    decimal Debit,
    decimal Credit,
    decimal Balance,
    int LineCount);

public static class ProjectLedgerEngine
{
    public static ProjectLedgerSnapshot Build(
        Project project,
        IReadOnlyList<ProjectJournalDoc> journals,
        IReadOnlyList<LanreRen.Core.Commercial.CommercialInvoice> invoices,
        IReadOnlyList<LanreRen.Core.Commercial.CommercialPayment> payments,
        IReadOnlyList<ProjectProgressCertificate> certificates)
    {
        // Indexes invoices by the journal entry they posted and drops invoices with no entry;
        // ToDictionary throws if two invoices share a journal entry id.
        var invoiceSources = invoices
            .Where(i => i.JournalEntryId is not null)
            .ToDictionary(i => i.JournalEntryId!.Value);
        var paymentSources = payments
            .Where(p => p.JournalEntryId is not null)
            .ToDictionary(p => p.JournalEntryId!.Value);
        var lines = new List<(DateTimeOffset PostedAt, ProjectLedgerLine Line)>();

        // OrderBy is stable, so this order still decides ties that the final sort leaves equal.
        foreach (var journal in journals.OrderBy(j => j.PostedAt).ThenBy(j => j.Number))
        {
            var sourceDocumentType = "Journal";
            var sourceDocumentLabel = "قيد يومية";
            var sourceDocumentTypeId = "journal";
            var sourceDocumentId = journal.Id;
            var sourceNumber = journal.Number;
            // The invoice lookup runs first, so a journal id linked to both an invoice and a
            // payment is labelled as the invoice.
            if (invoiceSources.TryGetValue(journal.Id, out var invoice))
            {
                sourceDocumentType = invoice.Direction == "Purchase" ? "PurchaseInvoice" : "SalesInvoice";
                sourceDocumentLabel = invoice.Direction == "Purchase" ? "فاتورة مشتريات" : "فاتورة بيع";
                // Any certified work or a certificate number relabels the invoice as an IPC,
                // overriding the purchase or sales label.
                if (invoice.WorkCertified > 0 || !string.IsNullOrWhiteSpace(invoice.CertificateNumber))
                {
                    sourceDocumentType = "IPC";
                    sourceDocumentLabel = "مستخلص";
                }
                sourceDocumentTypeId = "invoice";
                sourceDocumentId = invoice.Id;
                sourceNumber = invoice.Number;
            }
            else if (paymentSources.TryGetValue(journal.Id, out var payment))
            {
                sourceDocumentType = "Payment";
                sourceDocumentLabel = payment.Direction == "Pay" ? "سند صرف" : "سند قبض";
                sourceDocumentTypeId = "payment";
                sourceDocumentId = payment.Id;
                sourceNumber = payment.Number;
            }

            foreach (var journalLine in journal.Lines)
            {
                lines.Add((journal.PostedAt, new ProjectLedgerLine(
                    journal.PostedAt,
                    sourceDocumentType,
                    sourceDocumentLabel,
                    journal.Id,
                    sourceNumber,
                    journalLine.AccountCode,
                    journal.Memo,
                    journalLine.Debit,
                    journalLine.Credit,
                    0,
                    sourceDocumentTypeId,
                    sourceDocumentId)));
            }
        }

        // Only certificates with no invoice and a status of Approved, Posted or Closed are added,
        // each as a single debit line under the placeholder account code.
        foreach (var certificate in certificates.Where(c => c.InvoiceId is null && c.Status is "Approved" or "Posted" or "Closed"))
        {
            // Zero or negative net payable amounts add no line.
            if (certificate.NetPayable <= 0) continue;
            lines.Add((certificate.CertificateDate ?? certificate.CreatedAt, new ProjectLedgerLine(
                certificate.CertificateDate ?? certificate.CreatedAt,
                "IPC",
                "مستخلص",
                certificate.Id,
                certificate.Number,
                "—",
                certificate.Notes,
                certificate.NetPayable,
                0,
                0,
                "ipc",
                certificate.Id)));
        }

        lines = lines.OrderBy(x => x.PostedAt).ThenBy(x => x.Line.DocumentNumber).ToList();
        var running = 0m;
        // The lambda mutates running, so the sorted list must be enumerated exactly once; for
        // example, debit 100 then credit 40 stamps balances of 100 and then 60.
        var stamped = lines.Select(item =>
        {
            running += item.Line.Debit - item.Line.Credit;
            return item.Line with { RunningBalance = running };
        }).ToList();

        // All certificate lines group under the placeholder account, and each Balance is that
        // account's debits minus its credits.
        var accounts = stamped
            .GroupBy(l => l.AccountCode)
            .Select(g => new ProjectLedgerAccountSummary(
                g.Key,
                g.Sum(x => x.Debit),
                g.Sum(x => x.Credit),
                g.Sum(x => x.Debit - x.Credit),
                g.Count()))
            .OrderBy(a => a.AccountCode)
            .ToList();

        var totalDebit = stamped.Sum(l => l.Debit);
        var totalCredit = stamped.Sum(l => l.Credit);
        return new ProjectLedgerSnapshot(project.Code, project.Id, project.Currency, totalDebit, totalCredit,
            totalDebit - totalCredit, stamped, accounts);
    }
}
