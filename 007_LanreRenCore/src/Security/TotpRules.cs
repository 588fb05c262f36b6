/*
 * Implements time-based one-time codes: NewSecret makes a random Base32 key, Compute turns a time
 * step into an HMAC-SHA1 code, and Verify accepts a code from the current step or either
 * neighbouring step. OtpAuthUri packs the secret and its parameters into the URI form that
 * authenticator apps scan. Base32 handles key encoding in both directions, writing no '=' padding
 * and tolerating padding and lowercase on input.
 */
using System.Security.Cryptography;
using System.Text;
using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Security;

/// <summary>RFC 6238 TOTP profile used by common authenticator apps: SHA1, 30 seconds, six digits.</summary>
public static class TotpRules
{
    public const int StepSeconds = 30;
    public const int Digits = 6;

    /// <summary>
    /// 20 random bytes are 160 bits, which encode to exactly 32 Base32 characters with no leftover
    /// bits.
    /// </summary>
    public static string NewSecret() => Base32.Encode(RandomNumberGenerator.GetBytes(20));

    /// <summary>
    /// Integer division floors the step, e.g. Unix time 59 gives step 1 and 60 gives step 2.
    /// </summary>
    public static string Compute(string secret, DateTimeOffset now) => Compute(secret, now.ToUnixTimeSeconds() / StepSeconds);

    public static string Compute(string secret, long timestep)
    {
        var key = Base32.Decode(secret);
        var counter = new byte[8];
        var value = timestep;
        // The step is written big-endian into eight bytes, most significant byte first, as the
        // HMAC counter.
        for (var i = 7; i >= 0; i--) { counter[i] = (byte)(value & 0xff); value >>= 8; }
        var hash = HMACSHA1.HashData(key, counter);
        // The low four bits of the last hash byte choose an offset from 0 to 15, so offset + 3
        // always stays inside the 20-byte SHA1 hash.
        var offset = hash[^1] & 0x0f;
        // Masking the first byte with 0x7f drops the sign bit, so the 31-bit value is never
        // negative.
        var binary = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
        // Reduces modulo 10^6 and left-pads with zeros, e.g. 1234 becomes "001234".
        return (binary % (int)Math.Pow(10, Digits)).ToString(new string('0', Digits));
    }

    /// <summary>Accepts the previous, current, and next 30-second windows to tolerate clock drift.</summary>
    public static Result Verify(string? secret, string? code, DateTimeOffset now)
    {
        if (string.IsNullOrWhiteSpace(secret) || string.IsNullOrWhiteSpace(code))
            return Result.Fail("UNAUTHORIZED", "One-time code is required.");

        // Only outer whitespace is trimmed; inner spaces stay, and the comparison below is exact.
        var normalized = code.Trim();
        var currentStep = now.ToUnixTimeSeconds() / StepSeconds;
        for (var step = currentStep - 1; step <= currentStep + 1; step++)
            if (Compute(secret, step) == normalized)
                return Result.Ok();
        return Result.Fail("UNAUTHORIZED", "One-time code is invalid.");
    }

    /// <summary>
    /// Issuer and email are URI-escaped, while the secret is inserted as is, since Base32 output
    /// uses only letters and digits.
    /// </summary>
    public static string OtpAuthUri(string email, string secret, string issuer = "TELRINIA")
        => $"otpauth://totp/{Uri.EscapeDataString(issuer)}:{Uri.EscapeDataString(email)}?secret={secret}&issuer={Uri.EscapeDataString(issuer)}&digits={Digits}&period={StepSeconds}";
}

public static class Base32
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    public static string Encode(ReadOnlySpan<byte> data)
    {
        if (data.Length == 0) return string.Empty;
        // Output length is the bit count divided by five, rounded up.
        var output = new StringBuilder((data.Length * 8 + 4) / 5);
        var buffer = 0;
        var bits = 0;
        foreach (var b in data)
        {
            buffer = (buffer << 8) | b;
            bits += 8;
            // Only the low bits still pending are read, so older bits shifted out past the int
            // width do not matter.
            while (bits >= 5) { output.Append(Alphabet[(buffer >> (bits - 5)) & 31]); bits -= 5; }
        }
        // Leftover bits are padded with zeros on the right, e.g. the single byte 0xFF gives index
        // 31 ('7') and then 28 ('4'), so "74".
        if (bits > 0) output.Append(Alphabet[(buffer << (5 - bits)) & 31]);
        return output.ToString();
    }

    public static byte[] Decode(string text)
    {
        // Padding is removed and the text is upper-cased, so lowercase secrets decode the same
        // way.
        var clean = (text ?? string.Empty).Trim().Replace("=", "", StringComparison.Ordinal).ToUpperInvariant();
        var buffer = 0;
        var bits = 0;
        var result = new List<byte>(clean.Length);
        foreach (var ch in clean)
        {
            var value = Alphabet.IndexOf(ch);
            // Characters outside the alphabet, such as spaces, '0' or '1', are silently skipped.
            if (value < 0) continue;
            buffer = (buffer << 5) | value;
            bits += 5;
            if (bits >= 8)
            {
                // Trailing bits that never fill a byte are dropped, e.g. "74" yields one 0xFF with
                // two bits left over, which reverses Encode.
                result.Add((byte)((buffer >> (bits - 8)) & 0xff));
                bits -= 8;
            }
        }
        return [.. result];
    }
}
