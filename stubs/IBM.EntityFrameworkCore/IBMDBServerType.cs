// Stand-in: IBM's EF Core Db2 provider (IBM.EntityFrameworkCore) is served by no package registry
// here, so this project carries only what LanreRen.Infrastructure's DatabaseProvider calls. It
// provides no Db2 support: choosing Db2 fails with a message saying no Db2 provider is present.

namespace IBM.EntityFrameworkCore;

/// <summary>The Db2 server family a context targets.</summary>
public enum IBMDBServerType
{
    /// <summary>Db2 for Linux, UNIX and Windows.</summary>
    LUW,

    /// <summary>Db2 for IBM i (AS/400, iSeries).</summary>
    AS400,
}
