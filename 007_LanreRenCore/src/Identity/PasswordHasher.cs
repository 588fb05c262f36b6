using System.Security.Cryptography;

namespace LanreRen.Core.Identity;

/// <summary>
/// Salted password hashing with PBKDF2 (HMAC-SHA256). The result is one string holding the
/// algorithm, iteration count, salt and key: <c>PBKDF2-SHA256$iterations$salt$key</c>, with salt
/// and key in Base64. Every call draws a new random salt, so hashing one password twice gives two
/// different strings.
/// </summary>
public static class PasswordHasher
{
    public const string Scheme = "PBKDF2-SHA256";
    public const int Iterations = 100_000;
    private const int SaltBytes = 16;
    private const int KeyBytes = 32;

    public static string Hash(string password)
    {
        ArgumentNullException.ThrowIfNull(password);
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        var key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeyBytes);
        return $"{Scheme}${Iterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(key)}";
    }
}
