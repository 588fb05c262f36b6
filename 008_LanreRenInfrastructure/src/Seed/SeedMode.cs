namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// What DatabaseSeeder creates on an empty database: Auto creates no tenant, Demo seeds the demo
/// tenant, Provisioned creates the company given by the setup.
/// </summary>
public enum SeedMode
{
    Auto,
    Demo,
    Provisioned,
}
