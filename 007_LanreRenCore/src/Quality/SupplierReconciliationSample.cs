namespace LanreRen.Core.Quality;

/// <summary>
/// One supplier's payable reconciliation sample. SubledgerBalance is the signed total of the
/// supplier's posted purchase invoices (returns already subtracted); AllocatedPayments and
/// AllocatedDebits the payments and debit allocations against them; CalculatedOutstanding what
/// the invoices still show open. The audit rolls the balance forward
/// (Opening + Purchases − Returns − Payments) and compares it with SystemBalance.
/// </summary>
public sealed record SupplierReconciliationSample(
    string PartyCode,
    decimal GlBalance,
    decimal SubledgerBalance,
    decimal AllocatedPayments,
    decimal AllocatedDebits,
    decimal CalculatedOutstanding)
{
    /// <summary>Balance brought forward: the GL balance carried in with the sample.</summary>
    public decimal Opening => GlBalance;
    public decimal Purchases => SubledgerBalance;
    /// <summary>Zero: returns are already netted into SubledgerBalance.</summary>
    public decimal Returns => 0m;
    public decimal Payments => AllocatedPayments + AllocatedDebits;
    public decimal SystemBalance => CalculatedOutstanding;
}
