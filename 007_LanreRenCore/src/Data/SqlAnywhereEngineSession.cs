using System.Data.Common;
using System.Data.Odbc;

namespace LanreRen.Core.Data;

/// <summary>
/// Keeps a SQL Anywhere engine alive for the lifetime of a management process.
/// Startup proves the file/host/port and credentials; a short watchdog then
/// repairs an engine stopped while the ERP is actually using it.
/// </summary>
public sealed class SqlAnywhereEngineSession : IDisposable
{
    private readonly SqlAnywhereDeployment _deployment;
    private readonly string? _user;
    private readonly string? _password;
    private readonly Timer? _watchdog;
    private readonly bool _manageEngine;
    private bool _disposed;

    private SqlAnywhereEngineSession(
        SqlAnywhereDeployment deployment,
        string? user,
        string? password,
        bool watch)
    {
        // A relative file path is made absolute once, against the current directory. Later
        // restarts reuse that same path even if the directory changes.
        _deployment = deployment with
        {
            DatabaseFile = string.IsNullOrWhiteSpace(deployment.DatabaseFile)
                ? null
                : Path.GetFullPath(deployment.DatabaseFile)
        };
        _user = user;
        _password = password;
        // Dispose stops the engine only when this is set. NetworkClient sessions leave the engine
        // running.
        _manageEngine = _deployment.Mode != SqlAnywhereDeploymentMode.NetworkClient;

        // UTF-8 migration runs only for local-file modes, and always before the engine is started
        // below.
        if (_deployment.Mode != SqlAnywhereDeploymentMode.NetworkClient)
        {
            SqlAnywhereUtf8Migrator.EnsureUtf8Database(_deployment, user, password);
        }
        if (SqlAnywhereRules.IsManagedEngine(_deployment.EngineName))
        {
            SqlAnywhereUserDsn.EnsureUserDsn(_deployment);
        }
        SqlAnywhereRules.EnsureStarted(_deployment, user, password);
        // The timer is created only after EnsureStarted returns, so a failed start leaves no timer
        // behind.
        if (watch)
        {
            // The first check comes after 10 s, then every 10 s. The field keeps the timer from
            // being collected.
            _watchdog = new Timer(_ =>
            {
                // A failed restart is retried on the next tick.
                try { EnsureHealthy(); } catch (Exception) { }
            }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>Starts/verifies the main ERP engine from the effective configuration.</summary>
    public static SqlAnywhereEngineSession StartErp(string contentRoot, bool watch = true)
    {
        return new SqlAnywhereEngineSession(
            SqlAnywhereDeployment.Load(contentRoot),
            null,
            null,
            watch);
    }

    /// <summary>Starts/verifies the dedicated activation engine deterministically.</summary>
    public static SqlAnywhereEngineSession StartLicense(bool watch = true)
    {
        // This ignores appsettings entirely, so Mode and host stay at their defaults.
        var deployment = new SqlAnywhereDeployment
        {
            EngineName = "telrinialic",
            DatabaseFile = SqlAnywhereRules.DefaultLicenseFile,
            Utf8 = true
        };
        return new SqlAnywhereEngineSession(deployment, null, null, watch);
    }

    public string EngineName => _deployment.EngineName;
    public string? DatabaseFile => _deployment.DatabaseFile;
    public SqlAnywhereDeploymentMode Mode => _deployment.Mode;

    /// <summary>Restarts a stopped engine.</summary>
    public void EnsureHealthy()
    {
        // Timer callbacks already queued can fire after Dispose. This check turns them into
        // no-ops.
        if (_disposed)
        {
            return;
        }

        // A successful connection means no DSN repair and no restart.
        if (SqlAnywhereRules.CanConnect(_deployment, _user, _password))
        {
            return;
        }

        if (SqlAnywhereRules.IsManagedEngine(_deployment.EngineName))
        {
            // Self-repair a removed DSN; the explicit file/TCP beside it remains authoritative.
            SqlAnywhereUserDsn.EnsureUserDsn(_deployment);
        }
        SqlAnywhereRules.EnsureStarted(_deployment, _user, _password);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set before the timer is disposed, so a callback racing with Dispose returns
        // early.
        _disposed = true;
        _watchdog?.Dispose();
        if (_manageEngine)
        {
            SqlAnywhereRules.StopEngine(_deployment.EngineName);
        }
    }
}

/// <summary>ODBC parameter helpers shared by data-repair and update code.</summary>
public static class SqlAnywhereOdbc
{
    public static void AddParameter(OdbcCommand command, object? value, bool unicode = false)
    {
        var parameter = command.CreateParameter();
        // The type is fixed only when unicode is true. Otherwise the ODBC provider infers it from
        // the value.
        if (unicode)
        {
            parameter.OdbcType = OdbcType.NVarChar;
        }
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }
}
