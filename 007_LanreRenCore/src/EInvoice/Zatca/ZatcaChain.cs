/*
 * Advances the invoice chain counter while carrying the last accepted invoice hash forward.
 */
namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>حالة سلسلة الفواتير للمنشأة (ICV + hash الفاتورة السابقة).</summary>
public sealed record ZatcaChainState(long Icv, string PreviousInvoiceHashBase64);

public static class ZatcaChain
{
    public const string GenesisPreviousHashBase64 =
        "NWZlYWRiY2FhZjMuZWUrMDErMzA5ZTllYjQ4MmI3ZTg4ZTI1YWU4YzRlZGJmN2I5NjEwZjg2NDM5ZGE4ZmU0ZTUwMzVhNzQwNzRiYjMyNGNlYQ==";

    /// <summary>
    /// From (5, H), Next yields (6, H); AfterAccepted(6, X) then gives (6, X), and the following
    /// Next gives (7, X).
    /// </summary>
    public static ZatcaChainState Next(ZatcaChainState current) =>
        new(current.Icv + 1, current.PreviousInvoiceHashBase64);

    public static ZatcaChainState AfterAccepted(long icvUsed, string invoiceHashBase64) =>
        new(icvUsed, invoiceHashBase64);
}
