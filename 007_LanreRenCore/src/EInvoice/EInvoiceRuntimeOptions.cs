namespace LanreRen.Core.EInvoice;

public sealed class EInvoiceRuntimeOptions
{
    public const string SectionName = "EInvoice";

    public string Mode { get; set; } = "LocalSimulation";
    public string EtaApiBase { get; set; } = "https://api.invoices.eta.gov.eg";
    public string ZatcaApiBase { get; set; } = "https://gw-fatoora.zatca.gov.sa";

    /// <summary>
    /// ETA environment used when no company module setting overrides it: "test" or "preprod"
    /// selects the pre-production endpoints, any other value production.
    /// </summary>
    public string Environment { get; set; } = "test";

    /// <summary>
    /// ETA identity (OAuth token) and API roots per environment. The authority's addresses are
    /// configured in the EInvoice section; the production API root defaults to EtaApiBase.
    /// </summary>
    public string EtaPreprodAuthUrl { get; set; } = "";
    public string EtaProdAuthUrl { get; set; } = "";
    public string EtaPreprodApiBase { get; set; } = "";
    public string EtaProdApiBase { get; set; } = "https://api.invoices.eta.gov.eg";

    /// <summary>
    /// Default API credentials and POS serial; a company's "eta" module setting overrides them.
    /// </summary>
    public string InvoiceClientId { get; set; } = "";
    public string InvoiceClientSecret { get; set; } = "";
    public string ReceiptClientId { get; set; } = "";
    public string ReceiptClientSecret { get; set; } = "";
    public string PosSerial { get; set; } = "";

    /// <summary>
    /// Local signing agent (USB token). Signing can be slow, so its timeout is separate from the
    /// 5-second health probe; invoice signing needs Chilkat in the agent.
    /// </summary>
    public string AgentUrl { get; set; } = "http://127.0.0.1:5002";
    public int AgentTimeoutSeconds { get; set; } = 60;
    public bool AgentUseChilkat { get; set; } = true;

    /// <summary>
    /// Local receipt bridge; off unless enabled.
    /// </summary>
    public string BridgeBaseUrl { get; set; } = "http://127.0.0.1:8000";
    public bool BridgeEnabled { get; set; }

    /// <summary>
    /// ZATCA Fatoora roots: the core (production) root for the "production", "prod" or "core"
    /// environments, the simulation root otherwise. Configured in the EInvoice section.
    /// </summary>
    public string ZatcaCoreBase { get; set; } = "";
    public string ZatcaSimulationBase { get; set; } = "";

    /// <summary>
    /// "Virtual" runs ZATCA submissions against the local virtual gateway (no CSID, no network);
    /// only "Live", in any letter case, talks to Fatoora.
    /// </summary>
    public string ZatcaGateway { get; set; } = "Virtual";

    /// <summary>
    /// Any value other than "Live", in any letter case, including blank or misspelled, keeps
    /// simulation on.
    /// </summary>
    public bool IsLocalSimulation =>
        !string.Equals(Mode, "Live", StringComparison.OrdinalIgnoreCase);

    public bool IsZatcaVirtual =>
        !string.Equals(ZatcaGateway, "Live", StringComparison.OrdinalIgnoreCase);
}
