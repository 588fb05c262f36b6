namespace LanreRen.Core.EInvoice;

public sealed class EInvoiceRuntimeOptions
{
    public const string SectionName = "EInvoice";

    public string Mode { get; set; } = "LocalSimulation";
    public string EtaApiBase { get; set; } = "https://api.invoices.eta.gov.eg";
    public string ZatcaApiBase { get; set; } = "https://gw-fatoora.zatca.gov.sa";

    /// <summary>
    /// Any value other than "Live", in any letter case, including blank or misspelled, keeps
    /// simulation on.
    /// </summary>
    public bool IsLocalSimulation =>
        !string.Equals(Mode, "Live", StringComparison.OrdinalIgnoreCase);
}
