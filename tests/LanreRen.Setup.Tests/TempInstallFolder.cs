using Microsoft.Data.Sqlite;

namespace LanreRen.Setup.Tests;

/// <summary>An install folder in temp with its SQLite database under data\database, removed on dispose.</summary>
public sealed class TempInstallFolder : IDisposable
{
    public TempInstallFolder()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "data", "database"));
        DatabaseFile = Path.Combine(Folder, "data", "database", "erp.db");
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lanreren-setup-tests-" + Guid.NewGuid().ToString("N"));
    public string DatabaseFile { get; }
    public string Connection => $"Data Source={DatabaseFile}";

    /// <summary>Writes appsettings.Production.json into the folder.</summary>
    public void WriteProductionSettings(string json) =>
        File.WriteAllText(Path.Combine(Folder, "appsettings.Production.json"), json);

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(Folder)) Directory.Delete(Folder, recursive: true);
    }
}
