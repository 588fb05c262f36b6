/*
 * Two install enums; Standalone and Unified share 0 and Server and Client share 1 and 2, so
 * casting between them keeps those pairs.
 */
namespace LanreRen.Core.Desktop;

public enum InstallOperationMode
{
    Standalone = 0,
    Server = 1,
    Client = 2,
    Update = 3,
}

public enum LanInstallRole
{
    Unified = 0,
    Server = 1,
    Client = 2,
}
