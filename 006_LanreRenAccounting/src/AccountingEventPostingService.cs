/*
 * Turns invoice and payment facts into balanced journal drafts of debit and credit lines against
 * account codes, without touching any ledger state. FromInvoice checks the invoice totals, then
 * builds lines by direction: sales lines go to receivable, revenue, tax and stock accounts, and
 * purchase lines go to stock or expense, tax and payable accounts. FromPayment moves the amount
 * between the cash account and the party account given on the facts. The resulting JournalDraft is
 * meant to be passed to JournalPostingService.Post, which enforces the balance rules.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Accounting;

// Accounting copies invoice facts through ACL/open-host facts instead of referencing
// Sales or Inventory internals.
public sealed class InvoiceFacts
{
    public required string Direction { get; init; } // Sales | Purchase
    public required decimal Subtotal { get; init; }
    public required decimal TaxAmount { get; init; }
    public required decimal Total { get; init; }
    /// <summary>
    /// On sales, this adds a COGS and inventory pair only when it is true and CogsAmount is above
    /// zero. On purchases, it picks Inventory instead of Expense as the debit account.
    /// </summary>
    public required bool AffectsStock { get; init; }
    public required decimal CogsAmount { get; init; }
    public required string Memo { get; init; }
    /// <summary>
    /// Only the sales branch reads this, and it matches "CreditNote" or "Return" with exact case.
    /// Any other value posts as a standard invoice.
    /// </summary>
    public string InvoiceType { get; init; } = "Standard"; // Standard | CreditNote | Return
}

public sealed class PaymentFacts
{
    public required string Direction { get; init; } // Receive | Pay
    public required decimal Amount { get; init; }
    public required string CashAccount { get; init; }
    public required string PartyAccount { get; init; }
    public required string Memo { get; init; }
}

/// <summary>
/// FromInvoice uses a fresh default map when none is passed. FromPayment ignores this map and takes
/// both account codes from PaymentFacts.
/// </summary>
public sealed class AccountMap
{
    public string Receivable { get; init; } = "1200";
    public string Payable { get; init; } = "2100";
    public string Revenue { get; init; } = "4000";
    public string Expense { get; init; } = "5000";
    public string TaxPayable { get; init; } = "2300";
    public string TaxReceivable { get; init; } = "1400";
    public string Inventory { get; init; } = "1300";
    public string Cogs { get; init; } = "5100";
    public string Cash { get; init; } = "1000";
    public string RetentionReceivable { get; init; } = "1200";
    public string AdvanceReceived { get; init; } = "2100";
    public string AdvancePaid { get; init; } = "1400";
}

public sealed class AccountingEventPostingService
{
    /// <summary>
    /// For example, a standard sale with subtotal 100, tax 15, total 115 and COGS 60 gives Dr
    /// Receivable 115, Cr Revenue 100, Cr TaxPayable 15, Dr Cogs 60 and Cr Inventory 60. Debits and
    /// credits are both 175.
    /// </summary>
    public Result<JournalDraft> FromInvoice(InvoiceFacts facts, AccountMap? accounts = null)
    {
        accounts ??= new AccountMap();
        if (facts.Total <= 0) return Result.Fail<JournalDraft>("INTEGRITY", "Invoice total must be greater than zero.");
        // This check uses exact decimal equality. It lets the receivable or payable line for the
        // total balance against the subtotal and tax lines.
        if (facts.Subtotal + facts.TaxAmount != facts.Total) return Result.Fail<JournalDraft>("INTEGRITY", "Subtotal + tax must equal total.");

        var lines = new List<JournalLineDraft>();
        var isReturn = facts.InvoiceType is "CreditNote" or "Return";
        // Direction is compared ignoring case, so "sales" and "SALES" both match.
        if (string.Equals(facts.Direction, "Sales", StringComparison.OrdinalIgnoreCase))
        {
            if (isReturn)
            {
                // A credit note or return uses the same accounts as a sale with every side
                // swapped, which reverses the original entry.
                lines.Add(new JournalLineDraft { AccountCode = accounts.Receivable, Credit = facts.Total });
                if (facts.Subtotal > 0) lines.Add(new JournalLineDraft { AccountCode = accounts.Revenue, Debit = facts.Subtotal });
                if (facts.TaxAmount > 0) lines.Add(new JournalLineDraft { AccountCode = accounts.TaxPayable, Debit = facts.TaxAmount });
            }
            else
            {
                lines.Add(new JournalLineDraft { AccountCode = accounts.Receivable, Debit = facts.Total });
                if (facts.Subtotal > 0) lines.Add(new JournalLineDraft { AccountCode = accounts.Revenue, Credit = facts.Subtotal });
                if (facts.TaxAmount > 0) lines.Add(new JournalLineDraft { AccountCode = accounts.TaxPayable, Credit = facts.TaxAmount });
            }
            // The COGS pair balances on its own, so adding it never unbalances the invoice lines.
            if (facts.AffectsStock && facts.CogsAmount > 0)
            {
                if (isReturn)
                {
                    lines.Add(new JournalLineDraft { AccountCode = accounts.Inventory, Debit = facts.CogsAmount });
                    lines.Add(new JournalLineDraft { AccountCode = accounts.Cogs, Credit = facts.CogsAmount });
                }
                else
                {
                    lines.Add(new JournalLineDraft { AccountCode = accounts.Cogs, Debit = facts.CogsAmount });
                    lines.Add(new JournalLineDraft { AccountCode = accounts.Inventory, Credit = facts.CogsAmount });
                }
            }
        }
        else if (string.Equals(facts.Direction, "Purchase", StringComparison.OrdinalIgnoreCase))
        {
            // The purchase branch ignores InvoiceType and CogsAmount. It always adds this debit
            // line, even when Subtotal is zero.
            lines.Add(new JournalLineDraft { AccountCode = facts.AffectsStock ? accounts.Inventory : accounts.Expense, Debit = facts.Subtotal });
            if (facts.TaxAmount > 0) lines.Add(new JournalLineDraft { AccountCode = accounts.TaxReceivable, Debit = facts.TaxAmount });
            lines.Add(new JournalLineDraft { AccountCode = accounts.Payable, Credit = facts.Total });
        }
        else return Result.Fail<JournalDraft>("VALIDATION", "Unknown invoice direction.");
        // Nothing here checks that the lines balance or that Memo is filled. Post rejects drafts
        // that fail those checks.
        return Result.Ok(new JournalDraft { Memo = facts.Memo, Lines = lines });
    }

    public Result<JournalDraft> FromPayment(PaymentFacts facts)
    {
        if (facts.Amount <= 0) return Result.Fail<JournalDraft>("INTEGRITY", "Payment amount must be greater than zero.");
        if (string.IsNullOrWhiteSpace(facts.CashAccount) || string.IsNullOrWhiteSpace(facts.PartyAccount)) return Result.Fail<JournalDraft>("VALIDATION", "Cash and party accounts are required.");
        var lines = new List<JournalLineDraft>();
        // Direction is compared ignoring case, and any value other than "Pay" posts as a receipt,
        // with cash debited and the party credited.
        if (string.Equals(facts.Direction, "Pay", StringComparison.OrdinalIgnoreCase))
        {
            lines.Add(new JournalLineDraft { AccountCode = facts.PartyAccount, Debit = facts.Amount });
            lines.Add(new JournalLineDraft { AccountCode = facts.CashAccount, Credit = facts.Amount });
        }
        else
        {
            lines.Add(new JournalLineDraft { AccountCode = facts.CashAccount, Debit = facts.Amount });
            lines.Add(new JournalLineDraft { AccountCode = facts.PartyAccount, Credit = facts.Amount });
        }
        return Result.Ok(new JournalDraft { Memo = facts.Memo, Lines = lines });
    }
}
