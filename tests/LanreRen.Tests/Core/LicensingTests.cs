/*
 * Checks the licence store on a file kept in a new folder under the temp path for each test. A
 * trial is started, then a code is activated or the clock is moved on, and the returned status is
 * compared field by field. Each test deletes its folder in finally, so a failing assert still
 * removes the file.
 */
using System.Text;
using LanreRen.Core.Licensing;

namespace LanreRen.Tests.Core;

public class LicensingTests
{
    /// <summary>
    /// A fixed clock keeps the day counts exact, since the trial test measures 9.5 and 11 days from
    /// it.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 1, 1, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// A new GUID folder per call keeps theory cases from reading each other's licence file.
    /// </summary>
    private static string TempLicenseFile() =>
        Path.Combine(Path.GetTempPath(), "lanreren-tests", $"{Guid.NewGuid():N}", "license.json");

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// The bool is the expected Missing flag: only the empty code counts as missing, and every
    /// other row must come back Invalid instead.
    /// </summary>
    public static TheoryData<string, bool> Codes => new()
    {
        { "", true },
        { "not-a-licence-code", false },
        { "abc.!!!", false },
        // Well formed: a real payload with an expiry far ahead and a 64-byte signature nobody can verify.
        { Base64Url(Encoding.UTF8.GetBytes("""{"CompanyName":"Acme","ExpiresAt":"2099-01-01T00:00:00Z"}"""))
          + "." + Base64Url(new byte[64]), false },
    };

    [Theory]
    [MemberData(nameof(Codes))]
    public void A_code_that_cannot_be_verified_is_refused_and_leaves_the_stored_trial_as_it_was(string code, bool missing)
    {
        var store = new LicenseStore(TempLicenseFile());
        try
        {
            store.StartTrial(Now);
            var before = File.ReadAllText(store.FilePath);

            var status = store.Activate(code, Now);

            Assert.False(status.Valid);
            Assert.False(status.Allowed);
            Assert.Equal("locked", status.Mode);
            Assert.Equal(missing, status.Missing);
            Assert.Equal(!missing, status.Invalid);
            Assert.Null(status.Document);
            // The file text must match what the trial wrote, so a refused code may not rewrite the
            // store.
            Assert.Equal(before, File.ReadAllText(store.FilePath));
            Assert.Equal("trial", store.Current(Now).Mode);
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(store.FilePath)!, recursive: true);
        }
    }

    [Fact]
    public void A_trial_ends_after_its_days_and_cannot_be_started_again()
    {
        var store = new LicenseStore(TempLicenseFile());
        try
        {
            var started = store.StartTrial(Now, days: 10);
            Assert.True(started.Allowed);
            Assert.Equal(10, started.DaysRemaining);

            var lastHalfDay = store.Current(Now.AddDays(9.5));
            Assert.True(lastHalfDay.Allowed);
            // At 9.5 days half a day is left, and DaysRemaining reports it as 1, so a partial day
            // counts as a whole one.
            Assert.Equal(1, lastHalfDay.DaysRemaining);

            var expired = store.Current(Now.AddDays(11));
            Assert.False(expired.Allowed);
            Assert.True(expired.TrialExpired);
            Assert.Equal("trial_expired", expired.Mode);
            Assert.Equal(0, expired.DaysRemaining);

            var restarted = store.StartTrial(Now.AddDays(11), days: 10);
            Assert.False(restarted.Allowed);
            Assert.Equal("trial_expired", restarted.Mode);
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(store.FilePath)!, recursive: true);
        }
    }
}
