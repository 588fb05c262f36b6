// Stand-in: IBM's EF Core Db2 provider (IBM.EntityFrameworkCore) is served by no package registry
// here, so this project carries only what LanreRen.Infrastructure's DatabaseProvider calls. It
// provides no Db2 support: choosing Db2 fails with a message saying no Db2 provider is present.

namespace IBM.EntityFrameworkCore;

/// <summary>The Db2 server version a context targets.</summary>
public enum IBMDBServerVersion
{
    /// <summary>The feature set common to the supported server versions.</summary>
    Common,
}
