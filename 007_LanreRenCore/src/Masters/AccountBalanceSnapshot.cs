namespace LanreRen.Core.Masters;

/// <summary>
/// Bir hesabın bakiye/mizan özeti: açılış ve dönem hareketleri, direkt bakiye ve
/// alt hesaplar dahil bütünleşik bakiye.
/// </summary>
public sealed record AccountBalanceSnapshot(
    Guid AccountId,
    string Code,
    string Name,
    Guid? ParentId,
    string Kind,
    string NormalBalance,
    decimal OpeningDebit,
    decimal OpeningCredit,
    decimal PeriodDebit,
    decimal PeriodCredit,
    decimal DirectBalance,
    decimal ConsolidatedBalance,
    bool HasMovement,
    int LineCount);

/// <summary>
/// Hesap bakiye modu: yalnız doğrudan ya da alt hesaplar dahil bütünleşik
/// (deneme-defteri-async <c>_hiyerarsi_toplam</c> eşleniği).
/// </summary>
public static class AccountBalanceModes
{
    /// <summary>
    /// Canonical compares modes case-insensitively and always returns one of these two constants.
    /// Null or any unknown value becomes Direct.
    /// </summary>
    public const string Direct = "direct";
    public const string Consolidated = "consolidated";

    /// <summary>Bilinmeyen değer direkt'e düşer — deneme-defteri-async varsayılanı.</summary>
    public static string Canonical(string? mode) =>
        string.Equals(mode, Consolidated, StringComparison.OrdinalIgnoreCase) ? Consolidated : Direct;
}
