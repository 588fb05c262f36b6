namespace LanreRen.Core.Data;

using System.Text;

/// <summary>
/// Resolved Odbc connection options for SQL Anywhere.
/// </summary>
/// <param name="Deployment">Resolved deployment.</param>
/// <param name="User">Database user.</param>
/// <param name="Password">Database password.</param>
/// <param name="ConfiguredConnection">Configured connection value (may be null).</param>
/// <param name="ConfiguredDsn">Configured DSN value (may be null).</param>
/// <param name="UseConfiguredConnection">True when the configured connection is used.</param>
/// <param name="ResolvedConnectionString">Final connection string.</param>
public sealed record SqlAnywhereConnectionOptions(
    SqlAnywhereDeployment Deployment,
    string User,
    string Password,
    string? ConfiguredConnection,
    string? ConfiguredDsn,
    bool UseConfiguredConnection,
    string ResolvedConnectionString)
{
    /// <summary>
    /// Overrides the compiler-generated member list used by ToString, so the password, the
    /// configured connection and the resolved connection string never reach logs as text.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Deployment = ").Append(Deployment);
        builder.Append(", User = ").Append(User);
        builder.Append(", Password = ***");
        // Null is kept visible so readers can tell an absent configured connection from a present
        // one, while its content stays masked.
        builder.Append(", ConfiguredConnection = ").Append(ConfiguredConnection is null ? null : "***");
        builder.Append(", ConfiguredDsn = ").Append(ConfiguredDsn);
        builder.Append(", UseConfiguredConnection = ").Append(UseConfiguredConnection);
        builder.Append(", ResolvedConnectionString = ***");
        // Returning true tells the record's ToString that members were written.
        return true;
    }
}
