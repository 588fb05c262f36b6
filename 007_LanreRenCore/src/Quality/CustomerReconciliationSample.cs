namespace LanreRen.Core.Quality;

/// <summary>
/// One customer's receivable reconciliation sample. SubledgerBalance is the signed total of the
/// customer's posted invoices (credit notes already subtracted); AllocatedPayments the receipts
/// allocated to them; CalculatedOutstanding what the invoices still show open. The audit rolls
/// the balance forward (Opening + Invoiced − Credits − Receipts) and compares it with
/// SystemBalance.
/// </summary>
public sealed record CustomerReconciliationSample(
    string PartyCode,
    decimal GlBalance,
    decimal SubledgerBalance,
    decimal AllocatedPayments,
    decimal StatementOutstanding,
    decimal CalculatedOutstanding)
{
    /// <summary>Balance brought forward: the GL balance carried in with the sample.</summary>
    public decimal Opening => GlBalance;
    public decimal Invoiced => SubledgerBalance;
    /// <summary>Zero: credit notes are already netted into SubledgerBalance.</summary>
    public decimal Credits => 0m;
    public decimal Receipts => AllocatedPayments;
    public decimal SystemBalance => CalculatedOutstanding;
}
