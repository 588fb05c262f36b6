/*
 * Two ZATCA flow kinds with explicit numbers, so each member keeps its number even if the members
 * are reordered.
 */
namespace LanreRen.Core.EInvoice.Zatca;

public enum ZatcaFatooraFlowKind
{
    SimplifiedReporting = 0,
    StandardClearance = 1,
}
