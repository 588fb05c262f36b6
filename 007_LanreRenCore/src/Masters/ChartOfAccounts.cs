using LanreRen.BuildingBlocks;

namespace LanreRen.Core.Masters;

/// <summary>
/// Chart-of-accounts rules: the standard header and sub-header catalog every book starts from,
/// which accounts may be posted to, normal balances, and the hierarchy fields (Level, Path).
/// </summary>
public static class ChartOfAccounts
{
    /// <summary>A top-level header of the standard chart (one per account type).</summary>
    public sealed record Header(Guid Id, string Code, string Name, string Type, string? RangeFrom, string? RangeTo)
    {
        public Guid HeaderId => Id;
        public string HeaderCode => Code;
        public string NameAr => Name;
        public string AccountType => Type;
    }

    /// <summary>A sub-header of the standard chart; ParentId is the Id of its header.</summary>
    public sealed record SubHeader(Guid Id, Guid ParentId, string Code, string Name, string Type, string? RangeFrom, string? RangeTo)
    {
        public Guid SubHeaderId => Id;
        public Guid HeaderId => ParentId;
        public string SubHeaderCode => Code;
        public string NameAr => Name;
        public string AccountType => Type;
    }

    public static readonly Guid AssetsId = Guid.Parse("c0a10000-0000-4000-8000-000000000001");
    public static readonly Guid LiabilitiesId = Guid.Parse("c0a10000-0000-4000-8000-000000000002");
    public static readonly Guid EquityId = Guid.Parse("c0a10000-0000-4000-8000-000000000003");
    public static readonly Guid IncomeId = Guid.Parse("c0a10000-0000-4000-8000-000000000004");
    public static readonly Guid ExpensesId = Guid.Parse("c0a10000-0000-4000-8000-000000000005");

    public static readonly Guid CurrentAssetsId = Guid.Parse("c0a10000-0000-4000-8000-000000000011");
    public static readonly Guid NonCurrentAssetsId = Guid.Parse("c0a10000-0000-4000-8000-000000000012");
    public static readonly Guid CurrentLiabilitiesId = Guid.Parse("c0a10000-0000-4000-8000-000000000021");
    public static readonly Guid NonCurrentLiabilitiesId = Guid.Parse("c0a10000-0000-4000-8000-000000000022");
    public static readonly Guid CapitalAndReservesId = Guid.Parse("c0a10000-0000-4000-8000-000000000031");
    public static readonly Guid OperatingIncomeId = Guid.Parse("c0a10000-0000-4000-8000-000000000041");
    public static readonly Guid OtherIncomeId = Guid.Parse("c0a10000-0000-4000-8000-000000000042");
    public static readonly Guid CostOfSalesId = Guid.Parse("c0a10000-0000-4000-8000-000000000051");
    public static readonly Guid OperatingExpensesId = Guid.Parse("c0a10000-0000-4000-8000-000000000052");

    /// <summary>The five type headers, coded 1–5, each owning the 4-digit range of its digit.</summary>
    public static readonly IReadOnlyList<Header> HeaderCatalog =
    [
        new(AssetsId, "1", "الأصول", "Asset", "1000", "1999"),
        new(LiabilitiesId, "2", "الخصوم", "Liability", "2000", "2999"),
        new(EquityId, "3", "حقوق الملكية", "Equity", "3000", "3999"),
        new(IncomeId, "4", "الإيرادات", "Income", "4000", "4999"),
        new(ExpensesId, "5", "المصروفات", "Expense", "5000", "5999"),
    ];

    /// <summary>Sub-headers coded header digit + one digit, each owning part of its header's range.</summary>
    public static readonly IReadOnlyList<SubHeader> SubHeaderCatalog =
    [
        new(CurrentAssetsId, AssetsId, "11", "الأصول المتداولة", "Asset", "1000", "1499"),
        new(NonCurrentAssetsId, AssetsId, "12", "الأصول غير المتداولة", "Asset", "1500", "1999"),
        new(CurrentLiabilitiesId, LiabilitiesId, "21", "الخصوم المتداولة", "Liability", "2000", "2499"),
        new(NonCurrentLiabilitiesId, LiabilitiesId, "22", "الخصوم غير المتداولة", "Liability", "2500", "2999"),
        new(CapitalAndReservesId, EquityId, "31", "رأس المال والاحتياطيات", "Equity", "3000", "3999"),
        new(OperatingIncomeId, IncomeId, "41", "إيرادات النشاط", "Income", "4000", "4499"),
        new(OtherIncomeId, IncomeId, "42", "إيرادات أخرى", "Income", "4500", "4999"),
        new(CostOfSalesId, ExpensesId, "51", "تكلفة المبيعات", "Expense", "5000", "5199"),
        new(OperatingExpensesId, ExpensesId, "52", "المصروفات التشغيلية والإدارية", "Expense", "5200", "5999"),
    ];

    /// <summary>The catalog header Id for an account type (ignoring case); null for an unknown type.</summary>
    public static Guid? HeaderIdFor(string? type)
        => HeaderCatalog.FirstOrDefault(h => string.Equals(h.Type, type?.Trim(), StringComparison.OrdinalIgnoreCase))?.Id;

    /// <summary>
    /// Liability, Equity and Income accounts carry a credit balance; Asset, Expense and any
    /// unknown type a debit balance.
    /// </summary>
    public static string NormalBalanceFor(string? type) => type?.Trim().ToUpperInvariant() switch
    {
        "LIABILITY" or "LIABILITIES" or "EQUITY" or "INCOME" or "REVENUE" => "Credit",
        _ => "Debit",
    };

    /// <summary>Every account that is not a Header is a posting account; a blank Kind counts as posting.</summary>
    public static bool IsPosting(Account account)
        => !string.Equals(account.Kind?.Trim(), "Header", StringComparison.OrdinalIgnoreCase);

    /// <summary>A posting account that is active (or has no status) and not frozen.</summary>
    public static bool CanPost(Account account)
        => IsPosting(account)
           && !account.IsFrozen
           && (string.IsNullOrWhiteSpace(account.Status)
               || string.Equals(account.Status.Trim(), "Active", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Looks an account up by code, ignoring case: an exact Code match wins; a bare (unqualified)
    /// code then falls back to LocalCode or the natural code. A qualified code is never resolved
    /// to another book's account by its local part.
    /// </summary>
    public static Account? Find(IEnumerable<Account> accounts, string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var trimmed = code.Trim();
        var list = accounts as IReadOnlyCollection<Account> ?? accounts.ToList();
        var exact = list.FirstOrDefault(a => string.Equals(a.Code, trimmed, StringComparison.OrdinalIgnoreCase));
        if (exact is not null || AccountNumbering.TryParse(trimmed, out _, out _, out _)) return exact;
        return list.FirstOrDefault(a =>
            string.Equals(a.LocalCode, trimmed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(AccountNumbering.NaturalCode(a), trimmed, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Every code must name an existing account that can be posted to; the first failing code is
    /// reported.
    /// </summary>
    public static Result ValidatePosting(IEnumerable<string> codes, IReadOnlyCollection<Account> accounts)
    {
        foreach (var code in codes)
        {
            var account = Find(accounts, code);
            if (account is null)
                return Result.Fail("VALIDATION", $"الحساب {code} غير موجود في دليل الحسابات.");
            if (!IsPosting(account))
                return Result.Fail("VALIDATION", $"الحساب {account.Code} حساب تجميعي ولا يقبل الترحيل.");
            if (account.IsFrozen)
                return Result.Fail("VALIDATION", $"الحساب {account.Code} مجمّد ولا يقبل الترحيل.");
            if (!CanPost(account))
                return Result.Fail("VALIDATION", $"الحساب {account.Code} غير نشط ولا يقبل الترحيل.");
        }

        return Result.Ok();
    }

    /// <summary>
    /// Derives the hierarchy fields from the parent the caller has already linked through
    /// ParentId: Level (1 for a top-level node), Path (parent path plus this Id) and, when blank,
    /// the type (inherited from the parent) and the normal balance (from the type).
    /// </summary>
    public static void ApplyHierarchy(Account row, Account? parent)
    {
        row.Level = parent is null ? 1 : parent.Level + 1;
        // Built from the parent's stored path, so a stale parent path passes on to the child.
        row.Path = parent is null ? $"/{row.Id:N}" : $"{parent.Path}/{row.Id:N}";
        if (string.IsNullOrWhiteSpace(row.Type) && parent is not null)
            row.Type = parent.Type;
        if (string.IsNullOrWhiteSpace(row.NormalBalance))
            row.NormalBalance = NormalBalanceFor(row.Type);
    }
}
