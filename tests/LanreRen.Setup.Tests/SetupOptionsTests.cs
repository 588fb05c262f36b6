/*
 * Exercises SetupOptions.Parse on installer command lines, and ApplyRoleDefaults. Switches must
 * match a whole word in any case after trimming. KEY=VALUE arguments split at the first equals
 * sign, lose a leading /, - or -- and surrounding quotes, and a repeated key keeps its last value.
 * Unknown keys and keyless entries are ignored, and a provider Parse does not accept becomes
 * SqlAnywhere.
 */
using LanreRen.Core.Desktop;

namespace LanreRen.Setup.Tests;

public class SetupOptionsTests
{
    [Fact]
    public void Switches_are_matched_whole_and_in_any_case()
    {
        // " /s " still counts once trimmed; /remove sets Uninstall and /NoLaunch clears
        // LaunchWhenDone.
        var options = SetupOptions.Parse([" /s ", "/remove", "/NoLaunch"]);
        Assert.Equal((true, true, false), (options.Silent, options.Uninstall, options.LaunchWhenDone));

        // Prefix lookalikes set nothing, so LaunchWhenDone keeps its default of true.
        var lookalike = SetupOptions.Parse(["/SILENTX", "/UNINSTALLNOW"]);
        Assert.Equal((false, false, true), (lookalike.Silent, lookalike.Uninstall, lookalike.LaunchWhenDone));
    }

    [Fact]
    public void Key_value_arguments_keep_later_equals_signs_and_drop_prefixes_and_quotes()
    {
        // DBPORT=not-a-port comes after a valid port and still leaves 3307, so an unparsable value
        // does not overwrite. The lowercase dbname repeat wins, and provider=sqlserver is expected
        // back as "SqlServer". SAMPLEDATA=YES gives true and ACTIVITYCOA=0 gives false.
        var options = SetupOptions.Parse(
        [
            "DBPASSWORD=a=b=c", "--dir=\" C:\\Apps\\ERP=ONE \"", "-Company=Acme Trading",
            "/DBPORT=3307", "DBPORT=not-a-port", "SAMPLEDATA=YES", "ACTIVITYCOA=0",
            "DBNAME=first", "dbname=last", "provider=sqlserver",
        ]);

        Assert.Equal("a=b=c", options.DbPassword);
        // Only the quotes are stripped: the leading and trailing spaces and the inner equals sign
        // stay.
        Assert.Equal(" C:\\Apps\\ERP=ONE ", options.InstallDirectory);
        Assert.Equal("Acme Trading", options.CompanyName);
        Assert.Equal(3307, options.DbPort);
        Assert.Equal((true, false), (options.LoadSampleData, options.LoadActivityCoa));
        Assert.Equal("last", options.DbName);
        Assert.Equal("SqlServer", options.DbProvider);
    }

    [Fact]
    public void Unknown_arguments_are_ignored_and_an_unknown_provider_becomes_the_embedded_engine()
    {
        var defaults = new SetupOptions();
        // TENANT and COUNTRY are not keys Parse takes, and "=orphan" has an empty key, so the
        // defaults stay. MariaDb, which SetupConnectionBuilder accepts, is not among Parse's
        // providers and falls back to SqlAnywhere.
        var options = SetupOptions.Parse(["stray", "TENANT=ACME", "COUNTRY=SA", "=orphan", "PROVIDER=MariaDb"]);

        Assert.Equal(
            (defaults.TenantCode, defaults.CountryCode, defaults.CurrencyCode, defaults.InstallDirectory, defaults.Silent),
            (options.TenantCode, options.CountryCode, options.CurrencyCode, options.InstallDirectory, options.Silent));
        Assert.Equal("SqlAnywhere", options.DbProvider);
    }

    [Theory]
    [InlineData(LanInstallRole.Unified, "Personal")]
    [InlineData(LanInstallRole.Server, "NetworkServer")]
    [InlineData(LanInstallRole.Client, "NetworkClient")]
    public void Role_defaults_fill_the_engine_mode_only_when_none_is_given(LanInstallRole role, string mode)
    {
        // Unified maps to Personal, Server to NetworkServer and Client to NetworkClient. A mode
        // already set is kept as given.
        var blank = new SetupOptions { Role = role };
        SetupOptions.ApplyRoleDefaults(blank);
        Assert.Equal(mode, blank.SqlAnywhereMode);

        var given = new SetupOptions { Role = role, SqlAnywhereMode = "Personal" };
        SetupOptions.ApplyRoleDefaults(given);
        Assert.Equal("Personal", given.SqlAnywhereMode);
    }
}
