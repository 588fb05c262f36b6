namespace LanreRen.Core.Tenancy;

/// <summary>
/// One customer installation's top-level owner of companies, users and data. Tenants carry no
/// tenant filter of their own.
/// </summary>
public sealed class Tenant
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Status { get; set; } = "Active";

    /// <summary>How the tenant's data is kept apart, e.g. "SharedDatabase".</summary>
    public string IsolationMode { get; set; } = "SharedDatabase";

    public DateTimeOffset CreatedAt { get; set; }
}
