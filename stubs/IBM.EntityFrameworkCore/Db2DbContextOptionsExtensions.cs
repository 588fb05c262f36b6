// Stand-in: IBM's EF Core Db2 provider (IBM.EntityFrameworkCore) is served by no package registry
// here, so this project carries only what LanreRen.Infrastructure's DatabaseProvider calls. It
// provides no Db2 support: choosing Db2 fails with a message saying no Db2 provider is present.

using Microsoft.EntityFrameworkCore;

namespace IBM.EntityFrameworkCore;

public static class Db2DbContextOptionsExtensions
{
    /// <summary>
    /// Runs the Db2 options callback, then fails: this build carries no Db2 provider, so a context
    /// configured for Db2 cannot be created.
    /// </summary>
    public static DbContextOptionsBuilder UseDb2(
        this DbContextOptionsBuilder optionsBuilder,
        string connectionString,
        Action<Db2DbContextOptionsBuilder>? db2OptionsAction = null)
    {
        ArgumentNullException.ThrowIfNull(optionsBuilder);
        ArgumentException.ThrowIfNullOrWhiteSpace(connectionString);
        var db2 = new Db2DbContextOptionsBuilder();
        db2OptionsAction?.Invoke(db2);
        throw new NotSupportedException(
            $"No Db2 provider is present: IBM's EF Core Db2 provider is not part of this build, so the Db2 database " +
            $"(server type {db2.ServerType}) cannot be used. Choose another Database:Provider.");
    }
}
