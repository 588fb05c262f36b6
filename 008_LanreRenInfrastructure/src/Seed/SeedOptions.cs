/*
 * Holds the choices that drive seeding, either as a default in Auto mode or read from the Setup
 * configuration section. In that section, ProvisionedFromSetup alone switches the mode to
 * Provisioned.
 */
using LanreRen.BuildingBlocks;
using LanreRen.Core.Data;
using LanreRen.Core.Identity;
using LanreRen.Core.Tenancy;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace LanreRen.Infrastructure.Seed;

/// <summary>
/// Drives install/seed behavior.
/// </summary>
public sealed class SeedOptions
{
    public SeedMode Mode { get; init; }
    public bool ProvisionedFromSetup { get; init; }
    public bool LoadSampleData { get; init; }
    public bool LoadActivityCoa { get; init; }
    public CompanyProvisionRequest? Company { get; init; }

    public static SeedOptions AutoDefault() => new() { Mode = SeedMode.Auto };

    public static SeedOptions FromConfiguration(IConfiguration configuration)
    {
        var section = configuration.GetSection("Setup");
        if (!section.Exists())
            return AutoDefault();

        // A missing or unparsable value counts as false, so "yes" leaves the mode at Auto. The
        // same rule applies to the two load flags below.
        var provisioned = bool.TryParse(section["ProvisionedFromSetup"], out var p) && p;

        // Company is never read from configuration, so it stays null here.
        return new SeedOptions
        {
            Mode = provisioned ? SeedMode.Provisioned : SeedMode.Auto,
            ProvisionedFromSetup = provisioned,
            LoadSampleData = bool.TryParse(section["LoadSampleData"], out var ls) && ls,
            LoadActivityCoa = bool.TryParse(section["LoadActivityCoa"], out var lac) && lac,
        };
    }
}
