/*
 * Converts configuration secrets to and from a "DPAPI:"-prefixed Base64 form using Windows
 * machine-scoped data protection. Text returned by Protect can be passed back through Unprotect to
 * get the original string.
 */
using System.Security.Cryptography;
using System.Text;

namespace LanreRen.Core.Security;

/// <summary>
/// Settings values may be plaintext during development or DPAPI-protected at rest using the DPAPI: prefix.
/// </summary>
public static class ConfigurationSecretProtector
{
    private const string Prefix = "DPAPI:";

    public static string? Unprotect(string? value)
    {
        // Null, blank and unprefixed values come back unchanged, so plaintext settings pass
        // through. The prefix match ignores case.
        if (string.IsNullOrWhiteSpace(value) ||
            !value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
        {
            return value;
        }

        if (!OperatingSystem.IsWindows())
            throw new InvalidOperationException("DPAPI-protected secrets are only supported on Windows.");

        var encrypted = Convert.FromBase64String(value[Prefix.Length..]);
        // No extra entropy is passed, so the LocalMachine scope ties protection only to this
        // machine's key.
        var plain = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine);
        return Encoding.UTF8.GetString(plain);
    }

    public static string Protect(string plainText)
    {
        if (!OperatingSystem.IsWindows())
            throw new InvalidOperationException("DPAPI-protected secrets are only supported on Windows.");

        var bytes = ProtectedData.Protect(
            Encoding.UTF8.GetBytes(plainText),
            null,
            DataProtectionScope.LocalMachine);
        return Prefix + Convert.ToBase64String(bytes);
    }
}
