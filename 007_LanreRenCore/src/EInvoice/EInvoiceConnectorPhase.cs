namespace LanreRen.Core.EInvoice;

/// <summary>
/// Generation: the document is built and validated locally. Integration: it is also signed and
/// submitted to the authority.
/// </summary>
public enum EInvoiceConnectorPhase
{
    Generation,
    Integration,
}
