/*
 * Checks that hashing one password twice gives two different strings, each shaped as
 * scheme$iterations$salt$hash.
 */
using LanreRen.Core.Identity;

namespace LanreRen.Tests.Core;

public class PasswordHasherTests
{
    [Fact]
    public void Hashes_are_salted_so_one_password_gives_two_different_strings_without_the_password()
    {
        const string password = "S3cret!pass";

        var first = PasswordHasher.Hash(password);
        var second = PasswordHasher.Hash(password);

        Assert.NotEqual(first, second);
        Assert.DoesNotContain(password, first);
        Assert.DoesNotContain(password, second);
        var parts = first.Split('$');
        Assert.Equal(["PBKDF2-SHA256", "100000"], parts[..2]);
        // The base64 parts decode to a 16-byte salt and a 32-byte hash, and the salts differ
        // between the two calls.
        Assert.Equal(16, Convert.FromBase64String(parts[2]).Length);
        Assert.Equal(32, Convert.FromBase64String(parts[3]).Length);
        Assert.NotEqual(parts[2], second.Split('$')[2]);
    }
}
