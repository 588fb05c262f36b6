namespace LanreRen.Core.Data;

/// <summary>
/// Brings an older local database with a non-UTF-8 character set to UTF-8 by rebuilding it with
/// the runtime tools: unload (dbunload), a new UTF8BIN database (dbinit), reload (dbisql). The
/// original file is only replaced after every step has succeeded, and it is kept beside the new
/// one as <c>*.pre-utf8.bak</c>. Network clients and deployments that do not ask for UTF-8 are
/// left alone.
/// </summary>
public static class SqlAnywhereUtf8Migrator
{
    /// <summary>
    /// True when the database is UTF-8 (already, or after rebuilding it); false when it could not
    /// be checked (no file, no runtime, no connection) and was left untouched. A failed rebuild
    /// throws and leaves the original file in place.
    /// </summary>
    public static bool EnsureUtf8Database(SqlAnywhereDeployment deployment, string? user, string? password)
    {
        if (!deployment.Utf8
            || deployment.Mode == SqlAnywhereDeploymentMode.NetworkClient
            || string.IsNullOrWhiteSpace(deployment.DatabaseFile))
            return false;
        var file = Path.GetFullPath(deployment.DatabaseFile);
        if (!File.Exists(file) || SqlAnywhereRules.FindBinDirectory() is null)
            return false;

        var probe = SqlAnywhereRules.OdbcConnection(deployment with { DatabaseFile = file }, user, password, autoStart: true);
        if (!SqlAnywhereRules.TryExecuteScalar(deployment, "SELECT DB_PROPERTY('CharSet')", user, password, probe, null, out var charSet)
            || charSet is not string name)
            return false;
        if (IsUtf8(name))
            return true;

        Rebuild(deployment, file, user, password);
        return true;
    }

    public static bool IsUtf8(string charSet) =>
        charSet.Trim().Replace("-", "", StringComparison.Ordinal).Equals("UTF8", StringComparison.OrdinalIgnoreCase);

    private static void Rebuild(SqlAnywhereDeployment deployment, string file, string? user, string? password)
    {
        var uid = string.IsNullOrWhiteSpace(user) ? SqlAnywhereRules.DefaultUser : user;
        var pwd = string.IsNullOrWhiteSpace(password) ? SqlAnywhereRules.DefaultPassword : password;
        var work = Path.Combine(Path.GetDirectoryName(file)!, $"utf8-migration-{DateTime.UtcNow:yyyyMMddHHmmss}");
        Directory.CreateDirectory(work);
        var script = Path.Combine(work, "reload.sql");
        var rebuilt = Path.Combine(work, Path.GetFileName(file));
        var migrationEngine = deployment.EngineName + "_utf8";

        Run("dbunload",
            $"-c \"UID={uid};PWD={pwd};ENG={deployment.EngineName};DBF={file}\" -r \"{script}\" \"{Path.Combine(work, "unload")}\"");
        SqlAnywhereRules.TryStopEngine(deployment.EngineName);

        SqlAnywhereRules.EnsureDatabaseFile(rebuilt, uid, pwd, utf8: true);
        Run("dbisql",
            $"-nogui -onerror exit -c \"UID={uid};PWD={pwd};ENG={migrationEngine};DBF={rebuilt}\" READ \"{script}\"");
        SqlAnywhereRules.TryStopEngine(migrationEngine);

        var backup = file + ".pre-utf8.bak";
        File.Move(file, backup, overwrite: true);
        var log = Path.ChangeExtension(file, ".log");
        if (File.Exists(log))
            File.Move(log, backup + ".log", overwrite: true);
        File.Move(rebuilt, file);
        var rebuiltLog = Path.ChangeExtension(rebuilt, ".log");
        if (File.Exists(rebuiltLog))
            File.Move(rebuiltLog, log);
    }

    private static void Run(string tool, string arguments)
    {
        var (exitCode, output) = SqlAnywhereRules.RunTool(tool, arguments, TimeSpan.FromMinutes(30));
        if (exitCode != 0)
            throw new InvalidOperationException($"تعذر تحويل قاعدة البيانات إلى UTF-8 ({tool} {exitCode}): {output.Trim()}");
    }
}
