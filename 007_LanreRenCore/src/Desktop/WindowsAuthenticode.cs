/*
 * Reads the Authenticode signer of a file and supplies a hint text about signing the shipped
 * executables for Windows Smart App Control.
 */
using System.Security.Cryptography.X509Certificates;

namespace LanreRen.Core.Desktop;

public static class WindowsAuthenticode
{
    public static bool TryIsSigned(string filePath, out string? publisher)
    {
        publisher = null;
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return false;

        try
        {
            // Throws for an unsigned or unreadable file, which the catch turns into false. Success
            // only means a signer certificate with a non-empty subject could be read, and that
            // subject becomes the publisher.
            var cert = X509Certificate.CreateFromSignedFile(filePath);
            if (cert is null || string.IsNullOrWhiteSpace(cert.Subject))
                return false;
            publisher = cert.Subject;
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static string SmartAppControlHint() =>
        "لتجنب حظر Windows 11 Smart App Control: وقّع TELRINIA.exe و LanreRen.Host.exe قبل التوزيع "
        + "(tools\\codesign.local.ps1 من tools\\codesign.local.ps1.example ثم tools\\pack-windows-all.ps1).";
}
