namespace LanreRen.Core.EInvoice.Zatca;

/// <summary>
/// The numbers are set explicitly, so stored values stay the same if members are reordered.
/// </summary>
public enum ZatcaFatooraFlowKind
{
    Reporting = 0,
    Clearance = 1,
}
