/*
 * Carries a database provider, connection text and server-engine flag as one immutable record.
 */
namespace LanreRen.Infrastructure.Persistence;

public sealed record DatabaseRuntime(string Provider, string Connection, bool IsServerEngine);
