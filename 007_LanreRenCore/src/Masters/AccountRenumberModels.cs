/*
 * Status sets for chart-of-accounts renumbering, one for batches and one for per-code mappings.
 */
namespace LanreRen.Core.Masters;

/// <summary>Stable batch statuses (CoA renumber orchestration).</summary>
public static class AccountRenumberBatchStatuses
{
    public const string Draft = "Draft";
    public const string Simulated = "Simulated";
    public const string Validated = "Validated";
    public const string Applied = "Applied";
    public const string Failed = "Failed";
    public const string RolledBack = "RolledBack";
}

/// <summary>
/// All three mapping statuses also appear among the batch statuses with the same text.
/// </summary>
public static class AccountCodeMappingStatuses
{
    public const string Simulated = "Simulated";
    public const string Applied = "Applied";
    public const string RolledBack = "RolledBack";
}
