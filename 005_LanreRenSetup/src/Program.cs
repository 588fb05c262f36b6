/*
 * Initializes the SQLite provider and WinForms settings, parses arguments, then opens one form:
 * the update form when the executable name contains Update, the uninstall form when options
 * request it, otherwise setup.
 */
using SQLitePCL;

namespace LanreRen.Setup;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Batteries.Init();
        ApplicationConfiguration.Initialize();
        var options = SetupOptions.Parse(args);
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath)?.Contains("Update", StringComparison.OrdinalIgnoreCase) == true)
        {
            Application.Run(new UpdateForm(options));
            return;
        }

        if (options.Uninstall)
        {
            Application.Run(new UninstallForm(options));
            return;
        }

        Application.Run(new SetupForm(options));
    }
}
