// Stand-in: IBM's EF Core Db2 provider (IBM.EntityFrameworkCore) is served by no package registry
// here, so this project carries only what LanreRen.Infrastructure's DatabaseProvider calls. It
// provides no Db2 support: choosing Db2 fails with a message saying no Db2 provider is present.

namespace IBM.EntityFrameworkCore;

/// <summary>Db2-specific options passed to the UseDb2 callback.</summary>
public class Db2DbContextOptionsBuilder
{
    public IBMDBServerType ServerType { get; private set; } = IBMDBServerType.LUW;

    public IBMDBServerVersion ServerVersion { get; private set; } = IBMDBServerVersion.Common;

    /// <summary>Records which Db2 server family and version the context targets.</summary>
    public virtual Db2DbContextOptionsBuilder SetServerInfo(IBMDBServerType serverType, IBMDBServerVersion serverVersion)
    {
        ServerType = serverType;
        ServerVersion = serverVersion;
        return this;
    }
}
