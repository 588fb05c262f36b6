namespace LanreRen.Core.Data;

/// <summary>How the program reaches its SQL Anywhere database.</summary>
public enum SqlAnywhereDeploymentMode
{
    /// <summary>A local personal engine (dbeng17) on the database file of this machine.</summary>
    Personal,

    /// <summary>A network server (dbsrv17) on this machine, serving the file to the LAN over TCP.</summary>
    NetworkServer,

    /// <summary>A client of a network server on another machine; it never starts or stops an engine.</summary>
    NetworkClient
}
